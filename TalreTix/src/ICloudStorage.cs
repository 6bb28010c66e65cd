/*
 * Declares the operations every storage back end must provide to the backup code. These cover
 * choosing and checking a root, listing folders and files, existence, size and metadata queries,
 * upload with kept history, and download. They also cover deletion, renaming, marking items with a
 * not-exists date, purging overdue ones, cancellation and path helpers. Most items are passed as a
 * full path paired with an ID typed as object. Results come back as bool, int codes or (bool,
 * object) pairs.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TalreTix
{
	public interface ICloudStorage : IDisposable
	{

		#region プロパティ

		/// <summary> アカウント情報 </summary>
		IAccount Account { get; set; }

		/// <summary> Rootに表示されているファイル。自身がAppだったらApp名以下の情報になる </summary>
		/// <remarks> Local用、Box用、ドロップボックス用とそれぞれ作る </remarks>
		string RootPath { get; }

		/// <summary> 画面上に表示させる用 </summary>
		string DisplayRootPath { get; }

		string RemoveRootPrifix(string name);

		StorageRootInfo RootInfo { get; }

		/// <summary> ルート以下のフォルダ全て </summary>
		List<StorageFolderInfo> GetRootList();

		/// <summary> Rootの下にあるフォルダが存在チェック </summary> <param name="root"></param> <returns></returns>
		(bool, object) IsRootExists(string root);

		bool SetRootInfo(StorageRootInfo root);

		/// <summary> path 以下のフォルダ一覧を取得する </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		bool GetFolderAndFileList(StorageFolderInfo path, List<StorageFolderInfo> listFolder, List<StorageFileInfo> listFile, ManualResetEvent evCancel = null);

		/// <summary>
		/// Unlike the overload above, results go to a callback that takes the folder and file lists
		/// and returns bool, instead of being added to caller lists.
		/// </summary>
		void GetFolderAndFileList(StorageFolderInfo path, int? maxfile, Func<List<StorageFolderInfo>, List<StorageFileInfo>, bool> Function);

		/// <summary> path 以下のフォルダ残を取得する </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		List<StorageFolderInfo> GetFolderList(StorageFolderInfo info);

		/// <summary> path 以下のファイル残を取得する </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		List<StorageFileInfo> GetFileList(string path);

		bool IsThereSubFolder(StorageFolderInfo info);

		bool IsFolderExists(StorageFolderInfo info);

		/// <summary>
		/// Files are addressed by a (full path, ID) tuple throughout. The ID is typed object so
		/// each back end can use its own kind, while FileMonitoringInformation converts item IDs to
		/// ulong.
		/// </summary>
		bool IsFileExists((string fullpath, object ItemID) file, object historyId);

		int FileCountInFolder(StorageFolderInfo info, Action<int> progress);

		StorageFileInfo GetFileInfo((string fullpath, object ItemID) file, object historyId, bool isExtended = false);

		List<StorageFileInfo> GetBackupHistory((string fullpath, object ItemID) file);
		#endregion

		#region 操作

		/// <summary>　指定パスにフォルダを作成する　</summary>
		(bool, object) CreateFolder(string path, object parentID = null);

		/// <summary>　ファイルをアップロード。すでにファイルがある場合はファイルを世代管理して書き込む（過去世代は全てunixtime付きで残す）</summary>
		(bool, object) FileUpload(string srcfolder, StorageFileInfo srcinfo, (string path, object parentID) distpath, int historyNums);

		/// <summary>　ファイルをアップロード（最新版のみ）　</summary>
		bool FileUploadforUpdate(string srcfolder, StorageFileInfo srcinfo, (string path, object parentID) updatepath, (string path, object parentID) distpath, int historyNums);

		/// <summary>　ファイルをダウンロード　</summary>
		(bool, object) FileDownload(string srcpath, StorageFileInfo srcFileInfo, string distpath, string distname, bool isUpdate);

		/// <summary>　folder以下のフォルダ、ファイルを削除する　</summary>
		bool DeleteFolder((string fullpath, object FolderID) path);

		/// <summary>　フォルダを削除する。</summary>
		bool DeleteFolderExt((string fullpath, object FolderID) path, ref int delFolderCount, ref int delFileCount, int multiDeleteNums);

		/// <summary>　ファイルを削除する（履歴も全て削除する）。</summary>
		bool DeleteFile((string fullpath, object ItemID) file, object historyId);

		/// <summary>
		/// Returns nothing; outcomes come back through the lists the caller passes in.
		/// </summary>
		void DeleteFiles(IReadOnlyCollection<(string fullpath, object ItemID)> filepaths, List<(string fullpath, object ItemID)> deletedFiles, List<string> errorpaths, List<string> errorMessages, int multiDeleteNums);

		/// <summary>　フォルダのリネーム　, ret -1 該当なし 0 失敗 1 成功、2 すでに存在している名前のため跳ねられた</summary>
		int RenameFolder((string fullpath, object FolderID) path, string newname);

		/// <summary>
		/// Counterpart of RenameFolder for a single file, also returning an int code.
		/// </summary>
		int RenameFile((string fullpath, object ItemID) file, string newname);

		/// <summary>　使用容量を取得　（URLに対して行う）</summary>
		long GetUsedCapacity();

		/// <summary>　フォルダのサイズを取得　（URLに対して行う）</summary>
		long GetFolderSize((string fullpath, object folderId) path);

		/// <summary>　ファイルのサイズを取得　（URLに対して行う）</summary>
		long GetFileSize((string fullpath, object fileId) path);

		/// <summary>　フォルダが存在していない印に日時を付ける</summary>
		void SetNotExistsDateforFolder(string folder, DateTime date);

		/// <summary>　ファイルが存在していない印に日時を付ける</summary>
		void SetNotExistsDate(string file, DateTime date);

		/// <summary>　ファイルにつけた日時を取得する　</summary>
		DateTime? GetNotExistsDate(string path);

		/// <summary>　期限切れのファイルを削除する　</summary>
		void DeleteOverdueFiles(DateTime date, int multiDeleteNums, ref bool isExistsMarkdFile, ref int deleteFileCount);

		Dictionary<string, string> GetMetaData((string fullpath, object ItemID) file);

		void Cleanup();
		#endregion

		#region キャンセル関係

		/// <summary>
		/// Settable, so a caller can supply its own event; Abort and IsAbort sit beside it.
		/// </summary>
		ManualResetEvent AbortEvent { get; set; }

		bool IsAbort { get; }

		void Abort();

		bool IsDisconnect { get; }

		#endregion


		#region 共通
		/// <summary>
		/// Separator of this back end. FileMonitoringInformation uses PathCombine for cloud paths
		/// but LocalPathCombine, with a fixed backslash, for local ones.
		/// </summary>
		char PathDelimiter { get; }

		string PathCombine(string path, string file);

		string GetDirectoryName(string path);

		string GetFileName(string path);

		string PathAddDelimiter(string path);

		string GetFullPath(StorageFolderInfo info);



		string LastErrorMessage { get; }
		#endregion
	}
}
