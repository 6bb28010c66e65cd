/*
 * Hosts a generic account editor in which ID and Key edits invalidate any earlier connection test,
 * a test logs in once through a new AccountClass instance to fill the Target list, and the owner's
 * OK button follows the test result. TextChanged handlers funnel into OnChangeStatus, which
 * recomputes the test button, the status label and Owner.EnableOKButton from IsAccountTestPassed
 * and the current texts. ConfirmAccountSetting copies the fields into CurrentAccount and creates a
 * target only when the typed name is not in the listed names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CalmeLix;
using static CalmeLix.Logging;

namespace MiveLor
{
    public partial class AccountSettingBasicControl<AccountClass> : AccountSettingControlBase where AccountClass : IAccount, new()
    {
        public AccountSettingBasicControl()
        {
            // CurrentAccount exists before InitializeComponent, so later handlers never see it
            // unset.
            CurrentAccount = new AccountClass();
            CurrentAccount.RootPrifix = Config.RootNamePrifix;

            InitializeComponent();
        }

        /// <summary>
        /// 表示時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccountSettingBasicControl_Load(object sender, EventArgs e)
        {
            // A separate throwaway instance supplies titles and length limits; CurrentAccount is
            // left untouched here.
            AccountClass ac = new AccountClass();
            ac.RootPrifix = Config.RootNamePrifix;

            // textBoxの初期化
            labelAccountID.Text = ac.IDTitle;
            labelAccountKey.Text = ac.KeyTitle;
            labelAccountTarget.Text = ac.TargetNameTitle;
            textBoxAccountID.MaxLength = ac.IDMaxLength;
            textBoxAccountKey.MaxLength = ac.KeyMaxLength;
            if (!DesignMode)
            {
                // Listed names have the prefix stripped, so the limit excludes it: a
                // TargetNameMaxLength of 20 with a 4-character prefix gives 16. This is skipped in
                // the designer.
                comboBoxAccountTarget.MaxLength = ac.TargetNameMaxLength - Config.RootNamePrifix.Length;
            }
            // The Target list stays disabled until a connection test succeeds.
            comboBoxAccountTarget.Enabled = false;
        }

        /// <summary>
        /// 情報をコントロールにセットする
        /// </summary>
        /// <param name="account"></param>
        public override void SetAccountData(IAccount account)
        {
            // A null account leaves the control unchanged.
            if (account != null)
            {
                CurrentAccount = Account.CopyAccount(account);
                // Setting these texts fires TextChanged, which resets the test flag and clears and
                // disables the list, so the flag is set to true only after them.
                textBoxAccountID.Text = CurrentAccount.ID;
                textBoxAccountKey.Text = CurrentAccount.Key;
                comboBoxAccountTarget.Text = CurrentAccount.TargetName;
                IsAccountTestPassed = true;
            }
        }

        /// <summary>
        /// 状態の変更をオーナに通知する
        /// </summary>
        public override void OnChangeStatus()
        {
            // Testing needs both ID and Key to be non-empty; the status label is hidden whenever
            // the button is disabled.
            buttonAccountTest.Enabled = textBoxAccountID.Text.Length > 0 && textBoxAccountKey.Text.Length > 0;
            labelAccountTest.Visible = buttonAccountTest.Enabled;
            if (IsAccountTestPassed)
            {
                labelAccountTest.Text = "接続テスト済みです";
                labelAccountTest.ForeColor = Color.Green;
            }
            else
            {
                labelAccountTest.Text = "接続テストを行ってください";
                labelAccountTest.ForeColor = Color.Red;
            }

            // OK requires both a passed test and a non-empty target name.
            Owner.EnableOKButton = IsAccountTestPassed && comboBoxAccountTarget.Text.Length > 0;
        }

        /// <summary>
        /// 接続情報のコントロールへの設定
        /// </summary>
        /// <param name="ad"></param>
        public override void SetAccountData(AccountData ad)
        {
            // These assignments reset the test state through TextChanged before the test runs
            // straight away.
            textBoxAccountID.Text = ad.GetID();
            textBoxAccountKey.Text = ad.GetKey();
            DoConnectionTest();
        }

        /// <summary>
        /// テキストボックスの文字が変更時
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            // Any ID or Key edit discards the earlier test and its target list.
            IsAccountTestPassed = false;
            comboBoxAccountTarget.Enabled = false;
            comboBoxAccountTarget.Items.Clear();
            OnChangeStatus();
        }

        /// <summary>
        /// ComboBoxAccountTargetの文字が変更時
        /// </summary>
        private void ComboBoxAccountTarget_TextChanged(object sender, EventArgs e)
        {
            OnChangeStatus();
        }

        /// <summary>
        /// 接続テストが押された
        /// </summary>
        private void ButtonAccountTest_Click(object sender, EventArgs e)
        {
            DoConnectionTest();
        }

        private void DoConnectionTest()
        {
            // The login uses the current box texts, not values from the last test.
            CurrentAccount.ID = textBoxAccountID.Text;
            CurrentAccount.Key = textBoxAccountKey.Text;

            // 接続テスト
            labelAccountTest.Text = "接続テスト中です";
            labelAccountTest.ForeColor = Color.Blue;
            // Update repaints at once, because the synchronous login below keeps the label from
            // being redrawn until it returns.
            flowLayoutPanelAccountTest.Update();
            comboBoxAccountTarget.Items.Clear();

            // 接続テストを行う
            Cursor c = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            List<string> targetNames = new List<string>();
            // A non-null session means success; LoginUI fills targetNames as it runs.
            object o = CurrentAccount.LoginUI(targetNames);
            Cursor.Current = c;
            IsAccountTestPassed = (o != null);
            if (o != null)
            {
                // The session is only a probe and is closed straight away.
                CurrentAccount.Logout(ref o);
                comboBoxAccountTarget.Enabled = true;
                foreach (string s in targetNames)
                {
                    // The root prefix is removed for display: with prefix "X_", "X_Mail" shows as
                    // "Mail".
                    comboBoxAccountTarget.Items.Add(s.Substring(CurrentAccount.RootPrifix.Length));
                }

                OnChangeStatus();
            }
            else
            {
                comboBoxAccountTarget.Enabled = false;
                OnChangeStatus();

                // エラー表示
                if (CurrentAccount.LastErrorMessage != null)
                {
                    MessageBox.Show("接続テストに失敗しました。\nエラー内容：" + CurrentAccount.LastErrorMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// 設定の情報から接続先オブジェクトを作る
        /// </summary>
        /// <returns></returns>
        public override IAccount ConfirmAccountSetting()
        {
            CurrentAccount.ID = textBoxAccountID.Text;
            CurrentAccount.Key = textBoxAccountKey.Text;
            CurrentAccount.TargetName = comboBoxAccountTarget.Text;
            // A target is created only after a successful test in this session, because the list
            // is enabled only then.
            if (comboBoxAccountTarget.Enabled)
            {
                // フォルダ一覧に存在しない場合は作成する
                bool createTarget = true;
                // Matching follows the account's case rule: case-insensitive comparison here,
                // exact IndexOf otherwise.
                if (CurrentAccount.IsIgnoreCase)
                {
                    foreach (object o in comboBoxAccountTarget.Items)
                    {
                        if (string.Compare((string)o, comboBoxAccountTarget.Text, true) == 0)
                        {
                            createTarget = false;
                            break;
                        }
                    }
                }
                else
                {
                    createTarget = comboBoxAccountTarget.Items.IndexOf(comboBoxAccountTarget.Text) == -1;
                }

                if (createTarget)
                {
                    CreateBackupTarget();
                }
            }

            return CurrentAccount;
        }
    }
}
