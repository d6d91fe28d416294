/*
 * Hosts a Windows Forms web browser for a sign-in page and reports its progress to
 * WebBrowserLoginVM. A start request loads the logout URL if one is set, otherwise the startup
 * URL. The first page that completes runs a cookie-clearing script and reloads the startup URL.
 * Before each navigation the view model may block the URL, open it externally or redirect it;
 * otherwise the control hides until the page completes. Once CheckUrl recognizes a navigated URL,
 * authentication is marked done and later page loads are ignored.
 */
namespace Ixviro.Cooltweak.Editor.Controls.Login
{
    using System;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Ixviro.Cooltweak.Configuration;

    /// <summary>
    /// Logique d'interaction pour WebBrowserLogin.xaml
    /// </summary>
    public partial class WebBrowserLogin : UserControl {
        protected SHDocVw.WebBrowser_V1 ActiveXBrowserInstance { get; set; }
        private Timer NavigationTimer;

        /// <summary>
        /// Unbind runs against the old model while it is still the DataContext, and Bind runs
        /// against the new one after the swap.
        /// </summary>
        public WebBrowserLoginVM ViewModel {
            get { return this.DataContext as WebBrowserLoginVM; }
            set {
                if (ViewModel != null) {
                    UnbindViewmodel();
                }

                this.DataContext = value;

                if (ViewModel != null) {
                    BindViewmodel();
                }
            }
        }

        /// <summary>
        /// isFirstLoading makes the next completed page run the cookie script. isAuthenticationDone
        /// stops page handling once CheckUrl has recognized a URL.
        /// </summary>
        private bool isFirstLoading = true;
        private bool isAuthenticationDone;

        public WebBrowserLogin() {
            InitializeComponent();

            Browser.ScriptErrorsSuppressed = true;

            Browser.ScriptErrorsSuppressed = true;
            Browser.IsWebBrowserContextMenuEnabled = false;
            Browser.AllowWebBrowserDrop = false;
            Browser.WebBrowserShortcutsEnabled = false;
        }

        private void ViewModel_StartRequest(object sender, EventArgs e) {
            if (ViewModel == null)
                return;

            // Suppression des données de navigation
            // Si il n'a pas d'URL de déconnexion, on passe par la méthode de suppression
            // de A à Z des cookies
            isFirstLoading = true;
            // Resets both flags and tells the view model that no saved account is available until
            // the sign-in form is detected again.
            isAuthenticationDone = false;
            ViewModel.OnSavedAccountAvailabilityChange(false);
            if (!string.IsNullOrEmpty(ViewModel.LogoutUrl)) {
                // Either way, the first page that completes triggers the cookie script and a
                // reload of StartupUrl.
                Browser.Navigate(ViewModel.LogoutUrl, "_SELF", new byte[0], null);
            } else {
                Browser.Navigate(ViewModel.StartupUrl);
            }
        }

        #region Web Flow

        #region Browser events

        protected void ActiveXBrowserInstance_BeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel) {
            if (ViewModel != null) {
                // Credentials are checked before every navigation, including the ones cancelled
                // below.
                ViewModel.CheckCredentials(Browser);

                // Blocked, new-window and redirected URLs cancel this navigation and return before
                // the control is hidden or the timer starts.
                if (ViewModel.IsBlockedUrl(URL)) {
                    Cancel = true;
                    return;
                }

                if (ViewModel.IsNewWindowUrl(URL)) {
                    Cancel = true;
                    // Hands the URL to the system's default handler, outside this control.
                    System.Diagnostics.Process.Start(URL);
                    return;
                }

                var redirectUrl = ViewModel.GetRedirectUrl(URL);
                if (!string.IsNullOrEmpty(redirectUrl)) {
                    Cancel = true;
                    Browser.Navigate(redirectUrl);
                    return;
                }

                // The control stays hidden while loading. DocumentCompleted shows it again unless
                // authentication is done.
                Visibility = Visibility.Hidden;
                ViewModel.OnLoading(Translator.GetString("Common_PleaseWait"));
            }

            if (NavigationTimer != null) {
                NavigationTimer.Enabled = true;
                NavigationTimer.Start();
            }
        }

        private void Browser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e) {
            if (NavigationTimer != null) {
                NavigationTimer.Stop();
            }

            if (ViewModel != null) {
                // A false result from the view model stops handling of this navigation.
                if (!ViewModel.OnBrowserNavigated(Browser)) {
                    return;
                }

                // A non-null CheckUrl result marks authentication complete. DocumentCompleted then
                // returns at once, so the control stays hidden.
                if (ViewModel.CheckUrl(e.Url.ToString()) != null) {
                    isAuthenticationDone = true;
                }
            }
        }

        private void Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e) {
            if (isAuthenticationDone) {
                return;
            }

            if (ViewModel != null) {
                ViewModel.OnLoaded();
            }
            
            Visibility = Visibility.Visible;

            if (ViewModel != null && !ViewModel.OnBrowserDocumentLoaded(Browser)) {
                return;
            }

            // Première visite : nouvelle URL de navigation sans cookies, mais dont le retour
            // provoque un nouvel appel à la méthode courante, il faut donc patienter
            if (isFirstLoading && Browser.Document != null) {
                // The script expires each cookie that document.cookie exposes on the loaded page
                // by setting it empty with an expiry 1e11 ms in the past.
                Browser.Document.InvokeScript("eval", new object[] { "function CoolTweakClearCookies() { var a=document.cookie.split(\";\");for(var b=0;b<a.length;b++){var c=a[b];var d=c.indexOf(\"=\");var e=d>-1?c.substr(0,d):c;document.cookie=e+\"=;expires=\" + new Date((new Date()).getTime()-1e11).toGMTString(); }} CoolTweakClearCookies();" });
                isFirstLoading = false;
                Browser.Navigate(ViewModel.StartupUrl);
            } else {
                if (ViewModel != null) {
                    // The same form-visibility result also decides whether a saved account can be
                    // offered.
                    ViewModel.IsAuthenticationFormVisible = ViewModel.IsAuthenticationFormEnabled(Browser);
                    ViewModel.OnSavedAccountAvailabilityChange(ViewModel.IsAuthenticationFormVisible);
                }
            }
        }

        private void browser_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel) {
            if (ViewModel == null) {
                return;
            }

            // string.Concat turns the COM object into a string, giving an empty string for null.
            // Errors on blocked URLs are not reported.
            if (ViewModel.IsBlockedUrl(string.Concat(URL))) {
                return;
            }

            Browser.Stop();
            ViewModel.NotifyHttpError(string.Concat(StatusCode));
        }

        private void ActiveXBrowserInstance_NewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Processed) {
            // Marking the event processed keeps the popup's URL in this same browser.
            Processed = true;
            Browser.Navigate(URL);
        }

        private void NavigationTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // System.Timers.Timer raises Elapsed on a thread pool thread, so stopping the browser
            // and reporting the timeout are marshalled onto the Dispatcher.
            NavigationTimer.Stop();

            this.Dispatcher.BeginInvoke(new Action(() => {
                Browser.Stop();
                ViewModel.NotifyHttpError("TimeOut");
            }));
        }
        #endregion

        #endregion
    }
}
