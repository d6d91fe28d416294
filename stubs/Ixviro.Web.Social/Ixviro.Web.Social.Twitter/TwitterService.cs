// Stand-in for the maker's Ixviro.Web.Social Twitter client (not served by any registry): the
// calls 019's and 010's Twitter providers make. No network: the client is signed in only once
// AuthenticateWith is given a token (a test's own call); media and statuses are kept in memory.
using System;
using System.Collections.Generic;
using Ixviro.Web.Social.Exceptions;

namespace Ixviro.Web.Social.Twitter
{
    public class TwitterService : SocialApiBase
    {
        private const int StatusMaxLength = 140;
        private const int ReservedPerMedia = 23;
        private readonly List<TwitterStatus> statuses = new List<TwitterStatus>();

        public TwitterService(string consumerKey, string consumerSecret)
            : base("Twitter")
        {
        }

        /// <summary>A request token made here; it only names the sign-in started with it.</summary>
        public OAuthRequestToken GetRequestToken()
        {
            return new OAuthRequestToken { Token = Guid.NewGuid().ToString("N"), TokenSecret = Guid.NewGuid().ToString("N") };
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
            this.AccessToken = token;
        }

        public TwitterHelpConfiguration GetHelpConfiguration()
        {
            SocialAccount account = this.Account;
            return new TwitterHelpConfiguration { characters_reserved_per_media = ReservedPerMedia, photo_size_limit = 5 * 1024 * 1024 };
        }

        public TwitterUser GetUserProfile()
        {
            SocialAccount account = this.Account;
            return new TwitterUser { Id = account.UserId, ScreenName = account.UserId, Name = "", IsGeoEnabled = true };
        }

        public TwitterApplicationRateLimitStatus GetApplicationRateLimiteStatus()
        {
            SocialAccount account = this.Account;
            return new TwitterApplicationRateLimitStatus();
        }

        public TwitterFileUploadInfo UploadMedia(TwitterFileUploadData data)
        {
            string action = data.ProgressInfo == null ? "UploadMedia" : data.ProgressInfo.Action;
            string serviceId = data.ProgressInfo == null ? "Twitter" : data.ProgressInfo.ServiceId;
            TwitterFileUploadInfo result = this.Upload(new TwitterFileUploadInfo(), data.FilePath, serviceId, action, null, null, null, FileUploadInfo.States.Success);
            if (result.State == FileUploadInfo.States.Success) result.Media = new TwitterMedia { MediaId = result.OnlineFileId };
            return result;
        }

        /// <summary>Posts a status; null when it is too long or names media that was not uploaded.</summary>
        public TwitterStatus SendTweet(string status, bool isSensitive, string inReplyToStatusId, double? latitude, double? longitude,
            bool displayCoordinates, string placeId, IList<string> mediaIds)
        {
            SocialAccount account = this.Account;
            int maxLength = StatusMaxLength - (mediaIds != null && mediaIds.Count > 0 ? ReservedPerMedia : 0);
            if (string.IsNullOrEmpty(status) || status.Length > maxLength) return null;
            try
            {
                if (mediaIds != null) foreach (string id in mediaIds) account.FindFile(id);
            }
            catch (ArgumentException)
            {
                return null;
            }
            var tweet = new TwitterStatus { Id = Guid.NewGuid().ToString("N"), Text = status };
            if (displayCoordinates)
            {
                tweet.Latitude = latitude;
                tweet.Longitude = longitude;
            }
            lock (this.statuses) this.statuses.Add(tweet);
            return tweet;
        }
    }
}
