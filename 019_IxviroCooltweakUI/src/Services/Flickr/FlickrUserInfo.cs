/*
 * Holds a Flickr profile, its upload status and the account's default upload preferences.
 * Identity, display name and icon path are exposed through the AuthenticatedUserInfo overrides.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Web.Social.Flickr;

namespace Ixviro.Cooltweak.UI.Services.Flickr
{
    public class FlickrUserInfo : AuthenticatedUserInfo
    {
        public Person User { get; private set; }
        public UserStatus Status { get; private set; }
        public UserGeoPermissions GeoPermissions { get; set; }
        public FlickrContentType DefaultContentType { get; set; }
        public HiddenFromSearch DefaultHiddenFromSearch { get; set; }
        public PrivacyFilter DefaultPrivacyFilter { get; set; }
        public FlickrSafetyLevel DefaultSafetyLevel { get; set; }

        public FlickrUserInfo(Person user, UserStatus status)
        {
            User = user;
            Status = status;
        }

        public override string Id
        {
            get { return User==null ? null : User.UserId; }
        }

        public override string DisplayName
        {
            // Falls back to UserName when RealName is null or empty; for example, RealName "" and
            // UserName "abc" gives "abc".
            get { return User==null ? null : (!string.IsNullOrEmpty(User.RealName) ? User.RealName : User.UserName); }
        }

        public override string ProfilePicturePath
        {
            // Unlike Id and DisplayName, this reads User without a null check, so it requires a
            // profile to be present.
            get { return UtilityMethods.BuddyIcon(User.IconServer, User.IconFarm, User.UserId); }
        }
    }
}
