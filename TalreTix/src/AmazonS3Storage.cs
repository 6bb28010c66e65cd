/*
 * Implements the backup storage on Amazon S3, with a bucket as the root and objects as the files.
 * IsRootExists probes the bucket by listing at most one object. DeleteOverdueFiles pages through
 * every object and reads each object's not-exists date from its metadata. Objects whose date is
 * older than the cutoff are deleted together with all of their versions. LastErrorMessage hides
 * the base member, so callers see these messages only through this type.
 */
using System;
using Amazon.S3;
using Amazon.S3.Model;
using CalmeLix;

namespace TalreTix
{
	/// <summary>
	/// Amazon S3 のストレージ
	/// ルートはバケット、ファイルはオブジェクト (バージョニングで履歴を持つ)
	/// </summary>
	public class AmazonS3Storage : CloudStorage, ICloudStorage
	{
		public new string LastErrorMessage { get; private set; } = "";

		private IAmazonS3 Client => (IAmazonS3)LoginObj;

		public override bool SetRootInfo(StorageRootInfo rootinfo)
		{
			RootInfo = rootinfo;
			return true;
		}

		/// <summary>
		/// バケットの存在チェック
		/// </summary>
		public (bool, object) IsRootExists(string root)
		{
			try
			{
				// Any exception, whether from a missing bucket, denied access or a network error,
				// reports the root as not existing and keeps the message.
				Client.ListObjectsV2(new ListObjectsV2Request { BucketName = root, MaxKeys = 1 });
				return (true, root);
			}
			catch (Exception ex)
			{
				AmazonS3Account.ExceptionDump("AmazonS3Storage.IsRootExists", ex);
				LastErrorMessage = ex.Message;
				return (false, null);
			}
		}

		/// <summary>
		/// 存在しないことを見つけた日が date より前のオブジェクトを履歴ごと削除する
		/// isExistsMarkdFile は日付の付いたオブジェクトが残っているか
		/// </summary>
		public override void DeleteOverdueFiles(DateTime date, int multiDeleteNums, ref bool isExistsMarkdFile, ref int deleteFileCount)
		{
			isExistsMarkdFile = false;
			var request = new ListObjectsV2Request { BucketName = RootPath };
			ListObjectsV2Response response;
			do
			{
				response = Client.ListObjectsV2(request);
				foreach (var item in response.S3Objects)
				{
					if (IsAbort) return;
					// Each listed object costs one more metadata request. Objects without a usable
					// date are skipped and are never deleted here.
					DateTime? marked = TextToDateTime(Client.GetObjectMetadata(RootPath, item.Key).Metadata[NotExistsDateMetaName]);
					if (marked == null) continue;
					// For example, with a cutoff of the 10th, an object marked on the 12th is kept
					// and flags a remaining marked file, while one marked on the 5th is deleted.
					if (marked >= date)
					{
						isExistsMarkdFile = true;
						continue;
					}
					var versions = Client.ListVersions(new ListVersionsRequest { BucketName = RootPath, Prefix = item.Key });
					// A prefix match also returns longer keys, such as "a.txt.bak" for "a.txt", so
					// only versions whose key is exactly equal are removed.
					foreach (var version in versions.Versions.FindAll(x => x.Key == item.Key))
					{
						Client.DeleteObject(new DeleteObjectRequest { BucketName = RootPath, Key = item.Key, VersionId = version.VersionId });
					}
					deleteFileCount++;
				}
				// Passing the continuation token moves to the next page. The loop stops once S3
				// reports that the listing is no longer truncated.
				request.ContinuationToken = response.NextContinuationToken;
			} while (response.IsTruncated);
		}
	}
}
