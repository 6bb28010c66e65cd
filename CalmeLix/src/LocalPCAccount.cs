/*
 * Treats a local folder as a backup account. There is no remote login, so every login variant
 * checks that RootPrifix followed by TargetName exists as a directory and returns its
 * DirectoryInfo, or returns null with LastErrorMessage set. CreateRoot makes a directory, and the
 * name-character rules come from one shared AmazonS3Account instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CalmeLix
{
    /// <summary>
    /// ローカルバックアップ (ローカルフォルダー) アカウント情報
    /// TargetName がバックアップ先フォルダーのパス。ID / Key は使用しない
    /// </summary>
    [Serializable]
    public class LocalPCAccount : IAccount
    {
        /// <summary>
        /// 禁止文字の判定は他のストレージと同じ規則
        /// </summary>
        private static readonly AmazonS3Account NameRules = new AmazonS3Account();

        #region IAccountインターフェイス
        public AccountTypes Type => AccountTypes.LocalPC;
        public string ID { get; set; } = "";
        public string Key { get; set; } = "";
        public string TargetName { get; set; } = "";
        public string RootPrifix { get; set; } = "";
        public string AccountTitle => Type.DisplayName();
        public string IDTitle => "";
        public string KeyTitle => "";
        public string TargetNameTitle => "バックアップ先フォルダー";
        public string RootTitle => "フォルダー";
        public int IDMaxLength => 0;
        public int KeyMaxLength => 0;
        public int TargetNameMaxLength => 260;
        public string ExtData { get; set; }
        public string LastErrorMessage => _LastErrorMessage;
        public bool IsIgnoreCase => true;
        public BackupDirection BackupDirection => BackupDirection.Upload;
        public BackupDirPriority BackupDirPriority => BackupDirPriority.NAS;
        /// <summary>
        /// The event's backing field is left out of serialization, so subscribed handlers are not
        /// serialized along with the account.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<RefreshAccountInfoEventArgs> OnRefreshAccountInfo;
        public bool IsUseMaintenance => false;
        #endregion

        /// <summary>
        /// Deserialization skips field initializers, so after it this field is null rather than ""
        /// until a method assigns it.
        /// </summary>
        [NonSerialized]
        private string _LastErrorMessage = "";

        public LocalPCAccount()
        {
        }

        /// <summary>
        /// Copies the five settable fields from any IAccount, so an account of another type can be
        /// converted; Type itself comes from this class.
        /// </summary>
        public LocalPCAccount(IAccount src)
        {
            TargetName = src.TargetName;
            ID = src.ID;
            Key = src.Key;
            ExtData = src.ExtData;
            RootPrifix = src.RootPrifix;
        }

        /// <summary>
        /// バックアップ先フォルダーが存在すればそのフォルダー情報を返す
        /// </summary>
        public object LoginUI()
        {
            _LastErrorMessage = "";
            // This is plain concatenation with no separator: "D:\Backup\" + "PC1" gives
            // "D:\Backup\PC1", but "D:\Backup" + "PC1" gives "D:\BackupPC1". A relative result
            // resolves against the current directory.
            var folder = new DirectoryInfo(RootPrifix + TargetName);
            if (folder.Exists)
            {
                return folder;
            }
            _LastErrorMessage = "指定されている " + TargetNameTitle + " が見つかりません。";
            Functions.TraceLog(_LastErrorMessage + " (" + folder.FullName + ")", nameof(LocalPCAccount) + "." + nameof(LoginUI));
            return null;
        }

        /// <summary>
        /// Local folders have no list of roots, so listRoots is left as it was.
        /// </summary>
        public object LoginUI(List<string> listRoots)
        {
            return LoginUI();
        }

        public object Login(CancellationTokenSource cancel)
        {
            return LoginUI();
        }

        public Task<object> LoginAsync(CancellationTokenSource cancel)
        {
            // The check is synchronous, so it runs on the caller's thread and the cancel source is
            // ignored.
            return Task.FromResult(LoginUI());
        }

        public void Logout(ref object obj)
        {
            obj = null;
        }

        /// <summary>
        /// フォルダー作成
        /// </summary>
        public bool CreateRoot(string root, string createBucketRegion = "")
        {
            try
            {
                // Succeeds without error when the directory already exists; root is used as given,
                // without RootPrifix.
                Directory.CreateDirectory(root);
                return true;
            }
            catch (Exception ex)
            {
                _LastErrorMessage = ex.Message;
                Functions.TraceLog(_LastErrorMessage, nameof(LocalPCAccount) + "." + nameof(CreateRoot));
                return false;
            }
        }

        public bool CheckIlligalFileNameCode(string name) => NameRules.CheckIlligalFileNameCode(name);

        public string ReplaceIlligalFileNameCode(string name) => NameRules.ReplaceIlligalFileNameCode(name);

        public bool CheckIlligalFolderNameCode(string name) => NameRules.CheckIlligalFolderNameCode(name);

        public string ReplaceIlligalFolderNameCode(string name) => NameRules.ReplaceIlligalFolderNameCode(name);
    }
}
