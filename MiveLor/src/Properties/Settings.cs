/*
 * Keeps the user-scoped list of named accounts, stored as XML, behind one process-wide instance.
 */
using System.Collections.Generic;
using System.Configuration;

namespace MiveLor.Properties
{
    /// <summary>
    /// ユーザー設定
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the settings object so that reads and writes of its values are locked
        /// against concurrent threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// 名前付きアカウントの一覧 (未保存の間は null)
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public List<AccountData> AccountDataList
        {
            get { return (List<AccountData>)this[nameof(AccountDataList)]; }
            set { this[nameof(AccountDataList)] = value; }
        }
    }
}
