/*
 * State for a help window: the HTML to show, its visibility, position and size, each raising
 * PropertyChanged when set. The size is clamped to fixed bounds. It also forwards requests to open
 * internal links to any subscriber of InternalLinkRequest.
 */
using System;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Windows
{
    public class HelpWindowVM : BaseVM
    {
        /// <summary>
        /// Starting size, written to the fields directly so it skips the setter clamping; both
        /// values already lie inside the bounds.
        /// </summary>
        private double width = 540;
        private double height = 400;

        public event EventHandler<Core.Utils.EventArgs<string>> InternalLinkRequest;
        /// <summary>
        /// Raises nothing when the path is null or empty, or when no handler is attached.
        /// </summary>
        public void OnInternalLinkRequest(string filePath)
        {
            if (this.InternalLinkRequest != null && !string.IsNullOrEmpty(filePath))
            {
                this.InternalLinkRequest(this, new Core.Utils.EventArgs<string>(filePath));
            }
        }

        private string html;
        public string Html
        {
            get { return this.html; }
            set
            {
                this.html = value;
                this.OnPropertyChanged("Html");
            }
        }


        private bool isVisible;
        public bool IsVisible
        {
            get { return this.isVisible; }
            set
            {
                this.isVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }
        
        /// <summary>
        /// Position is stored as given, with no bounds, unlike the size.
        /// </summary>
        private double x;
        public double X
        {
            get { return this.x; }
            set
            {
                this.x = value;
                this.OnPropertyChanged("X");
            }
        }

        private double y;
        public double Y
        {
            get { return this.y; }
            set
            {
                this.y = value;
                this.OnPropertyChanged("Y");
            }
        }

        public double Width
        {
            get { return this.width; }
            set
            {
                // Clamped to 400–800: e.g. 300 becomes 400 and 1000 becomes 800.
                this.width = Math.Min(800, Math.Max(400, value));
                this.OnPropertyChanged("Width");
            }
        }
        
        public double Height
        {
            get { return this.height; }
            set
            {
                // Clamped to 200–600: e.g. 150 becomes 200 and 700 becomes 600.
                this.height = Math.Min(600, Math.Max(200, value));
                this.OnPropertyChanged("Height");
            }
        }
    }
}
