/*
 * Contract for the workflow step where the user picks an album: list albums, read and set the
 * chosen one, and validate names.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Services
{
    public interface IChooseAlbumProvider : IWorkflowServiceProvider
    {
        /// <summary>
        /// Get Albums
        /// </summary>
        IList<UserAlbumVM> GetAlbums();

        UserAlbumVM GetSelectedAlbum();
        void SetSelectedAlbum(UserAlbumVM album);

        /// <summary>
        /// Returns whether the name is acceptable and hands back a message through the out
        /// parameter.
        /// </summary>
        bool IsValidName(string name, out string message);
    }
}
