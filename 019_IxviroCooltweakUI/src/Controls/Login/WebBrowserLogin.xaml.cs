/*
 * Hosts a Windows Forms web browser inside a WPF login control and drives a sign-in flow through
 * the WebBrowserLoginVM held in DataContext. A StartRequest event from the view model resets the
 * flow and loads the startup page. Each navigation is then screened in the ActiveX before-navigate
 * handler (block, open externally or redirect) while the control hides itself. The navigated and
 * document-completed handlers then report progress and authentication-form state back to the view
 * model. WinInetHelper sets WinInet options for the process through InternetSetOption.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf;
using SHDocVw;

namespace Ixviro.Cooltweak.UI.Controls.Login
{
    public partial class WebBrowserLogin : UserControl
    {
        #region members

        /// <summary>
        /// A System.Timers.Timer, so its Elapsed event runs off the UI thread; every use is guarded
        /// by a null check.
        /// </summary>
        private System.Timers.Timer NavigationTimer;
        /// <summary>
        /// Set once the view model's CheckUrl recognises a page, and cleared on each new request.
        /// Only after that does DocumentCompleted evaluate the authentication form instead of just
        /// reporting loaded.
        /// </summary>
        private bool isAuthenticationDone = false;

        #endregion

        #region properties

        protected SHDocVw.WebBrowser_V1 ActiveXBrowserInstance { get; set; }
        /// <summary>
        /// The setter detaches the StartRequest handler from the old view model before DataContext
        /// changes and attaches it to the new one, so a replaced view model stops driving this
        /// control.
        /// </summary>
        public WebBrowserLoginVM ViewModel { get { return DataContext as WebBrowserLoginVM; } set { if (ViewModel != null) UnbindViewmodel(); DataContext = value; if (ViewModel != null) BindViewmodel(); } }
        /// <summary>
        /// Lets DocumentCompleted reload the startup URL exactly once after authentication is
        /// detected; StartRequest sets it back to true.
        /// </summary>
        private bool isFirstLoading = true;

        #endregion


        #region ctor

        public WebBrowserLogin()
        {
            InitializeComponent();

            // Turns off script error dialogs, the context menu, drag-and-drop and browser
            // shortcuts, so the user can only interact with the page content.
            Browser.ScriptErrorsSuppressed = true;
            Browser.IsWebBrowserContextMenuEnabled = false;
            Browser.AllowWebBrowserDrop = false;
            Browser.WebBrowserShortcutsEnabled = false;

            // Runs on every construction and sets a process-wide WinInet option, not one tied to
            // this control.
            WinInetHelper.SupressCookiePersist();
        }

        #endregion

        private void BindViewmodel()
        {
            ViewModel.StartRequest += ViewModel_StartRequest;
        }

        private void UnbindViewmodel()
        {
            ViewModel.StartRequest -= ViewModel_StartRequest;
        }

        void ViewModel_StartRequest(object sender, EventArgs e)
        {
            Tracer.Dbg("Start navigating");

            if (string.IsNullOrEmpty(ViewModel.LogoutUrl) == false)
            {
                // The logout page is requested before the startup URL further down, so a previous
                // session is ended before a new sign-in begins.
                Browser.Navigate(ViewModel.LogoutUrl, "_self", new byte[0], null);
            }

            // Resets the flow state so the next pages are treated as a fresh login, and tells the
            // view model no saved account is available yet.
            isAuthenticationDone = false;
            ViewModel.OnSavedAccountAvailabilityChange(false);
            isFirstLoading = true;

            if (ViewModel == null) return;

            Browser.Navigate(ViewModel.StartupUrl);
        }

        #region ActiveX event handlers

        //----------------------

        protected void ActiveXBrowserInstance_BeforeNavigate(string URL, int Flags, string TargetFrameName,
                                                             ref object PostData, string Headers, ref bool Cancel)
        {
            Tracer.Dbg("In navigation: " + URL);

            string redirectUrl;

            if (ViewModel != null)
            {
                // Credentials are checked on every outgoing navigation, before any of the URL
                // rules below.
                ViewModel.CheckCredentials(Browser);

                // Rules are applied in order: blocked, then new window, then redirect. A URL
                // matching an earlier rule never reaches the later ones.
                if (ViewModel.IsBlockedUrl(URL))
                {
                    Tracer.Dbg("Navigation cancelled. " + URL);
                    Cancel = true;
                    return;
                }

                if (ViewModel.IsNewWindowUrl(URL))
                {
                    Tracer.Dbg("Got a new window request : " + URL);
                    Cancel = true;
                    FireDesktopBrowser(URL);
                    return;
                }

                redirectUrl = ViewModel.GetRedirectUrl(URL);

                if (string.IsNullOrEmpty(redirectUrl) == false)
                {
                    Tracer.Dbg("Navigation redirected : " + redirectUrl);
                    // The current navigation is cancelled and replaced by the redirect target.
                    // That target passes through this handler again and is screened the same way.
                    Cancel = true;

                    Browser.Navigate(redirectUrl);
                    return;
                }

                // Hidden while loading and shown again in DocumentCompleted, so half-rendered
                // pages are not displayed.
                Visibility = Visibility.Hidden;

                ViewModel.OnLoading(Translator.GetString("LoadingFormMessage"));
            }

            // The timer runs from here until Navigated, NavigateError or its own Elapsed handler
            // stops it.
            if (NavigationTimer != null)
            {
                NavigationTimer.Enabled = true;
                NavigationTimer.Start();
            }
        }

        private void Browser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            bool? isFormVisible;

            Tracer.Dbg("Navigated to this URL: " + e.Url);

            if (NavigationTimer != null)
            {
                NavigationTimer.Stop();
            }

            if (ViewModel == null) return;

            // A false result ends handling here, so the URL check below is skipped for that page.
            if (ViewModel.OnBrowserNavigated(Browser) == false)
            {
                Tracer.Dbg("Navigation not handled.");
                return;
            }

            // A non-null result, whether true or false, marks the authentication stage as reached.
            // A null result leaves the flag unchanged.
            isFormVisible = ViewModel.CheckUrl(e.Url.ToString());
            if (isFormVisible.HasValue)
            {
                isAuthenticationDone = true;
                Tracer.Dbg("Authentication form found : " + isFormVisible.Value);
            }
        }

        private void Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            Tracer.Dbg("Completed to this URL : " + e.Url);

            Visibility = Visibility.Visible;

            if (ViewModel == null) return;

            if (isAuthenticationDone == false)
            {
                ViewModel.OnLoaded();
                return;
            }

            // The form state read from the loaded page is stored on the view model and also
            // reported as saved-account availability.
            ViewModel.IsAuthenticationFormVisible = ViewModel.IsAuthenticationFormEnabled(Browser);

            Tracer.Dbg("Authentication form visibility : " + ViewModel.IsAuthenticationFormVisible);

            ViewModel.OnSavedAccountAvailabilityChange(ViewModel.IsAuthenticationFormVisible);

            if (isFirstLoading)
            {
                isFirstLoading = false;
                Browser.Navigate(ViewModel.StartupUrl);
                return;
            }

            if (ViewModel.OnBrowserDocumentLoaded(Browser))
            {
                return;
            }

        }

        private void FireDesktopBrowser(string currentUrl)
        {
            System.Diagnostics.Process.Start(currentUrl);
        }

        private void browser_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
        {
            Tracer.Dbg("Something got wrong while navigating : " + URL + " " + StatusCode);

            // Errors for blocked URLs are ignored, because those navigations were cancelled on
            // purpose. Appending String.Empty turns the boxed URL into a string and a null into an
            // empty string.
            if (ViewModel == null || ViewModel.IsBlockedUrl(URL + String.Empty))
            {
                return;
            }

            if (NavigationTimer != null)
            {
                NavigationTimer.Stop();
            }

            Browser.Stop();

            string redirectUrl = null;

            try
            {
                // The boxed status code is cast to the enum. If that cast throws, the catch asks
                // again with Undefined, so the view model is still consulted.
                redirectUrl = ViewModel.OnErrorRedirectUrl(URL + String.Empty, (WebBrowserLoginVM.WinInetErrors)StatusCode);
            }
            catch
            {
                redirectUrl = ViewModel.OnErrorRedirectUrl(URL + String.Empty, WebBrowserLoginVM.WinInetErrors.Undefined);
            }
            
            // With no redirect target, the raw status code is passed on as text.
            if (string.IsNullOrEmpty(redirectUrl) == false)
            {
                Browser.Navigate(redirectUrl);
                return;
            }
            else
            {
                ViewModel.NotifyHttpError(StatusCode + String.Empty);
            }
        }

        void ActiveXBrowserInstance_NewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Processed)
        {
            // Marking the request processed stops a separate window from opening, and the URL is
            // loaded in this control instead.
            Processed = true;
            Browser.Navigate(URL);
        }

        #endregion

        #region

        private void NavigationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Tracer.Dbg("Navigation Timer elapsed. Going to stop navigation.");
            NavigationTimer.Stop();

            // Browser and view model calls are marshalled onto the UI thread, because the timer
            // fires on a thread-pool thread.
            Dispatcher.BeginInvoke((Action)delegate
            {
                Browser.Stop();
                ViewModel.NotifyHttpError("Timeout!");
            });
        }

        #endregion

    }

    public static class WinInetHelper
    {
        #region constants

        private const Int32 INTERNET_OPTION_END_BROWSER_SESSION = 0X2A;
        private const Int32 INTERNET_OPTION_SUPPRESS_BEHAVIOR = 0X51;

        #endregion

        /// <summary>
        /// Calls the WinInet InternetSetOption export; the handle argument passed below is always
        /// 0, so each option applies to the process rather than to a single connection.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll",EntryPoint = "InternetSetOption",CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern Boolean InternetSetOption(Int32 hInternet, Int32 dwOption, IntPtr lpBuffer, Int32 dwBufferLength);


        public static Boolean SupressCookiePersist()
        {
            return SetOption(INTERNET_OPTION_SUPPRESS_BEHAVIOR, 3);
        }

        public static Boolean EndBrowserSession()
        {
            return SetOption(INTERNET_OPTION_END_BROWSER_SESSION, null);
        }

        /// <summary>
        /// When a value is supplied, it is written into a four-byte unmanaged buffer whose pointer
        /// and length are passed to WinInet. A null value sends a zero pointer and zero length.
        /// </summary>
        private static Boolean SetOption(Int32 settingCode, Nullable<Int32> option)
        {
            Int32 bufferLength;
            IntPtr optionPtr = IntPtr.Zero;

            bufferLength = 0;
            if (option.HasValue)
            {
                bufferLength = sizeof(Int32);
                optionPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(bufferLength);
                System.Runtime.InteropServices.Marshal.WriteInt32(optionPtr, option.Value);
            }

            Boolean success = InternetSetOption(0, settingCode, optionPtr, bufferLength);


            // The buffer is freed whatever the call returns. No try/finally protects it if the
            // call itself throws.
            if (optionPtr != IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(optionPtr);

            return success;
        }
    }
}
