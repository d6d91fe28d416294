/*
 * Wraps a Twitter user as the app's authenticated-user record: ID, display name, screen name and
 * picture are read from User and are null when User is absent, while Configuration, once set,
 * supplies the per-media character reservation used for the status length limit.
 */
using Ixviro.Web.Social.Twitter;

namespace Ixviro.Cooltweak.UI.Services.Twitter
{
    public class TwitterUserInfo: AuthenticatedUserInfo
    {
        public TwitterUser User { get; set; }

        public TwitterHelpConfiguration Configuration { get; set; }

        public TwitterApplicationRateLimitStatus ApplicationRateLimits { get; set; }

        public override string Id { get { return (User != null ? User.Id : null); } }
        public override string DisplayName
        {
            get
            {
                var name = (User != null ? User.Name : null);
                // When the user has no name, this falls back to ScreenName, which is "@" plus the
                // handle.
                return string.IsNullOrEmpty(name) ? ScreenName : name;
            }
        }
        public string ScreenName { get { return (User != null ? "@" + User.ScreenName : null); } }
        public override string ProfilePicturePath { get { return (User != null ? User.ProfileImageUrl : null); } }

        public TwitterUserInfo(TwitterUser user)
        {
            User = user;
        }

        public int GetStatusMaxLength(bool hasMedia)
        {
            var result = 140;

            if (hasMedia)
            {
                // With media and no Configuration loaded, 140 - 30 = 110 characters remain.
                result -= Configuration != null ? Configuration.characters_reserved_per_media : 30;
            }

            return result;
        }
    }
}
