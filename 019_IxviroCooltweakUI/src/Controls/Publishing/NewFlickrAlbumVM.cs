using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Web.Social.Google.Photos;
using Ixviro.Cooltweak.Common;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class NewFlickrAlbumVM : NewUserAlbumVM
    {
        public enum ErrorCodes
        {
            InvalidAlbumName,
            AlreadyUsedAlbumName,
            InvalidDescription,
            InvalidPrivacy
        }
        public override bool IsPrivacyEnabled
        {
            get
            {
                return false;
            }
        }
        public override ChooseAlbumVM.AlbumTypes AlbumType
        {
            get
            {
                return ChooseAlbumVM.AlbumTypes.Flickr;
            }
        }
        /// <summary>
        /// Flickr albums take no privacy choice, so Privacies stays as the base class leaves it.
        /// </summary>
        public NewFlickrAlbumVM()
        {
        }

        /// <summary>
        /// Same rules as the Picasa check: null albums or a name that passed gives null, else
        /// ErrorCodes values cast to int.
        /// </summary>
        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            IList<int> errors = new List<int>();
            if (albums != null)
            {
                if (Ixviro.Web.Social.Flickr.Flickr.IsValidAlbumName(Name) == false)
                {
                    errors.Add((Int32)ErrorCodes.InvalidAlbumName);
                }

                // New or empty albums are ignored here, and the name match ignores case. Only a
                // valid name is compared.
                else if (albums.Count(a => a.IsNew == false && a.IsEmpty == false && a.Name.ToLowerInvariant() == Name.ToLowerInvariant()) > 0)
                {
                    errors.Add((Int32)ErrorCodes.AlreadyUsedAlbumName);
                }
            }
            else
            {
                return null;
            }

            return errors.Count > 0 ? errors : null;
        }
    }
}
