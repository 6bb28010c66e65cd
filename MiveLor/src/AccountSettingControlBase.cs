/*
 * Base panel for account settings pages hosted by a CloudSettingForm, with virtual hooks that do
 * nothing by default and are meant to be overridden. Init records the owner, fills the parent and
 * starts hidden. OnActivate then refreshes status and shows the panel. CreateBackupTarget asks the
 * user to confirm before creating the account's root target, and reports refusal or failure by
 * throwing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CalmeLix;

namespace MiveLor
{
    public class AccountSettingControlBase : UserControl
    {
        public AccountSettingControlBase()
        {
        }

        protected IAccount CurrentAccount { get; set; }
        protected bool IsAccountTestPassed { get; set; }

        protected CloudSettingForm Owner { get; set; }

        public virtual void SetAccountData(IAccount account)
        {
        }

        public virtual void OnChangeStatus()
        {
        }

        public virtual void SetAccountData(AccountData ad)
        {
        }

        /// <summary>
        /// The default returns null, so a panel that does not override this yields no account.
        /// </summary>
        public virtual IAccount ConfirmAccountSetting()
        {
            return null;
        }

        public void Init(CloudSettingForm owner)
        {
            this.Owner = owner;

            this.BackColor = System.Drawing.SystemColors.Control;
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "";
            this.Size = new System.Drawing.Size(558, 250);
            this.TabIndex = 1;
            // The panel stays hidden until OnActivate makes it visible.
            this.Visible = false;
        }

        public virtual void OnActivate()
        {
            // Status is refreshed before the panel becomes visible.
            this.OnChangeStatus();
            this.Visible = true;
        }

        protected void CreateBackupTarget()
        {
            DialogResult ret = MessageBox.Show(CurrentAccount.RootTitle + " \"" + CurrentAccount.TargetName + "\" を作成しますがよろしいですか？",
                    this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ;
            // Any answer other than Yes aborts with an exception, so callers must catch it.
            if (ret != DialogResult.Yes)
            {
                throw new Exception("タスクには存在する " + CurrentAccount.RootTitle + " が必要です。");
            }

            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // The root name is the prefix joined directly to the target name, so "p-" and "data"
            // give "p-data".
            bool rc = CurrentAccount.CreateRoot(CurrentAccount.RootPrifix + CurrentAccount.TargetName, Config.AWSCreateBucketRegion);
            Cursor.Current = previousCursor;
            // A false return is turned into an exception that carries the account's last error
            // message.
            if (!rc)
            {
                throw new Exception(CurrentAccount.RootTitle + " の作成に失敗しました。" +
                    "\n" + "エラー内容 : " + CurrentAccount.LastErrorMessage);
            }
        }
    }
}
