/*
 * Lets the user pick a backup destination from the folders directly under the Box account root,
 * using a client that is already signed in. On load, the form pages through the root's items and
 * lists only the folder names, then preselects the folder passed to the constructor. OK is enabled
 * only while a name is selected. Clicking it copies that name into SelectFolder for the caller to
 * read after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Box.V2;
using CalmeLix;

namespace MiveLor
{
    /// <summary>
    /// Box のバックアップ先フォルダー選択
    /// ログイン済みのクライアントでルート直下のフォルダー一覧を表示する
    /// </summary>
    public partial class BoxSelectFolderForm : Form
    {
        private readonly BoxClient Client;

        /// <summary>
        /// 選択されたフォルダー名
        /// </summary>
        public string SelectFolder { get; private set; }

        public BoxSelectFolderForm(object loginObj, string currentFolder)
        {
            InitializeComponent();
            // The caller must pass a BoxClient; any other object makes this cast throw before the
            // form is shown.
            Client = (BoxClient)loginObj;
            SelectFolder = currentFolder;
        }

        private void BoxSelectFolderForm_Load(object sender, EventArgs e)
        {
            try
            {
                const int LimitNum = 100;
                var fields = new List<string> { "name" };
                for (int offset = 0; ; )
                {
                    // Folder ID "0" is the Box root. Result blocks the UI thread until the page
                    // arrives, and failures surface wrapped in an AggregateException, which the
                    // catch below handles.
                    var items = Client.FoldersManager.GetFolderItemsAsync("0", LimitNum, offset, fields).Result;
                    // Paging ends only on an empty page. For example, a root with 250 items is
                    // read as pages of 100, 100 and 50, and then one more request returns nothing.
                    if (items.Entries.Count == 0) break;
                    items.Entries.ForEach(x => { if (x.Type == "folder") listBoxFolders.Items.Add(x.Name); });
                    offset += items.Entries.Count;
                }
                // If the current name is not among the listed folders, or is null, nothing is
                // selected and OK stays disabled.
                listBoxFolders.SelectedItem = SelectFolder;
            }
            catch (Exception ex)
            {
                BoxAccount.ExceptionDump("BoxSelectFolderForm.Load", ex);
                MessageBox.Show("フォルダー一覧取得に失敗しました。", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // This runs after a failure as well, so a partly filled list still sets OK from
            // whatever is selected.
            buttonOK.Enabled = listBoxFolders.SelectedItem != null;
        }

        private void ListBoxFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = listBoxFolders.SelectedItem != null;
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            SelectFolder = (string)listBoxFolders.SelectedItem;
        }
    }
}
