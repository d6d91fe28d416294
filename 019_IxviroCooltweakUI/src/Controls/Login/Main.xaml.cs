namespace Ixviro.Cooltweak.UI.Controls.Login
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Information about Multifactor Authentication.
    /// </summary>
    public class AuthenticationInfo
    {
        /// <summary>
        /// Authentication statuses.
        /// </summary>
        public enum AuthenticationStatuses
        {
            /// <summary>
            /// Undefined 
            /// </summary>
            Undefined,

            /// <summary>
            /// Authentication was successful.
            /// </summary>
            Success,

            /// <summary>
            /// Authentication has failed.
            /// </summary>
            Failure,

            /// <summary>
            /// Authentication failed, because it timed out, e.g. waiting for 
            /// external service to respond.    
            /// </summary>
            Timeout,

            /// <summary>
            /// Authentication was aborted by user.
            /// </summary>
            Aborted,

            /// <summary>
            /// User didn't have permissions to perform priviliged action.     
            /// </summary>
            MissingPrivileges,
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationInfo"/> class.
        /// </summary>
        public AuthenticationInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationInfo"/> class.
        /// </summary>
        /// <param name="status">The status of authentication.</param>
        public AuthenticationInfo(AuthenticationStatuses status)
        {
            AuthenticationStatus = status;
        }

        #endregion      // C O N S T R U C T O R S

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="AuthenticationStatuses"/> of current login attempt.
        /// </summary>
        public AuthenticationStatuses AuthenticationStatus { get; set; }

        /// <summary>
        /// Gets the messages.
        /// </summary>
        public IList<string> Messages { get { return messages; } }

        #endregion      // P R O P E R T I E S

        #region Fields

        /// <summary>
        ///   Actual Messages.
        /// </summary>
        protected readonly IList<string> messages = new List<string>();

        /// <summary>  
        ///   Authenticated userName/User Identifier/Email Address.    
        /// </summary>
        public string Login { get; set; }

        #endregion      // F I E L D S

    }
}




namespace Ixviro.Cooltweak.UI.Controls.Login
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.Web.Requests.V3;
    using ViewModels;
    
    /// <summary>
    /// the main login control.
    /// </summary>
    public partial class Main : UserControl
    {

        #region Properties

        /// <summary>
        /// Gets or sets the view-model.
        /// </summary>
        /// <value>the view-model.</value>
        public MainVM ViewModel
        {
            get
            {
                return DataContext as MainVM;
            }

            set
            {
                // Unload runs against the old DataContext before it is replaced, so the handler is
                // detached from the previous view-model; swapping the order would leak the
                // subscription and leave the old view-model driving LoginBox.
                Unload();
                DataContext = value;
                Load();
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Main"/> class.
        /// </summary>
        public Main()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the event handlers.
        /// </summary>
        private void Load()
        {
            // A null view-model is allowed, which lets the setter be used to clear the control
            // without subscribing to anything.
            if (ViewModel == null)
                return;

            ViewModel.ChangeBrowserVisibilityRequest += ViewModel_ChangeBrowserVisibilityRequest;

            // The as-casts leave whichever child does not match the login type with a null
            // view-model, so only one of the two login views is bound at a time.
            BrowserLogin.ViewModel = ViewModel.ServiceLogin as WebBrowserLoginVM;
            RequestLogin.ViewModel = ViewModel.ServiceLogin as WebRequestLoginVM;
            // Only the bound one shows: the browser's window would cover the login form.
            BrowserLogin.Visibility = BrowserLogin.ViewModel == null ? Visibility.Collapsed : Visibility.Visible;
            RequestLogin.Visibility = RequestLogin.ViewModel == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Unloads the event handlers.
        /// </summary>
        private void Unload()
        {
            if (ViewModel == null)
                return;

            // Must mirror Load exactly so a view-model that is set twice never ends up with a
            // duplicate handler.
            ViewModel.ChangeBrowserVisibilityRequest -= ViewModel_ChangeBrowserVisibilityRequest;

            BrowserLogin.ViewModel = null;
            RequestLogin.ViewModel = null;
        }

        /// <summary>
        /// Handles the ChangeBrowserVisibilityRequest event of the ViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ViewModel_ChangeBrowserVisibilityRequest(object sender, Ixviro.Core.Utils.EventArgs<bool> e)
        {
            // Hidden rather than Collapsed keeps LoginBox's layout space, so the privacy and
            // return links do not shift when the browser is shown or hidden.
            LoginBox.Visibility = e.Value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Handles the Click event of the ButtonWheel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonWheel_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the sender is a Button with a ContextMenu attached; any other sender throws
            // here.
            var button = sender as Button;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            button.ContextMenu.IsOpen = true;
            // Marking the event handled stops the click from bubbling to parents that might react
            // to it as well.
            e.Handled = true;
        }

        #endregion

        private void ActionItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike the other handlers there is no null view-model check, so this handler relies
            // on ViewModel being set whenever action items are shown.
            var action = (sender as FrameworkElement).DataContext as SavedAccountActionVM;
            if (action != null)
                ViewModel.HandleAccountEntryAction(action);
        }

        private void AccountListItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            var account = (sender as FrameworkElement).DataContext as SavedAccountVM;
            if (account != null)
            {
                // The browser control is passed as the credential object even when the
                // request-based login view is the one in use.
                object credential = BrowserLogin.Browser;
                var authType = ViewModel.ServiceLogin.AuthenticationType;

                if (authType == LoginBaseVM.AuthenticationTypes.WebRequest)
                {
                    // just autologin the user with the password
                    ViewModel.ServiceLogin.AuthenticateWithCredential(ViewModel.GetAccountEntry(account.Login), credential);
                }
                else
                {
                    // Only credential sign-ins count as one-click, so returning here keeps the
                    // statistics from recording a one-click connect that did not happen.
                    return;
                }

                // Statistics are updated after the sign-in call has started, not after it
                // succeeds, so a failed attempt still counts as one-click.
                ApplicationStatistics.Update<IStatsEngineRequestDataV3>(est =>
                {
                    est.Engine.UpdateCurrentWorkflow(w =>
                    {
                        w.IsOneClickConnect = true;
                    });
                });
            }
        }

        private void PolicyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // GetWebPrivacyUrl's result is handed to the shell, which opens it with the default
            // handler for that URL.
            System.Diagnostics.Process.Start(ConfigurationManager.GetCooltweakProxy().GetWebPrivacyUrl());
        }

        private void ButDeleteSavedAccount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            var account = (sender as FrameworkElement).DataContext as SavedAccountVM;
            if (account != null)
            {
                // The list is reloaded after removal so the deleted entry disappears from the
                // bound list at once.
                ViewModel.RemoveAccountEntry(account.Login);
                ViewModel.ReloadSavedAccountList();
            }
        }


        private void LinkReturnToLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            ApplicationStatistics.Update<IStatsEngineRequestDataV3>(r =>
            {
                //Go back to login, we start from the beginning.
                r.Engine.UpdateCurrentWorkflow(w =>
                {
                    // Incremented on each return to login, e.g. a count of 2 becomes 3, before
                    // authentication restarts from the beginning.
                    w.WorkflowRetryCount += 1;
                });
            });
            ViewModel.ServiceLogin.StartAuthentication();
        }
    }
}
