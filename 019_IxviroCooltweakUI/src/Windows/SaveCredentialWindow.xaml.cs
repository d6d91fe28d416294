/*
 * Shows a three-way prompt about storing credentials, records the answer in UserChoice and closes
 * itself through DialogResult. Yes gives true and both refusals give false; only NoNever also
 * turns credential storage off in the user preferences and writes that file. When shown without an
 * owner, the window centers itself over another visible application window. The other handlers
 * open the privacy page, reveal extra details and let the top area drag the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Wpf.Controls;
using System.Diagnostics;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;

namespace Ixviro.Cooltweak.UI.Windows
{
    public partial class SaveCredentialWindow : Window
    {
        #region UserChoices enum

        public enum UserChoices
        {
            Yes,
            NotThisTime,
            NoNever
        }

        #endregion

        #region Properties

        /// <summary>
        /// Callers read this after the dialog returns, because DialogResult alone cannot tell
        /// NotThisTime from NoNever: both set false.
        /// </summary>
        public UserChoices UserChoice { get; protected set; }

        #endregion

        #region Constructors

        public SaveCredentialWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the window becomes visible and has no Owner.
            if (!this.IsVisible || this.Owner != null) return;

            // Any exception while positioning is swallowed, which leaves the window where WPF
            // first placed it.
            try
            {
                if (Application.Current != null && Application.Current.Windows != null)
                {
                    // Each visible window that is not a SaveCredentialWindow overwrites Left and
                    // Top, so the last such window in the collection sets the position. For
                    // example, a 1000-wide window at Left 100 and a 400-wide prompt give Left =
                    // 100 + (1000 - 400) / 2 = 400.
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (!window.IsVisible) continue;
                        if (window is SaveCredentialWindow) continue;
                        this.Left = window.Left + (window.Width - this.ActualWidth) / 2;
                        this.Top = window.Top + (window.Height - this.ActualHeight) / 2;
                    }
                }
            }
            catch { }
        }

        private void ButYes_Click(object sender, RoutedEventArgs e)
        {
            this.UserChoice = UserChoices.Yes;
            // On a window opened with ShowDialog, setting DialogResult closes it and returns this
            // value.
            this.DialogResult = true;
        }

        private void ButNotThisTime_Click(object sender, RoutedEventArgs e)
        {
            this.UserChoice = UserChoices.NotThisTime;
            this.DialogResult = false;
        }

        private void ButNoNever_Click(object sender, RoutedEventArgs e)
        {
            // The preference is changed in memory and then persisted right away, before the dialog
            // closes.
            ConfigurationManager.Current.User.Preferences.IsCredentialStorageEnabled = false;
            ConfigurationManager.UpdateUserPreferencesFile();

            this.UserChoice = UserChoices.NoNever;
            this.DialogResult = false;
        }

        private void PrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
            Process.Start(proxy.GetWebPrivacyUrl());
        }

        private void ViewMoreLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LinkViewMore.Visibility = System.Windows.Visibility.Collapsed;
            PanelViewMore.IsExpanded = true;

            // A fixed height, not one measured from the expanded content.
            this.Height = 400;
        }

        private void TopArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion
    }
}
