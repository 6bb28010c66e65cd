/*
 * Sets the contract each storage account backend meets: titles and maximum lengths that describe
 * its credential fields, the credential values themselves, synchronous and task-based login,
 * logout, root creation, and checks that test or rewrite file and folder names for that backend.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalmeLix
{
    /// <summary>
    /// アカウント処理インタフェース
    /// </summary>
    public interface IAccount
    {
        AccountTypes Type { get; }

        string AccountTitle { get; }

        string IDTitle { get; }

        string KeyTitle { get; }

        string TargetNameTitle { get; }

        string RootTitle { get; }

        /// <summary>
        /// Each MaxLength property limits the field labelled by the Title property of the same
        /// name.
        /// </summary>
        int IDMaxLength { get; }

        int KeyMaxLength { get; }

        int TargetNameMaxLength { get; }

        string ID { get; set; }

        string Key { get; set; }

        /// <summary>
        /// 拡張情報
        /// </summary>
        string ExtData { get; set; }

        string TargetName { get; set; }

        string RootPrifix { get; set; }

        /// <summary>
        /// ログイン用処理ウィンドウインスタンス作成
        /// </summary>
        object LoginUI();
        /// <summary>
        /// Overload that also receives a list of root names.
        /// </summary>
        object LoginUI(List<string> listRoots);

        /// <summary>
        /// ログイン処理
        /// </summary>
        object Login(CancellationTokenSource cancel);

        /// <summary>
        /// Login処理の非同期版
        /// </summary>
        Task<object> LoginAsync(CancellationTokenSource cancel);

        /// <summary>
        /// ログアウト処理
        /// </summary>
        void Logout(ref object obj);

        /// <summary>
        /// createBucketRegion defaults to an empty string, so callers may omit it.
        /// </summary>
        bool CreateRoot(string root, string createBucketRegion = "");

        string LastErrorMessage { get; }

        bool IsIgnoreCase { get; }

        BackupDirection BackupDirection { get; }

        BackupDirPriority BackupDirPriority { get; }

        event EventHandler<RefreshAccountInfoEventArgs> OnRefreshAccountInfo;

        bool IsUseMaintenance { get; }

        /// <summary>
        /// Each Check method is paired with a Replace method, one pair for file names and one for
        /// folder names.
        /// </summary>
        bool CheckIlligalFileNameCode(string name);

        string ReplaceIlligalFileNameCode(string name);

        bool CheckIlligalFolderNameCode(string name);

        string ReplaceIlligalFolderNameCode(string name);
    }
}
