/*
 * Drives an embedded browser through a web account site to fetch a machine licence and hand it to
 * the host. The view calls GoToStartupPage or GoToLicencePage, which raise NavigateRequest, and
 * passes the browser's navigated and document-completed notifications to OnBrowserNavigated and
 * OnDocumentCompleted. The top document and each frame document get the Base64-encoded machine
 * name, user name and app signature through a page script. Frames on the account site under
 * machinelicence/import or machinelicence/download have their content parsed as XML and raised as
 * licence events. An import is also applied to the running application when it supports licences,
 * and parse failures go out through the Error event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Ixviro.Cooltweak;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class WebAccountWindowVM : Ixviro.Wpf.ViewModels.BaseVM, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised with the URL the hosting browser should load; the view model never navigates by
        /// itself.
        /// </summary>
        public event EventHandler<EventArgs<string>> NavigateRequest;

        protected void OnNavigateRequest(string url)
        {
            NavigateRequest?.Invoke(this, new EventArgs<string>(url));
        }

        public event EventHandler<EventArgs<XDocument>> LicenceImportRequest;

        protected void OnLicenceImportRequest(XDocument licence)
        {
            LicenceImportRequest?.Invoke(this, new EventArgs<XDocument>(licence));
        }

        public event EventHandler<EventArgs<XDocument>> LicenceDownloadRequest;

        protected void OnLicenceDownloadRequest(XDocument licence)
        {
            LicenceDownloadRequest?.Invoke(this, new EventArgs<XDocument>(licence));
        }

        public event EventHandler<EventArgs<BaseException>> Error;

        /// <summary>
        /// With no Error subscriber the exception is dropped without being wrapped. Exceptions that
        /// are not already a BaseException are wrapped so that handlers always get the
        /// BaseException type.
        /// </summary>
        protected void OnError(Exception exception)
        {
            if (Error == null)
            {
                return;
            }

            BaseException baseException = exception as BaseException ?? new WrappedErrorException("Unknown Error", "An unknwon error has been occurred", exception);

            Error.Invoke(this, new EventArgs<BaseException>(baseException));
        }
        #endregion

        #region Properties

        protected int width = 830;
        public int Width
        {
            get { return width; }
            set
            {
                // Values of 100 or less are raised to 100. For example, 50 becomes 100 and 101
                // stays 101.
                width = value > 100 ? value : 100;
                OnPropertyChanged("Width");
            }
        }

        protected int height = 500;
        public int Height
        {
            get { return height; }
            set
            {
                height = value > 100 ? value : 100;
                OnPropertyChanged("Height");
            }
        }

        protected string title = "WozMuCrypt";
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        private string userName;
        public string UserName
        {
            get
            {
                if (string.IsNullOrEmpty(userName))
                {
                    userName = Environment.UserDomainName + "\\" + Environment.UserName;
                }

                return userName;
            }
            protected set { userName = value; }
        }

        private string machineName;
        public string MachineName
        {
            get
            {
                if (string.IsNullOrEmpty(machineName))
                {
                    machineName = Environment.MachineName;
                }

                return machineName;
            }
            protected set { machineName = value; }
        }


        private XDocument instanceSignature;

        public XDocument InstanceSignature
        {
            get
            {
                // The signature document is built once, on first read, and the same XDocument is
                // reused by every later script call.
                if (instanceSignature == null)
                {
                    AppSignatureXmlDocumentObject documentObject = new AppSignatureXmlDocumentObject();
                    documentObject.SetData(new AppSignatureXmlObject());
                    instanceSignature = documentObject.SaveToXmlDocument();
                }

                return instanceSignature;
            }
            protected set { instanceSignature = value; }
        }
        #endregion



        #region Internal
        public void GoToStartupPage()
        {
            OnNavigateRequest(Cooltweak.Web.CooltweakProxy.WebUserAccountUrl);
        }

        /// <summary>
        /// The account site's page that gets this machine's licence (see OnBrowserNavigated).
        /// </summary>
        public void GoToLicencePage()
        {
            // The trailing slash of the base URL is trimmed so that the joined path has exactly
            // one separator.
            OnNavigateRequest(Cooltweak.Web.CooltweakProxy.WebUserAccountUrl.TrimEnd('/') + "/machinelicence/getkey");
        }

        public void OnBrowserNavigated(System.Windows.Forms.WebBrowser browser, Uri url)
        {
            // The whole URL is lower-cased, including query values, before the path and query are
            // inspected.
            UrlBuilder urlBuilder = new UrlBuilder(url.ToString().ToLowerInvariant());

            if (urlBuilder.BaseUri.Contains("machinelicence/getkey") && IsAccountSiteUrl(url))
            {
                // The request item is added only when it is missing or empty. The re-navigation
                // already carries it, so that later Navigated call is not rewritten again.
                if (string.IsNullOrEmpty(urlBuilder.QueryString["request"]))
                {
                    urlBuilder.AddQueryStringItem("request", "download_start");
                    OnNavigateRequest(urlBuilder.Url);
                }
            }
        }

        public void OnDocumentCompleted(System.Windows.Forms.WebBrowser browser)
        {
            if (browser.Document == null)
            {
                return;
            }

            // The top-level document only gets the background values. Licence handling runs solely
            // for frames, which are visited below with their nested frames.
            InvokeDocumentScripts(browser.Document);

            foreach (System.Windows.Forms.HtmlWindow window in browser.Document.Window.Frames)
            {
                BrowseAllWindowFramesRecursive(window, OnWindowDocumentCompleted);
            }
        }

        private bool OnWindowDocumentCompleted(System.Windows.Forms.HtmlWindow window)
        {
            if (window == null)
            {
                return false;
            }

            if (window.Document != null)
            {
                InvokeDocumentScripts(window.Document);
            }

            // Both the path checks and the host check below must pass before any licence content
            // is read. Other frames only get the script call above.
            string url = window.Url.ToString().ToLowerInvariant();

            if (!url.Contains("machinelicence/"))
            {
                return true;
            }

            if (!IsAccountSiteUrl(window.Url))
            {
                return true;
            }

            string licenceDocumentString = null;

            // The import and download checks are separate ifs, not else-if, so a URL containing
            // both paths runs both branches.
            if (url.Contains("machinelicence/import"))
            {
                XDocument licenceDocument = null;

                try
                {
                    // The frame's first element is expected to be the XML licence itself. Its
                    // outer HTML is parsed, and any failure, including an empty document, is
                    // reported with the raw string attached.
                    licenceDocumentString = window.Document.All[0].OuterHtml;
                    licenceDocument = XDocument.Parse(licenceDocumentString);
                }
                catch (Exception exception)
                {
                    WrappedErrorException wrappedException = new WrappedErrorException("Invalid Licence", "The licence document could not be read", exception);
                    wrappedException.Data.Add("DocumentString", licenceDocumentString);
                    OnError(wrappedException);
                }

                if (licenceDocument != null)
                {
                    OnLicenceImportRequest(licenceDocument);

                    // The import event is raised even when the application cannot import licences.
                    // The parent page is told the outcome only when an import was actually
                    // attempted.
                    ILicencedApplication application = Application.Current as ILicencedApplication;

                    if (application != null)
                    {
                        bool imported = application.ImportLicence(licenceDocument);

                        if (window.Parent != null && window.Parent.Document != null)
                        {
                            // The argument embeds the result, giving
                            // document_true_download_imported or document_false_download_imported.
                            window.Parent.Document.InvokeScript("updateOnBrowserLicenceDownloadComplete", new object[] { "document_" + imported.ToString().ToLowerInvariant() + "_download_imported" });
                        }
                    }
                }
            }

            if (url.Contains("machinelicence/download"))
            {
                string downloadDocumentString = null;
                XDocument downloadDocument = null;

                try
                {
                    downloadDocumentString = window.Document.All[0].OuterHtml;
                    downloadDocument = XDocument.Parse(downloadDocumentString);
                }
                catch (Exception exception)
                {
                    WrappedErrorException wrappedException = new WrappedErrorException("Invalid Licence", "The licence document could not be read", exception);
                    wrappedException.Data.Add("DocumentString", downloadDocumentString);
                    OnError(wrappedException);
                }

                if (downloadDocument != null)
                {
                    // The page text is updated before the download event is raised, so handlers
                    // run after the page shows completion.
                    if (window.Document != null)
                    {
                        window.Document.InvokeScript("updateDownloadWindowText", new object[] { "Licence has been completed." });
                    }

                    OnLicenceDownloadRequest(downloadDocument);
                }
            }

            return true;
        }

        private void InvokeDocumentScripts(System.Windows.Forms.HtmlDocument document)
        {
            // Reading the properties here fills their lazy values on first use. Each value is
            // Base64-encoded before joining.
            string machineName = CryptographyUtils.ToBase64(this.MachineName);
            string userName = CryptographyUtils.ToBase64(this.UserName);

            // The signature is serialized without indentation or line breaks before encoding.
            string instanceSignature = CryptographyUtils.ToBase64(this.InstanceSignature.ToString(SaveOptions.DisableFormatting));

            // All values go to the page in one string, separated by fixed literal markers in the
            // order machine, user, signature.
            document.InvokeScript("setBackgroundValues", new object[]
                                                         {
                                                             string.Concat("document_BackgroundWindow_", 
                                                                machineName, 
                                                                "_Frame_", 
                                                                userName, 
                                                                "_Content_", 
                                                                instanceSignature, 
                                                                "_body_visible")
                                                         });
        }
        private static bool IsAccountSiteUrl(Uri url)
        {
            Uri accountUrl;

            // False when the URL is missing or relative, or when the configured account URL cannot
            // be parsed as absolute.
            if (url == null || !url.IsAbsoluteUri || !Uri.TryCreate(Cooltweak.Web.CooltweakProxy.WebUserAccountUrl, UriKind.Absolute, out accountUrl))
            {
                return false;
            }

            bool isWebScheme = string.Equals(url.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                               || string.Equals(url.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);

            // Only http or https URLs whose host matches the account site's host, ignoring case,
            // are accepted. Port and path are not compared.
            return isWebScheme && string.Equals(url.Host, accountUrl.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Visits depth-first, calling the callback on a window before its child frames. The
        /// callback's return value is not used to stop the walk.
        /// </summary>
        private void BrowseAllWindowFramesRecursive(System.Windows.Forms.HtmlWindow window, Func<System.Windows.Forms.HtmlWindow, bool> callback)
        {
            if (window == null)
            {
                return;
            }

            callback(window);

            if (window.Frames == null)
            {
                return;
            }

            foreach (System.Windows.Forms.HtmlWindow childFrame in window.Frames)
            {
                BrowseAllWindowFramesRecursive(childFrame, callback);
            }
        }

        #endregion


        #region Implementation of INotifyPropertyChanged 

        /// <summary>
        /// Handlers added through the interface are forwarded to the base class's PropertyChanged
        /// event.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #endregion
    }
}
