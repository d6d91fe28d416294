using System;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Login
{
    /// <summary>
    /// Base for sign-in view models. The service and the sign-in type are fixed at construction.
    /// Derived classes supply the form visibility, token storage and the credential sign-in, and
    /// report progress through the protected raisers below.
    /// </summary>
    public abstract class LoginBaseVM : BaseVM
    {
        #region Events

        protected UserAuthData credentials;
        protected string serviceName;
        protected string serviceIcon;
        protected string serviceLoginDescription;

        /// <summary>
        /// Occurs when authentication started.
        /// </summary>
        public event EventHandler StartRequest;
        /// <summary>
        /// Invokes the start authentication event.
        /// </summary>
        protected void OnStartRequest()
        {
            Tracer.Dbg("Start authentication");
            // Subscribers receive null instead of EventArgs.Empty and must not read the args. The
            // null check keeps raising safe when no one has subscribed.
            if (StartRequest != null) StartRequest(this, null);
        }

        /// <summary>
        /// Occurs when the credentials should be saved.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<UserAuthData>> SaveCredentialRequest;
        /// <summary>
        /// Invokes the save credentials event.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        protected void OnSaveCredentialRequest(UserAuthData credentials)
        {
            // credentials is dereferenced for the trace before the event is raised, so a null
            // argument throws here and no subscriber is notified.
            Tracer.Dbg("Credentials saving request: " + credentials.Login);
            if (SaveCredentialRequest != null)
                SaveCredentialRequest(this, new Core.Utils.EventArgs<UserAuthData>(credentials));
        }

        /// <summary>
        /// Occurs when authentication procedure is done.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<AuthenticationInfo>> AuthenticationDone;
        /// <summary>
        /// Invokes the authentication done event.
        /// </summary>
        /// <param name="authStatus">The authentication status.</param>
        protected void OnAuthenticationDone(AuthenticationInfo authStatus)
        {
            // authStatus is read for the trace first, so a null status throws before
            // AuthenticationDone is raised.
            Tracer.Dbg("Authentication request done: " + authStatus.AuthenticationStatus);
            if (AuthenticationDone == null) return;
            try
            {
                AuthenticationDone(this, new Core.Utils.EventArgs<AuthenticationInfo>(authStatus));
            }
            catch (Exception ex)
            {
                // The provider turns the sign-in into its account token first; a service that
                // refuses it (e.g. "not signed in") is answered with Retry or Close, which
                // MainVM handles by this code.
                Tracer.Error("Authentication.OnAuthenticationDone", ex, false);
                OnError(new InteractiveWorkflowVM.DialogErrorInfo("AccessDeniedDialogMessage", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                {
                    Error = ex,
                    IsModal = true,
                    Title = Translator.GetString("ProviderWebException_ImpossibleToConnect"),
                    Description = ProviderWebException.GetDescription(ProviderWebException.GetErrorTypes(ex)),
                    MessageButtons = Controls.Dialogs.UserMessageBoxVM.DialogButtons.Close | Controls.Dialogs.UserMessageBoxVM.DialogButtons.Retry
                });
            }
        }
        /// <summary>
        /// Occurs when the authentication message has changed.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<string>> Loading;
        /// <summary>
        /// Invokes the loading event.
        /// </summary>
        /// <param name="message">The message.</param>
        public void OnLoading(string message)
        {
            Tracer.Dbg("Authenticate: " + message);
            if (Loading != null) Loading(this, new Core.Utils.EventArgs<string>(message));
        }
        /// <summary>
        /// Occurs when loading is finished.
        /// </summary>
        public event EventHandler Loaded;
        /// <summary>
        /// Invokes the loaded event.
        /// </summary>
        public void OnLoaded()
        {
            Tracer.Dbg("Authentication request done.");
            // Like StartRequest, Loaded passes null event args.
            if (Loaded != null) Loaded(this, null);
        }
        /// <summary>
        /// Occurs when an error occured while logging on.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo>> Error;
        /// <summary>
        /// Invokes the error event.
        /// </summary>
        /// <param name="error">The error.</param>
        protected void OnError(InteractiveWorkflowVM.DialogErrorInfo error)
        {
            // A null error throws on the trace line, so the Error event is never raised with null
            // data.
            Tracer.Dbg("ERROR: " + error.Description);
            if (Error != null)
                Error(this, new Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo>(error));
        }
        /// <summary>
        /// Occurs when the availability of saved credentials has been changed.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<bool>> SavedAccountAvailabilityChange;
        /// <summary>
        /// Invokes the saved credential availability change event.
        /// </summary>
        /// <param name="isAvailable">if set to <c>true</c> [is available].</param>
        public void OnSavedAccountAvailabilityChange(bool isAvailable)
        {
            // Raised on every call, even when the availability has not changed since the last
            // call.
            Tracer.Dbg("CooltabVM::IsSavedAccountAvailable: " + isAvailable);

            if (SavedAccountAvailabilityChange != null)
                SavedAccountAvailabilityChange(this, new Core.Utils.EventArgs<bool>(isAvailable));
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets a value indicating whether authentication form visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if authentication form visible; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsAuthenticationFormVisible { get; set; }

        /// <summary>
        /// Stores the authentication info for the user, like cookies, tokens or any object that should be stored in user profile.
        /// </summary>
        public abstract object AuthenticationTokens { get; protected set; }

        public string ServiceName
        {
            get { return serviceName; }
            set
            {
                serviceName = value;
                OnPropertyChanged("ServiceName");
            }
        }
        public string ServiceIcon
        {
            get { return serviceIcon; }
            set
            {
                serviceIcon = value;
                base.OnPropertyChanged("ServiceIcon");
            }
        }

        public string ServiceLoginDescription
        {
            get
            {
                // A non-empty translation key always takes precedence over any description set
                // through the setter. If neither is set, the generic translated
                // "please_login_with_i" text is shown, so the getter never depends on a derived
                // class setting anything.
                if (!string.IsNullOrEmpty(ServiceLoginDescriptionKey))
                    return Translator.GetString(ServiceLoginDescriptionKey);
                return !string.IsNullOrEmpty(serviceLoginDescription) ? serviceLoginDescription : Translator.GetString("please_login_with_i");
            }
            set
            {
                serviceLoginDescription = value;
                OnPropertyChanged("ServiceLoginDescription");
            }
        }

        private string serviceLoginDescriptionKey;
        protected string ServiceLoginDescriptionKey
        {
            get { return serviceLoginDescriptionKey; }
            set
            {
                // Only "ServiceLoginDescriptionKey" is announced here. A binding on
                // ServiceLoginDescription is not told that its computed value may have changed.
                serviceLoginDescriptionKey = value;
                OnPropertyChanged("ServiceLoginDescriptionKey");
            }
        }

        /// <summary>
        /// Gets the type of the authentication.
        /// </summary>
        /// <value>
        /// The type of the authentication.
        /// </value>
        public AuthenticationTypes AuthenticationType { get; private set; }

        public OnlineServices OnlineService { get; private set; }

        public bool IsCredentialCheckAllowed { get; set; }

        #endregion Properties

        #region Ctor

        /// <summary>
        /// The private setters mean AuthenticationType and OnlineService cannot change after this
        /// point.
        /// </summary>
        protected LoginBaseVM(AuthenticationTypes authType, OnlineServices onlineService)
        {
            AuthenticationType = authType;
            this.OnlineService = onlineService;
        }

        #endregion Ctor

        #region Methodes

        public void Abort()
        {
            // An abort is reported through AuthenticationDone with status Aborted rather than
            // through a separate event. Subscribers must check the status to tell an abort from a
            // finished sign-in.
            OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Aborted));
        }

        /// <summary>
        /// Overrides should call the base method, or StartRequest is never raised for that sign-in
        /// type.
        /// </summary>
        public virtual void StartAuthentication()
        {
            OnStartRequest();
        }

        /// <summary>
        /// Authenticates with credential.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="context">The context.</param>
        public abstract void AuthenticateWithCredential(UserAuthData data, object context);

        #endregion Methodes

        #region Enum

        /// <summary>
        /// WebBrowser and WebRequest select how the derived view model performs sign-in. They are
        /// passed in once through the constructor.
        /// </summary>
        public enum AuthenticationTypes
        {
            WebBrowser,
            WebRequest
        }
        #endregion Enum
    }
}
