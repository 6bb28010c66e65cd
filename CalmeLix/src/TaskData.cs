/*
 * Holds one backup task's settings and runtime state, stores them as values under a per-task
 * registry subkey, and works out when the task runs next. A task is built new, copied from another
 * task, rebuilt from an existing task with a new schedule, or loaded from the registry by ID.
 * SaveData assigns an ID when needed and writes every value. ChangeStatus,
 * SetBackupProcessingFlag, SetLastBackupTime and the scheduling setters rewrite only a few values,
 * and only in a subkey that already exists. The schedule methods turn ScheduleClass, ScheduleType,
 * Time, DayWeek, MonthlyDate and CyclicMinutes into BackupBeginTime, and registry failures are
 * logged and kept in LastErrorMessage instead of thrown, except in the loading constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using Amazon.S3;
using System.Security.Cryptography;
using System.Windows;
using CalmeLix;

namespace CalmeLix
{
    /// <summary>
    /// タスク情報
    /// </summary>
    [Serializable()]
    public class TaskData
    {
        /// <summary>
        /// タスクID
        /// </summary>
        public int TaskID
        {
            // Zero until SetNewTaskID assigns one or the loading constructor sets it. The registry
            // subkey name is built from this value, so it must be set before any read or write.
            get; 
            private set;
        }

        /// <summary>
        /// 作成日
        /// </summary>
        public DateTime CreateTime
        {
            // A DateTime of zero ticks is used throughout this class to mean "not set". LoadData
            // gets it for missing or unparsable values, and the scheduling code gets it when no
            // run is planned.
            get;
            private set;
        } = new DateTime(0);

        /// <summary>
        /// タスク名
        /// </summary>
        public string Name
        {
            get; 
            private set;
        } = "";
        /// <summary>
        /// バックアップ元
        /// </summary>
        public string SourcePath
        {
            get; 
            private set;
        } = "";

        /// <summary>
        /// スケジュール区分
        /// </summary>
        public ScheduleClasses ScheduleClass
        {
            get;
            private set;
        } = ScheduleClasses.FixedTime;

        /// <summary>
        /// スケジュールタイプ
        /// </summary>
        public ScheduleTypes ScheduleType
        {
            get;
            private set;
        }
        
        /// <summary>
        /// 時刻
        /// </summary>
        public int Time
        { 
            // Minutes after midnight. The schedule methods take the hour as Time/60 and the minute
            // as Time%60, so 630 means 10:30.
            get;
            private set;
        }

        /// <summary>
        /// 曜日
        /// </summary>
        public DayWeeks DayWeek
        {
            // A set of DayWeeks flags. The weekly schedule accepts any day whose flag is present,
            // tested with HasFlag through dicWeek. LoadData and SaveData store it as an int.
            get;
            private set;
        }
        
        /// <summary>
        /// 毎月日
        /// </summary>
        public int MonthlyDate
        {
            // The day of the month for a monthly schedule. The value 100 is handled separately and
            // means the last day of whatever month is being planned.
            get;
            private set;
        } = 1;

        /// <summary>
        /// サイクリック分
        /// </summary>
        public int CyclicMinutes 
        { 
            // The interval for a cyclic schedule, in minutes. When Config.IsCyclicTaskTest is set,
            // SetNextBackupBeginTimeforCyclic treats the same number as seconds.
            get;
            private set;
        } = 120;

        /// <summary>
        /// より古いファイルの削除
        /// </summary>
        public bool IsAutoDelete
        {
            get;
            set;
        }

        /// <summary>
        /// より古いファイルの遅延削除
        /// </summary>
        public bool IsDelayedAutoDelete
        {
            get;
            set;
        }
       
        /// <summary>
        /// 遅延削除日数
        /// </summary>
        public int DelayedAutoDeleteDays
        {
            get;
            set;
        } = 30;

        /// <summary>
        /// ローカルドライブのログ容量が超えた時通知
        /// </summary>
        public bool IsOverCapacityLog
        {
            get;
            set;
        }

        /// <summary>
        /// ローカルドライブログ容量閾値(GB)
        /// </summary>
        public int ThresholdOverCapacity
        {
            get;
            set;
        } = 1;
        /// <summary>
        /// 存在しないファイルの容量が増えたとき通知
        /// </summary>
        public bool IsNotExistsFileCapacityLog
        {
            get;
            set;
        }
        /// <summary>
        /// 存在しないファイルの容量閾値(GB)
        /// </summary>
        public int ThresholdNotExistsFileCapacity
        {
            get;
            set;
        } = 1;

        /// <summary>
        /// バックアップ対象外のファイル拡張子
        /// .[ピリオド]でNGになる為、[セミコロン]で拡張子を指定
        /// </summary>
        public bool IsDoNotExtentions
        {
            get;
            set;
        }
        /// <summary>
        /// バックアップ対象外のファイル拡張子リスト
        /// </summary>
        public string DoNotExtentions
        {
            get;
            set;
        } = "";

        /// <summary>
        /// ファイルサイズ制限
        /// </summary>
        public bool IsFileSizeLimit
        {
            get;
            set;
        }

        /// <summary>
        /// バックアップ対象外ファイルサイズ制限(MB)
        /// </summary>
        public int FileSizeLimit
        {
            get;
            set;
        } = 1;

        /// <summary>
        /// ひとつ前の状態をバックアップ(上書きしない)
        /// </summary>
        public bool IsUseBackupHistory
        {
            get; 
            set;
        } = true;

        /// <summary>
        /// バックアップ履歴数
        /// </summary>
        public int BackupHistoryNums 
        { 
            get;
            set;
        } = 5;

        /// <summary>
        /// (外部ストレージにシステムフォルダがあった時の対策用)
        /// ・登録情報は保持したまま一時的にタスクを無効にできる
        /// ・アプリの再起動後も継続されること
        /// </summary>
        public bool IsInvalid
        {
            get; 
            set;
        }

        /// <summary>
        /// ステータス
        /// </summary>
        public Statuses Status
        {
            // Stored in the registry as the enum name. LoadData and ChangeStatus can replace a
            // loaded value: a run left in progress, or Waiting with no start time, becomes
            // Unexecuted or Waiting.
            get; 
            set;
        } = Statuses.Unexecuted;

        /// <summary>
        /// 警告
        /// </summary>
        public Warnings Warning
        {
            get; 
            set;
        }

        /// <summary>
        /// バックアップ中フラグ
        /// アプリ起動時にバックアップ中だった場合、検索で削除し忘れたファイルを削除する際に利用
        /// </summary>
        private bool IsBackupProcessing
        {
            // Written to the registry only through SetBackupProcessingFlag and SaveData, and read
            // back by LoadData. A value of true that is still set when the task is loaded again
            // shows up through IsNeedCleanup.
            get;
            set;
        }

        /// <summary>
        /// 削除が必要か
        /// </summary>
        public bool IsNeedCleanup
        {
            // Read-only public view of the private in-progress flag, so callers can check it but
            // must use SetBackupProcessingFlag to change it.
            get { return IsBackupProcessing; }
        }

        /// <summary>
        /// 対象先のみに存在するファイルに目印をつける
        /// </summary>
        public bool IsTargetOnlyFileMark
        {
            get; set;
        }


        /// <summary>
        /// バックアップ対象アカウント情報
        /// </summary>
        public IAccount TargetAccount
        {
            // Defaults to an AmazonS3Account built with Config.RootNamePrifix. The loading
            // constructor replaces it with the account type stored in the registry, and the
            // scheduling constructors replace it when given a non-null account.
            get;
            private set;
        } = new AmazonS3Account(Config.RootNamePrifix);

        /// <summary>
        /// 次回バックアップ予定時刻
        /// </summary>
        public DateTime BackupBeginTime
        {
            // Zero ticks when the task is invalid or has ScheduleClass None. IsBeginTimeCheck
            // compares each new candidate against the current value, so the value set last is
            // never chosen again.
            get; 
            private set;
        } = new DateTime(0);

        /// <summary>
        /// 最終バックアップ開始時刻
        /// </summary>
        public DateTime LastBackupStartTime
        {
            get;
            set;
        } = new DateTime(0);

        /// <summary>
        /// 最終バックアップ終了時刻
        /// </summary>
        public DateTime LastBackupEndTime
        {
            get;
            set;
        } = new DateTime(0);

        /// <summary>
        /// 次回メンテナンス予定時刻
        /// </summary>
        public DateTime MaintenanceBeginTime
        {
            get; 
            private set;
        } = new DateTime(0);


        /// <summary>
        /// 最終エラーメッセージ
        /// </summary>
        [NonSerialized()] private string _LastErrorMessage = "";
        public string LastErrorMessage
        {
            // Set by every method that catches a registry failure and by LoadData. The loading
            // constructor throws it as the exception text. It is excluded from binary
            // serialization.
            get { return _LastErrorMessage; }
            private set { _LastErrorMessage = value; }
        }
        /// <summary>
        /// 削除済
        /// </summary>
        [NonSerialized()] private bool _IsRemoved = false;
        public bool IsRemoved
        {
            // Becomes true only after RemoveData deletes the subkey. It lives only in memory and
            // is not serialized.
            get { return _IsRemoved; }
        }
        /// <summary>
        /// サイクリックタスク残り時間
        /// </summary>
        [NonSerialized()] private TimeSpan _CyclicTaskLastTime = new TimeSpan(0);
        public TimeSpan CyclicTaskLastTime
        {
            // Kept only in memory. It is neither saved to the registry nor included in binary
            // serialization.
            get { return _CyclicTaskLastTime; }
            set { _CyclicTaskLastTime = value; }
        }

        /// <summary>
        /// IDと名前を表示用
        /// </summary>
        public string TaskIDName
        {
            // Yields text such as "Task(3:Daily docs)" for log lines, as used by ChangeStatus.
            get { return string.Format("Task({0}:{1})", TaskID.ToString(), this.Name); }
        }


        /// <summary>
        /// 新規生成
        /// </summary>
        public TaskData()
        {
        }
        
        /// <summary>
        /// 複製用
        /// </summary>
        public TaskData(TaskData src)
        {
            // TaskID and CreateTime are not copied and stay zero, so SaveData later gives the copy
            // its own ID and subkey. Status, Warning and the backup and maintenance times also
            // start from their defaults.
            this.Name = src.Name + "-コピー";
            this.SourcePath = src.SourcePath;

            this.Time = src.Time;
            this.ScheduleClass = src.ScheduleClass;
            this.ScheduleType = src.ScheduleType;
            this.DayWeek = src.DayWeek;
            this.MonthlyDate = src.MonthlyDate;
            this.CyclicMinutes = src.CyclicMinutes;
            this.IsAutoDelete = src.IsAutoDelete;
            this.IsDelayedAutoDelete = src.IsDelayedAutoDelete;
            this.DelayedAutoDeleteDays = src.DelayedAutoDeleteDays;

            this.IsOverCapacityLog = src.IsOverCapacityLog;
            this.ThresholdOverCapacity = src.ThresholdOverCapacity;
            this.IsNotExistsFileCapacityLog = src.IsNotExistsFileCapacityLog;
            this.ThresholdNotExistsFileCapacity = src.ThresholdNotExistsFileCapacity;

            this.IsDoNotExtentions = src.IsDoNotExtentions;
            this.DoNotExtentions = src.DoNotExtentions;
            this.IsFileSizeLimit = src.IsFileSizeLimit;
            this.FileSizeLimit = src.FileSizeLimit;

            this.IsUseBackupHistory = src.IsUseBackupHistory;
            this.BackupHistoryNums = src.BackupHistoryNums;

            this.IsInvalid = src.IsInvalid;

            // The in-progress flag is copied as is, so a copy of a task marked in progress also
            // reports IsNeedCleanup.
            this.IsBackupProcessing = src.IsBackupProcessing;
            this.IsTargetOnlyFileMark = src.IsTargetOnlyFileMark;

            // The copy's account comes from Account.CopyAccount applied to the source's account.
            this.TargetAccount = Account.CopyAccount(src.TargetAccount);
        }

        
        /// <summary>
        /// 登録済みを設定
        /// </summary>
        public TaskData(int taskid)
        {
            // The ID must be set first, because LoadData finds the registry subkey by it.
            TaskID = taskid;

            // Keeps the shared TaskInfo.NextTaskID counter past every loaded ID. For example,
            // loading ID 7 while the counter is 5 raises the counter to 8.
            if (TaskInfo.NextTaskID <= TaskID)
            {
                TaskInfo.NextTaskID = TaskID + 1;
            }

            // LoadData reports failure through its return value and LastErrorMessage, so the
            // constructor turns that into an exception and no half-loaded task reaches the caller.
            if (LoadData() == false)
            {
                throw new Exception(LastErrorMessage);
            }

            // These statuses mean work was under way when the values were last written, so after a
            // reload they are reset. A task with no recorded start becomes Unexecuted, any other
            // becomes Waiting. The change is made only in memory; the registry keeps the old text
            // until a later write.
            if (Status == Statuses.Running
                || Status == Statuses.StopProcessing
                || Status == Statuses.Deleting
                )
            {
                if (LastBackupStartTime.Ticks == 0)
                {
                    Status = Statuses.Unexecuted;
                }
                else
                {
                    Status = Statuses.Waiting;
                }
            }
        }

        /// <summary>
        /// Carries over identity and schedule details from an existing task: ID, creation time,
        /// schedule type, weekday flags, month day, time, cyclic minutes and the target-only mark.
        /// A rebuilt task therefore keeps its subkey. ScheduleClass and the deletion, notice and
        /// history options are not copied and start at their defaults.
        /// </summary>
        private void CopyOriginal(TaskData src)
        {
            this.TaskID = src.TaskID;
            this.CreateTime = src.CreateTime;
            this.ScheduleType = src.ScheduleType;
            this.DayWeek = src.DayWeek;
            this.MonthlyDate = src.MonthlyDate;
            this.Time = src.Time;
            this.CyclicMinutes = src.CyclicMinutes;
            this.IsTargetOnlyFileMark = src.IsTargetOnlyFileMark;
        }



        /// <summary>
        /// 都度
        /// </summary>
        public TaskData(TaskData orgtask, string name, string path, IAccount account)
        {
            // After the copy, ScheduleClass is set to None, so SetNextBackupBeginTime gives this
            // task a zero BackupBeginTime and no scheduled run.
            CopyOriginal(orgtask);

            this.Name = name;
            ScheduleClass = ScheduleClasses.None;
            SourcePath = path;
            // A null account falls back to a new AmazonS3Account, the same default used by the
            // property initializer.
            this.TargetAccount = account != null ? account : new AmazonS3Account(Config.RootNamePrifix);
        }

        /// <summary>
        /// 登録
        /// </summary>
        public TaskData(TaskData orgtask, string name, bool isCyclic, int time, string path, IAccount account)
        {
            CopyOriginal(orgtask);

            this.Name = name;

            //指定期間
            if (isCyclic == true)
            {
                // For a cyclic task, time is read as the interval in minutes.
                ScheduleClass = ScheduleClasses.Cyclic;
                CyclicMinutes = time;
            }
            //指定時刻
            else
            {
                // On this branch ScheduleClass keeps its FixedTime default, and time is read as
                // minutes after midnight for a daily run.
                ScheduleType = ScheduleTypes.Daily;
                Time = time;
            }
            SourcePath = path;
            this.TargetAccount = account != null ? account : new AmazonS3Account(Config.RootNamePrifix);
        }

        /// <summary>
        /// 週刻
        /// </summary>
        public TaskData(TaskData orgtask, string name, DayWeeks dayweek, int time, string path, IAccount account)
        {
            CopyOriginal(orgtask);

            this.Name = name;
            // ScheduleClass keeps its FixedTime default, so SetNextBackupBeginTime sends this task
            // to the weekly calculation.
            ScheduleType = ScheduleTypes.Weekly;
            DayWeek = dayweek;
            Time = time;
            SourcePath = path;
            this.TargetAccount = account != null ? account : new AmazonS3Account(Config.RootNamePrifix);
        }

        /// <summary>
        /// 月刻
        /// </summary>
        public TaskData(TaskData orgtask, string name, int date, int time, string path, IAccount account)
        {
            CopyOriginal(orgtask);

            this.Name = name;
            // ScheduleClass keeps its FixedTime default, so SetNextBackupBeginTime sends this task
            // to the monthly calculation. A date of 100 selects the last day of the month.
            ScheduleType = ScheduleTypes.Monthly;
            MonthlyDate = date;
            Time = time;
            SourcePath = path;
            this.TargetAccount = account != null ? account : new AmazonS3Account(Config.RootNamePrifix);
        }



        /// <summary>
        /// 新規TaskIDを作成して代入
        /// </summary>
        public void SetNewTaskID()
        {
            // Runs only for a task without an ID, so repeated saves keep the same ID, CreateTime
            // and subkey.
            if (TaskID == 0)
            {
                TaskID = TaskInfo.CreateNextTaskID();
                CreateTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 次回バックアップ開始時刻を計算して設定
        /// </summary>
        public void SetNextBackupBeginTime(bool isSave)
        {
            // An invalid task gets a zero time, whatever its schedule, until it is marked valid
            // again and this method runs again.
            if (IsInvalid == true)
            {
                BackupBeginTime = new DateTime(0);
                return;
            }

            // Cyclic has no case here, so a cyclic task leaves BackupBeginTime unchanged.
            // SetNextBackupBeginTimeforCyclic is the method that sets a time from CyclicMinutes.
            switch (ScheduleClass)
            {
                case ScheduleClasses.None:
                    BackupBeginTime = new DateTime(0);
                    break;

                case ScheduleClasses.FixedTime:
                    switch (ScheduleType)
                    {
                        case ScheduleTypes.Daily:
                            SetNextBackupBeginTimeforDaily();
                            break;

                        case ScheduleTypes.Weekly:
                            SetNextBackupBeginTimeforWeekly();
                            break;

                        case ScheduleTypes.Monthly:
                            SetNextBackupBeginTimeforMonthly();
                            break;
                    }
                    break;
            }

            // Only the BackupBeginTime value is written. OpenSubKey returns null for a task that
            // has never been saved, and then nothing is written and no error is recorded.
            if (isSave == true)
            {
                RegistryKey mainkey = Config.IsUseLocalMachineKey == true ? Registry.LocalMachine : Registry.CurrentUser;
                RegistryKey subkey = null;

                try
                {
                    subkey = mainkey.OpenSubKey(GetRegistryKeyName(), true);
                    if (subkey != null)
                    {
                        subkey.SetValue("BackupBeginTime", BackupBeginTime.ToString());
                        subkey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Functions.TraceLog("TaskData.SetNextBackupBeginTime error : " + ex.Message);
                    LastErrorMessage = ex.Message;
                }
                finally
                {
                    if (subkey != null)
                    {
                        subkey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 次回メンテナンスを設定する
        /// </summary>
        public void SetNextMaintenanceTime(bool isSave)
        {
            DateTime now = DateTime.Now;
            // Seconds are dropped so the result falls on a whole minute. At 13:45:30 the next
            // maintenance time becomes 13:45:00 on the following day.
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            TimeSpan ts = new TimeSpan(24, 0, 0);
            MaintenanceBeginTime = now + ts;

            if (isSave == true)
            {
                RegistryKey mainkey = Config.IsUseLocalMachineKey == true ? Registry.LocalMachine : Registry.CurrentUser;
                RegistryKey subkey = null;

                try
                {
                    // As in the other partial writers, a missing subkey leaves the registry
                    // untouched and LastErrorMessage unchanged.
                    subkey = mainkey.OpenSubKey(GetRegistryKeyName(), true);
                    if (subkey != null)
                    {
                        subkey.SetValue("MaintenanceBeginTime", MaintenanceBeginTime.ToString());
                        subkey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Functions.TraceLog("TaskData.SetNextMaintenanceTime Error : " + ex.Message);
                    LastErrorMessage = ex.Message;
                }
                finally
                {
                    if (subkey != null)
                    {
                        subkey.Close();
                    }
                }
            }
        }


        /// <summary>
        /// サイクリックバックアップの場合は、今から数分
        /// </summary>
        public void SetNextBackupBeginTimeforCyclic()
        {
            DateTime now = DateTime.Now;
            // The current time is truncated to the minute before the interval is added. With
            // CyclicMinutes 120 at 09:10:42, the next run is 11:10:00.
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            TimeSpan ts;
            // Test mode reads CyclicMinutes as seconds, so the same value of 120 gives a run two
            // minutes after the truncated current time.
            if (Config.IsCyclicTaskTest == true)
            {
                ts = new TimeSpan(0, 0, CyclicMinutes);
                BackupBeginTime = now + ts;
            }
            else
            {
                ts = new TimeSpan(0, CyclicMinutes, 0);
                BackupBeginTime = now + ts;
            }
        }

        /// <summary>
        /// 指定時刻
        /// </summary>
        private void SetNextBackupBeginTimeforDaily()
        {
            DateTime now = DateTime.Now;
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            
            // The first candidate is today at the configured clock time, taken from the minute
            // count in Time.
            DateTime beginTime = new DateTime(now.Year, now.Month, now.Day, Time/60, Time%60, 0);
            // A time that has already passed today, or that equals the current BackupBeginTime,
            // moves to tomorrow. With now 10:30 and Time 630, 10:30 today is not later than now,
            // so the run becomes 10:30 tomorrow.
            if (IsBeginTimeCheck(now, beginTime) == false)
            {
                beginTime = beginTime.AddDays(1);
            }
            BackupBeginTime = beginTime;
        }

        /// <summary>
        /// 曜日指定
        /// </summary>
        private void SetNextBackupBeginTimeforWeekly()
        {
            DateTime now = DateTime.Now;
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);

            DayWeeks week;

            // The search starts with today at the configured time and moves one day at a time
            // until it finds an allowed weekday whose time is still ahead.
            DateTime beginTime = new DateTime(now.Year, now.Month, now.Day, Time / 60, Time % 60, 0);
            for (; ; )
            {
                // For example, take DayWeek Monday|Thursday, Time 600, and now Thursday 15:00.
                // Thursday 10:00 has passed; Friday, Saturday and Sunday are not set; the result
                // is Monday 10:00.
                week = dicWeek[beginTime.DayOfWeek];
                if (DayWeek.HasFlag(week) == true && IsBeginTimeCheck(now, beginTime) == true)
                {
                    break;
                }
                beginTime = beginTime.AddDays(1);
            }

            BackupBeginTime = beginTime;
        }

        /// <summary>
        /// 毎月指定
        /// </summary>
        private void SetNextBackupBeginTimeforMonthly()
        {
            // Unlike the daily and weekly methods, the current time here keeps its seconds.
            // Candidates are always on whole minutes.
            DateTime now = DateTime.Now;

            DateTime beginTime = new DateTime(0);

            //末日
            if (MonthlyDate == 100)
            {
                // The value 100 plans for this month's last day. If that time has passed, the step
                // below moves to the last day of the next month.
                beginTime = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month), Time / 60, Time % 60, 0);
                if (IsBeginTimeCheck(now, beginTime) == false)
                {
                    // For the last-day case, the day after the month's end goes one month on and
                    // back one day, keeping the clock time. From Jan 31 the result is Feb 28 or
                    // Feb 29, and from Apr 30 it is May 31.
                    beginTime = beginTime.AddDays(1).AddMonths(1).AddDays(-1);
                }
            }
            else
            {
                // The search tries each month in turn, starting with the current one, and wraps to
                // January of the next year after December.
                int year = now.Year;
                int month = now.Month;
                for (; ; )
                {
                    try
                    {
                        // The DateTime constructor throws for a day the month does not have. The
                        // catch below then skips that month. With MonthlyDate 31 on 10 April,
                        // April fails and 31 May is chosen.
                        beginTime = new DateTime(year, month, MonthlyDate, Time / 60, Time % 60, 0);
                        if (IsBeginTimeCheck(now, beginTime) == true)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    month++;
                    if (month > 12)
                    {
                        month = 1;
                        year++;
                    }
                }
            }
            BackupBeginTime = beginTime;
        }


        /// <summary>
        /// バックアップ開始時刻チェック
        /// なにかの誤動作で二重実行になった場合用に対策
        /// </summary>
        private bool IsBeginTimeCheck(DateTime now, DateTime beginTime)
        {
            // A candidate is accepted only if it is strictly later than now and differs from the
            // BackupBeginTime already set. This keeps the same run from being planned twice in a
            // row.
            return (now < beginTime 
                && BackupBeginTime != beginTime);
        }


        /// <summary>
        /// 情報をコピー
        /// </summary>
        public void ChangeTaskCondition(TaskConditionData data)
        {
            // Copies the run-time condition from another object into memory only. Nothing is
            // written to the registry here.
            Status= data.Status;
            Warning = data.Warning;

            BackupBeginTime = data.BackupBeginTime;
            LastBackupStartTime = data.LastBackupStartTime;
            LastBackupEndTime = data.LastBackupEndTime;
            MaintenanceBeginTime = data.MaintenanceBeginTime;
            IsTargetOnlyFileMark = data.IsTargetOnlyFileMark;
        }
        

        /// <summary>
        /// この情報を元に作成したレジストリ名
        /// </summary>
        private string GetRegistryKeyName()
        {
            // Each task lives in its own subkey under SOFTWARE whose last part is "TaskID:"
            // followed by the ID, so ID 0 names a key of its own. SaveData therefore assigns an ID
            // before calling this.
            return @"SOFTWARE\SYTEMEX\MiveLor\TaskID:" + TaskID.ToString();
        }

        /// <summary>
        /// ベースのステータス変更
        /// (基本的にベースのステータスはアプリと監視アプリでは直接変更しないが)
        /// </summary>
        public void ChangeStatus(Statuses status)
        {
            //設定画面で無効→IDLE に変わった場合、最終成功時刻がなければ未実行に戻す
            if (status == Statuses.Waiting)
            {
                if (LastBackupStartTime.Ticks == 0)
                {
                    status = Statuses.Unexecuted;
                }
            }

            // The log line is written before the new value is assigned, so it shows the old
            // status, then ⇒, then the new one.
            Functions.DebugLog("ChangeStatus " + this.TaskIDName + "\t" + Status.DisplayName() + "\t⇒\t" + status.DisplayName());

            Status = status;

            RegistryKey mainkey = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
            RegistryKey subkey = null;

            try
            {
                subkey = mainkey.OpenSubKey(GetRegistryKeyName(), true);
                if (subkey != null)
                {
                    // Status is stored as its enum name, which LoadData reads back with
                    // Enum.Parse. Warning is stored as an int and cast back on load.
                    subkey.SetValue("Status", Status.ToString());
                    subkey.SetValue("Warning", (int)Warning);
                    subkey.Close();
                }
            }
            catch (Exception ex)
            {
                Functions.TraceLog("TaskData.ChangeStatus Error (" + ex.Message + ")");
                LastErrorMessage = ex.Message;
            }
            finally
            {
                if (subkey != null)
                {
                    subkey.Close();
                }
            }
        }

        /// <summary>
        /// バックアップ中フラグをセット
        /// </summary>
        public void SetBackupProcessingFlag(bool isInprocess)
        {
            // The registry is written only when the flag actually changes, so repeated calls with
            // the same value cost nothing.
            if (IsBackupProcessing != isInprocess)
            {
                IsBackupProcessing = isInprocess;

                RegistryKey mainkey = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
                RegistryKey subkey = null;

                try
                {
                    subkey = mainkey.OpenSubKey(GetRegistryKeyName(), true);
                    if (subkey != null)
                    {
                        // Stored as 1 or 0, and LoadData treats any nonzero value as true.
                        subkey.SetValue("IsBackupProcessing", IsBackupProcessing ? 1 : 0);
                        subkey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Functions.TraceLog("TaskData.SetBackupProcessingFlag Error " + ex.Message);
                    LastErrorMessage = ex.Message;
                }
                finally
                {
                    if (subkey != null)
                    {
                        subkey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// データを読込
        /// </summary>
        private bool LoadData()
        {
            RegistryKey mainkey = Config.IsUseLocalMachineKey == true ? Registry.LocalMachine : Registry.CurrentUser;
            // Records how far loading got before a failure. The catch block includes it in the log
            // line, from 0 before the key opens to 9 on success.
            int eppos = 0;
            RegistryKey subkey = null;

            try
            {
                // The subkey is opened read-only. A missing subkey is turned into an exception so
                // that it follows the same failure path as other read errors.
                subkey = mainkey.OpenSubKey(GetRegistryKeyName(), false);
                if (subkey == null)
                {
                    // For a freshly built object Name is still empty here, so the message holds
                    // only the fixed suffix.
                    throw new Exception(Name + " タスクデータエントリーなし");
                }

                // GetValue and GetDateTime return a default for a missing or wrongly typed value.
                // Each value read through them falls back instead of stopping the load.
                this.CreateTime = GetDateTime(subkey, "CreateTime");
                Name = GetValue(subkey, "Name", "");
                SourcePath = GetValue(subkey, "SourcePath", "");

                eppos = 1;
                Time = GetValue(subkey, "Time", 0);
                try
                {
                    // If either schedule name cannot be parsed, both fall back together to
                    // ScheduleClass None with a Daily type, which leaves the task without a
                    // scheduled run.
                    ScheduleClass = (ScheduleClasses)Enum.Parse(typeof(ScheduleClasses), GetValue(subkey, "ScheduleClass", "FixedTime"), true);
                    ScheduleType = (ScheduleTypes)Enum.Parse(typeof(ScheduleTypes), GetValue(subkey, "ScheduleType", "Daily"), true);
                }
                catch (Exception)
                {
                    ScheduleClass = ScheduleClasses.None;
                    ScheduleType = ScheduleTypes.Daily;
                }
                // The weekday flags are stored as an int and cast back to DayWeeks.
                DayWeek = (DayWeeks)GetValue(subkey, "DayWeek", 0);
                MonthlyDate = GetValue(subkey, "MonthlyDate", 1);
                CyclicMinutes = GetValue(subkey, "CyclicMinutes", 120);
                
                eppos = 2;
                IsAutoDelete = GetValue(subkey, "IsAutoDelete", 0) != 0 ? true : false;
                IsDelayedAutoDelete = GetValue(subkey, "IsDelayedAutoDelete", 0) != 0 ? true : false;
                DelayedAutoDeleteDays = GetValue(subkey, "DelayedAutoDeleteDays", 30);

                eppos = 3;
                IsOverCapacityLog = GetValue(subkey, "IsOverCapacityLog", 0) != 0 ? true : false;
                ThresholdOverCapacity = GetValue(subkey, "ThresholdOverCapacity", 1);

                // These two registry value names differ from the property names. SaveData writes
                // under the same names, so the pair stays consistent.
                IsNotExistsFileCapacityLog = GetValue(subkey, "IsExistsFileCapacityLog", 0) != 0 ? true : false;
                ThresholdNotExistsFileCapacity = GetValue(subkey, "ThresholdExistsFileCapacity", 1);

                eppos = 4;
                IsDoNotExtentions = GetValue(subkey, "IsDoNotExtentions", 0) != 0 ? true : false;
                DoNotExtentions = GetValue(subkey, "DoNotExtentions", "");

                IsFileSizeLimit = GetValue(subkey, "IsFileSizeLimit", 0) != 0 ? true : false;
                FileSizeLimit = GetValue(subkey, "FileSizeLimit", 1);

                eppos = 5;
                IsUseBackupHistory = GetValue(subkey, "IsUseBackupHistory", 1) != 0 ? true : false;
                BackupHistoryNums = GetValue(subkey, "BackupHistoryNums", 5);

                IsInvalid = GetValue(subkey, "IsInvalid", 0) != 0 ? true : false;

                // Unlike the schedule values, the status is parsed without a local catch. Text
                // that is not a Statuses name makes the whole load fail.
                Status = (Statuses)Enum.Parse(typeof(Statuses), GetValue(subkey, "Status", "Unexecuted"), true);
                Warning = (Warnings)GetValue(subkey, "Warning", 0);

                IsBackupProcessing = false;
                IsBackupProcessing = GetValue(subkey, "IsBackupProcessing", 0) != 0 ? true : false;

                eppos = 6;
                // A missing type value reads as AmazonS3. A name that parses but is not one of the
                // four handled types throws and fails the load.
                AccountTypes targetaccounttype = (AccountTypes)Enum.Parse(typeof(AccountTypes), GetValue(subkey, "TargetAccountType", "AmazonS3"), true);
                if (targetaccounttype == AccountTypes.AmazonS3)
                {
                    TargetAccount = new AmazonS3Account(Config.RootNamePrifix);
                }
                else if (targetaccounttype == AccountTypes.MSAzure)
                {
                    TargetAccount = new MSAzureAccount(Config.RootNamePrifix);
                }
                else if (targetaccounttype == AccountTypes.Box)
                {
                    TargetAccount = new BoxAccount();
                }
                else if (targetaccounttype == AccountTypes.LocalPC)
                {
                    TargetAccount = new LocalPCAccount();
                }
                else
                {
                    throw new Exception("アカウントタイプ異常");
                }
                // ID, Key and ExtData are stored encrypted by SaveData through Functions.Encrypt
                // and are decrypted here. A missing value reaches Decrypt as the empty-string
                // default.
                TargetAccount.ID = Functions.Decrypt(GetValue(subkey, "TargetAccountID", ""));
                TargetAccount.Key = Functions.Decrypt(GetValue(subkey, "TargetAccountKey", ""));
                TargetAccount.ExtData = Functions.Decrypt(GetValue(subkey, "TargetAccountExtData", ""));

                eppos = 7;
                TargetAccount.TargetName = GetValue(subkey, "TargetAccountName", "");

                BackupBeginTime = GetDateTime(subkey, "BackupBeginTime");
                LastBackupStartTime = GetDateTime(subkey, "LastBackupStartTime");
                LastBackupEndTime = GetDateTime(subkey, "LastBackupEndTime");
                MaintenanceBeginTime = GetDateTime(subkey, "MaintenanceBeginTime");
                IsTargetOnlyFileMark = GetValue(subkey, "IsTargetOnlyFileMark", 0) != 0 ? true : false;

                // 機能と種別により調整
                eppos = 8;
                // The following adjustments override the loaded options for each account type.
                // They change memory only, so the registry keeps the stored options until the next
                // SaveData.
                if (targetaccounttype == AccountTypes.AmazonS3)
                {
                    // コスト高の為、全てのAmazonS3は履歴機能を持つ
                    IsUseBackupHistory = true;
                }
                else if (targetaccounttype == AccountTypes.MSAzure)
                {
                    // MSAzure未サポートのため、AmazonS3と同様
                    IsUseBackupHistory = true;
                }
                // This starts a separate chain, not a continuation of the one above. For Box in
                // two-way sync, immediate deletion is forced; otherwise a delayed deletion setting
                // is turned into immediate deletion.
                if (targetaccounttype == AccountTypes.Box)
                {
                    // 双方向同期はムーブ相当になるため、より古いファイルの削除も必要
                    if (((BoxAccount)TargetAccount).BackupDirection == BackupDirection.TowwaySync)
                    {
                        IsAutoDelete = true;
                        IsDelayedAutoDelete = false;
                    }
                    else
                    {
                        if (IsDelayedAutoDelete == true)
                        {
                            // 遅延削除無し
                            IsAutoDelete = true;
                            IsDelayedAutoDelete = false;
                        }
                    }
                }
                else if (targetaccounttype == AccountTypes.LocalPC)
                {
                    // ストレージ負荷が高くなる為、全てのLocalPCは履歴機能を持たない
                    IsUseBackupHistory = false;
                    // As with Box, delayed deletion for a LocalPC target becomes immediate
                    // deletion.
                    if (IsDelayedAutoDelete == true)
                    {
                        // ローカル同期対象で遅延削除無し
                        IsAutoDelete = true;
                        IsDelayedAutoDelete = false;
                    }
                }
                eppos = 9;
                return true;
            }
            catch (Exception ex)
            {
                // The log line includes the stage number, so a failure can be traced to the group
                // of values being read.
                Functions.DebugLog(Name + string.Format(":タスク情報不足 ({0})/ ", eppos) + ex.Message, "LoadData");
                LastErrorMessage = ex.Message;
            }
            finally
            {
                if (subkey != null)
                {
                    subkey.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// 引数のデフォルトで登録詰み値
        /// </summary>
        private T GetValue<T>(RegistryKey key, string entry, T def)
        {
            try
            {
                // Each failure is caught and yields the default. A missing int value fails to
                // unbox null, and a value of another stored type fails the cast, so both give def.
                // A missing string casts to null and is caught by the null check.
                T val = (T)key.GetValue(entry);
                if (val == null)
                {
                    return def;
                }
                return val;
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// 日付型として取得
        /// </summary>
        private DateTime GetDateTime(RegistryKey key, string entry)
        {
            try
            {
                // The text is written by DateTime.ToString and read here with DateTime.Parse, both
                // in the current culture. A missing value makes Parse throw, so the result is zero
                // ticks.
                return DateTime.Parse((string)key.GetValue(entry)); 
            }
            catch (Exception)
            {
                return new DateTime(0);
            }
        }
        
        /// <summary>
        /// 保存
        /// </summary>
        public bool SaveData()
        {
            RegistryKey subkey = null;

            try
            {
                // The ID has to exist before GetRegistryKeyName builds the subkey name. For a new
                // task this call sets both the ID and CreateTime.
                SetNewTaskID();

                RegistryKey mainkey = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
                // CreateSubKey opens the subkey if it exists and creates it otherwise, so SaveData
                // both registers new tasks and overwrites saved ones.
                subkey = mainkey.CreateSubKey(GetRegistryKeyName());
                if (subkey != null)
                {
                    // Dates are stored as text, which GetDateTime parses back on load.
                    subkey.SetValue("CreateTime", this.CreateTime.ToString());

                    subkey.SetValue("Name", Name);
                    subkey.SetValue("SourcePath", SourcePath);

                    subkey.SetValue("Time", Time);
                    subkey.SetValue("ScheduleClass", ScheduleClass.ToString());
                    subkey.SetValue("ScheduleType", ScheduleType.ToString());
                    subkey.SetValue("DayWeek", (int)DayWeek);
                    subkey.SetValue("MonthlyDate", MonthlyDate);
                    subkey.SetValue("CyclicMinutes", CyclicMinutes);
                    subkey.SetValue("IsAutoDelete", IsAutoDelete ? 1 : 0);
                    subkey.SetValue("IsDelayedAutoDelete", IsDelayedAutoDelete ? 1 : 0);
                    subkey.SetValue("DelayedAutoDeleteDays", DelayedAutoDeleteDays);

                    subkey.SetValue("IsOverCapacityLog", IsOverCapacityLog ? 1 : 0);
                    subkey.SetValue("ThresholdOverCapacity", ThresholdOverCapacity);
                    subkey.SetValue("IsExistsFileCapacityLog", IsNotExistsFileCapacityLog ? 1 : 0);
                    subkey.SetValue("ThresholdExistsFileCapacity", ThresholdNotExistsFileCapacity);

                    subkey.SetValue("IsDoNotExtentions", IsDoNotExtentions ? 1 : 0);
                    subkey.SetValue("DoNotExtentions", DoNotExtentions);
                    subkey.SetValue("IsFileSizeLimit", IsFileSizeLimit ? 1 : 0);
                    subkey.SetValue("FileSizeLimit", FileSizeLimit);

                    subkey.SetValue("IsUseBackupHistory", IsUseBackupHistory ? 1 : 0);
                    subkey.SetValue("BackupHistoryNums", BackupHistoryNums);

                    subkey.SetValue("IsInvalid", IsInvalid ? 1 : 0);

                    subkey.SetValue("Status", Status.ToString());
                    subkey.SetValue("Warning", (int)Warning);

                    subkey.SetValue("IsBackupProcessing", IsBackupProcessing ? 1 : 0);

                    //暗号化して保存
                    subkey.SetValue("TargetAccountType", TargetAccount.Type.ToString());
                    // Only the account ID, key and extra data are encrypted. The type and target
                    // name are stored as plain values.
                    subkey.SetValue("TargetAccountID", Functions.Encrypt(TargetAccount.ID));
                    subkey.SetValue("TargetAccountKey", Functions.Encrypt(TargetAccount.Key));
                    subkey.SetValue("TargetAccountExtData", Functions.Encrypt(TargetAccount.ExtData));

                    subkey.SetValue("TargetAccountName", TargetAccount.TargetName);

                    subkey.SetValue("BackupBeginTime", BackupBeginTime.ToString());
                    subkey.SetValue("LastBackupStartTime", LastBackupStartTime.ToString());
                    subkey.SetValue("LastBackupEndTime", LastBackupEndTime.ToString());
                    subkey.SetValue("MaintenanceBeginTime", MaintenanceBeginTime.ToString());
                    subkey.SetValue("IsTargetOnlyFileMark", IsTargetOnlyFileMark ? 1 : 0);
                    // True is returned only after every value is written. Any exception leaves the
                    // values written so far in place and returns false.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Functions.TraceLog("TaskData.SaveData error : " + ex.Message);
                LastErrorMessage = ex.Message;
            }
            finally
            {
                if (subkey != null)
                {
                    subkey.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// 最終バックアップ時刻
        /// </summary>
        public void SetLastBackupTime(DateTime? start, DateTime? end, DateTime? begin=null)
        {
            // A null argument leaves both the field and its registry value unchanged, so a caller
            // can record only a start, only an end, or the next begin time.
            if (start != null)
            {
                LastBackupStartTime = (DateTime)start;
            }
            if (end != null)
            {
                LastBackupEndTime = (DateTime)end;
            }
            if (begin != null)
            {
                BackupBeginTime = (DateTime)begin;
            }

            RegistryKey mainkey = Config.IsUseLocalMachineKey == true ? Registry.LocalMachine : Registry.CurrentUser;
            RegistryKey subkey = null;
            try
            {
                // Only the times that were passed are written. If the subkey is missing, the
                // fields still change in memory while the registry does not.
                subkey = mainkey.OpenSubKey(GetRegistryKeyName(), true);
                if (subkey != null)
                {
                    if (start != null)
                    {
                        subkey.SetValue("LastBackupStartTime", LastBackupStartTime.ToString());
                    }
                    if (end != null)
                    {
                        subkey.SetValue("LastBackupEndTime", LastBackupEndTime.ToString());
                    }
                    if (begin != null)
                    {
                        subkey.SetValue("BackupBeginTime", BackupBeginTime.ToString());
                    }
                    subkey.Close();
                }
                // Returning from inside the try still runs the finally block, which closes the
                // subkey.
                return;
            }
            catch (Exception ex)
            {
                Functions.TraceLog("TaskData.SetLastBackupTime error : " + ex.Message);
                LastErrorMessage = ex.Message;
            }
            finally
            {
                if (subkey != null)
                {
                    subkey.Close();
                }
            }
        }

        /// <summary>
        /// バックアップ使用するフラグをレジストリに保存
        /// </summary>
        public void SaveBackupWorkingFlags()
        {
            RegistryKey mainkey = Config.IsUseLocalMachineKey == true ? Registry.LocalMachine : Registry.CurrentUser;
            RegistryKey subkey = null;
            try
            {
                subkey = mainkey.OpenSubKey(GetRegistryKeyName(), true);
                if (subkey != null)
                {
                    // Only the target-only mark is written here. Other changed fields need
                    // SaveData or their own setter to reach the registry.
                    subkey.SetValue("IsTargetOnlyFileMark", IsTargetOnlyFileMark ? 1 : 0);
                    subkey.Close();
                }
                return;
            }
            catch (Exception ex)
            {
                Functions.TraceLog("TaskData.SaveTargetOnlyFileMarkFlag error : " + ex.Message);
                LastErrorMessage = ex.Message;
            }
            finally
            {
                if (subkey != null)
                {
                    subkey.Close();
                }
            }
        }

        /// <summary>
        /// 削除
        /// </summary>
        public bool RemoveData()
        {
            RegistryKey mainkey = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
            try
            {
                // DeleteSubKeyTree removes the task's subkey and any subkeys under it. It throws
                // when the subkey does not exist, so the method then returns false and IsRemoved
                // stays false.
                mainkey.DeleteSubKeyTree(GetRegistryKeyName());
                _IsRemoved = true;
                return true;
            }
            catch (Exception ex)
            {
                Functions.TraceLog("TaskData.RemoveData error : " + ex.Message);
                LastErrorMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// バイナリにシリアライズ 
        /// </summary>
        public byte[] Serialization()
        {
            byte[] buffer = null;

            using (MemoryStream sm = new MemoryStream())
            {
                // BinaryFormatter writes every field that is not marked NonSerialized, including
                // the backing fields of the auto-properties. The error text, the removed flag and
                // the cyclic time are therefore not carried.
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(sm, this);
                buffer = sm.ToArray();
            }
            return buffer;
        }

        /// <summary>
        /// バイナリからデシリアライズ
        /// </summary>
        public static TaskData Deserialization(byte[] buffer)
        {
            TaskData ret = null;
            using (MemoryStream sm = new MemoryStream(buffer))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // Fields marked NonSerialized come back as null, false or zero, because
                // BinaryFormatter does not run field initializers. The binder limits which types
                // the stream may name.
                bf.Binder = new TaskDataBinder();
                ret = (TaskData)bf.Deserialize(sm);
            }
            return ret;
        }

        /// <summary>
        /// デシリアライズ可能な型を制限する
        /// </summary>
        private sealed class TaskDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The stream's type and assembly names are resolved without throwing. A name that
                // does not resolve, or resolves to a type that is not allowed, stops
                // deserialization with an exception.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || IsAllowedType(type) == false)
                {
                    throw new SerializationException("許可されていない型 : " + typeName);
                }
                return type;
            }

            private static bool IsAllowedType(Type type)
            {
                // Arrays are judged by their element type, so an array of ints is allowed and an
                // array of delegates is not.
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }
                // A generic type is rejected if any type argument is rejected. If all pass, the
                // generic type itself still goes through the checks below.
                if (type.IsGenericType && type.GetGenericArguments().All(IsAllowedType) == false)
                {
                    return false;
                }
                // Types from the assembly that defines TaskData are allowed outright.
                if (type.Assembly == typeof(TaskData).Assembly)
                {
                    return true;
                }
                // Other types must come from the core library that defines object, must not be
                // delegates or the delegate holder, and must sit in the System or
                // System.Collections.Generic namespace. For example, List<int> passes and types in
                // other namespaces fail.
                if (type.Assembly != typeof(object).Assembly
                    || typeof(Delegate).IsAssignableFrom(type)
                    || type.FullName == "System.DelegateSerializationHolder")
                {
                    return false;
                }
                return type.Namespace == "System" || type.Namespace == "System.Collections.Generic";
            }
        }

        /// <summary>
        /// Maps System.DayOfWeek to the matching DayWeeks flag so that the weekly search can test a
        /// date's weekday against the DayWeek set.
        /// </summary>
        private static Dictionary<DayOfWeek, DayWeeks> dicWeek = new Dictionary<DayOfWeek, DayWeeks>()
        {
            { DayOfWeek.Monday, DayWeeks.Monday },
            { DayOfWeek.Tuesday, DayWeeks.Tuesday },
            { DayOfWeek.Wednesday, DayWeeks.Wednesday },
            { DayOfWeek.Thursday, DayWeeks.Thursday },
            { DayOfWeek.Friday, DayWeeks.Friday },
            { DayOfWeek.Saturday, DayWeeks.Saturday },
            { DayOfWeek.Sunday, DayWeeks.Sunday },
        };
    }
}
