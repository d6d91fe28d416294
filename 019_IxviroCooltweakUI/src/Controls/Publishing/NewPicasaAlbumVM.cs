/*
 * Builds the view model for creating a new Picasa album. The constructor fills the inherited
 * Privacies list from the PicasaPrivacies enum, skipping three values, and then preselects Public.
 * Validate first checks the name against the Picasa service's own rule, and only then looks for a
 * clash with an existing album. Privacy can be edited here, unlike the Flickr counterpart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixviro.Web.Social.Google.Photos;
using Ixviro.Cooltweak.Common;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class NewPicasaAlbumVM : NewUserAlbumVM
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
                return true;
            }
        }

        public override ChooseAlbumVM.AlbumTypes AlbumType
        {
            get
            {
                return ChooseAlbumVM.AlbumTypes.Picasa;
            }
        }

        public NewPicasaAlbumVM()
        {
            // Enum.GetValues returns the members in order of their underlying values, so the list
            // follows that order. Custom, FriendsofFriends and WithoutLink fall into empty cases
            // and are left out. Every other member is added with its enum name as the key, a
            // translated label, and an icon name built from the same member.
            foreach (PicasaPrivacies item in Enum.GetValues(typeof(PicasaPrivacies)))
            {
                switch (item)
                {
                    case PicasaPrivacies.Custom:
                        break;
                    case PicasaPrivacies.FriendsofFriends:
                        break;
                    case PicasaPrivacies.WithoutLink:
                        break;
                    default:
                        Privacies.Add(new UserAlbumPrivacyVM(item.ToString(), Translator.GetString(item))
                        {
                            Icon = String.Format(Constants.IconResourceFormat, item)
                        });
                        break;
                }
            }

            // The match is on the key string, which is the enum name set above. Public is not one
            // of the skipped cases, so it is present here by the time this runs.
            SelectedPrivacy = Privacies.Where(p => p.Key == PicasaPrivacies.Public.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when albums is null or the name passed (as ChooseAlbumVM tests), else a list
        /// of ErrorCodes values cast to int.
        /// </summary>
        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            IList<int> errors = new List<int>();
            if (albums != null)
            {
                if (PicasaService.IsValidAlbumName(Name) == false)
                {
                    errors.Add((Int32)ErrorCodes.InvalidAlbumName);
                }

                // Only existing, non-empty albums count, and the match ignores case, so "Trip"
                // clashes with "TRIP". Only a valid name is compared.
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
