/*
 * Drives the sign-in step of a workflow wizard: it wraps the provider's login view-model, relays
 * its loading, error and visibility signals to the host, and keeps a list of saved accounts in
 * step with the credential store. The constructor subscribes to the login events and fills the
 * account list, and Unload must be called to detach those handlers again. A successful sign-in
 * starts a background load of the user's profile, stores the account and then advances the wizard.
 * If that load fails, the step shows a Close/Retry dialog instead. Saved-account edits go through
 * the credential store first and then the bound list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Automation;

using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Wpf.ViewModels;


namespace Ixviro.Cooltweak.UI.Controls.Login
{
    /// <summary>
    /// Step view-model whose state is the bound SavedAccounts list plus the login view-model
    /// reached through Provider.
    /// </summary>
    public class MainVM : WorkflowItemBaseVM
    {
        #region Events ---------------------

        /// <summary>
        /// Raised with false while the host is in a modal context and with true when it leaves it,
        /// so the view can hide and show its browser.
        /// </summary>
        public event System.EventHandler<Core.Utils.EventArgs<bool>> ChangeBrowserVisibilityRequest;

        private void OnChangeBrowserVisibilityRequest(bool isVisible)
        {
            // Skips raising when nobody has subscribed.
            if (ChangeBrowserVisibilityRequest != null)
                ChangeBrowserVisibilityRequest(this, new Core.Utils.EventArgs<bool>(isVisible));
        }

        #endregion

        #region Public properties --------------

        public override WorkflowSteps WorkflowStep
        { get { return WorkflowSteps.Authentication; } }

        /// <summary>
        /// Looked up through Provider on every read, so it is null whenever the provider is not an
        /// IAuthenticationProvider.
        /// </summary>
        public LoginBaseVM ServiceLogin
        { get { return (Provider as IAuthenticationProvider) == null ? null : (Provider as IAuthenticationProvider).LoginService; } }

        public ObservableCollection<SavedAccountVM> SavedAccounts
        { get { return savedAccounts; } }

        [LocalizableProperty]
        public string AccountsDescription
        {
            get
            {
                // With no accounts this is null, one account gives the single-account text, and
                // for example 3 accounts formats the plural text with 3.
                return SavedAccounts.Count == 0
                    ? null
                    : (SavedAccounts.Count == 1
                        ? Translator.GetString("Blah +1")
                        : string.Format(Translator.GetString("Blah +2"), SavedAccounts.Count));
            }
        }

        [LocalizableProperty]
        public string AccountsHilightDescription1
        { get { return SavedAccounts.Count == 0 ? Translator.GetString("Blah.") : Translator.GetString("Blah?"); } }

        [LocalizableProperty]
        public string AccountsHilightDescription2
        { get { return ServiceLogin.IsCredentialCheckAllowed ? Translator.GetString("Manage your authentication blah.") : Translator.GetString("Blah enabled."); } }

        public SaveCredentialWindow SaveCredentialDialog
        { get; set; }

        [LocalizableProperty]
        public string ConnectPanelTitle
        { get { return this.ServiceLogin == null ? Translator.GetString("Connection") : this.ServiceLogin.ServiceLoginDescription; } }

        #endregion

        #region Members ------------

        /// <summary>
        /// Readonly, so bindings and the CollectionChanged subscription keep pointing at the same
        /// collection for the life of the object.
        /// </summary>
        protected readonly ObservableCollection<SavedAccountVM> savedAccounts = new ObservableCollection<SavedAccountVM>();

        #endregion

        #region Constructors -------------

        public MainVM(IAuthenticationProvider provider)
            : base(provider)
        {
            // Construction fails early here, because every other member reads ServiceLogin without
            // checking it for null.
            if (ServiceLogin == null)
                throw new InvalidArgumentException("loginService", "The login service is null. Maybe your provider has not initialized it.");

            ServiceLogin.AuthenticationDone += new EventHandler<Core.Utils.EventArgs<AuthenticationInfo>>(ServiceLogin_AuthenticationDone);
            ServiceLogin.SaveCredentialRequest += new EventHandler<Core.Utils.EventArgs<UserAuthData>>(ServiceLogin_SaveCredentialRequest);
            ServiceLogin.Loading += new EventHandler<Core.Utils.EventArgs<string>>(ServiceLogin_Loading);
            ServiceLogin.Loaded += new EventHandler(ServiceLogin_Loaded);
            ServiceLogin.Error += new EventHandler<Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo>>(ServiceLogin_Error);
            ServiceLogin.SavedAccountAvailabilityChange += new EventHandler<Core.Utils.EventArgs<bool>>(ServiceLogin_SavedAccountAvailabilityChange);
            // ConnectPanelTitle depends on ServiceLogin, which only now is known to be usable.
            this.OnPropertyChanged("ConnectPanelTitle");

            // Subscribed before the first load so that each entry added by ReloadSavedAccountList
            // refreshes the account descriptions.
            SavedAccounts.CollectionChanged += new NotifyCollectionChangedEventHandler(SavedAccounts_CollectionChanged);
            ReloadSavedAccountList();
        }

        #endregion

        #region Public methods -----------

        /// <summary>
        /// Counterpart of the constructor; call it when the step is discarded so the login
        /// view-model stops calling into this instance.
        /// </summary>
        public void Unload()
        {
            // A new delegate equal to the one added removes it, since delegates compare by target
            // and method; unsubscribing first keeps Clear from raising description updates.
            SavedAccounts.CollectionChanged -= new NotifyCollectionChangedEventHandler(SavedAccounts_CollectionChanged);
            SavedAccounts.Clear();

            var loginVM = ServiceLogin;
            if (loginVM != null)
            {
                loginVM.Loading -= new EventHandler<Core.Utils.EventArgs<string>>(ServiceLogin_Loading);
                loginVM.Loaded -= new EventHandler(ServiceLogin_Loaded);
                loginVM.Error -= new EventHandler<Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo>>(ServiceLogin_Error);
                loginVM.AuthenticationDone -= new EventHandler<Core.Utils.EventArgs<AuthenticationInfo>>(ServiceLogin_AuthenticationDone);
                loginVM.SaveCredentialRequest -= new EventHandler<Core.Utils.EventArgs<UserAuthData>>(ServiceLogin_SaveCredentialRequest);
                loginVM.SavedAccountAvailabilityChange -= new EventHandler<Core.Utils.EventArgs<bool>>(ServiceLogin_SavedAccountAvailabilityChange);
            }
        }

        #endregion

        #region InteractiveWorkflowVM implementation ---

        protected override bool PreviousStepInternal()
        {
            return true;
        }


        protected override bool NextStepInternal()
        {
            return true;
        }


        /// <summary>
        /// Sign-in restarts each time this step gains focus.
        /// </summary>
        protected override void OnFocusInternal()
        {
            ServiceLogin.StartAuthentication();
        }


        protected override void OnLostFocusInternal()
        {
        }


        protected override void OnWorkflowEndInternal()
        {
        }


        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            // Dialogs with any other message id are ignored here.
            var msgId = results.MessageId;

            // The sign-in's own Close/Retry dialogs: a refused sign-in, a page that could not be
            // reached and an account that could not be read. Retry restarts sign-in. Any other
            // button ends the whole workflow.
            if (msgId == "AccessDeniedDialogMessage" || msgId == "WebBrowserLogin.LoginHttpError" || msgId == "AuthenticationLoaderError")
            {
                if (results.Button == UserMessageBoxVM.DialogButtons.Retry)
                    ServiceLogin.StartAuthentication();
                else
                    this.OnWorkflowEndRequest();
            }
        }


        /// <summary>
        /// Shows the browser only outside modal contexts; for example, opening a modal dialog
        /// raises ChangeBrowserVisibilityRequest with false.
        /// </summary>
        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
            OnChangeBrowserVisibilityRequest(!isModalContext);
        }

        #endregion

        #region Event handlers ---------------

        void SavedAccounts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("AccountsDescription");
            this.OnPropertyChanged("AccountsHilightDescription1");
            this.OnPropertyChanged("AccountsHilightDescription2");
        }


        /// <summary>
        /// Offers to store credentials after a sign-in, but only when both a login and a non-empty
        /// password are present.
        /// </summary>
        void ServiceLogin_SaveCredentialRequest(object sender, Core.Utils.EventArgs<UserAuthData> e)
        {
            UserAuthData entry;
            bool? result;

            if (e.Value == null || string.IsNullOrEmpty(e.Value.Login)
                || e.Value.Password == null || e.Value.Password.Length == 0)
                return;

            entry = GetAccountEntry(e.Value.Login);
            // If the stored password for this login matches the new one, nothing changed, so the
            // prompt is skipped.
            if (entry != null && CryptographyUtils.GetValue(entry.Password) == CryptographyUtils.GetValue(e.Value.Password))
                return;

            result = SaveCredentialDialog.ShowDialog();

            // Saves only when the dialog returned a result and the user chose Yes; any other
            // outcome discards the credentials.
            if (result.HasValue && SaveCredentialDialog.UserChoice == SaveCredentialWindow.UserChoices.Yes)
                SetAccountEntry(e.Value);
        }


        void ServiceLogin_AuthenticationDone(object sender, Core.Utils.EventArgs<AuthenticationInfo> e)
        {
            // Only two outcomes act here: Success loads the profile and MissingPrivileges advances
            // at once without loading it; every other status is left alone.
            switch(e.Value.AuthenticationStatus)
            {
                case AuthenticationInfo.AuthenticationStatuses.Success:
                    // DoWork runs on a pool thread; RunWorkerCompleted is raised back on the
                    // context that called RunWorkerAsync, and any exception thrown in DoWork ends
                    // up in its Error.
                    var w = new System.ComponentModel.BackgroundWorker();
                    w.DoWork += new System.ComponentModel.DoWorkEventHandler(AuthenticationLoader_DoWork);
                    w.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(AuthenticationLoader_RunWorkerCompleted);
                    // This loading state is ended by OnLoaded or replaced by OnError in
                    // AuthenticationLoader_RunWorkerCompleted.
                    OnLoading(Translator.GetString("Post-authenticating..."));
                    w.RunWorkerAsync(e.Value.Login);
                    break;

                case AuthenticationInfo.AuthenticationStatuses.MissingPrivileges:
                    IsNextStepEnabled = true;
                    IsNextStepVisible = true;
                    NextStep();
                    break;

                default:
                    break;
            }
        }


        void ServiceLogin_Loading(object sender, Core.Utils.EventArgs<string> e)
        { OnLoading(e.Value); }


        void ServiceLogin_Loaded(object sender, EventArgs e)
        { OnLoaded(); }


        void ServiceLogin_Error(object sender, Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo> e)
        { OnError(e.Value); }


        /// <summary>
        /// Turns every saved account on or off together, following the login view-model's signal.
        /// </summary>
        void ServiceLogin_SavedAccountAvailabilityChange(object sender, Core.Utils.EventArgs<bool> e)
        {
            foreach (var i in SavedAccounts)
                i.IsEnabled = e.Value;
        }


        /// <summary>
        /// Runs off the UI thread; an exception from GetAuthenticatedUserInfo propagates into
        /// RunWorkerCompleted's Error, while failures while storing are caught and logged inside
        /// SetAccountEntry.
        /// </summary>
        void AuthenticationLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            var service = Provider as IAuthenticationProvider;

            service.AuthenticatedUser = service.GetAuthenticatedUserInfo();

            // Concatenating with an empty string turns a null argument into "", so a missing login
            // stops here after the user info has already been fetched.
            var login = e.Argument + string.Empty;
            if (string.IsNullOrEmpty(login))
                return;

            // The stored entry carries no password, only the login, display name and profile
            // picture path.
            if (service.AuthenticatedUser != null)
                this.SetAccountEntry(new UserAuthData
                                {
                                    Login = login,
                                    DisplayName = service.AuthenticatedUser.DisplayName,
                                    ProfileImagePath = service.AuthenticatedUser.ProfilePicturePath
                                });
        }


        void AuthenticationLoader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Any failure while loading the profile keeps the wizard on this step and shows a
            // modal Close/Retry dialog, answered in OnUserDialogResultInternal.
            if (e.Error != null)
            {
                // The provider's window title is appended to the trace source name.
                Tracer.Error("Authentication.AuthenticationLoader_RunWorkerCompleted" + Provider.WindowTitle, e.Error, false);

                OnError(new InteractiveWorkflowVM.DialogErrorInfo("AuthenticationLoaderError", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                {
                    Data = "07c04knbnwccnwbtfncuuj7hp2",
                    Description = ProviderWebException.GetDescription(ProviderWebException.ErrorTypes.BadResponse),
                    IsModal = true,
                    MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry,
                    Title = Translator.GetString("Unable to get your account details.")
                });
            }
            else
            {
                // Success ends the loading state begun when authentication finished, then enables
                // and shows the next step before moving to it.
                OnLoaded();

                IsNextStepEnabled = true;
                IsNextStepVisible = true;
                NextStep();
            }
        }

        #endregion

        #region Account Handling -----------------------------

        /// <summary>
        /// Rebuilds the list from the store; each Add raises CollectionChanged, so the descriptions
        /// are refreshed once per entry.
        /// </summary>
        public void ReloadSavedAccountList()
        {
            SavedAccounts.Clear();

            foreach (var entry in LoadSavedAccounts())
            {
                // Entries start enabled only while the authentication form is visible;
                // SavedAccountAvailabilityChange changes this later.
                entry.IsEnabled = this.ServiceLogin.IsAuthenticationFormVisible;
                SavedAccounts.Add(entry);
            }
        }


        /// <summary>
        /// Virtual so a derived step can supply accounts another way.
        /// </summary>
        public virtual IList<SavedAccountVM> LoadSavedAccounts()
        {
            var list = new List<SavedAccountVM>();

            try
            {
                // Sorted by display name and then login; a null display name concatenates as "",
                // so it sorts as " login".
                foreach (var entry in CredentialManager.GetAccountList(ServiceLogin.OnlineService, false).OrderBy(a => a.DisplayName + " " + a.Login))
                    list.Add(new SavedAccountVM(entry));
            }
            catch (Exception e)
            {
                // A failure is logged and the accounts read up to that point are still returned,
                // so the list may be partial or empty.
                var w = new WrappedErrorException("Unable to load saved accounts.", "Error reading account data for type \"" + ServiceLogin.OnlineService + "\".", e);
                Tracer.Error("Authentication.WorkflowItemLogin.LoadSavedAccounts", w, false);
            }

            return list;
        }


        /// <summary>
        /// Returns null when the store lookup throws; the error is logged, not rethrown.
        /// </summary>
        public virtual UserAuthData GetAccountEntry(string login)
        {
            try
            {
                return CredentialManager.GetAccount(ServiceLogin.OnlineService, login, true);
            }
            catch (Exception e)
            {
                var w = new WrappedErrorException("Account entry not found.", "Error getting account entry for account of type of type \"" + ServiceLogin.OnlineService + "\".", e);
                Tracer.Error("Authentication.WorkflowItemLogin.GetAccountEntry", w, false);
            }

            return null;
        }


        /// <summary>
        /// Ignores a null credential or one without a login; store errors are logged and swallowed,
        /// which lets the background loader call it safely.
        /// </summary>
        public virtual void SetAccountEntry(UserAuthData credential)
        {
            if (credential == null || string.IsNullOrEmpty(credential.Login))
                return;

            try
            {
                CredentialManager.AddOrUpdateAccount(ServiceLogin.OnlineService, credential);
            }
            catch (Exception e)
            {
                var w = new WrappedErrorException("Account entry failed to update.", "Error updating account entry for account of type of type \"" + ServiceLogin.OnlineService + "\".", e);
                Tracer.Error("Authentication.WorkflowItemLogin.SetAccountEntry", w, false);
            }
        }


        /// <summary>
        /// An empty login is a caller error and throws, but a store failure is only logged.
        /// </summary>
        public virtual void RemoveAccountEntry(string login)
        {
            if (string.IsNullOrEmpty(login))
                throw new ArgumentException("blah blah", "login");

            try
            {
                CredentialManager.RemoveAccount(ServiceLogin.OnlineService, login);
            }
            catch (Exception e)
            {
                var w = new WrappedErrorException("Error blah account entry.", "Error removing account entry for account of type of type \"" + ServiceLogin.OnlineService + "\".", e);
                Tracer.Error("Authentication.WorkflowItemLogin.RemoveAccountEntry", w, false);
            }
        }


        /// <summary>
        /// Returns true when the action was handled here and false for any action this step does
        /// not know.
        /// </summary>
        public virtual bool HandleAccountEntryAction(SavedAccountActionVM action)
        {
            switch (action.Action)
            {
                case SavedAccountActionVM.AccountEntryActions.DeleteItem:
                    RemoveAccountEntry(action.Login);
                    // Removal uses a new SavedAccountVM holding only the login, so whether an item
                    // is removed depends on how SavedAccountVM defines equality; the list is
                    // updated even if the store removal failed.
                    SavedAccounts.Remove(new SavedAccountVM { Login = action.Login });
                    return true;

                default:
                    return false;
            }
        }

        #endregion
    }
}
