/*
 * Implements the backup storage on a local folder, with the folder path as the root. Folders and
 * files are identified by the Windows file index, read through kernel32. GetFileSystemID opens a
 * path for attributes only, reads the handle information and joins the two 32-bit index halves,
 * with 0 meaning failure. GetFileInformation builds a file entry. It gives an empty entry for
 * links it should skip and null when the file cannot be read.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CalmeLix;

namespace TalreTix
{
	/// <summary>
	/// ローカルフォルダーのストレージ
	/// ルートはバックアップ先フォルダーのパス
	/// </summary>
	public class LocalPCStorage : CloudStorage, ICloudStorage
	{
		public new string LastErrorMessage { get; private set; } = "";

		public override bool SetRootInfo(StorageRootInfo rootinfo)
		{
			RootInfo = rootinfo;
			return true;
		}

		/// <summary>
		/// フォルダーの存在チェック (存在すればフォルダーのIDを返す)
		/// </summary>
		public (bool, object) IsRootExists(string root)
		{
			if (root != null && Directory.Exists(root))
			{
				return (true, GetDirectoryID(root));
			}
			LastErrorMessage = $"フォルダー「{root}」が存在しません。";
			return (false, null);
		}

		#region ファイルシステムのID
		/// <summary>
		/// The field order and sizes mirror BY_HANDLE_FILE_INFORMATION. Sequential layout keeps the
		/// marshalled copy in that order, so reordering the fields would scramble the values read.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct ByHandleFileInformation
		{
			public uint FileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
			public uint VolumeSerialNumber;
			public uint FileSizeHigh;
			public uint FileSizeLow;
			public uint NumberOfLinks;
			public uint FileIndexHigh;
			public uint FileIndexLow;
		}

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateFileW(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

		[DllImport("kernel32", SetLastError = true)]
		private static extern bool GetFileInformationByHandle(IntPtr handle, out ByHandleFileInformation info);

		[DllImport("kernel32", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// ファイル・フォルダーのファイルシステム上のID (取得できない時は 0)
		/// </summary>
		private static ulong GetFileSystemID(string path)
		{
			// FILE_READ_ATTRIBUTES, 共有は読み書き削除, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS (フォルダーも開く)
			IntPtr handle = CreateFileW(path, 0x80, 7, IntPtr.Zero, 3, 0x02000000, IntPtr.Zero);
			// An invalid handle value of -1 means the open failed, for example for a missing path
			// or when access is denied; this is reported as 0.
			if (handle == new IntPtr(-1))
			{
				return 0;
			}
			try
			{
				// For example, FileIndexHigh 0x1 and FileIndexLow 0x2 give 0x100000002. A failed
				// call also gives 0.
				return GetFileInformationByHandle(handle, out var info) ? ((ulong)info.FileIndexHigh << 32) | info.FileIndexLow : 0;
			}
			finally
			{
				// The handle is closed on every path out, including when
				// GetFileInformationByHandle fails.
				CloseHandle(handle);
			}
		}

		/// <summary>
		/// フォルダーのID (取得できない時は 0)
		/// </summary>
		public static ulong GetDirectoryID(string path)
		{
			// Only existing directories get an ID; a file path gives 0 here even though
			// GetFileSystemID could read it.
			return Directory.Exists(path) ? GetFileSystemID(path) : 0;
		}

		/// <summary>
		/// ファイル情報の取得
		/// 読めない時は null、対象外のリンク (無視する指定か参照先が無い) は無効な情報を返す
		/// </summary>
		public static StorageFileInfo GetFileInformation(string path, bool isGetFileID, bool isIgnoreLinkData)
		{
			try
			{
				var fi = new FileInfo(path);
				// A reparse point becomes an empty entry when links are to be ignored, or when
				// FileInfo reports that it does not exist.
				if (fi.Attributes.HasFlag(FileAttributes.ReparsePoint) && (isIgnoreLinkData || !fi.Exists))
				{
					return new StorageFileInfo();
				}
				if (!isGetFileID)
				{
					return new StorageFileInfo(fi);
				}
				ulong fileID = GetFileSystemID(path);
				// If the ID cannot be read, the result is null, the same as for an unreadable
				// file, so the file is not listed without an ID.
				return fileID == 0 ? null : new StorageFileInfo(fi, fileID);
			}
			catch (Exception e)
			{
				// Errors are logged with the path and turned into null instead of being rethrown.
				Functions.TraceLog($"ファイル情報取得エラー\t{path}\t{e.Message}");
				return null;
			}
		}
		#endregion
	}
}
