using System.Windows.Forms;

namespace MiveLor
{
    partial class CloudSettingForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.flowLayoutPanel10 = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.comboBoxAccountName = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonAccountDelete = new System.Windows.Forms.Button();
            this.labelAccountError = new System.Windows.Forms.Label();
            this.groupBoxAccount = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelAccount = new System.Windows.Forms.TableLayoutPanel();
            this.label6 = new System.Windows.Forms.Label();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.radioButtonAmazonS3 = new System.Windows.Forms.RadioButton();
            this.radioButtonMicrosoftAzure = new System.Windows.Forms.RadioButton();
            this.radioButtonBox = new System.Windows.Forms.RadioButton();
            this.radioButtonLocalPC = new System.Windows.Forms.RadioButton();
            this.panelAccountControl = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel5.SuspendLayout();
            this.groupBoxAccount.SuspendLayout();
            this.tableLayoutPanelAccount.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            this.panelAccountControl.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(3, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(136, 27);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "確定(&S)";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(145, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(136, 27);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "キャンセル";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel10
            // 
            this.flowLayoutPanel10.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel10.Location = new System.Drawing.Point(19, 13);
            this.flowLayoutPanel10.Name = "flowLayoutPanel10";
            this.flowLayoutPanel10.Padding = new System.Windows.Forms.Padding(10, 3, 0, 0);
            this.flowLayoutPanel10.Size = new System.Drawing.Size(600, 277);
            this.flowLayoutPanel10.TabIndex = 4;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.AutoSize = true;
            this.tableLayoutPanel5.ColumnCount = 3;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.Controls.Add(this.comboBoxAccountName, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.label5, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.buttonAccountDelete, 2, 0);
            this.tableLayoutPanel5.Controls.Add(this.labelAccountError, 1, 1);
            this.tableLayoutPanel5.Location = new System.Drawing.Point(23, 13);
            this.tableLayoutPanel5.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 2;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.Size = new System.Drawing.Size(571, 45);
            this.tableLayoutPanel5.TabIndex = 0;
            // 
            // comboBoxAccountName
            // 
            this.comboBoxAccountName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxAccountName.FormattingEnabled = true;
            this.comboBoxAccountName.Location = new System.Drawing.Point(81, 5);
            this.comboBoxAccountName.Name = "comboBoxAccountName";
            this.comboBoxAccountName.Size = new System.Drawing.Size(394, 21);
            this.comboBoxAccountName.Sorted = true;
            this.comboBoxAccountName.TabIndex = 1;
            this.comboBoxAccountName.TextChanged += new System.EventHandler(this.comboBoxAccountName_TextChanged);
            this.comboBoxAccountName.SelectedIndexChanged += new System.EventHandler(this.comboBoxAccountName_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 8);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 14);
            this.label5.TabIndex = 0;
            this.label5.Text = "アカウント名";
            // 
            // buttonAccountDelete
            // 
            this.buttonAccountDelete.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonAccountDelete.Location = new System.Drawing.Point(481, 3);
            this.buttonAccountDelete.Name = "buttonAccountDelete";
            this.buttonAccountDelete.Size = new System.Drawing.Size(87, 25);
            this.buttonAccountDelete.TabIndex = 2;
            this.buttonAccountDelete.Text = "削除";
            this.buttonAccountDelete.UseVisualStyleBackColor = true;
            this.buttonAccountDelete.Click += new System.EventHandler(this.buttonAccountDelete_Click);
            // 
            // labelAccountError
            // 
            this.labelAccountError.AutoSize = true;
            this.labelAccountError.ForeColor = System.Drawing.Color.Red;
            this.labelAccountError.Location = new System.Drawing.Point(81, 31);
            this.labelAccountError.Name = "labelAccountError";
            this.labelAccountError.Size = new System.Drawing.Size(113, 14);
            this.labelAccountError.TabIndex = 3;
            this.labelAccountError.Text = "labelAccountError";
            // 
            // groupBoxAccount
            // 
            this.groupBoxAccount.Controls.Add(this.tableLayoutPanelAccount);
            this.groupBoxAccount.Location = new System.Drawing.Point(23, 58);
            this.groupBoxAccount.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.groupBoxAccount.Name = "groupBoxAccount";
            this.groupBoxAccount.Padding = new System.Windows.Forms.Padding(8, 3, 8, 3);
            this.groupBoxAccount.Size = new System.Drawing.Size(574, 265);
            this.groupBoxAccount.TabIndex = 1;
            this.groupBoxAccount.TabStop = false;
            // 
            // tableLayoutPanelAccount
            // 
            this.tableLayoutPanelAccount.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelAccount.ColumnCount = 2;
            this.tableLayoutPanelAccount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelAccount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.Controls.Add(this.label6, 0, 0);
            this.tableLayoutPanelAccount.Controls.Add(this.flowLayoutPanel4, 1, 0);
            this.tableLayoutPanelAccount.Controls.Add(this.panelAccountControl, 0, 1);
            this.tableLayoutPanelAccount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelAccount.Location = new System.Drawing.Point(8, 17);
            this.tableLayoutPanelAccount.Name = "tableLayoutPanelAccount";
            this.tableLayoutPanelAccount.RowCount = 3;
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 250F));
            this.tableLayoutPanelAccount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelAccount.Size = new System.Drawing.Size(558, 245);
            this.tableLayoutPanelAccount.TabIndex = 0;
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 8);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(35, 14);
            this.label6.TabIndex = 0;
            this.label6.Text = "種別";
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.AutoSize = true;
            this.flowLayoutPanel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel4.Controls.Add(this.radioButtonAmazonS3);
            this.flowLayoutPanel4.Controls.Add(this.radioButtonMicrosoftAzure);
            this.flowLayoutPanel4.Controls.Add(this.radioButtonBox);
            this.flowLayoutPanel4.Controls.Add(this.radioButtonLocalPC);
            this.flowLayoutPanel4.Location = new System.Drawing.Point(44, 3);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new System.Drawing.Size(405, 24);
            this.flowLayoutPanel4.TabIndex = 1;
            // 
            // radioButtonAmazonS3
            // 
            this.radioButtonAmazonS3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioButtonAmazonS3.AutoSize = true;
            this.radioButtonAmazonS3.Location = new System.Drawing.Point(0, 3);
            this.radioButtonAmazonS3.Margin = new System.Windows.Forms.Padding(0, 3, 6, 3);
            this.radioButtonAmazonS3.Name = "radioButtonAmazonS3";
            this.radioButtonAmazonS3.Size = new System.Drawing.Size(90, 18);
            this.radioButtonAmazonS3.TabIndex = 0;
            this.radioButtonAmazonS3.TabStop = true;
            this.radioButtonAmazonS3.Text = "Amazon S3";
            this.radioButtonAmazonS3.UseVisualStyleBackColor = true;
            this.radioButtonAmazonS3.CheckedChanged += new System.EventHandler(this.radioButtonTargetAccount_CheckedChanged);
            // 
            // radioButtonMicrosoftAzure
            // 
            this.radioButtonMicrosoftAzure.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioButtonMicrosoftAzure.AutoSize = true;
            this.radioButtonMicrosoftAzure.Location = new System.Drawing.Point(96, 3);
            this.radioButtonMicrosoftAzure.Margin = new System.Windows.Forms.Padding(0, 3, 6, 3);
            this.radioButtonMicrosoftAzure.Name = "radioButtonMicrosoftAzure";
            this.radioButtonMicrosoftAzure.Size = new System.Drawing.Size(117, 18);
            this.radioButtonMicrosoftAzure.TabIndex = 1;
            this.radioButtonMicrosoftAzure.TabStop = true;
            this.radioButtonMicrosoftAzure.Text = "Microsoft Azure";
            this.radioButtonMicrosoftAzure.UseVisualStyleBackColor = true;
            this.radioButtonMicrosoftAzure.CheckedChanged += new System.EventHandler(this.radioButtonTargetAccount_CheckedChanged);
            // 
            // radioButtonBox
            // 
            this.radioButtonBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioButtonBox.AutoSize = true;
            this.radioButtonBox.Location = new System.Drawing.Point(219, 3);
            this.radioButtonBox.Margin = new System.Windows.Forms.Padding(0, 3, 6, 3);
            this.radioButtonBox.Name = "radioButtonBox";
            this.radioButtonBox.Size = new System.Drawing.Size(47, 18);
            this.radioButtonBox.TabIndex = 2;
            this.radioButtonBox.TabStop = true;
            this.radioButtonBox.Text = "Box";
            this.radioButtonBox.UseVisualStyleBackColor = true;
            this.radioButtonBox.CheckedChanged += new System.EventHandler(this.radioButtonTargetAccount_CheckedChanged);
            // 
            // radioButtonLocalPC
            // 
            this.radioButtonLocalPC.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioButtonLocalPC.AutoSize = true;
            this.radioButtonLocalPC.Location = new System.Drawing.Point(272, 3);
            this.radioButtonLocalPC.Margin = new System.Windows.Forms.Padding(0, 3, 6, 3);
            this.radioButtonLocalPC.Name = "radioButtonLocalPC";
            this.radioButtonLocalPC.Size = new System.Drawing.Size(127, 18);
            this.radioButtonLocalPC.TabIndex = 3;
            this.radioButtonLocalPC.TabStop = true;
            this.radioButtonLocalPC.Text = "ローカルバックアップ";
            this.radioButtonLocalPC.UseVisualStyleBackColor = true;
            this.radioButtonLocalPC.CheckedChanged += new System.EventHandler(this.radioButtonTargetAccount_CheckedChanged);
            // 
            // panelAccountControl
            // 
            this.tableLayoutPanelAccount.SetColumnSpan(this.panelAccountControl, 2);
            this.panelAccountControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAccountControl.Location = new System.Drawing.Point(0, 30);
            this.panelAccountControl.Margin = new System.Windows.Forms.Padding(0);
            this.panelAccountControl.Name = "panel1";
            this.panelAccountControl.Size = new System.Drawing.Size(558, 250);
            this.panelAccountControl.TabIndex = 21;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.groupBoxAccount, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel5, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 10);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(20, 10, 0, 0);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(602, 372);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel1.Controls.Add(this.buttonOK);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(315, 336);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(284, 33);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // CloudSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(622, 392);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("MS UI Gothic", 10F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CloudSettingForm";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "設定";
            this.Activated += new System.EventHandler(this.CloudSettingForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CloudSettingForm_FormClosing);
            this.Load += new System.EventHandler(this.CloudSettingForm_Load);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.groupBoxAccount.ResumeLayout(false);
            this.tableLayoutPanelAccount.ResumeLayout(false);
            this.tableLayoutPanelAccount.PerformLayout();
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            this.panelAccountControl.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Button buttonOK;
        private Button buttonCancel;
        private FlowLayoutPanel flowLayoutPanel10;
        private TableLayoutPanel tableLayoutPanel5;
        private Label label5;
        private ComboBox comboBoxAccountName;
        private Button buttonAccountDelete;
        private GroupBox groupBoxAccount;
        private TableLayoutPanel tableLayoutPanelAccount;
        private Label label6;
        private FlowLayoutPanel flowLayoutPanel4;
        private RadioButton radioButtonAmazonS3;
        private RadioButton radioButtonMicrosoftAzure;
        private RadioButton radioButtonBox;
        private RadioButton radioButtonLocalPC;
        private Label labelAccountError;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panelAccountControl;
    }
}
