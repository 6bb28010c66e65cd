/*
 * Shows Box's authorization address, built from the client ID and secret, then exchanges the code
 * the user pastes back for an OAuthSession. Success sets Session and closes the dialog with OK;
 * any failure logs the error, shows a warning and keeps the dialog open.
 */
using System;
using System.Windows.Forms;
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Converter;
using Box.V2.Request;
using Box.V2.Services;
using CalmeLix;

namespace MiveLor
{
    /// <summary>
    /// Box のアカウント認証
    /// 認証用アドレスで許可した後の認証コードをセッションに交換する
    /// </summary>
    public partial class BoxOAuth2Form : Form
    {
        private readonly BoxConfig Config;

        /// <summary>
        /// 認証で得たセッション
        /// </summary>
        public OAuthSession Session { get; private set; }

        public BoxOAuth2Form(string clientID, string clientSecret)
        {
            InitializeComponent();
            Config = new BoxConfig(clientID, clientSecret, new Uri("http://localhost"));
            textBoxAddress.Text = Config.AuthCodeUri.ToString();
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            try
            {
                var auth = new AuthRepository(Config, new BoxService(new HttpRequestHandler()), new BoxJsonConverter());
                // Result blocks the UI thread during the exchange and wraps failures in
                // AggregateException, which is why the warning uses InnerException.
                Session = auth.AuthenticateAsync(textBoxCode.Text.Trim()).Result;
                // buttonOK has no DialogResult of its own, so the dialog closes only here.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                BoxAccount.ExceptionDump("BoxOAuth2Form.ButtonOK_Click", ex);
                MessageBox.Show("アカウント認証に失敗しました。\nエラー内容：" + (ex.InnerException ?? ex).Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
