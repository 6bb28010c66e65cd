/*
 * Tests how scheduling drives saved tasks: a running service starts due tasks, reschedules due
 * maintenance and cleans up interrupted backups; a cyclic task runs once its cycle has passed; the
 * schedule thread on its own fires only tasks whose time has come and whose status allows it; and
 * each stop trigger of a backup thread notifies its own statuses. Tasks live in the shared
 * registry, so the constructor and Dispose both clear them, giving each test an empty start and
 * leaving nothing for the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalmeLix;
using global::TalreTix;
using Xunit;

namespace MiveLor.Tests.Service
{
    public class ScheduleTests : IDisposable
    {
        public ScheduleTests()
        {
            RunningService.RemoveAllTasks();
        }

        public void Dispose()
        {
            RunningService.RemoveAllTasks();
        }

        /// <summary>
        /// Builds a non-cyclic local-PC task with fresh source and target folders and saves it; a
        /// false from SaveData fails the test here rather than later.
        /// </summary>
        private static TaskData SavedLocalTask()
        {
            var task = RunningService.NewTask(new LocalPCAccount { TargetName = RunningService.NewFolder("target") }, RunningService.NewFolder("source"), false, 0);
            Assert.True(task.SaveData());
            return task;
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about 10 seconds), then asserts once more, so a
        /// condition that never came true fails as an assertion.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void DueTasksAreStartedMaintainedAndCleanedUpByTheService()
        {
            var due = SavedLocalTask();
            // A last backup time one minute ago makes this task due as soon as the service starts.
            due.SetLastBackupTime(null, null, DateTime.Now.AddMinutes(-1));
            var maintained = SavedLocalTask();
            maintained.SetNextMaintenanceTime(true);
            var hive = Config.IsUseLocalMachineKey ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
            using (var key = hive.OpenSubKey(Config.RegKeySubPath + @"\TaskID:" + maintained.TaskID, true))
            {
                // The maintenance time is overwritten in the registry with one minute ago, so
                // maintenance is due at startup.
                key.SetValue("MaintenanceBeginTime", DateTime.Now.AddMinutes(-1).ToString());
            }
            var interrupted = SavedLocalTask();
            // A set processing flag looks like a backup that was cut off, which the service must
            // clean up.
            interrupted.SetBackupProcessingFlag(true);

            using (var service = new RunningService())
            {
                service.WaitForStatus(due.TaskID, Statuses.Running);
                service.WaitForStatus(due.TaskID, Statuses.Waiting);
                // After one run the next begin time must have moved into the future.
                Assert.True(new TaskData(due.TaskID).BackupBeginTime > DateTime.Now);
                WaitUntil(() => new TaskData(maintained.TaskID).MaintenanceBeginTime > DateTime.Now.AddHours(23));
                // Maintenance moves the next maintenance a day ahead without any status
                // notification for the task.
                Assert.Empty(service.StatusesOf(maintained.TaskID));
                WaitUntil(() => !new TaskData(interrupted.TaskID).IsNeedCleanup);
            }
        }

        [Fact]
        public void CyclicTaskRunsWhenItsCycleHasPassed()
        {
            bool isTest = Config.IsCyclicTaskTest;
            // The flag is static and shared with other tests, so its old value is kept and
            // restored in finally.
            Config.IsCyclicTaskTest = true;
            try
            {
                using (var service = new RunningService())
                {
                    var task = RunningService.NewTask(new LocalPCAccount { TargetName = RunningService.NewFolder("target") }, RunningService.NewFolder("source"), true, 2);
                    int taskID = (int)service.Send(new TaskRegistCmd(task)).Value;
                    // One second after registration no status has been notified, since the cycle
                    // has not passed; WaitForStatus then allows up to 20 seconds for the run.
                    Thread.Sleep(1000);
                    Assert.Empty(service.StatusesOf(taskID));
                    service.WaitForStatus(taskID, Statuses.Running);
                    service.WaitForStatus(taskID, Statuses.Waiting);
                    Assert.NotEqual(0, new TaskData(taskID).LastBackupEndTime.Ticks);
                }
            }
            finally
            {
                Config.IsCyclicTaskTest = isTest;
            }
        }

        [Fact]
        public void SchedulerFiresOnlyDueTasksInARunnableStatus()
        {
            // Builds an unsaved task in the given status, with no account, cyclic ones with time 2
            // and the others with 0; the name is the status plus "-cyclic" for cyclic ones, which
            // is what the handlers record.
            TaskData Task(Statuses status, bool isCyclic, Action<TaskData> setup)
            {
                var task = new TaskData(new TaskData(), status + (isCyclic ? "-cyclic" : ""), isCyclic, isCyclic ? 2 : 0, "/src", null) { Status = status };
                task.SetNextMaintenanceTime(false);
                setup(task);
                return task;
            }
            var past = DateTime.Now.AddMinutes(-1);
            var future = DateTime.Now.AddHours(1);
            var waiting = Task(Statuses.Waiting, false, x => x.SetLastBackupTime(null, null, past));
            var unexecuted = Task(Statuses.Unexecuted, false, x => x.SetLastBackupTime(null, null, past));
            var notYet = Task(Statuses.Waiting, false, x => x.SetLastBackupTime(null, null, future));
            var error = Task(Statuses.Error, false, x => x.SetLastBackupTime(null, null, past));
            var invalid = Task(Statuses.Invalid, false, x => x.SetLastBackupTime(null, null, past));
            // Last cyclic run three minutes of uptime ago counts as passed; the next task, set to
            // the current uptime, must not fire.
            var cycled = Task(Statuses.Waiting, true, x => x.CyclicTaskLastTime = TaskScheduleThread.GetUpTime() - TimeSpan.FromMinutes(3));
            var cycling = Task(Statuses.Waiting, true, x => x.CyclicTaskLastTime = TaskScheduleThread.GetUpTime());
            // Not due for backup, so it may only start maintenance; the Error one beside it must
            // start neither.
            var maintenance = new TaskData(new TaskData(), "maintenance", false, 0, "/src", null) { Status = Statuses.Unexecuted };
            maintenance.SetLastBackupTime(null, null, future);
            var errorMaintenance = new TaskData(new TaskData(), "error-maintenance", false, 0, "/src", null) { Status = Statuses.Error };

            var backups = new HashSet<string>();
            var maintenances = new HashSet<string>();
            int interval = Config.ScheduleCheckInterval;
            // A 100 ms check interval lets the scheduler check several times during the one-second
            // sleep; the old value is restored in finally.
            Config.ScheduleCheckInterval = 100;
            TaskInfo.IsEndService = false;
            try
            {
                using (var scheduler = new TaskScheduleThread())
                {
                    // Events arrive on the scheduler thread, so the sets are locked; a set also
                    // keeps a task fired on several checks to one entry.
                    scheduler.OnScheduleUpTime += (s, t) => { lock (backups) backups.Add(t.Name); };
                    scheduler.OnMaintenanceStart += (s, t) => { lock (maintenances) maintenances.Add(t.Name); };
                    scheduler.Start(new List<TaskData> { waiting, unexecuted, notYet, error, invalid, cycled, cycling, maintenance, errorMaintenance });
                    Thread.Sleep(1000);
                }
            }
            finally
            {
                Config.ScheduleCheckInterval = interval;
            }
            // Error, Invalid, the future task and the cycling task are absent; an ordinal sort
            // fixes the order compared.
            Assert.Equal(new[] { "Unexecuted", "Waiting", "Waiting-cyclic" }, backups.OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(new[] { "maintenance" }, maintenances);
        }

        /// <summary>
        /// Each trigger maps to the statuses notified on the thread that calls Stop; Update
        /// notifies none.
        /// </summary>
        [Theory]
        [InlineData(StopTrigger.User, new[] { Statuses.StopProcessing })]
        [InlineData(StopTrigger.Remove, new[] { Statuses.Deleting })]
        [InlineData(StopTrigger.Update, new Statuses[0])]
        [InlineData(StopTrigger.System, new[] { Statuses.StopProcessing, Statuses.Error })]
        public void StopTriggersSetTheirStatus(StopTrigger trigger, Statuses[] expected)
        {
            // The login waits on the silent listener, so the backup stays Running until it is
            // stopped.
            var silent = RunningService.SilentServer();
            var running = new ManualResetEvent(false);
            var stopStatuses = new List<Statuses>();
            int stopThread = -1;
            var thread = new BackupExecuteThread_BoxDownload(null, null, null, (s, status) =>
            {
                if (status == Statuses.Running) running.Set();
                // stopThread stays -1 until the test thread sets it, so only statuses notified on
                // the stopping thread are recorded, not those from the backup thread.
                if (Thread.CurrentThread.ManagedThreadId == stopThread) stopStatuses.Add(status);
            }, null, null, null);
            try
            {
                var task = RunningService.NewTask(new AmazonS3Account("") { ID = "id", Key = "key", TargetName = "bucket" }, RunningService.NewFolder("source"));
                Assert.True(thread.Start(task, new CommonSettings(), true, false, false));
                Assert.True(running.WaitOne(10000));
                stopThread = Thread.CurrentThread.ManagedThreadId;
                Assert.True(thread.Stop(trigger));
                thread.Dispose();
                // Compared after Dispose, so every status from the stop has been notified.
                Assert.Equal(expected.ToList(), stopStatuses);
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
