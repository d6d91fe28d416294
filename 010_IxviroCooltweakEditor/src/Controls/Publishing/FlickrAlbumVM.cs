/*
 * Maps a Flickr photoset onto the common album view model. Every photoset is enabled, and a
 * missing small cover URL becomes an empty string.
 */
namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    using Ixviro.Web.Social.Flickr;

    public class FlickrAlbumVM : UserAlbumVM
    {
        #region Construction
        public FlickrAlbumVM()
        {
        }

        public FlickrAlbumVM(Photoset album)
        {
            this.Description = album.Description;
            this.Id = album.PhotosetId;
            this.ItemCount = album.NumberOfPhotos;
            this.Name = album.Title;
            this.ThumbUrl = album.PhotosetSmallUrl ?? "";
            this.IsEnabled = true;
        }
        #endregion
    }
}
