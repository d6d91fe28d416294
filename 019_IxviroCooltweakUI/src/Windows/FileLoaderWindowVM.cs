/*
 * View model for a file loader window that builds a tree of file-system entries from a list of
 * source paths and lets the user pick files whose format is accepted. StartAsyncLoading starts one
 * background task per source; each task walks its source depth-first and posts every tree and
 * counter change to the UI thread through the captured dispatcher. The locked counters
 * ActiveTaskCount, AcceptableItemCount and IsLoadBreak, along with the depth and count limits,
 * decide when the walk stops. When the last task's continuation brings ActiveTaskCount to zero,
 * IsLoading turns false and the tree is trimmed and recounted.
 */
using static Ixviro.Core.AsyncManager;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media;
using Ixviro.Media.IO;
using Ixviro.Core.Enums;
using Ixviro.Core.Utils;
using Ixviro.Wpf.AttachedProperties;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;
using IO = System.IO;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class FileLoaderWindowVM : BaseVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised from the IsLoading setter with the new value, after the tree has been cleaned on
        /// the way to false.
        /// </summary>
        public event EventHandler<EventArgs<bool>> IsLoadingChanged;
        protected void OnIsLoadingChanged()
        {
            if (IsLoadingChanged != null)
                IsLoadingChanged(this, new EventArgs<bool>(IsLoading));
        }

        private static void ThrowRandomException()
        {
        }

        #region Fields
        /// <summary>
        /// Each lock guards one field that worker threads read while the UI thread writes:
        /// isLoadBreak, activeTaskCount and acceptableItemCount.
        /// </summary>
        private readonly ReaderWriterLockSlim asyncLock = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim threadCountLock = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim acceptableItemCountLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Dispatcher of the thread that ran the constructor; InvokeOnUiThread marshals every tree
        /// and counter change to it.
        /// </summary>
        private Dispatcher UiDispatcher;
        private readonly ObservableCollection<string> sourceItems = new ObservableCollection<string>();
        private readonly FileSystemEntryVM itemRoot = new FileSystemEntryVM();
        private int maxDepth = 2, maxItemCount = 1000, maxAcceptableItemCount = 1000;
        private readonly IList<FileFormats> acceptableFormats = new List<FileFormats>();
        /// <summary>
        /// Starts at 100 so an idle window shows a full bar; StartAsyncLoading resets it to 0.
        /// </summary>
        private int progress = 100;
        private bool isLoading, isItemCountLimitEnabled = true, isDepthLimitEnabled = true, isDepthOverflow, isLoadBreak,
            isAdvancedPanelOpen, isAdvancedLoadingOptionSelected, isAsyncStartupDone;
        private int itemCount, itemLoadedCount, acceptableItemCount, selectedFileCount;
        private double widthReadOnly;
        private int activeTaskCount;
        private string currentFilePreview, currentMessagePreview;
        #endregion

        #region Properties

        public bool IsLoading
        {
            get { return isLoading; }
            // Turning false runs the end-of-load work: it opens the advanced panel when a folder
            // hit the depth limit or the tree holds errors, then trims the tree through
            // CleanEntryTree.
            protected set
            {
                if (IsLoading != value)
                {
                    isLoading = value;
                    OnPropertyChanged("IsLoading");
                    OnPropertyChanged("IsLoadingButtonContent");
                    if (!IsLoading)
                    {
                        if (isDepthOverflow || ItemRoot.HasErrors())
                            IsAdvancedPanelOpen = true;
                        CleanEntryTree();
                    }
                    OnIsLoadingChanged();
                }
            }
        }
        public bool IsLoadBreak
        {
            get { asyncLock.EnterReadLock(); try { return isLoadBreak; } finally { asyncLock.ExitReadLock(); } }
            protected set { asyncLock.EnterWriteLock(); try { isLoadBreak = value; } finally { asyncLock.ExitWriteLock(); } }
        }
        public bool IsAdvancedPanelOpen { get { return isAdvancedPanelOpen; } set { isAdvancedPanelOpen = value; OnPropertyChanged("IsAdvancedPanelOpen"); } }
        public bool IsAdvancedLoadingOptionSelected
        {
            get { return isAdvancedLoadingOptionSelected; }
            // A change reruns the load, because it switches MaxDepth between the stored value and
            // 1; StartAsyncLoading returns at once if a load is still running.
            set
            {
                if (isAdvancedLoadingOptionSelected != value)
                {
                    isAdvancedLoadingOptionSelected = value;
                    OnPropertyChanged("Info3");
                    OnPropertyChanged("InfoString");
                    StartAsyncLoading();
                }
            }
        }

        public ObservableCollection<string> SourceItems
        {
            get { return sourceItems; }
            // Copies the value without duplicates; each Add raises CollectionChanged, whose
            // handler mirrors the new path into ItemRoot.
            set
            {
                sourceItems.Clear();
                if (value != null)
                    foreach (string src in value)
                        if (!sourceItems.Contains(src))
                            sourceItems.Add(src);
                OnPropertyChanged("SourceItems");
            }
        }
        public FileSystemEntryVM ItemRoot { get { return itemRoot; } }
        /// <summary>
        /// Without the advanced option only depth 1 is loaded; the setter stores at least 1, so 0
        /// or negative input becomes 1.
        /// </summary>
        public int MaxDepth { get { return IsAdvancedLoadingOptionSelected ? maxDepth : 1; } set { maxDepth = value > 1 ? value : 1; OnPropertyChanged("MaxDepth"); } }
        public int MaxItemCount { get { return maxItemCount; } set { maxItemCount = value > 0 ? value : 0; OnPropertyChanged("MaxItemCount"); } }
        public int MaxAcceptableItemCount { get { return maxAcceptableItemCount; } set { maxAcceptableItemCount = value > 0 ? value : 0; OnPropertyChanged("MaxAcceptableItemCount"); } }
        public int ItemCount { get { return itemCount; } 
            set 
            { 
                itemCount = value; 
                OnPropertyChanged("ItemCount"); 
            }
        }
        public int ItemLoadedCount { get { return itemLoadedCount; } set { itemLoadedCount = value; OnPropertyChanged("ItemLoadedCount"); } }
        public int AcceptableItemCount
        {
            get { acceptableItemCountLock.EnterReadLock(); try { return acceptableItemCount; } finally { acceptableItemCountLock.ExitReadLock(); } }
            // The change notification is raised after the write lock is released.
            set { acceptableItemCountLock.EnterWriteLock(); try { acceptableItemCount = value; } finally { acceptableItemCountLock.ExitWriteLock(); } OnPropertyChanged("AcceptableItemCount"); }
        }
        public int SelectedFileCount
        {
            get { return selectedFileCount; }
            set
            {
                selectedFileCount = value;
                OnPropertyChanged("SelectedFileCount");
                OnPropertyChanged("SelectedFileCountLabel");
                OnPropertyChanged("IsValidationEnabled");
            }
        }
        public IList<FileFormats> AcceptableFormats
        {
            get { return acceptableFormats; }
            // Copies without duplicates and raises no change notification.
            set
            {
                acceptableFormats.Clear();
                if (value != null)
                    foreach (FileFormats f in value)
                        if (!acceptableFormats.Contains(f)) acceptableFormats.Add(f);
            }
        }
        /// <summary>
        /// Clamped to 0..100, so values such as -5 or 120 become 0 or 100.
        /// </summary>
        public int Progress { get { return progress; } set { progress = Math.Min(100, Math.Max(0, value)); OnPropertyChanged("Progress"); OnPropertyChanged("ProgressBarWith"); } }

        /// <summary>
        /// Bar width in pixels, for example Progress 75 with WidthReadOnly 200 gives 150.
        /// </summary>
        public double ProgressBarWith { get { return Progress * WidthReadOnly / 100; } }

        public double WidthReadOnly { get { return widthReadOnly; } set { widthReadOnly = value; OnPropertyChanged("WidthReadOnly"); } }

        public int ActiveTaskCount
        {
            get { threadCountLock.EnterReadLock(); try { return activeTaskCount; } finally { threadCountLock.ExitReadLock(); } }
            // The setter recomputes progress once startup is done, then sets IsLoading to whether
            // any task is left, so the continuation's decrement to 0 is what ends a load.
            set { threadCountLock.EnterWriteLock(); try { activeTaskCount = value; } finally { threadCountLock.ExitWriteLock(); } OnPropertyChanged("ActiveTaskCount"); if (isAsyncStartupDone) UpdateProgress(); IsLoading = ActiveTaskCount > 0; }
        }

        public bool IsItemCountLimitEnabled { get { return isItemCountLimitEnabled; } set { isItemCountLimitEnabled = value; OnPropertyChanged("IsItemCountLimitEnabled"); } }
        public bool IsDepthLimitEnabled { get { return isDepthLimitEnabled; } set { isDepthLimitEnabled = value; OnPropertyChanged("IsDepthLimitEnabled"); } }

        public string CurrentFilePreview { get { return currentFilePreview; } set { currentFilePreview = value; OnPropertyChanged("CurrentFilePreview"); } }
        public string CurrentMessagePreview { get { return currentMessagePreview; } set { currentMessagePreview = value; OnPropertyChanged("CurrentMessagePreview"); } }

        public string SelectedFileCountLabel
        {
            get
            {
                // The plural key is used only above 1, so 0 and 1 both read as singular.
                return Translator.GetString(SelectedFileCount > 1 ? "files_lowerCase" : "file");
            }
        }
        /// <summary>
        /// Refreshed through SelectedFileCount's notifications, including the one CleanEntryTree
        /// triggers when loading ends.
        /// </summary>
        public bool IsValidationEnabled { get { return !IsLoading && SelectedFileCount > 0; } }
        #endregion
        #region Constructors
        public FileLoaderWindowVM()
        {
            // The model must be built on the UI thread, because later Invoke calls target this
            // dispatcher.
            this.UiDispatcher = Dispatcher.CurrentDispatcher;
            SourceItems.CollectionChanged += SourceItems_CollectionChanged;
            ItemRoot.IsSelectedChanged += ItemRoot_IsSelectedChanged;
        }

        #endregion

        public void StartAsyncLoading()
        {
            if (IsLoading)
                return;

            IsLoading = true;
            // Keeps UpdateProgress from running while the loop below increments the count, which
            // would otherwise show a falling bar during startup.
            isAsyncStartupDone = false;
            ItemRoot.Clear();
            IsLoadBreak = false;

            ItemCount = 0;
            SelectedFileCount = 0;
            ItemLoadedCount = 0;
            AcceptableItemCount = 0;
            Progress = 0;
            // Through its setter, this sets IsLoading back to false; each increment in the loop
            // below sets it true again.
            ActiveTaskCount = 0;

            foreach (string item in SourceItems)
            {
                FileSystemEntryVM entry = new FileSystemEntryVM(item);
                // Stops starting sources once the accepted-item limit is exceeded; the entry just
                // added stays in the tree.
                if (!AddSubEntry(ItemRoot, entry))
                    break;

                int currentActiveTaskCount = ActiveTaskCount;
                // The increment happens on the calling thread before the task starts. The
                // continuations are posted to the current synchronization context, so none can
                // decrement the count before this loop returns. FromCurrentSynchronizationContext
                // throws if the caller has no context.
                ActiveTaskCount = currentActiveTaskCount + 1;

                Task.Factory.StartNew(() => LoadItemRecursiveAsync(entry)).
                    ContinueWith((action) => { this.ActiveTaskCount--; }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            // If no task was started, for example with no sources, loading ends here.
            isAsyncStartupDone = true;
            if (ActiveTaskCount == 0)
                IsLoading = false;
        }

        public void StopAsyncLoading()
        {
            // Workers see the flag at their next IsLoadBreakRequested check; entries already added
            // stay in the tree.
            IsLoadBreak = true;
        }

        private void UpdateProgress()
        {
            // Done fraction of the source tasks: 4 sources with 1 still active gives (1 - 1/4) *
            // 100 = 75. Math.Max avoids dividing by zero when there are no sources.
            Progress = (int)((1 - (ActiveTaskCount / (float)Math.Max(SourceItems.Count, 1))) * 100);
        }

        /// <summary>
        /// Runs synchronously on a worker thread, recursing depth-first through one source. Every
        /// return value is false; the caller's continuation only decrements ActiveTaskCount.
        /// </summary>
        private AsyncMethodResults<bool> LoadItemRecursiveAsync(FileSystemEntryVM entry)
        {
            IO.FileAttributes fAttr;
            bool isDirectory = false;
            try
            {
                ThrowRandomException();

                // A missing or unreadable path throws here; the entry is flagged and nothing below
                // runs for it.
                fAttr = IO.File.GetAttributes(entry.Path);
                isDirectory = (fAttr & IO.FileAttributes.Directory) == IO.FileAttributes.Directory;
            }
            catch (Exception ex)
            {
                InvokeOnUiThread(() => entry.FlagAsError(ex.Message));
                return new AsyncMethodResults<bool>(false);
            }
            if (!isDirectory)
            {
                // Files are counted before the break check, so the file that pushes ItemCount past
                // MaxItemCount is still counted.
                InvokeOnUiThread(() => this.ItemCount++);
            }
            else if (entry.Depth == MaxDepth)
            {
                // A folder at exactly MaxDepth is loaded itself but not enumerated; the flag also
                // keeps it through CleanEntryTree and opens the advanced panel at the end.
                entry.IsDepthLimitatedFolder = true;
                isDepthOverflow = true;
            }

            if (IsLoadBreakRequested(entry.Depth)) return new AsyncMethodResults<bool>(false);

            try
            {
                ThrowRandomException();
                // Metadata is read on the worker; only the assignment and counter updates are
                // marshalled to the UI thread.
                AsyncMethodResults<FileMetaInfo> entryFormat = LoadFileSystemEntry(entry);
                InvokeOnUiThread(() =>
                {
                    entry.MetaInfo = entryFormat.Data;
                    entry.IsVisible = true;
                    // All in the list accepts any format.
                    bool acceptedFileFormat = this.AcceptableFormats.Any(f => f == FileFormats.All || f == entry.Format);
                    // Folders are always selectable so their contents can be reached; files only
                    // when their format matches.
                    entry.IsSelectable = isDirectory || acceptedFileFormat;
                    if (acceptedFileFormat)
                    {
                        this.SelectedFileCount++;
                        this.AcceptableItemCount++;
                    }
                });
            }
            catch (Exception ex)
            {
                InvokeOnUiThread(() => entry.FlagAsError(ex.Message));
                return new AsyncMethodResults<bool>(false);
            }
            finally
            {
                // Counts a file as loaded even when reading its metadata failed.
                if (!isDirectory)
                    InvokeOnUiThread(() =>
                    {
                        this.ItemLoadedCount++;
                    });
            }

            if (IsLoadBreakRequested(entry.Depth))
                return new AsyncMethodResults<bool>(false);
            if (!isDirectory)
                return new AsyncMethodResults<bool>(false);
            // Only folders that are still allowed to go deeper continue past this point.
            if (entry.IsDepthLimitatedFolder)
                return new AsyncMethodResults<bool>(false);

            try
            {
                foreach (string element in IO.Directory.EnumerateFileSystemEntries(entry.Path))
                {
                    ThrowRandomException();
                    // Children start hidden and become visible once their own metadata is loaded.
                    FileSystemEntryVM newEntry = new FileSystemEntryVM(element) { IsVisible = false };
                    if (!AddSubEntry(entry, newEntry))
                        break;
                    if (IsLoadBreakRequested(newEntry.Depth))
                        return new AsyncMethodResults<bool>(false);
                    // Recursion stays on this worker thread, so one source is walked depth-first
                    // by a single task.
                    LoadItemRecursiveAsync(newEntry);
                }
            }
            catch (Exception ex)
            {
                // An enumeration failure flags the folder but keeps the children added before it.
                InvokeOnUiThread(() => entry.FlagAsError(ex.Message));
            }
            return new AsyncMethodResults<bool>(false);
        }

        private AsyncMethodResults<FileMetaInfo> LoadFileSystemEntry(FileSystemEntryVM entry)
        {
            // Uses the format found by FileMetaInfo when it is defined; otherwise it asks
            // FileAnalyzer by path and keeps the metadata unchanged if that returns null.
            FileMetaInfo meta = new FileMetaInfo(entry.Path);
            if (meta.Format != null && meta.Format.Format != FileFormats.Undefined)
                return new AsyncMethodResults<FileMetaInfo>(meta);
            FileFormat format = FileAnalyzer.GetFileFormatFormPath(entry.Path);
            if (format != null) meta.Format = FileFormat.Get(format.Format);
            return new AsyncMethodResults<FileMetaInfo>(meta);
        }

        /// <summary>
        /// Checks the cancel flag, the depth, the accepted-item limit and the item count in that
        /// order. The item count uses a strict comparison, so with MaxItemCount 1000 a break comes
        /// only at 1001.
        /// </summary>
        private bool IsLoadBreakRequested(int depth)
        {
            if (IsLoadBreak) return true;
            if (depth > MaxDepth) return true;
            if (IsMaxAcceptableItemCountReached()) return true;
            return ItemCount > MaxItemCount;
        }

        private bool IsMaxAcceptableItemCountReached()
        {
            return AcceptableItemCount > MaxAcceptableItemCount;
        }

        private bool AddSubEntry(FileSystemEntryVM parent, FileSystemEntryVM entry)
        {
            // Dispatcher.Invoke blocks until the UI thread has added the entry, so the limit check
            // sees the count as it stands at that point.
            InvokeOnUiThread(() => parent.AddItem(entry));
            if (IsMaxAcceptableItemCountReached())
                return false;
            return true;
        }

        private void InvokeOnUiThread(Action action)
        {
            UiDispatcher.Invoke(action);
        }

        private void CleanEntryTree()
        {
            // Runs when IsLoading turns false; a fresh context restarts the accepted-file count at
            // 0.
            CleanEntryTreeRecursive(ItemRoot, new CleanEntryTreeContext());
            ItemRoot.ResetSelectedItemCount();
            // The count is taken from the trimmed tree, replacing the running count kept during
            // loading.
            SelectedFileCount = ItemRoot.SelectedItemCount;
        }

        /// <summary>
        /// Returns true when the entry was removed from its parent, so the caller must not advance
        /// its index. Files are kept, in tree order, until MaxAcceptableItemCount accepted files are
        /// counted; any file after that is removed. A folder is removed once it is empty, unless it stopped at
        /// the depth limit or failed to load.
        /// </summary>
        private bool CleanEntryTreeRecursive(FileSystemEntryVM entry, CleanEntryTreeContext context)
        {
            if (entry.IsFile)
            {
                // With MaxAcceptableItemCount 2 and files A (selectable), B (not), C (selectable),
                // D: A makes the count 1, B is kept at 1, C makes it 2, and D is removed because 2
                // < 2 fails.
                if (context.AcceptableItemCount < MaxAcceptableItemCount)
                {
                    if (entry.IsSelectable)
                        context.AcceptableItemCount++;
                    return false;
                }
            }
            else
            {
                // The index advances only when the child stayed, because a removal shifts the next
                // child into slot i.
                int i = 0;
                while (i < entry.Items.Count)
                {
                    if (!CleanEntryTreeRecursive(entry.Items[i], context))
                        i++;
                }
                if (entry.Items.Count != 0 || entry.IsDepthLimitatedFolder || entry.IsLoadingError)
                    return false;
            }

            // An entry without a parent is cleared but not detached.
            if (entry.Parent != null)
                entry.Parent.Items.Remove(entry);
            entry.Clear();
            return true;
        }

        private class CleanEntryTreeContext
        {
            public int AcceptableItemCount { get; set; }
        }

        #region Event Handlers

        /// <summary>
        /// Keeps ItemRoot's top level in step with added or removed source paths between loads.
        /// </summary>
        private void SourceItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (string newItem in e.NewItems)
                    ItemRoot.Items.Add(new FileSystemEntryVM(newItem));

            if (e.OldItems != null)
                foreach (string oldItem in e.OldItems)
                    ItemRoot.RemoveByPath(oldItem);
        }

        private void ItemRoot_IsSelectedChanged(object sender, EventArgs<bool> args)
        {
            // While loading, the counters are kept by the loader and recomputed in CleanEntryTree
            // at the end.
            if (IsLoading)
                return;

            SelectedFileCount = ItemRoot.SelectedItemCount;
        }

        #endregion

        /// <summary>
        /// Routes subscriptions made through the interface to the PropertyChanged event that
        /// OnPropertyChanged raises.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }
    }
}
