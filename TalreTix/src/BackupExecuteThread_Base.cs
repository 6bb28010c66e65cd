using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalmeLix;

namespace TalreTix
{
	// バックアップ実行スレッドベースクラス
	// ※クラウド側の処理はICloudStorageループ内
	public abstract class BackupExecuteThread_Base : IDisposable
	{
		// 閉じるときのイベント
		protected event EventHandler<bool> OnEndBackup;
		protected event EventHandler<bool> OnEndCleanup;
		protected event EventHandler<bool> OnEndMaintenance;
		// ステータス変更イベント
		protected event EventHandler<Statuses> OnChangeStatus;
		// タスク削除完了
		protected event EventHandler<int> OnTaskRemoveComplate;
		// Windows イベントログ
		protected event EventHandler<WriteEventLogEventArgs> OnWriteEventLog;
		// レポート出力
		protected event EventHandler<WriteReportFileEventArgs> OnWriteReportFile;

		// バックアップ実行スレッド
		protected Thread ThisThread { get; set; }

		// アップロード・ダウンロード用タスク
		protected Task[] ExecProcessTask { get; set; }

		// アップロード・ダウンロードの進捗確認やタイムアウト判定のための並列実行数
		protected int ExecProgressNumbers { get; set; }

		// ユーザー操作によるキャンセル
		protected CancellationTokenSource CancelToken { get; set; }

		// 中断後のバックアップ状態の修復の要否判定用
		protected StopTrigger StopTrigger { get; set; }

		// 現在のバックアップセットが中止命令を受けたか
		protected bool IsBackupAbort
		{
			get { return ThreadAbortEvent.WaitOne(0); }
		}

		protected bool IsThreadExit { get; set; } = false;

		// 動作すべき最新のバックアップタスク情報を持っておく
		public TaskData TaskData { get; protected set; }
		public int TaskID { get { return TaskData.TaskID; } }
		public string TaskName { get { return TaskData.Name; } }
		public Statuses TaskStatus { get { return TaskData.Status; } }

		// 同期間隔ごとではなくユーザー操作でバックアップを実行したかどうか
		protected bool IsUserExecute { get; set; }

		// 致命的でないエラーが発生したかどうか。回線エラー、アクセス拒否など
		protected bool IsBackupError { get; set; }
		// バックアップが１回以上完了したかどうか。ユーザによる中断、中度の失敗は完了ではない
		protected bool IsBackupComplate { get; set; }
		// 回線切断を検出したかどうか
		protected bool IsDisconnected { get; set; }
		// 致命的なエラーが発生したかどうか（大容量転送など回線トラブル、ディスク容量不足、認証エラー、タスク自体の不良など継続困難）
		protected bool IsFatalError { get; set; }
		// 致命的なエラーの履歴
		protected string strFatalErrorMessage { get; set; } = "";

		// バックアップを実行したかどうか。継続しない条件時にfalseとする
		protected bool IsBackupExec { get; set; } = true;

		// アップロードしない拡張子リスト
		protected List<string> listDoNotExtentions { get; set; }

		// ローカルファイルの最終アップロード日時
		protected DateTime SaveLastBackupStartTime { get; set; }
		protected DateTime SaveLastBackupEndTime { get; set; }

		// スレッドスレッド終了通知
		protected ManualResetEvent ThreadAbortEvent { get; set; } = new ManualResetEvent(false);

		// クラウド側にのみ存在するファイルのアップロード元が存在しない場合の終了ポイントの判定用
		protected bool IsTargetOnlyFiles { get; set; }

		// バックアップで集計した結果
		public BackupResult BackupResult { get; protected set; } = new BackupResult();

		// スレッド種別
		protected enum ThreadTypes { Backup, Cleanup, Maintenance }

		// スレッド種別
		protected ThreadTypes ThreadType { get; set; } = ThreadTypes.Backup;

		// コンストラクタ
		public BackupExecuteThread_Base(EventHandler<bool> OnEndBackup,
										EventHandler<bool> OnEndCleanup,
										EventHandler<bool> OnEndMaintenance,
										EventHandler<Statuses> OnChangeStatus,
										EventHandler<int> OnTaskRemoveComplate,
										EventHandler<WriteEventLogEventArgs> OnWriteEventLog,
										EventHandler<WriteReportFileEventArgs> OnWriteReportFile)
		{
			this.OnEndBackup += OnEndBackup;
			this.OnEndCleanup += OnEndCleanup;
			this.OnEndMaintenance += OnEndMaintenance;
			this.OnChangeStatus += OnChangeStatus;
			this.OnTaskRemoveComplate += OnTaskRemoveComplate;
			this.OnWriteEventLog += OnWriteEventLog;
			this.OnWriteReportFile += OnWriteReportFile;
		}

		// スレッド開始
		public bool Start(TaskData task, CommonSettings settings, bool isUserExec, bool isCleanup, bool isMaintenance)
		{
			TaskData = task;
			IsUserExecute = isUserExec;

			// 進捗確認用のBrabeNexUtilityプロセスの数。全体の通信速度を上げるため１プロセスずつ追加する。
			ExecProgressNumbers = Math.Max(1, settings.UploadsNumber);

			try
			{
				if (isCleanup)
				{
					ThreadType = ThreadTypes.Cleanup;
					ThisThread = new Thread(new ThreadStart(CleanupThreadMain)); // 処理本体
				}
				else if (isMaintenance)
				{
					ThreadType = ThreadTypes.Maintenance;
					ThisThread = new Thread(new ThreadStart(MaintenanceThreadMain)); // 処理本体
				}
				else
				{
					ThreadType = ThreadTypes.Backup;
					ThisThread = new Thread(new ThreadStart(BackupThreadMain)); // 処理本体
				}
				ThisThread.IsBackground = true;
				ThisThread.Start(); // 処理本体開始
			}catch(Exception ex)
			{
				DoWriteEventLog(new WriteEventLogEventArgs(TaskData.Name
									, string.Format("バックアップスレッド起動エラー({0})", ex.Message)
									, EventLogID.BackupFailed));
				DoChangeStatus(Statuses.Error);
				return false;
			}
			return true;
		}

		// バックアップ処理本体 派生クラスでオーバーライドする
		protected virtual void BackupThreadMain()
		{
			Functions.DebugLog(TaskData.TaskIDName + "\tバックアップ開始");
		}

		// バックアップの中断
		public bool Stop(StopTrigger trigger)
		{
			bool isStoppingBackup = false;   // 停止中のときtrue。すでに停止しているときや何らかの理由で停止できないときはfalse

			if (ThreadType == ThreadTypes.Backup)
			{
				// ステータス変更
				if (trigger == StopTrigger.Remove)
				{
					DoChangeStatus(Statuses.Deleting);
				}
				else if (trigger != StopTrigger.Update)
				{
					DoChangeStatus(Statuses.StopProcessing);   // サービス停止時は変更しない
				}
			}

			// バックアップを実行中でなければ、ThreadAbortEventに通知しない。実行中なのにOperationCancelになっているとき、
			// 次回実行時にThreadAbortEventがたってしまい何もしないバックアップスレッドができ、タイムアウトになる時間まで
			// バックアップが終わらないように見えてしまう。
			// ※ 以前dllのデータベース更新でフリーズして蓄積したことがある。
			if (IsBackupExec && !IsBackupAbort)
			{
				if (trigger == StopTrigger.System)
				{
					// 予期しないエラー等。各所でisRatingAllowedがfalseで抜ける処理があるが、実際には成功しているファイルがある場合がある。
					// 中断直前の時間で最終バックアップ日時を設定する。
					TaskData.SetLastBackupTime(SaveLastBackupStartTime, SaveLastBackupEndTime, TaskData.LastBackupStartTime);
					TaskData.SaveBackupWorkingFlags();

					// ステータス変更
					DoChangeStatus(Statuses.Error);
				}
				this.StopTrigger = trigger;

				// バックアップ中止 (処理を終えたスレッドのものは破棄済み)
				try { CancelToken?.Cancel(); } catch (ObjectDisposedException) { }
				ThreadAbortEvent.Set();
				isStoppingBackup = true;
			}
			return isStoppingBackup;
		}

		#region スレッド>サービス通知(イベント)

		// バックアップ終了を通知
		protected void DoEndBackup(bool isBackupComplate)
		{
			OnEndBackup?.Invoke(this, isBackupComplate);
		}
		// 状態変更を通知
		protected void DoChangeStatus(Statuses status)
		{
			OnChangeStatus?.Invoke(this, status);
		}
		// タスク削除完了を通知
		protected void DoTaskRemoveComplate(int taskID)
		{
			OnTaskRemoveComplate?.Invoke(this, taskID);
		}
		// Windows イベントログ用ログ出力
		protected void DoWriteEventLog(WriteEventLogEventArgs args)
		{
			OnWriteEventLog?.Invoke(this, args);
		}
		// バックアップレポート用ログ出力
		protected void DoWriteReportFile(WriteReportFileEventArgs args)
		{
			OnWriteReportFile?.Invoke(this, args);
		}
		#endregion // スレッド>サービス通知(イベント

		// バックアップ先のみに存在するファイルを削除
		protected void DeleteTargetOnlyFile(ICloudStorage storage
							, IReadOnlyCollection<(string path, object id)> deleteFolders, IReadOnlyCollection<(string path, object id)> deleteFiles
							, List<(string path, object id)> deletedFolders, List<(string path, object id)> deletedFiles)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			// フォルダ
			foreach (var folder in deleteFolders)
			{
				if (IsBackupAbort) throw new AbortException();

				int delFolderCount = 0;
				int delFileCount = 0;
				if (storage.DeleteFolderExt(folder, ref delFolderCount, ref delFileCount, ExecProgressNumbers))
				{
					deletedFolders.Add(folder);
					BackupResult.TargetDeleteFolderCount += delFolderCount;
					BackupResult.TargetDeleteFileCount += delFileCount;
				}
				else if(!IsBackupAbort)
				{
					BackupResult.TargetDeleteErrorFolderCount++;
					Functions.TraceLog($"バックアップタスク「{TaskData.Name}」の実行で、フォルダ「{storage.PathCombine(storage.RootPath, folder.path)}」の削除に失敗しましたが、バックアップを継続します。\nエラー[{storage.LastErrorMessage}]");
				}
			}

			// ファイル
			if (deleteFiles.Count > 0)
			{
				var errorpaths = new List<string>();
				var errorMessages = new List<string>();
				storage.DeleteFiles(deleteFiles, deletedFiles, errorpaths, errorMessages, ExecProgressNumbers);
				BackupResult.TargetDeleteFileCount += deletedFiles.Count;
				if (errorpaths.Count > 0)
				{
					BackupResult.TargetDeleteErrorFileCount += errorpaths.Count;
					for (int i = 0; i < errorpaths.Count; i++)
					{
						Functions.TraceLog($"バックアップタスク「{TaskData.Name}」の実行で、「{storage.PathCombine(storage.RootPath, errorpaths[i])}」の削除に失敗しましたが、バックアップを継続します。\nエラー[{errorMessages[i]}]");
					}
				}
			}

			stopwatch.Stop();
			BackupResult.DeleteTime += stopwatch.ElapsedMilliseconds;
		}
		protected void DeleteTargetOnlyFile(IReadOnlyCollection<(string path, object id)> deleteFolders, IReadOnlyCollection<(string path, object id)> deleteFiles, List<(string path, object id)> deletedFolders, List<(string path, object id)> deletedFiles)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			// 物理フォルダ
			foreach (var folder in deleteFolders)
			{
				if (IsBackupAbort) throw new AbortException();

				int delFolderCount = 0;
				int delFileCount = 0;
				string errorMessage = "";
				if (DeleteFolderExt(folder.path, ref delFolderCount, ref delFileCount, ref errorMessage))
				{
					deletedFolders.Add(folder);
					BackupResult.TargetDeleteFolderCount += delFolderCount;
					BackupResult.TargetDeleteFileCount += delFileCount;
				}
				else if (!IsBackupAbort)
				{
					BackupResult.TargetDeleteErrorFolderCount++;
					Functions.TraceLog($"バックアップタスク「{TaskData.Name}」の実行で、フォルダ「{folder.path}」の削除に失敗しましたが、バックアップを継続します。\nエラー[{errorMessage}]");
				}
			}

			// 物理ファイル
			if (deleteFiles.Count > 0)
			{
				var errorpaths = new List<string>();
				var errorMessages = new List<string>();
				DeleteFiles(deleteFiles, deletedFiles, errorpaths, errorMessages, ExecProgressNumbers);
				BackupResult.TargetDeleteFileCount += deletedFiles.Count;
				if (errorpaths.Count > 0)
				{
					BackupResult.TargetDeleteErrorFileCount += errorpaths.Count;
					for (int i = 0; i < errorpaths.Count; i++)
					{
						Functions.TraceLog($"バックアップタスク「{TaskData.Name}」の実行で、「{errorpaths[i]}」の削除に失敗しましたが、バックアップを継続します。\nエラー[{errorMessages[i]}]");
					}
				}
			}

			stopwatch.Stop();
			BackupResult.DeleteTime += stopwatch.ElapsedMilliseconds;
		}

		// フォルダ削除
		bool DeleteFolderExt(string targetFolder, ref int delFolderCount, ref int delFileCount, ref string errorMessage)
		{
			int folderCount = 0;
			int fileCount = 0;
			try
			{
				DirectoryInfo dirInfo = new DirectoryInfo(targetFolder);

				// 属性変更
				RemoveReadonlyAttribute(dirInfo);
				if (!IsBackupAbort)
				{
					Functions.DebugLog(targetFolder);
					dirInfo.Delete(true);
					delFolderCount = folderCount;
					delFileCount = fileCount;
				}
				else
				{
					return false;	// 中断したので削除していない
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;

				Functions.TraceLog("フォルダ削除エラー [" + targetFolder + "] / " + ex.Message);
				return false;
			}
			return true;

			// パス配下の全ファイルをリードオンリー属性をオフにする
			void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
			{
				// 基になるディレクトリのファイルの属性を削除
				folderCount++;
				if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					dirInfo.Attributes = FileAttributes.Normal;

				// ファイルがアクセスできずエラーになっても処理を止めない
				foreach (FileInfo fi in dirInfo.GetFiles())
				{
					fileCount++;
					try
					{
						if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						{
							fi.Attributes = FileAttributes.Normal;
						}
					}
					catch (Exception ex)
					{
#if (DEBUG)
						Functions.TraceLog($"PC側削除時の属性変更エラー {targetFolder}\\{dirInfo.Name}\\{fi.Name} [{ex.Message}]");
#endif
					}

					if (IsBackupAbort) return;  // 中止されたとき、属性変更中のファイルの処理終了次第メソッドを終了する
				}

				// ファイルがアクセスできずエラーになっても処理を止めない
				foreach (DirectoryInfo di in dirInfo.GetDirectories())
				{
					RemoveReadonlyAttribute(di);
					if (IsBackupAbort) break;   // 中止されたとき、ここまでで終了する
				}
			}
		}

		// ファイル削除
		public void DeleteFiles(IReadOnlyCollection<(string path, object id)> filepaths
								, List<(string path, object id)> deletedFiles
								, List<string> errorpaths, List<string> errorMessages, int parallelCount)
		{
			string errorMessage = "";
			bool DeleteFile(string path)
			{
				errorMessage = "";
				try
				{
					// 属性削除
					try
					{
						FileAttributes attr = File.GetAttributes(path);
						if ((attr & FileAttributes.ReadOnly) != 0)
							File.SetAttributes(path, attr & ~FileAttributes.ReadOnly);
					}
					catch (Exception) { ; }

					// 削除
					Functions.DebugLog(path);
					File.Delete(path);
				}
				catch (Exception ex)
				{
					Functions.OutputFileAttributes(path); // ファイルの属性をログに出力
					errorMessage = ex.Message;

					return false;
				}
				return true;
			}

			foreach (var file in filepaths)
			{
				if (IsBackupAbort) return;

				if (DeleteFile(file.path) == false)
				{
					if (errorpaths != null)
					{
						errorpaths.Add(file.path);
						errorMessages.Add(errorMessage);
					}
				}
				else
				{
					deletedFiles.Add(file);
				}
			}
		}

		#region バックアップ事後処理

		// バックアップ先のみにあるファイルのフォルダの最終更新日を更新
		protected void DelayedAutoDeleteMark(ICloudStorage storage, List<(string path, object id)> targetOnlyFolders, List<(string path, object id)> targetOnlyFiles)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			TaskData.IsTargetOnlyFileMark |= (targetOnlyFolders.Count > 0 || targetOnlyFiles.Count > 0);

			// フォルダの最終更新を変更する
			foreach (var folder in targetOnlyFolders)
			{
				if (IsBackupAbort) throw new AbortException();
				storage.SetNotExistsDateforFolder(folder.path, TaskData.LastBackupStartTime);
			}

			// ファイルの最終更新を変更する
			foreach (var file in targetOnlyFiles)
			{
				if (IsBackupAbort) throw new AbortException();
				storage.SetNotExistsDate(file.path, TaskData.LastBackupStartTime);
			}

			stopwatch.Stop();
			BackupResult.NotExistsDateMarkTime += stopwatch.ElapsedMilliseconds;
		}

		// クラウドにのみ存在するファイルの容量を確認
		protected long SumCapacityCloudOnlyFile(ICloudStorage storage, List<(string path, object id)> targetOnlyFolders, List<(string path, object id)> targetOnlyFiles)
		{
			int targetOnlyFoldersCount = targetOnlyFolders == null ? 0 : targetOnlyFolders.Count;
			int targetOnlyFilesCount = targetOnlyFiles == null ? 0 : targetOnlyFiles.Count;
			string measurementTitle = $"クラウド側にしか存在しないファイルの容量積算\tFolder:{targetOnlyFoldersCount}\tFile:{targetOnlyFilesCount}";
			long sum = 0;

			// 単位を ms, us, ns で見たい場合はFunctionを利用、かかった時間をログに落とすが、内部的にはStopwatch.ElapsedMillisecondsを返す
			BackupResult.TargetOnlyCapacityTime += Functions.SpeedMeasurement(measurementTitle, 1, new Action(() => {
				// フォルダ
				if (targetOnlyFolders != null)
				{
					foreach (var folder in targetOnlyFolders)
					{
						if (IsBackupAbort) throw new AbortException();
						long folderSize = storage.GetFolderSize(folder);
						sum += folderSize;
						BackupResult.TargetOnlyCapacity += folderSize;
					}
				}

				// ファイル
				if (targetOnlyFiles != null)
				{
					foreach (var file in targetOnlyFiles)
					{
						if (IsBackupAbort) throw new AbortException();
						long fileSize = storage.GetFileSize(file);
						sum += fileSize;
						BackupResult.TargetOnlyCapacity += fileSize;

					}
				}
			}));
			return sum;
		}

		#endregion // バックアップ事後処理

		//-------------------
		// スキップ対象
		//-------------------
		// アップロードしない拡張子
		protected bool IsDoNotExtentions(string file)
		{
			if (listDoNotExtentions != null)
			{
				// 除外拡張子
				string ext = Path.GetExtension(file).ToUpper();
				if (listDoNotExtentions.Contains(ext) == true)
				{
					// スキップ件数を加算
					BackupResult.ExtentionsCheckCount++;
					return true;
				}
			}
			return false;
		}

		// アップロードサイズ制限外
		protected bool IsFileSizeLimitOver(long size)
		{
			if (TaskData.IsFileSizeLimit && size >= (long)TaskData.FileSizeLimit * 1024 * 1024)
			{
				// スキップ件数を加算
				BackupResult.FileSizeCheckCount++;
				return true;
			}
			return false;
		}

		// ファイル名に、クラウドに保存できない文字が含まれている
		protected bool IsIlligalFileNameCode(string filename)
		{
			if (TaskData.TargetAccount.CheckIlligalFileNameCode(filename))
			{
				BackupResult.IlligalFileNameCodeCount++;
				return true;
			}
			return false;
		}

		// 不正な文字コードがないかチェック
		public bool IlligalFileNameCodeChecker(string fileFullpath)
		{
			string folder = Path.GetDirectoryName(fileFullpath);
			string filename = Path.GetFileName(fileFullpath);
			if (IsIlligalFileNameCode(filename))
			{
				// バックアップ先で保存できないコードを含む
				Functions.TraceLog("ファイルに不正文字コードあり\t" + fileFullpath);
				DoWriteReportFile(new WriteReportFileEventArgs(string.Format("アップロード元ファイル名にサポート外の文字が使用されているためアップロードできません path = {0}", fileFullpath)));

				// ファイルの置換
				filename = TaskData.TargetAccount.ReplaceIlligalFileNameCode(filename);

				DoWriteEventLog(new WriteEventLogEventArgs(string.Format(
									"バックアップタスク「{0}」の実行で、「{1}」のアップロードに失敗しましたが、バックアップを継続します。\nエラー[{2}]"
									, TaskData.Name, Path.Combine(folder, filename)
									, "アップロード元ファイル名にサポート外の文字が使用されているためアップロードできません")
									, EventLogID.UploadError));
				return true;
			}
			return false;
		}

		// フォルダ名に、クラウドで保存できない文字が含まれている(スキップ)
		protected bool IsIlligalFolderNameCode(string foldername)
		{
			if (TaskData.TargetAccount.CheckIlligalFolderNameCode(foldername))
			{
				BackupResult.IlligalFolderNameCodeCount++;
				return true;
			}
			return false;
		}

		//-------------------
		// アカウント/タスク関連の警告判定
		//-------------------
		// クラウド側の容量をチェックし、指定容量を超えると警告を出す
		protected void OverCapacityLog(ICloudStorage storage)
		{
			if (!IsBackupAbort)
			{
				// 今回の結果を反映
				bool isOverCapacity = false;
				if (TaskData.IsOverCapacityLog)
				{
					long usedCapacityTime = Functions.SpeedMeasurement("使用容量チェック Time", 1, new Action(() =>
					{
						BackupResult.UsedCapacity = storage.GetUsedCapacity();
					}));

					if (IsBackupAbort) return;

					// 時間が掛かっているので記録しておく
					BackupResult.UsedCapacityTime = usedCapacityTime;

					double backupUsedGigaByte = BackupResult.UsedCapacity / ((double)1024 * 1024 * 1024);

					// 閾値を超えているかどうか
					isOverCapacity = backupUsedGigaByte > TaskData.ThresholdOverCapacity;
					if (isOverCapacity == true && !TaskData.Warning.HasFlag(Warnings.OverCapacity))
					{
						DoWriteEventLog(new WriteEventLogEventArgs(
							string.Format("バックアップ先「{0}:{1}」の使用量は {2:F2}GB です。"
								, TaskData.TargetAccount.AccountTitle, TaskData.TargetAccount.TargetName, backupUsedGigaByte),
							EventLogID.CloudUsedSpace));
					}
				}

				// アカウント情報に保存
				if (isOverCapacity == true)
				{
					TaskData.Warning |= Warnings.OverCapacity;
				}
				else
				{
					TaskData.Warning &= ~Warnings.OverCapacity;
				}
			}
		}

		// クラウド側の容量をチェック(非同期実行時用）
		protected void OverCapacityLog()
		{
			if (!IsBackupAbort)
			{
				// 今回の結果を反映
				bool isOverCapacity = false;
				if (TaskData.IsOverCapacityLog)
				{
					BackupResult.UsedCapacityTime = 0;

					double backupUsedGigaByte = BackupResult.UsedCapacity / ((double)1024 * 1024 * 1024);

					// 閾値を超えているかどうか
					isOverCapacity = backupUsedGigaByte > TaskData.ThresholdOverCapacity;
					if (isOverCapacity == true && !TaskData.Warning.HasFlag(Warnings.OverCapacity))
					{
						DoWriteEventLog(new WriteEventLogEventArgs(
							string.Format("バックアップ先「{0}:{1}」の使用量は {2:F2}GB です。"
								, TaskData.TargetAccount.AccountTitle, TaskData.TargetAccount.TargetName, backupUsedGigaByte),
							EventLogID.CloudUsedSpace));
					}
				}

				// アカウント情報に保存
				if (isOverCapacity == true)
				{
					TaskData.Warning |= Warnings.OverCapacity;
				}
				else
				{
					TaskData.Warning &= ~Warnings.OverCapacity;
				}
			}
		}

		// バックアップ元にないファイルの容量を計測
		protected void NotExistsFileCapacityLog()
		{
			if (!IsBackupAbort)
			{
				// 今回の結果を反映
				bool isOverCapacity = false;
				if (TaskData.IsNotExistsFileCapacityLog)
				{
					double targetOnlyGigaByte = BackupResult.TargetOnlyCapacity / ((double)1024 * 1024 * 1024);

					// 閾値を超えているかどうか
					isOverCapacity = targetOnlyGigaByte > TaskData.ThresholdNotExistsFileCapacity;
					if (isOverCapacity == true && !TaskData.Warning.HasFlag(Warnings.NotExistsFileCapacity))
					{
						DoWriteEventLog(new WriteEventLogEventArgs(
							string.Format("バックアップ先「{0}:{1}」はバックアップ元より{2:F2}GB多く使用しています。"
								, TaskData.TargetAccount.AccountTitle, TaskData.TargetAccount.TargetName, targetOnlyGigaByte),
							EventLogID.NotExistsFileCapacity));
					}
				}

				// アカウント情報に保存
				if (isOverCapacity == true)
				{
					TaskData.Warning |= Warnings.NotExistsFileCapacity;
				}
				else
				{
					TaskData.Warning &= ~Warnings.NotExistsFileCapacity;
				}
			}
		}

		#region スレッド処理本体
		// クリーンアップ処理本体
		protected void CleanupThreadMain()
		{
			Functions.TraceLog(TaskData.TaskIDName + "\tクリーンアップ開始");

			try
			{
				using (var cancelToken = CancelToken = new CancellationTokenSource())
				using (var storage = CloudStorage.Login(TaskData.TargetAccount, cancelToken, ThreadAbortEvent))
				{
					if(storage != null)
					{
						storage.AbortEvent = ThreadAbortEvent;

						// 不要ファイルのクリーンアップ
						storage.Cleanup();

						// クリーンアップを実行したので次回はやらない
						TaskData.SetBackupProcessingFlag(false);
					}
				}
			}
			catch (Exception ex)
			{
				Functions.TraceLog("クリーンアップ開始エラー : " + ex.Message);
			}

			IsThreadExit = true;
			OnEndCleanup?.Invoke(this, true);   // 終了通知
		}

		// メンテナンス処理本体
		protected void MaintenanceThreadMain()
		{
			Functions.TraceLog(TaskData.TaskIDName + "\tメンテナンス開始");

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			int deletedCount = 0;
			try
			{
				using (var cancelToken = CancelToken = new CancellationTokenSource())
				using (var storage = CloudStorage.Login(TaskData.TargetAccount, cancelToken, ThreadAbortEvent))
				{
					if (storage != null)
					{
						storage.AbortEvent = ThreadAbortEvent;

						// 不要ファイルのクリーンアップ
						storage.Cleanup();

						// クリーンアップを実行したので次回はやらない
						TaskData.SetBackupProcessingFlag(false);

						// 先日付設定で有効になるフラグ
						if (TaskData.IsDelayedAutoDelete && TaskData.IsTargetOnlyFileMark)
						{
							DateTime stamp = DateTime.Now;
							if (Config.IsDelayedAutoDeleteSecond)
								stamp -= new TimeSpan(0, 0, TaskData.DelayedAutoDeleteDays);
							else
								stamp -= new TimeSpan(TaskData.DelayedAutoDeleteDays, 0, 0, 0);

							// 先日付設定によるファイル削除
							bool isTargetOnlyFileMark = true;
							storage.DeleteOverdueFiles(stamp, ExecProgressNumbers, ref isTargetOnlyFileMark, ref deletedCount);
							TaskData.IsTargetOnlyFileMark = isTargetOnlyFileMark;
							TaskData.SaveBackupWorkingFlags();
						}
					}
				}
			}
			catch (DisconnectException dex)
			{
				Functions.TraceLog("メンテナンス中に切断検出 : " + dex.Message);
			}
			catch (Exception ex)
			{
				Functions.TraceLog("メンテナンス実行エラー : " + ex.Message);
			}

			stopwatch.Stop();
			if(deletedCount > 0)
				Functions.TraceLog(TaskData.TaskIDName +  "\t削除したファイル数 : \t" + deletedCount.ToString());
			Functions.TraceLog(TaskData.TaskIDName + "\tメンテナンスにかかった時間 : \t" + stopwatch.ElapsedMilliseconds.ToString() +  " msec");

			// 終了通知
			IsThreadExit = true;
			OnEndMaintenance?.Invoke(this, true);
		}

		// 回線状態チェック
		protected void TestCommQuality(ICloudStorage storage)
		{
			// ローカルドライブ以外
			if (TaskData.TargetAccount.Type != AccountTypes.LocalPC)
			{
				Functions.TraceLog("回線状況確認 開始");
				for (int i = 0; i < 3; i++)
				{
					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();

					var result = (isSuccess:false, pidOrException:(object)null);
					try
					{
						// ルートフォルダからの最後のパスを取得
						var folders = storage.RootInfo.Name.Split(storage.PathDelimiter);
						result = storage.IsRootExists(folders[0]);
					}
					catch
					{
						result.isSuccess = false;
					}
					stopwatch.Stop();
					Functions.TraceLog(string.Format("[{0}回目] : 結果={1} 時間={2}ms", i + 1, result.isSuccess ? "OK" : "NG", stopwatch.ElapsedMilliseconds.ToString()));
					if (!result.isSuccess) break;
				}
				Functions.TraceLog("回線状況確認 終了");
			}
		}
		#endregion // スレッド処理本体

		#region IDisposable Support
		public void Dispose() => Dispose(true);		// このコードは、破棄可能なパターンを正しく実装できるように追加されました。

		protected virtual void Dispose(bool disposing)
		{
			// メインスレッドの終了処理などで自発的に終了したときは修了待機しない
			if (IsThreadExit) return;

			if (disposing)
			{
                ThreadAbortEvent.Set();
                if (ThisThread != null)
                {
                    while (ThisThread.IsAlive == true)
                    {
                        Thread.Sleep(100);
                    }
                    ThisThread = null;
                }
			}
		}
        #endregion
    }
}
