/*
 * View models for an album the user is about to create on Facebook, Picasa or Flickr. The static
 * Get factory picks the subclass from the album type. Each subclass constructor fills Privacies
 * with the choices that service allows and preselects one. Validate checks the typed name against
 * the service's own name rule, then against the existing albums. It returns integer codes from the
 * subclass's ErrorCodes enum, or null when nothing is wrong.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Login;
using Ixviro.Cooltweak.Editor.Cultures;
using Ixviro.Cooltweak.Editor.Services;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Flickr;
using Ixviro.Web.Social.Google.Photos;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// Common base: a new album is always reported as new and enabled, and it carries a privacy
    /// list plus name-validation state for binding.
    /// </summary>
    public abstract class NewUserAlbumVM : UserAlbumVM
    {
        /// <summary>
        /// Readonly with a getter only, so bindings always see the same collection; subclasses only
        /// add items to it.
        /// </summary>
        private readonly ObservableCollection<UserAlbumPrivacyVM> privacies = new ObservableCollection<UserAlbumPrivacyVM>();

        private UserAlbumPrivacyVM selectedPrivacy;
        private bool isNameValid;
        private string nameErrorMessage;

        public abstract ChooseAlbumVM.AlbumTypes AlbumType { get; }

        public override bool IsNew
        {
            get { return true; }
        }

        public override bool IsEnabled
        {
            get { return true;}
            // Writes are ignored, so the getter keeps returning true whatever a binding sets.
            set { /* Ne fait rien */}
        }

        public ObservableCollection<UserAlbumPrivacyVM> Privacies
        {
            get { return this.privacies; }
        }

        public UserAlbumPrivacyVM SelectedPrivacy
        {
            get { return this.selectedPrivacy; }
            set
            {
                this.selectedPrivacy = value;
                this.OnPropertyChanged("SelectedPrivacy");
            }
        }

        /// <summary>
        /// Tells the view whether the privacy choice applies: true for Facebook and Picasa, false
        /// for Flickr.
        /// </summary>
        public abstract bool IsPrivacyEnabled { get; }

        /// <summary>
        /// IsNameValid and NameErrorMessage are plain notifying properties; no code in these
        /// classes sets them.
        /// </summary>
        public bool IsNameValid
        {
            get { return this.isNameValid; }
            set
            {
                this.isNameValid = value;
                this.OnPropertyChanged("IsNameValid");
            }
        }

        public string NameErrorMessage
        {
            get { return this.nameErrorMessage; }
            set
            {
                this.nameErrorMessage = value;
                this.OnPropertyChanged("NameErrorMessage");
            }
        }

        protected NewUserAlbumVM()
        {
        }

        /// <summary>
        /// The user argument is used only for Facebook. A user that is not a FacebookUserInfo
        /// becomes null through the as cast, which leaves the full privacy list. Picasa and Flickr
        /// ignore the user. Any other AlbumTypes value throws InvalidArgumentException.
        /// </summary>
        public static NewUserAlbumVM Get(ChooseAlbumVM.AlbumTypes type, AuthenticatedUserInfo user = null)
        {
            switch (type)
            {
                case ChooseAlbumVM.AlbumTypes.Facebook:
                    return new NewFacebookAlbumVM(user as FacebookUserInfo);
                case ChooseAlbumVM.AlbumTypes.Picasa:
                    return new NewPicasaAlbumVM();
                case ChooseAlbumVM.AlbumTypes.Flickr:
                    return new NewFlickrAlbumVM();
                default:
                    throw new InvalidArgumentException("NewUserAlbumVM_00001", string.Format("La type d'album {0} n'est pas supporté en création", type));
            }
        }
    }

    public class NewFacebookAlbumVM : NewUserAlbumVM
    {
        #region Nested type: ErrorCodes

        /// <summary>
        /// Validate returns these values cast to int, here InvalidAlbumName as 0 and
        /// AlreadyUsedAlbumName as 1; the other two are never produced.
        /// </summary>
        public enum ErrorCodes
        {
            InvalidAlbumName,
            AlreadyUsedAlbumName,
            InvalidDescription,
            InvalidPrivacy
        }

        #endregion

        public override bool IsPrivacyEnabled
        {
            get { return true; }
        }

        public override ChooseAlbumVM.AlbumTypes AlbumType
        {
            get { return ChooseAlbumVM.AlbumTypes.Facebook; }
        }

        public NewFacebookAlbumVM(FacebookUserInfo user)
        {
            // Builds a mutable list of every FacebookPrivacies value except SelfOnly, so the
            // switch below can remove entries from it.
            var privacies = Enum.GetValues(typeof (FacebookPrivacies)).Cast<FacebookPrivacies>().Where(e => e != FacebookPrivacies.SelfOnly).ToList();
            // The account's application privacy setting caps the choices by removing the wider
            // levels. For example, FriendsOfFriends removes EveryOne only, and CustomFriendList removes
            // EveryOne, Friends and FriendsOfFriends. A null setting, or any other value, leaves
            // the list unchanged.
            if (user != null && user.ApplicationPrivacySettings != null)
            {
                switch (user.ApplicationPrivacySettings)
                {
                    case FacebookPrivacies.Friends:
                        privacies.Remove(FacebookPrivacies.EveryOne);
                        privacies.Remove(FacebookPrivacies.FriendsOfFriends);
                        break;
                    case FacebookPrivacies.FriendsOfFriends:
                        privacies.Remove(FacebookPrivacies.EveryOne);
                        break;
                    case FacebookPrivacies.CustomFriendList:
                        privacies.Remove(FacebookPrivacies.EveryOne);
                        privacies.Remove(FacebookPrivacies.Friends);
                        privacies.Remove(FacebookPrivacies.FriendsOfFriends);
                        break;
                }
            }
            foreach (var p in privacies)
            {
                // Key is the enum name, which the preselection below compares against. The label
                // comes from the translator. The icon is a pack path built from the name, e.g.
                // Friends gives FacebookPrivacies_Friends.png.
                this.Privacies.Add(new UserAlbumPrivacyVM(p.ToString(), Cultures.Translator.GetString(p)){Icon=string.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/dialogs/FacebookPrivacies_{0}.png", p)});
            }
            // FriendsOfFriends is preselected. When it has been removed (Friends or CustomFriendList
            // setting), FirstOrDefault yields null and nothing is selected.
            this.SelectedPrivacy = this.Privacies.Where(p => p.Key == FacebookPrivacies.FriendsOfFriends.ToString()).FirstOrDefault();
        }

        #region Overrides of NewUserAlbumVM

        /// <summary>
        /// Checks duplicates only when the name passes FacebookAPI's rule, so at most one code is
        /// returned. Matching is case-insensitive through ToLowerInvariant and skips other new
        /// albums and empty entries. E.g. "Holidays" against an existing "HOLIDAYS" gives [1]; a
        /// null albums list skips the duplicate check.
        /// </summary>
        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            IList<int> errors = new List<int>();
            if (!FacebookAPI.IsValidAlbumName(this.Name))
            {
                errors.Add((int)ErrorCodes.InvalidAlbumName);
            }
            else if (albums != null && albums.Count(a => !a.IsNew && !a.IsEmpty && a.Name.ToLowerInvariant() == this.Name.ToLowerInvariant()) > 0)
            {
                errors.Add((int)ErrorCodes.AlreadyUsedAlbumName);
            }
            return errors.Count > 0 ? errors : null;
        }

        #endregion
    }
    public class NewPicasaAlbumVM : NewUserAlbumVM
    {
        #region Nested type: ErrorCodes

        public enum ErrorCodes
        {
            InvalidAlbumName,
            AlreadyUsedAlbumName,
            InvalidDescription,
            InvalidPrivacy
        }

        #endregion

        public override bool IsPrivacyEnabled
        {
            get { return true; }
        }

        public override ChooseAlbumVM.AlbumTypes AlbumType
        {
            get { return ChooseAlbumVM.AlbumTypes.Picasa; }
        }

        /// <summary>
        /// Offers every PicasaPrivacies value except Protected, Private and None, in enum order.
        /// </summary>
        public NewPicasaAlbumVM()
        {
            foreach (PicasaPrivacies privacy in Enum.GetValues(typeof(PicasaPrivacies)))
            {
                switch (privacy)
                {
                    case PicasaPrivacies.Protected:
                    case PicasaPrivacies.Private:
                    case PicasaPrivacies.None:
                        break;
                    default:
                        this.Privacies.Add(new UserAlbumPrivacyVM(privacy.ToString(), Cultures.Translator.GetString(privacy)){Icon=string.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/dialogs/PicasaPrivacies_{0}.png", privacy)});
                        break;
                }
            }
            // Unlisted is preselected; if it is not in the list, FirstOrDefault gives null and
            // nothing is selected.
            this.SelectedPrivacy = this.Privacies.Where(p => p.Key == PicasaPrivacies.Unlisted.ToString()).FirstOrDefault();
        }

        #region Overrides of NewUserAlbumVM

        /// <summary>
        /// Same two-step check as the Facebook version, using PicasaService's name rule: an invalid
        /// name stops before the duplicate search.
        /// </summary>
        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            IList<int> errors = new List<int>();
            if (!PicasaService.IsValidAlbumName(this.Name))
            {
                errors.Add((int)ErrorCodes.InvalidAlbumName);
            }
            else if (albums != null && albums.Count(a => !a.IsNew && !a.IsEmpty && a.Name.ToLowerInvariant() == this.Name.ToLowerInvariant()) > 0)
            {
                errors.Add((int)ErrorCodes.AlreadyUsedAlbumName);
            }
            return errors.Count > 0 ? errors : null;
        }

        #endregion
    }
    public class NewFlickrAlbumVM : NewUserAlbumVM
    {
        #region Nested type: ErrorCodes

        public enum ErrorCodes
        {
            InvalidAlbumName,
            AlreadyUsedAlbumName,
            InvalidDescription,
            InvalidPrivacy
        }

        #endregion

        /// <summary>
        /// Flickr has no constructor adding choices, so Privacies stays empty and SelectedPrivacy
        /// stays null.
        /// </summary>
        public override bool IsPrivacyEnabled
        {
            get { return false; }
        }

        #region Overrides of NewUserAlbumVM

        public override ChooseAlbumVM.AlbumTypes AlbumType
        {
            get { return ChooseAlbumVM.AlbumTypes.Flickr; }
        }

        /// <summary>
        /// Same rule as the other services with Flickr's name check: a name that passes it and
        /// matches no existing album, ignoring case, returns null.
        /// </summary>
        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            IList<int> errors = new List<int>();
            if (!Flickr.IsValidAlbumName(this.Name))
            {
                errors.Add((int)ErrorCodes.InvalidAlbumName);
            }
            else if (albums != null && albums.Count(a => !a.IsNew && !a.IsEmpty && a.Name.ToLowerInvariant() == this.Name.ToLowerInvariant()) > 0)
            {
                errors.Add((int)ErrorCodes.AlreadyUsedAlbumName);
            }
            return errors.Count > 0 ? errors : null;
        }

        #endregion
    }
}
