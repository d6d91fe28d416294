/*
 * Shows a web account page in an embedded WinForms browser and connects it to a WebAccountWindowVM
 * view model. The view model raises events asking the window to navigate, save a licence document
 * or report an error. The window answers by driving the browser, showing a save dialog, or tracing
 * through ErrorManager. In the other direction, the browser's navigated and document-completed
 * events are passed on to the view model. Handlers are attached and removed through the ViewModel
 * property, so the view model must be assigned through that property, not by setting DataContext
 * directly.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ixviro.Core;
using Ixviro.Core.Utils;
using System.Windows.Interactivity;
using Ixviro.Media;
using Ixviro.Wpf;
using Ixviro.Core.Exceptions;
using System.Runtime.InteropServices.ComTypes;
using Ixviro.Core.Data;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Messaging;
using System.Windows.Forms;
using Ixviro.Cooltweak.Configuration;
using System.IO;


namespace Ixviro.Cooltweak.UI.Windows
{
    /// <summary>
    /// Logique d'interaction pour WebAccountWindow.xaml
    /// </summary>
    public partial class WebAccountWindow : Window
    {
        #region ActiveX Browser

        protected SHDocVw.WebBrowser_V1 ActiveXBrowserInstance { get; set; }

        #endregion

        #region Viewmodel bindings

        public WebAccountWindowVM ViewModel
        {
            get { return DataContext as WebAccountWindowVM; }
            // Unsubscribes from the old view model before DataContext changes and subscribes to
            // the new one afterwards. Each view model therefore holds exactly one set of handlers,
            // and a replaced one stops calling into this window; assigning null just detaches.
            private set
            {
                if (ViewModel != null)
                    UnbindViewmodel();
                DataContext = value;
                if(ViewModel != null)
                    BindViewmodel();
            }
        }

    
        private void BindViewmodel()
        {
            ViewModel.NavigateRequest += ViewModel_NavigateRequest;
            ViewModel.LicenceImportRequest += ViewModel_LicenceImportRequest;
            ViewModel.LicenceDownloadRequest += ViewModel_LicenceDownloadRequest;
            ViewModel.Error += ViewModel_Error;
        }

        private void UnbindViewmodel()
        {
            ViewModel.NavigateRequest -= ViewModel_NavigateRequest;
            ViewModel.LicenceImportRequest -= ViewModel_LicenceImportRequest;
            ViewModel.LicenceDownloadRequest -= ViewModel_LicenceDownloadRequest;
            ViewModel.Error -= ViewModel_Error;
        }

        private void ViewModel_NavigateRequest(object sender, EventArgs<string> e)
        {
            if (e != null)
            {
                if (!string.IsNullOrEmpty(e.Value))
                {
                    // With version 1.2, for example, the result is "User-Agent: Cooltweak/1.2", a
                    // newline, the signature header carrying the base64 of the unindented
                    // signature XML, and then two newlines.
                    var builder = new StringBuilder();
                    // The signature line below starts with the CRLF that ends this one.
                    builder.AppendFormat("User-Agent: {0}/{1}", "Cooltweak", Ixviro.Cooltweak.Configuration.ConfigurationManager.GetActualApplicationVersion());
                    builder.AppendFormat("{0}X-Unlocker-Instance-Signature: {1}{0}{0}", Environment.NewLine, CryptographyUtils.ToBase64(ViewModel.InstanceSignature.ToString(System.Xml.Linq.SaveOptions.DisableFormatting)), Environment.NewLine);
                    // The null target frame and null post data make this a plain GET in the
                    // embedded browser, with the built string sent as additional request headers.
                    Browser.Navigate(e.Value, null, null, builder.ToString());
                }
            }
            return;
        }

        private void ViewModel_LicenceImportRequest(object sender, EventArgs<System.Xml.Linq.XDocument> e)
        {
            // Nothing to do here: right after this event the view model hands the document to the
            // application's ImportLicence (the configuration's licence import, whose check decides).
        }

        private void ViewModel_LicenceDownloadRequest(object sender, EventArgs<XDocument> e)
        {
            if (e != null)
            {
                if (e.Value != null)
                {
                    // The default file name, the filter and the appended extension all come from
                    // the same configured licence extension, so saved files match the filter shown
                    // in the dialog.
                    var dialog = new SaveFileDialog();
                    dialog.AddExtension = true;
                    dialog.CheckPathExists = true;
                    dialog.DefaultExt = InstallSettings.DefaultLicenceFileExtension;
                    dialog.FileName = "unlocked."+InstallSettings.DefaultLicenceFileExtension;
                    dialog.Filter = "Cooltweak licence files (*."+InstallSettings.DefaultLicenceFileExtension+")|*." + InstallSettings.DefaultLicenceFileExtension;
                    dialog.InitialDirectory = ConfigurationManager.Current.User.Preferences.LicenceDirectory;
                    dialog.OverwritePrompt = true;
                    dialog.Title = "Save licence as...";
                    dialog.ValidateNames = true;
                    if (dialog.ShowDialog(this as System.Windows.Forms.IWin32Window) == System.Windows.Forms.DialogResult.OK)
                    {
                        // An OK result with an empty name writes nothing and leaves the browser on
                        // its current page.
                        if (string.IsNullOrEmpty(dialog.FileName))
                            return;
                        try
                        {
                            // FileMode.Create truncates an existing file; the dialog's overwrite
                            // prompt is the only confirmation before that happens.
                            using (var stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                                e.Value.Save(stream);
                            // Only reached after a successful save, so the browser stays on the
                            // download page if writing fails.
                            Browser.GoBack();
                        }
                        catch (Exception x)
                        {
                            var error = new WrappedErrorException("A licence with the same name already exists, please change the name and try again", "An error occured while trying to export the licence to disk", x);
                            // Records the chosen path on the wrapped error so the trace shows
                            // which file failed.
                            error.Data.Add("Filepath", dialog.FileName);
                            ErrorManager.TraceErrorAsync(error, ErrorGravities.Moderate);
                        }
                    }
                }
            }
            return;
        }

    

        /// <summary>
        /// Unlike the other handlers, this one does not check e for null before reading its value.
        /// </summary>
        private void ViewModel_Error(object sender, EventArgs<Ixviro.Core.Exceptions.BaseException> e)
        {
            ErrorManager.TraceErrorAsync(e.Value, ErrorGravities.Moderate);
        }

    
        #endregion

        #region Overrides

        protected void ActiveXBrowserInstance_BeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel)
        {
        }

        #endregion

        public WebAccountWindow()
        {
            // Browser is created by InitializeComponent, so the view model and browser settings
            // can only be applied after it.
            InitializeComponent();
            ViewModel = new WebAccountWindowVM();
            // Suppresses script error dialogs and turns off browser shortcuts, the context menu
            // and drag-and-drop onto the page.
            Browser.ScriptErrorsSuppressed = true;
            Browser.WebBrowserShortcutsEnabled = false;
            Browser.IsWebBrowserContextMenuEnabled = false;
            Browser.AllowWebBrowserDrop = false;
        }

        private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // The null checks let browser events that arrive while no view model is set pass
            // without effect.
            if (ViewModel != null)
                ViewModel.OnBrowserNavigated(Browser, e.Url);
        }

        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.OnDocumentCompleted(Browser);

        }

        /// <summary>
        /// Stops loading after a failed navigation, but only while a view model is attached.
        /// </summary>
        private void Browser_NavigateError(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel)
        {
            if (ViewModel == null)
                return;
            Browser.Stop();
        }

       

        private void ActiveXBrowserInstance_NewWindow(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Processed)
        {
            // Marking the request as processed keeps the new window from opening, and the URL
            // loads in the embedded browser instead.
            Processed = true;
            Browser.Navigate(URL);
        }

    }
}
