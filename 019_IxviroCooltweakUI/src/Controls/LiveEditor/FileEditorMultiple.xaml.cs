/*
 * Provides the WPF view for editing several files at once. The file list's selection is copied
 * into each file's IsSelected flag, and the selected files are then mirrored into the metadata
 * group editor's MetaItems. Events from the view model and its BaseEditor are attached through
 * BindCurrentViewmodel, both when the ViewModel property is set and when the control loads. The
 * control also forwards GPS edit requests outward and runs the yes/no dialog for unsaved changes.
 * It records usage statistics for keyboard, mouse and thumbnail interactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Core.Utils;
using System.Collections;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    public partial class FileEditorMultiple : UserControl
    {
        // Events
        #region GpsLocationEditRequest
        public event EventHandler<Core.Utils.EventArgs<GeoLocation>> GpsLocationEditRequest;
        /// <summary>
        /// Wraps the location in an EventArgs and raises GpsLocationEditRequest; nothing happens
        /// when no handler is attached.
        /// </summary>
        protected void OnGpsLocationEditRequest(GeoLocation location)
        {
            if (this.GpsLocationEditRequest != null)
            {
            	    this.GpsLocationEditRequest(this, new Core.Utils.EventArgs<GeoLocation>(location));
            }
        }
        #endregion

        #region ViewModel
        /// <summary>
        /// The view model is the DataContext itself, so the getter returns null when the
        /// DataContext is of another type.
        /// </summary>
        public FileEditorMultipleVM ViewModel
        {
            get { return this.DataContext as FileEditorMultipleVM; }
            // Handlers are detached from the old view model before the DataContext is replaced, so
            // events from a replaced view model no longer reach this control.
            set 
            {
                this.UnbindCurrentViewmodel();
                this.DataContext = value;
                this.BindCurrentViewmodel();
            }
        }
        #endregion

        public FileEditorMultiple()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(FileEditorMultiple_Loaded);
        }

        /// <summary>
        /// Brings MetaItems in line with the files whose IsSelected is true, in two passes.
        /// Example: the selection is {A, C} and MetaItems is [A, B]; B is removed, giving [A], then
        /// C is appended, giving [A, C]. Kept items keep their order.
        /// </summary>
        private void UpdateMetaEditorSelection()
        {
            List<FilePreviewVM> selection = ViewModel.BaseEditor.Files.Where((FilePreviewVM f) => f.IsSelected).ToList();
            int i = 0;
            // The index only advances when an item is kept. After RemoveAt the same index holds
            // the next item, so no entry is skipped.
            while ((i < ViewModel.BaseEditor.MetadataGroupEditor.MetaItems.Count))
            {
                if (selection.Contains<IMetaContainer>(ViewModel.BaseEditor.MetadataGroupEditor.MetaItems[i])) i++;
                else ViewModel.BaseEditor.MetadataGroupEditor.MetaItems.RemoveAt(i);
            }
            foreach (FilePreviewVM file in selection)
            {
                if (!ViewModel.BaseEditor.MetadataGroupEditor.MetaItems.Contains(file))
                {
                	    ViewModel.BaseEditor.MetadataGroupEditor.MetaItems.Add(file);
                }
            }
        }

        /// <summary>
        /// Subscriptions are made only when both the ViewModel and its BaseEditor exist, because
        /// two of the handlers hang on BaseEditor.
        /// </summary>
        private void BindCurrentViewmodel()
        {
            if (this.ViewModel != null)
            {
                if (this.ViewModel.BaseEditor != null)
                {
                    this.ViewModel.BeforeSwitchToFileEditionMode += ViewModel_BeforeSwitchToFileEditionMode;
                    this.ViewModel.FileSelectionRequest += ViewModel_FileSelectionRequest;
                    this.ViewModel.BaseEditor.FilesSorted += ViewModel_FilesSorted;
                    this.ViewModel.BaseEditor.GpsLocationChanged += ViewModel_GpsLocationChanged;
                }
            }
        }
        /// <summary>
        /// Mirrors BindCurrentViewmodel; it must run against the same view model that was bound,
        /// which is why the setter calls it before changing the DataContext.
        /// </summary>
        private void UnbindCurrentViewmodel()
        {
            if (this.ViewModel != null)
            {
                if (this.ViewModel.BaseEditor != null)
                {
                    this.ViewModel.BeforeSwitchToFileEditionMode -= ViewModel_BeforeSwitchToFileEditionMode;
                    this.ViewModel.FileSelectionRequest -= ViewModel_FileSelectionRequest;
                    this.ViewModel.BaseEditor.FilesSorted -= ViewModel_FilesSorted;
                    this.ViewModel.BaseEditor.GpsLocationChanged -= ViewModel_GpsLocationChanged;
                }
            }
        }

        #region EventHandlers
        /// <summary>
        /// Covers a view model that reached the DataContext without passing through the ViewModel
        /// setter.
        /// </summary>
        private void FileEditorMultiple_Loaded(object sender, RoutedEventArgs e)
        {
            this.BindCurrentViewmodel();
        }

        void ViewModel_FilesSorted(object sender, EventArgs e)
        {
            // Events from an inactive view model are ignored.
            if ((this.ViewModel == null) || (!this.ViewModel.IsActive)) return;
            // After a sort, the list's visual selection is rebuilt from the files' IsSelected
            // flags.
            this.FileList.SetSelectedItems(this.ViewModel.BaseEditor.Files.Where(f => f.IsSelected).ToList<object>());
        }

        private void ViewModel_GpsLocationChanged(object sender, Core.Utils.EventArgs<GeoLocation> e)
        {
            if ((this.ViewModel == null) || (!this.ViewModel.IsActive)) return;
            this.ViewModel.BaseEditor.MetadataGroupEditor.UpdateGpsFieldLocation(e.Value);
        }

        private void ViewModel_FileSelectionRequest(object sender, Core.Utils.EventArgs<IList<FilePreviewVM>> e)
        {
            // A null list clears the selection, the same path Deselect All uses.
            this.FileList.SetSelectedItems(e.Value == null ? null : e.Value.ToList<object>());
        }
        private void ViewModel_BeforeSwitchToFileEditionMode(object sender, EventArgs e)
        {
            // Focus is cleared in the metadata editor before the mode switch.
            this.MetaEditor.ClearFocus();
        }

        /// <summary>
        /// The list's SelectedItems is the source of truth. Each file's IsSelected flag is set
        /// first, then the keys used for the selection are logged as ints.
        /// UpdateMetaEditorSelection must run last because it reads the flags set here.
        /// </summary>
        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (FilePreviewVM file in ViewModel.BaseEditor.Files)
            {
                   file.IsSelected = FileList.SelectedItems.Contains(file);
            }
            
            // Update Statistics
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
            {
                report.LiveEditor.AddMFTIsKeySelectionUsed(FileList.UsedKeys.Select(k => (int)k));
            });
            this.UpdateMetaEditorSelection();
        }
        /// <summary>
        /// Runs the same flag sync and records that mouse multi-selection was used, but leaves
        /// MetaItems unchanged.
        /// </summary>
        private void FileList_SelectionChanging(object sender, Core.Utils.EventArgs<IList> e)
        {
            foreach (FilePreviewVM file in ViewModel.BaseEditor.Files)
            {
                file.IsSelected = FileList.SelectedItems.Contains(file);
            }

            // Update Statistics
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
            {
                report.LiveEditor.MFTIsMouseMultiSelection = true;
            });
        }

        private void ButSelectAll_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.FileList.SetSelectedItems(this.ViewModel.BaseEditor.Files.ToList<object>());
        }
        private void ButDeselectAll_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.FileList.SetSelectedItems(null);
        }

        private void MetaEditor_GpsLocationEditRequest(object sender, Core.Utils.EventArgs<GeoLocation> e)
        {
            this.OnGpsLocationEditRequest(e.Value);
        }
        /// <summary>
        /// Uses the first open window that implements IDialogHost. Without such a window the method
        /// returns and no dialog is shown. The answer is handled in ModalDialogBox_ButtonClick.
        /// </summary>
        private void MetaEditor_UnsavedChangesOverwrite(object sender, MetadataGroupedEditorVM.UnsavedChangesOverwriteEventArgs e)
        {
            // Get Dialog Host
            IDialogHost host = Application.Current.Windows.OfType<IDialogHost>().FirstOrDefault();
            if (host == null) return;

            // Get Dialog Template
            DataTemplate template = this.FindResource("DlgBoxUnsavedChangesOverwrite") as DataTemplate;

            // Create new Viewmodel for the Dialogbox
            UnsavedChangesDialogBoxVM boxVm = new UnsavedChangesDialogBoxVM(e);
            boxVm.Buttons.Add(new DialogBoxVM.DialogButtonVM() { Action = UnsavedChangesDialogBoxVM.YesAction, Label = Translator.GetString("YES") });
            boxVm.Buttons.Add(new DialogBoxVM.DialogButtonVM() { Action = UnsavedChangesDialogBoxVM.NoAction, Label = Translator.GetString("NO") });
            boxVm.ButtonClick += this.ModalDialogBox_ButtonClick;

            // Show messagebox
            host.ShowDialog(template, boxVm);
        }
        /// <summary>
        /// The handler is detached first so the dialog view model does not keep a reference to this
        /// control. The steps then run in order: restore changes on Yes, reselect files, close the
        /// dialog, switch mode, dispose the dialog view model.
        /// </summary>
        private void ModalDialogBox_ButtonClick(object sender, Core.Utils.EventArgs<DialogBoxVM.ButtonClickInfo> e)
        {
            // Clenaup event reference
            if (e.Value.ViewModel != null) e.Value.ViewModel.ButtonClick -= this.ModalDialogBox_ButtonClick;

            // Fetch buttonAction and ViewModel
            string buttonAction = e.Value.Button.Action;
            UnsavedChangesDialogBoxVM unsavedChangesVM = e.Value.ViewModel as UnsavedChangesDialogBoxVM;

            // Process button action
            if ((buttonAction == UnsavedChangesDialogBoxVM.YesAction) && (unsavedChangesVM != null) && (unsavedChangesVM.UnsavedChanges != null))
            {
                // Bring back saved changes
                try
                {
                    foreach (IMetaContainer container in unsavedChangesVM.UnsavedChanges.Documents)
                    {
                        // Builds a key-to-NewValue dictionary from the stored changes and passes
                        // it to Set on every stored document. Any exception is traced with low
                        // gravity, and the later steps still run.
                        container.Set(unsavedChangesVM.UnsavedChanges.UnsavedChanges.ToDictionary(p => p.Key, p => p.Value.NewValue));
                    }
                }
                catch (Exception ex) { Ixviro.Cooltweak.Configuration.ErrorManager.TraceErrorAsync(ex, "Could not bring back your unsaved changes", "LiveEditor", Core.Enums.ErrorGravities.Low); }

                // Select state from last selection
                if ((this.ViewModel != null) && (this.ViewModel.BaseEditor != null))
                {
                    // Retrieve & reselect previous files
                    List<FilePreviewVM> previousSelection = this.ViewModel.BaseEditor.Files.Where(f => f.IsSelected).ToList();
                    // Files are reselected only when the current selection overlaps the restored
                    // documents. Clearing with null and then setting the same list forces the
                    // selection to be applied again.
                    if (previousSelection.Intersect<IMetaContainer>(unsavedChangesVM.UnsavedChanges.Documents).Count() > 0)
                    {
                        this.ViewModel.SetSelectedFiles(null);
                        this.ViewModel.SetSelectedFiles(previousSelection);
                    }
                }
            }

            // Close dialog
            IDialogHost host = Application.Current.Windows.OfType<IDialogHost>().FirstOrDefault();
            // The dialog is closed whichever button was pressed.
            if (host != null) host.CloseDialog();

            // Switch to file edition mode
            if ((unsavedChangesVM != null) && (unsavedChangesVM.UnsavedChanges != null) && (unsavedChangesVM.UnsavedChanges.ContextData is FileEditorCommonVM.FileEditionModes) && (this.ViewModel != null) && (this.ViewModel.BaseEditor != null))
            {
                // The requested edition mode is applied after either answer, as long as
                // ContextData holds a FileEditionModes value.
                this.ViewModel.BaseEditor.OnFileEditionModeChangeRequest((FileEditorCommonVM.FileEditionModes)unsavedChangesVM.UnsavedChanges.ContextData);
            }

            // Cleaup viewmodel
            UnsavedChangesDialogBoxVM dialogBox = e.Value.ViewModel as UnsavedChangesDialogBoxVM;
            // The dialog view model is disposed only after its data has been used above.
            if (dialogBox != null) { dialogBox.Dispose(); }
        }
        #endregion

        private void LinkUnlockMetaWriteFeature_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The unlock window is shown only when the application implements IHostApplication;
            // otherwise the click does nothing.
            if (Application.Current is IHostApplication) ((IHostApplication)Application.Current).ShowFeatureUnlockWindow(Ixviro.Cooltweak.Configuration.Tools.Perf.p78c391e6bf52e9379ef31ccc12df139c);
        }
        private void MultiSelectListViewItemInViewportNotifyBehavior_ItemViewportVisibilityChanged(object sender, Core.Utils.EventArgs<Ixviro.Cooltweak.UI.Behaviors.ListBoxItemInViewportNotifyBehavior.ItemViewportVisibilityChangeInfo> e)
        {
            FilePreviewVM fvm = e.Value.ItemDataContext as FilePreviewVM;
            // Keeps each file's IsInViewport flag in line with its list item's visibility; items
            // whose data context is not a FilePreviewVM are ignored.
            if (fvm != null) fvm.IsInViewport = e.Value.IsVisibleInViewport;
        }
        private void Thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Update Statistics
            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
            {
                // Statistics are recorded for every click, before the double-click check below.
                if (e.ClickCount > 1) report.LiveEditor.MFTIsThumbDoubleClick = true;
                if (e.ChangedButton == MouseButton.Right) report.LiveEditor.MFTIsThumbRightClick = true;
            });

            // Only a double click switches the edition mode
            if ((this.ViewModel == null) || (e.ClickCount <= 1)) return;

            // On a double-click, the thumbnail's file is marked selected and BaseEditor switches
            // to OneByOne mode. Nothing happens if the thumbnail's data context is not a
            // FilePreviewVM.
            FilePreviewVM senderFvm = sender.GetControlDataContext<FilePreviewVM>();
            if ((senderFvm != null))
            {
                // Update file state
                senderFvm.IsSelected = true;

                // Send to One-By-One edition mode
                this.ViewModel.BaseEditor.FileEditionMode = FileEditorCommonVM.FileEditionModes.OneByOne;
            }
        }
    }
}
