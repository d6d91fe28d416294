/*
 * Holds the help window's state: its HTML, visibility, position and size. Each setter stores the
 * value and then raises a change notification, even when the value is unchanged. The window
 * listens for the Html and IsVisible notifications. Link requests from the page are relayed to
 * subscribers as an event carrying the path.
 */
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using System;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class HelpWindowVM : BaseVM
    {
        #region Private Fields

        private string html;
        private bool isVisible;
        private double x;
        private double y;
        /// <summary>
        /// These default sizes fall inside the ranges that the Width and Height setters clamp to.
        /// </summary>
        private double width = 540;
        private double height = 400;

        #endregion

        public event EventHandler<EventArgs<string>> InternalLinkRequest;


        /// <summary>
        /// The event is raised only when there is a subscriber and the path is non-empty; otherwise
        /// the request is dropped silently.
        /// </summary>
        public void OnInternalLinkRequest(string filePath)
        {
            if (InternalLinkRequest != null)
            {
                if (!string.IsNullOrEmpty(filePath))
                    InternalLinkRequest(this, new EventArgs<string>(filePath));
            }
        }

        #region Properties

        public string Html
        {
            get { return html; }
            set
            {
                html = value;
                OnPropertyChanged("Html");
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public double X
        {
            get { return x; }
            set
            {
                x = value;
                OnPropertyChanged("X");
            }
        }

        public double Y
        {
            get { return y; }
            set
            {
                y = value;
                OnPropertyChanged("Y");
            }
        }

        public double Width
        {
            get { return width; }
            set
            {
                // Width is clamped to 400–800, so 300 becomes 400 and 1000 becomes 800. The
                // notification carries the clamped value, so a bound view reads back the corrected
                // width.
                width = Math.Min(800, Math.Max(400, value));
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get { return height; }
            set
            {
                // Height is clamped to 200–600, so 150 becomes 200 and 700 becomes 600.
                height = Math.Min(600, Math.Max(200, value));
                OnPropertyChanged("Height");
            }
        }

        #endregion
    }
}
