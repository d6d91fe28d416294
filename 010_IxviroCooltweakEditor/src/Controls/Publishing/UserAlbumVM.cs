/*
 * Common base for every album entry in the album chooser. It holds the display data (id, name,
 * description, cover URL, item count and tooltip lines), plus the enabled and selected flags, with
 * change notification for each. Identity comes from a Guid made per instance, not from the service
 * id, so equality means the same object. Subclasses mark placeholder entries through IsNew and
 * IsEmpty and may supply their own validation.
 */
namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Ixviro.Cooltweak.Editor.Services;
    using Ixviro.Core;
    using Ixviro.Cooltweak.Editor.ViewModels;
    using Ixviro.Web;
    using Ixviro.Web.Social;
    using Ixviro.Wpf;
    using Ixviro.Wpf.ViewModels;

    public abstract class UserAlbumVM : Ixviro.Wpf.ViewModels.BaseVM, INotifyPropertyChanged, IEquatable<UserAlbumVM>
    {
        #region Fields
        /// <summary>
        /// Made once per instance, and Equals compares only this, so two entries with the same Id
        /// and Name are still different. ChooseAlbumVM relies on that when syncing IsSelected and
        /// when skipping the new-album entry in its duplicate-name check.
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
        /// Readonly and exposed without a setter; subclasses add localized label and value pairs to
        /// it while constructing.
        /// </summary>
        private readonly IDictionary<string, string> tooltipData = new Dictionary<string, string>();
        #endregion

        #region Properties
        public virtual bool IsNew
        {
            get { return false; }
        }

        public virtual bool IsEmpty
        {
            get { return false; }
        }

        /// <summary>
        /// True for a real album from a service, one that is neither placeholder.
        /// </summary>
        public bool IsStandard
        {
            get { return IsEmpty == false && IsNew == false; }
        }

        public virtual string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
                this.OnPropertyChanged("Id");
            }
        }

        public virtual string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                this.OnPropertyChanged("Name");
                // ShortName is derived from Name, so its change is announced as well.
                this.OnPropertyChanged("ShortName");
            }
        }

        /// <summary>
        /// Uppercases the name and caps it for display: up to 18 characters pass unchanged, while
        /// longer names keep the first 15 plus " ...". For example, a 25-character name becomes 15
        /// characters plus the suffix, 19 in all, and a null name gives an empty string.
        /// </summary>
        public string ShortName
        {
            get
            {
                var name = (Name ?? "").ToUpperInvariant();
                if (name.Length <= 18)
                {
                    return name;
                }

                return name.Substring(0, 15) + " ...";
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
                this.OnPropertyChanged("Description");
            }
        }

        public string ThumbUrl
        {
            get
            {
                return this.thumbUrl;
            }

            set
            {
                this.thumbUrl = value;
                this.OnPropertyChanged("ThumbUrl");
            }
        }

        /// <summary>
        /// Virtual so a subclass can pin it; ChooseAlbumVM.SelectedAlbum refuses entries where it
        /// is false.
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Set by ChooseAlbumVM to mirror its selection; setting it here does not change that
        /// selection.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public int ItemCount
        {
            get
            {
                return this.itemCount;
            }

            set
            {
                this.itemCount = value;
                this.OnPropertyChanged("ItemCount");
            }
        }

        public IDictionary<string, string> TooltipData
        {
            get
            {
                return this.tooltipData;
            }
        }
        #endregion

        #region Construction
        protected UserAlbumVM()
            : base()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null when the album is acceptable, and the base accepts every album.
        /// ChooseAlbumVM treats any non-null list as failure and keeps Next disabled.
        /// </summary>
        public virtual IList<int> Validate(IList<UserAlbumVM> albums)
        {
            return null;
        }
        #endregion

        #region IEquatable<UserAlbumVM> Members

        /// <summary>
        /// A null other is never equal; otherwise only the internal Guid is compared.
        /// </summary>
        public bool Equals(UserAlbumVM other)
        {
            if (other == null)
            {
                return false;
            }

            return this.internalId == other.internalId;
        }
        #endregion

		#region INotifyPropertyChanged Members

        /// <summary>
        /// Routes subscriptions made through the INotifyPropertyChanged interface to the base class
        /// event, so handlers attached either way receive the same notifications.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
			add
			{
				base.PropertyChanged += value;
			}
			remove
			{
				base.PropertyChanged -= value;
			}
        }

		#endregion
	}
}
