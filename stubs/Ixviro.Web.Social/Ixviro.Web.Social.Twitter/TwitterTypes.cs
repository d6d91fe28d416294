// Stand-in for the maker's Ixviro.Web.Social Twitter client (not served by any registry): the
// tokens, account data and upload data that 019's Twitter provider and user info use.
namespace Ixviro.Web.Social.Twitter
{
    public static class TwitterConstants
    {
        /// <summary>Ends a status cut to fit the length limit.</summary>
        public const string StatusEllipsis = "...";
    }

    public class OAuthRequestToken
    {
        public string Token { get; set; }
    }

    public class OAuthAccessToken
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }
    }

    public class TwitterUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ScreenName { get; set; }
        public string ProfileImageUrl { get; set; }
        public bool? IsGeoEnabled { get; set; }
    }

    /// <summary>The service's limits, named as the service sends them.</summary>
    public class TwitterHelpConfiguration
    {
        public int characters_reserved_per_media { get; set; }
        public long photo_size_limit { get; set; }
    }

    public class TwitterApplicationRateLimitStatus
    {
    }

    public class TwitterMedia
    {
        public string MediaId { get; set; }
    }

    public class TwitterStatus
    {
    }

    public class TwitterFileUploadData
    {
        public TwitterFileUploadData(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath { get; private set; }
        public FileProgressInfo ProgressInfo { get; set; }
    }

    public class TwitterFileUploadInfo : FileUploadInfo
    {
        public TwitterMedia Media { get; set; }
    }
}
