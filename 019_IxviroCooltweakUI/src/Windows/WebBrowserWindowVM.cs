/*
 * Holds a browser window's size, title and start and finish addresses. Each setter stores its
 * value, then calls OnPropertyChanged with the property's name.
 */
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class WebBrowserWindowVM : BaseVM, INotifyPropertyChanged
    {
        protected int width = 700;

        public int Width
        {
            get { return width; }
            set
            {
                // Values of 100 or less are raised to 100, so setting 50 stores 100 while 250 is
                // kept.
                width = value > 100 ? value : 100;
                OnPropertyChanged("Width");
            }
        }

        protected int height = 600;

        public int Height
        {
            get { return height; }
            set
            {
                // Same floor as Width: zero or a negative height is stored as 100.
                height = value > 100 ? value : 100;
                OnPropertyChanged("Height");
            }
        }

        protected string title;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }


        protected string startUrl;

        public string StartUrl
        {
            get { return startUrl; }
            set
            {
                startUrl = value;
                OnPropertyChanged("StartUrl");
            }
        }


        /// <summary>
        /// When null or empty, the window never closes on its own; otherwise any address beginning
        /// with it, ignoring case, closes the window.
        /// </summary>
        protected string endUrl;

        public string EndUrl
        {
            get { return endUrl; }
            set
            {
                endUrl = value;
                OnPropertyChanged("EndUrl");
            }
        }
    }
}
