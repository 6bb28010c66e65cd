/*
 * Checks the static helpers shared by the account types: they parse tab-separated Key=Value extra
 * data, find and strip characters that cannot be used in names, and round-trip an OAuth2 token
 * through its registry string.
 */
using System;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.CalmeLix
{
    public class AccountTests
    {
        [Fact]
        public void ExtDataPairsAreParsedAndLookedUp()
        {
            // Of the four tab-separated parts, "bad" has no '=' and "a=b=c" has two, so only two
            // pairs are kept.
            var dic = Account.ParseExtData("Direction=Download\tbad\tPriority=NAS\ta=b=c");
            Assert.Equal(2, dic.Count);
            Assert.Equal("Download", dic["Direction"]);
            Assert.Equal("NAS", dic["Priority"]);
            // A null string gives an empty dictionary, not an exception.
            Assert.Empty(Account.ParseExtData(null));

            Assert.Equal("NAS", Account.GetExtDataItem("Direction=Upload\tPriority=NAS", "Priority"));
            // The key lookup is case-sensitive: "direction" does not match "Direction".
            Assert.Null(Account.GetExtDataItem("Direction=Upload", "direction"));
            Assert.Null(Account.GetExtDataItem("a=b=c", "a"));

            var box = new BoxAccount();
            // SetExtData writes direction, priority and folder name into ExtData, and the typed
            // properties read them back from it.
            box.SetExtData(BackupDirection.Download, BackupDirPriority.Cloud, "Photos");
            Assert.Equal(BackupDirection.Download, box.BackupDirection);
            Assert.Equal(BackupDirPriority.Cloud, box.BackupDirPriority);
            Assert.Equal("Photos", Account.GetExtDataItem(box.ExtData, BoxAccount.Ext_FolderName));
        }

        /// <summary>
        /// The cases cover a control character, a surrogate pair, leading and trailing spaces, the
        /// names "." and "..", and Windows-reserved characters; the replacement removes each of
        /// them.
        /// </summary>
        [Theory]
        [InlineData("name\u0001.txt", "name.txt")]
        [InlineData("a\U0001F600b", "ab")]
        [InlineData(" lead", "lead")]
        [InlineData("trail ", "trail")]
        [InlineData(".", "")]
        [InlineData("..", "")]
        [InlineData("a:b*c?.txt", "abc.txt")]
        public void IllegalNamesAreFoundAndReplaced(string name, string replaced)
        {
            foreach (IAccount account in new IAccount[] { new AmazonS3Account(), new BoxAccount(), new MSAzureAccount(), new LocalPCAccount() })
            {
                Assert.True(account.CheckIlligalFileNameCode(name));
                Assert.True(account.CheckIlligalFolderNameCode(name));
                Assert.Equal(replaced, account.ReplaceIlligalFileNameCode(name));
                Assert.Equal(replaced, account.ReplaceIlligalFolderNameCode(name));
                // A space before the extension and non-ASCII letters are both allowed.
                Assert.False(account.CheckIlligalFileNameCode("普通の名前 .txt"));
            }
        }

        [Fact]
        public void TokenRegistryStringRoundTripsAndAMalformedOneIsEmpty()
        {
            var time = new DateTime(2026, 1, 2, 3, 4, 5);
            var token = new OAuth2Token("access-token", "refresh-token", time, time.AddHours(1));
            // Only the "Registory" format writes the fields; plain ToString() gives an empty
            // string.
            var copy = new OAuth2Token(token.ToString("Registory"));
            Assert.Equal("access-token", copy.AccessToken);
            Assert.Equal("refresh-token", copy.RefreshToken);
            Assert.Equal(time, copy.LastAccessTime);
            Assert.Equal(time.AddHours(1), copy.LastRefreshTime);
            Assert.True(copy.EqualToken(token));
            Assert.Equal("", token.ToString());

            var info = OAuth2TokenInfo.Deserialization(new OAuth2TokenInfo(Guid.NewGuid(), token).Serialization()).Value;
            Assert.Equal("access-token", info.Token.AccessToken);

            // A five-field string that is not in the expected form is rejected whole, so the token
            // is not ready and its access token is empty.
            var malformed = new OAuth2Token("1\tx\ty\t260102030405\t260102030405");
            Assert.False(malformed.IsReady);
            Assert.Equal("", malformed.AccessToken);
            // A string with too few fields is not ready either.
            Assert.False(new OAuth2Token("0\tx\ty").IsReady);
        }
    }
}
