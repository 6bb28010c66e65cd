/*
 * Drives BoxAccount.LoginUI against a temporary stub account folder. It checks three results:
 * empty client credentials give an error, valid ones fill the list with the root folders, and an
 * account ID with no token gives the same error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.CalmeLix
{
    public class BoxAccountTests
    {
        [Fact]
        public void LoginUIListsRootFoldersOrSaysWhatIsMissing()
        {
            string root = Path.Combine(Path.GetTempPath(), "box-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("BOX_STUB_ROOT", root);
            // The "D3" format pads to folder000…folder119, so name order matches number order and
            // roots[0] is folder000.
            for (int i = 0; i < 120; i++)
            {
                Directory.CreateDirectory(Path.Combine(root, $"folder{i:D3}"));
            }
            File.WriteAllText(Path.Combine(root, "file.txt"), "not a folder");
            try
            {
                // The dialog keeps the new token as the temporary entry until it is fixed.
                OAuth2TokenManager.TemporaryEntry(new OAuth2Token("access", "refresh"));
                // The ID Guid.Empty is the one that finds the temporary token entry; the random ID
                // at the unknown-token check below finds nothing.
                var account = new BoxAccount { ID = Guid.Empty.ToString() };
                BoxAccount.ClientID = "";
                BoxAccount.ClientSecret = "";
                Assert.Null(account.LoginUI(new List<string>()));
                Assert.Equal("アカウント認証に必要な情報がありません。", account.LastErrorMessage);

                BoxAccount.ClientID = "client";
                BoxAccount.ClientSecret = "secret";
                var roots = new List<string>();
                // Only folders are listed, so the file at the root is left out.
                Assert.NotNull(account.LoginUI(roots));
                Assert.Equal(120, roots.Count);
                Assert.Equal("folder000", roots[0]);
                Assert.DoesNotContain("file.txt", roots);

                var unknownToken = new BoxAccount { ID = Guid.NewGuid().ToString() };
                Assert.Null(unknownToken.LoginUI(roots));
                Assert.Equal("アカウント認証に必要な情報がありません。", unknownToken.LastErrorMessage);
            }
            finally
            {
                // The client credentials are static, so they are cleared to keep them from leaking
                // into later tests.
                BoxAccount.ClientID = "";
                BoxAccount.ClientSecret = "";
                Directory.Delete(root, true);
            }
        }
    }
}
