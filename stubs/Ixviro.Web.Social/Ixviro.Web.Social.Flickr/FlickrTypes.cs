// Stand-in for the maker's Ixviro.Web.Social Flickr client (not served by any registry): the
// account, preference and album types that 019's Flickr provider, user info and view models use.
using System.Collections.Generic;

namespace Ixviro.Web.Social.Flickr
{
    public enum AuthLevel
    {
        Write
    }

    public enum GeoPermissionType
    {
        None,
        Public
    }

    public enum HiddenFromSearch
    {
        Visible,
        Hidden,
        /// <summary>The name 019's upload code gives Visible.</summary>
        Unhidden = Visible
    }

    public enum FlickrContentType
    {
        Photo
    }

    public enum FlickrSafetyLevel
    {
        Safe
    }

    public enum PrivacyFilter
    {
        Public
    }

    public enum FlickrLicenseType
    {
        AllRightsReserved
    }

    public enum FlickrPermissionView
    {
        Public
    }

    public enum FlickrPermissionComment
    {
        AddPermissionEverybody
    }

    public enum FlickrPermissionAddMeta
    {
        AddPermissionEverybody
    }

    public class Auth
    {
        public string Token { get; set; }
    }

    public class Person
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string RealName { get; set; }
        public string IconServer { get; set; }
        public int IconFarm { get; set; }
    }

    public class UserStatus
    {
        public string UserId { get; set; }
        public bool IsPro { get; set; }
        public bool IsUnlimited { get; set; }
        public long BandwidthRemaining { get; set; }
        public long FileSizeMax { get; set; }

        public double BandwidthRemainingKB
        {
            get { return this.BandwidthRemaining / 1024d; }
        }
    }

    public class UserGeoPermissions
    {
        public GeoPermissionType GeoPermissions { get; set; }
    }

    public class Photoset
    {
        public string PhotosetId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int NumberOfPhotos { get; set; }
        public string PhotosetSmallUrl { get; set; }
    }

    public class PhotosetCollection : List<Photoset>
    {
    }

    public static class UtilityMethods
    {
        /// <summary>The address of a user's buddy icon.</summary>
        public static string BuddyIcon(string iconServer, int iconFarm, string userId)
        {
            return string.Format("https://farm{0}.staticflickr.com/{1}/buddyicons/{2}.jpg", iconFarm, iconServer, userId);
        }
    }
}
