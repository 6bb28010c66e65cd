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
            OAuth2TokenManager.CreateManagerforApplication(null);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Box の認証情報はサービスから ConfigurationNotify で受け取る
            using (new CommClient(null, null, null, OnConfigurationNotify, null, null, null))
            using (var form = new CloudSettingForm(null))
            {
                CommClient.SendCommand(new GetConfigurationCmd());
                form.ShowDialog();
            }
        }

        private static void OnConfigurationNotify(object sender, ConfigurationNotifyEventArgs e)
        {
            BoxAccount.ClientID = e.Configuration.Box_ClientID;
            BoxAccount.ClientSecret = e.Configuration.Box_ClientSecret;
        }
    }
}
