/*
 * Starts the account settings screen. It first loads the settings and registers a callback that
 * reports token changes to the service. It then opens a connection to the service, whose
 * configuration notification supplies the Box client ID and secret. Finally it asks for that
 * configuration and shows the settings form modally. The connection is disposed only after the
 * form closes.
 */
using System;
using System.Windows.Forms;
using CalmeLix;

namespace MiveLor
{
    static class Program
    {
        /// <summary>
        /// アカウント設定画面の起動
        /// </summary>
        [STAThread]
        static void Main()
        {
            Config.LoadSettings();
            OAuth2TokenManager.CreateManagerforApplication(OnTokenInfoUpdate);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Box の認証情報はサービスから ConfigurationNotify で受け取る
            using (new CommClient(null, null, null, OnConfigurationNotify, null, null, null))
            using (var form = new CloudSettingForm(null))
            {
                // The request is sent before the dialog opens. The reply is handled by
                // OnConfigurationNotify rather than returned here.
                CommClient.SendCommand(new GetConfigurationCmd());
                form.ShowDialog();
            }
        }

        /// <summary>
        /// トークン情報の変更をサービスに通知 (サービスがレジストリに保存する)
        /// </summary>
        private static void OnTokenInfoUpdate(object sender, TokenInfoUpdateEventArgs e)
        {
            // Only the Guid of the updated token is sent; the token values themselves do not
            // travel in this command.
            CommClient.SendCommand(new TokenUpdateNotifyCmd(e.Guid));
        }

        private static void OnConfigurationNotify(object sender, ConfigurationNotifyEventArgs e)
        {
            BoxAccount.ClientID = e.Configuration.Box_ClientID;
            BoxAccount.ClientSecret = e.Configuration.Box_ClientSecret;
        }
    }
}
