/*
 * Implements the Box account settings panel: backup direction, priority, OAuth2 authentication,
 * connection test and target folder selection. Either SetAccountData overload restores a token
 * from OAuth2TokenManager by Guid and restores the saved extended settings into the radio buttons
 * and folder box. The authentication button stores a new token, and the connection test logs in
 * through CurrentAccount.LoginUI, keeping the result in LoginObj. OnChangeStatus turns
 * Box_TokenInfo, IsAccountTestPassed, LoginObj and the folder text into button states, labels and
 * the owner's OK button. OnChangeStatus reads Box_TokenInfo.Token, so a token info must be
 * assigned before it runs. ConfirmAccountSetting writes the choices back into CurrentAccount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Newtonsoft.Json;

using CalmeLix;

namespace MiveLor
{
    public partial class AccountSettingBoxControl : AccountSettingControlBase
    {
        /// <summary>
        /// Login session returned by LoginUI; null means no successful login in this control. It is
        /// handed to the folder dialog and to Logout.
        /// </summary>
        private object LoginObj;
        /// <summary>
        /// Replaced by SetAccountData, token refresh events, authentication and FixOAuth2Token.
        /// </summary>
        private OAuth2TokenInfo Box_TokenInfo { get; set; }

        /// <summary>
        /// Checking Upload after InitializeComponent fires RadioButtonUpload_CheckedChanged, so NAS
        /// priority starts selected and the priority panel starts disabled.
        /// </summary>
        public AccountSettingBoxControl()
        {
            CurrentAccount = new BoxAccount();
            CurrentAccount.OnRefreshAccountInfo += OnRefreshAccountInfoHandler;
            InitializeComponent();
            radioButtonUpload.Checked = true;
        }

        private void AccountSettingBoxControl_Load(object sender, EventArgs e)
        {
            // Created only to read TargetNameTitle for the target label.
            var titleAccount = new BoxAccount();
            // Replaces the designer captions with each enum value's DisplayName.
            radioButtonUpload.Text = BackupDirection.Upload.DisplayName();
            radioButtonDownload.Text = BackupDirection.Download.DisplayName();
            radioButtonTowwaySync.Text = BackupDirection.TowwaySync.DisplayName();
            labelAccountTarget.Text = titleAccount.TargetNameTitle;
        }

        // Override AccountSettingControlBase
        public override void SetAccountData(IAccount account)
        {
            if (account != null)
            {
                CurrentAccount = Account.CopyAccount(account);
                // The constructor's subscription was on the replaced account, so the handler is
                // attached again to the new CurrentAccount.
                CurrentAccount.OnRefreshAccountInfo += OnRefreshAccountInfoHandler;
                BoxSettingToControll(account.ExtData);
                textBoxFolderName.Text = account.TargetName;
                // A saved account counts as tested. LoginObj stays null, so OnChangeStatus keeps
                // folder selection disabled until a connection test is run.
                IsAccountTestPassed = true;
                // Stays empty unless the account has a TokenGuid and the manager returns an entry
                // for it.
                Box_TokenInfo = new OAuth2TokenInfo();
                Guid? Uuid = ((BoxAccount)CurrentAccount).TokenGuid;
                if (Uuid != null)
                {
                    OAuth2Token? value = OAuth2TokenManager.GetEntry((Guid)Uuid, false);
                    if (value != null)
                    {
                        Box_TokenInfo = new OAuth2TokenInfo((Guid)Uuid, (OAuth2Token)value);
                    }
                }
            }
        }

        private void OnRefreshAccountInfoHandler(object sender, RefreshAccountInfoEventArgs param)
        {
            Functions.DebugLog(string.Format("OnRefreshAccountInfoHandler Guid : {0}",
                param.TokenInfo.Guid));

            // Keeps the control's token in step with the one the account refreshed.
            Box_TokenInfo = param.TokenInfo;
        }

        // Override AccountSettingControlBase
        public override void OnChangeStatus()
        {
            bool Authentication;


            Authentication = Box_TokenInfo.Token.IsReady;

            labelAuthentication.Visible = ! Authentication;

            if (Authentication == true)
            {
                buttonAccountTest.Enabled = true;
                // 接続テストが終わっている場合
                if (IsAccountTestPassed == true)
                {
                    labelAccountTest.Text = "接続テスト済みです";
                    labelAccountTest.ForeColor = Color.Green;
                }
                else
                {
                    // Resetting the local flag makes the folder block below treat an untested
                    // login as unauthenticated. Example: token ready but test not passed gives an
                    // enabled test button, a red prompt, a disabled folder button with empty text,
                    // and a disabled OK button.
                    Authentication = false;
                    labelAccountTest.Text = "接続テストを行ってください";
                    labelAccountTest.ForeColor = Color.Red;
                }
                labelAccountTest.Visible = true;
            }
            else
            {
                buttonAccountTest.Enabled = false;
                labelAccountTest.Visible = false;
            }

            if (Authentication == true)
            {
                // フォルダー選択
                if (LoginObj != null)
                {
                    buttonSelectFolder.Enabled = true;
                    // The red prompt appears only while no folder has been chosen.
                    labelSelectFolder.Text = (textBoxFolderName.Text.Length == 0 ? "バックアップ先フォルダーを選択してください" : "");
                    labelSelectFolder.ForeColor = Color.Red;
                }
                else
                {
                    buttonSelectFolder.Enabled = false;
                    labelSelectFolder.Text = "フォルダーを選択するには接続テストを行ってください";
                    labelSelectFolder.ForeColor = Color.Green;
                }
            }
            else
            {
                buttonSelectFolder.Enabled = false;
                labelSelectFolder.Text = "";
            }

            // OK depends only on the test flag and a non-empty folder name, not on the current
            // token state.
            Owner.EnableOKButton = (IsAccountTestPassed == true && textBoxFolderName.Text.Length > 0);
        }

        /// <summary>
        /// Unlike the IAccount overload, this runs a connection test right away, so LoginObj can be
        /// set and folder selection enabled.
        /// </summary>
        public override void SetAccountData(AccountData ad)
        {
            // Account base data setting
            Box_TokenInfo = new OAuth2TokenInfo();
            Guid? Uuid = ad.GetGuid();
            if (Uuid != null)
            {
                OAuth2Token? value = OAuth2TokenManager.GetEntry((Guid)Uuid, false);
                if (value != null)
                {
                    Box_TokenInfo = new OAuth2TokenInfo((Guid)Uuid, (OAuth2Token)value);
                }
            }

            BoxSettingToControll(ad.GetExtData());
            DoConnectionTest();
        }

        /// <summary>
        /// Missing keys leave their strings null, and Enum.Parse then throws into the catch, which
        /// falls back to Upload.
        /// </summary>
        private void BoxSettingToControll(string extdata)
        {
            // Setting to dictionaly
            var Dict = Account.ParseExtData(extdata);
            Dict.TryGetValue("Direction", out string stringDirection);
            Dict.TryGetValue("Priority", out string stringPriority);
            Dict.TryGetValue("FolderName", out string stringFolderName);
            try
            {
                // Set before parsing, so the folder name survives even when the direction cannot
                // be parsed.
                textBoxFolderName.Text = stringFolderName;
                // Parsing ignores case, so "download" gives BackupDirection.Download.
                BackupDirection Direction
                    = (BackupDirection)Enum.Parse(typeof(BackupDirection), stringDirection, true);
                switch (Direction)
                {
                    case BackupDirection.Upload:
                        {
                            radioButtonUpload.Checked = true;
                            break;
                        }
                    case BackupDirection.Download:
                        {
                            radioButtonDownload.Checked = true;
                            break;
                        }
                    case BackupDirection.TowwaySync:
                        {
                            radioButtonTowwaySync.Checked = true;
                            // If the priority is missing or invalid, the exception reaches the
                            // catch after TowwaySync is checked, and checking Upload switches the
                            // entry back to upload.
                            BackupDirPriority Priority
                            = (BackupDirPriority)Enum.Parse(typeof(BackupDirPriority), stringPriority, true);
                            // Any parsed priority other than Cloud counts as NAS
                            // priority.
                            radioButtonPriorityNAS.Checked = Priority != BackupDirPriority.Cloud;
                            radioButtonPriorityCloud.Checked = Priority == BackupDirPriority.Cloud;
                            break;
                        }
                    default:
                        {
                            radioButtonUpload.Checked = true;
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // 値が取れなかったらデフォルトにする
                radioButtonUpload.Checked = true;
            }
        }

        // ラジオボタンアップロードチェンジイベント
        private void RadioButtonUpload_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton.Checked == true)
            {
                // Upload always uses NAS priority, so the choice is forced and locked.
                radioButtonPriorityNAS.Checked = true;
                flowLayoutPanelPriority.Enabled = false;
            }
        }

        // ラジオボタンダウンロードチェンジイベント
        private void RadioButtonDownload_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton.Checked == true)
            {
                // Download always uses Cloud priority, forced and locked the same way.
                radioButtonPriorityCloud.Checked = true;
                flowLayoutPanelPriority.Enabled = false;
            }
        }

        // 双方向ラジオボタンチェンジイベント
        private void RadioButtonTowwaySync_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton.Checked == true)
            {
                // Two-way sync keeps whatever priority is currently checked and lets the user
                // change it.
                flowLayoutPanelPriority.Enabled = true;
            }
        }

        // ボタンアカウント認証クリックイベント
        private void ButtonAuthentication_Click(object sender, EventArgs e)
        {
            // OAuth
            if (String.IsNullOrEmpty(BoxAccount.ClientID) || String.IsNullOrEmpty(BoxAccount.ClientSecret))
            {
                // Without client credentials the OAuth form is never opened.
                MessageBox.Show("アカウント認証に必要な情報がありません。", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            using var oauth2Form = new BoxOAuth2Form(BoxAccount.ClientID, BoxAccount.ClientSecret);
            if (oauth2Form.ShowDialog() == DialogResult.OK)
            {
                // The new token is registered as a temporary entry. The old test result and any
                // login no longer apply, so the flag is cleared and the session is logged out,
                // forcing a new test.
                Box_TokenInfo = OAuth2TokenManager.TemporaryEntry(new OAuth2Token(oauth2Form.Session.AccessToken,
                    oauth2Form.Session.RefreshToken, null, null));
                IsAccountTestPassed = false;
                if (LoginObj != null)
                {
                    CurrentAccount.Logout(ref LoginObj);
                }
            }
            // Runs even when the dialog was cancelled, so the labels always match the current
            // state.
            OnChangeStatus();
        }

        // ボタン接続テストクリックイベント
        private void ButtonAccountTest_Click(object sender, EventArgs e)
        {
            DoConnectionTest();
        }

        private void DoConnectionTest()
        {
            ((BoxAccount)CurrentAccount).TokenGuid = Box_TokenInfo.Guid;
            labelAccountTest.Text = "接続テスト中です";
            labelAccountTest.ForeColor = Color.Blue;
            // Repaints the "testing" label immediately, because LoginUI runs synchronously and
            // blocks painting until it returns.
            flowLayoutPanelAccountTest.Update();

            // カーソルを砂時計に変更
            var CurrentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            LoginObj = CurrentAccount.LoginUI(null);
            // カーソルのモードを元に戻す
            Cursor.Current = CurrentCursor;

            IsAccountTestPassed = (LoginObj != null);
            if (LoginObj != null)
            {
                // ログイン成功
                OnChangeStatus();
            }
            else
            {
                // ログイン失敗
                OnChangeStatus();
                // The error box is shown only when the account reported a message. Otherwise the
                // failure shows only in the labels.
                if (CurrentAccount.LastErrorMessage != null)
                {
                    MessageBox.Show("接続テストに失敗しました。" + "\n"
                        + "エラー内容：" + CurrentAccount.LastErrorMessage,
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        // ボタンフォルダー選択クリックイベント
        private void ButtonSelectFolder_Click(object sender, EventArgs e)
        {
            // Receives the live login session and the current folder as the starting selection.
            using var selectFolderForm = new BoxSelectFolderForm(LoginObj, textBoxFolderName.Text);
            if (selectFolderForm.ShowDialog(this) == DialogResult.OK)
            {
                textBoxFolderName.Text = selectFolderForm.SelectFolder;
                OnChangeStatus();
            }
        }

        public void FixOAuth2Token()
        {
            // The returned info replaces the current one, and its Guid is written back to the
            // account.
            Box_TokenInfo = OAuth2TokenManager.UpdateEntry(Box_TokenInfo.Guid, Box_TokenInfo.Token, true);
            ((BoxAccount)CurrentAccount).TokenGuid = Box_TokenInfo.Guid;
        }

        /// <summary>
        /// Upload and Download ignore the priority radios and save NAS and Cloud. If no direction
        /// is checked, the Upload/NAS defaults are saved.
        /// </summary>
        public override IAccount ConfirmAccountSetting()
        {
            var Direction = BackupDirection.Upload;
            var Priority = BackupDirPriority.NAS;

            ((BoxAccount)CurrentAccount).TokenGuid = Box_TokenInfo.Guid;
            if (radioButtonUpload.Checked == true)
            {
                Direction = BackupDirection.Upload;
                Priority = BackupDirPriority.NAS;
            }
            else if (radioButtonDownload.Checked == true)
            {
                Direction = BackupDirection.Download;
                Priority = BackupDirPriority.Cloud;
            }
            else if (radioButtonTowwaySync.Checked == true)
            {
                Direction = BackupDirection.TowwaySync;
                Priority =
                      radioButtonPriorityNAS.Checked == true
                    ? BackupDirPriority.NAS
                    : BackupDirPriority.Cloud;
            }
            ((BoxAccount)CurrentAccount).SetExtData(
                Direction, Priority, textBoxFolderName.Text);
            // The chosen folder name doubles as the account's displayed target.
            CurrentAccount.TargetName = textBoxFolderName.Text;

            return CurrentAccount;
        }
    }
}
