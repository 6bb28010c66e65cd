/*
 * Implements the backup storage on Azure Blob storage, with a container as the root and blobs as
 * the files. SetRootInfo also installs a retry policy on the client. IsRootExists checks that the
 * container exists. DeleteOverdueFiles lists blobs in segments with their metadata and deletes
 * those whose not-exists date is older than the cutoff, snapshots included.
 */
using System;
using System.Linq;
using Microsoft.WindowsAzure.Storage.Blob;
using CalmeLix;

namespace TalreTix
{
	/// <summary>
	/// Microsoft Azure (Blob) のストレージ
	/// ルートはコンテナー、ファイルは BLOB
	/// </summary>
	public class MSAzureStorage : CloudStorage, ICloudStorage
	{
		public new string LastErrorMessage { get; private set; } = "";

		private CloudBlobClient Client => (CloudBlobClient)LoginObj;

		/// <summary>
		/// 要求は失敗をログに残しながら再試行する
		/// </summary>
		public override bool SetRootInfo(StorageRootInfo rootinfo)
		{
			RootInfo = rootinfo;
			// The policy is set on the client's default request options, so it applies to every
			// later request made with those defaults.
			Client.DefaultRequestOptions.RetryPolicy = new LoggingRetryPolicy(TimeSpan.FromSeconds(4), 3);
			return true;
		}

		/// <summary>
		/// コンテナーの存在チェック
		/// </summary>
		public (bool, object) IsRootExists(string root)
		{
			try
			{
				// A missing container and a failed check both end in (false, null). Only the
				// missing container gets the custom message.
				if (Client.GetContainerReference(root).Exists())
				{
					return (true, root);
				}
				LastErrorMessage = $"コンテナー「{root}」が存在しません。";
			}
			catch (Exception ex)
			{
				MSAzureAccount.ExceptionDump("MSAzureStorage.IsRootExists", ex);
				LastErrorMessage = ex.Message;
			}
			return (false, null);
		}

		/// <summary>
		/// 存在しないことを見つけた日が date より前の BLOB をスナップショットごと削除する
		/// isExistsMarkdFile は日付の付いた BLOB が残っているか
		/// </summary>
		public override void DeleteOverdueFiles(DateTime date, int multiDeleteNums, ref bool isExistsMarkdFile, ref int deleteFileCount)
		{
			isExistsMarkdFile = false;
			var container = Client.GetContainerReference(RootPath);
			BlobContinuationToken token = null;
			do
			{
				// A flat listing includes blobs under virtual folders. Metadata comes with the
				// listing, so no extra request per blob is made.
				var segment = container.ListBlobsSegmented(null, true, BlobListingDetails.Metadata, null, token, null, null);
				foreach (var blob in segment.Results.OfType<CloudBlob>())
				{
					if (IsAbort) return;
					// A blob without the date key leaves text null.
					blob.Metadata.TryGetValue(NotExistsDateMetaName, out string text);
					DateTime? marked = TextToDateTime(text);
					if (marked == null) continue;
					if (marked >= date)
					{
						isExistsMarkdFile = true;
						continue;
					}
					// IncludeSnapshots is needed because a blob that has snapshots cannot be
					// deleted without them. A blob already gone is not an error but is still
					// counted.
					blob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);
					deleteFileCount++;
				}
				// A null continuation token means the last segment has been read.
				token = segment.ContinuationToken;
			} while (token != null);
		}
	}
}
