namespace MiveLor
{
    partial class AccountSettingBasicControl<AccountClass>
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanelAccount = new System.Windows.Forms.TableLayoutPanel();
            this.labelAccountID = new System.Windows.Forms.Label();
            this.labelAccountKey = new System.Windows.Forms.Label();
            this.labelAccountTarget = new System.Windows.Forms.Label();
            this.textBoxAccountID = new System.Windows.Forms.TextBox();
            this.textBoxAccountKey = new System.Windows.Forms.TextBox();
            this.flowLayoutPanelAccountTest = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonAccountTest = new System.Windows.Forms.Button();
            this.labelAccountTest = new System.Windows.Forms.Label();
            this.comboBoxAccountTarget = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanelAccount.SuspendLayout();
            this.flowLayoutPanelAccountTest.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelAccount
            // 
            this.tableLayoutPanelAccount.ColumnCount = 2;
            this.tableLayoutPanelAccount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelAccount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.Controls.Add(this.labelAccountID, 0, 0);
            this.tableLayoutPanelAccount.Controls.Add(this.labelAccountKey, 0, 1);
            this.tableLayoutPanelAccount.Controls.Add(this.labelAccountTarget, 0, 3);
            this.tableLayoutPanelAccount.Controls.Add(this.textBoxAccountID, 1, 0);
            this.tableLayoutPanelAccount.Controls.Add(this.textBoxAccountKey, 1, 1);
            this.tableLayoutPanelAccount.Controls.Add(this.comboBoxAccountTarget, 1, 3);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanelAccountTest, 0, 2);
            this.tableLayoutPanelAccount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelAccount.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelAccount.Name = "tableLayoutPanelAccount";
            this.tableLayoutPanelAccount.RowCount = 5;
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelAccount.Size = new System.Drawing.Size(600, 125);
            this.tableLayoutPanelAccount.TabIndex = 1;
            // 
            // labelAccountID
            // 
            this.labelAccountID.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAccountID.AutoSize = true;
            this.labelAccountID.Location = new System.Drawing.Point(3, 6);
            this.labelAccountID.Name = "labelAccountID";
            this.labelAccountID.Size = new System.Drawing.Size(16, 12);
            this.labelAccountID.TabIndex = 2;
            this.labelAccountID.Text = "ID";
            // 
            // labelAccountKey
            // 
            this.labelAccountKey.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAccountKey.AutoSize = true;
            this.labelAccountKey.Location = new System.Drawing.Point(3, 31);
            this.labelAccountKey.Name = "labelAccountKey";
            this.labelAccountKey.Size = new System.Drawing.Size(24, 12);
            this.labelAccountKey.TabIndex = 4;
            this.labelAccountKey.Text = "Key";
            // 
            // labelAccountTarget
            // 
            this.labelAccountTarget.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAccountTarget.AutoSize = true;
            this.labelAccountTarget.Location = new System.Drawing.Point(3, 88);
            this.labelAccountTarget.Name = "labelAccountTarget";
            this.labelAccountTarget.Size = new System.Drawing.Size(38, 12);
            this.labelAccountTarget.TabIndex = 12;
            this.labelAccountTarget.Text = "Target";
            // 
            // textBoxAccountID
            // 
            this.textBoxAccountID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAccountID.Location = new System.Drawing.Point(47, 3);
            this.textBoxAccountID.Name = "textBoxAccountID";
            this.textBoxAccountID.Size = new System.Drawing.Size(550, 19);
            this.textBoxAccountID.TabIndex = 3;
            this.textBoxAccountID.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // textBoxAccountKey
            // 
            this.textBoxAccountKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAccountKey.Location = new System.Drawing.Point(47, 28);
            this.textBoxAccountKey.Name = "textBoxAccountKey";
            this.textBoxAccountKey.Size = new System.Drawing.Size(550, 19);
            this.textBoxAccountKey.TabIndex = 5;
            this.textBoxAccountKey.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // flowLayoutPanelAccountTest
            // 
            this.flowLayoutPanelAccountTest.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.flowLayoutPanelAccountTest.AutoSize = true;
            this.tableLayoutPanelAccount.SetColumnSpan(this.flowLayoutPanelAccountTest, 2);
            this.flowLayoutPanelAccountTest.Controls.Add(this.buttonAccountTest);
            this.flowLayoutPanelAccountTest.Controls.Add(this.labelAccountTest);
            this.flowLayoutPanelAccountTest.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelAccountTest.Location = new System.Drawing.Point(430, 53);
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
            // comboBoxAccountTarget
            // 
            this.comboBoxAccountTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxAccountTarget.FormattingEnabled = true;
            this.comboBoxAccountTarget.Location = new System.Drawing.Point(47, 84);
            this.comboBoxAccountTarget.Name = "comboBoxAccountTarget";
            this.comboBoxAccountTarget.Size = new System.Drawing.Size(550, 20);
            this.comboBoxAccountTarget.TabIndex = 13;
            this.comboBoxAccountTarget.TextChanged += new System.EventHandler(this.ComboBoxAccountTarget_TextChanged);
            // 
            // AccountSettingBasicControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelAccount);
            this.Name = "AccountSettingBasicControl";
            this.Size = new System.Drawing.Size(600, 125);
            this.Load += new System.EventHandler(this.AccountSettingBasicControl_Load);
            this.tableLayoutPanelAccount.ResumeLayout(false);
            this.tableLayoutPanelAccount.PerformLayout();
            this.flowLayoutPanelAccountTest.ResumeLayout(false);
            this.flowLayoutPanelAccountTest.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelAccount;
        private System.Windows.Forms.Label labelAccountID;
        private System.Windows.Forms.Label labelAccountKey;
        private System.Windows.Forms.Label labelAccountTarget;
        private System.Windows.Forms.TextBox textBoxAccountID;
        private System.Windows.Forms.TextBox textBoxAccountKey;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelAccountTest;
        private System.Windows.Forms.Button buttonAccountTest;
        private System.Windows.Forms.Label labelAccountTest;
        private System.Windows.Forms.ComboBox comboBoxAccountTarget;
    }
}
