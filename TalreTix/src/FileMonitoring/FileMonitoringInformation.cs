/*
 * Keeps a per-task record of the local and cloud folders and files seen at the previous check,
 * compares each item found now against that record, and saves the record to a tab-separated text
 * file. The constructor loads the saved file into LastTimeMonitoringList. CheckFolder and
 * CheckFile search that list by ID, then by name under the new parent, and for files also by the
 * other side's path; they flag each entry Exist, Renamed, Updated, Moved or New, and append
 * entries they cannot match. Items passed to AddFolderItem and AddFileItem go to
 * CurrentMonitoringList instead, which FileSave writes and Update promotes to the previous list,
 * so FileSave has to run before Update.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using static TalreTix.FileMonitoring.CheckStatuse;

namespace TalreTix.FileMonitoring
{
	public class FileMonitoringInformation
	{
		/// <summary>
		/// Timestamp layout used both to write and to parse times in the file: two-digit year, then
		/// month, day, hour, minute and second, twelve digits with no separators, so sub-second
		/// parts are lost on a save and load round trip.
		/// </summary>
		const string DateTimeFormat = "yyMMddHHmmss";

		#region Property
		/// <summary>
		/// Selects the file FileMonitoring{TaskID}.txt under Program.ProgramDataPath, so each task
		/// keeps its own record.
		/// </summary>
		private int TaskID { get; set; }
		/// <summary>
		/// Passed to every name and path comparison and search below; when true, names that differ
		/// only in letter case count as the same item.
		/// </summary>
		private bool IsIgnoreCase { get; set; }

		/// <summary>　ファイル読み込み時にエラーが発生し中断したかどうか　</summary>
		public bool IsLoadError { get; private set; }

		/// <summary>
		/// For task 3 this gives FileMonitoring3.txt inside Program.ProgramDataPath.
		/// </summary>
		static string FileMonitoringFileName(int taskID) => Path.Combine(Program.ProgramDataPath, $"FileMonitoring{taskID}.txt");
		public static void DeleteFile(int taskID)
		{
			string file = FileMonitoringFileName(taskID);
			// Failures are only logged, so the caller gets no signal that the file is still there.
			try
			{
				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}
			catch (Exception e)
			{
				Functions.TraceLog($"ファイル監視情報ファイル{file}\t削除エラー\t({e.Message})", "");
			}
		}

		/// <summary> 現在発見されたデータ </summary>
		MonitoringInfo CurrentMonitoringList { get; set; } = new MonitoringInfo();

		/// <summary> 　以前保存したデータ。このある物に対して比較チェックを行う　</summary>
		MonitoringInfo LastTimeMonitoringList { get; set; } = new MonitoringInfo();
		#endregion


		/*　　　＝＝＝＝＝＝コンストラクタ＝＝＝＝＝　　　  */
		/// <summary> コンストラクタ </summary>
		public FileMonitoringInformation(int taskID, bool isIgnoreCase)
		{
			// The previous record is loaded here, so the Find and Check methods work on saved data
			// as soon as the object exists; a load failure sets IsLoadError instead of throwing.
			TaskID = taskID;
			IsIgnoreCase = isIgnoreCase;
			LoadFile(FileMonitoringFileName(TaskID));
		}

		/// <summary> 比較チェックが終わる度に、読み込んだデータを今回のデータで置き換える </summary>
		public void Update()
		{

			// The list filled through AddFolderItem and AddFileItem becomes the baseline for the
			// next round of Find and Check calls, and a fresh empty list starts collecting;
			// anything not yet written by FileSave can no longer be reached through
			// CurrentMonitoringList.
			LastTimeMonitoringList = CurrentMonitoringList;
			CurrentMonitoringList = new MonitoringInfo();
		}



		/*　　　＝＝＝＝＝追加＝＝＝＝＝　　　  */
		/// <summary> フォルダの追加 </summary> <returns> 同じものがあればそれを返す </returns>
		public FolderMonitoringItem AddFolderItem(FolderMonitoringItem item) => CurrentMonitoringList.AddFolderItem(item);

		/// <summary> ファイルの追加 </summary> <returns> 同じものがあればそれを返す </returns>
		public FileMonitoringItem AddFileItem(FileMonitoringItem item) => CurrentMonitoringList.AddFileItem(item);



		/*　　　＝＝＝＝＝検索＝＝＝＝＝　　　  */

		#region 検索

		/// <summary> フォルダの検索（IDで） </summary>
		public FolderMonitoringItem FindFolderMonitoringItem(Sides side, StorageFolderInfo folder) => folder == null ? null : LastTimeMonitoringList.FindFolderMonitoringItem(side, folder.ItemID.ConvertULong());

		/// <summary> フォルダの検索（フルパスで） </summary>
		public FolderMonitoringItem FindFolderMonitoringItem(Sides side, string fullpath, ICloudStorage storage) => LastTimeMonitoringList.FindFolderMonitoringItem(side, fullpath, storage, IsIgnoreCase);

		/// <summary> フォルダの検索（フォルダIDとフォルダ名で） </summary>
		public FolderMonitoringItem FindFolderMonitoringItem(Sides side, ulong parentID, string foldername) => LastTimeMonitoringList.FindFolderMonitoringItem(side, parentID, foldername, IsIgnoreCase);

		/// <summary> ファイルの検索（IDで） </summary>
		public FileMonitoringItem FindFileMonitoringItem(Sides side, StorageFileInfo file) => file == null ? null : LastTimeMonitoringList.FindFileMonitoringItem(side, file.ItemID.ConvertULong());

		/// <summary> ファイルの検索（ファイル情報で） </summary>
		public FileMonitoringItem FindFileMonitoringItem(Sides side, string fullname, ICloudStorage storage) => LastTimeMonitoringList.FindFileMonitoringItem(side, fullname, storage, IsIgnoreCase);

		/// <summary> ファイルの検索（フォルダIDとファイル名で） </summary>
		public FileMonitoringItem FindFileMonitoringItem(Sides side, ulong folderID, string filename) => LastTimeMonitoringList.FindFileMonitoringItem(side, folderID, filename, IsIgnoreCase);

		#endregion


		/*　　　＝＝＝＝＝同期チェック＝＝＝＝＝　　　  */
		#region CheckFolder CheckFile
		/// <summary>
		/// フォルダの同期チェックを行う
		/// </summary>
		/// <param name="checkSide">本サイド Local or Cloud</param>
		/// <param name="folder">　本サイドのフォルダ　</param>
		/// <param name="checkSidePath">　本サイド側のフォルダの親フォルダのフルパス　</param>
		/// <param name="reverseSidePath">　本サイド側のフォルダのフルパス　</param>
		/// <param name="storage">本サイドのストレージ Local の場合は null</param>
		/// <returns></returns>
		public FolderMonitoringItem CheckFolder(
			Sides checkSide,
			StorageFolderInfo folder,
			string checkSidePath,
			string reverseSidePath,
			ICloudStorage storage)
		{
			// Stays New only when no entry matches by ID; a detected move replaces it with the
			// entry's flags plus Moved, and that value is what any later match or new entry
			// receives.
			CheckStatuse.Statuses bActionFlags = CheckStatuse.Statuses.New;

			// The first lookup uses the folder's own ID, converted to ulong, in the previous list.
			FolderMonitoringItem lastFolderInfo = FindFolderMonitoringItem(checkSide, folder);
			if (lastFolderInfo != null)
			{
				FolderItem lastCheckSideInfo = lastFolderInfo[checkSide];
				// Assigning rather than OR-ing clears the flags the entry carried before Renamed
				// or Moved are added.
				lastCheckSideInfo.CheckStatus = CheckStatuse.Statuses.Exist;

				// 名前変更チェック。
				var name = folder.GetName(checkSide == Sides.Cloud ? storage : null);
				// A rename found here is carried into bActionFlags if the move check below fires,
				// because that check reads CheckStatus after this step.
				if (string.Compare(lastCheckSideInfo.Name, name, IsIgnoreCase) != 0)
				{
					lastCheckSideInfo.CheckStatus |= CheckStatuse.Statuses.Renamed;
					lastCheckSideInfo.Name = name;
				}

				// 移動チェック。
				//で、lass の パスと今見つけたフォルダのパスが違ったら移動したと判定できる
				if (string.Compare(LastTimeMonitoringList.GetPath(checkSide, lastCheckSideInfo.ParentID, storage), checkSidePath, IsIgnoreCase) != 0)
				{
					//親フォルダが違ったら移動とする。
					bActionFlags = lastCheckSideInfo.CheckStatus | CheckStatuse.Statuses.Moved;
					// The recorded parent ID was turned into a path through the previous list and
					// differs from checkSidePath, so the folder is treated as moved; the old entry
					// stays in the list with this side emptied (NotExist, blank name, zero IDs),
					// and the other side is left as recorded.
					lastFolderInfo[checkSide].CheckStatus = CheckStatuse.Statuses.NotExist;
					lastFolderInfo[checkSide].Name = "";
					lastFolderInfo[checkSide].ParentID = 0;
					lastFolderInfo[checkSide].FolderID = 0;

					//移動先のフォルダが別な親の下に存在するか探してみる
					lastFolderInfo = FindFolderMonitoringItem(checkSide, folder.Parent.ItemID.ConvertULong(), name);
					// The second lookup looks for an entry whose recorded parent on this side is
					// the new parent ID and whose name matches. Such an entry adopts this folder's
					// IDs and the move flags.
					if (lastFolderInfo != null)
					{
						lastFolderInfo[checkSide].ParentID = folder.Parent.ItemID.ConvertULong();
						lastFolderInfo[checkSide].FolderID = folder.ItemID.ConvertULong();
						lastFolderInfo[checkSide].Name = name;
						lastFolderInfo[checkSide].CheckStatus = bActionFlags;
					}
					else
					{
						lastFolderInfo = null;
					}
				}
			}

			// Reached when the ID lookup failed, leaving status New, or when a move found no entry
			// under the new parent, leaving status with Moved.
			if (lastFolderInfo == null)
			{
				// 発見できなかったということで、新たに追加する
				Sides reverseSide = checkSide.ReverseSide();
				string name = folder.GetName(checkSide == Sides.Cloud ? storage : null);
				if (lastFolderInfo != null)
				{
					lastFolderInfo[checkSide].ParentID = folder.Parent.ItemID.ConvertULong();
					lastFolderInfo[checkSide].FolderID = folder.ItemID.ConvertULong();
					lastFolderInfo[checkSide].Name = name;
					lastFolderInfo[checkSide].CheckStatus = bActionFlags;
				}
				else
				{
					// The new entry records only this side and marks the other side NotExist. It
					// is appended to the previous list, so a later lookup by ID or by name in the
					// same round finds it.
					lastFolderInfo = new FolderMonitoringItem();
					lastFolderInfo[checkSide].ParentID = folder.Parent.ItemID.ConvertULong();
					lastFolderInfo[checkSide].FolderID = folder.ItemID.ConvertULong();
					lastFolderInfo[checkSide].Name = name;
					lastFolderInfo[checkSide].CheckStatus = bActionFlags;
					lastFolderInfo[reverseSide].CheckStatus = CheckStatuse.Statuses.NotExist;

					LastTimeMonitoringList.AddFolderItem(lastFolderInfo);
				}
			}

			// The result is an entry of the previous list, either matched or newly added, and is
			// never null here.
			return lastFolderInfo;
		}

		/// <summary>
		/// ファイルの同期チェックを行う
		/// </summary>
		/// <param name="checkSide">ローカルかクラウドか</param>
		/// <param name="file">ファイル情報</param>
		/// <param name="checkSidePath"> checkSidePath と folderID</param>
		/// <param name="reverseSidePath">比較先のフォルダのフルパス</param>
		/// <param name="storage"></param>
		/// <returns></returns>
		public FileMonitoringItem CheckFile(Sides checkSide, StorageFileInfo file, (string, object) checkSidePath, string reverseSidePath, ICloudStorage storage, IReadOnlyList<StorageFileInfo> listCheckSideFiles)
		{

			CheckStatuse.Statuses bActionFlags = CheckStatuse.Statuses.New;
			// Matching follows the same stages as CheckFolder, with an extra fallback by the other
			// side's path between the move check and creating a new entry.
			FileMonitoringItem lastFileInfo = FindFileMonitoringItem(checkSide, file);
			if (lastFileInfo != null)
			{
				FileItem lastCheckSideInfo = lastFileInfo[checkSide];
				lastCheckSideInfo.CheckStatus = CheckStatuse.Statuses.Exist;
				// The file just found is attached to the entry even when no change is flagged.
				lastCheckSideInfo.CurrentFileInfo = file;

				// 変更チェック。
				if (lastFileInfo.BackupTime < file.LastWriteTime)
				{
					// A content change is judged against the entry's last backup time, not the
					// stored per-side time. For example, BackupTime 10:00 and LastWriteTime 10:05
					// set Updated, while equal times do not.
					lastCheckSideInfo.CheckStatus |= CheckStatuse.Statuses.Updated;
				}

				// 名前変更チェック。
				if (string.Compare(lastCheckSideInfo.Name, file.FileName, IsIgnoreCase) != 0)
				{
					lastCheckSideInfo.CheckStatus |= CheckStatuse.Statuses.Renamed;
					lastCheckSideInfo.Name = file.FileName;
				}

				// フォルダ移動チェック。
				//で、lass の パスと今見つけたフォルダのパスが違ったら移動したと判定できる
				if (string.Compare(LastTimeMonitoringList.GetPath(checkSide, lastCheckSideInfo.FolderID, storage), checkSidePath.Item1, IsIgnoreCase) != 0)
				{
					//親フォルダが違ったら移動とする。
					bActionFlags = lastCheckSideInfo.CheckStatus | CheckStatuse.Statuses.Moved;
					// checkSidePath.Item1 differs from the path of the recorded folder, so this
					// side of the old entry is cleared, as for folders. The previous list is then
					// searched for this file name under the new folder ID, checkSidePath.Item2.
					lastFileInfo[checkSide].CheckStatus = CheckStatuse.Statuses.NotExist;
					lastFileInfo[checkSide].Name = "";
					lastFileInfo[checkSide].FolderID = 0;
					lastFileInfo[checkSide].FileID = 0;

					//移動先のファイルが別な親の下に存在するか探してみる
					lastFileInfo = FindFileMonitoringItem(checkSide, checkSidePath.Item2.ConvertULong(), file.FileName);
					if (lastFileInfo != null)
					{
						lastFileInfo[checkSide].FolderID = checkSidePath.Item2.ConvertULong();
						lastFileInfo[checkSide].FileID = file.ItemID.ConvertULong();
						lastFileInfo[checkSide].Name = file.FileName;
						lastFileInfo[checkSide].CurrentFileInfo = file;
						lastFileInfo[checkSide].CheckStatus = bActionFlags;
					}
					else
					{
						lastFileInfo = null;
					}
				}
			}
			// For the relaxed search, the path a same-named file would have on the other side is
			// built and looked up in the previous list.
			if (lastFileInfo == null)
			{
				// 見つからなかったら条件を一部緩和して探す。
				var reverseSide = checkSide.ReverseSide();
				// When the other side is the cloud, storage is dereferenced here, so it has to be
				// non-null.
				var path = reverseSide == Sides.Local ? LocalPathCombine(reverseSidePath, file.FileName) : storage.PathCombine(reverseSidePath, file.FileName);

				//ファイルが別IDで存在するかをチェックする
				//同じIDのファイルがないかを調べる。
				lastFileInfo = FindFileMonitoringItem(reverseSide, path, storage);
				if (lastFileInfo != null)
				{
					// If a file listed on this side still carries the ID recorded on the matched
					// entry, that entry belongs to another existing file. The match is dropped and
					// this file gets a new entry; otherwise the entry adopts this file's IDs and
					// folder.
					if (listCheckSideFiles.Any(x => x.ItemID.ConvertULong() == lastFileInfo[checkSide].FileID))
					{
						lastFileInfo = null;
					}
					else
					{
						lastFileInfo[checkSide].FolderID = checkSidePath.Item2.ConvertULong();
						lastFileInfo[checkSide].FileID = file.ItemID.ConvertULong();
						lastFileInfo[checkSide].Name = file.FileName;
						lastFileInfo[checkSide].CurrentFileInfo = file;
						lastFileInfo[checkSide].CheckStatus = bActionFlags;
					}
				}
			}
			// The new entry has this side as found, with status New or the move flags, and the
			// other side NotExist. It is appended to the previous list, not to
			// CurrentMonitoringList.
			if (lastFileInfo == null)
			{
				// 発見できなかったということで、新たに追加する
				lastFileInfo = new FileMonitoringItem();
				lastFileInfo[checkSide].FolderID = checkSidePath.Item2.ConvertULong();
				lastFileInfo[checkSide].FileID = file.ItemID.ConvertULong();
				lastFileInfo[checkSide].Name = file.FileName;
				lastFileInfo[checkSide].CurrentFileInfo = file;
				lastFileInfo[checkSide].CheckStatus = bActionFlags;

				Sides reverseSide = checkSide.ReverseSide();
				lastFileInfo[reverseSide].CheckStatus = CheckStatuse.Statuses.NotExist;
				LastTimeMonitoringList.AddFileItem(lastFileInfo);
			}
			return lastFileInfo;
		}

		/// <summary>
		/// Joins with one backslash and returns the other argument when either is null or empty.
		/// For example, dir and a.txt give dir\a.txt, and an empty first part with a.txt gives
		/// a.txt; no separator is trimmed.
		/// </summary>
		public static string LocalPathCombine(string path1, string path2)
		{
			if (string.IsNullOrEmpty(path1))
			{
				return path2;
			}
			if (string.IsNullOrEmpty(path2))
			{
				return path1;
			}
			return path1 + "\\" + path2;
		}



		#endregion


		#region ファイル操作


		/// <summary> 監視ファイルの読み込み </summary>
		void LoadFile(string filepath)
		{
			try
			{
				Debug.WriteLine($"Info:{Logging.ShortMethodName(MethodBase.GetCurrentMethod())}\t開始\t{filepath}");

				// A missing file is not an error: the previous list stays empty, every item then
				// checks as New, and IsLoadError stays false.
				if (!File.Exists(filepath)) return;
				// The encoding matches FileSave, which writes a byte order mark.
				using (var sr = new StreamReader(filepath, new UTF8Encoding(true)))
				{
					// ファイルを行単位で処理する
					// フォルダ部分を処理中か、ファイル部分を処理中かはフラグで管理する
					bool bFolderPart = false;
					// Lines before the first section header leave both flags false and are
					// skipped.
					bool bFilePart = false;
					while (!sr.EndOfStream)
					{
						string buf = sr.ReadLine();
						// The column line that FileSave writes after each header starts with ';'
						// and is dropped here.
						if (buf[0] == ';') continue;			// コメント行は無視する

						if (buf == "[Folder Monitoring Item]")
						{
							bFolderPart = true;
							bFilePart = false;
							continue;
						}

						if (buf == "[File Monitoring Item]")
						{
							bFolderPart = false;
							bFilePart = true;
							continue;
						}

						if (bFolderPart)
						{
							// フォルダ部分の処理	;FolderName\tLocalParentID\tLocalFolderID\tCloudParentID\tCloudFolderID
							string[] values = buf.Split('\t');
							// Folder lines with any other field count are skipped without error.
							if (values.Count() == 5)
							{
								LastTimeMonitoringList.AddFolderItem(new FolderMonitoringItem(values[0], values[1], values[2], values[3], values[4]));
							}
						}
						else if (bFilePart)
						{
							//ファイル部分の処理   ;FileName\tLocalFolderID\tLocalID\tLastWriteTime?\tCloudFolderID\tCloudID\tCloudLastWriteTime?\r BackupTIme
							string[] values = buf.Split('\t');
							// Exactly eight fields are needed, and fields 3, 6 and 7 must match
							// DateTimeFormat. A mismatch makes ParseExact throw, which ends the
							// whole load in the catch below.
							if (values.Count() == 8)
							{
								LastTimeMonitoringList.AddFileItem(new FileMonitoringItem(
									DateTime.ParseExact(values[7], DateTimeFormat, null),           // バックアップ日時
									values[0],                                                      // ファイル名
									values[1], values[2], DateTime.ParseExact(values[3], DateTimeFormat, null),       // ローカルフォルダID,ファイルID,ファイル最終更新日時
									values[4], values[5], DateTime.ParseExact(values[6], DateTimeFormat, null)));     // クラウドフォルダID,ファイルID,ファイル最終更新日時
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// On any failure the file is deleted so the next load starts empty, the entries
				// read so far are discarded, and IsLoadError tells the caller the baseline was
				// lost.
				try
				{
					File.Delete(filepath);
				}
				catch (Exception)
				{
					// 削除失敗したらどうしようもないので何もしない
				}

				{ LastTimeMonitoringList = new MonitoringInfo(); };
				IsLoadError = true;
				Debug.WriteLine($"ERROR:{Logging.ShortMethodName(MethodBase.GetCurrentMethod())}\t{filepath}\t{e.Message}");
			}
		}

		/// <summary> 監視ファイルの保存 </summary>
		public bool FileSave(IAccount account)
		{
			bool isSaved = false;
			string filepath = FileMonitoringFileName(TaskID);
			try
			{
				// Creates the data folder if needed; the file itself is truncated and rewritten in
				// full.
				Directory.CreateDirectory(Path.GetDirectoryName(filepath));
				using (var sw = new StreamWriter(filepath, false, new UTF8Encoding(true)))
				{
					sw.WriteLine("[Folder Monitoring Item]");
					sw.WriteLine(";FolderName\tLocalParentID\tLocalFolderID\tCloudParentID\tCloudFolderID");
					// Only CurrentMonitoringList is written, so this must run before Update
					// empties it.
					foreach (FolderMonitoringItem item in CurrentMonitoringList.FolderMonitoringInfo)
					{
						string name = "";
						// One name per item is stored. It is the local name for Upload and the
						// cloud name for Download. For other directions it is the local name when
						// BackupDirPriority is NAS, and the cloud name otherwise.
						if (account.BackupDirection == BackupDirection.Upload)
						{
							name = item.Local.Name;
						}
						else if (account.BackupDirection == BackupDirection.Download)
						{
							name = item.Cloud.Name;
						}
						else
						{
							if (account.BackupDirPriority == BackupDirPriority.NAS)
							{
								name = item.Local.Name;
							}
							else
							{
								name = item.Cloud.Name;
							}
						}
						sw.WriteLine($"{name}\t{item.Local.ParentID}\t{item.Local.FolderID}\t{item.Cloud.ParentID}\t{item.Cloud.FolderID}");
					}
					sw.WriteLine("[File Monitoring Item]");
					sw.WriteLine(";FileName\tLocalFolderID\tLocalID\tLocalUpdatedTime\tCloudFolderID\tCloudID\tCloudUpdatedTime\tBackupTime");
					foreach (FileMonitoringItem item in CurrentMonitoringList.FileMonitoringInfo)
					{
						string name = "";
						// The name is chosen the same way as for folders.
						if (account.BackupDirection == BackupDirection.Upload)
						{
							name = item.Local.Name;
						}
						else if (account.BackupDirection == BackupDirection.Download)
						{
							name = item.Cloud.Name;
						}
						else
						{
							if (account.BackupDirPriority == BackupDirPriority.NAS)
							{
								name = item.Local.Name;
							}
							else
							{
								name = item.Cloud.Name;
							}
						}

						// Field order matches what LoadFile expects: name, then local folder, ID
						// and time, then cloud folder, ID and time, then backup time.
						sw.WriteLine($"{name}" +
							$"\t{item.Local.FolderID}\t{item.Local.FileID}\t{item.Local.UpdatedTime.ToString(DateTimeFormat)}" +
							$"\t{item.Cloud.FolderID}\t{item.Cloud.FileID}\t{item.Cloud.UpdatedTime.ToString(DateTimeFormat)}" +
							$"\t{item.BackupTime.ToString(DateTimeFormat)}");
					}
				}
				// Set only after the writer closes without error. On failure the message is
				// logged, false is returned, and the file may be partly written.
				isSaved = true;
			}
			catch (Exception e)
			{
				Functions.TraceLog($"ファイル監視情報保存エラー " + filepath + " / " + e.Message);
			}
			return isSaved;
		}

		#endregion


		/// <summary>
		/// Index used on every monitoring item to pick its local or cloud half.
		/// </summary>
		public enum Sides { Local, Cloud };



		/// <summary>　現在書き出している処理の情報（デバッグ用）</summary>
		public void Dump(ICloudStorage storage, bool isLastTime = false)
		{
			// Output happens only when Config.LogoutLevel is above 1; isLastTime selects the
			// previous list instead of the current one.
			if (Config.LogoutLevel > 1)
			{
				if (isLastTime)
				{
					LastTimeMonitoringList.Dump(storage);
				}
				else
				{
					CurrentMonitoringList.Dump(storage);
				}
			}
		}
	}
}
