/*
 * View model for a zoom window. It exposes an image built from a selected file path, a
 * ZoomImageBoxVM, a panel margin and a move-mode toggle. Changing SelectedFilePath raises two
 * notifications so the path and its derived image refresh together. IsMoveMode keeps no state and
 * reads and writes the image box's interaction mode.
 */
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Wpf.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class ZoomWindowVM : BaseVM, INotifyPropertyChanged
    {
        private ZoomImageBoxVM imageBox = new ZoomImageBoxVM();
        private Thickness zoomPanelMargin = new Thickness(0);

        private string selectedFilePath;
        public string SelectedFilePath
        {
            get { return this.selectedFilePath; }
            set 
            { 
                // An equal value returns early, so no notifications fire and bound images are not
                // rebuilt.
                if (this.selectedFilePath == value) return;
                this.selectedFilePath = value;
                OnPropertyChanged(Module.ie<string>(276865464u));
                OnPropertyChanged(Module.hz<string>(1135425064u));
            }
        }

        /// <summary>
        /// Every read creates a new BitmapImage, so each refresh reloads the file. A null or empty
        /// path gives null.
        /// </summary>
        public ImageSource SelectedFileSource
        {
            get
            {
                if (!string.IsNullOrEmpty(SelectedFilePath))
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(this.SelectedFilePath, UriKind.RelativeOrAbsolute));

                return null;
            }
        }

        public ZoomImageBoxVM ImageBox
        {
            get { return imageBox; }
            // This setter has no equality check, so assigning the same instance still notifies.
            // IsMoveMode reads through whichever instance is current.
            set
            {
                imageBox = value;
                OnPropertyChanged(Module.ic<string>(2384176040u));
            }
        }

        public Thickness ZoomPanelMargin
        {
            get { return zoomPanelMargin; }
            set
            {
                zoomPanelMargin = value;
                OnPropertyChanged(Module.ia<string>(495356177u));
            }
        }

        public bool IsMoveMode
        {
            // The value mirrors the current image box mode, so replacing ImageBox changes what
            // this returns.
            get { return ImageBox.SelectedMouseInteractionMode == ZoomImageBoxVM.MouseInteractionModes.MoveViewport; }
            set
            {
                // Setting false always selects Zoom, even if another mode was active.
                ImageBox.SelectedMouseInteractionMode = value ? ZoomImageBoxVM.MouseInteractionModes.MoveViewport : ZoomImageBoxVM.MouseInteractionModes.Zoom;
                OnPropertyChanged(Module.ia<string>(2261893972u));
            }
        }

        /// <summary>
        /// The explicit interface event forwards add and remove to the base class PropertyChanged.
        /// Interface subscribers are therefore attached to the event that BaseVM owns.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
    }
}
