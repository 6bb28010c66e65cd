/*
 * Tests each command the client sends to a running service over its pipe: registering, starting,
 * stopping, querying and removing tasks, the queue of tasks waiting behind a running one, common
 * settings, token write-back, configuration, and report and log downloads. Each test gets a fresh
 * RunningService built after saved tasks are cleared and with Box client values in Config; Dispose
 * stops the service, clears tasks again and blanks both Config and BoxAccount values. Results are
 * read from the notifications the client collects, from the registry through new TaskData(id),
 * from event log entries and from files the service writes.
 */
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
            // Set before the service starts, so the configuration it sends later carries these
            // values.
            Config.BoxClientID = "box-client";
            Config.BoxClientSecret = "box-secret";
            service = new RunningService();
        }

        public void Dispose()
        {
            // Disposing waits for StopService before the tasks are removed.
            service.Dispose();
            RunningService.RemoveAllTasks();
            Config.BoxClientID = "";
            Config.BoxClientSecret = "";
            BoxAccount.ClientID = "";
            BoxAccount.ClientSecret = "";
        }

        /// <summary>
        /// Registration must answer OK; the response value is the task ID.
        /// </summary>
        private int Regist(TaskData task)
        {
            var responce = service.Send(new TaskRegistCmd(task));
            Assert.Equal(CommCommand.ResponceCodes.OK, responce.ResponceCode);
            return (int)responce.Value;
        }

        /// <summary>
        /// Registers a local-PC task with fresh folders and hands back the target folder.
        /// </summary>
        private int RegistLocal(out string target)
        {
            string source = RunningService.NewFolder("source");
            target = RunningService.NewFolder("target");
            return Regist(RunningService.NewTask(new LocalPCAccount { TargetName = target }, source));
        }

        [Fact]
        public void StartAndStopAreNotifiedAndLogged()
        {
            // String notifications are only StartService and StopService, so the first string must
            // be the start.
            Assert.Equal("StartService", service.WaitFor<string>());
            service.Stop();
            Assert.Equal("StopService", service.WaitFor<string>(x => x == "StopService"));
            // The log sits in the temp folder under the entry assembly's file name with .log, and
            // is read as Shift-JIS to find the service's start and stop messages.
            string log = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location) + ".log");
            string text = File.ReadAllText(log, Encoding.GetEncoding("shift_jis"));
            Assert.Contains("サービス開始", text);
            Assert.Contains("サービス停止", text);
        }

        [Fact]
        public void TaskRegistSavesNewAndExistingTasksUpToTheLimit()
        {
            // Time 9 * 60 = 540 minutes gives a begin time whose hour is 9, as asserted below, at
            // the next such moment within a day.
            var task = RunningService.NewTask(new AmazonS3Account(Config.RootNamePrifix) { ID = "id", Key = "key", TargetName = "bucket" }, "/src", false, 9 * 60);
            int taskID = Regist(task);
            Assert.NotEqual(0, taskID);
            var notified = service.WaitFor<TaskData>(x => x.TaskID == taskID);
            Assert.Equal(task.Name, notified.Name);
            var saved = new TaskData(taskID);
            Assert.Equal(task.Name, saved.Name);
            Assert.True(saved.BackupBeginTime > DateTime.Now && saved.BackupBeginTime <= DateTime.Now.AddDays(1));
            Assert.Equal(9, saved.BackupBeginTime.Hour);
            // Maintenance is scheduled between 23 and 24 hours ahead.
            Assert.InRange(saved.MaintenanceBeginTime, DateTime.Now.AddHours(23), DateTime.Now.AddHours(24));
            Assert.Contains(RunningService.EventLogEntries(), x => x.InstanceId == (long)EventLogID.TaskRegist && x.Message.Contains(task.Name));

            // Copying from the saved task keeps its ID, so registering updates it: the same ID
            // returns and an update entry is logged.
            var changed = new TaskData(saved, "renamed", false, 10 * 60, "/src2", saved.TargetAccount);
            Assert.Equal(taskID, Regist(changed));
            Assert.Equal("renamed", new TaskData(taskID).Name);
            Assert.Equal("/src2", new TaskData(taskID).SourcePath);
            Assert.Contains(RunningService.EventLogEntries(), x => x.InstanceId == (long)EventLogID.TaskUpdate && x.Message.Contains("renamed"));

            int limit = Config.TaskLimit;
            // With a limit of 1 and one task saved, a new task is refused with NG and this
            // message; the limit is restored in finally.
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
            // A local backup notifies exactly Running then Waiting.
            Assert.Equal(new List<Statuses> { Statuses.Running, Statuses.Waiting }, service.StatusesOf(taskID));
            var saved = new TaskData(taskID);
            Assert.NotEqual(0, saved.LastBackupEndTime.Ticks);
            Assert.Equal(Statuses.Waiting, saved.Status);

            string report = global::TalreTix.ReportFile.ReportFileName(taskID);
            // The report is written after the status notification, so it is polled for up to about
            // 5 seconds until it exists and holds the given text.
            for (int i = 0; i < 50 && !(File.Exists(report) && File.ReadAllText(report).Contains("中断")); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            var lines = File.ReadAllLines(report);
            // The report starts with a tab-separated header, and event IDs appear between tabs.
            Assert.Equal("Date Time\tEvent ID", lines[0]);
            Assert.Contains(lines, x => x.Contains($"\t{(int)EventLogID.TaskStart}\t"));
            Assert.Contains(lines, x => x.Contains($"\t{(int)EventLogID.TaskStop}\t"));
        }

        [Fact]
        public void TaskInfoNotifiesOneTaskOrAllAndRefusesAnUnknownOne()
        {
            int first = RegistLocal(out _);
            int second = RegistLocal(out _);
            var responce = service.Send(new TaskInfoCmd(second));
            Assert.Equal(CommCommand.ResponceCodes.OK, responce.ResponceCode);
            // Asking for one task answers OK with its ID and notifies that task.
            Assert.Equal((uint)second, responce.Value);
            service.WaitFor<TaskData>(x => x.TaskID == second);

            // ID 0 asks for all tasks, so the first one is notified too; an unknown ID answers NG.
            Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskInfoCmd(0)).ResponceCode);
            service.WaitFor<TaskData>(x => x.TaskID == first);
            Assert.Equal(CommCommand.ResponceCodes.NG, service.Send(new TaskInfoCmd(9999)).ResponceCode);
        }

        [Fact]
        public void TaskRemoveDeletesTheTaskItsReportAndMonitoringFile()
        {
            int taskID = RegistLocal(out _);
            // Running the task once creates its report; an empty monitoring file is added so both
            // deletions can be checked.
            service.Send(new TaskStartCmd((uint)taskID));
            service.WaitForStatus(taskID, Statuses.Waiting, Statuses.Error);
            string report = global::TalreTix.ReportFile.ReportFileName(taskID);
            string monitoring = Path.Combine(global::TalreTix.Program.ProgramDataPath, $"FileMonitoring{taskID}.txt");
            File.WriteAllText(monitoring, "");

            var responce = service.Send(new TaskRemoveCmd(taskID));
            Assert.Equal(CommCommand.ResponceCodes.OK, responce.ResponceCode);
            // Removal is notified through the client's int handler with the task ID.
            Assert.Equal(taskID, service.WaitFor<int>(x => x == taskID));
            // Loading a removed task throws exactly Exception.
            Assert.Throws<Exception>(() => new TaskData(taskID));
            // The report is deleted after the answer, so it is polled for up to about 5 seconds.
            for (int i = 0; i < 50 && File.Exists(report); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.False(File.Exists(report));
            Assert.False(File.Exists(monitoring));
            Assert.Contains(RunningService.EventLogEntries(), x => x.InstanceId == (long)EventLogID.TaskRemove);
            // Removing the same task again answers NG.
            Assert.Equal(CommCommand.ResponceCodes.NG, service.Send(new TaskRemoveCmd(taskID)).ResponceCode);
        }

        [Fact]
        public void RunningTaskIsReportedStoppedAndStoppedAgainWhenRegistered()
        {
            var silent = RunningService.SilentServer();
            try
            {
                var task = RunningService.NewTask(new AmazonS3Account(Config.RootNamePrifix) { ID = "id", Key = "key", TargetName = "bucket" }, RunningService.NewFolder("source"));
                int taskID = Regist(task);
                // Stopping a task that is not running answers NG.
                Assert.Equal(CommCommand.ResponceCodes.NG, service.Send(new TaskStopCmd(taskID)).ResponceCode);

                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStartCmd((uint)taskID)).ResponceCode);
                service.WaitForStatus(taskID, Statuses.Running);
                // While running, GetRunningTaskCmd returns its ID and a second start is refused.
                Assert.Equal((uint)taskID, service.Send(new GetRunningTaskCmd()).Value);
                Assert.Equal(CommCommand.ResponceCodes.NG, service.Send(new TaskStartCmd((uint)taskID)).ResponceCode);
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStopCmd(taskID)).ResponceCode);
                service.WaitForStatus(taskID, Statuses.StopProcessing);
                // After StopProcessing the task ends in Error or Waiting, since its login never
                // completed.
                service.WaitForStatus(taskID, Statuses.Error, Statuses.Waiting);

                // Registering a running task stops it first, without a status of its own, and
                // the new settings are saved after it has ended.
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStartCmd((uint)taskID)).ResponceCode);
                System.Threading.Thread.Sleep(500);
                // Statuses notified so far are counted so only those after the registration are
                // checked.
                int count = service.StatusesOf(taskID).Count;
                Assert.Equal(taskID, Regist(new TaskData(new TaskData(taskID), "updated", false, 60, task.SourcePath, task.TargetAccount)));
                Assert.DoesNotContain(Statuses.StopProcessing, service.StatusesOf(taskID).Skip(count));
                var saved = new TaskData(taskID);
                Assert.Equal("updated", saved.Name);
                Assert.NotEqual(Statuses.Error, saved.Status);
                // A value of 0 means no task is running.
                Assert.Equal(0u, service.Send(new GetRunningTaskCmd()).Value);
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new GetReadyTaskNumsCmd()).ResponceCode);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void ABackupDueWhileAnotherRunsWaitsUntilItEnds()
        {
            var silent = RunningService.SilentServer();
            try
            {
                // The S3 task hangs on the silent listener, keeping it running while the local
                // tasks are started.
                int first = Regist(RunningService.NewTask(new AmazonS3Account(Config.RootNamePrifix) { ID = "id", Key = "key", TargetName = "bucket" }, RunningService.NewFolder("source")));
                int second = RegistLocal(out _);
                int withdrawn = RegistLocal(out _);
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStartCmd((uint)first)).ResponceCode);
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStartCmd((uint)second)).ResponceCode);
                // The second task queues as Ready, one ready task in all, while the first still
                // runs.
                service.WaitForStatus(second, Statuses.Ready);
                Assert.Equal(1u, service.Send(new GetReadyTaskNumsCmd()).Value);
                Assert.Equal((uint)first, service.Send(new GetRunningTaskCmd()).Value);
                Assert.Equal(CommCommand.ResponceCodes.NG, service.Send(new TaskStartCmd((uint)second)).ResponceCode);
                // A second start of a queued task is refused, and its saved status stays
                // Unexecuted while it waits.
                Assert.Equal(Statuses.Unexecuted, new TaskData(second).Status);

                // A waiting task that is stopped goes back to the status it had and is not started.
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStartCmd((uint)withdrawn)).ResponceCode);
                service.WaitForStatus(withdrawn, Statuses.Ready);
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStopCmd(withdrawn)).ResponceCode);
                service.WaitForStatus(withdrawn, Statuses.Unexecuted);

                // Stopping the first task lets the queued one run to Waiting and empties the
                // queue.
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStopCmd(first)).ResponceCode);
                service.WaitForStatus(second, Statuses.Waiting);
                Assert.Equal(new List<Statuses> { Statuses.Ready, Statuses.Running, Statuses.Waiting }, service.StatusesOf(second));
                // The withdrawn task was never started: only Ready and back to Unexecuted.
                Assert.Equal(new List<Statuses> { Statuses.Ready, Statuses.Unexecuted }, service.StatusesOf(withdrawn));
                Assert.Equal(0u, service.Send(new GetReadyTaskNumsCmd()).Value);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void VersionSettingsConfigurationAndTokensAreAnswered()
        {
            var version = service.Send(new GetServiceVersionCmd());
            Assert.Equal(CommCommand.ResponceCodes.OK, version.ResponceCode);
            // The version arrives in the response message.
            Assert.False(string.IsNullOrEmpty(version.Message));

            var settings = new CommonSettings { ProxyEnable = true, ProxyAddress = "127.0.0.1", ProxyPort = 3128, BackupServiceProcessPriority = 1 };
            Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new SetCommonSettingsCmd(settings)).ResponceCode);
            var saved = new CommonSettings();
            saved.LoadData();
            Assert.Equal(3128, saved.ProxyPort);
            Assert.Equal(new Uri("http://127.0.0.1:3128/"), ((System.Net.WebProxy)System.Net.WebRequest.DefaultWebProxy).Address);
            // Saving the settings applies the proxy as the default web proxy and priority 1 as
            // BelowNormal.
            Assert.Equal(System.Diagnostics.ProcessPriorityClass.BelowNormal, System.Diagnostics.Process.GetCurrentProcess().PriorityClass);

            // Settings that arrive in pieces are read whole before they are saved.
            settings.ProxyPort = 8080;
            // Pauses as Send does before connecting to the pipe directly, then writes the command
            // split by WriteInPieces with 20.
            System.Threading.Thread.Sleep(100);
            using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", "MiveLorServerPipe", System.IO.Pipes.PipeDirection.InOut))
            {
                pipe.Connect(5000);
                global::MiveLor.Tests.Client.CommClientTests.WriteInPieces(pipe, new SetCommonSettingsCmd(settings).DataBuffer, 20);
                // The reply must start with a full length prefix of BUFFERLENGTHSIZE bytes.
                Assert.Equal(CommCommand.BUFFERLENGTHSIZE, pipe.Read(new byte[CommCommand.BUFFERLENGTHSIZE], 0, CommCommand.BUFFERLENGTHSIZE));
            }
            saved.LoadData();
            Assert.Equal(8080, saved.ProxyPort);
            // Default settings remove the default web proxy.
            service.Send(new SetCommonSettingsCmd(new CommonSettings()));
            Assert.Null(System.Net.WebRequest.DefaultWebProxy);

            // A token the service keeps is written back to the registry when the client says it changed.
            var guid = Guid.NewGuid();
            OAuth2TokenManager.UpdateEntry(guid, new OAuth2Token("access", "refresh"));
            var hive = Config.IsUseLocalMachineKey ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
            using (var key = hive.OpenSubKey(Config.RegKeySubPath + @"\TokenManager", true))
            {
                // Deleting the registry value leaves only the manager's in-memory entry, so a
                // value found afterwards was written by the notify command; it is deleted again
                // after the check.
                key.DeleteValue(guid.ToString());
            }
            Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TokenUpdateNotifyCmd(guid)).ResponceCode);
            using (var key = hive.OpenSubKey(Config.RegKeySubPath + @"\TokenManager", true))
            {
                Assert.Equal("access", new OAuth2Token((string)key.GetValue(guid.ToString())).AccessToken);
                key.DeleteValue(guid.ToString());
            }

            // The configuration: its file, and the Box client that the client's start takes from it.
            var configuration = service.Send(new GetConfigurationCmd());
            // The response message is this process's configuration file path, and the data itself
            // arrives as a notification.
            Assert.Equal(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, configuration.Message);
            var data = service.WaitFor<ConfigurationData>();
            Assert.Equal("box-client", data.Box_ClientID);
            BoxAccount.ClientID = "";
            // The client's private static handler is invoked by reflection with a null sender to
            // show it fills BoxAccount from the notified data.
            typeof(MiveLor.Program).GetMethod("OnConfigurationNotify", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { null, new ConfigurationNotifyEventArgs(data) });
            Assert.Equal("box-client", BoxAccount.ClientID);
            Assert.Equal("box-secret", BoxAccount.ClientSecret);

            // Restart is sent last because it restarts the service under test.
            Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new ServiceRestartCmd()).ResponceCode);
        }

        [Fact]
        public void DownloadsCopyTheReportZipTheLogsAndStop()
        {
            int taskID = RegistLocal(out _);
            service.Send(new TaskStartCmd((uint)taskID));
            service.WaitForStatus(taskID, Statuses.Waiting, Statuses.Error);
            // The pause lets the report be written after the run ends.
            System.Threading.Thread.Sleep(500);
            string folder = RunningService.NewFolder("download");

            string copy = Path.Combine(folder, "report.log");
            var responce = service.Send(new ReportFileDownloadCmd(taskID, copy));
            // The response value is the download ID; the first notification that is no longer
            // Ongoing is the end.
            var end = service.WaitFor<DownloadNotifyEventArgs>(x => x.DownloadID == (int)responce.Value && x.NotifyData.Status != DownloadNotifyData.DownloadNotifyStatus.Ongoing);
            Assert.Equal(DownloadNotifyData.DownloadNotifyStatus.Complate, end.NotifyData.Status);
            Assert.Equal(File.ReadAllText(global::TalreTix.ReportFile.ReportFileName(taskID)), File.ReadAllText(copy));

            // The logs are zipped over a file that is already there.
            string zip = Path.Combine(folder, "logs.zip");
            // An existing file is put where the zip goes, so the archive must replace it and still
            // open with entries.
            File.WriteAllText(zip, "old");
            responce = service.Send(new AppLogFileDownloadCmd(zip));
            end = service.WaitFor<DownloadNotifyEventArgs>(x => x.DownloadID == (int)responce.Value && x.NotifyData.Status != DownloadNotifyData.DownloadNotifyStatus.Ongoing);
            Assert.Equal(DownloadNotifyData.DownloadNotifyStatus.Complate, end.NotifyData.Status);
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.NotEmpty(archive.Entries);
            }

            // A big report is stopped while it is copied.
            string big = global::TalreTix.ReportFile.ReportFileName(99999);
            using (var stream = File.Create(big))
            {
                stream.SetLength(512L * 1024 * 1024);
            }
            try
            {
                string partial = Path.Combine(folder, "big.log");
                responce = service.Send(new ReportFileDownloadCmd(99999, partial));
                Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new DownloadStopCmd((int)responce.Value)).ResponceCode);
                end = service.WaitFor<DownloadNotifyEventArgs>(x => x.DownloadID == (int)responce.Value && x.NotifyData.Status != DownloadNotifyData.DownloadNotifyStatus.Ongoing);
                // A stopped download ends as Abort and leaves no partial file.
                Assert.Equal(DownloadNotifyData.DownloadNotifyStatus.Abort, end.NotifyData.Status);
                Assert.False(File.Exists(partial));
            }
            finally
            {
                // The big report and download folder are removed even when an assertion fails.
                File.Delete(big);
                Directory.Delete(folder, true);
            }
        }
    }
}
