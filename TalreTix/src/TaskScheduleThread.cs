/*
 * Runs a background loop that periodically checks a shared task list and raises events when a
 * task's maintenance time, fixed start time or cyclic interval has arrived. Start takes the list
 * and launches the thread. Dispose sets the exit flag, signals the wait event so the loop wakes at
 * once, and then blocks until the thread ends. Handlers run on this thread, once per check for
 * every task whose condition still holds.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace TalreTix
{
    public class TaskScheduleThread:IDisposable
    {
        /// <summary>
        /// Returns a 64-bit count of milliseconds since the system started. It does not follow
        /// wall-clock changes, so cyclic intervals are not affected by clock adjustments.
        /// </summary>
        [DllImport("kernel32")]
        extern static ulong GetTickCount64();

        /// <summary>
        /// スケジュール起動イベントハンドラ
        /// </summary>
        public event EventHandler<TaskData> OnScheduleUpTime;
        /// <summary>
        /// Raised when a task with status Waiting, Running or Unexecuted has reached its
        /// maintenance start time.
        /// </summary>
        public event EventHandler<TaskData> OnMaintenanceStart;

        private Thread ScheduleThread { get; set; }
        /// <summary>
        /// This event is never reset. Once Dispose sets it, every wait returns immediately until
        /// the loop sees the exit flag.
        /// </summary>
        private ManualResetEvent ThreadResumeEvent;
        /// <summary>
        /// This is the caller's own list object, not a copy. Its tasks are read again on each pass.
        /// </summary>
        private List<TaskData> TaskDataList;

        bool IsThreadExit { get; set; } = false;

        public TaskScheduleThread()
        {
        }

        /// <summary>
        /// スレッド起動
        /// </summary>
        public void Start(List<TaskData> tasklist)
        {
            TaskDataList = tasklist;
            ThreadResumeEvent = new ManualResetEvent(false);
            ScheduleThread = new Thread(TaskScheduleThreadFunc);
            // The thread is marked as background so that it does not keep the process alive on its
            // own.
            ScheduleThread.IsBackground = true;
            ScheduleThread.Start();
        }

        /// <summary>
        /// スケジュールを監視して、起動時刻になったら Task に配置する
        /// </summary>
        private void TaskScheduleThreadFunc()
        {
            Functions.DebugLog("TaskScheduleThreadFunc Thread Start");
            while (true)
            {
                // 各スケジュールチェック時刻 or スレッド終了指定まで待機
                ThreadResumeEvent.WaitOne(Config.ScheduleCheckInterval);

                // スケジュールチェック終了
                if (IsThreadExit || TaskInfo.IsEndService) {
                    // The exit condition is checked after each wake, so Dispose or the service-end
                    // flag stops the loop before another pass starts.
                    break;
                }

                var hm = DateTime.Now;
                // Seconds are dropped before comparing, so a time that includes seconds fires up
                // to a minute late. At 10:30:45, hm is 10:30:00, so a BackupBeginTime of 10:30:00
                // fires, but one of 10:30:20 waits until 10:31.
                hm = new DateTime(hm.Year, hm.Month, hm.Day ,hm.Hour,hm.Minute,0);

                // スケジュール通知
                // ※時刻順にしないと、バックオフ対象を待ち時間より先に起動してしまったりミスが発生する
                foreach (var task in TaskDataList.OrderBy(x=> x.CreateTime)) {
                    // 待機、バックアップの場合
                    if (task.Status == Statuses.Waiting || task.Status == Statuses.Running || task.Status == Statuses.Unexecuted) {
                        // This check runs for every active task, whatever its schedule class. The
                        // event is raised again on every pass while the time is past, and nothing
                        // here records that it has already fired.
                        if (task.MaintenanceBeginTime <= hm) {
                            OnMaintenanceStart?.Invoke(this, task);
                        }
                        if (task.ScheduleClass == ScheduleClasses.FixedTime) {
                            // 指定時刻に起動する場合
                            if (task.BackupBeginTime <= hm) {
                                // タスク配置へ通知
                                OnScheduleUpTime?.Invoke(this, task);
                            }
                        }
                        else if (task.ScheduleClass == ScheduleClasses.Cyclic) {
                            // 繰り返し起動で、起動時刻を超えていたら
                            var nowTime = GetUpTime();
                            // CyclicTaskLastTime must come from the same uptime clock. For
                            // example, a last time of 1:00:00 of uptime and a current uptime of
                            // 1:31:00 give 31 minutes elapsed. In test mode CyclicMinutes counts
                            // seconds, so a value of 30 fires after 30 seconds instead of 30
                            // minutes.
                            TimeSpan elapsedTime = nowTime - task.CyclicTaskLastTime;
                            // 時間短縮フラグ
                            if (Config.IsCyclicTaskTest) {
                                // 繰り返し時間が経過したら
                                if (elapsedTime >= new TimeSpan(0, 0, task.CyclicMinutes)) {
                                    // タスク配置へ通知
                                    OnScheduleUpTime?.Invoke(this, task);
                                }
                            }
                            else {
                                // 繰り返し時間が経過したら
                                if (elapsedTime >= new TimeSpan(0, task.CyclicMinutes, 0)) {
                                    // タスク配置へ通知
                                    OnScheduleUpTime?.Invoke(this, task);
                                }
                            }
                        }
                    }
                }
            }
            Functions.DebugLog("TaskScheduleThreadFunc Thread Exit");
        }


        /// <summary>
        /// フリーズを含まない経過時間を取得
        /// </summary>
        /// <returns>パソコンの起動経過時間</returns>
        public static TimeSpan GetUpTime()
        {
            return TimeSpan.FromMilliseconds(GetTickCount64());
        }


        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // There is nothing to stop if Start was never called.
            if (ScheduleThread == null) return;
            if (disposing) {
                // リソース解放
                IsThreadExit = true;
                if (ScheduleThread != null) {
                    // The exit flag is set before this signal, so the woken loop breaks instead of
                    // running another pass.
                    ThreadResumeEvent.Set();
                    // Polls every 100 ms and blocks until any pass in progress, including its
                    // event handlers, has finished.
                    while (ScheduleThread.IsAlive) {
                        Thread.Sleep(100);
                    }
                    ScheduleThread = null;
                }
            }
        }
        #endregion
    }
}
