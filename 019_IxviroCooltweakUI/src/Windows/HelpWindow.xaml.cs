/*
 * Shows help HTML in an embedded browser and keeps the window in step with a HelpWindowVM held as
 * its DataContext. The window reacts to the view model's change notifications: a new Html reloads
 * the page, and IsVisible shows or hides the window. A user close is turned into hiding, so the
 * same instance can be shown again. Links clicked in the page never load in the browser; they are
 * passed to the view model or opened externally.
 */
using Ixviro.Cooltweak.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Ixviro.Cooltweak.UI.Windows
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();

            // Because ViewModel reads DataContext back through an "as" cast, it becomes null if
            // DataContext is later set to another type.
            ViewModel = new HelpWindowVM();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            Browser.Navigating += Browser_Navigating;
        }

        public HelpWindowVM ViewModel
        {
            get { return DataContext as HelpWindowVM; }
            private set { DataContext = value; }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every Html assignment reloads the page, even if the string is unchanged, because the
            // view model's setter always raises the notification.
            if (e.PropertyName == "Html")
                Browser.NavigateToString(ViewModel.Html);

            // The hosts show and hide the panel through the view model's IsVisible.
            if (e.PropertyName == "IsVisible")
            {
                if (ViewModel.IsVisible)
                    Show();
                else
                    Hide();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Setting IsVisible to false comes back through ViewModel_PropertyChanged, which calls
            // Hide.
            e.Cancel = true;
            ViewModel.IsVisible = false;
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (ViewModel != null)
            {
                if (e.Uri == null)
                    return;

                // The scheme is lowercased, so "HTTP" and "http" take the same branch.
                string s = (e.Uri.Scheme ?? "").ToLowerInvariant();

                // An "about" link with a path is passed to the view model; the browser itself
                // never follows it.
                if (s == "about")
                {
                    if (!string.IsNullOrEmpty(e.Uri.LocalPath))
                        ViewModel.OnInternalLinkRequest(e.Uri.LocalPath);

                    e.Cancel = true;
                }

                else if (s == "http")
                {
                    s = (e.Uri.LocalPath ?? "").ToLowerInvariant();

                    if (s == "/legal/privacypolicy")
                        Process.Start(ConfigurationManager.GetCooltweakProxy().GetWebPrivacyUrl());

                    else if (s == "/legal/eula")
                        Process.Start(ConfigurationManager.Current.Application.GetEulaFilePath(System.Threading.Thread.CurrentThread.CurrentUICulture));

                    e.Cancel = true;
                }

                else
                    e.Cancel = true;
            }
        }
    }
}
