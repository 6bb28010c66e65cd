using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.Service
{
    public class ServiceCommandTests : IDisposable
    {
        private readonly RunningService service;

        public ServiceCommandTests()
        {
            RunningService.RemoveAllTasks();
            service = new RunningService();
        }

        public void Dispose()
        {
            service.Dispose();
            RunningService.RemoveAllTasks();
        }

        private int Regist(TaskData task)
        {
            var responce = service.Send(new TaskRegistCmd(task));
            Assert.Equal(CommCommand.ResponceCodes.OK, responce.ResponceCode);
            return (int)responce.Value;
        }

        private int RegistLocal(out string target)
        {
            string source = RunningService.NewFolder("source");
            target = RunningService.NewFolder("target");
            return Regist(RunningService.NewTask(new LocalPCAccount { TargetName = target }, source));
        }

        [Fact]
        public void StartAndStopAreNotifiedAndLogged()
        {
            Assert.Equal("StartService", service.WaitFor<string>());
            service.Stop();
            Assert.Equal("StopService", service.WaitFor<string>(x => x == "StopService"));
            string log = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location) + ".log");
            string text = File.ReadAllText(log, Encoding.GetEncoding("shift_jis"));
            Assert.Contains("サービス開始", text);
            Assert.Contains("サービス停止", text);
        }

        [Fact]
        public void TaskRegistSavesNewAndExistingTasksUpToTheLimit()
        {
            var task = RunningService.NewTask(new AmazonS3Account(Config.RootNamePrifix) { ID = "id", Key = "key", TargetName = "bucket" }, "/src", false, 9 * 60);
            int taskID = Regist(task);
            Assert.NotEqual(0, taskID);
            var notified = service.WaitFor<TaskData>(x => x.TaskID == taskID);
            Assert.Equal(task.Name, notified.Name);
            var saved = new TaskData(taskID);
            Assert.Equal(task.Name, saved.Name);
            Assert.True(saved.BackupBeginTime > DateTime.Now && saved.BackupBeginTime <= DateTime.Now.AddDays(1));
            Assert.Equal(9, saved.BackupBeginTime.Hour);
            Assert.InRange(saved.MaintenanceBeginTime, DateTime.Now.AddHours(23), DateTime.Now.AddHours(24));
            Assert.Contains(RunningService.EventLogEntries(), x => x.InstanceId == (long)EventLogID.TaskRegist && x.Message.Contains(task.Name));

            var changed = new TaskData(saved, "renamed", false, 10 * 60, "/src2", saved.TargetAccount);
            Assert.Equal(taskID, Regist(changed));
            Assert.Equal("renamed", new TaskData(taskID).Name);
            Assert.Equal("/src2", new TaskData(taskID).SourcePath);
            Assert.Contains(RunningService.EventLogEntries(), x => x.InstanceId == (long)EventLogID.TaskUpdate && x.Message.Contains("renamed"));

            int limit = Config.TaskLimit;
            Config.TaskLimit = 1;
            try
            {
                var refused = service.Send(new TaskRegistCmd(RunningService.NewTask(null, "/src")));
                Assert.Equal(CommCommand.ResponceCodes.NG, refused.ResponceCode);
                Assert.Equal("これ以上タスクを登録出来ません。", refused.Message);
            }
            finally
            {
                Config.TaskLimit = limit;
            }
        }

        [Fact]
        public void TaskStartRunsTheBackupAndWritesTheReport()
        {
            int taskID = RegistLocal(out _);
            var responce = service.Send(new TaskStartCmd((uint)taskID));
            Assert.Equal(CommCommand.ResponceCodes.OK, responce.ResponceCode);
            service.WaitForStatus(taskID, Statuses.Waiting, Statuses.Error);
            Assert.Equal(new List<Statuses> { Statuses.Running, Statuses.Waiting }, service.StatusesOf(taskID));
            var saved = new TaskData(taskID);
            Assert.NotEqual(0, saved.LastBackupEndTime.Ticks);
            Assert.Equal(Statuses.Waiting, saved.Status);

            string report = global::TalreTix.ReportFile.ReportFileName(taskID);
            for (int i = 0; i < 50 && !(File.Exists(report) && File.ReadAllText(report).Contains("中断")); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            var lines = File.ReadAllLines(report);
            Assert.Equal("Date Time\tEvent ID", lines[0]);
            Assert.Contains(lines, x => x.Contains($"\t{(int)EventLogID.TaskStart}\t"));
            Assert.Contains(lines, x => x.Contains($"\t{(int)EventLogID.TaskStop}\t"));
        }
    }
}
