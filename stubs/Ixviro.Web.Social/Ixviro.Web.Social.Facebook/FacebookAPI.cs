// Stand-in for the maker's Ixviro.Web.Social Facebook client (not served by any registry): the
// calls 019's Facebook providers and album view models make. No network: the API is signed in
// only with the access token it is built with, and keeps that account's albums and photos in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Web.Social.Facebook;

namespace Ixviro.Web.Social
{
    public class FacebookAPI : SocialApiBase
    {
        private const string DialogUrl = "https://www.facebook.com/";
        private readonly string serviceId;

        public FacebookAPI(ApiVersions apiVersion, string applicationId, string serviceId, string accessToken)
            : base("Facebook")
        {
            this.serviceId = serviceId;
            this.AccessToken = accessToken;
        }

        /// <summary>The sign-in page address that ends on one of the two navigation urls.</summary>
        public static Uri GetTokenLoginUrl(ApiVersions apiVersion, string applicationId, IList<FacebookPermissions> permissions,
            string successNavigationUrl, string failureNavigationUrl, string responseType, string display)
        {
            var query = new List<string>
            {
                "client_id=" + Uri.EscapeDataString(applicationId ?? ""),
                "redirect_uri=" + Uri.EscapeDataString(successNavigationUrl ?? ""),
                "cancel_url=" + Uri.EscapeDataString(failureNavigationUrl ?? ""),
                "response_type=" + Uri.EscapeDataString(responseType ?? "token"),
                "scope=" + Uri.EscapeDataString(string.Join(",", (permissions ?? new List<FacebookPermissions>()).Select(ToScope)))
            };
            if (!string.IsNullOrEmpty(display)) query.Add("display=" + Uri.EscapeDataString(display));
            return new Uri(DialogUrl + ApiVersionName(apiVersion) + "/dialog/oauth?" + string.Join("&", query));
        }

        /// <summary>A name is valid when it is not blank and at most 65 characters long.</summary>
        public static bool IsValidAlbumName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.Trim().Length <= 65;
        }

        /// <summary>The given privacies and every narrower one (Everyone, friends of friends, friends, self).</summary>
        public static IEnumerable<FacebookPrivacies> GetIncludedPrivacies(IEnumerable<FacebookPrivacies> privacies)
        {
            int widest = privacies.Select(Rank).DefaultIfEmpty(-1).Max();
            return Enum.GetValues(typeof(FacebookPrivacies)).Cast<FacebookPrivacies>().Where(p => Rank(p) >= 0 && Rank(p) <= widest);
        }

        public ApiUserPublicProfile GetUserPublicProfile()
        {
            SocialAccount account = this.Account;
            return new ApiUserPublicProfile { Id = account.UserId, Name = account.UserId };
        }

        /// <summary>No picture is held for a stand-in account.</summary>
        public ApiUserProfilePicture GetApiUserProfilePicture(ProfilePictureSizes size)
        {
            SocialAccount account = this.Account;
            return new ApiUserProfilePicture();
        }

        public FacebookAppPrivacySettingsInfo GetUserApplicationPrivacySettings()
        {
            SocialAccount account = this.Account;
            return new FacebookAppPrivacySettingsInfo { Value = FacebookPrivacies.Everyone };
        }

        /// <summary>The token grants every permission.</summary>
        public IList<ApiUserAppPermission> GetApiUserAppPermissions()
        {
            SocialAccount account = this.Account;
            return Enum.GetValues(typeof(FacebookPermissions)).Cast<FacebookPermissions>()
                .Select(p => new ApiUserAppPermission { Permission = p, IsEnabled = true }).ToList();
        }

        public IList<FacebookAlbumInfo> GetAlbums()
        {
            return this.Account.GetAlbums().Select(ToInfo).ToList();
        }

        public FacebookAlbumInfo CreateAlbum(string name, string description, FacebookPrivacies privacy)
        {
            if (!IsValidAlbumName(name)) throw new FacebookApiException("ValidationFailed", "Invalid album name.");
            return ToInfo(this.Account.CreateAlbum(name, description, privacy.ToString()));
        }

        /// <summary>Uploads a photo into an album, or into the user's own space when given the user's id.</summary>
        public FacebookFileUploadInfo AddDocumentToContainer(string containerId, FacebookFileUploadData data)
        {
            return this.Upload(new FacebookFileUploadInfo(), data.FilePath, this.serviceId, "Upload", containerId,
                FileUploadInfo.States.Processed);
        }

        private static FacebookAlbumInfo ToInfo(SocialAlbum album)
        {
            return new FacebookAlbumInfo
            {
                Id = album.Id,
                Name = album.Name,
                Description = album.Description,
                Count = album.Count,
                IsUploadEnabled = true,
                Privacy = (FacebookPrivacies)Enum.Parse(typeof(FacebookPrivacies), album.Privacy),
                Type = FacebookAlbumInfo.AlbumTypes.Normal
            };
        }

        private static int Rank(FacebookPrivacies privacy)
        {
            switch (privacy)
            {
                case FacebookPrivacies.Self:
                case FacebookPrivacies.Private: return 0;
                case FacebookPrivacies.All_Friends: return 1;
                case FacebookPrivacies.Shared_Friends: return 2;
                case FacebookPrivacies.Everyone:
                case FacebookPrivacies.EVERYONE:
                case FacebookPrivacies.Public: return 3;
                default: return -1;
            }
        }

        private static string ToScope(FacebookPermissions permission)
        {
            return permission == FacebookPermissions.UserPhotos ? "user_photos" : "user_videos";
        }

        private static string ApiVersionName(ApiVersions version)
        {
            return version.ToString().ToLowerInvariant().Replace('_', '.');
        }
    }
}
