// Stand-in for the maker's Ixviro.Web.Social Twitter client (not served by any registry): the
// calls 019's Twitter providers make. No network: no access token can be had for a request token
// here, so the client is never signed in and each account call answers "not signed in".
using System;
using System.Collections.Generic;
using Ixviro.Web.Social.Exceptions;

namespace Ixviro.Web.Social.Twitter
{
    public class TwitterService : SocialApiBase
    {
        public TwitterService(string consumerKey, string consumerSecret)
            : base("Twitter")
        {
        }

        /// <summary>A request token made here; it only names the sign-in started with it.</summary>
        public OAuthRequestToken GetRequestToken()
        {
            return new OAuthRequestToken { Token = Guid.NewGuid().ToString("N") };
        }

        public Uri GetAuthorizationUri(OAuthRequestToken requestToken)
        {
            return new Uri("https://api.twitter.com/oauth/authorize?oauth_token=" + Uri.EscapeDataString(requestToken.Token));
        }

        /// <summary>No server can exchange the sign-in page's verifier here: not signed in.</summary>
        public OAuthAccessToken GetAccessToken(OAuthRequestToken requestToken, string verifier)
        {
            throw new NotSignedInException("Twitter");
        }

        public void AuthenticateWith(string token, string tokenSecret)
        {
        }

        public TwitterHelpConfiguration GetHelpConfiguration()
        {
            throw new NotSignedInException("Twitter");
        }

        public TwitterUser GetUserProfile()
        {
            throw new NotSignedInException("Twitter");
        }

        public TwitterApplicationRateLimitStatus GetApplicationRateLimiteStatus()
        {
            throw new NotSignedInException("Twitter");
        }

        public TwitterFileUploadInfo UploadMedia(TwitterFileUploadData data)
        {
            throw new NotSignedInException("Twitter");
        }

        public TwitterStatus SendTweet(string status, bool isSensitive, string inReplyToStatusId, double? latitude, double? longitude,
            bool displayCoordinates, string placeId, IList<string> mediaIds)
        {
            throw new NotSignedInException("Twitter");
        }
    }
}
