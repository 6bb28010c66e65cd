/*
 * Provides a WinForms control for choosing and checking the backup destination folder of a local
 * PC account. Picking a folder in the dialog sets LocalPCFolderErr to OK, UNC, Network, FATFormat
 * or Unknow. OnChangeStatus turns that state into the status label text and colour, and enables
 * the owner's OK button only when the state is OK. SetAccountData loads an existing account and
 * marks it OK. ConfirmAccountSetting writes the text box path into CurrentAccount and returns it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Security.Policy;
using CalmeLix;

namespace MiveLor
{
    public class AccountSettingLocalPCControl : AccountSettingControlBase
    {
        /// <summary>
        /// None means no folder has been chosen yet, and it falls to the final else in
        /// OnChangeStatus, which shows the "select a folder" prompt.
        /// </summary>
        enum LocalPCFolderErrs { OK, None, Network, UNC, FATFormat, Unknow };

        private IContainer components;
        private TableLayoutPanel tableLayoutPanelAccount;
        private TextBox textBoxFolderName;
        private Label labelAccountTarget;
        private FlowLayoutPanel flowLayoutPanelSelectFolder;
        private Label labelSelectFolder;
        private Button buttonSelectFolder;

        /// <summary>
        /// Starting at None keeps the OK button disabled until a folder passes the checks or an
        /// account is loaded.
        /// </summary>
        private LocalPCFolderErrs LocalPCFolderErr { get; set; } = LocalPCFolderErrs.None;

        public AccountSettingLocalPCControl()
        {
            // Assigned before the UI is built, so ConfirmAccountSetting has an account object even
            // when SetAccountData never receives a non-null account.
            this.CurrentAccount = new LocalPCAccount();

            InitializeComponent();
        }

        private void AccountSettingLocalPCControl_Load(object sender, EventArgs e)
        {
            // A new LocalPCAccount is made here only to read its TargetNameTitle for the label,
            // not to hold the edited data.
            LocalPCAccount account = new LocalPCAccount();

            this.labelAccountTarget.Text = account.TargetNameTitle;
        }

        /// <summary>
        /// A null account leaves everything unchanged; a loaded account is marked OK without
        /// running the drive checks from ButtonSelectFolder_Click.
        /// </summary>
        public override void SetAccountData(IAccount account)
        {
            if(account != null)
            {
                this.CurrentAccount = Account.CopyAccount(account);

                this.textBoxFolderName.Text = account.TargetName;

                this.LocalPCFolderErr = LocalPCFolderErrs.OK;
                this.IsAccountTestPassed = true;
            }
        }

        /// <summary>
        /// For example, Network gives a red message and a disabled OK button, while OK clears the
        /// label.
        /// </summary>
        public override void OnChangeStatus()
        {
            if(this.LocalPCFolderErr == LocalPCFolderErrs.OK)
            {
                this.labelSelectFolder.Text = "";
                this.labelSelectFolder.ForeColor = Color.Green;
            }
            else
            {
                if(this.LocalPCFolderErr == LocalPCFolderErrs.UNC)
                {
                    this.labelSelectFolder.Text = "UNC形式での指定は出来ません";
                }
                else if(this.LocalPCFolderErr == LocalPCFolderErrs.Network)
                {
                    this.labelSelectFolder.Text = "ネットワークドライブは指定できません";
                }
                else if(this.LocalPCFolderErr == LocalPCFolderErrs.FATFormat)
                {
                    this.labelSelectFolder.Text = "FAT/FAT32フォーマットのドライブはサポートしていません";
                }
                else if(this.LocalPCFolderErr == LocalPCFolderErrs.Unknow)
                {
                    this.labelSelectFolder.Text = "指定されたドライブの情報が取得出来ません";
                }
                else
                {
                    this.labelSelectFolder.Text = "バックアップ先フォルダーを選択してください";
                }
                
                this.labelSelectFolder.ForeColor = Color.Red;
            }

            this.Owner.EnableOKButton = (this.LocalPCFolderErr == LocalPCFolderErrs.OK);
        }


        /// <summary>
        /// This overload does nothing, so the control is filled only through the IAccount overload.
        /// </summary>
        public override void SetAccountData(AccountData ad)
        {
            ;
        }

        /// <summary>
        /// バックアップ先フォルダー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSelectFolder_Click(object sender, EventArgs e)
        {
            using FolderBrowserDialog folder = new FolderBrowserDialog();

            folder.Description = "バックアップ先フォルダー";
            folder.ShowNewFolderButton = true;
            folder.SelectedPath = this.textBoxFolderName.Text;

            if (folder.ShowDialog() == DialogResult.OK)
            {
                // A path like \\server\share gives IsUnc true and is rejected; C:\Backup goes on
                // to the drive checks.
                Uri uri = new Uri(folder.SelectedPath);

                if(!uri.IsUnc)
                {
                    try
                    {
                        // GetPathRoot turns C:\Backup into C:\; reading DriveType or DriveFormat
                        // can throw, for example on a drive that is not ready, and that case
                        // becomes Unknow.
                        DriveInfo info = new DriveInfo(Path.GetPathRoot(folder.SelectedPath));

                        if (info.DriveType == DriveType.Network)
                        {
                            this.LocalPCFolderErr = LocalPCFolderErrs.Network;
                        }
                        else if (info.DriveFormat == "FAT" || info.DriveFormat == "FAT32")
                        {
                            this.LocalPCFolderErr = LocalPCFolderErrs.FATFormat; // ドライブフォーマットはサポートしていません
                        }
                        else
                        {
                            this.LocalPCFolderErr = LocalPCFolderErrs.OK;
                        }
                    }
                    catch (Exception)
                    {
                        this.LocalPCFolderErr = LocalPCFolderErrs.Unknow;
                    }
                }
                else
                {
                    this.LocalPCFolderErr = LocalPCFolderErrs.UNC; // UNC指定は出来ない
                }
                
                // The path is shown even when rejected, and OnChangeStatus then keeps OK disabled.
                this.textBoxFolderName.Text = folder.SelectedPath;

                this.OnChangeStatus();
            }
        }

        /// <summary>
        /// No check is made here; it takes whatever the read-only text box holds.
        /// </summary>
        public override IAccount ConfirmAccountSetting()
        {
            this.CurrentAccount.TargetName = this.textBoxFolderName.Text;

            return this.CurrentAccount;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row 0 holds the status label and button across both columns, and row 1 holds the target
        /// label and the read-only path box, so the path changes only through the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanelAccount = new TableLayoutPanel();
            this.textBoxFolderName = new TextBox();
            this.labelAccountTarget = new Label();
            this.flowLayoutPanelSelectFolder = new FlowLayoutPanel();
            this.labelSelectFolder = new Label();
            this.buttonSelectFolder = new Button();
            this.tableLayoutPanelAccount.SuspendLayout();
            this.flowLayoutPanelSelectFolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelAccount
            // 
            this.tableLayoutPanelAccount.ColumnCount = 2;
            this.tableLayoutPanelAccount.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelAccount.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.Controls.Add(this.textBoxFolderName, 1, 1);
            this.tableLayoutPanelAccount.Controls.Add(this.labelAccountTarget, 0, 1);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanelSelectFolder, 0, 0);
            this.tableLayoutPanelAccount.Dock = DockStyle.Fill;
            this.tableLayoutPanelAccount.Location = new Point(0, 0);
            this.tableLayoutPanelAccount.Name = "tableLayoutPanelAccount";
            this.tableLayoutPanelAccount.RowCount = 3;
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.Size = new Size(600, 83);
            this.tableLayoutPanelAccount.TabIndex = 3;
            // 
            // textBoxFolderName
            // 
            this.textBoxFolderName.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxFolderName.Location = new Point(47, 34);
            this.textBoxFolderName.Name = "textBoxFolderName";
            this.textBoxFolderName.ReadOnly = true;
            this.textBoxFolderName.Size = new Size(550, 19);
            this.textBoxFolderName.TabIndex = 16;
            // 
            // labelAccountTarget
            // 
            this.labelAccountTarget.Anchor = AnchorStyles.Left;
            this.labelAccountTarget.AutoSize = true;
            this.labelAccountTarget.Location = new Point(3, 37);
            this.labelAccountTarget.Name = "labelAccountTarget";
            this.labelAccountTarget.Size = new Size(38, 12);
            this.labelAccountTarget.TabIndex = 15;
            this.labelAccountTarget.Text = "Target";
            // 
            // flowLayoutPanelSelectFolder
            // 
            this.flowLayoutPanelSelectFolder.Anchor = AnchorStyles.Right;
            this.flowLayoutPanelSelectFolder.AutoSize = true;
            this.flowLayoutPanelSelectFolder.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelAccount.SetColumnSpan(this.flowLayoutPanelSelectFolder, 2);
            this.flowLayoutPanelSelectFolder.Controls.Add(this.labelSelectFolder);
            this.flowLayoutPanelSelectFolder.Controls.Add(this.buttonSelectFolder);
            this.flowLayoutPanelSelectFolder.Location = new Point(430, 3);
            this.flowLayoutPanelSelectFolder.Name = "flowLayoutPanelSelectFolder";
            this.flowLayoutPanelSelectFolder.Size = new Size(167, 25);
            this.flowLayoutPanelSelectFolder.TabIndex = 14;
            // 
            // labelSelectFolder
            // 
            this.labelSelectFolder.Anchor = AnchorStyles.Left;
            this.labelSelectFolder.AutoSize = true;
            this.labelSelectFolder.Location = new Point(3, 6);
            this.labelSelectFolder.Name = "labelSelectFolder";
            this.labelSelectFolder.Size = new Size(35, 12);
            this.labelSelectFolder.TabIndex = 0;
            this.labelSelectFolder.Text = "label1";
            // 
            // buttonSelectFolder
            // 
            this.buttonSelectFolder.Anchor = AnchorStyles.Right;
            this.buttonSelectFolder.Location = new Point(41, 0);
            this.buttonSelectFolder.Margin = new Padding(0);
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.Size = new Size(126, 25);
            this.buttonSelectFolder.TabIndex = 14;
            this.buttonSelectFolder.Text = "フォルダー選択(&F)...";
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new EventHandler(this.ButtonSelectFolder_Click);
            // 
            // AccountSettingLocalPCControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelAccount);
            this.Name = "AccountSettingLocalPCControl";
            this.Size = new Size(600, 83);
            this.Load += new EventHandler(this.AccountSettingLocalPCControl_Load);
            this.tableLayoutPanelAccount.ResumeLayout(false);
            this.tableLayoutPanelAccount.PerformLayout();
            this.flowLayoutPanelSelectFolder.ResumeLayout(false);
            this.flowLayoutPanelSelectFolder.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
