/*
 * Drives the authentication step of a workflow by wrapping the login service supplied by the
 * authentication provider and relaying its loading, error and completion events to the workflow
 * base class. The constructor subscribes to that service and fills the observable list of saved
 * accounts, and Unload detaches the same handlers. Saved credentials live as one JSON list under
 * the service's secured configuration key; every read, write and delete deserializes the whole
 * list, changes it and writes it back. A successful login loads the user's details on a
 * BackgroundWorker and then moves the workflow to the next step automatically. Statistics on saved
 * and removed accounts go to the last workflow record, when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Core.Plugins;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls.Login
{
    /// <summary>
    /// Workflow item for the authentication step; the login service it wraps is fixed at
    /// construction and is never replaced afterwards.
    /// </summary>
    public class MainVM : WorkflowItemBaseVM
    {
        #region Events

        /// <summary>
        /// Handlers receive the wanted browser visibility as the event value: true to show the
        /// browser, false to hide it.
        /// </summary>
        public event EventHandler<EventArgs<bool>> ChangeBrowserVisibilityRequest;
        private void OnChangeBrowserVisibilityRequest(bool isVisible)
        {
            // With no subscriber the request is dropped.
            if (ChangeBrowserVisibilityRequest != null)
            {
                ChangeBrowserVisibilityRequest(this, new EventArgs<bool>(isVisible));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the constructor; the text properties and handlers below dereference it
        /// without a null check, which the constructor's guard allows.
        /// </summary>
        private LoginBaseVM serviceLogin;

        public override WorkflowItemBaseVM.WorkflowSteps WorkflowStep
        {
            get { return WorkflowSteps.Authentication; }
        }

        public LoginBaseVM ServiceLogin
        {
            get { return serviceLogin; }
            private set
            {
                serviceLogin = value;
                OnPropertyChanged("ServiceLogin");
            }
        }

        protected readonly ObservableCollection<SavedAccountVM> savedAccounts = new ObservableCollection<SavedAccountVM>();
        public ObservableCollection<SavedAccountVM> SavedAccounts
        {
            get { return savedAccounts; }
        }

        /// <summary>
        /// A count of 0 yields null, 1 yields the singular resource text, and any larger count, say
        /// 3, is passed as the first format argument of the plural resource text.
        /// </summary>
        [LocalizableProperty()]
        public string AccountsDescription
        {
            get 
            {
                if (SavedAccounts.Count == 0)
                {
                    return null;
                }
                else if (SavedAccounts.Count == 1)
                {
                    return Translator.GetString("WebLoginWindow_OneAccountSaved");
                }

                return string.Format(Translator.GetString("WebLoginWindow_SeveralAccountsSaved"), SavedAccounts.Count);  
            }
        }

        [LocalizableProperty()]
        public string AccountsHilightDescription1
        {
            get
            {
                if (SavedAccounts.Count == 0)
                {
                    return Translator.GetString("WebLoginWindow_NoAccountMessage");
                }

                return Translator.GetString("WebLoginWindow_ExistingAccountMessage");
            }
        }

        /// <summary>
        /// Picks between the save-enabled texts (no account or existing accounts) and one
        /// save-disabled text, which ignores the account count when credential checking is off.
        /// </summary>
        [LocalizableProperty()]
        public string AccountsHilightDescription2
        {
            get
            {
                if (this.ServiceLogin.IsCredentialCheckAllowed)
                {
                    if (SavedAccounts.Count == 0)
                    {
                        return Translator.GetString("WebLoginWindow_NoAccountMessageSaveEnabled");
                    }

                    return Translator.GetString("WebLoginWindow_ExistingAccountMessageSaveEnabled");
                }

                return Translator.GetString("WebLoginWindow_NoAccountMessageSaveDisabled");
            }
        }

        public Windows.SaveCredentialWindow SaveCredentialDialog { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Throws before any subscription when the provider has no login service, so an object that
        /// fails construction never listens to it.
        /// </summary>
        public MainVM(Services.IAuthenticationProvider provider)
            : base(provider)
        {
            if (provider.LoginService == null)
            {
                throw new InvalidArgumentException("MainVM_00005", "Aucun gestionnaire d'authentification n'a été transmis");
            }

            this.ServiceLogin = provider.LoginService;
            // These six subscriptions must be matched by Unload; a fresh delegate over the same
            // method compares equal, so the -= lines there detach these exact handlers.
            this.ServiceLogin.AuthenticationDone += new EventHandler<EventArgs<AuthenticationInfo>>(ServiceLogin_AuthenticationDone);
            this.ServiceLogin.SaveCredentialRequest += new EventHandler<EventArgs<WebFormCredentials>>(ServiceLogin_SaveCredentialRequest);
            this.ServiceLogin.Loading += new EventHandler<EventArgs<string>>(ServiceLogin_Loading);
            this.ServiceLogin.Loaded += new EventHandler(ServiceLogin_Loaded);
            this.ServiceLogin.Error += new EventHandler<EventArgs<InteractiveWorkflowVM.DialogErrorInfo>>(ServiceLogin_Error);
            this.ServiceLogin.SavedAccountAvailabilityChange += new EventHandler<EventArgs<bool>>(ServiceLogin_SavedAccountAvailabilityChange);

            // Hooked up before the first load so that the initial fill already refreshes the three
            // description properties.
            SavedAccounts.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SavedAccounts_CollectionChanged);

            ReloadSavedAccountList();
        }

        /// <summary>
        /// Must be called when the step is discarded, because the login service keeps references to
        /// this object through its events.
        /// </summary>
        public void Unload()
        {
            SavedAccounts.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SavedAccounts_CollectionChanged);

            this.ServiceLogin.AuthenticationDone -= new EventHandler<EventArgs<AuthenticationInfo>>(ServiceLogin_AuthenticationDone);
            this.ServiceLogin.SaveCredentialRequest -= new EventHandler<EventArgs<WebFormCredentials>>(ServiceLogin_SaveCredentialRequest);
            this.ServiceLogin.Loading -= new EventHandler<EventArgs<string>>(ServiceLogin_Loading);
            this.ServiceLogin.Loaded -= new EventHandler(ServiceLogin_Loaded);
            this.ServiceLogin.Error -= new EventHandler<EventArgs<InteractiveWorkflowVM.DialogErrorInfo>>(ServiceLogin_Error);
            this.ServiceLogin.SavedAccountAvailabilityChange -= new EventHandler<EventArgs<bool>>(ServiceLogin_SavedAccountAvailabilityChange);

            // The collection handler is removed first, so this final Clear raises no property
            // change notifications.
            SavedAccounts.Clear();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Both navigation checks always allow the move; this step keeps no state that needs saving
        /// or undoing.
        /// </summary>
        protected override bool PreviousStepInternal()
        {
            // Aucune action nécessaire
            return true;
        }

        protected override bool NextStepInternal()
        {
            // Aucune action nécessaire
            return true;
        }

        /// <summary>
        /// Each time the step gains focus, authentication starts again through the login service.
        /// </summary>
        protected override void OnFocusInternal()
        {
            this.ServiceLogin.StartAuthentication();
        }

        protected override void OnLostFocusInternal()
        {
        }

        protected override void OnWorkflowEndInternal()
        {
            // Aucune action nécessaire
        }

        /// <summary>
        /// Only the dialog tagged with the HTTP login error string is handled; any other Data
        /// value, including a non-string one that turns into null, is ignored.
        /// </summary>
        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            switch (results.Data as string)
            {
                case "WebBrowserLogin.LoginHttpError":
                    {
                        UserMessageBoxVM.DialogButtons clickedButton = results.Button;
                        switch (clickedButton)
                        {
                            // Retry restarts authentication in place; Cancel, OK or any other
                            // button ends the whole workflow.
                            case UserMessageBoxVM.DialogButtons.Retry:
                                {
                                    this.ServiceLogin.StartAuthentication();
                                    break;
                                }

                            default:
                                {
                                    this.OnWorkflowEndRequest();
                                    break;
                                }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Visibility is the inverse of the modal flag: entering a modal context (true) requests a
        /// hidden browser, and leaving it (false) requests it shown again.
        /// </summary>
        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
            OnChangeBrowserVisibilityRequest(!isModalContext);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Each of the three texts depends on SavedAccounts.Count, so any add, remove or clear
        /// raises a change for all of them.
        /// </summary>
        private void SavedAccounts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("AccountsDescription");
            OnPropertyChanged("AccountsHilightDescription1");
            OnPropertyChanged("AccountsHilightDescription2");
        }

        /// <summary>
        /// The dialog is shown only when the login is unknown or its stored password differs, so an
        /// unchanged login is never asked about twice.
        /// </summary>
        private void ServiceLogin_SaveCredentialRequest(object sender, EventArgs<WebFormCredentials> e)
        {
            WebFormCredentials savedEntry = GetAccountEntry(e.Value.Login);
            if (savedEntry == null || savedEntry.Password != e.Value.Password)
            {
                // A null dialog result, as well as any choice other than Save, leaves storage
                // untouched.
                if (this.SaveCredentialDialog.ShowDialog().HasValue &&
                    this.SaveCredentialDialog.UserChoice == Windows.SaveCredentialChoices.Save)
                {
                    SetAccountEntry(e.Value);
                }
            }
        }

        /// <summary>
        /// Only Success is acted on; other statuses fall through the switch without effect here.
        /// </summary>
        private void ServiceLogin_AuthenticationDone(object sender, EventArgs<AuthenticationInfo> e)
        {
            switch (e.Value.AuthenticationStatus)
            {
                case AuthenticationInfo.AuthenticationStatuses.Success:
                    {
                        BackgroundWorker load = new BackgroundWorker();
                        load.DoWork += new DoWorkEventHandler(AuthenticationLoader_DoWork);
                        load.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AuthenticationLoader_RunWorkerCompleted);

                        // The loading message goes up before the worker starts and is cleared by
                        // OnLoaded in the completion handler, whether or not the work failed.
                        this.OnLoading(Translator.GetString("WebLoginWindow_LoadingPreferences"));
                        load.RunWorkerAsync();

                        break;
                    }
            }
        }

        private void ServiceLogin_Loading(object sender, EventArgs<string> e)
        {
            OnLoading(e.Value);
        }

        private void ServiceLogin_Loaded(object sender, System.EventArgs e)
        {
            OnLoaded();
        }

        private void ServiceLogin_Error(object sender, EventArgs<InteractiveWorkflowVM.DialogErrorInfo> e)
        {
            OnError(e.Value);
        }

        /// <summary>
        /// Applies the service's availability flag to every listed account at once, keeping the
        /// entries in step after the initial load in ReloadSavedAccountList.
        /// </summary>
        private void ServiceLogin_SavedAccountAvailabilityChange(object sender, EventArgs<bool> e)
        {
            foreach (SavedAccountVM account in this.SavedAccounts)
            {
                account.IsEnabled = e.Value;
            }
        }

        /// <summary>
        /// Runs on a worker thread; it only fills AuthenticatedUser on the provider and touches no
        /// bindable property of this object.
        /// </summary>
        private void AuthenticationLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reads the base class Provider back as the authentication provider type; the cast
            // result is used without a null check.
            Services.IAuthenticationProvider authProvider = this.Provider as Services.IAuthenticationProvider;

            authProvider.AuthenticatedUser = authProvider.GetAuthenticatedUserInfo();
        }

        /// <summary>
        /// RunWorkerCompleted is raised whether or not DoWork threw. When e.Error is set, it is
        /// traced and the step does not advance. Under WPF it runs on the dispatcher thread, which is
        /// why it can touch bindable properties.
        /// </summary>
        private void AuthenticationLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The loading state is ended before checking the error, so a failed load does not
            // leave the busy indicator on screen.
            OnLoaded();
            if (e.Error != null)
            {
                Tracer.Error("Erreur lors du chargement des informations de l'utilisateur authentifié", e.Error, false);
                return;
            }

            // The next-step button is enabled and shown before NextStep, which then advances
            // without user action.
            IsNextStepEnabled = true;
            IsNextStepVisible = true;
            NextStep(); // Passage automatique à l'étape suivante
        }

        #endregion

        #region Services

        /// <summary>
        /// Clear and each Add raise CollectionChanged, so the description texts are refreshed once
        /// per account during a reload.
        /// </summary>
        public void ReloadSavedAccountList()
        {
            SavedAccounts.Clear();

            IList<SavedAccountVM> savedAccounts = LoadSavedAccounts();
            foreach (SavedAccountVM account in savedAccounts)
            {
                // The initial enabled state copies the form visibility at load time; later changes
                // arrive only through SavedAccountAvailabilityChange.
                account.IsEnabled = this.ServiceLogin.IsAuthenticationFormVisible;
                SavedAccounts.Add(account);
            }
        }

        /// <summary>
        /// Only the login of each stored entry is copied into the view model; passwords never reach
        /// the displayed list.
        /// </summary>
        public virtual IList<SavedAccountVM> LoadSavedAccounts()
        {
            IList<SavedAccountVM> accounts = new List<SavedAccountVM>();

            try
            {
                // An empty or missing entry means nothing has been saved yet and returns the empty
                // list.
                string credentials = ConfigurationManager.GetUserSecuredEntry(this.ServiceLogin.ServiceSecuredKeyName);
                if (string.IsNullOrEmpty(credentials))
                {
                    return accounts;
                }

                IList<WebFormCredentials> savedForms = credentials.JSonDeserialize<List<WebFormCredentials>>();
                foreach (WebFormCredentials cred in savedForms)
                {
                    accounts.Add(new SavedAccountVM()
                    {
                        Login = cred.Login,
                    });
                }

            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // A CryptographicException while reading is treated as data that this user cannot
                // read, logged at info level, and the list stays as filled before the failure.
                Tracer.Info("Les données ne sont pas déchiffrables car elles ont été encodées par une version antérieure de l'application ou par un autre utilisateur");
            }
            catch (System.Exception e)
            {
                // Any other failure, such as malformed JSON, is wrapped with the key name and
                // traced, again without rethrowing.
                WrappedErrorException wrappedEx = new WrappedErrorException("MainVM_00001",
                    string.Format("Impossible de désérialiser les identifiants de l'utilisateur pour {0}", this.ServiceLogin.ServiceSecuredKeyName),
                    e);

                Tracer.Error("Erreur lors de la lecture des identifiants de l'utilisateur", wrappedEx, false);
            }

            // Pour les statistiques
            Web.Social.CoolTweak.CooltweakProxy.WorkflowStatsReportRequestDataV2 currentWorkflowData =
                    ApplicationStatistics.Engine.Workflows.LastOrDefault();

            // The count is recorded even after a failed read, so the statistics then report the
            // accounts actually shown.
            if (currentWorkflowData != null)
            {
                currentWorkflowData.ServiceSavedAccountCount = (uint)accounts.Count();
            }

            return accounts;
        }

        /// <summary>
        /// Returns the first stored entry whose login equals the argument exactly (ordinal,
        /// case-sensitive string comparison), or null when nothing is stored, nothing matches or
        /// the read fails.
        /// </summary>
        public virtual WebFormCredentials GetAccountEntry(string login)
        {
            try
            {
                string credentials = ConfigurationManager.GetUserSecuredEntry(this.ServiceLogin.ServiceSecuredKeyName);
                if (string.IsNullOrEmpty(credentials))
                {
                    return null;
                }

                IList<WebFormCredentials> savedForms = credentials.JSonDeserialize<List<WebFormCredentials>>();
                // Each call rereads and deserializes the whole stored list, so the returned object
                // is a fresh copy and changing it does not alter storage until written back.
                return savedForms.Where(c => c.Login == login )
                                 .FirstOrDefault();
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Returning null here makes SetAccountEntry treat the login as new and write a
                // fresh list over the unreadable data.
                Tracer.Info("Les données ne sont pas déchiffrables car elles ont été encodées par une version antérieure de l'application ou par un autre utilisateur");
                // On retentera un nouvel enregsitrement en overwrite
            }
            catch (System.Exception e)
            {
                WrappedErrorException wrappedEx = new WrappedErrorException("MainVM_00002",
                    string.Format("Impossible de désérialiser les identifiants de l'utilisateur pour {0}", this.ServiceLogin.ServiceSecuredKeyName),
                    e);

                Tracer.Error("Erreur lors de la lecture des identifiants de l'utilisateur", wrappedEx, false);
            }

            return null;
        }

        public virtual void SetAccountEntry(WebFormCredentials credential)
        {
            // Sauvegarde uniquement si nécessaire
            bool persistEntry = false;
            
            // Three outcomes: unknown login saves the given object, a different password updates
            // the copy read back, and identical credentials write nothing.
            WebFormCredentials newItem = GetAccountEntry(credential.Login);
            if (newItem == null)
            {
                newItem = credential;
                persistEntry = true;
            }
            else if (newItem.Password != credential.Password)
            {
                newItem.Password = credential.Password;
                persistEntry = true;
            }

            if (persistEntry)
            {
                try
                {
                    // Chargement des entrées en cours
                    string credentials = null;
                    // Reading again here instead of reusing GetAccountEntry's work lets a
                    // decryption failure reset storage: credentials stays null and only the new
                    // item is written.
                    try
                    {
                        credentials = ConfigurationManager.GetUserSecuredEntry(this.ServiceLogin.ServiceSecuredKeyName);
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        // Saisie antérieure avec un certificat qui n'est plus valide
                        // On efface
                    }
                    // The new or updated entry goes first, then every other stored entry whose
                    // login differs; null entries are kept as they are.
                    IList<WebFormCredentials> savedForms = new List<WebFormCredentials>() { newItem };
                    // Example: stored [a, b] and saving b with a new password gives [b with the
                    // new password, a]; saving a new login c over [a, b] gives [c, a, b].
                    if (!string.IsNullOrEmpty(credentials))
                    {
                        IList<WebFormCredentials> currentEntries = credentials.JSonDeserialize<List<WebFormCredentials>>();
                        foreach (WebFormCredentials entry in currentEntries)
                        {
                            if (entry == null || entry.Login != newItem.Login)
                            {
                                savedForms.Add(entry);
                            }
                        }
                    }

                    // Enregistrement du bloc complet et sauvegarde sécurisée
                    string workingValue = savedForms.JSonSerialize(JSonSerializeOptions.NoMeta);
                    // The complete list replaces the previous value under the same key; no partial
                    // update is done.
                    ConfigurationManager.SetUserSecuredEntry(this.ServiceLogin.ServiceSecuredKeyName, workingValue);


                    // On coche en spéciale sur l'entrée principale même si le sous-compte est créé à cette occasion
                    Web.Social.CoolTweak.CooltweakProxy.WorkflowStatsReportRequestDataV2 currentWorkflowData =
                            ApplicationStatistics.Engine.Workflows.LastOrDefault();

                    // The flag is set only after the write returns, so a failed save leaves it
                    // unset.
                    if (currentWorkflowData != null)
                    {
                        currentWorkflowData.ServiceIsSavedAccount = true;
                    }
                }
                catch (System.Exception e)
                {
                    // Errors from deserialization, serialization or the write are traced and
                    // swallowed; the caller gets no sign that the save failed.
                    WrappedErrorException wrappedEx = new WrappedErrorException("MainVM_00003",
                        string.Format("Impossible de mémoriser les identifiants de l'utilisateur pour {0}", this.ServiceLogin.ServiceSecuredKeyName),
                        e);

                    Tracer.Error("Erreur lors de l'enregistrement des identifiants de l'utilisateur", wrappedEx, false);
                }
            }
        }

        /// <summary>
        /// Supprime la trace d'un utilisateur et son mot de passe (saisies grâce au WebBrowser)
        /// </summary>
        /// <param name="login">
        /// Donnée métier retournée du serveur
        /// </param>
        public virtual void RemoveAccountEntry(string login)
        {
            // Rejects null or empty logins before storage is touched.
            if (string.IsNullOrEmpty(login))
            {
                throw new ArgumentException("WebLoginWindowVM_00005", "les identifiants transmis sont invalides");
            }

            try
            {
                string value = ConfigurationManager.GetUserSecuredEntry(this.ServiceLogin.ServiceSecuredKeyName);
                // With nothing stored there is nothing to remove, and the removal counter is left
                // unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                IList<WebFormCredentials> currentEntries = value.JSonDeserialize<List<WebFormCredentials>>();

                // Removal relies on the equality that WebFormCredentials defines, here against a
                // new object carrying only the login; the list is written back and the counter
                // incremented whether or not an entry matched.
                currentEntries.Remove(new WebFormCredentials() { Login = login });
                ConfigurationManager.SetUserSecuredEntry(this.ServiceLogin.ServiceSecuredKeyName,
                                                            currentEntries.JSonSerialize(JSonSerializeOptions.NoMeta));

                // Pour les statistiques
                Web.Social.CoolTweak.CooltweakProxy.WorkflowStatsReportRequestDataV2 currentWorkflowData =
                        ApplicationStatistics.Engine.Workflows.LastOrDefault();

                if (currentWorkflowData != null)
                {
                    currentWorkflowData.ServiceRemovedSavedAccountCount += 1;
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Unreadable data is logged at info level and left in place; no write is
                // attempted.
                Tracer.Info("Les données ne sont pas déchiffrables car elles ont été encodées par une version antérieure de l'application ou par un autre utilisateur");
                // Aucune raison de retenter plus tard car les données ne seront jamais declarables à la lecture
            }
            catch (System.Exception e)
            {
                // Other failures during read, remove or write are wrapped with the key name and
                // traced without rethrowing.
                WrappedErrorException wrappedEx = new WrappedErrorException("MainVM_00004",
                    string.Format("Impossible de supprimer le compte de l'utilisateur pour {0}", this.ServiceLogin.ServiceSecuredKeyName),
                    e);

                Tracer.Error("Erreur lors de la mise à jour des identifiants de l'utilisateur", wrappedEx, false);
            }
        }

        /// <summary>
        /// Returns true when the action was handled here, false for any action other than deletion
        /// so the caller can deal with it.
        /// </summary>
        public virtual bool HandleAccountEntryAction(SavedAccountActionVM action)
        {
            switch (action.Action)
            {
                case SavedAccountActionVM.AccountEntryActions.DeleteItem:
                    {
                        // Storage is updated first, then the displayed entry is removed by the
                        // equality SavedAccountVM defines on a new object carrying the login,
                        // which refreshes the description texts.
                        this.RemoveAccountEntry(action.Login);
                        SavedAccounts.Remove(new SavedAccountVM() { Login = action.Login });
                        return true;
                    }
            }

            return false;
        }

        #endregion

    }
}
