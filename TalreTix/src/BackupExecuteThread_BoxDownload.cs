/*
 * Runs one download-direction backup: it logs in to the task's cloud account and copies the
 * account's folder tree into the local folder TaskData.SourcePath, one folder at a time.
 * BackupThreadMain prepares the run, opens the storage and hands the cloud root to
 * DownloadTypeBackup, which builds the cloud folder tree and starts the recursive
 * ExecuteDownloadBackup walk. For each folder the walk makes sure the local folder exists and
 * lists what is already there. It then queues downloads of new or changed files into the fixed
 * slots of ExecProcessTask, optionally deletes local-only items, and recurses into the subfolders.
 * Worker tasks update BackupResult counters with Interlocked and report disconnects or fatal
 * errors through flags and ThreadAbortEvent; DownloadTypeBackup waits for every task before the
 * storage is disposed and then turns those flags into errors.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using TalreTix.FileMonitoring;
using System.IO;

namespace TalreTix
{
    /// <summary>
    /// Boxダウンロードのバックアップ処理を行うスレッドクラス
    /// </summary>
    public class BackupExecuteThread_BoxDownload : BackupExecuteThread_Base
    {
        /// <summary>
        /// Passes every event handler to the base class unchanged; this class declares no fields of
        /// its own.
        /// </summary>
        public BackupExecuteThread_BoxDownload(
            EventHandler<bool> OnEndBackup,
            EventHandler<bool> OnEndCleanup,
            EventHandler<bool> OnEndMaintenance,
            EventHandler<Statuses> OnChangeStatus,
            EventHandler<int> OnTaskRemoveComplate,
            EventHandler<WriteEventLogEventArgs> OnWriteEventLog,
            EventHandler<WriteReportFileEventArgs> OnWriteReportFile) : base(OnEndBackup, OnEndCleanup, OnEndMaintenance, OnChangeStatus, OnTaskRemoveComplate, OnWriteEventLog, OnWriteReportFile)
        {
        }

        /// <summary>
        /// バックアップスレッドメイン
        /// </summary>
        protected override void BackupThreadMain()
        {
            // Prepares the run, performs the download inside a login session, maps each failure
            // inside the try to an event log entry and Error status, then records the end time and
            // raises DoEndBackup.
            Functions.TraceLog($"{TaskData.TaskIDName}\tバックアップ開始");
            // The previous start and end times are copied here because SetLastBackupTime
            // overwrites them on the next line.
            SaveLastBackupStartTime = TaskData.LastBackupStartTime;
            SaveLastBackupEndTime = TaskData.LastBackupEndTime;
            IsTargetOnlyFiles = TaskData.IsTargetOnlyFileMark;
            // The start time becomes now and the end time is reset to the zero DateTime. Only the
            // end block below writes a new end time, so a removed task, an Update stop or an
            // unfinished System stop keeps this reset value.
            TaskData.SetLastBackupTime(DateTime.Now, new DateTime(0));

            //周期モードの場合は、周期情報に開始時刻を保存しておく
            if (TaskData.ScheduleClass == ScheduleClasses.Cyclic)
            {
                // For cyclic schedules the start is stamped with the uptime, and the next start
                // time is computed now, at the beginning of this run rather than at its end.
                TaskData.CyclicTaskLastTime = TaskScheduleThread.GetUpTime();

                TaskData.SetNextBackupBeginTimeforCyclic();
            }
            DoChangeStatus(Statuses.Running);
            // Both outcome flags are cleared before the try so the end block reads only this run's
            // result; IsBackupComplate turns true only after a download pass that ends without an
            // abort.
            IsBackupError = false;
            IsBackupComplate = false;

            // スレッドプールの最小ワーカースレッド数を並列処理数に設定する
            System.Threading.ThreadPool.GetMinThreads(out _, out int minCompletionPortThreads);
            // Raises the pool's minimum worker thread count to the number of parallel download
            // slots, so up to ExecProgressNumbers tasks can start without waiting for the pool to
            // grow. The completion-port minimum is read and written back unchanged.
            System.Threading.ThreadPool.SetMinThreads(ExecProgressNumbers, minCompletionPortThreads);
            // Holds one slot per parallel download. FileDownloadProcess fills the null slots and
            // waits on the array when all are busy, and DownloadTypeBackup waits on the non-null
            // ones.
            ExecProcessTask = new Task[ExecProgressNumbers];

            // 処理しない拡張子リスト作成
            listDoNotExtentions = null;
            // Builds the excluded-extension list used by IsDoNotExtentions. Example: exe, a line
            // break, then tmp; becomes exe;tmp;, loses its last semicolon, splits into exe and
            // tmp, and yields .EXE and .TMP. When the option is off the list stays null.
            if (TaskData.IsDoNotExtentions)
            {
                // なんちゃって正規化
                string strDoNotExt = TaskData.DoNotExtentions.Trim();
                strDoNotExt = strDoNotExt.Replace("\r\n", ";");
                if (strDoNotExt.Length > 0 && strDoNotExt[strDoNotExt.Length - 1] == ';')
                {
                    strDoNotExt = strDoNotExt.Substring(0, strDoNotExt.Length - 1);
                }

                var splitDoNotExt = strDoNotExt.Split(';').Distinct();
                if (splitDoNotExt.Count() > 0)
                {
                    listDoNotExtentions = splitDoNotExt.Select(x => "." + x.ToUpper()).ToList();
                }
            }

            try
            {
                //----------- バックアップ処理 -------------
                Functions.DebugLog("....... バックアップ処理");

                // バックアップ元の存在チェック
                if (!Directory.Exists(TaskData.SourcePath))
                {
                    // In download mode SourcePath is the local folder that receives the files, so
                    // a missing folder stops the run before any login.
                    throw new BackupErrorException($"バックアップ元フォルダ ({TaskData.SourcePath}) が存在しない", EventLogID.BackupFailed);
                }

                // CancelToken is a shared field, and this using block disposes it once the storage
                // session inside has ended.
                using (CancelToken = new CancellationTokenSource())
                {
                    try
                    {
                        //クラウドログイン
                        using (var storage = CloudStorage.Login(TaskData.TargetAccount, CancelToken, ThreadAbortEvent))
                        {
                            // A null login result is reported as a backup failure naming the
                            // account; a using block accepts a null resource, so this check is
                            // what stops the run.
                            if (storage == null)
                            {
                                throw new BackupErrorException($"{TaskData.TargetAccount.AccountTitle} ({TaskData.TargetAccount.ID}) ログインに失敗", EventLogID.BackupFailed);
                            }
                            // The storage gets this thread's abort event, the same event the
                            // download tasks set on a disconnect or a fatal error.
                            storage.AbortEvent = ThreadAbortEvent;

                            //宛先の一時ディレクトリ削除
                            storage.Cleanup();

                            //バックアップ元、バックアップ先の存在チェック
                            var (isRoot, cloudRootID) = storage.IsRootExists(storage.RootInfo.Name);
                            // IsRootExists returns whether the root exists and its ID; that ID
                            // becomes the root of the cloud tree in DownloadTypeBackup.
                            if (isRoot == false)
                            {
                                throw new BackupErrorException($"{TaskData.TargetAccount.RootTitle} ({TaskData.TargetAccount.TargetName}) が存在しない", EventLogID.BackupFailed);
                            }

                            // Runs before the stopwatch starts, so its time is not part of
                            // BackupExeTime.
                            TestCommQuality(storage);

                            //時間計測開始
                            Stopwatch swExe = new Stopwatch();
                            swExe.Start();

                            // If an abort was already requested, the download is skipped and
                            // IsBackupComplate stays false, but the capacity logs and timing below
                            // still run.
                            if (!IsBackupAbort)
                            {
                                //バックアップ中フラグオン
                                TaskData.SetBackupProcessingFlag(true);

                                //ファイル監視の前回処理情報削除
                                FileMonitoringInformation.DeleteFile(TaskData.TaskID);

                                // バックアップ
                                //  ダウンロード
                                BackupResult.BackupTime = Functions.SpeedMeasurement("バックアップ処理にかかった時間", 1,
                                    new Action(() =>
                                    {
                                        // Only the Download direction does any work; any other
                                        // direction writes a trace line and leaves
                                        // IsBackupComplate false.
                                        if (TaskData.TargetAccount.BackupDirection == BackupDirection.Download)
                                        {
                                            //ダウンロード処理
                                            DownloadTypeBackup(storage, cloudRootID);
                                            if (!IsBackupAbort)
                                            {
                                                IsBackupComplate = true;
                                            }
                                        }
                                        else
                                        {
                                            // ダウンロードタイプではない時、ここには来ないはず
                                            Functions.TraceLog($"ダウンロード以外は対象外の処理");
                                        }
                                    })
                                );

                                //バックアップ中フラグオフ
                                TaskData.SetBackupProcessingFlag(false);
                            }

                            //滞る容量のログ生成
                            OverCapacityLog();
                            // Both logs run after an aborted pass as well, but not when an
                            // exception has left this block.
                            NotExistsFileCapacityLog();

                            IsBackupExec = false;

                            swExe.Stop();
                            Functions.TraceLog($"{TaskData.TaskIDName}\tバックアップ{(IsBackupComplate ? "完了" : "中断")}\tTime\t{swExe.ElapsedMilliseconds.ToString()} msec");
                            // BackupExeTime covers the whole span since the stopwatch started,
                            // while BackupTime covers only the download action measured by
                            // SpeedMeasurement.
                            BackupResult.BackupExeTime = swExe.ElapsedMilliseconds;
                        }
                    }
                    catch (DisconnectException)
                    {
                        // A disconnect thrown directly in the session, for example during login,
                        // cleanup or the root check, becomes a BackupErrorException. Its text
                        // depends on whether the target account is a local drive, and the outer
                        // catch logs it.
                        if (TaskData.TargetAccount.Type == AccountTypes.LocalPC)
                        {
                            throw new BackupErrorException($"{TaskData.TargetAccount.AccountTitle}:バックアップ先ドライブ異常を検出", EventLogID.BackupFailed);
                        }
                        else
                        {
                            throw new BackupErrorException($"{TaskData.TargetAccount.AccountTitle} ({TaskData.TargetAccount.ID}):切断を検出", EventLogID.BackupFailed);
                        }
                    }

                }
            }
            catch (BackupErrorException e)
            {
                // Known backup errors keep their own event log ID; the fatal and unknown errors
                // below are logged as BackupFailed.
                IsBackupError = true;
                DoWriteEventLog(new WriteEventLogEventArgs(TaskData.Name, e.Message, e.LogID));
                DoChangeStatus(Statuses.Error);
            }
            catch (FatalErrorException e)
            {
                IsBackupError = true;
                DoWriteEventLog(new WriteEventLogEventArgs(TaskData.Name, e.Message, EventLogID.BackupFailed));
                DoChangeStatus(Statuses.Error);
            }
            catch (Exception e)
            {
                // Only unexpected exceptions also write their stack trace to the trace log.
                Functions.TraceLog("Error\t" + e.Message + "\t" + e.StackTrace);
                IsBackupError = true;
                DoWriteEventLog(new WriteEventLogEventArgs(TaskData.Name, "原因不明なエラー:" + e.Message, EventLogID.BackupFailed));
                DoChangeStatus(Statuses.Error);
            }
            finally
            {
                IsBackupExec = false;
            }

            // 上書き保存
            // 削除フラグが立っていたらバックアップタスクは削除する
            if (TaskData.IsRemoved)
            {
                // A task marked as removed reports its removal instead of saving times or flags.
                DoTaskRemoveComplate(TaskData.TaskID);
            }
            else if (IsBackupComplate || StopTrigger != StopTrigger.System)
            {
                // Reached when the backup completed or when the stop came from anything other than
                // StopTrigger.System; of these, only an Update stop skips the end time, flags and
                // status. Example: a Remove stop on an unfinished run still records the end time
                // and a Waiting or Error status.
                if (StopTrigger != StopTrigger.Update || StopTrigger == StopTrigger.Remove)
                {
                    // バックアップ終了日時更新
                    TaskData.SetLastBackupTime(null, DateTime.Now);

                    // バックアップモードを連続にしているとき自動で1回に戻すのはここ
                    if (TaskData.IsAutoDelete && !IsBackupError)
                    {
                        // With auto delete on, a run without error clears IsTargetOnlyFileMark,
                        // which was copied into IsTargetOnlyFiles at the start of this run.
                        TaskData.IsTargetOnlyFileMark = false;
                    }
                    // バックアップ状態を保存
                    TaskData.SaveBackupWorkingFlags();
                    DoChangeStatus(IsBackupError ? Statuses.Error : Statuses.Waiting);
                }
            }

            IsThreadExit = true;
            // DoEndBackup receives IsBackupComplate, which is false after an error, after an
            // abort, or for any direction other than Download.
            DoEndBackup(IsBackupComplate);
        }

        /// <summary>
        /// クラウドからダウンロードするバックアップ処理
        /// </summary>
        private void DownloadTypeBackup(ICloudStorage storage, object cloudRootID)
        {
            // Builds the cloud tree from the root ID, loads the root's file list, runs the
            // recursive walk into SourcePath and waits for all download tasks. Worker-reported
            // fatal errors and disconnects are raised as BackupErrorException only after that
            // wait.
            Functions.DebugLog("------ ダウンロード");

            // 共有タイプ
            var isShareType = false;

            // クラウドのフォルダツリー作成
            SourceFolderTreeCloud sourceTree = SourceFolderTreeManager.CreateFolderTree(
                storage,
                new StorageFolderInfo(null, storage.RootInfo.Name, cloudRootID),
                isShareType,
                ThreadAbortEvent);

            // 全ファイル取得
            sourceTree.CreateFileList();

            // ファイル、フォルダの存在チェック＆作成
            if (!IsBackupAbort)
            {
                try
                {
                    // The local root's ID is never null, so the walk treats the root as an
                    // existing folder and lists its contents instead of creating it.
                    var targetRootID = LocalPCStorage.GetDirectoryID(TaskData.SourcePath);
                    var rootItemInfo = new StorageFolderInfo(null, TaskData.SourcePath, targetRootID);
                    // An AbortException from any depth of the walk ends it quietly here; other
                    // exceptions go on to BackupThreadMain after the wait in the finally block.
                    ExecuteDownloadBackup(storage, sourceTree, rootItemInfo);
                }
                catch (AbortException) { }
                finally
                {
                    // 並列処理終わるのを待つ (エラーで抜けるときも、ストレージを破棄する前に待つ)
                    Task.WaitAll(ExecProcessTask.Where(x => x != null).ToArray());
                }
            }

            // The download tasks set IsFatalError and IsDisconnected, and both are read only after
            // the wait above has let every task finish.
            if (IsFatalError)
            {
                throw new BackupErrorException(strFatalErrorMessage, EventLogID.BackupFailed);
            }

            if (IsDisconnected)
            {
                if (TaskData.TargetAccount.Type == AccountTypes.LocalPC)
                {
                    throw new BackupErrorException($"{TaskData.TargetAccount.AccountTitle}:バックアップ先ドライブ異常を検出", EventLogID.BackupFailed);
                }
                else
                {
                    throw new BackupErrorException($"{TaskData.TargetAccount.AccountTitle} ({TaskData.TargetAccount.ID}):切断を検出", EventLogID.BackupFailed);
                }
            }
        }
        /// <summary>
        /// ダウンロードバックアップ処理の起動
        /// </summary>
        private void ExecuteDownloadBackup(ICloudStorage storage, SourceFolderTreeCloud sourceTree, StorageFolderInfo targetFolderInfo)
        {
            // 開始時間
            Stopwatch sw = new Stopwatch();
            // Processes one cloud folder, then calls itself for each cloud subfolder. It adds the
            // folder's file sizes to UsedCapacity, makes sure the matching local folder exists,
            // queues the downloads, and handles local-only items and extra capacity logging.
            // Downloads run on worker tasks, so this method can return while downloads of its
            // files are still running.
            sw.Start();

            BackupMethodParams param = new BackupMethodParams(
                FileMonitoringInformation.Sides.Cloud,
                storage,
                sourceTree,
                targetFolderInfo.GetRelativePath(null),
                targetFolderInfo.ItemID);

            string srcFullPath = sourceTree.GetFullPath();
            string dstFullPath = Path.Combine(TaskData.SourcePath, param.targetPath);

            // Every visited cloud folder is counted, including one whose local folder cannot be
            // created.
            BackupResult.TotalFolderCount++;

            // 使用量の積算
            BackupResult.UsedCapacityTime += Functions.SpeedMeasurement("使用量積算", 1000, new Action(() =>
            {
                // The sizes of all cloud files in the folder are counted, even those later
                // excluded by extension or size limit.
                long capacity = 0;
                sourceTree.FileList.ForEach(x => capacity += x.Length);

                Functions.DebugLog($"使用量\t{srcFullPath}\t{capacity}bytes");
                BackupResult.UsedCapacity += capacity;
            }));

            // ローカルにフォルダが存在するかチェック
            var isAlreadyFolder = (targetFolderInfo.ItemID != null);
            Functions.TraceLog($"No.{BackupResult.TotalFolderCount.ToString()}" +
                $"  SourceFolder:[{srcFullPath}] ({sourceTree.FolderID})" +
                $"\tTargetFolder:[{dstFullPath}] ({targetFolderInfo.ItemID})" +
                $"\tisAlreadyFolder:{isAlreadyFolder}");

            // A null ItemID means no local folder matched this cloud folder. That is the case for
            // every subfolder of a newly created local folder, because its target lists stay
            // empty.
            if (isAlreadyFolder == false)
            {
                // フォルダが存在しない場合はフォルダを作成
                Functions.TraceLog($"  Source FolderNums {sourceTree.SubFolders.Count()}\tFileNums {sourceTree.FileList.Count()}" +
                    "\tTarget Folder 無し");

                // When creation fails, the folder and its whole cloud subtree are skipped, because
                // the return below comes before the recursion; CreateFolder itself throws when the
                // folder is already on disk.
                ulong createdFolderID = CreateFolder(dstFullPath, srcFullPath);
                if (createdFolderID != 0)
                {
                    targetFolderInfo.ItemID = createdFolderID;
                    BackupResult.CreateFolderCount++;
                }
                else
                {
                    BackupResult.CreateFailedFolderCount++;
                    DoWriteEventLog(new WriteEventLogEventArgs(
                        $"バックアップタスク「{TaskData.Name}」の実行で、フォルダ「{dstFullPath}」の作成に失敗しましたが、バックアップを継続します。\n" +
                        $"エラー[{storage.LastErrorMessage}]",
                        EventLogID.CreateFolderError));

                    // このバックアップはスキップします
                    return;
                }

                if (IsBackupAbort)
                {
                    throw new AbortException();
                }
            }
            else
            {
                // フォルダが存在する場合でもフォルダとファイルが存在するかどうか調べる（フォルダ内のフォルダやファイルだけを作るため）
                BackupResult.ExitstsFolderCount++;

                // For an existing folder, the current local subfolders and files are read into
                // param so downloads can be compared and local-only items found.
                var dirInfo = new DirectoryInfo(dstFullPath);

                // 対象フォルダ内のサブフォルダとファイルの情報取得
                //  サブフォルダ
                foreach (var dinfo in dirInfo.GetDirectories())
                {
                    param.targetFolderList.Add(new StorageFolderInfo(targetFolderInfo, dinfo.Name, LocalPCStorage.GetDirectoryID(dinfo.FullName)));
                    if (IsBackupAbort)
                    {
                        throw new AbortException();
                    }
                }
                //  ファイル
                foreach (var filePath in Directory.GetFiles(dstFullPath))
                {
                    // A null result raises a backup error, while entries flagged IsInvalid are
                    // left out of the comparison.
                    var fi = LocalPCStorage.GetFileInformation(filePath, true, false);
                    if (fi == null)
                    {
                        throw new BackupErrorException($"ファイル「{filePath}」の情報を取得出来ません。", EventLogID.BackupFailed);
                    }
                    if (fi.IsInvalid == false)
                    {
                        param.targetFileList.Add(fi);
                    }
                    if (IsBackupAbort)
                    {
                        throw new AbortException();
                    }
                }
                Functions.TraceLog(
                    $"  Source FolderNums {sourceTree.SubFolders.Count()}\tFileNums {sourceTree.FileList.Count()}" +
                    $"\tTarget FolderNums {param.targetFolderList.Count()}\tFileNums {param.targetFileList.Count()}");

                if (IsBackupAbort)
                {
                    throw new AbortException();
                }
            }

            // 元側にあって先側にない場合はダウンロードする
            //  ファイルダウンロード
            List<StorageFileInfo> excludeNormalFileList = new List<StorageFileInfo>();
            // Downloads are queued on worker tasks, and excludeNormalFileList collects the cloud
            // files skipped by extension or size limit.
            FileDownloadProcess(param, srcFullPath, (param.targetPath, targetFolderInfo.ItemID), excludeNormalFileList);
            if (IsBackupAbort)
            {
                throw new AbortException();
            }

            // Local-only lists are built and deleted only under auto delete; for a newly created
            // folder both lists are empty.
            if (TaskData.IsAutoDelete)
            {
                // バックアップ先のみのファイルやフォルダ、削除可否の取得
                var targetOnlyFolders = CreateTargetOnlyFolderList(param);
                var targetOnlyFiles = CreateTargetOnlyFileList(param);

                // オートデリートオンの時は、バックアップ先のみのファイルやフォルダを削除する
                DeleteTargetOnlyFile(param, targetOnlyFolders, targetOnlyFiles);
            }

            // ダウンロード対象から除外したファイルの容量をクラウド側のみの容量として積算する
            if (TaskData.IsNotExistsFileCapacityLog)
            {
                // Only the excluded cloud files are summed here; failed downloads add their sizes
                // to the same TargetOnlyCapacity inside the worker task.
                var capacity = SumCapacityCloudOnlyFile(param, null, excludeNormalFileList);
                Functions.DebugLog($"クラウド側のみの使用量\t{srcFullPath}\t{capacity}bytes");
            }

            // The file list is released before recursing, and each subfolder loads its own list
            // just before its call, so only the folder being processed keeps a loaded list.
            sourceTree.DestroyFileList();

            sw.Stop();
            if (Config.SpeedMeasurementLogout > 0)
            {
                Functions.TraceLog($"FolderBackup Time\t{srcFullPath}\t{sw.ElapsedMilliseconds.ToString()} msec");
            }

            //  サブフォルダのファイル処理
            foreach (var subTree in sourceTree.SubFolders)
            {
                // Abort is checked both before and after loading each subfolder's file list, and
                // leaves through AbortException up to DownloadTypeBackup.
                if (IsBackupAbort)
                {
                    throw new AbortException();
                }
                subTree.CreateFileList();
                if (IsBackupAbort)
                {
                    throw new AbortException();
                }

                // 階層元がクラウドなので、先側のサブフォルダリストから探す
                StorageFolderInfo targetSubFolderInfo = FindTargetFolder(param, subTree, targetFolderInfo);

                //  サブフォルダのファイル処理の起動
                ExecuteDownloadBackup(storage, (SourceFolderTreeCloud)subTree, targetSubFolderInfo);
            }
        }

        /// <summary>
        /// フォルダを作成
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="cloudName"></param>
        /// <returns></returns>
        private ulong CreateFolder(string folderPath, string cloudName)
        {
            // Creates the local folder and returns its directory ID, or 0 when creation fails,
            // which the caller treats as a skipped folder. A folder that already exists is instead
            // an error for the whole run. Example: cloud subfolders Docs and docs under a new
            // local parent both get a null ID, and on a case-insensitive file system the second
            // finds the first already on disk.
            Functions.DebugLog($"{folderPath}");

            // 重複しないように存在チェック
            if (Directory.Exists(folderPath))
            {
                throw new BackupErrorException($"クラウドフォルダー名「{cloudName}」は既にローカル上に存在します。フォルダー名を変更してください。", EventLogID.BackupFailed);
            }

            try
            {
                Directory.CreateDirectory(folderPath);
                return LocalPCStorage.GetDirectoryID(folderPath);
            }
            catch (Exception)
            {
                // Any creation error is swallowed and turned into 0, except that a pending abort
                // becomes AbortException.
                if (IsBackupAbort)
                {
                    throw new AbortException();
                }
            }
            return 0;
        }
        /// <summary>
        /// ファイルダウンロード
        /// </summary>
        private void FileDownloadProcess(
            BackupMethodParams param,
            string srcFullPath,
            (string targetPath, object targetPathID) distPath,
            List<StorageFileInfo> exclusionFileList)
        {
            // Decides for each cloud file in the folder whether to download it, and starts each
            // download in a free slot of ExecProcessTask, so no more than ExecProgressNumbers
            // tasks run at once. The method returns once every file is queued, not when the
            // downloads finish.
            string targetFullPath = Path.Combine(TaskData.SourcePath, distPath.targetPath);

            //保持済みファイルリスト辞書を作成
            var dicFileName = new Dictionary<string, StorageFileInfo>();
            foreach (var targetFile in param.targetFileList)
            {
                // Keys are upper-cased names, so the lookup below ignores case; a second local
                // name that is equal ignoring case would make Add throw.
                dicFileName.Add(targetFile.FileName.ToUpper(), targetFile);
            }

            // クラウドにあるファイル
            foreach (var sourceFile in param.sourceTree.FileList)
            {
                if (IsBackupAbort)
                {
                    throw new AbortException();
                }

                // Every cloud file is counted first; excluded files and downloads cut short by an
                // abort take the count back off.
                Interlocked.Increment(ref BackupResult.TotalFileCount);

                // ローカルに保存する名前
                string localName = LocalName(sourceFile.FileName, param.sourceTree.FileList.Select(x => x.FileName));

                //ファイル更新チェック＋処理制限拡張子＋ファイルサイズ制限
                string logText = string.Empty;
                bool isDownload = true;
                StorageFileInfo targetFileInfo = null;
                Functions.SpeedMeasurementLogout($"ダウンロード条件チェック\t{param.storage.PathCombine(srcFullPath, sourceFile.FileName)}", 2, new Action(() =>
                {
                    try
                    {
                        // ターゲット側にファイルが存在しない場合はここで例外が発生する
                        targetFileInfo = dicFileName[localName.ToUpper()];
                        // The dictionary indexer throws for a file with no local counterpart, and
                        // the catch treats that file as new. Example: a 100-byte cloud file
                        // against a 120-byte local file is downloaded; with equal sizes, a cloud
                        // time of 10:05 against a local 10:00 is downloaded; with equal sizes and
                        // a cloud time that is not newer, the file is skipped.
                        if (sourceFile.Length != targetFileInfo.Length)
                        {
                            // ファイルサイズが違う
                            logText = $"サイズが異なるので更新\t{sourceFile.Length} bytes\t{targetFileInfo.Length} bytes";
                        }
                        else if (sourceFile.LastWriteTime > targetFileInfo.LastWriteTime)
                        {
                            // ファイルの最終更新時刻が新しい
                            logText = $"時刻が新しいので更新\t{sourceFile.LastWriteTime}\t{targetFileInfo.LastWriteTime}";
                        }
                        else
                        {
                            //書かなくていいけど
                            isDownload = false;
                            logText = $"サイズが等しくかつ時刻が新しくないので更新しない\t{sourceFile.Length} bytes\t{sourceFile.LastWriteTime}\t{targetFileInfo.LastWriteTime}";
                        }
                    }
                    catch (Exception)
                    {
                        // A new file keeps targetFileInfo null, so the download call below
                        // receives false as its last argument.
                        logText = $"新規ファイルなのでダウンロード";
                    }
                    //処理しない拡張子判定
                    if (IsDoNotExtentions(sourceFile.FileName))
                    {
                        // The extension and size-limit checks run after the update test and
                        // override it, so an excluded file is never downloaded, even when it is
                        // new or changed.
                        logText = $"除外拡張子でダウンロードしない";
                        exclusionFileList.Add(sourceFile);
                        Interlocked.Decrement(ref BackupResult.TotalFileCount);
                        isDownload = false;
                    }
                    //ファイルサイズ制限判定
                    else if (IsFileSizeLimitOver(sourceFile.Length))
                    {
                        logText = $"ファイルサイズ制限でダウンロードしない";
                        exclusionFileList.Add(sourceFile);
                        Interlocked.Decrement(ref BackupResult.TotalFileCount);
                        isDownload = false;
                    }
                }));
                Functions.DebugLog($"FileDownloadCheck {sourceFile.FileName}\t{logText}");

                if (isDownload)
                {
                    // Finds a free slot. When all slots are busy, WaitAny blocks until a task
                    // finishes, that slot is set to null and the loop retries. Example: with 4
                    // busy slots, the first task to finish frees its slot for the next file. An
                    // abort during the wait leaves the loop without starting this download.
                    while (IsBackupAbort == false)
                    {
                        int index = Array.IndexOf(ExecProcessTask, null);
                        if (index == -1)
                        {
                            ExecProcessTask[Task.WaitAny(ExecProcessTask)] = null;
                            continue;
                        }

                        // sourceFile, localName and targetFileInfo are declared inside the loop,
                        // so each task keeps the values of its own file.
                        ExecProcessTask[index] = Task.Run(() =>
                        {
                            try
                            {
                                // A cloud name holding characters Windows forbids is kept under
                                // the same converted local name on every run (LocalName adds a
                                // time only where it meets another cloud name), the name the
                                // check above looks for.
                                var (res, strErrorMessage) = param.storage.FileDownload(
                                    srcFullPath,
                                    sourceFile,
                                    targetFullPath,
                                    localName,
                                    targetFileInfo != null);
                                if (res)
                                {
                                    Interlocked.Increment(ref BackupResult.SuccessFileCount);
                                }
                                else
                                {
                                    // スレッド終了要求がなければエラーログを出す
                                    if (IsBackupAbort == false)
                                    {
                                        // バックアップ先のみのファイル容量として記録しておく
                                        Interlocked.Add(ref BackupResult.TargetOnlyCapacity, sourceFile.Length);

                                        // A failed download, unless an abort is under way, is
                                        // counted as failed and adds the file's size to
                                        // TargetOnlyCapacity.
                                        Interlocked.Increment(ref BackupResult.FailedFileCount);
                                        DoWriteEventLog(new WriteEventLogEventArgs(
                                            $"バックアップタスク「{TaskData.Name}」の実行で、「{param.storage.PathCombine(srcFullPath, sourceFile.FileName)}」" +
                                             "のダウンロードに失敗しましたが、継続します。\n" +
                                            $"エラー[{param.storage.LastErrorMessage}]",
                                            EventLogID.CreateFolderError));
                                    }
                                    else
                                    {
                                        // A failure during an abort is not counted as failed; the
                                        // file is taken off the total instead.
                                        Interlocked.Decrement(ref BackupResult.TotalFileCount);
                                    }
                                }
                            }
                            catch (DisconnectException)
                            {
                                // A disconnect in any worker sets IsDisconnected and the shared
                                // abort event; DownloadTypeBackup turns the flag into an error
                                // once all tasks have ended.
                                IsDisconnected = true;
                                ThreadAbortEvent.Set();
                            }
                            catch (FatalErrorException e)
                            {
                                // Only the first fatal error that is seen keeps its message and
                                // sets the abort event.
                                if (IsFatalError == false)
                                {
                                    IsFatalError = true;
                                    strFatalErrorMessage = e.Message.Trim();
                                    ThreadAbortEvent.Set();
                                }
                            }
                        });

                        break;
                    }
                }
                else
                {
                    // Counts both up-to-date and excluded files; in the code here this counter
                    // changes only on the walking thread.
                    BackupResult.NoUploadFileCount++;
                }
            }
        }
        /// <summary>
        /// ターゲット側のみのフォルダリスト作成
        /// </summary>
        private List<StorageFolderInfo> CreateTargetOnlyFolderList(BackupMethodParams param)
        {
            // Local subfolders whose names, ignoring case, have no match among the cloud subfolder
            // names made usable on Windows. Except also drops duplicate names, keeping the first.
            var result = param.targetFolderList
                .Select(x =>
                {
                    // スレッド終了要求があったら例外
                    if (IsBackupAbort)
                    {
                        // The abort checks run inside each projection. The first list is
                        // materialized by ToList, while the cloud-name projection and the final
                        // Select run lazily as Except and ToList enumerate. Example: local Docs
                        // and old against cloud docs and a:b, which converts to a_b, leave only
                        // old.
                        throw new AbortException();
                    }
                    return (name: x.DirectoryName, value: x);
                })
                .ToList()
                .Except(param.sourceTree.SubFolderNameList.Select(x =>
                {
                    // スレッド終了要求があったら例外
                    if (IsBackupAbort)
                    {
                        throw new AbortException();
                    }
                    return (name: ConvertWindowsName(x), value: (StorageFolderInfo)null);
                }), new TargetOnlyFolderListComparer())
                .Select(a =>
                {
                    // スレッド終了要求があったら例外
                    if (IsBackupAbort)
                    {
                        throw new AbortException();
                    }
                    return a.value;
                })
                .ToList();

            // The count starts as null and is summed over every folder visited while auto delete
            // is on.
            if (!BackupResult.TargetOnlyFolderCount.HasValue)
            {
                BackupResult.TargetOnlyFolderCount = result.Count;
            }
            else
            {
                BackupResult.TargetOnlyFolderCount += result.Count;
            }

            return result;
        }
        /// <summary>
        /// ターゲット側のみのファイルリスト作成
        /// </summary>
        private List<StorageFileInfo> CreateTargetOnlyFileList(BackupMethodParams param)
        {
            // Works like the folder version but for files. Example: local report.pdf and notes.txt
            // against cloud REPORT.PDF leave notes.txt as local-only.
            var result = param.targetFileList
                .Select(x =>
                {
                    // スレッド終了要求があったら例外
                    if (IsBackupAbort)
                    {
                        throw new AbortException();
                    }
                    return (name: x.FileName, value: x);
                })
                .ToList()
                .Except(param.sourceTree.FileNameList.Select(x =>
                {
                    // スレッド終了要求があったら例外
                    if (IsBackupAbort)
                    {
                        throw new AbortException();
                    }
                    return (name: ConvertWindowsName(x), value: (StorageFileInfo)null);
                }), new TargetOnlyFileListComparer())
                .Select(a =>
                {
                    // スレッド終了要求があったら例外
                    if (IsBackupAbort)
                    {
                        throw new AbortException();
                    }
                    return a.value;
                })
                .ToList();

            // Summed over folders in the same way as TargetOnlyFolderCount.
            if (!BackupResult.TargetOnlyFileCount.HasValue)
            {
                BackupResult.TargetOnlyFileCount = result.Count;
            }
            else
            {
                BackupResult.TargetOnlyFileCount += result.Count;
            }

            return result;
        }

        /// <summary>
        /// ターゲットのみのフォルダ、ファイルを削除する
        /// </summary>
        private void DeleteTargetOnlyFile(BackupMethodParams param, List<StorageFolderInfo> targetOnlyFolderList, List<StorageFileInfo> targetOnlyFileList)
        {
            // Turns the local-only lists into pairs of full path and ID under this folder, and
            // passes them to the four-argument DeleteTargetOnlyFile overload.
            var targetFullPath = Path.Combine(TaskData.SourcePath, param.targetPath);

            // ターゲット側のフルパスに変換する
            string ConvertLastPath(string name)
            {
                // Paths on the Local side are joined with Path.Combine; any other target side uses
                // the storage's own PathCombine.
                if (param.targetSide == FileMonitoringInformation.Sides.Local)
                {
                    return Path.Combine(targetFullPath, name);
                }
                return param.storage.PathCombine(targetFullPath, name);
            }

            var del_folder = targetOnlyFolderList.Select(x =>
            {
                return (name:ConvertLastPath(x.DirectoryName), value:x.ItemID);
            }).ToList();
            var del_file = targetOnlyFileList.Select(x =>
            {
                return (name:ConvertLastPath(x.FileName), value:x.ItemID);
            }).ToList();

            Functions.DebugLog($"Delete Folder : Count {del_folder.Count}");
            Functions.DebugLog($"Delete File : Count {del_file.Count}");
            // The deleted folders and files are collected here; nothing reads them afterwards.
            var deletedFolders = new List<(string name, object value)>();
            var deletedFiles = new List<(string name, object value)>();

            DeleteTargetOnlyFile(del_folder, del_file, deletedFolders, deletedFiles);
        }

        /// <summary>
        /// クラウドファイルだけの容量を積算する
        /// </summary>
        private long SumCapacityCloudOnlyFile(BackupMethodParams param, List<StorageFolderInfo> targetOnlyFolderList, List<StorageFileInfo> targetOnlyFileList)
        {
            // Adds the sizes of the given cloud files to TargetOnlyCapacity and returns their sum;
            // for example, excluded files of 10 and 25 bytes add and return 35. The time this
            // takes is added to TargetOnlyCapacityTime.
            var result = 0L;

            var folderCount = 0;
            var fileCount = targetOnlyFileList == null ? 0 : targetOnlyFileList.Count;

            var msg = $"クラウド側にしか存在しないファイルの容量積算\tFolder:{folderCount}\tFile:{fileCount}";
            BackupResult.TargetOnlyCapacityTime += Functions.SpeedMeasurement(msg, 10000, new Action(() =>
            {
                targetOnlyFileList.ForEach(x => result += x.Length);
                Interlocked.Add(ref BackupResult.TargetOnlyCapacity, result);
            }));

            return result;
        }
        /// <summary>
        /// ソースフォルダーに対応するターゲットフォルダを検索（大文字小文字同一視）
        /// </summary>
        private StorageFolderInfo FindTargetFolder(BackupMethodParams param, SourceFolderTree sourceFolder, StorageFolderInfo targetParentFolderInfo)
        {
            // Converts the cloud folder name with the same sibling-aware rule used for file names,
            // then looks for a local subfolder of that name, ignoring case. If none is found, it
            // returns a new StorageFolderInfo with a null ID, which makes the recursive call
            // create the folder.
            StorageFolderInfo targetSubFolderInfo = null;
            // Windowsで使える名前にして探すので、前回作ったフォルダが見つかる
            var folderName = LocalName(sourceFolder.FolderName, param.sourceTree.SubFolders.Select(x => x.FolderName));
            targetSubFolderInfo = param.targetFolderList.FirstOrDefault(s => string.Compare(s.DirectoryName, folderName, true) == 0);
            if (targetSubFolderInfo == null)
            {
                // 対象側のサブフォルダの中から見つからない場合は、Windowsで使える名前にした未作成のフォルダ情報を作る
                targetSubFolderInfo = new StorageFolderInfo(targetParentFolderInfo, folderName, null);
            }
            return targetSubFolderInfo;
        }
        /// <summary>
        /// Windowsで使える名前。変換した名前が同じフォルダーの別のクラウドの名前と重なるときだけ、日時を付けて避ける
        /// </summary>
        private string LocalName(string name, IEnumerable<string> cloudNames)
        {
            // Example with siblings a:b and a_b: for a:b the converted a_b differs from the
            // original and clashes with a sibling, so it gets the time stamp. a_b is unchanged and
            // kept as it is, and x?.txt with no clash becomes x_.txt. The clash check ignores
            // case.
            string newName = ConvertWindowsName(name);
            return ConvertWindowsName(name, newName != name && cloudNames.Any(x => string.Compare(x, newName, true) == 0));
        }
        /// <summary>
        /// Windowsで使えない名前を修正する
        /// </summary>
        private string ConvertWindowsName(string name, bool isAddDate = false)
        {
            // Replaces each of the characters : * ? " < > | with an underscore.
            string newName = Regex.Replace(name, @"[:*?""<>|]", "_");
            if ((name != newName) && isAddDate)
            {
                //ファイルの場合、ファイル名＋日付し、同名矛盾を避ける
                string ext = Path.GetExtension(newName);
                // The stamp goes before the extension and comes from DateTime.Now, so it can
                // differ between calls; for example, r?.pdf becomes r_ followed by
                // _yyyyMMddHHmmssfff and then .pdf.
                newName = Path.GetFileNameWithoutExtension(newName) + DateTime.Now.ToString("_yyyyMMddHHmmssfff") + ext;
            }
            return newName;
        }

        /// <summary>
        /// バックアップメソッドのパラメーター
        /// </summary>
        public class BackupMethodParams
        {
            /// <summary>ソース側</summary>
            public readonly FileMonitoringInformation.Sides sourceSide;
            /// <summary>ターゲット側</summary>
            public readonly FileMonitoringInformation.Sides targetSide;
            /// <summary>ソースのフォルダツリー</summary>
            public readonly SourceFolderTree sourceTree;
            /// <summary>ストレージ</summary>
            public readonly ICloudStorage storage;
            /// <summary>ソースのパス</summary>
            public readonly string sourcePath;
            /// <summary>ターゲットのパス</summary>
            public readonly string targetPath;
            /// <summary>ターゲットの親フォルダID</summary>
            public readonly object targetPathID;
            /// <summary>バックアップ先のフォルダリスト</summary>
            public readonly List<StorageFolderInfo> targetFolderList;
            /// <summary>バックアップ先のファイルリスト</summary>
            public readonly List<StorageFileInfo> targetFileList;

            /// <summary>
            /// Built once per folder in ExecuteDownloadBackup; the target lists start empty and are
            /// filled only when the local folder already exists.
            /// </summary>
            public BackupMethodParams(FileMonitoringInformation.Sides sourceSide, ICloudStorage storage, SourceFolderTree tree, string targetPath, object targetPathID)
            {
                this.sourceSide = sourceSide;
                // The target side is derived from the source side by ReverseSide, and
                // DeleteTargetOnlyFile chooses its path joiner from it.
                targetSide = sourceSide.ReverseSide();
                sourceTree = tree;
                this.storage = storage;
                this.sourcePath = sourceTree.GetRelativePath();
                this.targetPath = targetPath;
                this.targetPathID = targetPathID;
                targetFolderList = new List<StorageFolderInfo>();
                targetFileList = new List<StorageFileInfo>();
            }
        }

        private class TargetOnlyFolderListComparer : IEqualityComparer<(string name, StorageFolderInfo value)>
        {
            public bool Equals((string name, StorageFolderInfo value) item1, (string name, StorageFolderInfo value) item2)
            {
                // Two names are equal when they match ignoring case. GetHashCode upper-cases first
                // so that such names hash alike, which Except needs in order to find matches.
                return String.Compare(item1.name, item2.name, true) == 0;
            }

            public int GetHashCode((string name, StorageFolderInfo value) item)
            {
                return item.name.ToUpper().GetHashCode();
            }
        }

        private class TargetOnlyFileListComparer : IEqualityComparer<(string name, StorageFileInfo value)>
        {
            public bool Equals((string name, StorageFileInfo value) item1, (string name, StorageFileInfo value) item2)
            {
                // Uses the same case-insensitive rule as the folder comparer, applied to file
                // names.
                return String.Compare(item1.name, item2.name, true) == 0;
            }

            public int GetHashCode((string name, StorageFileInfo value) item)
            {
                return item.name.ToUpper().GetHashCode();
            }
        }
    }
}
