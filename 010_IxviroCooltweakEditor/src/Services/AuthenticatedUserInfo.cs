/*
 * Describes an authenticated user through an abstract Id. The Flickr variant takes its Id from
 * Status and holds the user's default content, privacy, safety and search-visibility settings as
 * plain settable properties.
 */
namespace Ixviro.Cooltweak.Editor.Services
{
    using Ixviro.Web.Social.Flickr;

    public abstract class AuthenticatedUserInfo
    {
        public abstract string Id { get; }
    }

    public class FlickrUserInfo : AuthenticatedUserInfo
    {
        public override string Id
        {
            get
            {
                // Id is null until Status is assigned, so callers must handle a missing id.
                if (Status == null)
                {
                    return null;
                }

                return Status.UserId;
            }
        }

        public UserStatus Status { get; set; }

        public UserGeoPermissions GeoPermissions { get; set; }

        public FlickrContentType DefaultContentType { get; set; }

        public HiddenFromSearch DefaultHiddenFromSearch { get; set; }

        public PrivacyFilter DefaultPrivacyFilter { get; set; }

        public FlickrSafetyLevel DefaultSafetyLevel { get; set; }

        public FlickrUserInfo()
        {

        }
    }
}
