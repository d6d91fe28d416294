// Stand-in for the maker's Ixviro.Web.Social Facebook client (not served by any registry): the
// account data types that 019's Facebook provider, user info and album view models read.
namespace Ixviro.Web.Social
{
    public enum FacebookPermissions
    {
        UserPhotos,
        UserVideos
    }

    public enum FacebookPrivacies
    {
        Unknown_FQL_protocol_Application_default,
        Album,
        Self,
        Private,
        All_Friends,
        Shared_Friends,
        Everyone,
        EVERYONE,
        Public
    }

    public enum ProfilePictureSizes
    {
        Normal
    }

    public class ApiUserPublicProfile
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ApiUserProfilePicture
    {
        public string Url { get; set; }
    }

    public class ApiUserAppPermission
    {
        public FacebookPermissions Permission { get; set; }
        public bool IsEnabled { get; set; }
    }

    /// <summary>The widest privacy the user lets the application use.</summary>
    public class FacebookAppPrivacySettingsInfo
    {
        public FacebookPrivacies Value { get; set; }
    }

    public class FacebookAlbumInfo
    {
        public enum AlbumTypes
        {
            Normal,
            Profile,
            Mobile
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Count { get; set; }
        public bool IsUploadEnabled { get; set; }
        public FacebookPrivacies Privacy { get; set; }
        public string CoverImageUrl { get; set; }
        public AlbumTypes Type { get; set; }
    }
}
