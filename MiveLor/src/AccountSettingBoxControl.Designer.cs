namespace MiveLor
{
    partial class AccountSettingBoxControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanelAccount = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxFolderName = new System.Windows.Forms.TextBox();
            this.labelAccountTarget = new System.Windows.Forms.Label();
            this.labelPriority = new System.Windows.Forms.Label();
            this.flowLayoutPanelDirection = new System.Windows.Forms.FlowLayoutPanel();
            this.radioButtonUpload = new System.Windows.Forms.RadioButton();
            this.radioButtonDownload = new System.Windows.Forms.RadioButton();
            this.radioButtonTowwaySync = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanelPriority = new System.Windows.Forms.FlowLayoutPanel();
            this.radioButtonPriorityNAS = new System.Windows.Forms.RadioButton();
            this.radioButtonPriorityCloud = new System.Windows.Forms.RadioButton();
            this.labelDirection = new System.Windows.Forms.Label();
            this.flowLayoutPanelSelectFolder = new System.Windows.Forms.FlowLayoutPanel();
            this.labelSelectFolder = new System.Windows.Forms.Label();
            this.buttonSelectFolder = new System.Windows.Forms.Button();
            this.flowLayoutPanelAccountTest = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonAccountTest = new System.Windows.Forms.Button();
            this.labelAccountTest = new System.Windows.Forms.Label();
            this.flowLayoutPanelAuthentication = new System.Windows.Forms.FlowLayoutPanel();
            this.labelAuthentication = new System.Windows.Forms.Label();
            this.buttonAuthentication = new System.Windows.Forms.Button();
            this.tableLayoutPanelAccount.SuspendLayout();
            this.flowLayoutPanelDirection.SuspendLayout();
            this.flowLayoutPanelPriority.SuspendLayout();
            this.flowLayoutPanelSelectFolder.SuspendLayout();
            this.flowLayoutPanelAccountTest.SuspendLayout();
            this.flowLayoutPanelAuthentication.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelAccount
            // 
            this.tableLayoutPanelAccount.ColumnCount = 2;
            this.tableLayoutPanelAccount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelAccount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.Controls.Add(this.textBoxFolderName, 1, 5);
            this.tableLayoutPanelAccount.Controls.Add(this.labelAccountTarget, 0, 5);
            this.tableLayoutPanelAccount.Controls.Add(this.labelPriority, 0, 1);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanelDirection, 1, 0);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanelPriority, 1, 1);
            this.tableLayoutPanelAccount.Controls.Add(this.labelDirection, 0, 0);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanelSelectFolder, 0, 4);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanelAccountTest, 0, 3);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanelAuthentication, 0, 2);
            this.tableLayoutPanelAccount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelAccount.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelAccount.Name = "tableLayoutPanelAccount";
            this.tableLayoutPanelAccount.RowCount = 7;
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.Size = new System.Drawing.Size(600, 193);
            this.tableLayoutPanelAccount.TabIndex = 2;
            // 
            // textBoxFolderName
            // 
            this.textBoxFolderName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFolderName.Location = new System.Drawing.Point(88, 152);
            this.textBoxFolderName.Name = "textBoxFolderName";
            this.textBoxFolderName.ReadOnly = true;
            this.textBoxFolderName.Size = new System.Drawing.Size(509, 19);
            this.textBoxFolderName.TabIndex = 13;
            // 
            // labelAccountTarget
            // 
            this.labelAccountTarget.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAccountTarget.AutoSize = true;
            this.labelAccountTarget.Location = new System.Drawing.Point(3, 155);
            this.labelAccountTarget.Name = "labelAccountTarget";
            this.labelAccountTarget.Size = new System.Drawing.Size(38, 12);
            this.labelAccountTarget.TabIndex = 15;
            this.labelAccountTarget.Text = "Target";
            // 
            // labelPriority
            // 
            this.labelPriority.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPriority.AutoSize = true;
            this.labelPriority.BackColor = System.Drawing.SystemColors.Control;
            this.labelPriority.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelPriority.Location = new System.Drawing.Point(3, 36);
            this.labelPriority.Name = "labelPriority";
            this.labelPriority.Size = new System.Drawing.Size(41, 12);
            this.labelPriority.TabIndex = 8;
            this.labelPriority.Text = "優先度";
            // 
            // flowLayoutPanelDirection
            // 
            this.flowLayoutPanelDirection.AutoSize = true;
            this.flowLayoutPanelDirection.Controls.Add(this.radioButtonUpload);
            this.flowLayoutPanelDirection.Controls.Add(this.radioButtonDownload);
            this.flowLayoutPanelDirection.Controls.Add(this.radioButtonTowwaySync);
            this.flowLayoutPanelDirection.Location = new System.Drawing.Point(88, 3);
            this.flowLayoutPanelDirection.Name = "flowLayoutPanelDirection";
            this.flowLayoutPanelDirection.Size = new System.Drawing.Size(255, 22);
            this.flowLayoutPanelDirection.TabIndex = 7;
            // 
            // radioButtonUpload
            // 
            this.radioButtonUpload.AutoSize = true;
            this.radioButtonUpload.Location = new System.Drawing.Point(3, 3);
            this.radioButtonUpload.Name = "radioButtonUpload";
            this.radioButtonUpload.Size = new System.Drawing.Size(76, 16);
            this.radioButtonUpload.TabIndex = 0;
            this.radioButtonUpload.TabStop = true;
            this.radioButtonUpload.Text = "アップロード";
            this.radioButtonUpload.UseVisualStyleBackColor = true;
            this.radioButtonUpload.CheckedChanged += new System.EventHandler(this.RadioButtonUpload_CheckedChanged);
            // 
            // radioButtonDownload
            // 
            this.radioButtonDownload.AutoSize = true;
            this.radioButtonDownload.Location = new System.Drawing.Point(85, 3);
            this.radioButtonDownload.Name = "radioButtonDownload";
            this.radioButtonDownload.Size = new System.Drawing.Size(78, 16);
            this.radioButtonDownload.TabIndex = 0;
            this.radioButtonDownload.TabStop = true;
            this.radioButtonDownload.Text = "ダウンロード";
            this.radioButtonDownload.UseVisualStyleBackColor = true;
            this.radioButtonDownload.CheckedChanged += new System.EventHandler(this.RadioButtonDownload_CheckedChanged);
            // 
            // radioButtonTowwaySync
            // 
            this.radioButtonTowwaySync.AutoSize = true;
            this.radioButtonTowwaySync.Location = new System.Drawing.Point(169, 3);
            this.radioButtonTowwaySync.Name = "radioButtonTowwaySync";
            this.radioButtonTowwaySync.Size = new System.Drawing.Size(83, 16);
            this.radioButtonTowwaySync.TabIndex = 0;
            this.radioButtonTowwaySync.TabStop = true;
            this.radioButtonTowwaySync.Text = "双方向同期";
            this.radioButtonTowwaySync.UseVisualStyleBackColor = true;
            this.radioButtonTowwaySync.CheckedChanged += new System.EventHandler(this.RadioButtonTowwaySync_CheckedChanged);
            // 
            // flowLayoutPanelPriority
            // 
            this.flowLayoutPanelPriority.AutoSize = true;
            this.flowLayoutPanelPriority.Controls.Add(this.radioButtonPriorityNAS);
            this.flowLayoutPanelPriority.Controls.Add(this.radioButtonPriorityCloud);
            this.flowLayoutPanelPriority.Location = new System.Drawing.Point(88, 31);
            this.flowLayoutPanelPriority.Name = "flowLayoutPanelPriority";
            this.flowLayoutPanelPriority.Size = new System.Drawing.Size(149, 22);
            this.flowLayoutPanelPriority.TabIndex = 9;
            // 
            // radioButtonPriorityNAS
            // 
            this.radioButtonPriorityNAS.AutoSize = true;
            this.radioButtonPriorityNAS.Location = new System.Drawing.Point(3, 3);
            this.radioButtonPriorityNAS.Name = "radioButtonPriorityNAS";
            this.radioButtonPriorityNAS.Size = new System.Drawing.Size(70, 16);
            this.radioButtonPriorityNAS.TabIndex = 0;
            this.radioButtonPriorityNAS.TabStop = true;
            this.radioButtonPriorityNAS.Text = "NAS優先";
            this.radioButtonPriorityNAS.UseVisualStyleBackColor = true;
            // 
            // radioButtonPriorityCloud
            // 
            this.radioButtonPriorityCloud.AutoSize = true;
            this.radioButtonPriorityCloud.Location = new System.Drawing.Point(79, 3);
            this.radioButtonPriorityCloud.Name = "radioButtonPriorityCloud";
            this.radioButtonPriorityCloud.Size = new System.Drawing.Size(67, 16);
            this.radioButtonPriorityCloud.TabIndex = 0;
            this.radioButtonPriorityCloud.TabStop = true;
            this.radioButtonPriorityCloud.Text = "Box優先";
            this.radioButtonPriorityCloud.UseVisualStyleBackColor = true;
            // 
            // labelDirection
            // 
            this.labelDirection.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelDirection.AutoSize = true;
            this.labelDirection.BackColor = System.Drawing.SystemColors.Control;
            this.labelDirection.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelDirection.Location = new System.Drawing.Point(3, 8);
            this.labelDirection.Name = "labelDirection";
            this.labelDirection.Size = new System.Drawing.Size(79, 12);
            this.labelDirection.TabIndex = 6;
            this.labelDirection.Text = "バックアップ方向";
            // 
            // flowLayoutPanelSelectFolder
            // 
            this.flowLayoutPanelSelectFolder.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.flowLayoutPanelSelectFolder.AutoSize = true;
            this.flowLayoutPanelSelectFolder.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelAccount.SetColumnSpan(this.flowLayoutPanelSelectFolder, 2);
            this.flowLayoutPanelSelectFolder.Controls.Add(this.labelSelectFolder);
            this.flowLayoutPanelSelectFolder.Controls.Add(this.buttonSelectFolder);
            this.flowLayoutPanelSelectFolder.Location = new System.Drawing.Point(269, 121);
            this.flowLayoutPanelSelectFolder.Name = "flowLayoutPanelSelectFolder";
            this.flowLayoutPanelSelectFolder.Size = new System.Drawing.Size(328, 25);
            this.flowLayoutPanelSelectFolder.TabIndex = 12;
            // 
            // labelSelectFolder
            // 
            this.labelSelectFolder.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSelectFolder.AutoSize = true;
            this.labelSelectFolder.ForeColor = System.Drawing.Color.Red;
            this.labelSelectFolder.Location = new System.Drawing.Point(3, 6);
            this.labelSelectFolder.Name = "labelSelectFolder";
            this.labelSelectFolder.Size = new System.Drawing.Size(196, 12);
            this.labelSelectFolder.TabIndex = 0;
            this.labelSelectFolder.Text = "バックアップ先フォルダーを選択してください";
            // 
            // buttonSelectFolder
            // 
            this.buttonSelectFolder.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonSelectFolder.Location = new System.Drawing.Point(202, 0);
            this.buttonSelectFolder.Margin = new System.Windows.Forms.Padding(0);
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.Size = new System.Drawing.Size(126, 25);
            this.buttonSelectFolder.TabIndex = 14;
            this.buttonSelectFolder.Text = "フォルダー選択(&F)...";
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new System.EventHandler(this.ButtonSelectFolder_Click);
            // 
            // flowLayoutPanelAccountTest
            // 
            this.flowLayoutPanelAccountTest.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.flowLayoutPanelAccountTest.AutoSize = true;
            this.tableLayoutPanelAccount.SetColumnSpan(this.flowLayoutPanelAccountTest, 2);
            this.flowLayoutPanelAccountTest.Controls.Add(this.buttonAccountTest);
            this.flowLayoutPanelAccountTest.Controls.Add(this.labelAccountTest);
            this.flowLayoutPanelAccountTest.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelAccountTest.Location = new System.Drawing.Point(430, 90);
            this.flowLayoutPanelAccountTest.Name = "flowLayoutPanelAccountTest";
            this.flowLayoutPanelAccountTest.Size = new System.Drawing.Size(167, 25);
            this.flowLayoutPanelAccountTest.TabIndex = 11;
            // 
            // buttonAccountTest
            // 
            this.buttonAccountTest.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonAccountTest.Location = new System.Drawing.Point(41, 0);
            this.buttonAccountTest.Margin = new System.Windows.Forms.Padding(0);
            this.buttonAccountTest.Name = "buttonAccountTest";
            this.buttonAccountTest.Size = new System.Drawing.Size(126, 25);
            this.buttonAccountTest.TabIndex = 1;
            this.buttonAccountTest.Text = "接続テスト(&T)";
            this.buttonAccountTest.UseVisualStyleBackColor = true;
            this.buttonAccountTest.Click += new System.EventHandler(this.ButtonAccountTest_Click);
            // 
            // labelAccountTest
            // 
            this.labelAccountTest.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAccountTest.AutoSize = true;
            this.labelAccountTest.Location = new System.Drawing.Point(3, 6);
            this.labelAccountTest.Name = "labelAccountTest";
            this.labelAccountTest.Size = new System.Drawing.Size(35, 12);
            this.labelAccountTest.TabIndex = 0;
            this.labelAccountTest.Text = "label1";
            // 
            // flowLayoutPanelAuthentication
            // 
            this.flowLayoutPanelAuthentication.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.flowLayoutPanelAuthentication.AutoSize = true;
            this.tableLayoutPanelAccount.SetColumnSpan(this.flowLayoutPanelAuthentication, 2);
            this.flowLayoutPanelAuthentication.Controls.Add(this.labelAuthentication);
            this.flowLayoutPanelAuthentication.Controls.Add(this.buttonAuthentication);
            this.flowLayoutPanelAuthentication.Location = new System.Drawing.Point(321, 59);
            this.flowLayoutPanelAuthentication.Name = "flowLayoutPanelAuthentication";
            this.flowLayoutPanelAuthentication.Size = new System.Drawing.Size(276, 25);
            this.flowLayoutPanelAuthentication.TabIndex = 10;
            // 
            // labelAuthentication
            // 
            this.labelAuthentication.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAuthentication.AutoSize = true;
            this.labelAuthentication.ForeColor = System.Drawing.Color.Red;
            this.labelAuthentication.Location = new System.Drawing.Point(3, 6);
            this.labelAuthentication.Name = "labelAuthentication";
            this.labelAuthentication.Size = new System.Drawing.Size(144, 12);
            this.labelAuthentication.TabIndex = 0;
            this.labelAuthentication.Text = "アカウント認証を行ってください";
            // 
            // buttonAuthentication
            // 
            this.buttonAuthentication.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonAuthentication.Location = new System.Drawing.Point(150, 0);
            this.buttonAuthentication.Margin = new System.Windows.Forms.Padding(0);
            this.buttonAuthentication.Name = "buttonAuthentication";
            this.buttonAuthentication.Size = new System.Drawing.Size(126, 25);
            this.buttonAuthentication.TabIndex = 10;
            this.buttonAuthentication.Text = "アカウント認証(&A)...";
            this.buttonAuthentication.UseVisualStyleBackColor = true;
            this.buttonAuthentication.Click += new System.EventHandler(this.ButtonAuthentication_Click);
            // 
            // AccountSettingBoxControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelAccount);
            this.Name = "AccountSettingBoxControl";
            this.Size = new System.Drawing.Size(600, 193);
            this.Load += new System.EventHandler(this.AccountSettingBoxControl_Load);
            this.tableLayoutPanelAccount.ResumeLayout(false);
            this.tableLayoutPanelAccount.PerformLayout();
            this.flowLayoutPanelDirection.ResumeLayout(false);
            this.flowLayoutPanelDirection.PerformLayout();
            this.flowLayoutPanelPriority.ResumeLayout(false);
            this.flowLayoutPanelPriority.PerformLayout();
            this.flowLayoutPanelSelectFolder.ResumeLayout(false);
            this.flowLayoutPanelSelectFolder.PerformLayout();
            this.flowLayoutPanelAccountTest.ResumeLayout(false);
            this.flowLayoutPanelAccountTest.PerformLayout();
            this.flowLayoutPanelAuthentication.ResumeLayout(false);
            this.flowLayoutPanelAuthentication.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelAccount;
        private System.Windows.Forms.TextBox textBoxFolderName;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelAccountTest;
        private System.Windows.Forms.Button buttonAccountTest;
        private System.Windows.Forms.Label labelAccountTest;
        private System.Windows.Forms.Label labelAccountTarget;
        private System.Windows.Forms.Label labelPriority;
        private System.Windows.Forms.Button buttonAuthentication;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelDirection;
        private System.Windows.Forms.RadioButton radioButtonUpload;
        private System.Windows.Forms.RadioButton radioButtonDownload;
        private System.Windows.Forms.RadioButton radioButtonTowwaySync;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelPriority;
        private System.Windows.Forms.RadioButton radioButtonPriorityNAS;
        private System.Windows.Forms.RadioButton radioButtonPriorityCloud;
        private System.Windows.Forms.Label labelDirection;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSelectFolder;
        private System.Windows.Forms.Label labelSelectFolder;
        private System.Windows.Forms.Button buttonSelectFolder;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelAuthentication;
        private System.Windows.Forms.Label labelAuthentication;
    }
}
