/*
 * Hosts a WinForms web browser in a WPF window and links it to a WebAccountWindowVM held as the
 * data context. The view model drives the window through requests. A navigate request becomes a
 * browser navigation carrying version and signature headers, and a licence download request saves
 * the supplied XML document through a save dialog. Browser navigation and document-completed
 * events flow back to the view model. View model errors and save failures go to ErrorManager.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Localization;
using Ixviro.Web.Social;
using System.Windows.Forms;
using Ixviro.Core.Enums;
using Ixviro.Core;
using Ixviro.Cooltweak.Editor.ViewModels;
using System.Xml.Linq;
using System.Text;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// Interaction logic for WebAccountWindow.xaml
    /// </summary>
    public partial class WebAccountWindow : Window
    {
        #region Properties

        protected SHDocVw.WebBrowser_V1 ActiveXBrowserInstance { get; set; }

        /// <summary>
        /// The view model lives only in DataContext, so this getter yields null whenever
        /// DataContext holds another type.
        /// </summary>
        public WebAccountWindowVM ViewModel
        {
            get { return this.DataContext as WebAccountWindowVM; }
            private set
            {
                // UnbindViewmodel runs while DataContext still holds the old view model, because
                // ViewModel reads DataContext. Calling it after the assignment would act on the
                // new value.
                if (this.ViewModel != null)
                {
                    this.UnbindViewmodel();
                }

                this.DataContext = value;

                if (this.ViewModel != null)
                {
                    this.BindViewmodel();
                }
            }
        }

        #endregion

        #region Constructors

        public WebAccountWindow()
        {
            InitializeComponent();

            // Runs after InitializeComponent, which creates the Browser control configured below.
            this.ViewModel = new WebAccountWindowVM();

            // These settings suppress script error dialogs and stop users from reaching pages
            // through keyboard shortcuts, the context menu or dropped files.
            this.Browser.ScriptErrorsSuppressed = true;
            this.Browser.WebBrowserShortcutsEnabled = false;
            this.Browser.IsWebBrowserContextMenuEnabled = false;
            this.Browser.AllowWebBrowserDrop = false;
        }

        #endregion

        #region Methods

        private void ViewModel_NavigateRequest(object sender, EventArgs<string> e)
        {
            // Null arguments or an empty URL are ignored, and no navigation starts.
            if (e == null || string.IsNullOrEmpty(e.Value))
            {
                return;
            }

            StringBuilder headersSb = new StringBuilder();
            // Each header is one "Name: value" line ending with Environment.NewLine, which is the
            // format the additional-headers argument of Navigate takes.
            headersSb.AppendFormat("{0}: {1}{2}", "Ctk-Version", InstallSettings.ProductVersion, Environment.NewLine);
            // The signature XML is serialized without indentation and then Base64-encoded, so the
            // header value has no line breaks.
            headersSb.AppendFormat("{0}: {1}{2}", "Ctk-Signature", CryptographyUtils.ToBase64(this.ViewModel.InstanceSignature.ToString(SaveOptions.DisableFormatting)), Environment.NewLine);

            // A null target frame and null post data load the URL in the current frame with no
            // request body.
            this.Browser.Navigate(e.Value, null, null, headersSb.ToString());
        }

        private void ViewModel_LicenceImportRequest(object sender, EventArgs<System.Xml.Linq.XDocument> e)
        {
        }

        private void ViewModel_LicenceDownloadRequest(object sender, EventArgs<System.Xml.Linq.XDocument> e)
        {
            if (e == null || e.Value == null)
            {
                return;
            }

            // The dialog opens in the user's preferred licence folder and asks before overwriting
            // an existing file.
            var sfd = new SaveFileDialog()
            {
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = "ctl",
                FileName = string.Concat("cooltweak-licence.", InstallSettings.DefaultLicenceFileExtension),
                Filter = string.Concat("CoolTweak licence (*.", InstallSettings.DefaultLicenceFileExtension, ")|*.", InstallSettings.DefaultLicenceFileExtension),
                InitialDirectory = ConfigurationManager.Current.User.Preferences.LicenceDirectory,
                OverwritePrompt = true,
                Title = "TRAD: Enregistrez le fichier de licence",
                ValidateNames = true,
            };
            var dr = sfd.ShowDialog(this as System.Windows.Forms.IWin32Window);

            if (dr == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(sfd.FileName))
            {
                try
                {
                    // FileMode.Create truncates an existing file, so an old licence is fully
                    // replaced.
                    using (var fs = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write))
                    {
                        e.Value.Save(fs);
                    }

                    // The browser goes back to the previous page only after a successful save. On
                    // failure it stays put and the error is traced with the chosen path in Data.
                    this.Browser.GoBack();
                }
                catch (Exception ex)
                {
                    ErrorManager.TraceErrorAsync(new WrappedErrorException("WebAccountWindow_00002", "Erreur lors de l'enregistrement de la licence sur le disque local", ex)
                    {
                        Data =
                        {
                            { "WebAccountWindow.ViewModel_LicenceDownloadRequest.path", sfd.FileName }
                        }
                    }, ErrorGravities.Error);      
                }
            }
        }


        void ViewModel_Error(object sender, EventArgs<BaseException> e)
        {
            // Passes view model errors to ErrorManager at Error gravity without blocking the UI
            // thread on the call.
            ErrorManager.TraceErrorAsync(e.Value, ErrorGravities.Error);
        }

        protected void ActiveXBrowserInstance_BeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel)
        {
        }

        private void Browser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // Passes the browser and the final URL so the view model can react to the page
                // that was reached.
                this.ViewModel.OnBrowserNavigated(this.Browser, e.Url);
            }
        }

        private void Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.OnDocumentCompleted(this.Browser);
            }
        }

        private void Browser_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            // Any navigation error stops further loading of the current page. Cancel is left
            // unchanged.
            this.Browser.Stop();
        }

        private void ActiveXBrowserInstance_NewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Processed)
        {
            // Setting Processed to true stops a separate window from opening, and the requested
            // URL loads in the embedded browser instead.
            Processed = true;
            this.Browser.Navigate(URL);
        }

        #endregion
    }
}
