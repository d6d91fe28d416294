/*
 * Holds one privacy choice for an album: a key, a display label and an icon name. Each setter
 * raises a property-changed notice with its own name, so bound views refresh when any of the three
 * changes.
 */
using System.Windows;
using System.Diagnostics.Contracts;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class UserAlbumPrivacyVM : BaseVM
    {
        #region Properties

        private string key;
        
        public string Key
        {
            get { return key; }
            set
            {
                key = value;
                OnPropertyChanged("Key");
            }
        }

        private string label;

        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                OnPropertyChanged("Label");
            }
        }

        private string icon;

        public string Icon
        {
            get { return icon; }
            set { 
                icon = value;
                OnPropertyChanged("Icon");
            }
        }
        #endregion

        /// <summary>
        /// Assigning through the setters means notices fire during construction. Icon stays null
        /// unless it is set afterwards, as the object initializer in NewPicasaAlbumVM does.
        /// </summary>
        public UserAlbumPrivacyVM(string key, string label)
        {
            this.Key = key;
            this.Label = label;
        }
    }
}
