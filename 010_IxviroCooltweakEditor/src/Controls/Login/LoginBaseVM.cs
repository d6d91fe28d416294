/*
 * Base view model for login controls, which talks to its host only through events: a start
 * request, a request to save captured credentials, the end of authentication, loading and loaded
 * notices, errors, and changes in whether a saved account is available. The service name and icon
 * raise change notifications for binding. The constructor fixes the authentication type and the
 * secured key name, and neither can change afterwards. Subclasses supply form visibility, the
 * tokens and the credential-based login. Abort goes through the same AuthenticationDone event as
 * the other outcomes.
 */
namespace Ixviro.Cooltweak.Editor.Controls.Login
{
    #region Namespaces

    using System;
    using Core.Exceptions;
    using Editor.ViewModels;

    #endregion

    public abstract class LoginBaseVM : Ixviro.Wpf.ViewModels.BaseVM
    {
        /// <summary>
        /// Evénement sur réception d'une demande de lancement de l'authentification
        /// </summary>
        public event EventHandler StartRequest;

        /// <summary>
        /// Déclenche une demande de lancement de l'authentification
        /// </summary>
        protected void OnStartRequest()
        {
            // Each raiser checks for subscribers first, because invoking an event with no handlers
            // would throw; with no subscribers the notice is simply dropped.
            if (StartRequest != null)
            {
                // Handlers get null instead of EventArgs.Empty, so they must not read members of
                // the event args.
                StartRequest(this, null);
            }
        }

        public event EventHandler<Core.Utils.EventArgs<WebFormCredentials>> SaveCredentialRequest;

        /// <summary>
        /// Déclenche une demande de sauvegarde de credentials
        /// </summary>
        protected void OnSaveCredentialRequest(WebFormCredentials credentials)
        {
            if (SaveCredentialRequest != null)
            {
                SaveCredentialRequest(this, new Core.Utils.EventArgs<WebFormCredentials>(credentials));
            }
        }

        /// <summary>
        /// Evénement sur fin de l'authentification
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<AuthenticationInfo>> AuthenticationDone;

        /// <summary>
        /// Déclenche la fin de l'authentification
        /// </summary>
        protected void OnAuthenticationDone(AuthenticationInfo authStatus)
        {
            if (AuthenticationDone != null)
            {
                AuthenticationDone(this, new Core.Utils.EventArgs<AuthenticationInfo>(authStatus));
            }
        }

        public event EventHandler<Core.Utils.EventArgs<string>> Loading;

        /// <summary>
        /// Unlike the start, save and done raisers, this one is public, so code outside the class
        /// hierarchy can announce loading with a message.
        /// </summary>
        public void OnLoading(string message)
        {
            if (Loading != null)
            {
                Loading(this, new Core.Utils.EventArgs<string>(message));
            }
        }

        public event EventHandler Loaded;

        public void OnLoaded()
        {
            if (Loaded != null)
            {
                // Like StartRequest, Loaded passes null event args.
                Loaded(this, null);
            }
        }

        public event EventHandler<Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo>> Error;

        protected void OnError(InteractiveWorkflowVM.DialogErrorInfo error)
        {
            if (Error != null)
            {
                Error(this, new Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo>(error));
            }
        }

        public event EventHandler<Core.Utils.EventArgs<bool>> SavedAccountAvailabilityChange;

        public void OnSavedAccountAvailabilityChange(bool isAvailable)
        {
            if (SavedAccountAvailabilityChange != null)
            {
                SavedAccountAvailabilityChange(this, new Core.Utils.EventArgs<bool>(isAvailable));
            }
        }

        /// <summary>
        /// Get service name for which authentication is provided
        /// </summary>
        public string ServiceName
        {
            get { return serviceName; }
            set
            {
                // The setter raises PropertyChanged on every assignment, even when the value is
                // unchanged.
                serviceName = value;
                OnPropertyChanged("ServiceName");
            }
        }

        /// <summary>
        /// Get service icon for which authentication is provided
        /// </summary>
        public string ServiceIcon
        {
            get { return serviceIcon; }
            set
            {
                serviceIcon = value;
                OnPropertyChanged("ServiceIcon");
            }
        }

        public enum AuthenticationTypes
        {
            WebBrowser,
            WebRequest
        }

        public AuthenticationTypes AuthenticationType { get; private set; }

        /// <summary>
        /// Nom de la clé utilisé pour retrouver les credentials sauvegardées si elles existent
        /// </summary>
        public string ServiceSecuredKeyName { get; private set; }

        /// <summary>
        /// Subclasses check this flag before capturing typed credentials and before raising
        /// SaveCredentialRequest.
        /// </summary>
        public bool IsCredentialCheckAllowed { get; set; }

        /// <summary>
        /// Stays null until a subclass captures form input, so readers must check for null.
        /// </summary>
        protected WebFormCredentials credentials;

        protected string serviceName;
        protected string serviceIcon;

        /// <summary>
        /// The type and the key name have private setters, so the values given here stay fixed for
        /// the life of the instance.
        /// </summary>
        protected LoginBaseVM(AuthenticationTypes authType, string securedKeyname)
        {
            this.AuthenticationType = authType;
            this.ServiceSecuredKeyName = securedKeyname;
        }

        /// <summary>
        /// Abandon de l'authentification
        /// </summary>
        public void Abort()
        {
            // Abort stops nothing itself; it only reports an Aborted status, and listeners decide
            // what to tear down.
            this.OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Aborted));
        }

        /// <summary>
        /// Start authentication process
        /// </summary>
        public virtual void StartAuthentication()
        {
            // An override that does not call the base method will not raise StartRequest.
            OnStartRequest();
        }

        public abstract bool IsAuthenticationFormVisible { get; set; }

        public abstract object AuthenticationTokens { get; protected set; }

        /// <summary>
        /// The context is untyped, so each subclass casts it to what it needs, such as a browser
        /// control.
        /// </summary>
        public abstract void AuthenticateWithCredential(WebFormCredentials data, object context);
    }
}
