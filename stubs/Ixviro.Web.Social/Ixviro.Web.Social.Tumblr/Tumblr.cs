// Stand-in for the maker's Ixviro.Web.Social Tumblr client (not served by any registry): the
// calls 019's Tumblr provider and TumblrWebLoginVM make. No network: an access token can't be had
// from the sign-in page here, so the API is never signed in.

namespace Ixviro.Web.Social.Tumblr
{
    public class TumblrOAuth : OAuthClient
    {
        public TumblrOAuth(string consumerKey, string consumerSecret)
            : base("https://www.tumblr.com/oauth/authorize", "Tumblr")
        {
        }
    }

    public class TumblrAPI : SocialApiBase
    {
        public TumblrAPI(string serviceId, TumblrOAuth.OAuthAccessToken accessToken)
            : base("Tumblr")
        {
        }
    }
}
