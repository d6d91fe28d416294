/*
 * View models for the albums offered when choosing where to publish. An abstract base holds
 * bindable album fields, and per-service subclasses fill them from fetched album data. A
 * placeholder stands for "no album", and new-album entries carry privacy choices and name
 * validation. Every setter raises a change notification, and Equals compares only a per-instance
 * Guid, never Id. NewUserAlbumVM.Get picks the new-album subclass for a service, and Validate
 * returns null when valid or else a list of error codes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social;
using Ixviro.Cooltweak.UI.Services;

using Ixviro.Core.Exceptions;


namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public abstract class UserAlbumVM : BaseVM, IEquatable<UserAlbumVM>, INotifyPropertyChanged 
    {
        /// <summary>
        /// A fresh Guid is made for each instance and is the only thing Equals compares, so two
        /// view models built from the same remote album are not equal.
        /// </summary>
        protected Guid internalId = Guid.NewGuid();
        private string id;
        private string name;
        private string description;
        private string thumbUrl;
        private bool isEnabled;
        private bool isSelected;
        private int itemCount;
        /// <summary>
        /// Keys are translated labels and values are display text; the constructors below add at
        /// most one entry, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        private readonly IDictionary<string, string> tooltipData = new Dictionary<string, string>();

        public virtual bool IsNew
        {
            get { return false; }
        }

        public virtual bool IsEmpty
        {
            get { return false; }
        }

        /// <summary>
        /// True only for an existing remote album, that is, neither the placeholder nor a new-album
        /// entry.
        /// </summary>
        public bool IsStandard
        {
            get { return !IsEmpty && !IsNew; }
        }

        public virtual string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public virtual string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
                // ShortName is computed from Name, so bindings to it only refresh if it is
                // announced here too.
                OnPropertyChanged("ShortName");
            }
        }

        public string ShortName
        {
            get
            {
                // A null Name gives "". A 20-character name is uppercased and cut to its first 15
                // characters plus "...", which is 18 in all; names of 18 characters or fewer come
                // back whole.
                string name = (Name ?? "").ToUpperInvariant();
                return name.Length > 18 ? name.Substring(0, 15) + "..." : name;
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        public string ThumbUrl
        {
            get { return thumbUrl; }
            set
            {
                thumbUrl = value;
                OnPropertyChanged("ThumbUrl");
            }
        }

        public virtual bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public int ItemCount
        {
            get { return itemCount; }
            set
            {
                itemCount = value;
                OnPropertyChanged("ItemCount");
            }
        }

        public IDictionary<string, string> TooltipData
        {
            get { return tooltipData; }
        }

        protected UserAlbumVM()
        {
        }

        /// <summary>
        /// Null means no errors; subclasses that validate return a list of error codes instead.
        /// </summary>
        public virtual IList<int> Validate(IList<UserAlbumVM> albums)
        {
            return null;
        }

        public bool Equals(UserAlbumVM other)
        {
            if (other == null)
                return false;
            return internalId == other.internalId;
        }

        /// <summary>
        /// Handlers attached through the interface land on BaseVM's own PropertyChanged event,
        /// which the setters above raise through OnPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
    }

    public class FacebookAlbumVM : UserAlbumVM
    {
        public FacebookAlbumInfo.AlbumTypes AlbumType { get; set; }

        public FacebookPrivacies Privacy { get; set; }

        public FacebookAlbumVM()
        {
        }

        public FacebookAlbumVM(FacebookAlbumInfo album)
        {
            Description = album.Description;
            Id = album.Id;
            ItemCount = album.Count;
            IsEnabled = album.IsUploadEnabled;
            Name = album.Name;
            Privacy = album.Privacy;
            // A privacy value of 0 adds no tooltip. Otherwise the translated "privacy" label maps
            // to the lowercased translated privacy name, with a missing translation becoming "".
            if (Privacy != 0)
                TooltipData.Add(Translator.GetString("privacy"), (Translator.GetString(Privacy) ?? "").ToLowerInvariant());
            // A missing cover gives an empty string rather than null.
            ThumbUrl = album.CoverImageUrl ?? "";
            AlbumType = album.Type;
        }
    }

    public class PicasaAlbumVM : UserAlbumVM
    {
        public Ixviro.Web.Social.Google.Photos.PicasaPrivacies Privacy { get; set; }

        public PicasaAlbumVM()
        {
        }

        public PicasaAlbumVM(Ixviro.Web.Social.Google.Picasa.PicasaAlbum album)
        {
            Description = album.Properties.AlbumSummary;
            Id = album.Properties.Id;
            ItemCount = (int) album.Properties.NumPhotos;
            Name = album.Properties.AlbumTitle;
            // Concatenating with "" turns CoverUrl into a string, so a null cover becomes an empty
            // string.
            ThumbUrl = album.CoverUrl + "";
            IsEnabled = true;
            // Same rule as the Facebook album: only a nonzero privacy adds a tooltip entry.
            Privacy = album.Properties.Access.ConvertTo<Ixviro.Web.Social.Google.Photos.PicasaPrivacies>();
            if (Privacy != 0)
                TooltipData.Add(Translator.GetString("privacy"), (Translator.GetString(Privacy) ?? "").ToLowerInvariant());
        }
    }

    public class FlickrAlbumVM : UserAlbumVM
    {
        public FlickrAlbumVM()
        {
        }

        public FlickrAlbumVM(Ixviro.Web.Social.Flickr.Photoset album)
        {
            Description = album.Description;
            Id = album.PhotosetId;
            ItemCount = album.NumberOfPhotos;
            IsEnabled = true;
            Name = album.Title;
            ThumbUrl = album.PhotosetSmallUrl ?? "";
        }
    }

    /// <summary>
    /// Placeholder entry for choosing no album. Id and Name always read "" and their setters
    /// discard values, it is always enabled, and IsEmpty makes IsStandard false.
    /// </summary>
    public class NoUserAlbumVM : UserAlbumVM
    {
        public override string Id
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public override string Name
        {
            get
            {
                return "";
            }
            set
            {
                
            }
        }

        public override bool IsEmpty
        {
            get
            {
                return true;
            }
        }

        public override bool IsEnabled
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            return null;
        }
    }

    /// <summary>
    /// Entry for creating an album. IsNew is true, so IsStandard is false. The entry is always
    /// enabled, and it holds the privacy options and name-validation state the view binds to.
    /// </summary>
    public abstract class NewUserAlbumVM : UserAlbumVM
    {
        private readonly ObservableCollection<UserAlbumPrivacyVM> privacies = new ObservableCollection<UserAlbumPrivacyVM>();
        private UserAlbumPrivacyVM selectedPrivacy;
        private bool isNameValid;
        private string nameErrorMessage;

        public abstract ChooseAlbumVM.AlbumTypes AlbumType { get; }

        public override bool IsNew
        {
            get
            {
                return true;
            }
        }

        public abstract bool IsPrivacyEnabled { get; }

        public override bool IsEnabled
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public ObservableCollection<UserAlbumPrivacyVM> Privacies
        {
            get { return privacies; }
        }

        public UserAlbumPrivacyVM SelectedPrivacy
        {
            get { return selectedPrivacy; }
            set
            {
                selectedPrivacy = value;
                OnPropertyChanged("SelectedPrivacy");
            }
        }

        public bool IsNameValid
        {
            get { return isNameValid; }
            set
            {
                isNameValid = value;
                OnPropertyChanged("IsNameValid");
            }
        }

        public string NameErrorMessage
        {
            get { return nameErrorMessage; }
            set
            {
                nameErrorMessage = value;
                OnPropertyChanged("NameErrorMessage");
            }
        }

        /// <summary>
        /// The user is only passed on for Facebook, and the "as" cast yields null for any other
        /// user type. In that case the Facebook entry offers every privacy except the excluded one.
        /// An unlisted album type throws.
        /// </summary>
        public static NewUserAlbumVM Get(ChooseAlbumVM.AlbumTypes type, AuthenticatedUserInfo user = null)
        {
            switch (type)
            {
                case ChooseAlbumVM.AlbumTypes.Facebook:
                    return new NewFacebookAlbumVM(user as Services.Facebook.FacebookUserInfo);
                case ChooseAlbumVM.AlbumTypes.Picasa:
                    return new NewPicasaAlbumVM();
                case ChooseAlbumVM.AlbumTypes.Flickr:
                    return new NewFlickrAlbumVM();
                default:
                    throw new InvalidArgumentException("type", String.Format("Invalid ChooseAlbumVM.AlbumTypes: {0}", type));
            }
        }

        protected NewUserAlbumVM()
        {
        }
    }

    public class NewFacebookAlbumVM : NewUserAlbumVM
    {
        public enum ErrorCodes
        {
            InvalidAlbumName = 0,
            AlreadyUsedAlbumName = 1,
            InvalidDescription = 2,
            InvalidPrivacy = 3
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
                return ChooseAlbumVM.AlbumTypes.Facebook;
            }
        }

        public NewFacebookAlbumVM(Services.Facebook.FacebookUserInfo user)
        {
            // The starting list is every FacebookPrivacies value except the one excluded here; the
            // app-level setting below can only shrink it.
            IList<FacebookPrivacies> allowedPrivacies = Enum.GetValues(typeof (FacebookPrivacies)).Cast<FacebookPrivacies>().Where(e => e != FacebookPrivacies.Unknown_FQL_protocol_Application_default).ToList();

            if (user != null)
            {
                if (user.ApplicationPrivacySettings != null)
                {
                    // The application's privacy setting caps what an album may use. Shared_Friends
                    // drops Everyone, All_Friends also drops Shared_Friends, and Self also drops
                    // All_Friends. With a null setting or any other value, the full list stays.
                    FacebookPrivacies appset = user.ApplicationPrivacySettings.Value;
                    if (appset == FacebookPrivacies.Shared_Friends)
                        allowedPrivacies.Remove(FacebookPrivacies.Everyone);
                    else if (appset == FacebookPrivacies.All_Friends)
                    {
                        allowedPrivacies.Remove(FacebookPrivacies.Everyone);
                        allowedPrivacies.Remove(FacebookPrivacies.Shared_Friends);
                    }
                    else if (appset == FacebookPrivacies.Self)
                    {
                        allowedPrivacies.Remove(FacebookPrivacies.Everyone);
                        allowedPrivacies.Remove(FacebookPrivacies.Shared_Friends);
                        allowedPrivacies.Remove(FacebookPrivacies.All_Friends);
                    }
                }
            }
            // Each option's key is the enum name and its label is the translated name. The icon
            // path is also built from the name, so Self gives "/Resources/privacy-Self.png".
            foreach (FacebookPrivacies privacy in allowedPrivacies)
                Privacies.Add(new UserAlbumPrivacyVM(privacy.ToString(), Translator.GetString(privacy))
                {
                    Icon = String.Format("/Resources/privacy-{0}.png", privacy)
                });

            // All_Friends is chosen by default. If the app setting is Self, that option was
            // removed, so FirstOrDefault yields null and nothing is selected.
            SelectedPrivacy = Privacies.Where(p => p.Key == FacebookPrivacies.All_Friends.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// The codes match ErrorCodes: 0 is InvalidAlbumName and 1 is AlreadyUsedAlbumName. The
        /// duplicate check runs only when the name itself is valid and albums is not null. It
        /// ignores new and placeholder entries and compares names ignoring case. For example, an
        /// existing "Trip" against a new "trip" gives [1].
        /// </summary>
        public override IList<int> Validate(IList<UserAlbumVM> albums)
        {
            IList<int> result = new List<int>();
            if (!FacebookAPI.IsValidAlbumName(Name))
                result.Add(0);
            else if (albums != null && albums.Count(a => a.IsNew == false && !a.IsEmpty && a.Name.ToLowerInvariant() == Name.ToLowerInvariant()) > 0)
                result.Add(1);
            // An empty result becomes null, keeping the base convention that null means valid.
            return result.Count > 0 ? result : null;
        }
    }
}
