/*
 * Extends the shared organize-document context so it also carries a selected UserAlbumVM.
 */
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Services.Facebook
{
	public class FacebookOrganizeDocumentContext : OrganizeDocumentContext
	{
		public UserAlbumVM SelectedAlbum { get; set; }
	}
}
