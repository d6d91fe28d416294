// Stand-in for the maker's Ixviro.Web.Social 500px client (not served by any registry): the calls
// 019's 500px providers, user info and login view model make. No network: an access token can't
// be had from the sign-in page here, so the API is never signed in and each account call answers
// "not signed in".
using System;
using Ixviro.Web.Social.Exceptions;

namespace Ixviro.Web.Social.Web500px
{
    public enum Web500pxCategories
    {
        Uncategorized
    }

    public enum Web500pxLicences
    {
        Standard500pxLicense
    }

    public enum Web500pxPrivacies
    {
        Public,
        Private
    }

    public class Web500pxOAuth : OAuthClient
    {
        public Web500pxOAuth(string consumerKey, string consumerSecret)
            : base("https://api.500px.com/v1/oauth/authorize", "500px")
        {
        }
    }

    /// <summary>The account, with the names the service sends.</summary>
    public class Web500pxUserData
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string userpic_url { get; set; }
        public int? upload_limit { get; set; }
        public DateTime? UploadLimitRenewDate { get; set; }
    }

    public class Web500pxFileUploadData
    {
        public Web500pxFileUploadData(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Tags { get; set; }
        public Web500pxCategories Category { get; set; }
        public Web500pxPrivacies Privacy { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    public class Web500pxFileUploadInfo : FileUploadInfo
    {
    }

    public class Web500pxAPI : SocialApiBase
    {
        public const string ServiceID = "Web500px.Publishing";

        public Web500pxAPI(string serviceId, Web500pxOAuth.OAuthAccessToken accessToken)
            : base("500px")
        {
        }

        public Web500pxUserData GetUser()
        {
            throw new NotSignedInException("500px");
        }

        public Web500pxFileUploadInfo UploadPhoto(Web500pxFileUploadData data)
        {
            throw new NotSignedInException("500px");
        }
    }
}
