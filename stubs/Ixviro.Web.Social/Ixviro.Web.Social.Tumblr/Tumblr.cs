// Stand-in for the maker's Ixviro.Web.Social Tumblr client (not served by any registry): the
// calls 019's Tumblr provider and 010's TumblrWebLoginVM make. No network: an access token can't
// be had from the sign-in page here, so the API is signed in only with a token a test makes.
using System;
using Ixviro.Web.Social.Exceptions;

namespace Ixviro.Web.Social.Tumblr
{
    public class TumblrOAuth
    {
        public TumblrOAuth(string consumerKey, string consumerSecret)
        {
            this.ConsumerKey = consumerKey;
        }

        public string ConsumerKey { get; private set; }

        public string GetOAuthAutorizeUrl(string callbackUrl)
        {
            return "https://www.tumblr.com/oauth/authorize?oauth_callback=" + Uri.EscapeDataString(callbackUrl ?? "");
        }

        /// <summary>Reads the authorized request token from the sign-in page's callback address.</summary>
        public bool TryParse(string url, out OAuthAuthorizedRequestToken requestToken)
        {
            string token, verifier;
            requestToken = OAuthCallback.TryRead(url, out token, out verifier) ? new OAuthAuthorizedRequestToken(token, verifier) : null;
            return requestToken != null;
        }

        /// <summary>No server can exchange the request token here: not signed in.</summary>
        public OAuthAccessToken GetAccessToken(OAuthAuthorizedRequestToken requestToken)
        {
            throw new NotSignedInException("Tumblr");
        }

        public class OAuthAuthorizedRequestToken
        {
            public OAuthAuthorizedRequestToken(string token, string verifier)
            {
                this.Token = token;
                this.Verifier = verifier;
            }

            public string Token { get; private set; }
            public string Verifier { get; private set; }
        }

        public class OAuthAccessToken
        {
            public OAuthAccessToken(string token, string tokenSecret)
            {
                this.Token = token;
                this.TokenSecret = tokenSecret;
            }

            public string Token { get; private set; }
            public string TokenSecret { get; private set; }
        }
    }

    public class TumblrAPI : SocialApiBase
    {
        public TumblrAPI(string serviceId, TumblrOAuth.OAuthAccessToken accessToken)
            : base("Tumblr")
        {
            this.AccessToken = accessToken == null ? null : accessToken.Token;
        }
    }
}
