using System;
using Microsoft.WindowsAzure.Storage.Blob;
using CalmeLix;

namespace TalreTix
{
	/// <summary>
	/// Microsoft Azure (Blob) のストレージ
	/// ルートはコンテナー
	/// </summary>
	public class MSAzureStorage : CloudStorage, ICloudStorage
	{
		public new string LastErrorMessage { get; private set; } = "";

		private CloudBlobClient Client => (CloudBlobClient)LoginObj;

		public override bool SetRootInfo(StorageRootInfo rootinfo)
		{
			RootInfo = rootinfo;
			return true;
		}

		/// <summary>
		/// コンテナーの存在チェック
		/// </summary>
		public (bool, object) IsRootExists(string root)
		{
			try
			{
				var container = Client.GetContainerReference(root);
				return container.Exists() ? (true, (object)container) : (false, null);
			}
			catch (Exception ex)
			{
				MSAzureAccount.ExceptionDump("MSAzureStorage.IsRootExists", ex);
				LastErrorMessage = ex.Message;
				return (false, null);
			}
		}
	}
}
