// Stand-in for the Box SDK's sign-in (see BoxStore.cs): a plain stand-in whose refresh issues
// fresh random tokens; it talks to no server.
using Box.V2.Config;
using Box.V2.Converter;
using Box.V2.Services;
using System;
using System.Threading.Tasks;

namespace Box.V2.Auth
{
    public class OAuthSession
    {
        public OAuthSession(string accessToken, string refreshToken, int expiresIn, string tokenType)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresIn = expiresIn;
            TokenType = tokenType;
        }

        public string AccessToken { get; private set; }
        public string RefreshToken { get; private set; }
        public int ExpiresIn { get; private set; }
        public string TokenType { get; private set; }

        internal static OAuthSession CreateNew()
        {
            // The tokens are random and the lifetime is fixed at 3600 seconds, whereas Box returns
            // both from its token endpoint.
            return new OAuthSession(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"), 3600, "bearer");
        }
    }

    public class SessionAuthenticatedEventArgs : EventArgs
    {
        public SessionAuthenticatedEventArgs(OAuthSession session)
        {
            Session = session;
        }

        public OAuthSession Session { get; private set; }
    }

    public class AuthRepository
    {
        /// <summary>
        /// The config, service and converter arguments are ignored here. The Box SDK keeps them for
        /// its token requests.
        /// </summary>
        public AuthRepository(BoxConfig boxConfig, BoxService boxService, BoxJsonConverter converter, OAuthSession session = null)
        {
            Session = session;
        }

        public OAuthSession Session { get; private set; }

        public event EventHandler<SessionAuthenticatedEventArgs> SessionAuthenticated;

        /// <summary>Exchanges the code given at the authorize address for a new session.</summary>
        public Task<OAuthSession> AuthenticateAsync(string authCode)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(authCode))
                {
                    throw BoxStore.Error(System.Net.HttpStatusCode.BadRequest, "invalid_grant", "Auth code is missing");
                }
                Session = OAuthSession.CreateNew();
                return Session;
            });
        }

        public Task<OAuthSession> RefreshAccessTokenAsync(string accessToken)
        {
            return Task.Run(() =>
            {
                Session = OAuthSession.CreateNew();
                SessionAuthenticated?.Invoke(this, new SessionAuthenticatedEventArgs(Session));
                return Session;
            });
        }
    }
}

namespace Box.V2.Config
{
    public class BoxConfig
    {
        public BoxConfig(string clientId, string clientSecret, Uri redirectUri = null)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            RedirectUri = redirectUri;
        }

        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
        public Uri RedirectUri { get; private set; }

        /// <summary>
        /// Where the user grants access. The stand-in has no sign-in page: any code entered
        /// afterwards is accepted.
        /// </summary>
        public Uri AuthCodeUri
        {
            get { return new Uri(System.IO.Path.Combine(BoxStore.Root, "authorize")); }
        }
    }
}

namespace Box.V2.Converter
{
    public class BoxJsonConverter
    {
    }
}

namespace Box.V2.Request
{
    public class HttpRequestHandler
    {
    }
}

namespace Box.V2.Services
{
    public class BoxService
    {
        public BoxService(Request.HttpRequestHandler handler)
        {
        }
    }
}
