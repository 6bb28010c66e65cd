/*
 * Runs Box download tasks through a running service against a Box tree kept in a local folder,
 * named by BOX_STUB_ROOT. The constructor fills that tree and a local folder. Run registers and
 * starts a task, then waits until it settles in Waiting or Error. The tests check which files get
 * copied, how filters work, how forbidden names are handled, how auto delete behaves, and how runs
 * that cannot start end. Each test gets new folders and a new token, and Dispose stops the service
 * and removes both folders.
 */
using System;
using System.IO;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.Service
{
    public class BoxDownloadTests : IDisposable
    {
        private readonly string cloud = RunningService.NewFolder("box");
        private readonly string local = RunningService.NewFolder("download");
        /// <summary>
        /// Only this GUID has a token stored, so a new GUID stands for a lost token.
        /// </summary>
        private readonly Guid token = Guid.NewGuid();
        private readonly RunningService service;

        public BoxDownloadTests()
        {
            // Clears tasks left by other tests before the service starts.
            RunningService.RemoveAllTasks();
            // Set before the service is built, together with the client settings below.
            Environment.SetEnvironmentVariable("BOX_STUB_ROOT", cloud);
            Config.BoxClientID = "box-client";
            Config.BoxClientSecret = "box-secret";
            service = new RunningService();
            // The token that the client's authorization made, as the service keeps it.
            OAuth2TokenManager.UpdateEntry(token, new OAuth2Token("access", "refresh"));

            Write("Backup/a.txt", "first");
            Write("Backup/sub/b.txt", "second");
            Write("Backup/sub/deeper/c.txt", "third");
            // Its extension is excluded by BoxTask's filter.
            Write("Backup/skip.tmp", "excluded");
            // A name with ':' and '?', which Windows forbids and which must be mapped on download.
            Write("Backup/a:b/d?.txt", "fourth");
            // 2 MiB, which the test expects the size limit of 1 to skip.
            File.WriteAllBytes(Path.Combine(cloud, "Backup", "big.bin"), new byte[2 * 1024 * 1024]);
            // Items that exist only locally. They must survive until auto delete is on.
            Directory.CreateDirectory(Path.Combine(local, "localfolder"));
            File.WriteAllText(Path.Combine(local, "local.txt"), "local only");
        }

        public void Dispose()
        {
            // The service stops first, so no run is still using the folders when they are deleted.
            service.Dispose();
            RunningService.RemoveAllTasks();
            Config.BoxClientID = "";
            Config.BoxClientSecret = "";
            Directory.Delete(cloud, true);
            Directory.Delete(local, true);
        }

        private void Write(string path, string text)
        {
            string full = Path.Combine(cloud, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
        }

        private TaskData BoxTask(string folder, string source, Guid guid, bool isAutoDelete = false)
        {
            var account = new BoxAccount { TokenGuid = guid, TargetName = folder };
            // Download direction with the cloud as priority, from the Box folder of the same name.
            account.SetExtData(BackupDirection.Download, BackupDirPriority.Cloud, folder);
            var task = RunningService.NewTask(account, source);
            task.IsAutoDelete = isAutoDelete;
            // Files with the "tmp" extension are excluded, and size is limited to 1.
            task.IsDoNotExtentions = true;
            task.DoNotExtentions = "tmp";
            task.IsFileSizeLimit = true;
            task.FileSizeLimit = 1;
            return task;
        }

        /// <summary>Registers the task, starts it and waits for its end; gives its saved state.</summary>
        private TaskData Run(TaskData task)
        {
            var responce = service.Send(new TaskRegistCmd(task));
            Assert.Equal(CommCommand.ResponceCodes.OK, responce.ResponceCode);
            // On success the response Value holds the new task ID.
            int taskID = (int)responce.Value;
            // Counts the statuses saved before the start. The wait below needs at least two new
            // ones, so an earlier Waiting cannot end it: with 3 saved, it needs more than 4.
            int count = service.StatusesOf(taskID).Count;
            Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStartCmd((uint)taskID)).ResponceCode);
            service.WaitFor<TaskConditionNotifyEventArgs>(x => x.TaskID == taskID && (x.TaskCondition.Status == Statuses.Waiting || x.TaskCondition.Status == Statuses.Error)
                && service.StatusesOf(taskID).Count > count + 1);
            // Reloads the task's saved state by ID.
            return new TaskData(taskID);
        }

        [Fact]
        public void CloudTreeIsMirroredNewAndChangedFilesOnly()
        {
            var task = Run(BoxTask("Backup", local, token));
            Assert.Equal(Statuses.Waiting, task.Status);
            Assert.Equal("first", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(local, "sub", "b.txt")));
            Assert.Equal("third", File.ReadAllText(Path.Combine(local, "sub", "deeper", "c.txt")));
            // The local time is the cloud time cut to whole seconds. For example, 12:00:05.734
            // loses 7,340,000 ticks and becomes 12:00:05.000.
            Assert.Equal(File.GetLastWriteTime(Path.Combine(cloud, "Backup", "a.txt")).AddTicks(-(File.GetLastWriteTime(Path.Combine(cloud, "Backup", "a.txt")).Ticks % TimeSpan.TicksPerSecond)),
                File.GetLastWriteTime(Path.Combine(local, "a.txt")));
            Assert.False(File.Exists(Path.Combine(local, "skip.tmp")));
            Assert.False(File.Exists(Path.Combine(local, "big.bin")));
            Assert.True(File.Exists(Path.Combine(local, "local.txt")));
            Assert.True(Directory.Exists(Path.Combine(local, "localfolder")));

            // A changed cloud file is fetched again; an unchanged one (same size and time) is not.
            Write("Backup/a.txt", "changed");
            // A minute ahead, so the change shows in the time as well as the content.
            File.SetLastWriteTime(Path.Combine(cloud, "Backup", "a.txt"), DateTime.Now.AddMinutes(1));
            string b = Path.Combine(local, "sub", "b.txt");
            // "SECOND" has the same size as "second", and the old time is put back, so size and
            // time match the cloud. The local edit must survive the next run.
            var time = File.GetLastWriteTime(b);
            File.WriteAllText(b, "SECOND");
            File.SetLastWriteTime(b, time);
            Assert.Equal(Statuses.Waiting, Run(task).Status);
            Assert.Equal("changed", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal("SECOND", File.ReadAllText(b));
            // A name that Windows forbids is kept under one usable name, run after run.
            Assert.Equal(new[] { Path.Combine(local, "a_b") }, Directory.GetDirectories(local, "a_b*"));
            Assert.Equal(new[] { Path.Combine(local, "a_b", "d_.txt") }, Directory.GetFiles(Path.Combine(local, "a_b")));

            // With auto delete, what only the local folder holds is removed.
            task.IsAutoDelete = true;
            Assert.Equal(Statuses.Waiting, Run(task).Status);
            Assert.False(File.Exists(Path.Combine(local, "local.txt")));
            Assert.False(Directory.Exists(Path.Combine(local, "localfolder")));
            Assert.True(File.Exists(Path.Combine(local, "a.txt")));
            // Auto delete keeps items that exist in the cloud, including the one with the mapped
            // name.
            Assert.Equal("fourth", File.ReadAllText(Path.Combine(local, "a_b", "d_.txt")));
        }

        [Theory]
        [InlineData("missing target folder")]
        [InlineData("missing local folder")]
        [InlineData("lost token")]
        public void ARunThatCannotStartEndsInError(string fault)
        {
            // A target folder that the cloud lacks, a local folder that does not exist, or a GUID
            // with no stored token.
            var task = fault == "missing target folder" ? BoxTask("Nowhere", local, token)
                : fault == "missing local folder" ? BoxTask("Backup", Path.Combine(local, "missing"), token)
                : BoxTask("Backup", local, Guid.NewGuid());
            var ended = Run(task);
            Assert.Equal(Statuses.Error, ended.Status);
            int taskID = ended.TaskID;
            Assert.Contains(RunningService.EventLogEntries(), x => x.InstanceId == (long)EventLogID.BackupFailed && x.Message.Contains(task.Name));
            string report = global::TalreTix.ReportFile.ReportFileName(taskID);
            // Polls the report file for up to 5 s for a tab-delimited BackupFailed entry.
            for (int i = 0; i < 50 && !File.ReadAllText(report).Contains($"\t{(int)EventLogID.BackupFailed}\t"); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Contains($"\t{(int)EventLogID.BackupFailed}\t", File.ReadAllText(report));
            // A failed start must copy nothing.
            Assert.False(File.Exists(Path.Combine(local, "a.txt")));
        }
    }
}
