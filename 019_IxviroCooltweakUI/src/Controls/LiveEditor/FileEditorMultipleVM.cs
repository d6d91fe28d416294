/*
 * Exposes a multiple-file edit mode on top of a shared FileEditorCommonVM, turning a metadata edit
 * on the selected files into one event that carries the whole current selection. Each time the
 * base editor's selection changes, the handler is detached from every file and reattached only to
 * the first selected one, so an edit is reported once rather than once per selected file. Those
 * reports are dropped unless the base editor is in Multiple mode. The class also clamps the
 * preview thumbnail height, records a statistic when the height really changes, and lets callers
 * check for unsaved group metadata before leaving Multiple mode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using Ixviro.Wpf.ViewModels;
using System.ComponentModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Web.Social;
using System.Globalization;
using Ixviro.Cooltweak.Common;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Web;
using System.Collections;
using Ixviro.Media;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    public class FileEditorMultipleVM : BaseLocalizedVM,INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// The constructor copies the items into a list of its own, so later changes to the
        /// caller's list are not seen by handlers; a null selection gives an empty list.
        /// </summary>
        public class SelectionMetaValueChangeEventArgs : System.EventArgs
        {
            private readonly IList<IMetaContainer> selection = new List<IMetaContainer>();
            public IList<IMetaContainer> Selection
            {
                get { return selection; }
            }
            public CommonMetaFields Meta { get; protected set; }
            public String Value { get; protected set; }
            public SelectionMetaValueChangeEventArgs(IList<IMetaContainer> selection, CommonMetaFields meta, String value)
            {
                if (selection != null)
                {
                    foreach (var item in selection)
                    {
                        this.Selection.Add(item);
                    }
                }
                this.Meta = meta;
                this.Value = value;
            }
        }
        public event EventHandler<SelectionMetaValueChangeEventArgs> SelectedFilesMetaValueChanged;
        protected void OnSelectedFilesMetaValueChanged(IList<IMetaContainer> selection, CommonMetaFields meta, String value)
        {
            // A null or empty selection is silently dropped, so handlers always receive at least
            // one item.
            if (SelectedFilesMetaValueChanged != null && selection != null && selection.Count > 0)
            {
                SelectedFilesMetaValueChanged(this, new SelectionMetaValueChangeEventArgs(selection, meta, value));
            }
        }


        /// <summary>
        /// SetSelectedFiles only raises this event; the actual selection is left to whoever handles
        /// it.
        /// </summary>
        public event EventHandler<EventArgs<IList<FilePreviewVM>>> FileSelectionRequest;
        private void OnFileSelectionRequest(IList<FilePreviewVM> files)
        {
            if (this.FileSelectionRequest != null)
            {
                this.FileSelectionRequest(this, new EventArgs<IList<FilePreviewVM>>(files));
            }
        }

        public event EventHandler BeforeSwitchToFileEditionMode;

        protected void OnBeforeSwitchToFileEditionMode()
        {
            if (BeforeSwitchToFileEditionMode != null)
            {
                BeforeSwitchToFileEditionMode(this, new System.EventArgs());
            }
        }
        #endregion

        private FileEditorCommonVM baseEditor;
        public FileEditorCommonVM BaseEditor
        {
            get { return baseEditor; }
            protected set
            {
                this.baseEditor = value;
                this.OnPropertyChanged("BaseEditor");
            }
        }
        /// <summary>
        /// Reads BaseEditor on every call, so it relies on the constructor having set it.
        /// </summary>
        public bool IsActive
        {
            get { return this.BaseEditor.FileEditionMode == FileEditorCommonVM.FileEditionModes.Multiple; }
        }

        public int FilePreviewMinHeight
        {
            get { return 50; }
        }
        public int FilePreviewMaxHeight
        {
            get { return 300; }
        }
        private int filePreviewHeight = 100;
        public int FilePreviewHeight
        {
            get { return this.filePreviewHeight; }
            set
            {
                // Clamps to the 50–300 range: 20 becomes 50, 500 becomes 300 and 150 stays 150.
                int newValue = value > FilePreviewMinHeight ? value : FilePreviewMinHeight;
                newValue = value < FilePreviewMaxHeight ? newValue : FilePreviewMaxHeight;
                // Only a real change notifies and sets the statistics flag, so an input clamped to
                // the current value does nothing.
                if (this.FilePreviewHeight != newValue)
                {
                    this.filePreviewHeight = newValue;
                    this.OnPropertyChanged("FilePreviewHeight");
                    ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>((report) =>
                    {
                        report.LiveEditor.MFTIsThumbSizeChanged = true;
                    });

                }

            }
        }

        #region Constructors
        public FileEditorMultipleVM(FileEditorCommonVM baseEditor)
        {
            this.BaseEditor = baseEditor;
            // Every selection change in the shared editor then re-targets which file's edits are
            // listened to.
            this.BaseEditor.SelectionChanged += new EventHandler(BaseEditor_SelectionChanged);
        }
        #endregion

        #region Public Methods
        public void SetSelectedFiles(IList<FilePreviewVM> files)
        {
            this.OnFileSelectionRequest(files);
        }
        
        /// <summary>
        /// Returns true only when leaving Multiple mode while the group editor has unsaved changes
        /// and SendUnsavedChangesEventIfNeeded returns true; otherwise false.
        /// BeforeSwitchToFileEditionMode is raised before the unsaved-changes check, even when
        /// nothing is unsaved.
        /// </summary>
        public bool HandleSwitchToFileEditionMode(FileEditorCommonVM.FileEditionModes view)
        {
            if (this.IsActive && view != FileEditorCommonVM.FileEditionModes.Multiple)
            {
                if (this.BaseEditor.MetadataGroupEditor != null)
                {
                    OnBeforeSwitchToFileEditionMode();
                    if (this.BaseEditor.MetadataGroupEditor.HasUnsavedChanges)
                    {
                        return this.BaseEditor.MetadataGroupEditor.SendUnsavedChangesEventIfNeeded(true, view);
                    }
                }
            }
            return false;
        }

        public void Clear()
        { }
        #endregion

        #region Protected Methods
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
        }
        #endregion

        #region Event Handlers
        private void BaseEditor_SelectionChanged(object sender, System.EventArgs e)
        {
            // The map preview is enabled only while at least one file is selected.
            BaseEditor.MetadataGroupEditor.GeoMapPreviewData.IsEnabled = BaseEditor.SelectedFileCount > 0;
            bool listenToChildMetaValueChanges = true;
            // Removing the handler from every file first keeps any file from being subscribed
            // twice; removing a handler that was never added has no effect.
            foreach (FilePreviewVM file in this.BaseEditor.Files)
            {
                file.MetaValueChanged -= new EventHandler<EventArgs<KeyValuePair<CommonMetaFields, String>>>(File_MetaValueChanged);
                // The flag limits the subscription to the first selected file: with A selected, B
                // unselected and C selected, only A is listened to.
                if (file.IsSelected & listenToChildMetaValueChanges)
                {
                    file.MetaValueChanged += new EventHandler<EventArgs<KeyValuePair<CommonMetaFields, String>>>(File_MetaValueChanged);
                    listenToChildMetaValueChanges = false;
                }
            }
        }
        private void File_MetaValueChanged(object sender, EventArgs<KeyValuePair<CommonMetaFields, String>> e)
        {
            if (!this.IsActive) return;
            // The selection is gathered when the edit arrives, not when the subscription was made,
            // so it reflects the current IsSelected state.
            List<IMetaContainer> files = this.BaseEditor.Files.Where(f => f.IsSelected).ToList<IMetaContainer>();
            this.OnSelectedFilesMetaValueChanged(files, e.Value.Key, e.Value.Value);
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Routes interface subscriptions to the base class event, so listeners attached through
        /// INotifyPropertyChanged receive the notifications raised by OnPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
        #endregion
    }
}
