/*
 * Runs S3 and Azure tasks against the local services, once for each account type. A backup to a
 * root that exists must end Waiting with an end time. A backup to a root that does not exist must
 * end in Error and leave an event log entry. Maintenance must delete only items whose not-exists
 * date is past the delay. Each test starts with no tasks and with Config pointed at the local
 * services.
 */
using System;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.Service
{
    public class CloudStorageTests : IDisposable
    {
        public CloudStorageTests()
        {
            RunningService.RemoveAllTasks();
            StandIns.Use();
        }

        public void Dispose()
        {
            RunningService.RemoveAllTasks();
        }

        [Theory]
        [InlineData(AccountTypes.AmazonS3)]
        [InlineData(AccountTypes.MSAzure)]
        public void BackupRunsToItsEndAndAMissingRootIsAnError(AccountTypes type)
        {
            string target = StandIns.UniqueName("target");
            // The root gets the prefix here, while Account takes the bare target name and adds the
            // prefix itself.
            StandIns.CreateRoot(type, Config.RootNamePrifix + target);
            using (var service = new RunningService())
            {
                // Registers a task with a new source folder, starts it, and waits until it is
                // Waiting or Error.
                int Start(string name)
                {
                    var task = RunningService.NewTask(StandIns.Account(type, name), RunningService.NewFolder("source"));
                    int taskID = (int)service.Send(new TaskRegistCmd(task)).Value;
                    Assert.Equal(CommCommand.ResponceCodes.OK, service.Send(new TaskStartCmd((uint)taskID)).ResponceCode);
                    service.WaitForStatus(taskID, Statuses.Waiting, Statuses.Error);
                    return taskID;
                }
                int found = Start(target);
                Assert.Equal(Statuses.Waiting, new TaskData(found).Status);
                // A non-zero end time shows that the run reached its end.
                Assert.NotEqual(0, new TaskData(found).LastBackupEndTime.Ticks);

                // This root is never created.
                string missing = StandIns.UniqueName("missing");
                int missed = Start(missing);
                Assert.Equal(Statuses.Error, new TaskData(missed).Status);
                Assert.Contains(RunningService.EventLogEntries(), x => x.InstanceId == (long)EventLogID.BackupFailed && x.Message.Contains(missing));
            }
        }

        [Theory]
        [InlineData(AccountTypes.AmazonS3)]
        [InlineData(AccountTypes.MSAzure)]
        public void MaintenanceDeletesOnlyItemsPastTheirDelay(AccountTypes type)
        {
            string target = StandIns.UniqueName("maintained");
            string root = Config.RootNamePrifix + target;
            StandIns.CreateRoot(type, root);
            // 40 days is past the 30-day delay set below, 10 days is not, and an item without a
            // date is not marked as missing at all.
            StandIns.Put(type, root, "overdue.txt", DateTime.Now.AddDays(-40));
            StandIns.Put(type, root, "recent.txt", DateTime.Now.AddDays(-10));
            StandIns.Put(type, root, "present.txt", null);

            var task = RunningService.NewTask(StandIns.Account(type, target), RunningService.NewFolder("source"));
            task.IsDelayedAutoDelete = true;
            task.DelayedAutoDeleteDays = 30;
            task.IsTargetOnlyFileMark = true;
            Assert.True(task.SaveData());
            // The task's registry key is under the same hive that Config uses.
            var hive = Config.IsUseLocalMachineKey ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
            using (var key = hive.OpenSubKey(Config.RegKeySubPath + @"\TaskID:" + task.TaskID, true))
            {
                // A start time one minute in the past makes maintenance due as soon as the service
                // starts.
                key.SetValue("MaintenanceBeginTime", DateTime.Now.AddMinutes(-1).ToString());
            }

            using (new RunningService())
            {
                // Polls for up to 100 × 100 ms, 10 s, while the service runs. Leaving the block
                // stops the service.
                for (int i = 0; i < 100 && StandIns.Exists(type, root, "overdue.txt"); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            Assert.False(StandIns.Exists(type, root, "overdue.txt"));
            Assert.True(StandIns.Exists(type, root, "recent.txt"));
            Assert.True(StandIns.Exists(type, root, "present.txt"));
            // The flag must still be saved after maintenance.
            Assert.True(new TaskData(task.TaskID).IsTargetOnlyFileMark);
        }
    }
}
