/*
 * Defines the common base for the storage back ends. The static Login factory picks a concrete
 * storage by account type. It then runs _Login, which gets a login object from the account, keeps
 * the abort event and passes a root description to the subclass's SetRootInfo; on any failure the
 * instance is disposed and null is returned. Path helpers build and split paths around
 * PathDelimiter, which subclasses may override. StorageFolderInfo forms a tree linked by Parent
 * whose root has no parent, and StorageFileInfo holds file times cut to whole seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace TalreTix
{
	public abstract class CloudStorage
	{
		#region 定数定義
		#endregion

		#region デリゲート定義
		/// <summary>
		/// Every member here is empty: Timeup and Restart do nothing and Time always returns 0.
		/// </summary>
		public class TimeMeasure
		{
			public void Timeup(String title = null)
			{

			}

			public void Restart()
			{

			}

			public long Time
			{
				get
				{
					return(0);
				}
			}
		}
		#endregion

		#region 列挙型定義
		#endregion

		#region 構造体定義
		#endregion

		#region イベント定義
		#endregion

		#region public プロパティ
		public CalmeLix.IAccount Account
		{
			get;
			set;
		}

		public string RootPath
		{
			get
			{
				return(RootInfo.Name);
			}
		}

		public string DisplayRootPath
		{
			get
			{
				// The account's RootPrifix is stripped from RootInfo.Name and PathRootPrifix is
				// put in front; with a three-character prefix and a name "abcdocs" the result is
				// "/docs".
				return(PathRootPrifix + this.RemoveRootPrifix(this.RootPath));
			}
		}

		public string RemoveRootPrifix(string name)
		{
			// Only the prefix length is used and the text itself is not compared; a name shorter
			// than the prefix makes Substring throw ArgumentOutOfRangeException.
			return(name.Substring(this.Account.RootPrifix.Length));
		}

		/// <summary>
		/// Shared by every instance; _Login copies the account's error text here when login fails,
		/// so the value reflects the most recent failure from any instance.
		/// </summary>
		public static String LastErrorMessage
		{
			get
			{
				return(_LastErrorMessage);
			}
		}

		public bool IsLoging
		{
			get
			{
                // Logged in exactly while LoginObj is non-null; Logout passes the field by ref so
                // the account can clear it.
                return (LoginObj != null);
			}
		}
		#endregion

		#region protected プロパティ
		/// <summary>
		/// Starts as an empty StorageRootInfo whose Name is null until a subclass replaces it, so
		/// RootPath returns null before SetRootInfo has run.
		/// </summary>
		public StorageRootInfo RootInfo { get; protected set; } = new StorageRootInfo();
		protected bool _IsDisconnect
		{
			get;
			set;
		}

		/// <summary>
		/// Assigned by _Login only after a successful login; while null, Abort does nothing and
		/// IsAbort returns false.
		/// </summary>
		public ManualResetEvent AbortEvent
		{
			get;
			set;
		}
			
		public bool IsAbort
		{
			get
			{
				// WaitOne(0) tests the event without blocking; a ManualResetEvent stays signaled,
				// so this keeps returning true after Abort until someone resets it.
				return(AbortEvent != null && AbortEvent.WaitOne(0));
			}
		}

		/// <summary>
		/// Subclasses may override this; PathCombine, GetDirectoryName, GetFileName,
		/// PathAddDelimiter and IsPathName all split or join on it.
		/// </summary>
		public virtual char PathDelimiter
		{
			get
			{
				return('/');
			}
		}

		protected virtual String PathRootPrifix
		{
			get
			{
				return("/");
			}
		}
		#endregion

		#region const メソッド
		#endregion

		#region メソッド
		#endregion

		#region public static methode
		/// <summary>
		/// Returns null for an account type not listed below or when login or SetRootInfo fails;
		/// the reason for a failed login is then in LastErrorMessage.
		/// </summary>
		public static ICloudStorage Login(CalmeLix.IAccount account, CancellationTokenSource cancel, ManualResetEvent abortEvent)
		{
			ICloudStorage cloud = null;
			switch(account.Type) {
			case CalmeLix.AccountTypes.AmazonS3:
				cloud = new AmazonS3Storage();
				break;
			case CalmeLix.AccountTypes.MSAzure:
				cloud = new MSAzureStorage();
				break;
			case CalmeLix.AccountTypes.Box:
				cloud = new BoxStorage();
				break;
			case CalmeLix.AccountTypes.LocalPC:
				cloud = new LocalPCStorage();
				break;
			}
			// The cast requires the created object to derive from CloudStorage; Dispose on failure
			// runs Logout, which calls the account only if a login object was obtained.
			if(cloud != null && !((CloudStorage)cloud)._Login(account, cancel, abortEvent)) {
				cloud.Dispose();
				cloud = null;
			}
			return(cloud);
		}

		private bool _Login(CalmeLix.IAccount account, CancellationTokenSource cancel, ManualResetEvent abortEvent)
		{
			// Account is stored before logging in so that Dispose, on a failed login, can reach
			// it.
			Account = account;
			LoginObj = Account.Login(cancel);
			if(LoginObj == null) {
				_LastErrorMessage = Account.LastErrorMessage;
				return(false);
			}
			AbortEvent = abortEvent;
			StorageRootInfo rootinfo = new StorageRootInfo();
			// When TargetName is empty the root Name stays null, and SetRootInfo receives a root
			// without a name.
			if(account.TargetName.Length > 0)
				rootinfo.Name = Account.RootPrifix + account.TargetName;
			// The subclass's answer becomes the result of Login; false makes Login dispose the
			// instance.
			return(SetRootInfo(rootinfo));
		}
		#endregion

		#region public methode
		public void Logout()
		{
			if(IsLoging)
				Account.Logout(ref LoginObj);
		}

		public virtual void Cleanup()
		{

		}

		/// <summary>
		/// Reports _IsDisconnect, which only this class and its subclasses can set.
		/// </summary>
		public bool IsDisconnect => _IsDisconnect;

		/// <summary>
		/// Logs out of the service.
		/// </summary>
		public virtual void Dispose()
		{
			Logout();
		}

		#region アップロード・同期スレッド用 (このサービスにはないため未対応)
		/// <summary>
		/// These members all throw NotSupportedException. Only the first three are virtual; the
		/// rest cannot be overridden, so calls made through a CloudStorage reference always throw.
		/// </summary>
		public virtual bool GetFolderAndFileList(StorageFolderInfo path, List<StorageFolderInfo> listFolder, List<StorageFileInfo> listFile, ManualResetEvent evCancel = null) => throw new NotSupportedException();
		public virtual (bool, object) FileDownload(string srcpath, StorageFileInfo srcFileInfo, string distpath, string distname, bool isUpdate) => throw new NotSupportedException();
		public virtual void DeleteOverdueFiles(DateTime date, int multiDeleteNums, ref bool isExistsMarkdFile, ref int deleteFileCount) => throw new NotSupportedException();
		public List<StorageFolderInfo> GetRootList() => throw new NotSupportedException();
		public void GetFolderAndFileList(StorageFolderInfo path, int? maxfile, Func<List<StorageFolderInfo>, List<StorageFileInfo>, bool> Function) => throw new NotSupportedException();
		public List<StorageFolderInfo> GetFolderList(StorageFolderInfo info) => throw new NotSupportedException();
		public List<StorageFileInfo> GetFileList(string path) => throw new NotSupportedException();
		public bool IsThereSubFolder(StorageFolderInfo info) => throw new NotSupportedException();
		public bool IsFolderExists(StorageFolderInfo info) => throw new NotSupportedException();
		public bool IsFileExists((string fullpath, object ItemID) file, object historyId) => throw new NotSupportedException();
		public int FileCountInFolder(StorageFolderInfo info, Action<int> progress) => throw new NotSupportedException();
		public StorageFileInfo GetFileInfo((string fullpath, object ItemID) file, object historyId, bool isExtended = false) => throw new NotSupportedException();
		public List<StorageFileInfo> GetBackupHistory((string fullpath, object ItemID) file) => throw new NotSupportedException();
		public (bool, object) CreateFolder(string path, object parentID = null) => throw new NotSupportedException();
		public (bool, object) FileUpload(string srcfolder, StorageFileInfo srcinfo, (string path, object parentID) distpath, int historyNums) => throw new NotSupportedException();
		public bool FileUploadforUpdate(string srcfolder, StorageFileInfo srcinfo, (string path, object parentID) updatepath, (string path, object parentID) distpath, int historyNums) => throw new NotSupportedException();
		public bool DeleteFolder((string fullpath, object FolderID) path) => throw new NotSupportedException();
		public bool DeleteFolderExt((string fullpath, object FolderID) path, ref int delFolderCount, ref int delFileCount, int multiDeleteNums) => throw new NotSupportedException();
		public bool DeleteFile((string fullpath, object ItemID) file, object historyId) => throw new NotSupportedException();
		public void DeleteFiles(IReadOnlyCollection<(string fullpath, object ItemID)> filepaths, List<(string fullpath, object ItemID)> deletedFiles, List<string> errorpaths, List<string> errorMessages, int multiDeleteNums) => throw new NotSupportedException();
		public int RenameFolder((string fullpath, object FolderID) path, string newname) => throw new NotSupportedException();
		public int RenameFile((string fullpath, object ItemID) file, string newname) => throw new NotSupportedException();
		public long GetUsedCapacity() => throw new NotSupportedException();
		public long GetFolderSize((string fullpath, object folderId) path) => throw new NotSupportedException();
		public long GetFileSize((string fullpath, object fileId) path) => throw new NotSupportedException();
		public void SetNotExistsDateforFolder(string folder, DateTime date) => throw new NotSupportedException();
		public void SetNotExistsDate(string file, DateTime date) => throw new NotSupportedException();
		public DateTime? GetNotExistsDate(string path) => throw new NotSupportedException();
		public Dictionary<string, string> GetMetaData((string fullpath, object ItemID) file) => throw new NotSupportedException();
		#endregion

		public void Abort()
		{
			if(AbortEvent != null)
				AbortEvent.Set();
		}

		/// <summary>
		/// A delimiter is added only when neither side supplies one: "a"+"b" gives "a/b", "a/"+"b"
		/// gives "a/b", and "a/"+"/b" keeps both and gives "a//b". An empty side returns the other
		/// one unchanged.
		/// </summary>
		public String PathCombine(String path, String file)
		{
			if(path.Length == 0)
				return(file);
			if(file.Length == 0)
				return(path);
			if(path[path.Length-1] == PathDelimiter)
				return(path + file);
			if(file[0] == PathDelimiter)
				return(path + file);
			return(path + PathDelimiter + file);
		}

		public String GetDirectoryName(String path)
		{
			// Cuts at the last delimiter: "a/b/c" gives "a/b", "a/b/" gives "a/b", "/a" gives "",
			// and a path without a delimiter gives "".
			int	r = path.LastIndexOf(PathDelimiter);
			if (r != -1) {
				return path.Substring(0, r);
			} else {
				return "";
			}
		}

		public String GetFileName(String path)
		{
			// A trailing delimiter leaves an empty last piece, so the piece before it is used:
			// "a/b/" gives "b", "a/b/c" gives "c", and "abc" with no delimiter comes back whole.
			String[]	s = path.Split(PathDelimiter);
			if(s.Length == 1)
				return(s[0]);
			if(s[s.Length-1].Length > 0)
				return(s[s.Length-1]);
			return(s[s.Length-2]);
		}

		public String PathAddDelimiter(String path)
		{
			// An empty path stays empty instead of becoming a lone delimiter.
			if(path.Length == 0)
				return(path);
			if(path[path.Length-1] == PathDelimiter)
				return(path);
			return(path + PathDelimiter);
		}

		public bool IsPathName(String path)
		{
			if(path.Length == 0)
				return(false);
			// A path counts as a folder name only by its trailing delimiter.
			if(path[path.Length-1] == PathDelimiter)
				return(true);
			return(false);
		}

		/// <summary>
		/// Recurses up to the root, which contributes "", so the root's own DirectoryName is never
		/// part of the result; root then "docs" then "img" gives PathCombine("docs", "img") =
		/// "docs/img".
		/// </summary>
		public string GetFullPath(StorageFolderInfo info)
		{
			if (info != null && info.Parent != null) {
				return PathCombine(GetFullPath(info.Parent), info.DirectoryName);
			}
			return "";
		}

		public Exception FindInnerException(Exception ex, Type checkExceptionType)
		{
			if (ex == null) {
				return null;
			} else if (ex.GetType() == checkExceptionType) {
				return ex;
			} else {
				return FindInnerException(ex.InnerException, checkExceptionType);
			}
		}
		#endregion

		#region protected methode
		protected CloudStorage()
		{
        }

        public static string _LastErrorMessage = "";

        /// <summary>
        /// Opaque object returned by Account.Login and handed back to Account.Logout.
        /// </summary>
        protected object LoginObj;
        #endregion

        #region virtual methode
        /// <summary>
        /// Called once by _Login after a successful login; its result decides whether Login keeps
        /// the instance.
        /// </summary>
        public abstract bool SetRootInfo(StorageRootInfo rootinfo);
		#endregion

		#region public テキスト⇔オブジェクト変換ロジック
		/// <summary>
		/// 存在しないことを見つけた日 (DateTimeToText の形式) を項目に付けるメタデータ名
		/// </summary>
		public const string NotExistsDateMetaName = "notexistsdate";

		public static String DateTimeToText(DateTime date)
		{
			// Twelve digits in the order yy MM dd HH mm ss; the century and anything below a
			// second are dropped.
			return date.ToString("yyMMddHHmmss");
		}


		public static Nullable<DateTime> TextToDateTime(String text)
		{
			// Only a string of exactly twelve characters is accepted, and the year is always read
			// as 2000 plus its two digits.
			if (text == null || text.Length != 12) {
				return null;
			}
			try {
				int year = int.Parse(text.Substring(0, 2)) + 2000;
				int mon = int.Parse(text.Substring(2, 2));
				int day = int.Parse(text.Substring(4, 2));
				int hour = int.Parse(text.Substring(6, 2));
				int min = int.Parse(text.Substring(8, 2));
				int sec = int.Parse(text.Substring(10, 2));

				// Non-digit text makes int.Parse throw, and out-of-range parts such as month 13
				// make the DateTime constructor throw; either case ends up returning null.
				return new DateTime(year, mon, day, hour, min, sec);
			} catch (Exception) {
			}
			return null;
		}
		#endregion
	}
		
	public class DisconnectException : Exception
	{
		public DisconnectException(string msg) : base(msg)
		{
		}
	}

	public class FatalErrorException : Exception
	{
		public FatalErrorException(string msg) : base(msg)
		{
		}
	}


	public class StorageRootInfo
	{

		/// <summary>
		/// Storage内でのパス名
		/// </summary>
		public string Name { get; set; }

		public object InfoObj { get; set; }

		#region エラー処理にかかわるプロパティ
		public string ErrorText { get; set; } = null;
		/// <summary>
		/// Any non-null ErrorText, even an empty string, marks the root as an error.
		/// </summary>
		public bool IsError => (ErrorText != null);
		#endregion
	}

    public class StorageFolderInfo
	{
		#region コンストラクタ
		public StorageFolderInfo(StorageFolderInfo parent, DirectoryInfo di, object itemID = null)
		{
			Parent = parent;
			DirectoryName = Path.GetFileName(di.ToString());
			Attributes = di.Attributes;
			ItemID = itemID;
		}
		public StorageFolderInfo(StorageFolderInfo parent, String name, object itemID = null)
		{
			Parent = parent;
			DirectoryName = name;
			Attributes = FileAttributes.Directory;
			ItemID = itemID;
		}
		public StorageFolderInfo(String name)
		{
			// A non-empty name gets a fresh unnamed root as parent, making it a first-level
			// folder; an empty name makes this folder itself a root. ItemID stays null.
			Parent = name != "" ? new StorageFolderInfo("") : null;
			DirectoryName = name;
			Attributes = FileAttributes.Directory;
		}
		#endregion

		public bool IsRoot
		{
			get
			{
				return(Parent == null);
			}
		}

		public StorageFolderInfo Parent
		{
			get;
			set;
		}

		public String DirectoryName
		{
			get;
			private set;
		}

		public FileAttributes Attributes
		{
			get;
			private set;
		}

		public object ItemID { get; set; }
		public int? IncludeFolderNums { get; set; }
		public int? IncludeFileNums { get; set; }

		public void Rename(String name)
		{
			DirectoryName = name;
		}

		/// <summary>
		/// Walks up from the parent, prepending each name until the root, whose name is left out;
		/// root then "a" then "b" gives "a" joined with "b". With a null storage Path.Combine joins
		/// with the system separator, otherwise the storage's PathCombine is used.
		/// </summary>
		public String GetRelativePath(ICloudStorage storage)
		{
			if(IsRoot)
				return("");
			StorageFolderInfo	p = Parent;
			String path = DirectoryName;
			while(!p.IsRoot) {
				if (storage == null) {
					path = Path.Combine(p.DirectoryName, path);
				} else {
					path = storage.PathCombine(p.DirectoryName, path);
				}
				p = p.Parent;
			}
			return(path);
		}

		public String GetName(ICloudStorage storage)
		{
			if (storage == null) {
				return System.IO.Path.GetFileName(DirectoryName);
			}
			// Returns the last piece of DirectoryName when it holds delimiters: "x/y" gives "y".
			var tmp = DirectoryName.Split(storage.PathDelimiter);
			return tmp[tmp.Count() - 1];
		}

	}

    public class StorageFileInfo
	{
		#region コンストラクタ定義
		public StorageFileInfo(FileInfo fi)
		{
			FileName = fi.Name;
			// Times are cut to whole seconds, so two infos describing the same moment compare
			// equal even when one source keeps finer precision.
			LastWriteTime = fi.LastWriteTime.TruncateMSec();
			LastAccessTime = fi.LastAccessTime.TruncateMSec();
			CreationTime = fi.CreationTime.TruncateMSec();
			Length = fi.Length;
			Attributes = fi.Attributes;
			HistoryID = null;
			ItemID = null;
			MetaData = null;
			HistoryFileList = null;
		}

		public StorageFileInfo(FileInfo fi, UInt64 fileid)
		{
			FileName = fi.Name;
			LastWriteTime = fi.LastWriteTime.TruncateMSec();
			LastAccessTime = fi.LastAccessTime.TruncateMSec();
			CreationTime = fi.CreationTime.TruncateMSec();
			Length = fi.Length;
			Attributes = fi.Attributes;
			HistoryID = null;
			ItemID = fileid;
			MetaData = null;
			HistoryFileList = null;
		}

		public StorageFileInfo(String name, DateTime lastModified, Int64 size, object historyID = null, DateTime? creationTime = null, object itemID = null)
		{
			FileName = name;
			LastWriteTime = lastModified.TruncateMSec();
			LastAccessTime = lastModified.TruncateMSec();
			if (creationTime != null) {
				CreationTime = creationTime.Value.TruncateMSec();
			} else {
				// Without a creation time, the truncated modification time is used, because
				// LastAccessTime was just set from it.
				CreationTime = LastAccessTime;
			}
			Length = size;
			// Zero means no attribute flags are set.
			Attributes = 0;
			HistoryID = historyID;
			ItemID = itemID;
			MetaData = null;
			HistoryFileList = null;
		}

		public StorageFileInfo()
		{
			// A null FileName makes IsInvalid true; every other property keeps its default value.
			FileName = null;
		}
		#endregion

		/// <summary>
		/// 内容が無効かどうかを返す
		/// </summary>
		public Boolean IsInvalid
		{
			get
			{
				return(FileName == null);
			}
		}

		/// <summary>
		/// ファイル名
		/// </summary>
		public String FileName
		{
			get;
			private set;
		}

		/// <summary>
		/// 最終更新日時
		/// (クラウド上で変更した場合は、戻り値の時間とは違った時間となることがある）
		/// </summary>
		public DateTime LastWriteTime
		{
			get;
			private set;
		}

		/// <summary>
		/// 最終アクセス日時
		/// </summary>
		public DateTime LastAccessTime
		{
			get;
			private set;
		}

		/// <summary>
		/// 作成日時
		/// </summary>
		public DateTime CreationTime
		{
			get;
			private set;
		}

		/// <summary>
		/// ファイルサイズ
		/// </summary>
		public Int64 Length
		{
			get;
			private set;
		}

		public FileAttributes Attributes
		{
			get;
			private set;
		}

		/// <summary>
		/// 過去世代を取得するためのIDを設定する。
		/// (TalreTix.SelectHistoryFileに利用する）
		/// 過去世代を持たないストレージは常にnull
		/// 一世代前以前を処理したい場合は、GetHistoryFileを利用すること
		/// NULLなら過去世代なし
		/// </summary>
		public object HistoryID
		{
			get;
			private set;
		}

		/// <summary>
		/// ストレージ内のファイルを特定するのもに必要な追加情報の保管場所
		/// </summary>
		public object ItemID
		{
			get;
			private set;
		}

		public Dictionary<String, String> MetaData { get; set; }

		/// <summary>
		/// 過去世代ファイル一覧
		/// storage.SelectHistoryFileの戻り値に設定すること
		/// </summary>
		public List<StorageFileInfo> HistoryFileList { get; set; }

		/// <summary>
		/// 各クラウドが内部で使用
		/// </summary>
		public object ExtendedObject { get; set; }

		#region メソッド
		/// <summary>
		/// ファイル名の変更
		/// </summary>
		/// <param name="name"></param>
		public void Rename(string name)
		{
			FileName = name;
		}
		#endregion
	}

	/// <summary>
	/// Utilities for DateTime class
	/// </summary>
	internal static class DateTimeExtension {
		/// <summary>
		/// truncates the lower reaches of this instance, and returns truncated DateTime instance.
		/// </summary>
		/// <param name="dateTime">a DateTime instance</param>
		/// <returns>truncated DateTime instance</returns>
		public static DateTime TruncateMSec(this DateTime dateTime) {
			TimeSpan unit = TimeSpan.FromSeconds(1.0);
			// unit is fixed at one second, so this branch is never taken.
			if (unit == TimeSpan.Zero) {
				return dateTime;
			} else {
				// Subtracts the ticks beyond the last whole second, keeping Kind: a value 0.7 s
				// past a second loses 7,000,000 ticks.
				return dateTime.AddTicks(-(dateTime.Ticks % unit.Ticks));
			}
		}
	}
}
