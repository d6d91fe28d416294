/*
 * Holds the bindable settings of a browser window: size, title, start URL and end URL. Each setter
 * raises a notification for its property. Width and height start at 700 by 600 through their
 * fields, and any value assigned later is raised to at least 100.
 */
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Localization;
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social;
using Ixviro.Wpf.ViewModels.Dialogs;

namespace Ixviro.Cooltweak.Editor.Windows
{
    public class WebBrowserWindowVM : BaseVM, INotifyPropertyChanged
    {
        /// <summary>
        /// The default is set on the field, so no change notification is raised for it.
        /// </summary>
        protected int width = 700;
        public int Width
        {
            get
            {
                return this.width;
            }
            set
            {
                // Values of 100 or less become 100; for example, 50 is stored as 100, while 101
                // stays 101.
                this.width = (value > 100 ? value : 100);
                OnPropertyChanged("Width");
            }
        }

        protected int height = 600;
        public int Height
        {
            get
            {
                return this.height;
            }
            set
            {
                // This uses the same floor of 100 as Width, so 0 or a negative height becomes 100.
                this.height = (value > 100 ? value : 100);
                OnPropertyChanged("Height");
            }
        }

        protected string title;
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                // This is stored as given, and null is accepted.
                this.title = value;
                OnPropertyChanged("Title");
            }
        }

        protected string startUrl;
        public string StartUrl
        {
            get
            {
                return this.startUrl;
            }
            set
            {
                // No check is made on the URL format; the string is stored unchanged.
                this.startUrl = value;
                OnPropertyChanged("StartUrl");
            }
        }

        protected string endUrl;
        public string EndUrl
        {
            get
            {
                return this.endUrl;
            }
            set
            {
                // This is stored unchanged like StartUrl, with no check on its format.
                this.endUrl = value;
                OnPropertyChanged("EndUrl");
            }
        }

        public WebBrowserWindowVM()
        {
        }
    }
}
