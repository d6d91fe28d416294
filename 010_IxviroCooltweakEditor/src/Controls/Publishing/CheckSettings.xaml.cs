/*
 * Hosts three browser controls declared in the XAML and lets a CheckSettingsVM drive them through
 * events. Three URL events each navigate one browser, and a visibility event shows or hides all
 * three together. The ViewModel property is where handlers get attached: it detaches them from the
 * previous view model before the DataContext changes, then attaches them to the new one. The
 * constructor turns off script error prompts, context menus, drag and drop and shortcuts on each
 * browser. The Next button hands control back to the view model by calling NextStep.
 */
using System.Windows;
using System.Windows.Controls;

using Ixviro.Core.Utils;


namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// Interaction logic for CheckSettings.xaml
    /// </summary>
    public partial class CheckSettings : UserControl
    {
        #region Properties

        /// <summary>
        /// Reads through DataContext, so it yields null when no context is set or the context is
        /// some other type; the bind, unbind and click methods check for that before using it.
        /// </summary>
        public CheckSettingsVM ViewModel
        {
            get
            {
                return DataContext as CheckSettingsVM;
            }

            set
            {
                // Unbinding has to happen before DataContext is replaced, because UnbindViewModel
                // finds the old view model through this same property; assigning DataContext
                // directly bypasses both the unbind and bind steps.
                UnbindViewModel();
                this.DataContext = value;
                BindViewModel();
            }
        }

        #endregion
        #region Constructors

        public CheckSettings()
        {
            // InitializeComponent creates the browser fields from the XAML, so the browser
            // settings below must come after it.
            InitializeComponent();

            //Set some parameters for web browsers...
            FacebookBrowser.ScriptErrorsSuppressed = true;
            FlickrBrowser.ScriptErrorsSuppressed = true;
            TwitterBrowser.ScriptErrorsSuppressed = true;

            //Disable contet menu
            FacebookBrowser.IsWebBrowserContextMenuEnabled = false;
            FlickrBrowser.IsWebBrowserContextMenuEnabled = false;
            TwitterBrowser.IsWebBrowserContextMenuEnabled = false;

            //Disable drop...
            FacebookBrowser.AllowWebBrowserDrop = false;
            FlickrBrowser.AllowWebBrowserDrop = false;
            TwitterBrowser.AllowWebBrowserDrop = false;

            //Disable shortcuts..
            FacebookBrowser.WebBrowserShortcutsEnabled = false;
            FlickrBrowser.WebBrowserShortcutsEnabled = false;
            TwitterBrowser.WebBrowserShortcutsEnabled = false;
        }

        #endregion
        #region Gui methods

        private void UnbindViewModel()
        {
            if (ViewModel == null)
                return;

            //Unbind events...
            ViewModel.FacebookBrowserRequest -= new System.EventHandler<Ixviro.Core.Utils.EventArgs<string>>(ViewModel_FacebookBrowserRequest);
            ViewModel.FlickrBrowserRequest -= new System.EventHandler<Ixviro.Core.Utils.EventArgs<string>>(ViewModel_FlickrBrowserRequest);
            ViewModel.TwitterBrowserRequest -= new System.EventHandler<Ixviro.Core.Utils.EventArgs<string>>(ViewModel_TwitterBrowserRequest);
            // Removal works with a freshly created delegate because delegates compare equal when
            // they share the same target and method.
            ViewModel.ChangeBrowserVisibilityRequest -= new System.EventHandler<Ixviro.Core.Utils.EventArgs<bool>>(ViewModel_ChangeBrowserVisibilityRequest);
        }

        private void BindViewModel()
        {
            if (ViewModel == null)
                return;

            //Bind events...
            ViewModel.FacebookBrowserRequest += new System.EventHandler<Ixviro.Core.Utils.EventArgs<string>>(ViewModel_FacebookBrowserRequest);
            ViewModel.FlickrBrowserRequest += new System.EventHandler<Ixviro.Core.Utils.EventArgs<string>>(ViewModel_FlickrBrowserRequest);
            ViewModel.TwitterBrowserRequest += new System.EventHandler<Ixviro.Core.Utils.EventArgs<string>>(ViewModel_TwitterBrowserRequest);
            ViewModel.ChangeBrowserVisibilityRequest += new System.EventHandler<Ixviro.Core.Utils.EventArgs<bool>>(ViewModel_ChangeBrowserVisibilityRequest);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.NextStep();
        }

        #endregion
        #region View model event handlers

        private void ViewModel_FacebookBrowserRequest(object sender, Ixviro.Core.Utils.EventArgs<string> e)
        {
            FacebookBrowser.Navigate(e.Value);
        }

        private void ViewModel_FlickrBrowserRequest(object sender, Ixviro.Core.Utils.EventArgs<string> e)
        {
            FlickrBrowser.Navigate(e.Value);
        }

        private void ViewModel_TwitterBrowserRequest(object sender, Ixviro.Core.Utils.EventArgs<string> e)
        {
            TwitterBrowser.Navigate(e.Value);
        }

        private void ViewModel_ChangeBrowserVisibilityRequest(object sender, Ixviro.Core.Utils.EventArgs<bool> e)
        {
            // One flag drives all three browsers, so they are always shown or hidden as a group.
            FacebookBrowser.Visible = e.Value;
            FlickrBrowser.Visible = e.Value;
            TwitterBrowser.Visible = e.Value;
        }

        #endregion
    }
}
