/*
 * Shows a dialog where the user picks a backup target type (Amazon S3, Microsoft Azure, Box or
 * local) and edits its account settings, optionally saving them under a name in the user settings'
 * AccountDataList. The constructor builds one settings control per type, keys them in
 * AccountSettingCtrls and shows the one for the passed account's type. Each radio button carries
 * its AccountTypes in Tag; checking one hides the current control and activates the new one, while
 * choosing a saved name in the combo box loads its data and re-checks the matching radio. Name
 * validation waits for IsFormLoadComp, which is set on the first Activated event. OK asks the
 * current control for a confirmed account in ResultTarget, stores it under the name, and uses
 * IsCloseOK so FormClosing can keep the dialog open when something fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalmeLix;
using System.IO;

namespace MiveLor
{
    public partial class CloudSettingForm : Form
    {

        // 各アカウント設定用のユーザーコントロール
        private AccountSettingBasicControl<AmazonS3Account> accountSettingAmazonS3Control;
        private AccountSettingBasicControl<MSAzureAccount> accountSettingMSAzureControl;
        private AccountSettingLocalPCControl accountSettingLocalPCControl;
        private AccountSettingBoxControl accountSettingBoxControl;

        /// <summary>
        /// 設定されたバックアップ先を取得します。
        /// </summary>
        /// <remarks>
        /// アカウント設定が保存されていない(例えば、アカウントIDは指定されているが対応するKeyが入力されていない状態(必要になればプロキシ認証の設定も)でOKボタンが押された)場合、
        /// 設定はこのプロパティには取得されずに、コントロールの入力状態のみを保持したまま画面が閉じられる。
        /// よって、ResultTargetの値を参照する場合、DialogResultのOKを確認するのと同時に、null以外であることを確認する必要がある。
        /// </remarks>
        public IAccount ResultTarget { get; private set; }

        /// <summary>
        /// フォームに表示された時のアカウント設定
        /// </summary>
        public IAccount OriginalAccount { get; private set; }

        /// <summary>
        /// 設定画面のロードが完了したか
        /// </summary>
        /// <remarks>
        /// コンボボックスやラジオボタン選択のイベントのハンドラがロード中に呼ばれないように
        /// するために使用する
        /// </remarks>
        private bool IsFormLoadComp { get; set; }

        /// <summary>
        /// 現在のアカウントタイプ
        /// </summary>
        private AccountTypes CurrentAccountType { get; set; }

        /// <summary>
        /// Maps each account type to its settings control, indexed by CurrentAccountType; every
        /// type a radio button can select needs an entry here or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<AccountTypes, AccountSettingControlBase> AccountSettingCtrls = new Dictionary<AccountTypes, AccountSettingControlBase>();

        /// <summary>
        /// フォームを閉じてよいか(OKボタン処理の中断時にfalse)
        /// </summary>
        private bool IsCloseOK { get; set; } = true;

        /// <summary>
        /// When account is null, CurrentAccountType keeps the default value of AccountTypes, so
        /// that type's control is the one shown.
        /// </summary>
        public CloudSettingForm(IAccount account)
        {
            InitializeComponent();

            accountSettingAmazonS3Control = new AccountSettingBasicControl<AmazonS3Account>();
            accountSettingMSAzureControl = new AccountSettingBasicControl<MSAzureAccount>();
            accountSettingBoxControl = new AccountSettingBoxControl();
            accountSettingLocalPCControl = new AccountSettingLocalPCControl();

            // All four controls share one panel, so Visible decides which one the user sees.
            panelAccountControl.Controls.Add(accountSettingAmazonS3Control);
            panelAccountControl.Controls.Add(accountSettingMSAzureControl);
            panelAccountControl.Controls.Add(accountSettingBoxControl);
            panelAccountControl.Controls.Add(accountSettingLocalPCControl);

            // Each control is handed this form before being registered, so it can reach the form's
            // public members such as EnableOKButton.
            accountSettingAmazonS3Control.Init(this);
            accountSettingMSAzureControl.Init(this);
            accountSettingLocalPCControl.Init(this);
            accountSettingBoxControl.Init(this);

            AccountSettingCtrls.Add(AccountTypes.AmazonS3, accountSettingAmazonS3Control);
            AccountSettingCtrls.Add(AccountTypes.MSAzure, accountSettingMSAzureControl);
            AccountSettingCtrls.Add(AccountTypes.LocalPC, accountSettingLocalPCControl);
            AccountSettingCtrls.Add(AccountTypes.Box, accountSettingBoxControl);

            // 引数から値を取得し、初期化する
            OriginalAccount = account;
            if (account != null)
            {
                CurrentAccountType = account.Type;
                AccountSettingCtrls[CurrentAccountType].SetAccountData(account);
                // The saved entry that IsSameAccount matches supplies the name for the combo box.
                // The null-conditional is needed because the list may not exist yet, since Load
                // creates it later. With no match the name stays empty.
                var ad = Properties.Settings.Default.AccountDataList?.FirstOrDefault(x => x.IsSameAccount(account));
                if (ad != null)
                {
                    comboBoxAccountName.Text = ad.Name;
                }
            }
            AccountSettingCtrls[CurrentAccountType].Visible = true;
        }

        // 描画のちらつきを抑えるためのフラグ(WS_EX_COMPOSITED)
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams param = base.CreateParams;
                param.ExStyle |= 0x02000000;
                return param;
            }
        }

        private void CloudSettingForm_Load(object sender, EventArgs e)
        {
            // Caps the account name at 100 typed characters.
            comboBoxAccountName.MaxLength = 100;
            // Starts disabled; SetButtonStatus enables it once the name equals a saved entry.
            buttonAccountDelete.Enabled = false;

            if (Properties.Settings.Default.AccountDataList != null)
            {
                foreach (var account in Properties.Settings.Default.AccountDataList)
                {
                    comboBoxAccountName.Items.Add(account.Name);
                }
            }
            else
            {
                // Creating an empty list here lets SetButtonStatus, the combo and delete handlers
                // and OK use the list without null checks. The list is only persisted when Save is
                // called.
                Properties.Settings.Default.AccountDataList = new System.Collections.Generic.List<AccountData>();
            }

            // Tags must be set before the Checked assignments below, because checking a radio
            // raises CheckedChanged, which unboxes Tag as AccountTypes.
            radioButtonAmazonS3.Tag = AccountTypes.AmazonS3;
            radioButtonMicrosoftAzure.Tag = AccountTypes.MSAzure;
            radioButtonBox.Tag = AccountTypes.Box;
            radioButtonLocalPC.Tag = AccountTypes.LocalPC;
            // Setting the matching radio to true raises CheckedChanged, which hides the current
            // control and calls OnActivate on the control of that same type. This runs before
            // IsFormLoadComp is set, and that handler does not check the flag.
            radioButtonAmazonS3.Checked = CurrentAccountType == AccountTypes.AmazonS3;
            radioButtonMicrosoftAzure.Checked = CurrentAccountType == AccountTypes.MSAzure;
            radioButtonBox.Checked = CurrentAccountType == AccountTypes.Box;
            radioButtonLocalPC.Checked = CurrentAccountType == AccountTypes.LocalPC;
        }

        private void CloudSettingForm_Activated(object sender, EventArgs e)
        {
            // Activated時はModalでFormLoad完了前後に2度呼ばれるため、初回のみ処理を実施
            if (!IsFormLoadComp)
            {
                IsFormLoadComp = true;
                // This is the first real run of SetButtonStatus, since it returns early until
                // IsFormLoadComp is true.
                SetButtonStatus();
                if (buttonOK.Enabled)
                {
                    //最初にフォーカスをOKボタンに移動させる
                    ActiveControl = buttonOK;
                }
            }
        }

        /// <summary>
        /// サブコントロールからOKボタンの有効状態を設定する
        /// </summary>
        /// <remarks>
        /// アカウント名が正しくない場合は、指定値に関わらずOKボタンは無効になる
        /// </remarks>
        public bool EnableOKButton
        {
            set
            {
                // IsAccountNameOK is only recomputed in SetButtonStatus, so this uses the result
                // of the last name check. Before the first check it is false, and OK stays
                // disabled whatever value a control passes.
                buttonOK.Enabled = IsAccountNameOK && value;
            }
        }

        /// <summary>
        /// アカウント名が正しいか
        /// </summary>
        private bool IsAccountNameOK { get; set; }

        /// <summary>
        /// ボタンの状態の制御を行う
        /// </summary>
        private void SetButtonStatus()
        {
            // フォームロード完了前は以下のチェックを行なわない。
            // 内部でEnableOKButton⇒SetButtonの流れになるケースがある
            if (!IsFormLoadComp)
            {
                return;
            }

            string accountName = comboBoxAccountName.Text;
            var invalidChars = Path.GetInvalidFileNameChars();
            // Names are checked against the file-name invalid characters, so "a/b" or "x:y" fail.
            // An empty name passes, because IndexOfAny on an empty string returns -1.
            IsAccountNameOK = accountName.IndexOfAny(invalidChars) == -1;    // 使用出来ない文字の検索

            if (IsAccountNameOK)
            {
                // アカウント名のエラー表示は無し
                labelAccountError.Text = "";

                // 既存のアカウント名と一致する場合は削除可能にする
                var ad = Properties.Settings.Default.AccountDataList.FirstOrDefault(x => x.Name == accountName);
                // The match is exact string equality on Name, so "Backup" and "backup" count as
                // different entries.
                if (ad != null)
                {
                    buttonAccountDelete.Enabled = true;
                }
                else
                {
                    // 新規項目の場合はオフ
                    buttonAccountDelete.Enabled = false;
                }
            }
            else
            {
                // アカウント名に使用出来ない文字列が含まれている
                labelAccountError.Text = "使用禁止文字が含まれています";
                buttonAccountDelete.Enabled = false;
            }

            // Lets the active control re-evaluate its own state; this may set EnableOKButton,
            // which is then combined with the name result computed above.
            AccountSettingCtrls[CurrentAccountType].OnChangeStatus();
        }

        private void CloudSettingForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // IsCloseOK acts as a one-shot veto. buttonOK has DialogResult.OK, so the form closes
            // after its Click handler unless that handler set the flag false. Resetting the flag
            // to true lets the next close, such as Cancel, go through.
            e.Cancel = !IsCloseOK;
            IsCloseOK = true;
        }

        private void comboBoxAccountName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // フォームロード完了前はこのイベントは処理しない
            // フォーム初期化の値⇒フォームコードからの呼び出しで、変更が発生してしまうため
            if (!IsFormLoadComp)
            {
                return;
            }
            ComboBox cb = (ComboBox)sender;
            // FirstOrDefault takes the first entry with this name, so duplicate names resolve to
            // the earliest one.
            var account = Properties.Settings.Default.AccountDataList.FirstOrDefault(x => x.Name == cb.Text);
            if (account != null)
            {
                // Data is loaded into the type's control before the radio switch, so the control
                // already holds it when OnActivate runs.
                AccountSettingCtrls[account.Type].SetAccountData(account);
                if (account.Type == AccountTypes.AmazonS3)
                {
                    // Unchecking first forces a CheckedChanged with Checked true even when this
                    // radio was already selected, so OnActivate runs again for the reloaded data.
                    // The false step's event is ignored by the handler.
                    radioButtonAmazonS3.Checked = false;
                    radioButtonAmazonS3.Checked = true;
                }
                else if (account.Type == AccountTypes.MSAzure)
                {
                    radioButtonMicrosoftAzure.Checked = false;
                    radioButtonMicrosoftAzure.Checked = true;
                }
                else if (account.Type == AccountTypes.Box)
                {
                    radioButtonBox.Checked = false;
                    radioButtonBox.Checked = true;
                }
                else if (account.Type == AccountTypes.LocalPC)
                {
                    radioButtonLocalPC.Checked = false;
                    radioButtonLocalPC.Checked = true;
                }
            }
        }

        private void comboBoxAccountName_TextChanged(object sender, EventArgs e)
        {
            // TextChanged fires both on typing and on picking an item, so validation covers both
            // paths.
            SetButtonStatus();
        }

        private void buttonAccountDelete_Click(object sender, EventArgs e)
        {
            // 確認
            if (MessageBox.Show("選択しているアカウント情報を削除しますか？", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                // ユーザー設定からの削除
                int index = Properties.Settings.Default.AccountDataList.FindIndex(x => x.Name == comboBoxAccountName.Text);
                if (index != -1)
                {
                    // 一覧のコンボボックスからも削除
                    comboBoxAccountName.Items.Remove(comboBoxAccountName.Text);
                    // 削除
                    Properties.Settings.Default.AccountDataList.RemoveAt(index);
                    // Saved at once, so the deletion stays even if the dialog is then cancelled.
                    Properties.Settings.Default.Save();
                    // Disabled because the typed name no longer matches a saved entry.
                    buttonAccountDelete.Enabled = false;
                }
            }
        }

        private void radioButtonTargetAccount_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChangedは、別のRadioButtonを選択する場合Uncheckedになったりと
            // 同じイベントが選択したラジオボタンの数分呼び出される。１回Check ONになった場合にのみ実施するようにする
            if (((RadioButton)sender).Checked)
            {
                // Only the outgoing control is hidden here; the incoming one is handled by its
                // OnActivate.
                AccountSettingCtrls[CurrentAccountType].Visible = false;
                CurrentAccountType = (AccountTypes)((RadioButton)sender).Tag;
                AccountSettingCtrls[CurrentAccountType].OnActivate();
            }
        }


        /// <summary>
        /// 確定ボタン
        /// </summary>
        /// <remarks>
        /// 設定(アカウント情報)を取得し、アカウント名が指定されていればユーザー設定に保存する
        /// </remarks>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // For Box, the saved entry keeps ID and ExtData with an empty Key. For all other types
            // it keeps ID and Key with an empty ExtData.
            void SetAccountData(AccountData accountData)
            {
                if (ResultTarget.Type == AccountTypes.Box)
                {
                    accountData.SetID(ResultTarget.ID);
                    accountData.SetKey("");
                    accountData.SetExtData(ResultTarget.ExtData);
                }
                else
                {
                    accountData.SetID(ResultTarget.ID);
                    accountData.SetKey(ResultTarget.Key);
                    accountData.SetExtData("");
                }
            }

            // Per the remarks, ConfirmAccountSetting may return null; invalid input that makes it
            // throw lands in the catch below.
            try
            {
                //setting情報の取得
                ResultTarget = AccountSettingCtrls[CurrentAccountType].ConfirmAccountSetting();

                // アカウント名が指定されている場合はユーザー設定に保存 (設定が取得できなかった場合は保存しない)
                if (comboBoxAccountName.Text.Length > 0 && ResultTarget != null)
                {
                    bool changeableFlg = true;
                    var ad = Properties.Settings.Default.AccountDataList.FirstOrDefault(x =>x.Name == comboBoxAccountName.Text);
                    // The limit applies only to a new name. For example, with Config.AccountLimit
                    // entries stored and an unknown name, nothing is saved; No keeps the dialog
                    // open, and Yes closes it with ResultTarget set but not stored.
                    if (ad == null && Properties.Settings.Default.AccountDataList.Count >= Config.AccountLimit)
                    {
                        // 新規ケースのみ登録上限チェック。同一名称のアカウントが無い
                        // ユーザー設定にアカウントが無い
                        changeableFlg = false;
                        if (MessageBox.Show("これ以上アカウントを登録出来ません。\nアカウントを登録せずに確定しますか？", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                        {
                            IsCloseOK = false;
                        }
                    }

                    if (changeableFlg)
                    {
                        if (ResultTarget.Type == AccountTypes.Box)
                        {
                            // Called only for Box, before its ID and ExtData are copied into the
                            // saved entry.
                            accountSettingBoxControl.FixOAuth2Token();
                        }

                        if(ad == null)
                        {
                            // 新規情報登録
                            ad = new AccountData();
                            ad.Name = comboBoxAccountName.Text;
                            ad.Type = ResultTarget.Type;
                            SetAccountData(ad);

                            // ユーザー設定への追加
                            Properties.Settings.Default.AccountDataList.Add(ad);
                            Properties.Settings.Default.Save();
                        }
                        else if (!ad.IsSameAccount(ResultTarget))
                        {
                            // 同一アカウント名の変更
                            // ユーザー設定の編集内容を更新
                            ad.Type = ResultTarget.Type;
                            // An existing entry is rewritten and saved only when IsSameAccount
                            // reports the data differ; otherwise the settings are left untouched.
                            SetAccountData(ad);
                            Properties.Settings.Default.Save();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // 各コントロールの入力に対するチェックを通過しなかった。
                MessageBox.Show(exception.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Keeps the dialog open so the input can be corrected, then refreshes the name
                // check and the active control's state.
                IsCloseOK = false;
                SetButtonStatus();
            }
        }
    }
}
