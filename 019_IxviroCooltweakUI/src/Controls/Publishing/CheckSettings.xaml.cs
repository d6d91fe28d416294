using System;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Common;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for CheckSettings.xaml
    /// </summary>
    public partial class CheckSettings : UserControl
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Creates the control.
        /// </summary>
        public CheckSettings()
        {
            // The browser settings below can only be applied once InitializeComponent has created
            // the hosted Browser control.
            InitializeComponent();
            // Script errors from the loaded page are kept from opening dialogs, and the context
            // menu, drag-and-drop and browser shortcuts are turned off so the page cannot be
            // navigated or altered outside the view model's requests.
            Browser.ScriptErrorsSuppressed = true;
            Browser.IsWebBrowserContextMenuEnabled = false;
            Browser.AllowWebBrowserDrop = false;
            Browser.WebBrowserShortcutsEnabled = false;
        }

        #endregion

        #region GET OR SET

        /// <summary>
        /// Gets the corresponding view model of this object.
        /// </summary>
        public CheckSettingsVM ViewModel
        {
            get { return DataContext as CheckSettingsVM; }
            set
            {
                // Handlers must be detached from the old view model before DataContext changes,
                // because afterwards ViewModel returns the new one and the old subscriptions could
                // no longer be removed.
                UnbindViewModel();
                DataContext = value;
                BindViewModel();
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Unbinds view model events.
        /// </summary>
        private void UnbindViewModel()
        {
            if (ViewModel == null) { return; }
            ViewModel.WebBrowserRequest -= ViewModel_WebBrowserRequest;
            ViewModel.ChangeBrowserVisibilityRequest -= ViewModel_ChangeBrowserVisibilityRequest;
        }

        /// <summary>
        /// Binds new view model events.
        /// </summary>
        private void BindViewModel()
        {
            if (ViewModel == null) { return; }
            ViewModel.WebBrowserRequest += ViewModel_WebBrowserRequest;
            ViewModel.ChangeBrowserVisibilityRequest += ViewModel_ChangeBrowserVisibilityRequest;
        }

        #endregion

        #region MOUSE EVENT HANDLERS

        /// <summary>
        /// Handles the click event of the NextButton.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) { return; }
            ViewModel.NextStep();
        }
        #endregion

        #region VIEWMODEL EVENT HANDLERS

        /// <summary>
        /// Handles the execution of the WebBrowserRequest event of the ViewModel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewModel_WebBrowserRequest(object sender, EventArgs<string> e)
        {
            // Navigation is driven by the view model raising WebBrowserRequest; the control never
            // chooses a page by itself.
            Browser.Navigate(e.Value);
        }

        /// <summary>
        /// Handles the execution of the ChangeBrowserVisibilityRequest event of the ViewModel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewModel_ChangeBrowserVisibilityRequest(object sender, EventArgs<bool> e)
        {
            // This sets the Windows Forms Visible flag of the hosted browser, not WPF Visibility.
            Browser.Visible = e.Value;
        }

        #endregion
    }
}
