/*
 * Maps a Picasa album onto the common album view model and adds its access level to the tooltip
 * when that level is known.
 */
using System;
using System.Linq;
using System.Text;
using Ixviro.Web.Social.Google.Photos;
using Ixviro.Web.Social.Google.Picasa;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    using Ixviro.Cooltweak.Editor;
    using Ixviro.Cooltweak.Editor.ViewModels;
    using Ixviro.Web;
    using Ixviro.Web.Social;
    using Ixviro.Wpf;
    using Ixviro.Wpf.ViewModels;

    public class PicasaAlbumVM : UserAlbumVM
    {
        #region Properties
        public PicasaPrivacies Privacy { get; set; }
        #endregion

        #region Construction
        public PicasaAlbumVM()
        {
        }

        public PicasaAlbumVM(PicasaAlbum album)
        {
            this.Description = album.Properties.AlbumSummary;
            this.Id = album.Properties.Id;
            // NumPhotos is cast to int to fill ItemCount.
            this.ItemCount = (int)album.Properties.NumPhotos;
            this.Name = album.Properties.AlbumTitle;
            // string.Concat turns the cover URL into text and yields an empty string when it is
            // null.
            this.ThumbUrl = string.Concat(album.CoverUrl);
            this.IsEnabled = true;

            this.Privacy = album.Properties.Access.ConvertTo(PicasaPrivacies.Undefined);

            // When Privacy is Undefined no tooltip line is added; otherwise its translation is
            // lowercased, with a missing translation becoming empty.
            if (Privacy != PicasaPrivacies.Undefined)
            {
                this.TooltipData.Add(Translator.GetString("Common_Access"), (Translator.GetString(Privacy) ?? "").ToLowerInvariant());
            }
        }
        #endregion
    }
}
