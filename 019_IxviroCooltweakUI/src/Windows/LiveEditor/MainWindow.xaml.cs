using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Core.Utils;
using Ixviro.Media.Metadata.Gps;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
    /// <summary>
    /// The live editor: the files to process, shown one by one or several at once with their
    /// metadata, and the command (operators and output options) to run on them. The view model
    /// raises Validate to start the job and Cancel to drop it; the host handles both.
    /// </summary>
    public partial class MainWindow : Window, IEditorWindow, IHelpPanelHost, IDialogHost
    {
        #region Fields

        private readonly HelpWindow HelpBox = new HelpWindow();

        /// <summary>
        /// Set once the view model has been cancelled or validated: the window then closes without
        /// asking again.
        /// </summary>
        private bool isViewModelDone;

        #endregion

        #region Properties

        public MainWindowVM ViewModel
        {
            get { return DataContext as MainWindowVM; }
            set
            {
                // The old view model's handlers are removed before it is replaced.
                UnbindViewmodel(ViewModel);
                DataContext = value;
                BindViewmodel(ViewModel);
            }
        }

        public IEditorWindowVM EditorViewModel { get { return ViewModel; } }

        public ColorPickerBox ColorPicker { get { return ModalColorPicker; } }
        public FontPickerBox FontPicker { get { return ModalFontPicker; } }
        public TweakPickerBox TweakPicker { get { return ModalTweakPicker; } }
        public UserPreferencesBox UserPreferences { get { return ModalUserPreferences; } }
        public NetworkCheckerBox NetworkChecker { get { return ModalNetworkChecker; } }

        public Window PhysicalWindow { get { return this; } }

        public DialogBox Dialog { get { return ModalDialogBox; } }

        #endregion

        #region Constructors

        public MainWindow()
        {
            // The visual tree is built under the shared initializer lock, as the other editor
            // windows do.
            lock (ApplicationBase.AppInitializerSyncLock)
            {
                var pft = Configuration.Tracer.StartPerfTrace("LIVEEDITOR-UI-MAINWINDOW-CTR");
                InitializeComponent();
                Configuration.Tracer.TracePerf(pft);
            }

            // The view model is the window's own, so the host subscribes to its events right after
            // creating the window, after the window's own handlers.
            ViewModel = new MainWindowVM();

            HelpBox.ViewModel.InternalLinkRequest += HelpBox_InternalLinkRequest;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The live editor keeps nothing of its own to save: its job ends in Validate.
        /// </summary>
        public void SaveChanges()
        {
        }

        public void ShowHint(Controls.HintControlVM vm)
        {
            HintManager.Current.TooltipContainer = HintContainer;
            HintManager.Current.MainContainer = this;
            HintManager.Current.ShowTooltip(new Controls.HintControl(vm));
        }

        public void ShowQuickStartTour(bool isFirstDisplay, bool isUpdate, bool noTour, Ixviro.Core.Data.ShortVersionInfo previousVersion)
        {
        }

        public void UpdateCulture(System.Globalization.CultureInfo culture)
        {
        }

        public void ShowDialog(DataTemplate template, DialogBoxVM viewmodel)
        {
            if (ViewModel == null) return;

            ViewModel.IsInModalMode = true;
            ViewModel.IsModalDialogBoxVisible = true;
            ModalDialogBox.BoxContentTemplate = template;
            ModalDialogBox.ViewModel = viewmodel;
        }

        public void CloseDialog()
        {
            if (ViewModel == null) return;

            ViewModel.IsInModalMode = false;
            ViewModel.IsModalDialogBoxVisible = false;
            ModalDialogBox.ViewModel = null;
            ModalDialogBox.BoxContentTemplate = null;
        }

        public void ShowHelpPanel(UIElement control, string html, int width = 400, int height = 300)
        {
            var enc = Encoding.UTF8;
            string s = enc.GetString(enc.GetBytes(html));

            HelpBox.ViewModel.IsVisible = true;
            HelpBox.ViewModel.Html = s;
            HelpBox.ViewModel.Width = width;
            HelpBox.ViewModel.Height = height;

            // With an anchor control the panel is centred on this window.
            if (control != null)
            {
                var mpos = PointToScreen(new Point(0, 0));
                HelpBox.ViewModel.X = mpos.X + Math.Round((ActualWidth - HelpBox.ViewModel.Width) / 2);
                HelpBox.ViewModel.Y = mpos.Y + Math.Round((ActualHeight - HelpBox.ViewModel.Height) / 2);
            }
        }

        public void HideHelpPanel()
        {
            HelpBox.ViewModel.IsVisible = false;
            HelpBox.ViewModel.X = 0;
            HelpBox.ViewModel.Y = 0;
            HelpBox.ViewModel.Width = 0;
            HelpBox.ViewModel.Height = 0;
        }

        private void BindViewmodel(MainWindowVM vm)
        {
            if (vm != null)
            {
                vm.Cancel += Viewmodel_Cancel;
                vm.Validate += Viewmodel_Validate;
                vm.DialogRequest += Viewmodel_DialogRequest;
                vm.MapEditableViewmodel.Validate += MapEditableViewmodel_Closed;
                vm.MapEditableViewmodel.Cancel += MapEditableViewmodel_Closed;
            }
        }

        private void UnbindViewmodel(MainWindowVM vm)
        {
            if (vm != null)
            {
                vm.Cancel -= Viewmodel_Cancel;
                vm.Validate -= Viewmodel_Validate;
                vm.DialogRequest -= Viewmodel_DialogRequest;
                vm.MapEditableViewmodel.Validate -= MapEditableViewmodel_Closed;
                vm.MapEditableViewmodel.Cancel -= MapEditableViewmodel_Closed;
            }
        }

        #endregion

        #region EventHandlers

        private void HelpBox_InternalLinkRequest(object sender, EventArgs<string> e)
        {
            var app = Application.Current as IHostApplication;
            if (e != null && !string.IsNullOrEmpty(e.Value) && app != null)
                app.ShowHelpPanel(null, e.Value);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var app = Application.Current as IHostApplication;
            if (app != null)
                app.OnApplicationLoaded();
            HelpBox.Owner = this;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing the window is cancelling the live editor: the view model asks before the
            // edits are dropped, and its Cancel closes the window.
            if (ViewModel != null && !isViewModelDone)
            {
                e.Cancel = true;
                ViewModel.OnCancel();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (ViewModel != null)
                ViewModel.Clear();
        }

        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            if (ViewModel != null) ViewModel.OnFileDragEnter(e);
        }

        private void Window_DragLeave(object sender, DragEventArgs e)
        {
            if (ViewModel != null) ViewModel.OnFileDragLeave(e);
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (ViewModel != null) ViewModel.OnFileDrop(e);
        }

        private void Viewmodel_Cancel(object sender, EventArgs e)
        {
            isViewModelDone = true;
            Close();
        }

        private void Viewmodel_Validate(object sender, EventArgs<ProcessValidationInfo> e)
        {
            isViewModelDone = true;
        }

        private void Viewmodel_DialogRequest(object sender, EventArgs<UserMessageBoxVM> e)
        {
            ViewModel.IsInModalMode = true;
            ModalDialog.ViewModel = e.Value;
            // Subscribed per dialog and removed on its button click.
            ModalDialog.ViewModel.ButtonClick += ModalDialog_ButtonClick;
            ViewModel.IsModalUserMessageBoxVisible = true;
        }

        private void ModalDialog_ButtonClick(object sender, EventArgs<UserMessageBoxVM.ButtonClickInfo> e)
        {
            ViewModel.IsInModalMode = false;
            ViewModel.IsModalUserMessageBoxVisible = false;
            ModalDialog.ViewModel.ButtonClick -= ModalDialog_ButtonClick;
        }

        private void ButStart_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) ViewModel.OnValidate();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) ViewModel.OnCancel();
        }

        private void ButAddMenu_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) ViewModel.ShowAddMenuFromSettingsDialog(FindResource("CreateNewMenuDialogTemplate") as DataTemplate);
        }

        /// <summary>
        /// The file edition mode changes through the common view, once the metadata being edited
        /// in the current mode is saved or dropped (the editors then replay the request).
        /// </summary>
        private void ButFileEditionMode_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            var mode = (FileEditorCommonVM.FileEditionModes)Enum.Parse(typeof(FileEditorCommonVM.FileEditionModes), (string)((FrameworkElement)sender).Tag);

            if (ViewModel.EditorMultipleView.HandleSwitchToFileEditionMode(mode)) return;
            if (ViewModel.EditorSingleView.IsActive && mode != FileEditorCommonVM.FileEditionModes.OneByOne
                && ViewModel.EditorCommonView.MetadataGroupEditor != null
                && ViewModel.EditorCommonView.MetadataGroupEditor.SendUnsavedChangesEventIfNeeded(true, mode)) return;

            ViewModel.EditorCommonView.OnFileEditionModeChangeRequest(mode);
        }

        /// <summary>
        /// A group summary asks to be selected when clicked, or when its check state and its
        /// selection disagree: an unchecked group that is selected is deselected, any other is
        /// selected.
        /// </summary>
        private void GroupSummary_Select(object sender, EventArgs e)
        {
            if (ViewModel == null) return;

            var group = ((FrameworkElement)sender).DataContext;

            var operatorGroup = group as OperatorSettingsVM;
            if (operatorGroup != null)
            {
                ViewModel.SelectedOperationTypeGroup = (operatorGroup.IsSelected && !operatorGroup.IsChecked)
                    ? MainWindowVM.OperationTypeGroups.None
                    : operatorGroup.OperationTypeGroup;
                return;
            }

            var outputOptionGroup = group as OutputOptionSettingsVM;
            if (outputOptionGroup != null)
            {
                ViewModel.SelectedOutputOptionsTypeGroup = outputOptionGroup.OutputOptionTypeGroup;
            }
        }

        private void ButAddWatermark_Click(object sender, RoutedEventArgs e)
        {
            // The new watermark becomes the selected one (WatermarkOperatorSettingsVM).
            if (ViewModel != null) ViewModel.WatermarkOptions.WatermarkSettings.Add(WatermarkOperatorSettingsVM.GetEmptyWatermark());
        }

        private void ButDeleteWatermark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            var watermark = ((FrameworkElement)sender).DataContext as WatermarkOperatorSettingsVM.WatermarkItemOptionVM;
            if (watermark == null || !watermark.IsDeletable) return;

            var watermarks = ViewModel.WatermarkOptions.WatermarkSettings;
            watermarks.Remove(watermark);

            // Removing the selected watermark selects the first one left.
            if (ViewModel.WatermarkOptions.SelectedWatermarkSettings == null || ViewModel.WatermarkOptions.SelectedWatermarkSettings == watermark)
                ViewModel.WatermarkOptions.SelectedWatermarkSettings = watermarks.FirstOrDefault();

            e.Handled = true;
        }

        /// <summary>
        /// The editable map opens on the file's location (or on none), over the modal mask.
        /// </summary>
        private void FileEditor_GpsLocationEditRequest(object sender, EventArgs<GeoLocation> e)
        {
            if (ViewModel == null) return;

            var map = ViewModel.MapEditableViewmodel;

            if (e.Value != null)
            {
                GeoLocation.LongitudeLatitude geo = e.Value.ToLongitudeLatitude();
                map.IsMarkerVisible = true;
                map.Latitude = geo.Latitude;
                map.Longitude = geo.Longitude;
                map.Zoom = 4;
            }
            else
            {
                map.Zoom = 3;
                map.Latitude = 0;
                map.Longitude = 0;
                map.IsMarkerVisible = false;
                map.SearchText = null;
                map.SearchResults.Clear();
            }

            map.OnCenterMapRequest();
            ViewModel.IsInModalMode = true;
            map.IsVisible = true;
            MapBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The map's OK and Cancel close it (the view model leaves the modal mode).
        /// </summary>
        private void MapEditableViewmodel_Closed(object sender, EventArgs e)
        {
            MapBox.Visibility = Visibility.Collapsed;
        }

        private void CommandActionUndo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            ViewModel.IsCommandActionInfoPanelExpanded = false;
            UndoRedoCommandManager.Current.UndoAction();
        }

        private void ButCommandActionClosePanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null) ViewModel.IsCommandActionInfoPanelExpanded = false;
        }

        private void ButAbortWaitMessage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null && ViewModel.ModalWaitMessageAbortAction != null)
                ViewModel.ModalWaitMessageAbortAction();
        }

        #endregion
    }
}
