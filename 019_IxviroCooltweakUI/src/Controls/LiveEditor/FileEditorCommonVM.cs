/*
 * Holds the shared view-model state of a live metadata editor: the observable list of file
 * previews, their sort order, the editing mode, and the copy/paste/clear actions offered for the
 * current selection. Changes to the file list drive everything else: each change re-subscribes to
 * per-file events, renumbers the files, refreshes the counts and labels, and rebuilds the action
 * list. When a file's metadata context loads, its values are fed to the auto-completion store
 * once, on a background task, and the first such file becomes selected if none is. Sorting
 * rebuilds the list in place, so it goes through the same collection-change path.
 */
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    public class FileEditorCommonVM : BaseLocalizedVM
    {
        #region Events
        #region FilesSorted Event
        /// <summary>
        /// Occurs when [FilesSorted].
        /// </summary>
        public event EventHandler FilesSorted;
        /// <summary>
        /// Called when [FilesSorted].
        /// </summary>
        protected void OnFilesSorted()
        {
            // Each raiser below follows the same pattern: it checks the delegate for null so that
            // raising with no subscribers is a no-op, and it sends this view model as sender.
            if (FilesSorted != null)
                FilesSorted(this, new EventArgs());
        }
        #endregion
        #region SelectionChanged Event
        /// <summary>
        /// Occurs when [SelectionChanged].
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raises the <see cref="E:SelectionChanged"/> event.
        /// </summary>
        protected void OnSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs());
        }
        #endregion
        #region GpsLocationChanged Event
        /// <summary>
        /// Occurs when [GPS location changed].
        /// </summary>
        public event EventHandler<EventArgs<GeoLocation>> GpsLocationChanged;
        /// <summary>
        /// Called when [GPS location changed].
        /// </summary>
        /// <param name="geoloc">The location.</param>
        public void OnGpsLocationChanged(GeoLocation geoloc)
        {
            if (GpsLocationChanged != null)
                GpsLocationChanged(this, new EventArgs<GeoLocation>(geoloc));
        }
        #endregion 
        #region ModeChanged Event
        /// <summary>
        /// Occurs when [ModeChanged].
        /// </summary>
        public event EventHandler<EventArgs<FileEditionModes>> FileEditionModeChanged;
        /// <summary>
        /// Called when [ModeChanged].
        /// </summary>
        /// <param name="mode">The mode.</param>
        protected void OnFileEditionModeChanged(FileEditionModes mode)
        {
            if (FileEditionModeChanged != null)
                FileEditionModeChanged(this, new EventArgs<FileEditionModes>(mode));
        }
        #endregion 
        #region ModeChangeRequest Event
        /// <summary>
        /// Occurs when [ModeChangeRequest].
        /// </summary>
        public event EventHandler<EventArgs<FileEditionModes>> FileEditionModeChangeRequest;
        /// <summary>
        /// Called when [ModeChangeRequest].
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void OnFileEditionModeChangeRequest(FileEditionModes mode)
        {
            if (FileEditionModeChangeRequest != null)
                FileEditionModeChangeRequest(this, new EventArgs<FileEditionModes>(mode));
        }
        #endregion 
        #region FileThumbChanged Event
        /// <summary>
        /// Occurs when [FileThumbChanged].
        /// </summary>
        public event EventHandler<EventArgs<FilePreviewVM>> FileThumbChanged;
        /// <summary>
        /// Called when [FileThumbChanged].
        /// </summary>
        /// <param name="file">The file.</param>
        protected void OnFileThumbChanged(FilePreviewVM file)
        {
            if (FileThumbChanged != null)
                FileThumbChanged(this, new EventArgs<FilePreviewVM>(file));
        }
        #endregion 
        #endregion

        #region Members.
        /// <summary>
        /// Read-only reference, so handlers attached to it in the constructor stay attached for the
        /// object's lifetime; sorting reorders items by clearing and re-adding rather than
        /// replacing the collection.
        /// </summary>
        private readonly ObservableCollection<FilePreviewVM> files = new ObservableCollection<FilePreviewVM>();
        private readonly ObservableCollection<FileSortOrders> sortOptions = new ObservableCollection<FileSortOrders>();
        /// <summary>
        /// Each entry pairs an action key, which HandleMetaPanelAction matches on, with its
        /// translated display text.
        /// </summary>
        private ObservableCollection<Tuple<string, string>> globalMetaPanelActions = new ObservableCollection<Tuple<string, string>>();
        /// <summary>
        /// Starts with an instance so that the constructor's read-only check has an editor to apply
        /// to.
        /// </summary>
        private MetadataGroupedEditorVM metadataGroupEditor = new MetadataGroupedEditorVM();
        public const double ThumbMaxHeight = 250;
        #endregion

        #region Construtor.
        /// <summary>
        /// Initializes a new instance of the <see cref="FileEditorCommonVM"/> class.
        /// </summary>
        public FileEditorCommonVM()
        {
            // The feature check that decides read-only mode is run again once the application
            // finishes loading.
            ApplicationManager.Loaded += ApplicationManager_Loaded;
            Files.CollectionChanged += Files_CollectionChanged;
            // Files is still empty here, so this only fills the option list and sets the initial
            // order without sorting anything.
            BuildSortOptions(FileSortOrders.NameAsc);
            UpdateMetaEditorMode();
        }
        #endregion

        #region Properties
        public ObservableCollection<FilePreviewVM> Files
        {
            get { return files; }
        }

        public int SelectedFileCount
        {
            // Counted on each read by scanning every file, so the value is never cached and stays
            // correct after any selection change.
            get { return Files.Count(f => f.IsSelected); }
        }

        [LocalizableProperty]
        public string SelectedFileCountLabel
        {
            // With zero or one selected file the label is the plain translated text; above one the
            // translated text is used as a format string with the count, e.g. 3 selected files
            // fills the placeholder with 3.
            get { return (Files.Count(f => f.IsSelected) <= 1 ? Translator.GetString("selected").ToUpperInvariant() : string.Format(Translator.GetString("files").ToUpperInvariant(), SelectedFileCount)); }
        }

        [LocalizableProperty]
        public string FileCountLabel
        {
            // Same rule as the selected label, but driven by the total number of files in the
            // list.
            get { return (Files.Count <= 1 ? Translator.GetString("selected").ToUpperInvariant() : string.Format(Translator.GetString("files").ToUpperInvariant(), Files.Count)); }
        }

        public ObservableCollection<FileSortOrders> SortOptions
        {
            get { return sortOptions; }
        }

        /// <summary>
        /// Set only while BuildSortOptions runs, so that selecting the order during a rebuild is
        /// not recorded in the usage statistics.
        /// </summary>
        bool isLoadingSortOptions = false;
        FileSortOrders selectedSortOption;
        /// <summary>
        /// Gets or sets the selected sort option.
        /// </summary>
        /// <value>
        /// The selected sort option.
        /// </value>
        public FileSortOrders SelectedSortOption
        {
            get { return selectedSortOption; }
            set
            {
                // The setter always re-sorts, even when the value is unchanged, so rebuilding the
                // options also restores the current order.
                selectedSortOption = value;
                OnPropertyChanged("SelectedSortOption");
                SortFiles(SelectedSortOption);

                // Only a choice made outside BuildSortOptions counts as a user choice in the
                // statistics; the enum is recorded as its integer value.
                if (!isLoadingSortOptions)
                    ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
                    {
                        report.LiveEditor.AddSortOption((int)selectedSortOption);
                    });
            }
        }

        public enum FileSortOrders
        {
            NameAsc,
            NameDesc,
            WeightAsc,
            WeightDesc,
            DateTakenAsc,
            DateTakenDesc,
            RatingAsc,
            RatingDesc,
            TitleAsc,
            TitleDesc,
            SizeAsc,
            SizeDesc,
        }

        public enum FileEditionModes
        {
            OneByOne,
            Multiple,
        }

        FileEditionModes fileEditionMode;
        /// <summary>
        /// Gets or sets the file edition mode.
        /// </summary>
        /// <value>
        /// The file edition mode.
        /// </value>
        [LocalizableProperty]
        public FileEditionModes FileEditionMode
        {
            get { return fileEditionMode; }
            set
            {
                // Nothing is recorded or raised when the same mode is set again.
                if (fileEditionMode != value)
                {
                    fileEditionMode = value;

                    // Records which mode was switched to by setting the matching flag on the
                    // live-editor statistics report.
                    ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
                    {
                        if (FileEditionMode == FileEditionModes.OneByOne)
                            report.LiveEditor.SFTIsClicked = true;

                        else if (FileEditionMode == FileEditionModes.Multiple)
                            report.LiveEditor.MFTIsClicked = true;
                    });

                    // Listeners learn of the switch through the derived IsOneByOneFileEditionMode
                    // name and through the FileEditionModeChanged event.
                    OnPropertyChanged("IsOneByOneFileEditionMode");
                    OnFileEditionModeChanged(value);
                }
            }
        }

        /// <summary>
        /// Gets the global meta panel actions.
        /// </summary>
        /// <value>
        /// The global meta panel actions.
        /// </value>
        public ObservableCollection<Tuple<string, string>> GlobalMetaPanelActions
        {
            get { return globalMetaPanelActions; }
        }

        /// <summary>
        /// Set only by the CopyAll action and read by PasteAll and by the action list, where its
        /// presence enables PasteAll.
        /// </summary>
        protected IMetaContainer CopiedMetaDataDocument { get; private set; }

        public MetadataGroupedEditorVM MetadataGroupEditor
        {
            get { return metadataGroupEditor; }
            // Replacing the editor re-applies the read-only rule, so a new editor never keeps a
            // default editable state.
            protected set
            {
                metadataGroupEditor = value;
                OnPropertyChanged("MetadataGroupEditor");
                UpdateMetaEditorMode();
            }
        }

        #endregion

        #region Services
        /// <summary>
        /// Sorts the files.
        /// </summary>
        /// <param name="order">The order.</param>
        public void SortFiles(FileSortOrders order)
        {
            // Each branch builds a new list with LINQ; OrderBy is stable, so files with equal keys
            // keep their current relative order.
            IList<FilePreviewVM> sorted = new List<FilePreviewVM>();

            switch (order)
            {
                case FileSortOrders.NameAsc: 
                    sorted = Files.OrderBy(f => f.FileName).ToList();
                    break;
                case FileSortOrders.NameDesc: 
                    sorted = Files.OrderByDescending(f => f.FileName).ToList();
                    break;
                case FileSortOrders.DateTakenAsc: 
                    // Files with no readable date fall back to DateTime.MinValue, so they come
                    // first in ascending order and last in descending.
                    sorted = Files.OrderBy(f => f.Get(CommonMetaFields.DateTaken).ToDateTime(DateTime.MinValue)).ToList();
                    break;
                case FileSortOrders.DateTakenDesc: 
                    sorted = Files.OrderByDescending(f => f.Get(CommonMetaFields.DateTaken).ToDateTime(DateTime.MinValue)).ToList();
                    break;
                case FileSortOrders.TitleAsc:
                    // Titles compare as strings with the default comparer, so a missing title
                    // sorts before any text in ascending order.
                    sorted = Files.OrderBy(f => f.Get(CommonMetaFields.Title)).ToList();
                    break;
                case FileSortOrders.TitleDesc:
                    sorted = Files.OrderByDescending(f => f.Get(CommonMetaFields.Title)).ToList();
                    break;
                case FileSortOrders.RatingAsc: 
                    // A missing or non-numeric rating counts as 0.
                    sorted = Files.OrderBy(f => f.Get(CommonMetaFields.Rating).ToInt(0)).ToList();
                    break;
                case FileSortOrders.RatingDesc: 
                    sorted = Files.OrderByDescending(f => f.Get(CommonMetaFields.Rating).ToInt(0)).ToList();
                    break;
                case FileSortOrders.SizeAsc: 
                    // Orders by pixel area, e.g. 4000 x 3000 (12,000,000) sorts after 1920 x 1080
                    // (2,073,600) in ascending order.
                    sorted = Files.OrderBy(f => f.FileSize.Width * f.FileSize.Height).ToList();
                    break;
                case FileSortOrders.SizeDesc:
                    sorted = Files.OrderByDescending(f => f.FileSize.Width * f.FileSize.Height).ToList();
                    break;
                case FileSortOrders.WeightAsc:
                    sorted = Files.OrderBy(f => f.FileWeight).ToList();
                    break;
                case FileSortOrders.WeightDesc:
                    sorted = Files.OrderByDescending(f => f.FileWeight).ToList();
                    break;
            }

            // Clear raises a Reset change whose OldItems is null, so the collection handler cannot
            // detach from the files; detaching here first keeps the re-adds below from attaching a
            // second set of handlers to each file.
            foreach (FilePreviewVM file in sorted)
                OnFileRemoved(file);
            Files.Clear();
            // Each Add goes through Files_CollectionChanged, which re-attaches the file's handlers
            // and gives every file its new IndexInList.
            foreach (FilePreviewVM file in sorted)
                Files.Add(file);

            OnFilesSorted();
        }

        public void Clear()
        {
            Files.Clear();
        }


        /// <summary>
        /// Updates the global meta panel actions.
        /// </summary>
        private void UpdateGlobalMetaPanelActions()
        {
            // The list is rebuilt from nothing each time, e.g. one selected file with nothing
            // copied gives CopyAll and ClearAll; two selected with a copied document gives
            // PasteAll and ClearAll; no selection gives an empty list.
            GlobalMetaPanelActions.Clear();

            if (SelectedFileCount > 0)
            {
                // Copying needs exactly one source, so CopyAll is offered only for a single
                // selection.
                if (SelectedFileCount == 1)
                    GlobalMetaPanelActions.Add(new Tuple<string, string>("CopyAll", Translator.GetString("CopyAll")));

                if (CopiedMetaDataDocument != null)
                    GlobalMetaPanelActions.Add(new Tuple<string, string>("PasteAll", Translator.GetString("PasteAll")));

                GlobalMetaPanelActions.Add(new Tuple<string, string>("ClearAll", Translator.GetString("ClearAll")));
            }
        }

        /// <summary>
        /// Handles the meta panel action.
        /// </summary>
        /// <param name="action">The action.</param>
        public void HandleMetaPanelAction(string action)
        {
            if (action == "CopyAll")
            {
                // The guard repeats the rule used when building the action list, so a stale action
                // cannot copy from several files.
                if (SelectedFileCount != 1) return;

                // The selected file itself becomes the source for later pastes.
                CopiedMetaDataDocument = Files.Where(f => f.IsSelected).FirstOrDefault();
            }
            else if (action == "PasteAll")
            {
                if (CopiedMetaDataDocument == null) return;
                if (SelectedFileCount == 0) return;

                // In Multiple mode every field of the copied document is written straight into
                // each selected file, including fields the copy has no value for.
                if (FileEditionMode == FileEditionModes.Multiple)
                {
                    foreach (var file in Files.Where(f => f.IsSelected))
                    {
                        foreach (CommonMetaFields field in typeof(CommonMetaFields).GetEnumValues())
                            file.Set(field, CopiedMetaDataDocument.Get(field));
                    }
                }
                else
                {
                    // In OneByOne mode no file is written here; the copied values only replace
                    // what the grouped editor displays.
                    Dictionary<CommonMetaFields, string> dic = new Dictionary<CommonMetaFields, string>();

                    foreach (CommonMetaFields field in typeof(CommonMetaFields).GetEnumValues())
                        dic.Add(field, CopiedMetaDataDocument.Get(field));

                    MetadataGroupEditor.UpdateDisplayedValues(dic);
                }
            }
            else if (action == "ClearAll")
            {
                if (SelectedFileCount == 0) return;

                if (FileEditionMode == FileEditionModes.Multiple)
                {
                    // Multiple mode clears each selected file directly; OneByOne mode instead
                    // shows a null for every field in the editor.
                    foreach (var file in Files.Where(f => f.IsSelected))
                        file.Clear();
                }
                else
                {
                    Dictionary<CommonMetaFields, string> dic = new Dictionary<CommonMetaFields, string>();

                    foreach (CommonMetaFields field in typeof(CommonMetaFields).GetEnumValues())
                        dic.Add(field, null);

                    MetadataGroupEditor.UpdateDisplayedValues(dic);
                }
            }
            else
            {
                // Unknown action keys leave the action list as it is.
                return;
            }

            // Rebuilt after each handled action, since copying can make PasteAll available.
            UpdateGlobalMetaPanelActions();
        }
        #endregion

        /// <summary>
        /// On a culture change the sort options are rebuilt and the current order is reapplied
        /// without being recorded as a user choice, then the grouped editor gets the new culture.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            BuildSortOptions(SelectedSortOption);
            MetadataGroupEditor.Update(culture);
        }

        #region Internal Features
        /// <summary>
        /// Builds the sort options.
        /// </summary>
        /// <param name="selected">The selected.</param>
        private void BuildSortOptions(FileSortOrders selected)
        {
            // The flag brackets the rebuild so the SelectedSortOption setter skips statistics
            // while it runs.
            isLoadingSortOptions = true;
            SortOptions.Clear();

            // Every value of the enum becomes an option, in declaration order.
            foreach (FileSortOrders option in typeof(FileSortOrders).GetEnumValues())
                SortOptions.Add(option);

            // Going through the property re-sorts the files by the given order.
            SelectedSortOption = selected;
            isLoadingSortOptions = false;
        }

        /// <summary>
        /// Updates the editor mode.
        /// </summary>
        private void UpdateMetaEditorMode()
        {
            // The editor can be set to null through the protected setter, in which case there is
            // nothing to configure.
            if (MetadataGroupEditor == null) return;

            // The editor is editable only when the live editor feature is granted; this is
            // evaluated at construction, on application load and whenever the editor is replaced.
            MetadataGroupEditor.IsReadOnly = !ApplicationManager.GetFeature(Perf.CAN_USE_LIVE_EDITOR);
        }
        #endregion

        #region Events Handling
        void ApplicationManager_Loaded(object sender, EventArgs e)
        {
            UpdateMetaEditorMode();
        }

        void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The three count properties are computed on read, so they are only announced here and
            // in the selection handler.
            OnPropertyChanged("SelectedFileCount");
            OnPropertyChanged("SelectedFileCountLabel");
            OnPropertyChanged("FileCountLabel");

            // Removed files are detached first so that events from files no longer listed are not
            // handled.
            if (e.OldItems != null)
                foreach (FilePreviewVM file in e.OldItems)
                    OnFileRemoved(file);

            if (e.NewItems != null)
                foreach (FilePreviewVM file in e.NewItems)
                    OnFileAdded(file);

            // Renumbers every file from 0 after any change, e.g. removing the second of three
            // files leaves indices 0 and 1.
            int i = 0;
            foreach (FilePreviewVM file in Files)
                file.IndexInList = i++;

            ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>(report =>
            {
                report.LiveEditor.FileCount = Files.Count;
            });

            // The selection may have changed with the list, so the offered actions are recomputed.
            UpdateGlobalMetaPanelActions();
        }

        private void OnFileAdded(FilePreviewVM file)
        {
            file.IsSelectedChanged += File_IsSelectedChanged;
            file.MetaContextLoaded += File_MetaContextLoaded;
            file.FileThumbChanged += File_FileThumbChanged;

            // A file whose context loaded before it joined the list would never raise the event to
            // this handler, so it is processed right away.
            if (file.IsMetaContextLoaded)
                File_MetaContextLoaded(file, EventArgs.Empty);
        }

        private void OnFileRemoved(FilePreviewVM file)
        {
            file.IsSelectedChanged -= File_IsSelectedChanged;
            file.MetaContextLoaded -= File_MetaContextLoaded;
            file.FileThumbChanged -= File_FileThumbChanged;
        }

        private void File_MetaContextLoaded(object sender, EventArgs e)
        {
            FilePreviewVM file = sender as FilePreviewVM;

            // The in-store flag is set before the background work starts, so each file's metadata
            // is fed to auto-completion once even if the event fires again or the file is re-added
            // by a sort.
            if (file.Metadata != null && !file.IsMetaContextInStore)
            {
                file.IsMetaContextInStore = true;

                // The work runs on a background call with the file as its argument; it returns
                // nothing and the completion callback is empty.
                AsyncManager.StartAsync<FilePreviewVM, string>(asyncParams =>
                {
                    try
                    {
                        foreach (var pair in asyncParams.Metadata)
                        {
                            // Only metadata keys that auto-completion knows a type for are stored;
                            // other keys are skipped.
                            MetaTypes? metatype = AutoCompletionManager.Current.GetMetaType(pair.Key);

                            if (metatype.HasValue)
                            {
                                MetaValueContext context = new MetaValueContext(metatype.Value);
                                // Language is taken from the thread running the work, as a
                                // two-letter ISO code.
                                context.Culture = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

                                foreach (Color col in asyncParams.ImagePalette)
                                    context.Colors.Add(col);

                                string gpslocs = asyncParams.Get(CommonMetaFields.GpsLocation);

                                // An empty or missing location is skipped; a value that fails to
                                // parse as a location is ignored so the other values are still
                                // stored.
                                if (!string.IsNullOrEmpty(gpslocs))
                                {
                                     try
                                     {
                                         context.Locations.Add(new GeoLocation(gpslocs));
                                     }
                                     catch { }
                                }

                                AutoCompletionManager.Current.AddValues(context, MetadataGroupedEditorVM.DeserializeMetaValue(pair.Key, pair.Value));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure stops the loop for this file and is logged, rather than
                        // escaping the background call.
                        LogManager.LogError("LiveEditorError", ex, "02");
                    }
                    return null;
                },
                file,
                asyncResults =>
                {
                },
                new AsyncManager.AsyncMethodCallInfo("LiveEditor", "File_MetaContextLoaded"));
            }

            // Makes the first file whose context loads the selected one when no file is selected
            // yet.
            if (!Files.Any(f => f.IsSelected))
                file.IsSelected = true;
        }

        private void File_IsSelectedChanged(object sender, EventArgs e)
        {
            FilePreviewVM thumb = (FilePreviewVM)sender;
            // Only the selection-based values are announced, since the total file count does not
            // change here.
            OnPropertyChanged("SelectedFileCount");
            OnPropertyChanged("SelectedFileCountLabel");
            UpdateGlobalMetaPanelActions();
            OnSelectionChanged();
        }

        private void File_FileThumbChanged(object sender, EventArgs e)
        {
            // Re-raises the file's thumbnail change with the file as the event payload.
            OnFileThumbChanged(sender as FilePreviewVM);
        }

        #endregion
    }
}
