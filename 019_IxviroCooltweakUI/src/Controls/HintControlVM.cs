/*
 * Holds the display state of a hint tied to one target element: where it appears relative to the
 * target, what kind of content it shows, how long it stays, its title and description text, and
 * whether it is visible. Each setter raises a change for its own property. The title and
 * description setters also raise IsTextContentSeparatorVisible, which is computed from both. The
 * explicit INotifyPropertyChanged event hands its subscriptions to the class's PropertyChanged
 * event.
 */
using Ixviro.Core.Exceptions;
using Ixviro.Wpf.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls
{
    public class HintControlVM : BaseVM, INotifyPropertyChanged
    {
        #region properties.
        /// <summary>
        /// The constructor sets this and rejects null; after that, only derived classes can replace
        /// it.
        /// </summary>
        public FrameworkElement TargetControl
        {
            get;
            protected set;
        }

        public TooltipLocations TooltipLocation
        {
            get
            {
                return tooltipLocation;
            }
            set
            {
                tooltipLocation = value;
                OnPropertyChanged(nameof(TooltipLocation));
            }
        }

        public TooltipContents TooltipContent
        {
            get
            {
                return tooltipContent;
            }
            set
            {
                tooltipContent = value;
                OnPropertyChanged(nameof(TooltipContent));
            }
        }

        public double DisplayDuration
        {
            get
            {
                return displayDuration;
            }
            set
            {
                displayDuration = value;
                OnPropertyChanged(nameof(DisplayDuration));
            }
        }

        public string TextContentTitle
        {
            get
            {
                return textContentTitle;
            }
            set
            {
                textContentTitle = value;
                OnPropertyChanged(nameof(TextContentTitle));
                OnPropertyChanged(nameof(IsTextContentSeparatorVisible));
            }
        }

        public string TextContentDescription
        {
            get
            {
                return textContentDescription;
            }
            set
            {
                textContentDescription = value;
                OnPropertyChanged(nameof(TextContentDescription));
                OnPropertyChanged(nameof(IsTextContentSeparatorVisible));
            }
        }

        /// <summary>
        /// This is true only when both texts are non-empty; a title "Tip" with an empty description
        /// gives false.
        /// </summary>
        public bool IsTextContentSeparatorVisible
        {
            get
            {
                return !string.IsNullOrEmpty(this.TextContentTitle) && !string.IsNullOrEmpty(this.TextContentDescription);
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
        #endregion

        #region data variables.
        private TooltipLocations tooltipLocation;
        private TooltipContents tooltipContent;
        private double displayDuration = 5000;
        private string textContentTitle;
        private string textContentDescription;
        private bool isVisible;
        #endregion

        #region support data structure.
        public enum TooltipLocations
        {
            Top,
            Right,
            Left,
            Bottom
        }

        public enum TooltipContents
        {
            TextContent,
            MarkupContent,
            ContextMenuDragHint
        }
        #endregion

        #region constructors.
        /// <summary>
        /// constructor for <c>HintControlVM</c>
        /// </summary>
        public HintControlVM(
            FrameworkElement target
        )
        {
            // A null target stops construction with InvalidArgumentException, naming the target
            // parameter.
            if (target == null)
            {
                throw new InvalidArgumentException(
                    "target param cannot be null.",
                    nameof(target)
                );
            }
            this.TargetControl = target;
        }
        #endregion

        /// <summary>
        /// Handlers added or removed through the interface are added to or removed from this
        /// class's PropertyChanged event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                this.PropertyChanged += value;
            }
            remove
            {
                this.PropertyChanged -= value;
            }
        }
    }
}
