using System;
using Amazon.S3;
using Amazon.S3.Model;
using CalmeLix;

namespace TalreTix
{
	/// <summary>
	/// Amazon S3 のストレージ
	/// ルートはバケット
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
	}
}
