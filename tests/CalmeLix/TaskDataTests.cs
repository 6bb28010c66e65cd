/*
 * Covers TaskData persistence: saving and reloading by task ID with its target account, the option
 * fixes made on load for each account type, how the status falls back on load, and the byte
 * serializers for tasks, settings and responses. A Saved and Reloaded pair deletes its stored data
 * every time, so each test leaves nothing behind.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.CalmeLix
{
    public class TaskDataTests
    {
        private static TaskData Saved(IAccount account, Action<TaskData> setup = null)
        {
            // Time 600 is 10:00 as minutes since midnight; setup runs before saving so the saved
            // record includes its changes.
            var task = new TaskData(new TaskData(), "task", false, 600, "/src", account);
            setup?.Invoke(task);
            // The task's error message becomes the failure text when saving fails.
            Assert.True(task.SaveData(), task.LastErrorMessage);
            return task;
        }

        private static TaskData Reloaded(TaskData task)
        {
            try
            {
                return new TaskData(task.TaskID);
            }
            finally
            {
                // Removal sits in finally, so stored data is deleted even when loading throws.
                task.RemoveData();
            }
        }

        [Fact]
        public void SavedTaskLoadsBackWithItsAccount()
        {
            var task = Saved(new AmazonS3Account("pre-") { ID = "AKID", Key = "secret", TargetName = "bucket" }, t => t.DoNotExtentions = ".tmp");
            Assert.NotEqual(0, task.TaskID);
            // Saving assigns an ID and moves the next free ID past it.
            Assert.True(TaskInfo.NextTaskID > task.TaskID);

            var loaded = Reloaded(task);
            Assert.Equal("task", loaded.Name);
            Assert.Equal("/src", loaded.SourcePath);
            Assert.Equal(600, loaded.Time);
            Assert.Equal(".tmp", loaded.DoNotExtentions);
            Assert.Equal(AccountTypes.AmazonS3, loaded.TargetAccount.Type);
            Assert.Equal("AKID", loaded.TargetAccount.ID);
            Assert.Equal("secret", loaded.TargetAccount.Key);
            Assert.Equal("bucket", loaded.TargetAccount.TargetName);
            // Once removed, loading by the same ID throws, and Assert.Throws requires the exact
            // type Exception.
            Assert.Throws<Exception>(() => new TaskData(task.TaskID));
        }

        [Fact]
        public void LoadAdjustsTheOptionsPerAccountType()
        {
            var s3 = Reloaded(Saved(new AmazonS3Account(""), t => t.IsUseBackupHistory = false));
            // The saved false is overridden on load: S3 tasks always load with backup history on.
            Assert.True(s3.IsUseBackupHistory);

            var box = new BoxAccount();
            box.SetExtData(BackupDirection.TowwaySync, BackupDirPriority.Cloud, "folder");
            var sync = Reloaded(Saved(box));
            // Two-way sync with Box loads with auto-delete on and delayed auto-delete off.
            Assert.True(sync.IsAutoDelete);
            Assert.False(sync.IsDelayedAutoDelete);

            box.SetExtData(BackupDirection.Download, BackupDirPriority.Cloud, "folder");
            var download = Reloaded(Saved(box, t => t.IsDelayedAutoDelete = true));
            Assert.True(download.IsAutoDelete);
            // A download task loses the delayed auto-delete it was saved with.
            Assert.False(download.IsDelayedAutoDelete);

            var local = Reloaded(Saved(new LocalPCAccount { TargetName = "/backup" }, t => t.IsDelayedAutoDelete = true));
            // A local PC target loads with history off, auto-delete on and delayed auto-delete
            // off.
            Assert.False(local.IsUseBackupHistory);
            Assert.True(local.IsAutoDelete);
            Assert.False(local.IsDelayedAutoDelete);
            Assert.Equal("/backup", local.TargetAccount.TargetName);
        }

        [Fact]
        public void RunningStatusFallsBackOnLoad()
        {
            var never = Reloaded(Saved(null, t => t.Status = Statuses.Running));
            // A task saved as Running that never started falls back to Unexecuted.
            Assert.Equal(Statuses.Unexecuted, never.Status);

            var ran = Reloaded(Saved(null, t => { t.Status = Statuses.StopProcessing; t.LastBackupStartTime = DateTime.Now; }));
            // With a recorded start time, a stopping task falls back to Waiting instead.
            Assert.Equal(Statuses.Waiting, ran.Status);

            var error = Reloaded(Saved(null, t => t.Status = Statuses.Error));
            // Error is kept as it was saved.
            Assert.Equal(Statuses.Error, error.Status);
        }

        [Fact]
        public void SerializersCarryTheDataAndBindersRefuseForeignTypes()
        {
            var task = new TaskData(new TaskData(), "ser", true, 45, "/src", new MSAzureAccount("p-") { ID = "acct", TargetName = "c" });
            var copy = TaskData.Deserialization(task.Serialization());
            Assert.Equal("ser", copy.Name);
            // The cyclic overload sets the schedule class and keeps 45 as the interval.
            Assert.Equal(ScheduleClasses.Cyclic, copy.ScheduleClass);
            Assert.Equal(45, copy.CyclicMinutes);
            Assert.Equal(AccountTypes.MSAzure, copy.TargetAccount.Type);
            Assert.Equal("acct", copy.TargetAccount.ID);

            var settings = CommonSettings.Deserialization(new CommonSettings { ProxyEnable = true, ProxyAddress = "proxy", ProxyPort = 8080 }.Serialization());
            Assert.True(settings.ProxyEnable);
            Assert.Equal("proxy", settings.ProxyAddress);
            Assert.Equal(8080, settings.ProxyPort);

            var responce = ResponceData.Deserialization(new ResponceData { ResponceCode = CommCommand.ResponceCodes.NG, Value = 7, Message = "m" }.Serialization());
            Assert.Equal(CommCommand.ResponceCodes.NG, responce.ResponceCode);
            // Value is unsigned, so the expected value is written as 7u.
            Assert.Equal(7u, responce.Value);
            Assert.Equal("m", responce.Message);

            byte[] foreign;
            using (var ms = new MemoryStream())
            {
                // A BinaryFormatter stream of a Hashtable, a type none of these classes
                // serializes.
                new BinaryFormatter().Serialize(ms, new System.Collections.Hashtable { { "a", 1 } });
                foreign = ms.ToArray();
            }
            // The deserializers reject a type that is not theirs with SerializationException
            // instead of returning a wrong object.
            Assert.Throws<SerializationException>(() => TaskData.Deserialization(foreign));
            Assert.Throws<SerializationException>(() => ResponceData.Deserialization(foreign));
        }
    }
}
