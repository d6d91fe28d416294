/*
 * Holds the state of a hint shown beside a WPF element: where it sits, which kind of content it
 * shows, title and description text, visibility and display duration. Each setter stores its value
 * and then raises a change notification through OnPropertyChanged. The separator flag is computed
 * from both text values, so either text setter also notifies it.
 */
using System.ComponentModel;
using Ixviro.Core.Exceptions;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls {
    public class HintControlVM : BaseVM, INotifyPropertyChanged {
        public enum TooltipLocations { Top, Right, Left, Bottom }
        public enum TooltipContents { TextContent, MarkupContent, ContextMenuDragHint }

        private TooltipLocations tooltipLocation;
        private TooltipContents tooltipContent;
        private string textContentTitle;
        private string textContentDescription;
        private bool isVisible;

        public System.Windows.FrameworkElement TargetControl { get; protected set; }

        public TooltipLocations TooltipLocation {
            get { return this.tooltipLocation; }
            // The notification is raised even when the new value equals the old one.
            set { this.tooltipLocation = value; OnPropertyChanged("TooltipLocation"); }
        }

        public TooltipContents TooltipContent {
            get { return this.tooltipContent; }
            set { this.tooltipContent = value; OnPropertyChanged("TooltipContent"); }
        }

        /// <summary>
        /// Starts at 5000 from the field initializer below, and the setter accepts any value,
        /// including zero or negative ones.
        /// </summary>
        public double DisplayDuration {
            get { return this.displayDuration; }
            set { this.displayDuration = value; OnPropertyChanged("DisplayDuration"); }
        }

        public string TextContentTitle {
            get { return this.textContentTitle; }
            // IsTextContentSeparatorVisible has no backing field, so it must be notified here and
            // in the description setter, or its bindings go stale.
            set { this.textContentTitle = value; OnPropertyChanged("TextContentTitle"); OnPropertyChanged("IsTextContentSeparatorVisible"); }
        }

        public string TextContentDescription {
            get { return this.textContentDescription; }
            set { this.textContentDescription = value; OnPropertyChanged("TextContentDescription"); OnPropertyChanged("IsTextContentSeparatorVisible"); }
        }

        public bool IsTextContentSeparatorVisible {
            // Null counts as empty, so a title "Save" with a null description gives false, and
            // only two non-empty strings give true.
            get { return (!string.IsNullOrEmpty(this.TextContentTitle) && !string.IsNullOrEmpty(this.TextContentDescription)); }
        }

        public bool IsVisible {
            get { return this.isVisible; }
            set { this.isVisible = value; OnPropertyChanged("IsVisible"); }
        }

        private double displayDuration = 5000;

        public HintControlVM(System.Windows.FrameworkElement target) {
            // A target is required, and because TargetControl has a protected setter, only this
            // class and its subclasses can replace it later.
            if (target == null)
                throw new InvalidArgumentException("HintControlVM_00001", "Aucune cible du tooltip n'a été transmis");

            this.TargetControl = target;
        }
    }
}
