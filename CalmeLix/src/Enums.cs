/*
 * Declares the shared enumerations: account backends, backup target priority and direction,
 * weekdays, event log identifiers, schedule kinds, task statuses and warnings; weekdays and
 * statuses are turned into display labels by their extension classes.
 */
namespace CalmeLix
{
    /// <summary>
    /// アカウント種別
    /// </summary>
    public enum AccountTypes
    {
        AmazonS3 = 0,
        MSAzure = 1,
        Box = 2,
        LocalPC = 3,
    }

    /// <summary>
    /// バックアップ優先先
    /// </summary>
    public enum BackupDirPriority
    {
        NAS = 0,
        Cloud = 1,
    }

    /// <summary>
    /// バックアップ方向
    /// </summary>
    public enum BackupDirection
    {
        Upload = 0,
        Download = 1,
        TowwaySync = 2,
    }

    /// <summary>
    /// 曜日
    /// </summary>
    public enum DayWeeks
    {
        /// <summary>
        /// Each weekday is a distinct power of two, so days combine with bitwise OR, e.g.
        /// Monday|Wednesday is 5, and DayWeeksExtension.DisplayName tests them one by one with
        /// HasFlag.
        /// </summary>
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
    }

    /// <summary>
    /// イベントログID
    /// </summary>
    public enum EventLogID
    {
        /// <summary>
        /// Values fall into bands: the 1000s for task events, the 2000s for warnings and the 3000s
        /// for errors.
        /// </summary>
        TaskRegist = 1000,
        TaskUpdate = 1001,
        TaskRemove = 1002,
        TaskStart = 1010,
        TaskStop = 1011,
        TaskComplate = 1012,
        CloudUsedSpace = 1013,
        NotExistsFileCapacity = 1014,
        Warning = 2000,
        UploadError = 2010,
        CreateFolderError = 2011,
        FileMonitoringLoadError = 2050,
        /// <summary>
        /// Error and TaskRegistError both equal 3000, so they compare equal and converting 3000
        /// back to a name can give either one.
        /// </summary>
        Error = 3000,
        TaskRegistError = 3000,
        TaskUpdateError = 3001,
        TaskRemoveError = 3002,
        BackupFailed = 3010,
        NoSourceFolder = 3011,
    }

    /// <summary>
    /// スケジュール区分
    /// </summary>
    public enum ScheduleClasses
    {
        None = 0,
        Cyclic = 1,
        FixedTime = 2,
    }

    /// <summary>
    /// スケジュール種別
    /// </summary>
    public enum ScheduleTypes
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
    }

    /// <summary>
    /// 状態
    /// </summary>
    public enum Statuses
    {
        Waiting = 0,
        Unexecuted = 1,
        Ready = 2,
        Running = 3,
        StopProcessing = 4,
        Deleting = 5,
        Invalid = 6,
        Error = 7,
    }

    /// <summary>
    /// 警告
    /// </summary>
    public enum Warnings
    {
        None = 0,
        OverCapacity = 1,
        NotExistsFileCapacity = 2,
    }
}
