/*
 * Tests the shared token store. The constructor opens the service side and writes one token;
 * Dispose reopens the service side to remove it and then destroys the store. A test may destroy
 * the store before Dispose runs, which is why Dispose opens it again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.CalmeLix
{
    /// <summary>
    /// The token memory as the service makes it and the client opens it.
    /// </summary>
    public class OAuth2TokenManagerTests : IDisposable
    {
        private readonly Guid guid = Guid.NewGuid();

        public OAuth2TokenManagerTests()
        {
            OAuth2TokenManager.CreateManagerforService();
            OAuth2TokenManager.UpdateEntry(guid, new OAuth2Token("access", "refresh"));
        }

        public void Dispose()
        {
            OAuth2TokenManager.CreateManagerforService();
            OAuth2TokenManager.RemoveRegistory(guid);
            OAuth2TokenManager.DestroyManager();
        }

        [Fact]
        public void ATokenLargerThanItsEntryIsRefusedAndTheOthersStayReadable()
        {
            var large = Guid.NewGuid();
            // The 600 characters of the two tokens do not fit one entry, so the update throws and
            // leaves no entry behind.
            Assert.Throws<InvalidOperationException>(() => OAuth2TokenManager.UpdateEntry(large, new OAuth2Token(new string('a', 300), new string('r', 300))));
            Assert.Null(OAuth2TokenManager.GetEntry(large));

            var next = Guid.NewGuid();
            OAuth2TokenManager.UpdateEntry(next, new OAuth2Token("next", "refresh"));
            Assert.Equal("next", OAuth2TokenManager.GetEntry(next)?.AccessToken);
            // The refused write does not damage entries written before or after it.
            Assert.Equal("access", OAuth2TokenManager.GetEntry(guid)?.AccessToken);
            OAuth2TokenManager.RemoveRegistory(next);
        }

        [Fact]
        public void TheClientReadsATokenFromSeveralThreadsAtOnce()
        {
            // Opens the client view of the store that the service side created in the constructor.
            OAuth2TokenManager.CreateManagerforApplication(null);
            int missed = 0;
            // 400 reads on up to 8 threads; every one must see the stored access token.
            Parallel.For(0, 400, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i =>
            {
                if (OAuth2TokenManager.GetEntry(guid)?.AccessToken != "access")
                {
                    Interlocked.Increment(ref missed);
                }
            });
            OAuth2TokenManager.DestroyManager();
            Assert.Equal(0, missed);
        }
    }
}
