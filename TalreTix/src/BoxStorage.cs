/*
 * Implements the backup storage on Box, with the root as a folder directly under the account root,
 * found by name, and every item addressed by its Box ID. Every call goes through the Client
 * property, which first has the account check the token and may replace LoginObj. ForEachItem does
 * the paging for both the root lookup and folder listings. Errors go through SetError, which keeps
 * a message and turns network or timeout failures into a DisconnectException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Box.V2;
using Box.V2.Models;
using CalmeLix;

namespace TalreTix
{
	/// <summary>
	/// Box のストレージ
	/// ルートはアカウントのルート直下のフォルダー、フォルダー・ファイルは Box の ID で扱う
	/// </summary>
	public class BoxStorage : CloudStorage, ICloudStorage
	{
		/// <summary>
		/// 一覧取得の1ページの件数
		/// </summary>
		private const int LimitNum = 1000;

		public new string LastErrorMessage { get; private set; } = "";

		/// <summary>
		/// トークンが更新されていたらクライアントを作り直してから使う
		/// </summary>
		private BoxClient Client
		{
			// CheckToken receives LoginObj by reference and may swap in a new client, so the field
			// is read only after the call. Because each access to this property runs the check,
			// ForEachItem checks the token once per page.
			get
			{
				((BoxAccount)Account).CheckToken(ref LoginObj);
				return (BoxClient)LoginObj;
			}
		}

		public override bool SetRootInfo(StorageRootInfo rootinfo)
		{
			RootInfo = rootinfo;
			return true;
		}

		/// <summary>
		/// フォルダーの項目を1ページずつ取得して action に渡す (action が false を返したら中止)
		/// </summary>
		private void ForEachItem(string folderID, Func<BoxItem, bool> action)
		{
			var fields = new List<string> { "name", "size", "modified_at" };
			for (int offset = 0; ; )
			{
				// Pages hold 1000 items and paging stops on the first empty page. For example,
				// 2500 items are read with offsets 0, 1000 and 2000, followed by an empty request
				// at 2500.
				var items = Client.FoldersManager.GetFolderItemsAsync(folderID, LimitNum, offset, fields).Result;
				if (items.Entries.Count == 0) return;
				foreach (var item in items.Entries)
				{
					// A false return from the callback ends the whole walk, including any pages
					// not yet requested.
					if (!action(item)) return;
				}
				offset += items.Entries.Count;
			}
		}

		/// <summary>
		/// エラー内容を保存し、回線の切断ならば DisconnectException を投げる
		/// </summary>
		private void SetError(string title, Exception ex)
		{
			BoxAccount.ExceptionDump(title, ex);
			// The exception is searched for a WebException first, then a TimeoutException. Either
			// one marks the failure as a lost connection rather than an ordinary error.
			var inner = BoxAccount.FindInnerException(ex, typeof(System.Net.WebException)) ?? BoxAccount.FindInnerException(ex, typeof(TimeoutException));
			// Result wraps failures in an AggregateException, whose own message is generic, so the
			// inner exception's message is kept when there is one.
			LastErrorMessage = (ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex).Message;
			if (inner != null)
			{
				_IsDisconnect = true;
				// The throw escapes the caller's catch block. In that case IsRootExists,
				// GetFolderAndFileList and FileDownload do not return a result, while other errors
				// return normally after this method.
				throw new DisconnectException(inner.Message);
			}
		}

		/// <summary>
		/// ルート直下のフォルダーの存在チェック (存在すればフォルダーIDを返す)
		/// </summary>
		public (bool, object) IsRootExists(string root)
		{
			string folderID = null;
			try
			{
				ForEachItem("0", item =>
				{
					// The name comparison ignores case, so "backup" matches "Backup". The first
					// match found stops the paging.
					if (item.Type == "folder" && string.Compare(item.Name, root, true) == 0)
					{
						folderID = item.Id;
					}
					return folderID == null;
				});
				if (folderID == null)
				{
					LastErrorMessage = $"フォルダー「{root}」が存在しません。";
				}
			}
			catch (Exception ex)
			{
				SetError("BoxStorage.IsRootExists", ex);
			}
			// After an error that is not a disconnection, folderID is still null here, so the
			// result reports that the root does not exist.
			return (folderID != null, folderID);
		}

		/// <summary>
		/// フォルダー (ID で指定) の直下のフォルダーとファイルの一覧
		/// </summary>
		public override bool GetFolderAndFileList(StorageFolderInfo path, List<StorageFolderInfo> listFolder, List<StorageFileInfo> listFile, ManualResetEvent evCancel = null)
		{
			try
			{
				ForEachItem((string)path.ItemID, item =>
				{
					if (item is BoxFolder)
					{
						listFolder.Add(new StorageFolderInfo(path, item.Name, item.Id));
					}
					else if (item is BoxFile file)
					{
						// A file without a reported size is listed as 0 bytes, and the Box
						// modified time is converted to local time.
						listFile.Add(new StorageFileInfo(file.Name, file.ModifiedAt.Value.LocalDateTime, file.Size ?? 0, null, null, file.Id));
					}
					// Cancellation is polled without waiting after each item, which stops paging
					// in the middle of a folder.
					return evCancel == null || !evCancel.WaitOne(0);
				});
				// The event is checked again, so a cancelled walk returns false. The caller can
				// then tell a partial list from a complete one.
				return evCancel == null || !evCancel.WaitOne(0);
			}
			catch (Exception ex)
			{
				SetError("BoxStorage.GetFolderAndFileList", ex);
				return false;
			}
		}

		/// <summary>
		/// ファイルを distpath の distname にダウンロードし、更新日時を Box の更新日時にする
		/// </summary>
		public override (bool, object) FileDownload(string srcpath, StorageFileInfo srcFileInfo, string distpath, string distname, bool isUpdate)
		{
			string path = Path.Combine(distpath, distname);
			try
			{
				if (isUpdate && File.Exists(path))
				{
					// Clearing read-only lets FileMode.Create overwrite a file that an earlier
					// restore marked read-only.
					File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
				}
				// When updating, Create truncates any existing file. Otherwise CreateNew throws if
				// the file already exists, and that error goes through SetError.
				using (var source = Client.FilesManager.DownloadAsync((string)srcFileInfo.ItemID).Result)
				using (var file = new FileStream(path, isUpdate ? FileMode.Create : FileMode.CreateNew))
				{
					source.CopyTo(file);
				}
				// The time is set after the stream is closed, so the final write on close does not
				// move it again.
				File.SetLastWriteTime(path, srcFileInfo.LastWriteTime);
				return (true, null);
			}
			catch (Exception ex)
			{
				SetError("BoxStorage.FileDownload", ex);
				return (false, LastErrorMessage);
			}
		}
	}
}
