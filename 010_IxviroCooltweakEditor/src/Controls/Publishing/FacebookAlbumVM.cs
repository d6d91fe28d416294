/*
 * Builds a selectable album entry from a FacebookAlbumInfo and adds its privacy to the tooltip.
 */
namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    using Ixviro.Web.Social;

    public class FacebookAlbumVM : UserAlbumVM
    {
        #region Properties
        public FacebookAlbumInfo.AlbumTypes AlbumType { get; set; }

        public FacebookPrivacies Privacy { get; set; }
        #endregion

        #region Construction
        public FacebookAlbumVM()
        {
        }

        public FacebookAlbumVM(FacebookAlbumInfo album)
        {
            this.Description = album.Description;
            this.Id = album.Id;
            this.ItemCount = album.Count;
            this.Name = album.Name;
            this.ThumbUrl = album.CoverImageUrl ?? "";
            // Upload rights decide IsEnabled, and ChooseAlbumVM refuses to select a disabled
            // album.
            this.IsEnabled = album.IsUploadEnabled;

            this.Privacy = album.Privacy;
            this.AlbumType = album.Type;

            // No tooltip line is added for None; a missing translation becomes an empty lowercased
            // value.
            if (Privacy != FacebookPrivacies.None)
            {
                this.TooltipData.Add(Translator.GetString("Common_For"), (Translator.GetString(album.Privacy) ?? "").ToLowerInvariant());
            }
        }
        #endregion
    }
}
