/*
 * Drives the album-picking step of a publishing workflow. The first time the step gains focus, it
 * asks the provider for albums in a background call. It then fills Albums with optional
 * placeholder entries, for creating a new album or for choosing none, followed by the provider's
 * albums. Selection goes through SelectedAlbum, which rejects disabled albums, keeps each item's
 * IsSelected flag in step and reports the choice back to the provider. Next is enabled only while
 * the selected album validates against the whole list, and a new-album entry's name is rechecked
 * on each change. A load failure becomes an error dialog whose Retry and Close answers come back
 * through OnUserDialogResultInternal.
 */
using System.Linq;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Ixviro.Core;
    using Ixviro.Cooltweak.Editor;
    using Ixviro.Cooltweak.Editor.Controls.Dialogs;
    using Ixviro.Cooltweak.Editor.Services;
    using Ixviro.Cooltweak.Editor.ViewModels;
    using Ixviro.Web;
    using Ixviro.Web.Social;
    using Ixviro.Wpf.ViewModels;

    public class ChooseAlbumVM : WorkflowItemBaseVM
    {
        /// <summary>
        /// Readonly, so the CollectionChanged subscription made in the constructor is never lost by
        /// replacing the list.
        /// </summary>
        private readonly ObservableCollection<UserAlbumVM> albums = new ObservableCollection<UserAlbumVM>();

        /// <summary>
        /// Set only by a successful load. OnFocusInternal skips loading while it is true, and
        /// ReloadAlbums and OnWorkflowEndInternal clear it to force a fresh load.
        /// </summary>
        private bool isLoaded;

        private UserAlbumVM selectedAlbum;

        /// <summary>
        /// Starts true, so UpdateNewAlbumAvailability inserts a new-album entry unless a caller
        /// turns this off.
        /// </summary>
        private bool isNewAlbumCreationEnabled = true;

        private bool isNoAlbumSelectionEnabled;

        private string errorPanelMessage;

        private bool isFacebookPanelVisible;

        /// <summary>
        /// Names the service the albums come from. Only Facebook gets extra behavior here, in
        /// ShowErrorDetailsPanel, and the value is also passed to NewUserAlbumVM.Get.
        /// </summary>
        public enum AlbumTypes
        {
            Facebook,

            Picasa,

            Flickr
        }

        #region WorkflowItemBaseVM Members

        public override WorkflowItemBaseVM.WorkflowSteps WorkflowStep
        {
            get { return WorkflowItemBaseVM.WorkflowSteps.ChooseAlbum; }
        }
        #endregion

        #region Properties
        public AlbumTypes AlbumsType { get; private set; }

        /// <summary>
        /// Narrows the base provider with as, so it is null if the base holds any other type.
        /// </summary>
        protected Services.IChooseAlbumProvider Provider
        {
            get { return base.Provider as Services.IChooseAlbumProvider; }
        }

        public ObservableCollection<UserAlbumVM> Albums
        {
            get
            {
                return this.albums;
            }
        }

        public UserAlbumVM SelectedAlbum
        {
            get { return this.selectedAlbum; }
            // The field is stored before Next availability is recomputed and before the IsSelected
            // flags are synced, since both read SelectedAlbum. Null is accepted and clears every
            // item's flag.
            set
            {
                // A disabled album, such as a Facebook album without upload rights, is ignored
                // outright and the old selection stays.
                if (value != null && value.IsEnabled == false)
                {
                    return;
                }

                this.selectedAlbum = value;
                this.OnPropertyChanged("SelectedAlbum");

                CheckNextStepAvailability();

                // Matching uses UserAlbumVM.Equals, which compares the per-instance internal id,
                // so only the exact selected object gets IsSelected true.
                foreach (var item in Albums)
                {
                    if (item.Equals(SelectedAlbum))
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }

                // Picking the new-album entry clears its name each time it is chosen.
                if (this.selectedAlbum != null && this.selectedAlbum.IsNew)
                {
                    this.SelectedAlbum.Name = null;
                }

                // The provider is told of every accepted change, including null.
                this.Provider.SetSelectedAlbum(this.selectedAlbum);
            }
        }

        public bool IsNewAlbumCreationEnabled
        {
            get
            {
                return this.isNewAlbumCreationEnabled;
            }
            set
            {
                isNewAlbumCreationEnabled = value;
                OnPropertyChanged("IsNewAlbumCreationEnabled");
                // Adds or removes the new-album entry right away, even before albums are loaded.
                UpdateNewAlbumAvailability();
            }
        }

        public bool IsNoAlbumSelectionEnabled
        {
            get
            {
                return this.isNoAlbumSelectionEnabled;
            }
            set
            {
                this.isNoAlbumSelectionEnabled = value;
                this.OnPropertyChanged("IsNoAlbumSelectionEnabled");
                UpdateNewAlbumAvailability();
            }
        }

        public string ErrorPanelMessage
        {
            get
            {
                return this.errorPanelMessage;
            }

            protected set
            {
                this.errorPanelMessage = value;
                this.OnPropertyChanged("ErrorPanelMessage");
                // IsErrorPanelVisible is derived from this message, so its change is announced
                // here too.
                this.OnPropertyChanged("IsErrorPanelVisible");
            }
        }

        public bool IsErrorPanelVisible
        {
            get
            {
                // Any non-empty message shows the panel; null or empty hides it.
                return string.IsNullOrEmpty(ErrorPanelMessage) == false;
            }
        }

        public bool IsFacebookPanelVisible
        {
            get
            {
                return this.isFacebookPanelVisible;
            }
            set
            {
                this.isFacebookPanelVisible = value;
                OnPropertyChanged("IsFacebookPanelVisible");
            }
        }

        [LocalizableProperty]
        public string FacebookPanelImage
        {
            get
            {
                return "fb_privacy.png";
            }
        }
        #endregion

        public ChooseAlbumVM(AlbumTypes albumsType, IChooseAlbumProvider provider)
            : base(provider)
        {
            this.AlbumsType = albumsType;
            // Subscribed before any item exists, so every new-album entry inserted later gets its
            // Name watcher.
            albums.CollectionChanged += this.Albums_CollectionChanged;
            // With no selection yet, this leaves Next disabled.
            CheckNextStepAvailability();
        }

        #region WorkflowItemVM<IChooseAlbumProvider> Members

        #region Methods
        public void ShowErrorDetailsPanel()
        {
            // Only Facebook has a details panel; for the other services this does nothing.
            switch (AlbumsType)
            {
                case AlbumTypes.Facebook:
                    IsFacebookPanelVisible = true;
                    break;
                default:
                    break;
            }
        }

        public void ReloadAlbums()
        {
            // The error state and the loaded flag are cleared first, otherwise OnFocusInternal
            // would return without loading.
            ErrorPanelMessage = null;
            IsFacebookPanelVisible = false;
            this.isLoaded = false;
            OnFocusInternal();
        }

        #endregion

        protected override bool PreviousStepInternal()
        {
            return true;
        }

        protected override bool NextStepInternal()
        {
            // Rechecks rather than trusting the stored flag, because a new album's name or the
            // list can change between checks.
            CheckNextStepAvailability();
            return this.IsNextStepEnabled;
        }

        protected override void OnFocusInternal()
        {
            if (this.isLoaded == true)
            {
                return;
            }

            // Shows the busy state and clears any old message before the background call;
            // OnGetAlbumsAsyncDone turns the busy state off.
            this.UpdateLoadingStatus(true, Translator.GetString("Publising_AlbumGatheringAlbums"));
            ErrorPanelMessage = null;

            // GetAlbumsAsync runs through AsyncManager, and its result is handed to
            // OnGetAlbumsAsyncDone.
            AsyncManager.StartAsync(this.GetAlbumsAsync, OnGetAlbumsAsyncDone);
        }

        protected override void OnLostFocusInternal()
        {
        }

        protected override void OnWorkflowEndInternal()
        {
            // Empties the list and resets the loaded flag so a later run fetches albums again,
            // then calls Provider.Free.
            this.Albums.Clear();
            this.isLoaded = false;
            this.Provider.Free();
        }

        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            if (results == null)
            {
                return;
            }

            // Only dialogs tagged AlbumLoading are handled, as the default load-error dialog is.
            // Retry reloads, Close ends the workflow, and any other button, such as Continue, does
            // nothing here.
            if (results.Data == "AlbumLoading")
            {
                switch (results.Button)
                {
                    case UserMessageBoxVM.DialogButtons.Retry:
                        ReloadAlbums();
                        break;
                    case UserMessageBoxVM.DialogButtons.Close:
                        this.OnWorkflowEndRequest();
                        break;
                }
            }
        }

        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Brings the placeholders in line with the two flags: at most one new-album entry and one
        /// no-album entry, each inserted at index 0. The no-album entry is handled second, so with
        /// both flags on and an empty list the order becomes no-album, new-album, then anything
        /// added later. Removing an entry that was selected also sets SelectedAlbum to null, which
        /// informs the provider.
        /// </summary>
        private void UpdateNewAlbumAvailability()
        {
            if (IsNewAlbumCreationEnabled)
            {
                if (Albums.Count(albums => { return albums.IsNew; }) == 0)
                {
                    Albums.Insert(0, NewUserAlbumVM.Get(AlbumsType, (Provider as IAuthenticationProvider)?.AuthenticatedUser));
                }
            }
            else
            {
                if (Albums.Count(albums => { return albums.IsNew; }) > 0)
                {
                    // Removes only the first new-album entry found; the count check above
                    // guarantees one exists.
                    for (int i = 0; i < Albums.Count; ++i)
                    {
                        if (Albums[i].IsNew)
                        {
                            bool wasSelected = Albums[i].Equals(this.SelectedAlbum);
                            Albums.RemoveAt(i);

                            if (wasSelected == false)
                            {
                                break;
                            }
                            else
                            {
                                SelectedAlbum = null;
                                break;
                            }
                        }
                    }
                }
            }

            if (IsNoAlbumSelectionEnabled)
            {
                // Already present, so nothing is added; returning here skips nothing, as this is
                // the method's last step.
                if (Albums.Count(albums => { return albums.IsEmpty; }) > 0)
                {
                    return;
                }

                Albums.Insert(0, new NoUserAlbumVM());
            }
            else
            {
                if (Albums.Count(albums => { return albums.IsEmpty; }) > 0)
                {
                    for (int i = 0; i < Albums.Count; ++i)
                    {
                        if (Albums[i].IsEmpty)
                        {
                            bool wasSelected = Albums[i].Equals(this.SelectedAlbum);
                            Albums.RemoveAt(i);

                            if (wasSelected == false)
                            {
                                break;
                            }
                            else
                            {
                                SelectedAlbum = null;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Next is enabled only with a selection whose Validate returns null, and any returned
        /// list, even an empty one, counts as failure. For example, the no-album entry always
        /// validates, so choosing it enables Next.
        /// </summary>
        private void CheckNextStepAvailability()
        {
			bool isEnabled = false;
			if (SelectedAlbum == null)
			{
				isEnabled = false;
			}
			else
			{
				isEnabled = SelectedAlbum.Validate(Albums.ToList()) == null;
			}

            this.IsNextStepEnabled = isEnabled;
        }
        #endregion

        #region Async call-backs
        /// <summary>
        /// Runs the provider call and turns any exception into a failed result, so the error
        /// reaches OnGetAlbumsAsyncDone instead of escaping the async call.
        /// </summary>
        private AsyncManager.AsyncMethodResults<IList<UserAlbumVM>> GetAlbumsAsync()
        {
            AsyncManager.AsyncMethodResults<IList<UserAlbumVM>> results = new AsyncManager.AsyncMethodResults<IList<UserAlbumVM>>(null);

            try
            {
                results.Data = this.Provider.GetAlbums();
                results.IsSuccess = true;
            }
            catch (Exception exp)
            {
                results.IsSuccess = false;
                results.Error = exp;
            }

            return results;
        }

        private void OnGetAlbumsAsyncDone(AsyncManager.AsyncMethodResults<IList<UserAlbumVM>> results)
        {
            // The busy state is cleared even when the workflow has already ended, but the result
            // is then ignored so a finished workflow isn't refilled.
            this.UpdateLoadingStatus(false, null);
            if (this.IsWorkflowOver == true)
            {
                return;
            }

            // The list is rebuilt from scratch, with placeholders inserted first so the loaded
            // albums follow them.
            this.Albums.Clear();
            UpdateNewAlbumAvailability();

            // Only success marks the step loaded, so after a failure the next focus tries again.
            isLoaded = results.IsSuccess;
            if (results.IsSuccess)
            {
                if (results.Data != null && results.Data.Count > 0)
                {
                    foreach (var item in results.Data)
                    {
                        this.Albums.Add(item);
                    }
                }

                // Disabled albums stay in the list but cannot be selected; the panel message
                // reports that some are unavailable.
                if (Albums.Count(a => { return a.IsEnabled == false; }) > 0)
                {
                    ErrorPanelMessage = Translator.GetString("Publising_AlbumUnavailableMessage");
                }
            }
            else
            {
                InteractiveWorkflowVM.DialogErrorInfo error = null;
                // A provider implementing IUserInteractiveProvider may supply its own dialog. If
                // it doesn't, or returns null, the default dialog below is built.
                var interactiveProvider = Provider as IUserInteractiveProvider;
                if (interactiveProvider != null)
                {
                    error = interactiveProvider.GetErrorDialog(results.Error);
                }

                if (error == null)
                {
                    // The AlbumLoading tag links this dialog to the Retry and Close handling in
                    // OnUserDialogResultInternal.
                    error = new InteractiveWorkflowVM.DialogErrorInfo("AlbumLoading", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                    {
                        Error = results.Error,
                        IsModal = true,
                        Title = Translator.GetString("Publising_AlbumLoadingError"),
                        MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry | UserMessageBoxVM.DialogButtons.Continue
                    };

                    // A ProviderWebException gets the description for its own error type; any
                    // other exception gets the Undefined description.
                    var providerException = results.Error as ProviderWebException;
                    if (providerException != null)
                    {
                        error.Description = ProviderWebException.GetDescription(providerException.ErrorType);
                    }
                    else
                    {
                        error.Description = ProviderWebException.GetDescription(ProviderWebException.ErrorTypes.Undefined);
                    }
                }

                this.OnError(error);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Only new-album entries are watched, since only their Name needs live validation. The
        /// handler is detached when such an item leaves through an event that reports OldItems.
        /// </summary>
        private void Albums_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Un-subscribe from event
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (((UserAlbumVM)item).IsNew)
                    {
                        ((UserAlbumVM)item).PropertyChanged -= NewAlbum_PropertyChanged;
                    }
                }
            }

            // Subscribe to event
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (((UserAlbumVM)item).IsNew)
                    {
                        ((UserAlbumVM)item).PropertyChanged += NewAlbum_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every property change of a watched entry. A Name change is first validated by
        /// the provider, then compared with CompareInvariantCultureIgnoreCase against every other
        /// album in the list. If the name matches one, it is marked invalid with the existing-album
        /// message and the loop stops at that first match. Every change, Name or not, rechecks Next
        /// availability.
        /// </summary>
        private void NewAlbum_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var newAlbumVm = sender as NewUserAlbumVM;
            if (newAlbumVm == null)
            {
                return;
            }

            if (e.PropertyName == "Name")
            {
                string nameErrorMessage = null;
                if (this.Provider.IsValidName(newAlbumVm.Name, out nameErrorMessage) == false)
                {
                    newAlbumVm.NameErrorMessage = nameErrorMessage;
                    newAlbumVm.IsNameValid = false;
                }
                else
                {
                    newAlbumVm.NameErrorMessage = null;
                    newAlbumVm.IsNameValid = true;

                    foreach (UserAlbumVM existingAlbum in Albums)
                    {
                        // The Equals test skips the entry itself, which is also in Albums.
                        if (!newAlbumVm.Equals(existingAlbum) && newAlbumVm.Name.CompareInvariantCultureIgnoreCase(existingAlbum.Name))
                        {
                            newAlbumVm.NameErrorMessage = Translator.GetString("PublishWindow_WarningExistingNewAlbumTitle");
                            newAlbumVm.IsNameValid = false;
                            break;
                        }
                    }
                }
            }

            // Runs after any property change, so Next follows the entry's current validity.
            CheckNextStepAvailability();
        }
        #endregion
    }
}
