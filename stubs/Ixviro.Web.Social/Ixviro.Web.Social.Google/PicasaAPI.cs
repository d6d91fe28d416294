// Stand-in for the maker's Ixviro.Web.Social Picasa client (not served by any registry): the
// calls 019's Picasa providers and album view models make. The API works only for a signed-in
// PicasaService, and none is here: each call answers "not signed in".
using System;
using System.Collections.Generic;
using Ixviro.Web.Social.Exceptions;
using Ixviro.Web.Social.Google.Photos;

namespace Ixviro.Web.Social.Google.Picasa
{
    public class PicasaUserInfo
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string ProfileImage { get; set; }
    }

    public class PicasaAlbum
    {
        public class AlbumProperties
        {
            public string Id { get; set; }
            public string AlbumTitle { get; set; }
            public string AlbumSummary { get; set; }
            public uint NumPhotos { get; set; }
            /// <summary>A PicasaPrivacies name.</summary>
            public string Access { get; set; }
        }

        public AlbumProperties Properties { get; set; }
        public string CoverUrl { get; set; }
    }

    public class PicasaFileUploadData
    {
        public string FilePath { get; set; }
        public string MimeType { get; set; }
        public string Summary { get; set; }
        public string Comment { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    public class PicasaAPI : SocialApiBase
    {
        public PicasaAPI(PicasaService service)
            : base("Picasa")
        {
        }

        public static bool IsValidAlbumName(string name)
        {
            return PicasaService.IsValidAlbumName(name);
        }

        public PicasaUserInfo GetUserInfo()
        {
            throw new NotSignedInException("Picasa");
        }

        public IList<PicasaAlbum> GetAlbums()
        {
            throw new NotSignedInException("Picasa");
        }

        public PicasaAlbum CreateAlbum(string title, string summary, PicasaPrivacies access)
        {
            if (!IsValidAlbumName(title)) throw new ArgumentException("Invalid album name.", "title");
            throw new NotSignedInException("Picasa");
        }

        public FileUploadInfo AddDocumentToAlbum(string albumId, PicasaFileUploadData data)
        {
            throw new NotSignedInException("Picasa");
        }
    }
}
