/*
 * Maps the account-type and backup-direction enums to the Japanese display text shown to users,
 * and defines the event arguments that carry a refreshed OAuth2 token entry.
 */
using System;
using System.Collections.Generic;

namespace CalmeLix
{
    public static class AccountTypesExtension
    {
        static Dictionary<AccountTypes, string> AccountTypesText = new Dictionary<AccountTypes, string>()
        {
            { AccountTypes.AmazonS3, "Amazon S3" },
            { AccountTypes.MSAzure, "Microsoft Azure" },
            { AccountTypes.Box, "Box" },
            { AccountTypes.LocalPC, "ローカルバックアップ" },
        };

        /// <summary>
        /// There is no fallback, so the indexer throws KeyNotFoundException for any AccountTypes
        /// value missing from the table.
        /// </summary>
        public static string DisplayName(this AccountTypes type)
        {
            return AccountTypesText[type];
        }
    }

    public static class BackupDirectionExtension
    {
        static Dictionary<BackupDirection, string> BackupDirectionText = new Dictionary<BackupDirection, string>()
        {
            { BackupDirection.Upload, "アップロード" },
            { BackupDirection.Download, "ダウンロード" },
            { BackupDirection.TowwaySync, "双方向同期" },
        };

        public static string DisplayName(this BackupDirection type)
        {
            return BackupDirectionText[type];
        }
    }

    /// <summary>
    /// Carries the token info that the token manager returns after an update.
    /// </summary>
    public class RefreshAccountInfoEventArgs : EventArgs
    {
        public RefreshAccountInfoEventArgs(OAuth2TokenInfo tokeninfo)
        {
            TokenInfo = tokeninfo;
        }
        public OAuth2TokenInfo TokenInfo { get; private set; }
    }
}
