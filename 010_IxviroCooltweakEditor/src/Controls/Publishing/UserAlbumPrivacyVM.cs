/*
 * Bindable entry in an album privacy list. Key holds the service's enum name used for lookups,
 * Label the translated text and Icon an image path, and each setter raises PropertyChanged with
 * its property's name.
 */
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    public class UserAlbumPrivacyVM : BaseVM, INotifyPropertyChanged
    {
        private string key;
        private string label;
        private string icon;

        public string Key
        {
            get { return this.key; }
            set
            {
                this.key = value;
                this.OnPropertyChanged("Key");
            }
        }

        public string Label
        {
            get { return this.label; }
            set
            {
                this.label = value;
                this.OnPropertyChanged("Label");
            }
        }

        public string Icon
        {
            get { return this.icon; }
            set
            {
                this.icon = value;
                this.OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Icon is not a constructor argument; callers set it with an object initializer.
        /// </summary>
        public UserAlbumPrivacyVM(string key, string label)
        {
            this.Key = key;
            this.Label = label;
        }
    }
}
