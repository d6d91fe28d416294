// Stand-in for the maker's Ixviro.Web.Social Flickr client (not served by any registry): the
// calls 019's Flickr providers make. No network: the client is signed in only once a
// token is set on AuthToken (a test's own call), and keeps that account's photos in memory.
using System;
using System.Linq;
using Ixviro.Web.Social.Exceptions;

namespace Ixviro.Web.Social.Flickr
{
    public class Flickr : SocialApiBase
    {
        public const string BaseWebUri = "https://www.flickr.com/";

        public Flickr(string apiKey, string sharedSecret)
            : this(apiKey, sharedSecret, null)
        {
        }

        public Flickr(string apiKey, string sharedSecret, string authToken)
            : base("Flickr")
        {
            this.ApiKey = apiKey;
            this.ApiSecret = sharedSecret;
            this.AuthToken = authToken;
        }

        /// <summary>Kept for the callers; the stand-in caches nothing.</summary>
        public static bool CacheDisabled { get; set; }

        public string ApiKey { get; private set; }

        public string ApiSecret { get; private set; }

        public string AuthToken
        {
            get { return this.AccessToken; }
            set { this.AccessToken = value; }
        }

        /// <summary>A name is valid when it is not blank.</summary>
        public static bool IsValidAlbumName(string name)
        {
            return !string.IsNullOrWhiteSpace(name);
        }

        public string AuthCalcWebUrl(AuthLevel level)
        {
            return BaseWebUri + "services/auth/?api_key=" + Uri.EscapeDataString(this.ApiKey ?? "") + "&perms=" + level.ToString().ToLowerInvariant();
        }

        /// <summary>No server can turn the sign-in page's frob into a token here: not signed in.</summary>
        public Auth AuthGetToken(string frob)
        {
            throw new NotSignedInException("Flickr");
        }

        public UserStatus PeopleGetUploadStatus()
        {
            return new UserStatus { UserId = this.Account.UserId, IsUnlimited = true, BandwidthRemaining = long.MaxValue, FileSizeMax = long.MaxValue };
        }

        public Person PeopleGetInfo(string userId)
        {
            SocialAccount account = this.Account;
            return new Person { UserId = userId, UserName = userId, RealName = "" };
        }

        public UserGeoPermissions PrefsGetGeoPerms()
        {
            SocialAccount account = this.Account;
            return new UserGeoPermissions { GeoPermissions = GeoPermissionType.Public };
        }

        public FlickrContentType PrefsGetContentType()
        {
            SocialAccount account = this.Account;
            return FlickrContentType.Photo;
        }

        public HiddenFromSearch PrefsGetHidden()
        {
            SocialAccount account = this.Account;
            return HiddenFromSearch.Visible;
        }

        public PrivacyFilter PrefsGetPrivacy()
        {
            SocialAccount account = this.Account;
            return PrivacyFilter.Public;
        }

        public FlickrSafetyLevel PrefsGetSafetyLevel()
        {
            SocialAccount account = this.Account;
            return FlickrSafetyLevel.Safe;
        }

        public PhotosetCollection PhotosetsGetList()
        {
            var sets = new PhotosetCollection();
            sets.AddRange(this.Account.GetAlbums().Select(ToPhotoset));
            return sets;
        }

        /// <summary>Creates a photoset around a photo already uploaded.</summary>
        public Photoset PhotosetsCreate(string title, string description, string primaryPhotoId)
        {
            SocialAccount account = this.Account;
            account.FindFile(primaryPhotoId);
            SocialAlbum album = account.CreateAlbum(title, description, null);
            album.AddFile(primaryPhotoId);
            return ToPhotoset(album);
        }

        public void PhotosetsAddPhoto(string photosetId, string photoId)
        {
            SocialAccount account = this.Account;
            account.FindFile(photoId);
            account.FindAlbum(photosetId).AddFile(photoId);
        }

        /// <summary>Uploads a photo and returns its id; an abort or a failure is thrown.</summary>
        public string UploadPicture(string filePath, string mimeType, string title, string description, string tags,
            bool isPublic, bool isFamily, bool isFriend, FlickrContentType contentType, FlickrSafetyLevel safetyLevel,
            HiddenFromSearch hiddenFromSearch, FileProgressInfo progressInfo)
        {
            FileUploadInfo result = this.Upload(new FileUploadInfo(), filePath, progressInfo == null ? "Flickr" : progressInfo.ServiceId,
                progressInfo == null ? "Upload" : progressInfo.Action, null, FileUploadInfo.States.Processed);
            if (result.State != FileUploadInfo.States.Processed) throw result.Error;
            return result.OnlineFileId;
        }

        public void PhotosGeoSetLocation(string photoId, double latitude, double longitude)
        {
            this.Account.FindFile(photoId);
        }

        private static Photoset ToPhotoset(SocialAlbum album)
        {
            return new Photoset { PhotosetId = album.Id, Title = album.Name, Description = album.Description, NumberOfPhotos = album.Count };
        }
    }
}
