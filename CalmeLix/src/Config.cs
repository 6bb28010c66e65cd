using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;

namespace CalmeLix
{
    /// <summary>
    /// 設定値
    /// Each setting has a plain default; LoadSettings overrides it from the appSettings of the
    /// running exe's own .exe.config, the key being the property name.
    /// </summary>
    public static class Config
    {
        /// <summary>登録できるアカウント数</summary>
        public static int AccountLimit { get; set; } = 10;

        /// <summary>登録できるタスク数</summary>
        public static int TaskLimit { get; set; } = 10;

        /// <summary>バケット作成時のリージョン (空ならば既定)</summary>
        public static string AWSCreateBucketRegion { get; set; } = "";

        /// <summary>Amazon S3 の接続先</summary>
        public static string AWSServiceURL { get; set; } = "https://@s3.amazonaws.com:443";

        /// <summary>Azure Blob の接続先 ({0} はストレージアカウント名)</summary>
        public static string AzureBlobEndpoint { get; set; } = "https://{0}.blob.core.windows.net";

        /// <summary>Box のクライアントID / シークレット (サービスが BoxAccount に渡す)</summary>
        public static string BoxClientID { get; set; } = "";
        public static string BoxClientSecret { get; set; } = "";

        /// <summary>クライアントからサービスへの接続タイムアウト (ms)</summary>
        public static int ClientConnectTimeout { get; set; } = 500;

        /// <summary>サービスからクライアントへの接続タイムアウト (ms)</summary>
        public static int ServiceConnectTimeout { get; set; } = 500;

        /// <summary>サービス再起動の停止待ち (秒)</summary>
        public static int ServiceRestartTimeout { get; set; } = 30;

        /// <summary>スケジュールチェック間隔 (ms)</summary>
        public static int ScheduleCheckInterval { get; set; } = 1000;

        /// <summary>サイクリックタスクの分を秒として扱う (テスト用)</summary>
        public static bool IsCyclicTaskTest { get; set; } = false;

        /// <summary>遅延削除の日数を秒として扱う (テスト用)</summary>
        public static bool IsDelayedAutoDeleteSecond { get; set; } = false;

        /// <summary>ファイルの無いフォルダは作成しない</summary>
        public static bool IsNotCreateFolderWithoutFiles { get; set; } = false;

        /// <summary>HKEY_LOCAL_MACHINE を使用する (false なら HKEY_CURRENT_USER)</summary>
        public static bool IsUseLocalMachineKey { get; set; } = true;

        /// <summary>ログ出力レベル (0:出力なし 1:トレース 2:デバッグ)</summary>
        public static int LogoutLevel { get; set; } = 1;

        /// <summary>ログファイルの上限サイズ (byte)</summary>
        public static long LogFileLimitSize { get; set; } = 10 * 1024 * 1024;

        /// <summary>残す履歴ログファイル数</summary>
        public static int LogFileHistoryNums { get; set; } = 5;

        /// <summary>処理時間を出力するレベル</summary>
        public static int SpeedMeasurementLogout { get; set; } = 0;

        /// <summary>レジストリのキー</summary>
        public static string RegKeySubPath { get; set; } = @"SOFTWARE\SYTEMEX\MiveLor";

        /// <summary>バケット名 / コンテナ名の接頭辞</summary>
        public static string RootNamePrifix { get; set; } = "mivelor-";

        /// <summary>
        /// 実行ファイルの .exe.config の appSettings から設定を読み込む
        /// </summary>
        public static void LoadSettings()
        {
            var settings = ConfigurationManager.AppSettings;
            foreach (var property in typeof(Config).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                string value = settings[property.Name];
                if (value != null)
                {
                    property.SetValue(null, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
