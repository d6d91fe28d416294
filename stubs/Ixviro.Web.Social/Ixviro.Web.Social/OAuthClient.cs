// Stand-in for the maker's Ixviro.Web.Social library (not served by any registry): the OAuth 1
// sign-in that the Tumblr and 500px clients share. No network: a request token read from the
// sign-in page's callback address can't be exchanged here, so every exchange answers "not
// signed in".
using System;
using Ixviro.Web.Social.Exceptions;

namespace Ixviro.Web.Social
{
    public abstract class OAuthClient
    {
        private readonly string authorizeUrl;
        private readonly string serviceName;

        protected OAuthClient(string authorizeUrl, string serviceName)
        {
            this.authorizeUrl = authorizeUrl;
            this.serviceName = serviceName;
        }

        public string GetOAuthAutorizeUrl(string callbackUrl)
        {
            return authorizeUrl + "?oauth_callback=" + Uri.EscapeDataString(callbackUrl ?? "");
        }

        /// <summary>Reads the authorized request token from the sign-in page's callback address.</summary>
        public bool TryParse(string url, out OAuthAuthorizedRequestToken requestToken)
        {
            requestToken = OAuthCallback.TryRead(url) ? new OAuthAuthorizedRequestToken() : null;
            return requestToken != null;
        }

        /// <summary>No server can exchange the request token here: not signed in.</summary>
        public OAuthAccessToken GetAccessToken(OAuthAuthorizedRequestToken requestToken)
        {
            throw new NotSignedInException(serviceName);
        }

        public class OAuthAuthorizedRequestToken
        {
        }

        public class OAuthAccessToken
        {
        }
    }
}
