using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalmeLix;
using Xunit;
using static MiveLor.Tests.Client.Dialogs;

namespace MiveLor.Tests.Client
{
    public class CloudSettingFormTests : IDisposable
    {
        public CloudSettingFormTests()
        {
            // Each test starts from an empty, saved account list, so earlier tests cannot leave
            // accounts behind.
            Properties.Settings.Default.AccountDataList = new List<AccountData>();
            Properties.Settings.Default.Save();
        }

        public void Dispose()
        {
            StandIns.Use();
            BoxAccount.ClientID = "";
            BoxAccount.ClientSecret = "";
        }

        /// <summary>
        /// Selects the local PC type, types the folder, and queues OK for the folder dialog before
        /// clicking the button that opens it.
        /// </summary>
        private static void ChooseLocalFolder(Form form, Dialogs dialogs, string folder)
        {
            Check(form, "radioButtonLocalPC");
            // Current(form) is the panel for the selected type, so it is looked up again after the
            // radio button changes.
            Find<TextBox>(Current(form), "textBoxFolderName").Text = folder;
            dialogs.Then(DialogResult.OK);
            Click(Current(form), "buttonSelectFolder");
        }

        [Fact]
        public void LocalFolderIsReturnedAndAUncPathIsRefused()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "local-" + Guid.NewGuid().ToString("N"))).FullName;
            var form = new CloudSettingForm(null);
            string uncMessage = null;
            bool uncOK = true;
            using (var dialogs = new Dialogs())
            {
                var result = Run(form, () =>
                {
                    // A UNC path is refused with a message on the label, and OK stays disabled.
                    ChooseLocalFolder(form, dialogs, @"\\server\share");
                    uncMessage = Find<Label>(Current(form), "labelSelectFolder").Text;
                    uncOK = Find<Button>(form, "buttonOK").Enabled;
                    // A real folder chosen afterwards clears the refusal, so OK can close the
                    // form.
                    ChooseLocalFolder(form, dialogs, folder);
                    Click(form, "buttonOK");
                });
                Assert.Equal(DialogResult.OK, result);
            }
            Assert.Equal("UNC形式での指定は出来ません", uncMessage);
            Assert.False(uncOK);
            Assert.IsType<LocalPCAccount>(form.ResultTarget);
            Assert.Equal(folder, form.ResultTarget.TargetName);
        }

        [Fact]
        public void AnAccountOpensBeforeAnyAccountListIsSaved()
        {
            // A null list is what the settings hold when no account list has ever been saved.
            Properties.Settings.Default.AccountDataList = null;
            var form = new CloudSettingForm(new LocalPCAccount { TargetName = Path.GetTempPath() });
            Assert.Equal(DialogResult.OK, Run(form, () => Click(form, "buttonOK")));
            Assert.Equal(Path.GetTempPath(), form.ResultTarget.TargetName);
        }

        [Theory]
        [InlineData("radioButtonAmazonS3")]
        [InlineData("radioButtonMicrosoftAzure")]
        public void ConnectionTestWithTheStandInStoppedReportsNoAnswer(string type)
        {
            // Nothing listens on port 1, as when the stand-ins are stopped.
            Config.AWSServiceURL = "http://127.0.0.1:1";
            // The Azure endpoint is a format string, so it keeps its {0} placeholder.
            Config.AzureBlobEndpoint = "http://127.0.0.1:1/{0}";
            var form = new CloudSettingForm(null);
            bool okEnabled = true, targetEnabled = true;
            // One OK is queued for the failure message box.
            using (var dialogs = new Dialogs().Then(DialogResult.OK))
            {
                Run(form, () =>
                {
                    Check(form, type);
                    var control = Current(form);
                    Find<TextBox>(control, "textBoxAccountID").Text = "devaccount";
                    Find<TextBox>(control, "textBoxAccountKey").Text = "c2VjcmV0";
                    Click(control, "buttonAccountTest");
                    okEnabled = Find<Button>(form, "buttonOK").Enabled;
                    targetEnabled = Find<ComboBox>(control, "comboBoxAccountTarget").Enabled;
                });
                // A refused connection is reported as "no answer", and exactly one message is
                // shown.
                Assert.Equal("接続テストに失敗しました。\nエラー内容：応答が有りませんでした。", Assert.Single(dialogs.Messages));
            }
            // After a failed test neither OK nor the target list is enabled.
            Assert.False(okEnabled);
            Assert.False(targetEnabled);
        }

        [Theory]
        [InlineData("radioButtonAmazonS3", AccountTypes.AmazonS3)]
        [InlineData("radioButtonMicrosoftAzure", AccountTypes.MSAzure)]
        public void ConnectionTestListsTheTargetsAndOKCreatesANewOne(string type, AccountTypes accountType)
        {
            StandIns.Use();
            string listed = StandIns.UniqueName("listed");
            // Only the root carrying RootNamePrifix should be offered; the other one is there to
            // prove the filter.
            StandIns.CreateRoot(accountType, Config.RootNamePrifix + listed);
            string other = StandIns.UniqueName("other");
            StandIns.CreateRoot(accountType, other);
            string created = StandIns.UniqueName("created");
            var account = StandIns.Account(accountType, "");
            var form = new CloudSettingForm(null);
            List<object> targets = null;
            string wrongKeyMessage = null;
            using (var dialogs = new Dialogs())
            {
                var result = Run(form, () =>
                {
                    Check(form, type);
                    var control = Current(form);
                    Find<TextBox>(control, "textBoxAccountID").Text = account.ID;
                    if (accountType == AccountTypes.MSAzure)
                    {
                        Find<TextBox>(control, "textBoxAccountKey").Text = Convert.ToBase64String(new byte[64]);
                        dialogs.Then(DialogResult.OK);
                        Click(control, "buttonAccountTest");
                        wrongKeyMessage = dialogs.Messages[0];
                    }
                    Find<TextBox>(control, "textBoxAccountKey").Text = account.Key;
                    Click(control, "buttonAccountTest");
                    // The target list is read after a successful test.
                    targets = Find<ComboBox>(control, "comboBoxAccountTarget").Items.Cast<object>().ToList();
                    // Typing a name that does not exist yet makes OK ask, through the queued Yes,
                    // before creating it.
                    Find<ComboBox>(control, "comboBoxAccountTarget").Text = created;
                    dialogs.Then(DialogResult.Yes);
                    Click(form, "buttonOK");
                });
                Assert.Equal(DialogResult.OK, result);
                // The last message is the create confirmation, naming the root type and the new
                // target.
                Assert.StartsWith(account.RootTitle + " \"" + created + "\" を作成しますがよろしいですか", dialogs.Messages.Last());
            }
            // The listed target appears without its prefix.
            Assert.Contains(listed, targets);
            Assert.DoesNotContain(other, targets);
            Assert.Equal(created, form.ResultTarget.TargetName);
            if (accountType == AccountTypes.AmazonS3)
            {
                // An S3 bucket created here gets versioning enabled, under the prefixed name.
                Assert.Equal(Amazon.S3.VersionStatus.Enabled, StandIns.S3().GetBucketVersioning(Config.RootNamePrifix + created).VersioningConfig.Status);
            }
            else
            {
                Assert.Equal("接続テストに失敗しました。\nエラー内容：指定されている アクセスキー が一致しません。", wrongKeyMessage);
                // The Azure container is created under the prefixed name.
                Assert.True(StandIns.Azure().GetContainerReference(Config.RootNamePrifix + created).Exists());
            }
        }

        [Fact]
        public void BoxIsAuthorizedTestedAndGivesItsFolderAndDirection()
        {
            string root = Path.Combine(Path.GetTempPath(), "box-" + Guid.NewGuid().ToString("N"));
            // The Box stub reads its account folder from this variable, so a fresh folder with two
            // root folders is used.
            Environment.SetEnvironmentVariable("BOX_STUB_ROOT", root);
            Directory.CreateDirectory(Path.Combine(root, "Documents"));
            Directory.CreateDirectory(Path.Combine(root, "Photos"));
            var form = new CloudSettingForm(null);
            using (var dialogs = new Dialogs())
            {
                Run(form, () =>
                {
                    Check(form, "radioButtonBox");
                    var box = Current(form);
                    dialogs.Then(DialogResult.OK);
                    // Without client credentials, authentication shows the missing-information
                    // message, and the test button stays disabled.
                    Click(box, "buttonAuthentication");
                    Assert.False(Find<Button>(box, "buttonAccountTest").Enabled);

                    BoxAccount.ClientID = "client";
                    BoxAccount.ClientSecret = "secret";
                    // The OAuth dialog is answered by typing a code and pressing OK in it.
                    dialogs.Then(oauth =>
                    {
                        Find<TextBox>(oauth, "textBoxCode").Text = "granted";
                        Click(oauth, "buttonOK");
                        return null;
                    });
                    Click(box, "buttonAuthentication");
                    Click(box, "buttonAccountTest");
                    Assert.Equal("接続テスト済みです", Find<Label>(box, "labelAccountTest").Text);

                    // The folder dialog lists the stub's root folders; Photos is picked.
                    dialogs.Then(select =>
                    {
                        Find<ListBox>(select, "listBoxFolders").SelectedItem = "Photos";
                        Click(select, "buttonOK");
                        return null;
                    });
                    Click(box, "buttonSelectFolder");
                    Check(box, "radioButtonDownload");
                    // Choosing Download leaves cloud priority selected.
                    Assert.True(Find<RadioButton>(box, "radioButtonPriorityCloud").Checked);
                    Click(form, "buttonOK");
                });
                // The only message box in the whole flow is the one from the first,
                // credential-less authentication.
                Assert.Equal(new[] { "アカウント認証に必要な情報がありません。" }, dialogs.Messages);
            }
            Directory.Delete(root, true);
            // The result is read after the folder is deleted, so it comes only from the form, not
            // from the stub.
            var account = Assert.IsType<BoxAccount>(form.ResultTarget);
            Assert.Equal("Photos", account.TargetName);
            Assert.Equal(BackupDirection.Download, account.BackupDirection);
            Assert.Equal(BackupDirPriority.Cloud, account.BackupDirPriority);
            Assert.Equal("Photos", Account.GetExtDataItem(account.ExtData, BoxAccount.Ext_FolderName));
        }

        [Fact]
        public void NamedAccountsAreSavedListedChosenAndDeleted()
        {
            var s3 = new AccountData { Name = "s3", Type = AccountTypes.AmazonS3 };
            s3.SetID("AKID");
            s3.SetKey("secret");
            // Saved in advance, so the form opens with one existing account.
            Properties.Settings.Default.AccountDataList.Add(s3);
            Properties.Settings.Default.Save();

            // OK with a name saves the account.
            var form = new CloudSettingForm(null);
            string badNameMessage = null;
            bool badNameOK = true;
            using (var dialogs = new Dialogs())
            {
                Run(form, () =>
                {
                    ChooseLocalFolder(form, dialogs, Path.GetTempPath());
                    // A name with a forbidden character shows the error and disables OK.
                    Find<ComboBox>(form, "comboBoxAccountName").Text = "a/b";
                    badNameMessage = Find<Label>(form, "labelAccountError").Text;
                    badNameOK = Find<Button>(form, "buttonOK").Enabled;
                    Find<ComboBox>(form, "comboBoxAccountName").Text = "local";
                    Click(form, "buttonOK");
                });
            }
            Assert.False(badNameOK);
            Assert.Equal("使用禁止文字が含まれています", badNameMessage);
            Properties.Settings.Default.Reload();
            // The new account is added after the existing one.
            Assert.Equal(new[] { "s3", "local" }, Properties.Settings.Default.AccountDataList.ConvertAll(x => x.Name));

            // Reopened, the list holds both; choosing one fills its control (and tests it against
            // the S3 stand-in); delete removes it.
            StandIns.Use();
            form = new CloudSettingForm(null);
            using (var dialogs = new Dialogs().Then(DialogResult.OK))
            {
                Run(form, () =>
                {
                    var names = Find<ComboBox>(form, "comboBoxAccountName");
                    // Sorted before comparing, so the order the combo box uses does not matter.
                    Assert.Equal(new[] { "local", "s3" }, names.Items.Cast<string>().OrderBy(x => x));
                    // Selecting a saved account switches the type radio button and fills the
                    // credentials.
                    names.SelectedItem = "local";
                    Assert.True(Find<RadioButton>(form, "radioButtonLocalPC").Checked);
                    names.SelectedItem = "s3";
                    Assert.True(Find<RadioButton>(form, "radioButtonAmazonS3").Checked);
                    Assert.Equal("AKID", Find<TextBox>(Current(form), "textBoxAccountID").Text);
                    Assert.Equal("secret", Find<TextBox>(Current(form), "textBoxAccountKey").Text);
                    Assert.True(Find<Button>(form, "buttonAccountDelete").Enabled);
                    // Delete asks first (the queued OK) and then removes the entry from both the
                    // list and the saved settings.
                    Click(form, "buttonAccountDelete");
                    Assert.DoesNotContain("s3", names.Items.Cast<object>());
                });
                Assert.Equal("選択しているアカウント情報を削除しますか？", Assert.Single(dialogs.Messages));
            }
            Properties.Settings.Default.Reload();
            Assert.Equal("local", Assert.Single(Properties.Settings.Default.AccountDataList).Name);
        }

        [Fact]
        public void AFullListAsksBeforeClosingWithoutSaving()
        {
            // The list is full at the limit of 1, set below.
            Properties.Settings.Default.AccountDataList.Add(new AccountData { Name = "only", Type = AccountTypes.LocalPC });
            int limit = Config.AccountLimit;
            Config.AccountLimit = 1;
            try
            {
                var form = new CloudSettingForm(null);
                bool openAfterNo = false;
                using (var dialogs = new Dialogs())
                {
                    var result = Run(form, () =>
                    {
                        ChooseLocalFolder(form, dialogs, Path.GetTempPath());
                        // No to the first limit message keeps the form open; Yes to the second
                        // closes it without saving.
                        dialogs.Then(DialogResult.No).Then(DialogResult.Yes);
                        Find<ComboBox>(form, "comboBoxAccountName").Text = "another";
                        Click(form, "buttonOK");
                        openAfterNo = form.Visible;
                        Click(form, "buttonOK");
                    });
                    Assert.Equal(DialogResult.OK, result);
                    Assert.All(dialogs.Messages, x => Assert.StartsWith("これ以上アカウントを登録出来ません。", x));
                    Assert.Equal(2, dialogs.Messages.Count);
                }
                Assert.True(openAfterNo);
                // The target is still returned even though the account was not added to the list.
                Assert.NotNull(form.ResultTarget);
                Assert.Equal("only", Assert.Single(Properties.Settings.Default.AccountDataList).Name);
            }
            finally
            {
                Config.AccountLimit = limit;
            }
        }

        [Fact]
        public void AccountDataIsStoredEncryptedAndReadBackThroughTheSettings()
        {
            var guid = Guid.NewGuid();
            var box = new BoxAccount { TokenGuid = guid };
            box.SetExtData(BackupDirection.Upload, BackupDirPriority.NAS, "Backup");
            var data = new AccountData { Name = "box", Type = AccountTypes.Box };
            // The Box account's ID comes from its TokenGuid, which GetGuid gives back after the
            // reload.
            data.SetID(box.ID);
            data.SetKey("");
            data.SetExtData(box.ExtData);
            // The extra data is stored encrypted, so the folder name does not appear as plain
            // text.
            Assert.DoesNotContain("Backup", data.EncryptedExtData);
            Properties.Settings.Default.AccountDataList.Add(data);
            Properties.Settings.Default.Save();

            Properties.Settings.Default.Reload();
            var read = Assert.Single(Properties.Settings.Default.AccountDataList);
            Assert.Equal("box", read.Name);
            Assert.Equal(AccountTypes.Box, read.Type);
            Assert.Equal(guid, read.GetGuid());
            Assert.Equal(box.ExtData, read.GetExtData());
            Assert.True(read.IsSameAccount(box));
            box.SetExtData(BackupDirection.Download, BackupDirPriority.Cloud, "Backup");
            // IsSameAccount compares the extra data too, so changing the direction makes it
            // differ.
            Assert.False(read.IsSameAccount(box));
            // An AccountData with nothing set has no GUID.
            Assert.Null(new AccountData().GetGuid());
        }
    }
}
