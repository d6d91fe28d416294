/*
 * Code-behind of an image viewer that shows Source in ImgPreview inside the ImgPreviewBox scroll
 * viewer and passes sizes, wheel turns, clicks and drags to a ZoomImageBoxVM it creates as its own
 * DataContext. The view model holds the zoom factor and offsets, and this class turns mouse input
 * into ZoomOnRelative or ZoomOn calls or into offset changes. In MoveViewport mode a left press
 * starts a drag that lasts until the left button is released or the mouse leaves. In Zoom mode a
 * left click zooms in and any other button zooms out. The cursor follows the view model's mode
 * through its change event.
 */
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    /// <summary>
    /// Interaction logic for ZoomImageBox.xaml
    /// </summary>
    public partial class ZoomImageBox
    {
        #region Fields
        /// <summary>
        /// With this default, one wheel notch changes the zoom by ±20 and a click in Zoom mode
        /// changes it by ±60.
        /// </summary>
        private const int ZoomStepDefault = 20;
        private static readonly int ViewportDragIgnoreRate = 15;

        /// <summary>
        /// Null while no drag is in progress; otherwise the last cursor position in scroll viewer
        /// coordinates.
        /// </summary>
        private Point? LastViewportDragLocation;
        private int IgnoreViewportDragCounter;
        /// <summary>
        /// Last size passed to listeners; it starts at 0 x 0, so a first report of 0 x 0 raises
        /// nothing.
        /// </summary>
        private Size ViewportPreviousSize;
        #endregion

        public event EventHandler<EventArgs<Size>> ViewportSizeChanged;

        /// <summary>
        /// Listeners are raised only when the size differs from the last one reported, and the
        /// stored size changes only when they are raised, so repeated reports from both size and
        /// scroll events collapse into one. The sender is the scroll viewer, not this control.
        /// </summary>
        protected void OnViewportSizeChanged(Size size)
        {
            if (ViewportSizeChanged != null &&
                ((size.Width != ViewportPreviousSize.Width) ||
                 (size.Height != ViewportPreviousSize.Height)))
            {
                this.ViewportPreviousSize = size;
                ViewportSizeChanged(ImgPreviewBox, new EventArgs<Size>(size));
            }
        }

        #region Dependency Properties
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
            typeof(ImageSource),
            typeof(ZoomImageBox),
            new FrameworkPropertyMetadata(null,
                                            new PropertyChangedCallback(ZoomImageBox.OnSourceChanged)));

        /// <summary>
        /// Coercion keeps the step at 1 or more whatever is assigned.
        /// </summary>
        public static readonly DependencyProperty ZoomStepProperty = DependencyProperty.Register("ZoomStep",
            typeof(int),
            typeof(ZoomImageBox),
            new FrameworkPropertyMetadata(ZoomStepDefault,
                                            null,
                                            new CoerceValueCallback(ZoomImageBox.OnZoomStepCoerceValue)));
        #endregion

        #region Properties
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public int ZoomStep
        {
            get { return (int)GetValue(ZoomStepProperty); }
            set { SetValue(ZoomStepProperty, value); }
        }

        public ZoomImageBoxVM ViewModel
        {
            // Returns null if DataContext is later replaced by an object of another type.
            get { return DataContext as ZoomImageBoxVM; }
            private set { DataContext = value; }
        }
        #endregion

        #region Constructors
        public ZoomImageBox()
            : base()
        {
            InitializeComponent();

            // The view model must exist before the cursor is set and the mode event is subscribed.
            this.ViewModel = new ZoomImageBoxVM();

            SetCursor(ViewModel.SelectedMouseInteractionMode);
            ViewModel.SelectedMouseInteractionModeChanged +=
                new EventHandler<EventArgs<ZoomImageBoxVM.MouseInteractionModes>>(ViewModel_SelectedMouseInteractionModeChanged);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The move and zoom cursors are taken from TextBlock resources; any other mode gets the
        /// arrow.
        /// </summary>
        private void SetCursor(ZoomImageBoxVM.MouseInteractionModes mode)
        {
            var cursor = Cursors.Arrow;
            if (mode == ZoomImageBoxVM.MouseInteractionModes.MoveViewport)
            {
                cursor = ((TextBlock)this.Resources["icon_cursor_move"]).Cursor;
            }
            else if (mode == ZoomImageBoxVM.MouseInteractionModes.Zoom)
            {
                cursor = ((TextBlock)this.Resources["icon_cursor_zoom"]).Cursor;
            }
            ImgPreview.Cursor = cursor;
        }
        #endregion

        #region Event Handlers
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomImageBox ZoomImageBox = d as ZoomImageBox;
            ImageSource newSource = e.NewValue as ImageSource;

            ZoomImageBox.ImgPreview.Source = newSource;
            // The image size is also pushed on Loaded, for images that already have a source then.
            ZoomImageBox.ViewModel.SetImageSize(newSource);
        }

        private static object OnZoomStepCoerceValue(DependencyObject d, object value)
        {
            int newValue = (int)value;

            // For example, 0 or -5 becomes 1.
            if (newValue <= 0)
            {
                newValue = 1;
            }

            return newValue;
        }

        private void ScrollViewer_SizeChanged(
            object sender,
            SizeChangedEventArgs e)
        {
            // The view model gets every size change, but listeners hear only those that come from
            // a ScrollViewer.
            ViewModel.SetViewportSize(e.NewSize);

            if (!(sender is ScrollViewer))
            {
                return;
            }

            OnViewportSizeChanged(e.NewSize);
        }

        private void ImgPreviewBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            OnViewportSizeChanged(new Size(e.ViewportWidth, e.ViewportHeight));
        }

        /// <summary>
        /// Skipped when the image has no source yet; OnSourceChanged covers a later assignment.
        /// </summary>
        private void ImgPreview_Loaded(object sender, RoutedEventArgs e)
        {
            Image img = sender as Image;
            if (img == null || img.Source == null)
            {
                return;
            }

            ViewModel.SetImageSize(img.Source);
        }

        private void ImgPreviewBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point cursorViewportPos = e.GetPosition(ImgPreviewBox);
            Point cursorImgPos = e.GetPosition(ImgPreview);

            // Math.Sign reduces any wheel delta to -1, 0 or +1, so a notch of 120 with the default
            // step gives +20 whatever its size. Marking the event handled keeps the scroll viewer
            // from scrolling as well.
            ViewModel.ZoomOnRelative(
                cursorViewportPos,
                cursorImgPos,
                Math.Sign(e.Delta) * ZoomStep);
            e.Handled = true;

            /*
             * Update Statistics
             */
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(
                report => report.LiveEditor.SFTIsZoomByWheel = true);
        }

        private void ImgPreviewBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point cursorViewportPos = e.GetPosition(ImgPreviewBox);
            Point cursorImgPos = e.GetPosition(ImgPreview);

            var mode = ViewModel.SelectedMouseInteractionMode;
            if (mode == ZoomImageBoxVM.MouseInteractionModes.MoveViewport)
            {
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }

                // The drag starts even on a double click, so a double click also begins a pan.
                LastViewportDragLocation = e.GetPosition(ImgPreviewBox);

                if (e.ClickCount > 1)
                {
                    // A double click toggles between the two factors: at MinZoomFactor it jumps to
                    // QuickZoomFactor, and at any other zoom it returns to MinZoomFactor.
                    ViewModel.ZoomOn(cursorViewportPos,
                        cursorImgPos,
                        ViewModel.ZoomFactor == ViewModel.MinZoomFactor ?
                            ViewModel.QuickZoomFactor : ViewModel.MinZoomFactor);
                }
            }
            else if (mode == ZoomImageBoxVM.MouseInteractionModes.Zoom)
            {
                int zoomSign = 1;
                if (e.ChangedButton != MouseButton.Left)
                {
                    zoomSign = -1;
                }

                // For example, a right click with the default step gives 1 × -1 × 20 × 3 = -60.
                int delta = zoomSign * ZoomStep * 3;

                ViewModel.ZoomOnRelative(
                    cursorViewportPos,
                    cursorImgPos,
                    delta);

                /*
                 * Update Statistics
                 */
                ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(
                    report => report.LiveEditor.SFTIsZoomByMouse = true);
            }
        }

        private void ImgPreviewBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (LastViewportDragLocation != null)
            {
                var newLocation = e.GetPosition(ImgPreviewBox);
                // Offsets grow by the distance from the new position back to the last one; moving
                // the cursor 10 px to the right lowers OffsetX by 10.
                ViewModel.OffsetX += LastViewportDragLocation.Value.X - newLocation.X;
                ViewModel.OffsetY += LastViewportDragLocation.Value.Y - newLocation.Y;

                // Each move is measured from the previous event, not from where the drag began.
                LastViewportDragLocation = newLocation;

                IgnoreViewportDragCounter = (this.IgnoreViewportDragCounter++) % ViewportDragIgnoreRate;
            }
        }

        private void ImgPreviewBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LastViewportDragLocation = null;
        }

        private void ImgPreviewBox_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the control ends the drag, so a button released outside it cannot leave a
            // pan running.
            LastViewportDragLocation = null;
        }

        private void ViewModel_SelectedMouseInteractionModeChanged(
            object sender,
            EventArgs<ZoomImageBoxVM.MouseInteractionModes> e)
        {
            // Keeps the cursor in step when the view model changes its mode.
            SetCursor(e.Value);
        }
        #endregion
    }
}
