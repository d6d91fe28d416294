// Stand-in for the maker's Ixviro.Web.Social Picasa client (not served by any registry): the
// calls 010's Picasa providers and 019's album view models make. The API works only for a
// signed-in PicasaService; its albums and photos are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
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
        private readonly PicasaService service;

        public PicasaAPI(PicasaService service)
            : base("Picasa")
        {
            this.service = service;
            this.AccessToken = service == null ? null : service.Token;
        }

        public static bool IsValidAlbumName(string name)
        {
            return PicasaService.IsValidAlbumName(name);
        }

        public PicasaUserInfo GetUserInfo()
        {
            SocialAccount account = this.Account;
            return new PicasaUserInfo { Id = account.UserId, UserName = this.service.UserName ?? account.UserId, FullName = this.service.UserName ?? "" };
        }

        public IList<PicasaAlbum> GetAlbums()
        {
            return this.Account.GetAlbums().Select(ToAlbum).ToList();
        }

        public PicasaAlbum CreateAlbum(string title, string summary, PicasaPrivacies access)
        {
            if (!IsValidAlbumName(title)) throw new ArgumentException("Invalid album name.", "title");
            return ToAlbum(this.Account.CreateAlbum(title, summary, access.ToString()));
        }

        public FileUploadInfo AddDocumentToAlbum(string albumId, PicasaFileUploadData data)
        {
            FileUploadInfo result = this.Upload(new FileUploadInfo(), data.FilePath, "Picasa", "Upload", albumId,
                data.Summary, data.Comment, FileUploadInfo.States.Finished);
            if (result.State == FileUploadInfo.States.Finished && data.Latitude.HasValue && data.Longitude.HasValue)
            {
                SocialFile file = this.Account.FindFile(result.OnlineFileId);
                file.Latitude = data.Latitude;
                file.Longitude = data.Longitude;
            }
            return result;
        }

        private static PicasaAlbum ToAlbum(SocialAlbum album)
        {
            return new PicasaAlbum
            {
                Properties = new PicasaAlbum.AlbumProperties
                {
                    Id = album.Id, AlbumTitle = album.Name, AlbumSummary = album.Description, NumPhotos = (uint)album.Count, Access = album.Privacy
                }
            };
        }
    }
}
