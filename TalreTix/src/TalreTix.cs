/*
 * Runs a Windows service that keeps backup tasks read from registry subkeys, starts a worker
 * thread per task from the schedule, from maintenance events or from client commands, and writes
 * results to the event log and per-task report files. OnStart loads the configuration, logging,
 * settings and tokens before reading tasks, because loading can already start cleanup threads. It
 * then starts the scheduler, the command server and a one-minute log-switch timer, and OnStop
 * releases these. One backup runs at a time: later backup requests wait in an in-memory queue, and
 * when the running backup's thread ends, the first waiting request is started. All shared
 * collections are guarded by one lock, and each command handler fills a response with OK/NG, a
 * number and a message.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using CalmeLix;
using Microsoft.Win32;
using TalreTix.FileMonitoring;

namespace TalreTix
{
  /// <summary>
  /// バックアップサービス
  /// 登録タスク、スケジュール、バックアップスレッド、コマンドパイプ、ダウンロード、レポート、イベントログをまとめる
  /// </summary>
  public class TalreTix : ServiceBase
  {
    /// <summary>
    /// Guards TaskList, TaskThreads, ReportFiles, BackupThread and ReadyTasks. Monitor locks are
    /// reentrant, so EndThread can call StartTaskThread while still holding this lock.
    /// </summary>
    private readonly object Lockobj = new object();
    private LoggingManager LogManager;
    private CommonSettings Settings;
    private readonly List<TaskData> TaskList = new List<TaskData>();
    /// <summary>
    /// At most one thread per TaskID, whatever its kind (backup, cleanup or maintenance).
    /// </summary>
    private readonly Dictionary<int, BackupExecuteThread_Base> TaskThreads = new Dictionary<int, BackupExecuteThread_Base>();
    /// <summary>
    /// An entry exists only while that task's backup thread is registered. It is added in
    /// StartTaskThread and disposed in EndThread.
    /// </summary>
    private readonly Dictionary<int, ReportFile> ReportFiles = new Dictionary<int, ReportFile>();
    // バックアップは一度に一つ。実行中のバックアップスレッドと、実行待ちのタスク (待つ前のステータス) の順番
    private BackupExecuteThread_Base BackupThread;
    /// <summary>
    /// Status keeps the task's status from before it was queued, so RemoveReadyTask can restore it.
    /// IsUserExec is passed on when the entry is started.
    /// </summary>
    private readonly List<(TaskData Task, Statuses Status, bool IsUserExec)> ReadyTasks = new List<(TaskData, Statuses, bool)>();
    private TaskScheduleThread ScheduleThread;
    private CommServer Server;
    private FileDownloadManager DownloadManager;
    private Timer LogSwitchTimer;

    public TalreTix()
    {
      ServiceName = Program.ServiceName;
    }

    protected override void OnStart(string[] args)
    {
      Config.LoadSettings();
      LogManager = new LoggingManager();
      LogManager.Init();
      Functions.TraceLog("サービス開始");
      // Reset at each start; OnStop sets it to true before stopping the threads.
      TaskInfo.IsEndService = false;

      Settings = new CommonSettings();
      Settings.LoadData();
      // Must follow LoadData, because the proxy and the priority index are read from Settings.
      ApplySettings();

      BoxAccount.ClientID = Config.BoxClientID;
      BoxAccount.ClientSecret = Config.BoxClientSecret;
      OAuth2TokenManager.CreateManagerforService();

      // Settings must already be loaded here, because any cleanup thread started during loading
      // receives Settings in thread.Start.
      LoadTasks();

      DownloadManager = new FileDownloadManager();
      ScheduleThread = new TaskScheduleThread();
      ScheduleThread.OnScheduleUpTime += OnScheduleUpTime;
      // Maintenance runs as a non-backup thread, so it does not take the single backup slot.
      // StartTaskThread advances the task's next maintenance time.
      ScheduleThread.OnMaintenanceStart += (s, task) => StartTaskThread(task, false, false, true);
      ScheduleThread.Start(TaskList);
      Server = new CommServer(OnTaskInfo, OnTaskRegist, OnTaskRemove, OnTaskStart, OnTaskStop, OnGetRunningTask, OnGetReadyTaskNums,
        OnSetCommonSettings, OnGetConfiguration, OnTokenUpdateNotify, OnReportFileDownload, OnAppLogFileDownload, OnDownloadStop, OnServiceRestart);
      // First switch happens 60 s after start, then every 60 s.
      LogSwitchTimer = new Timer(_ => LogManager.Switching(), null, 60000, 60000);

      CommServer.SendNotify(new StartServiceNotify());
    }

    protected override void OnStop()
    {
      Functions.TraceLog("サービス停止");
      TaskInfo.IsEndService = true;
      // The threads are stopped before the report files and task list are cleared below.
      StopAllThreads(StopTrigger.System);
      ScheduleThread.Dispose();
      Server.Dispose();
      DownloadManager.DownloadAllStop();
      LogSwitchTimer.Dispose();
      lock (Lockobj)
      {
        // Copies the values first, so disposing cannot disturb enumeration of the dictionary.
        ReportFiles.Values.ToList().ForEach(x => x.Dispose());
        ReportFiles.Clear();
        TaskList.Clear();
      }

      CommServer.SendNotify(new StopServiceNotify());
      OAuth2TokenManager.DestroyManager();
      LogManager.Dispose();
    }

    protected override void OnShutdown()
    {
      // A system shutdown takes the same teardown path as a normal stop.
      OnStop();
    }

    #region 設定・タスク
    /// <summary>
    /// プロキシとプロセス優先度を反映
    /// </summary>
    private void ApplySettings()
    {
      Proxy.SetDefaultProxy(Settings);
      try
      {
        // The setting is an index into this array. For example, 2 gives Normal and 4 gives High.
        // An index outside 0–4 throws, which is caught below, so the priority is left unchanged.
        var priorities = new[] { ProcessPriorityClass.Idle, ProcessPriorityClass.BelowNormal, ProcessPriorityClass.Normal, ProcessPriorityClass.AboveNormal, ProcessPriorityClass.High };
        Process.GetCurrentProcess().PriorityClass = priorities[Settings.BackupServiceProcessPriority];
      }
      catch (Exception e)
      {
        Functions.TraceLog("プロセス優先度の設定失敗 : " + e.Message);
      }
    }

    /// <summary>
    /// レジストリに登録されているタスクの読み込み
    /// </summary>
    private void LoadTasks()
    {
      // Which hive is read depends on configuration. A missing subkey makes key null, and the loop
      // then sees no names.
      var hive = Config.IsUseLocalMachineKey ? Registry.LocalMachine : Registry.CurrentUser;
      using (var key = hive.OpenSubKey(Config.RegKeySubPath))
      {
        foreach (var name in key?.GetSubKeyNames() ?? new string[0])
        {
          // Accepts only names like "TaskID:12", with the prefix matched case-insensitively. 7 is
          // the prefix length, so "taskid:12" yields 12, while "TaskID:x" is skipped.
          if (!name.StartsWith("TaskID:", StringComparison.OrdinalIgnoreCase) || !int.TryParse(name.Substring(7), out int taskID))
          {
            continue;
          }
          // A task that fails to load is logged and skipped; the remaining subkeys are still read.
          try
          {
            var task = new TaskData(taskID);
            SetSchedule(task, false);
            TaskList.Add(task);
            // バックアップ中に終了していたタスクはクリーンアップする
            if (task.IsNeedCleanup)
            {
              // Starts as a cleanup thread with no user trigger, so it does not wait in the backup
              // queue.
              StartTaskThread(task, false, true, false);
            }
          }
          catch (Exception e)
          {
            Functions.TraceLog($"タスク読み込みエラー TaskID:{taskID} ({e.Message})");
          }
        }
      }
    }

    /// <summary>
    /// 次回バックアップ・メンテナンス時刻の設定
    /// 登録時は計算し直し、読み込み時は未設定のものだけ計算してレジストリに保存する
    /// </summary>
    private void SetSchedule(TaskData task, bool isRegist)
    {
      // 無効なタスクはスケジュール対象外
      if (task.IsInvalid)
      {
        task.Status = Statuses.Invalid;
      }
      else if (task.Status == Statuses.Invalid)
      {
        // Re-enabled tasks get Unexecuted when they have never started a backup (Ticks 0),
        // otherwise Waiting.
        task.Status = task.LastBackupStartTime.Ticks == 0 ? Statuses.Unexecuted : Statuses.Waiting;
      }

      // Cyclic tasks are always rescheduled from the scheduler's current up time, both when
      // registering and when loading.
      if (task.ScheduleClass == ScheduleClasses.Cyclic)
      {
        // 周期は今から数える
        task.CyclicTaskLastTime = TaskScheduleThread.GetUpTime();
        task.SetNextBackupBeginTimeforCyclic();
      }
      else if (isRegist || task.BackupBeginTime.Ticks == 0)
      {
        // When loading, only a missing stored time (Ticks 0) is computed. When registering, it is
        // always recomputed. The argument is true on load and false on register.
        task.SetNextBackupBeginTime(!isRegist);
      }
      if (isRegist || task.MaintenanceBeginTime.Ticks == 0)
      {
        task.SetNextMaintenanceTime(!isRegist);
      }
    }

    private TaskData FindTask(int taskID)
    {
      lock (Lockobj)
      {
        return TaskList.Find(x => x.TaskID == taskID);
      }
    }
    #endregion

    #region スレッド
    /// <summary>
    /// タスクのスレッド (バックアップ・クリーンアップ・メンテナンス) を起動する
    /// 同じタスクのスレッドが動いている間や実行待ちの間は起動しない
    /// 他のバックアップが実行中ならば、バックアップは実行待ちにする
    /// </summary>
    private bool StartTaskThread(TaskData task, bool isUserExec, bool isCleanup, bool isMaintenance)
    {
      lock (Lockobj)
      {
        // Refuses a second thread for the same task, and refuses while it waits in the queue. The
        // false result is reported to the user as "already running".
        if (TaskThreads.ContainsKey(task.TaskID) || ReadyTasks.Exists(x => x.Task.TaskID == task.TaskID))
        {
          return false;
        }
        bool isBackup = !isCleanup && !isMaintenance;
        // Only backups compete for the slot. A backup requested while another runs is queued with
        // its current status, and true is returned.
        if (isBackup && BackupThread != null)
        {
          // 実行待ちはサービスのメモリ上だけ (レジストリには書かない)
          ReadyTasks.Add((task, task.Status, isUserExec));
          task.Status = Statuses.Ready;
          CommServer.SendNotify(new TaskConditionNotify(task));
          return true;
        }
        if (isMaintenance)
        {
          // Moves the maintenance time forward before the thread runs, so the same maintenance is
          // not fired again.
          task.SetNextMaintenanceTime(true);
        }
        // Every kind of thread uses this class. OnEndThread handles two end events, while backups
        // finish through OnEndBackup.
        var thread = new BackupExecuteThread_BoxDownload(OnEndBackup, OnEndThread, OnEndThread, OnChangeStatus, OnTaskRemoveComplate, OnWriteEventLog, OnWriteReportFile);
        TaskThreads.Add(task.TaskID, thread);
        if (isBackup)
        {
          BackupThread = thread;
          // The report is opened before the start message, so WriteEventLog below also writes that
          // message into it.
          ReportFiles.Add(task.TaskID, new ReportFile(task.TaskID));
          WriteEventLog($"バックアップタスク「{task.Name}」を開始しました。", EventLogID.TaskStart, task.TaskID);
        }
        // If the start fails, EndThread unregisters the thread, disposes its report, frees the
        // backup slot and may start the next queued task.
        if (!thread.Start(task, Settings, isUserExec, isCleanup, isMaintenance))
        {
          EndThread(thread);
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// スケジュールの時刻になったタスクのバックアップ
    /// </summary>
    private void OnScheduleUpTime(object sender, TaskData task)
    {
      lock (Lockobj)
      {
        // A task whose thread is still registered is skipped, and its fixed time is not advanced.
        if (TaskThreads.ContainsKey(task.TaskID))
        {
          return;
        }
        if (task.ScheduleClass == ScheduleClasses.FixedTime)
        {
          // A fixed-time task gets its next time before starting. This holds even if the start
          // only queues the task or is refused.
          task.SetNextBackupBeginTime(true);
        }
        StartTaskThread(task, false, false, false);
      }
    }

    private void StopAllThreads(StopTrigger trigger)
    {
      List<BackupExecuteThread_Base> threads;
      lock (Lockobj)
      {
        // Emptying the queue first keeps an ending backup from starting a queued task during
        // shutdown.
        ReadyTasks.Clear();
        threads = TaskThreads.Values.ToList();
      }
      // Stop and Dispose are called outside the lock; the threads' end callbacks take Lockobj
      // through EndThread.
      threads.ForEach(x => x.Stop(trigger));
      threads.ForEach(x => x.Dispose());
    }

    /// <summary>
    /// タスクのスレッドを止めて終わるまで待つ
    /// </summary>
    private void StopTaskThread(int taskID, StopTrigger trigger)
    {
      BackupExecuteThread_Base thread;
      lock (Lockobj)
      {
        TaskThreads.TryGetValue(taskID, out thread);
      }
      if (thread != null)
      {
        thread.Stop(trigger);
        thread.Dispose();
      }
    }

    /// <summary>
    /// 実行待ちから外し、待つ前のステータスに戻す
    /// </summary>
    /// <returns>外したタスク、実行待ちでなければ null</returns>
    private TaskData RemoveReadyTask(int taskID)
    {
      lock (Lockobj)
      {
        int index = ReadyTasks.FindIndex(x => x.Task.TaskID == taskID);
        if (index < 0)
        {
          return null;
        }
        var ready = ReadyTasks[index];
        ReadyTasks.RemoveAt(index);
        // Puts back the status the task had before it was marked Ready.
        ready.Task.Status = ready.Status;
        return ready.Task;
      }
    }

    /// <summary>
    /// スレッドの終了。バックアップが終わったら最初の実行待ちを起動する
    /// </summary>
    private void EndThread(BackupExecuteThread_Base thread)
    {
      lock (Lockobj)
      {
        // Removes the entry only if it still maps to this thread, so a newer thread for the same
        // TaskID stays registered.
        if (TaskThreads.TryGetValue(thread.TaskID, out var current) && current == thread)
        {
          TaskThreads.Remove(thread.TaskID);
        }
        if (ReportFiles.TryGetValue(thread.TaskID, out var report))
        {
          ReportFiles.Remove(thread.TaskID);
          report.Dispose();
        }
        // Only the end of the backup thread frees the slot; cleanup and maintenance endings never
        // start queued tasks.
        if (thread == BackupThread)
        {
          BackupThread = null;
          if (ReadyTasks.Count > 0)
          {
            // First in, first out. The dequeued task is no longer in ReadyTasks, so
            // StartTaskThread does not refuse it as a duplicate.
            var next = ReadyTasks[0];
            ReadyTasks.RemoveAt(0);
            StartTaskThread(next.Task, next.IsUserExec, false, false);
          }
        }
      }
    }

    private void OnEndBackup(object sender, bool isBackupComplate)
    {
      var thread = (BackupExecuteThread_Base)sender;
      // Writes the completion or interruption message before EndThread, while the task's report
      // file is still open to receive it.
      thread.BackupResult.ResultLogout();
      if (isBackupComplate)
      {
        WriteEventLog($"バックアップタスク「{thread.TaskName}」が完了しました。", EventLogID.TaskComplate, thread.TaskID);
      }
      else if (thread.TaskStatus != Statuses.Error)
      {
        WriteEventLog($"バックアップタスク「{thread.TaskName}」を中断しました。", EventLogID.TaskStop, thread.TaskID);
      }
      EndThread(thread);
    }

    private void OnEndThread(object sender, bool isComplate)
    {
      EndThread((BackupExecuteThread_Base)sender);
    }

    private void OnChangeStatus(object sender, Statuses status)
    {
      var task = ((BackupExecuteThread_Base)sender).TaskData;
      task.ChangeStatus(status);
      // Every status change is pushed to connected clients.
      CommServer.SendNotify(new TaskConditionNotify(task));
    }

    private void OnTaskRemoveComplate(object sender, int taskID)
    {
      lock (Lockobj)
      {
        TaskList.RemoveAll(x => x.TaskID == taskID);
      }
    }

    private void OnWriteEventLog(object sender, WriteEventLogEventArgs e)
    {
      WriteEventLog(e.Message, e.LogID, ((BackupExecuteThread_Base)sender).TaskID);
    }

    private void OnWriteReportFile(object sender, WriteReportFileEventArgs e)
    {
      lock (Lockobj)
      {
        if (ReportFiles.TryGetValue(((BackupExecuteThread_Base)sender).TaskID, out var report))
        {
          report.WriteReport(e.Message);
        }
      }
    }

    /// <summary>
    /// Windows イベントログ (IDの1000番台は情報、2000番台は警告、3000番台はエラー) と実行中タスクのレポートに出力
    /// </summary>
    private void WriteEventLog(string message, EventLogID logID, int taskID = 0)
    {
      Functions.TraceLog($"EventLog {(int)logID}	{message}");
      // Level comes from the ID range: at or above Error gives Error, at or above Warning gives
      // Warning, otherwise Information. For example, an ID in the 2000s is logged as a warning.
      var type = logID >= EventLogID.Error ? EventLogEntryType.Error : logID >= EventLogID.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
      try
      {
        EventLog.WriteEntry(Program.ServiceName, message, type, (int)logID);
      }
      catch (Exception e)
      {
        Functions.TraceLog("イベントログ出力エラー : " + e.Message);
      }
      lock (Lockobj)
      {
        // With the default taskID 0, nothing goes to a report unless a report exists under key 0.
        if (ReportFiles.TryGetValue(taskID, out var report))
        {
          report.WriteReport($"{(int)logID}\t{message}");
        }
      }
    }
    #endregion

    #region コマンド
    private static void SetResponce(ResponceData responce, bool isOK, int value = 0, string message = "")
    {
      responce.ResponceCode = isOK ? CommCommand.ResponceCodes.OK : CommCommand.ResponceCodes.NG;
      responce.Value = (uint)value;
      responce.Message = message;
    }

    private void OnTaskInfo(object sender, TaskEventArgs e)
    {
      List<TaskData> tasks;
      lock (Lockobj)
      {
        // TaskID 0 は全タスク
        tasks = TaskList.Where(x => e.TaskID == 0 || x.TaskID == e.TaskID).ToList();
      }
      if (e.TaskID != 0 && tasks.Count == 0)
      {
        SetResponce(e.Responce, false, e.TaskID, "タスクが見つかりません。");
        return;
      }
      tasks.ForEach(x => CommServer.SendNotify(new TaskInfoNotify(x)));
      SetResponce(e.Responce, true, e.TaskID);
    }

    private void OnTaskRegist(object sender, TaskRegistEventArgs e)
    {
      var task = e.Task;
      // The task counts as new when its ID is 0 or not in the list. The task limit below applies
      // only to new tasks.
      bool isNew = task.TaskID == 0 || FindTask(task.TaskID) == null;
      int taskCount;
      lock (Lockobj)
      {
        taskCount = TaskList.Count;
      }
      if (isNew && taskCount >= Config.TaskLimit)
      {
        SetResponce(e.Responce, false, 0, "これ以上タスクを登録出来ません。");
        return;
      }
      // 実行中ならば更新のため止め、実行待ちならば外す
      task.Status = RemoveReadyTask(task.TaskID)?.Status ?? task.Status;
      StopTaskThread(task.TaskID, StopTrigger.Update);

      SetSchedule(task, true);
      // If saving fails, the list still holds the previous entry and nothing is replaced.
      if (!task.SaveData())
      {
        WriteEventLog($"タスク「{task.Name}」の登録に失敗しました。\nエラー[{task.LastErrorMessage}]", isNew ? EventLogID.TaskRegistError : EventLogID.TaskUpdateError);
        SetResponce(e.Responce, false, task.TaskID, task.LastErrorMessage);
        return;
      }
      lock (Lockobj)
      {
        // Replaces any existing entry with the incoming object.
        TaskList.RemoveAll(x => x.TaskID == task.TaskID);
        TaskList.Add(task);
      }
      WriteEventLog($"タスク「{task.Name}」を{(isNew ? "登録" : "更新")}しました。", isNew ? EventLogID.TaskRegist : EventLogID.TaskUpdate);
      CommServer.SendNotify(new TaskInfoNotify(task));
      SetResponce(e.Responce, true, task.TaskID);
    }

    private void OnTaskRemove(object sender, TaskEventArgs e)
    {
      var task = FindTask(e.TaskID);
      if (task == null)
      {
        SetResponce(e.Responce, false, e.TaskID, "タスクが見つかりません。");
        return;
      }
      // Dequeues and stops first, so no thread is using the task when its data is removed. If
      // RemoveData fails, the task stays in the list.
      RemoveReadyTask(task.TaskID);
      StopTaskThread(task.TaskID, StopTrigger.Remove);
      if (!task.RemoveData())
      {
        WriteEventLog($"タスク「{task.Name}」の削除に失敗しました。\nエラー[{task.LastErrorMessage}]", EventLogID.TaskRemoveError);
        SetResponce(e.Responce, false, e.TaskID, task.LastErrorMessage);
        return;
      }
      lock (Lockobj)
      {
        TaskList.Remove(task);
      }
      // The task's report file and file-monitoring data are deleted only after the stored data was
      // removed.
      ReportFile.Delete(task.TaskID);
      FileMonitoringInformation.DeleteFile(task.TaskID);
      WriteEventLog($"タスク「{task.Name}」を削除しました。", EventLogID.TaskRemove);
      CommServer.SendNotify(new TaskRemovedNotify(task.TaskID));
      SetResponce(e.Responce, true, e.TaskID);
    }

    private void OnTaskStart(object sender, TaskEventArgs e)
    {
      var task = FindTask(e.TaskID);
      // An Invalid task is answered as not found.
      if (task == null || task.Status == Statuses.Invalid)
      {
        SetResponce(e.Responce, false, e.TaskID, "タスクが見つかりません。");
        return;
      }
      // The result is false when the task is running, already queued, or its thread failed to
      // start. A queued start counts as success.
      bool isStart = StartTaskThread(task, true, false, false);
      SetResponce(e.Responce, isStart, e.TaskID, isStart ? "" : "タスクは実行中です。");
    }

    private void OnTaskStop(object sender, TaskEventArgs e)
    {
      // A queued task is simply removed from the queue, and its restored status is sent to
      // clients. Only otherwise is a running thread asked to stop.
      var ready = RemoveReadyTask(e.TaskID);
      if (ready != null)
      {
        CommServer.SendNotify(new TaskConditionNotify(ready));
        SetResponce(e.Responce, true, e.TaskID);
        return;
      }
      BackupExecuteThread_Base thread;
      lock (Lockobj)
      {
        TaskThreads.TryGetValue(e.TaskID, out thread);
      }
      bool isStop = thread != null && thread.Stop(StopTrigger.User);
      SetResponce(e.Responce, isStop, e.TaskID, isStop ? "" : "タスクは実行中ではありません。");
    }

    private void OnGetRunningTask(object sender, TaskInfoEventArgs e)
    {
      lock (Lockobj)
      {
        // Value is 0 when no backup is running.
        SetResponce(e.Responce, true, BackupThread?.TaskID ?? 0);
      }
    }

    private void OnGetReadyTaskNums(object sender, TaskInfoEventArgs e)
    {
      lock (Lockobj)
      {
        SetResponce(e.Responce, true, ReadyTasks.Count);
      }
    }

    private void OnSetCommonSettings(object sender, SetCommonSettingsEventArgs e)
    {
      Settings = e.Settings;
      // The settings are applied even if saving fails; the response reports only the save result.
      bool isSave = Settings.SaveData();
      ApplySettings();
      SetResponce(e.Responce, isSave);
    }

    private void OnGetConfiguration(object sender, GetConfigurationEventArgs e)
    {
      CommServer.SendNotify(new ConfigurationNotify());
      // The path of this process's configuration file is returned as the message.
      SetResponce(e.Responce, true, 0, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
    }

    private void OnTokenUpdateNotify(object sender, TokenUpdateNotifyEventArgs e)
    {
      OAuth2TokenManager.UpdateRegistory(e.TokenInfoGuid);
      SetResponce(e.Responce, true);
    }

    private void OnReportFileDownload(object sender, ReportFileDownloadEventArgs e)
    {
      // Whatever number DownloadManager returns is passed back in Value.
      SetResponce(e.Responce, true, DownloadManager.ReportFileDownload(e.TaskID, e.DownloadFilePath));
    }

    private void OnAppLogFileDownload(object sender, AppLogFileDownloadEventArgs e)
    {
      SetResponce(e.Responce, true, DownloadManager.AppLogFileDownload(LogManager, e.DownloadFilePath));
    }

    private void OnDownloadStop(object sender, DownloadStopEventArgs e)
    {
      DownloadManager.DownloadStop(e.DownloadID);
      SetResponce(e.Responce, true, e.DownloadID);
    }

    /// <summary>
    /// 別プロセスで自身の /restart を実行
    /// </summary>
    private void OnServiceRestart(object sender, ServiceRestartEventArgs e)
    {
      try
      {
        // Success means only that the new process was launched. The restart itself happens in that
        // process.
        Process.Start(typeof(TalreTix).Assembly.Location, "/restart");
        SetResponce(e.Responce, true);
      }
      catch (Exception ex)
      {
        SetResponce(e.Responce, false, 0, ex.Message);
      }
    }
    #endregion
  }

  public class WriteEventLogEventArgs : EventArgs
  {
    public string Message;
    public CalmeLix.EventLogID LogID;
    public WriteEventLogEventArgs(string message, CalmeLix.EventLogID eventLogID)
    {
      Message = message;
      LogID = eventLogID;
    }
    public WriteEventLogEventArgs(string taskname, string error, CalmeLix.EventLogID eventLogID)
    {
      // Builds the standard "backup task failed" message from the task name and the error text.
      Message = string.Format("バックアップタスク「{0}」の実行に失敗しました。\nエラー[{1}]",taskname, error);
      LogID = eventLogID;
    }
  }
  public class WriteReportFileEventArgs : EventArgs
  {
    public string Message;
    public WriteReportFileEventArgs(string message)
    {
      Message = message;
    }
  }
}
