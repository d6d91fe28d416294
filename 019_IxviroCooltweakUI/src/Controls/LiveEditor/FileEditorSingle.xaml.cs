/*
 * Code-behind for a single-file editor control that ties its view model, and the base editor that
 * view model holds, to UI reactions, and turns clicks on thumbnails, toolbar buttons and panels
 * into view-model property changes and usage-statistics flags. Assigning ViewModel replaces the
 * DataContext, detaching the event handlers from the old model before attaching them to the new
 * one. An unsaved-changes request from the metadata editor opens a dialog in the first window that
 * implements IDialogHost. The dialog's button handler optionally writes the pending values, closes
 * the dialog and resumes any pending edition-mode switch. Viewport size changes recompute the
 * panel margins so overlays clear any visible scrollbar, with rotation taken into account.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Media;
using Ixviro.Wpf;
using Ixviro.Web.Social;
using Ixviro.Cooltweak.Web; 
using Ixviro.Cooltweak.Web.Requests.V3;

using Ixviro.Cooltweak.UI.Behaviors;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using System.Linq;
using Ixviro.Core.Utils;
using Ixviro.Media.Metadata;
using Ixviro.Core;
using Ixviro.Media.Metadata.Gps;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    public partial class FileEditorSingle : UserControl
    {
        #region Events and handlers
        #region Custom Events

        /// <summary>
        /// Raised when the metadata editor asks to edit a GPS location;
        /// MetaEditor_GpsLocationEditRequest forwards the request to subscribers of this control.
        /// </summary>
        public event EventHandler<Ixviro.Core.Utils.EventArgs<GeoLocation>> GpsLocationEditRequest;
        protected void OnGpsLocationEditRequest(GeoLocation location)
        {
            // With no subscribers the request is dropped silently.
            if (GpsLocationEditRequest != null)
            {
                GpsLocationEditRequest(this, new Ixviro.Core.Utils.EventArgs<GeoLocation>(location));
            }
        }
        #endregion
        #endregion

        #region Constructor

        public FileEditorSingle()
        {
            // Loads the XAML and wires named elements and handlers before the Loaded subscription
            // is added.
            InitializeComponent();

            Loaded += new RoutedEventHandler(FileEditorSingle_Loaded);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads and writes the DataContext, so a view model that reaches the control through
        /// inherited or bound DataContext is also seen here, as long as it is a FileEditorSingleVM;
        /// any other DataContext reads as null.
        /// </summary>
        public FileEditorSingleVM ViewModel
        {
            get
            {
                return this.DataContext as FileEditorSingleVM;
            }
            set
            {
                // Detaching first stops an old view model's events from driving this control after
                // it has been replaced.
                UnbindCurrentViewmodel();

                this.DataContext = value;

                BindCurrentViewmodel();
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Subscribes to sort, GPS and thumbnail events on the base editor only when one exists,
        /// and to the mode-switch event on the view model itself; a null view model is skipped.
        /// </summary>
        private void BindCurrentViewmodel()
        {
            if (ViewModel != null)
            {
                if (ViewModel.BaseEditor != null)
                {
                    ViewModel.BaseEditor.FilesSorted += new EventHandler(ViewModel_FilesSorted);
                    ViewModel.BaseEditor.GpsLocationChanged += new EventHandler<Ixviro.Core.Utils.EventArgs<GeoLocation>>(ViewModel_GpsLocationChanged);
                    ViewModel.BaseEditor.FileThumbChanged += new EventHandler<Ixviro.Core.Utils.EventArgs<FilePreviewVM>>(ViewModel_FileThumbChanged);
                }

                ViewModel.BeforeSwitchToFileEditionMode += new EventHandler(ViewModel_BeforeSwitchToFileEditionMode);
            }
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal by target and
        /// method, so each line removes the matching subscription made in BindCurrentViewmodel.
        /// </summary>
        private void UnbindCurrentViewmodel()
        {
            if (ViewModel != null)
            {
                if (ViewModel.BaseEditor != null)
                {
                    ViewModel.BaseEditor.FilesSorted -= new EventHandler(ViewModel_FilesSorted);
                    ViewModel.BaseEditor.GpsLocationChanged -= new EventHandler<Ixviro.Core.Utils.EventArgs<GeoLocation>>(ViewModel_GpsLocationChanged);
                    ViewModel.BaseEditor.FileThumbChanged -= new EventHandler<Ixviro.Core.Utils.EventArgs<FilePreviewVM>>(ViewModel_FileThumbChanged);
                }

                ViewModel.BeforeSwitchToFileEditionMode -= new EventHandler(ViewModel_BeforeSwitchToFileEditionMode);
            }
        }
        #endregion

        #region Events handling
        
        void FileEditorSingle_Loaded(object sender, RoutedEventArgs e)
        {
            // Attaches handlers to whatever view model is the DataContext at load time, which
            // includes one set without going through the ViewModel setter.
            BindCurrentViewmodel();
        }
        void ViewModel_FilesSorted(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // Only an active view model follows the sort. Its selection becomes the first file
                // flagged IsSelected, or null when no file is flagged.
                if (ViewModel.IsActive)
                {
                    ViewModel.SelectedFile = ViewModel
                                                    .BaseEditor.Files.
                                                    Where(f => { return f.IsSelected; }).
                                                    FirstOrDefault();
                }
            }
        }
        void ViewModel_GpsLocationChanged(object sender, Ixviro.Core.Utils.EventArgs<GeoLocation> e)
        {
            if (ViewModel != null && ViewModel.IsActive)
            {
                // Pushes the new location into the GPS field of the shared metadata group editor,
                // again only for an active view model.
                ViewModel.BaseEditor.MetadataGroupEditor.UpdateGpsFieldLocation(e.Value);
            }
        }

        void ViewModel_BeforeSwitchToFileEditionMode(object sender, EventArgs e)
        {
            // Clears focus in the metadata editor before the view model switches file edition
            // mode.
            MetaEditor.ClearFocus();
        }

        void ViewModel_FileThumbChanged(object sender, Ixviro.Core.Utils.EventArgs<FilePreviewVM> e)
        {
            if (e.Value != null)
            {
                // A thumbnail is stretchable when it is at least as tall as the preview area; for
                // example, a thumb height of 200 with a preview height of 150 gives true, and 100
                // gives false.
                e.Value.IsStretchable = e.Value.FileThumbHeight >= ViewModel.FilePreviewHeight;
            }
        }       

        void MetaEditor_GpsLocationEditRequest(object sender, Ixviro.Core.Utils.EventArgs<GeoLocation> e)
        {
            OnGpsLocationEditRequest(e.Value);
        }

        void MetaEditor_UnsavedChangesOverwrite(object sender, MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs e)
        {
            // Uses the first open window that implements IDialogHost. If there is none, the method
            // returns without showing anything and the request stays unanswered.
            IDialogHost host = null;

            // Find windows, should be main window
            List<Window> windows = Application.Current.Windows.OfType<Window>().ToList();
            foreach(Window window in windows)
            {
                IDialogHost found = window as IDialogHost;
                if (found != null)
                {
                    host = found;
                    break;
                }
            }
            
            if (host == null)
            {
                return;
            }

            // The dialog is rendered with the UnsavedChangesDialogTemplate resource found from
            // this control, and its view model wraps the event args so the pending changes travel
            // with it.
            DataTemplate unsavedChangesDialogTemplate = this.FindResource("UnsavedChangesDialogTemplate") as DataTemplate;
            UnsavedChangesDialogBoxVM dialog = new UnsavedChangesDialogBoxVM(e);

            // Button actions are matched as strings in ModalDialogBox_ButtonClick. Only "cancel"
            // and "ignore" are added here, while that handler also branches on "save".
            dialog.Buttons.Add(new DialogBoxVM.DialogButtonVM() { Label = Translator.GetString("text-cancel"), Action = "cancel" });
            dialog.Buttons.Add(new DialogBoxVM.DialogButtonVM() { Label = Translator.GetString("text-ignore"), Action = "ignore" });

            dialog.ButtonClick += new EventHandler<Ixviro.Core.Utils.EventArgs<DialogBoxVM.ButtonClickInfo>>(ModalDialogBox_ButtonClick);
            host.ShowDialog(unsavedChangesDialogTemplate, dialog);
        }

        /// <summary>
        /// Handles any button of the unsaved-changes dialog. It optionally writes the changes,
        /// closes dialogs, continues a pending mode switch unless the action is cancel, and
        /// disposes the dialog view model.
        /// </summary>
        void ModalDialogBox_ButtonClick(object sender, Ixviro.Core.Utils.EventArgs<DialogBoxVM.ButtonClickInfo> e)
        {
            if (e.Value.ViewModel != null)
            {
                // Unsubscribing first makes the handler run once per dialog and drops the dialog's
                // reference back to this control.
                e.Value.ViewModel.ButtonClick -= new EventHandler<Ixviro.Core.Utils.EventArgs<DialogBoxVM.ButtonClickInfo>>(ModalDialogBox_ButtonClick);
            }

            UnsavedChangesDialogBoxVM ucp = e.Value.ViewModel as UnsavedChangesDialogBoxVM;

            string buttonAction = e.Value.Button.Action;
            
            if (buttonAction == "save")
            {
                if (ucp != null)
                {
                    if (ucp.UnsavedChanges != null)
                    {
                        try
                        {
                            // Every document receives the same key-to-NewValue map. If building it
                            // or any Set call throws, the catch logs the error and the remaining
                            // documents are left unwritten.
                            foreach (IMetaContainer doc in ucp.UnsavedChanges.Documents)
                            {
                                doc.Set(ucp.UnsavedChanges.UnsavedChanges.ToDictionary(p => p.Key, p => p.Value.NewValue));    
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorManager.TraceErrorAsync(ex, "Live Editor", "error-mev-save-changes", ErrorGravities.Important);
                        }

                        if (ViewModel != null && ViewModel.SelectedFile != null)
                        {
                            // The object casts force a reference comparison, so only the exact
                            // instance that is the first document counts as the selected file.
                            if ((object)ViewModel.SelectedFile == (object)ucp.UnsavedChanges.Documents.FirstOrDefault())
                            {
                                var activeMedia = ViewModel.SelectedFile;

                                // Setting null before restoring the same file turns the
                                // reassignment into a real change of value instead of assigning
                                // the same reference again.
                                ViewModel.SelectedFile = null;
                                ViewModel.SelectedFile = activeMedia;
                            }
                        }
                    }
                }
            }

            // Closes the dialog on every IDialogHost window, whatever button was pressed.
            foreach (Window window in Application.Current.Windows)
            {
                IDialogHost host = window as IDialogHost;
                if (host != null)
                {
                    host.CloseDialog();
                }
            }

            if (ucp != null)
            {
                if (ucp.UnsavedChanges != null)
                {
                    if (ucp.UnsavedChanges.ContextData != null)
                    {
                        // A pending edition-mode change stored as context data resumes after
                        // "save" or "ignore" but is dropped on "cancel".
                        if (buttonAction != "cancel" && ucp.UnsavedChanges.ContextData is FileEditorCommonVM.FileEditionModes && ViewModel != null && ViewModel.BaseEditor != null)
                        {
                            ViewModel.BaseEditor.OnFileEditionModeChangeRequest((FileEditorCommonVM.FileEditionModes)ucp.UnsavedChanges.ContextData);
                        }
                    }
                }

                // The dialog view model is disposed whenever it is an UnsavedChangesDialogBoxVM,
                // even when it carries no unsaved changes.
                ucp.Dispose();
            }
        }

        private void ZoomBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands the zoom box's own view model to this view model so both refer to the same
            // image box.
            ViewModel.ImageBox = ((ZoomImageBox)sender).ViewModel;
        }

        private void ZoomBox_ViewportSizeChanged(object sender, Ixviro.Core.Utils.EventArgs<Size> e)
        {
            if (ViewModel == null) 
            {
                return;
            }

            // The right panel is kept 2 units shorter than the viewport; a 600-high viewport gives
            // 598.
            ViewModel.RightPanelHeight = e.Value.Height - 2;

            // Both margins start from a 2-unit gap on the scrollbar side and grow to 12 when a
            // scrollbar shows on that side. The right-panel margin keeps its current left, top and
            // bottom values.
            Thickness marginThumb = new Thickness(2, 0, 0, 2);
            Thickness marginRightPanel;

            marginRightPanel = ViewModel.RightPanelMargin;
            marginRightPanel = new Thickness(marginRightPanel.Left, marginRightPanel.Top, 2, marginRightPanel.Bottom);

            ScrollViewer box = sender as ScrollViewer;
            if (box != null)
            {
                // Math.Abs lets -90 and -270 count as rotated as well. Other angles, including 180
                // or values past 360, are treated as unrotated.
                var isRotated90 = ViewModel.SelectedFile == null ? false : Math.Abs(ViewModel.SelectedFile.RotationAngle) == 90;
                var isRotated270 = ViewModel.SelectedFile == null ? false : Math.Abs(ViewModel.SelectedFile.RotationAngle) == 270;
                var isRotated = isRotated90 || isRotated270;

                var isShowingHorizontalBar = box.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible;
                var isShowingVerticalBar = box.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible;

                // A quarter-turn swaps which scrollbar lies along which edge. For example, at 90
                // degrees with only the vertical bar shown, the thumb bottom margin becomes 12 and
                // the right panel's right margin stays 2.
                if ((!isRotated && isShowingHorizontalBar) || (isRotated && isShowingVerticalBar))
                {
                    marginThumb.Bottom = 12;
                }

                if ((isRotated && isShowingHorizontalBar) || (!isRotated && isShowingVerticalBar))
                {
                    marginRightPanel.Right = 12;
                }
            }

            // Both margins are written even when the sender is not a ScrollViewer, which resets
            // them to the 2-unit defaults.
            ViewModel.ZoomPanelMargin = marginThumb;
            ViewModel.RightPanelMargin = marginRightPanel;
        }

        private void FilePropertyValue_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                FileEditorSingleVM.FilePropertyVM property = element.DataContext as FileEditorSingleVM.FilePropertyVM;

                if (property != null)
                {
                    // Only properties that expose a link react to a click. A failure in the link
                    // action is logged with the property label appended to the message key, so it
                    // does not propagate.
                    if (property.HasLink)
                    {
                        try
                        {
                            property.Link();
                        }
                        catch (Exception ex)
                        {
                            ErrorManager.TraceErrorAsync(ex, "error-live-editor", "error-click-file-property-failed" + property.Label, ErrorGravities.Important);    
                        }
                    }
                }
            }
        }

        private void GlobalMetaPanelAction_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                // The clicked element's data context is a string pair. Only its first item is
                // passed to the base editor as the action, and a null context is ignored.
                Tuple<string, string> action = sender.GetControlDataContext<Tuple<string, string>>();
                if (action == null) 
                {
                    return;
                }

                if (ViewModel.BaseEditor != null)
                {
                    ViewModel.BaseEditor.HandleMetaPanelAction(action.Item1);
                }
            }
        }

        private void LinkUnlockMetaWriteFeature_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the unlock window for the metadata-write feature only when the running
            // application implements IHostApplication.
            IHostApplication app = Application.Current as IHostApplication;
            if (app != null)
            {
                app.ShowFeatureUnlockWindow(Perf.FeatureMetaWrite);
            }
        }

        private void ListBoxItemInViewportNotifyBehavior_ItemViewportVisibilityChanged(object sender, Ixviro.Core.Utils.EventArgs<ListBoxItemInViewportNotifyBehavior.ItemViewportVisibilityChangeInfo> e)
        {
            FilePreviewVM preview = e.Value.ItemDataContext as FilePreviewVM;
            if (preview != null)
            {
                // Records whether the thumbnail's list item is currently in the viewport. The
                // debug trace runs in every case and shows "Unknown" when the item's data context
                // is not a FilePreviewVM.
                preview.IsInViewport = e.Value.IsVisibleInViewport;
            }

            Tracer.Dbg(string.Format("View port visibility changed: value=[{0}], preview=[{1}]", e.Value.IsVisibleInViewport, preview == null ? "Unknown" : preview.FileName));
        }

        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse enter and leave set and clear the hover flag on the thumbnail's own preview
            // model.
            FilePreviewVM preview = sender.GetControlDataContext<FilePreviewVM>();
            if (preview != null)
            {
                preview.IsThumbMouseOver = true;
            }
        }

        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            FilePreviewVM preview = sender.GetControlDataContext<FilePreviewVM>();
            if (preview != null)
            {
                preview.IsThumbMouseOver = false;
            }
        }

        private void Thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right click and a non-right double click each set a statistics flag to true;
            // nothing here resets these flags.
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>((report) =>
            {
                var section = report.LiveEditor;
                if(e.ChangedButton == MouseButton.Right)
                {
                    section.SFTIsThumbRightClick = true;
                }
                else
                {
                    if(e.ClickCount > 1)
                    {
                        section.SFTIsThumbDoubleClick = true;
                    }
                }
            });

            // A double click with any button, right included, switches the data panel to the
            // metadata editor.
            if (e.ClickCount > 1)
            {
                if (ViewModel != null)
                {
                    ViewModel.SelectedDataPanelOption = FileEditorSingleVM.DataPanelOptions.MetaDataEditor;
                }
            }
        }

        private void ButtonThumbProperties_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Switches the panel first, then selects the thumbnail's file only when it is not
                // already selected, so the current selection is not reassigned.
                ViewModel.SelectedDataPanelOption = FileEditorSingleVM.DataPanelOptions.FileProperties;

                FilePreviewVM preview = sender.GetControlDataContext<FilePreviewVM>();
                if (preview != null)
                {
                    if (!preview.IsSelected)
                    {
                        ViewModel.SelectedFile = preview;
                    }
                }
            }
        }

        private void ButtonThumbMeta_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Same flow as the properties button, but it opens the metadata editor.
                ViewModel.SelectedDataPanelOption = FileEditorSingleVM.DataPanelOptions.MetaDataEditor;

                FilePreviewVM preview = sender.GetControlDataContext<FilePreviewVM>();
                if (preview != null)
                {
                    if (!preview.IsSelected)
                    {
                        ViewModel.SelectedFile = preview;
                    }
                }
            }
        }

        private void IconModified_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           if (ViewModel != null)
           {
               // Opens the metadata editor without changing which file is selected.
               ViewModel.SelectedDataPanelOption = FileEditorSingleVM.DataPanelOptions.MetaDataEditor;
           }
        }

        private void ColorPalette_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>((report) =>
            {
                // Marks that the image palette was clicked in the usage statistics.
                report.LiveEditor.SFTIsImagePaletteClick = true;
            });
        }

        private void ButtonZoom_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>((report) =>
            {
                // Marks that the zoom tool was used in the usage statistics.
                report.LiveEditor.SFTIsZoomToolUsed = true;
            });
        }

        private void ButRotateRight_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.SelectedFile != null)
                {
                    // Sets the animation duration before changing the angle. The angle grows by 90
                    // per click without wrapping here, so four right clicks add 360.
                    ViewModel.ZoomPanelAnimationDuration = 500;
                    ViewModel.SelectedFile.UserRotationAngle += 90;
                }
            }
        }

        private void ButRotateLeft_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.SelectedFile != null)
                {
                    // Mirrors the right rotation, subtracting 90 per click.
                    ViewModel.ZoomPanelAnimationDuration = 500;
                    ViewModel.SelectedFile.UserRotationAngle -= 90;
                }
            }
        }

        private void LnkCloseRightPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;
            // Setting the option to None closes the right panel. Two close links in the XAML share
            // this handler.
            ViewModel.SelectedDataPanelOption = FileEditorSingleVM.DataPanelOptions.None;
        }
        #endregion
    }
}
