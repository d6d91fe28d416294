/*
 * Drives an embedded WinForms WebBrowser that shows the user's online account site. It navigates
 * nothing itself: it raises NavigateRequest, LicenceImportRequest, LicenceDownloadRequest and
 * Error for the host window, which must call OnBrowserNavigated and OnDocumentCompleted from the
 * browser's events. After each load, pages on the same host as CooltweakProxy.WebUserAccountUrl
 * receive the base64 machine name, user name and app signature through a script call. Every frame
 * is then walked recursively to catch licence import and download responses, which are parsed as
 * XML and forwarded. Identity values are computed on first use and cached.
 */
#region usings

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Properties;
using Ixviro.Cooltweak.Editor.Usercontrols;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.IO.Files;
using Ixviro.Core.Utils;
using Ixviro.Media;
using Ixviro.Media.Images;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social.CoolTweak;

#endregion

namespace Ixviro.Cooltweak.Editor.Windows
{
    public class WebAccountWindowVM : BaseVM, INotifyPropertyChanged
    {
        #region events

        /// <summary>
        /// Carries the target URL; with no subscriber the request is simply dropped.
        /// </summary>
        public event EventHandler<EventArgs<string>> NavigateRequest;
        protected void OnNavigateRequest(string url)
        {
            if (NavigateRequest != null)
            {
                NavigateRequest.Invoke(this, new EventArgs<string>(url));
            }
        }

        public event EventHandler<EventArgs<XDocument>> LicenceImportRequest;
        protected void OnLicenceImportRequest(XDocument licence)
        {
            if (LicenceImportRequest != null)
            {
                LicenceImportRequest.Invoke(this, new EventArgs<XDocument>(licence));
            }
        }

        public event EventHandler<EventArgs<XDocument>> LicenceDownloadRequest;
        protected void OnLicenceDownloadRequest(XDocument licence)
        {
            if (LicenceDownloadRequest != null)
            {
                LicenceDownloadRequest.Invoke(this, new EventArgs<XDocument>(licence));
            }
        }

        public event EventHandler<EventArgs<BaseException>> Error;
        /// <summary>
        /// Exceptions that are not BaseException are wrapped so subscribers always receive a
        /// BaseException; nothing is built when there is no subscriber.
        /// </summary>
        protected void OnError(Exception exception)
        {
            if (Error != null)
            {
                BaseException err = exception as BaseException;
                if (err == null)
                {
                    err = new WrappedErrorException("WebAccountWindowVM_00001", "Erreur dans browser intégré lors de la consultation de l'espace en ligne de l'utilisateur", exception);
                }
                Error.Invoke(this, new EventArgs<BaseException>(err));
            }
        }

        #endregion events

        #region private vars

        protected int width = 830;
        protected int height = 500;
        protected string title = "TRAD: Mon espace en ligne";
        #endregion private vars

        #region properties

        public int Width
        {
            get { return width; }
            // Values of 100 or less are clamped to 100: setting 50 stores 100, setting 101 stores
            // 101.
            set { width = (value > 100) ? value : 100; OnPropertyChanged("Width"); }
        }
        public int Height
        {
            get { return height; }
            set { height = (value > 100) ? value : 100; OnPropertyChanged("Height"); }
        }
        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged("Title"); }
        }

        private string userName;
        public string UserName
        {
            get
            {
                // Cached after the first read; a null or empty value set by a derived class is
                // recomputed on the next read.
                if (string.IsNullOrEmpty(userName))
                {
                    // Get "DOMAIN\UserName"
                    userName = Environment.UserDomainName + @"\" + Environment.UserName;
                }
                return userName;
            }
            protected set
            {
                userName = value;
            }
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
            protected set
            {
                machineName = value;
            }
        }

        private XDocument instanceSignature;
        public XDocument InstanceSignature
        {
            get
            {
                // Built once from a new AppSignatureXmlObject and reused for every later script
                // injection.
                if (instanceSignature == null)
                {
                    AppSignatureXmlDocumentObject xAppSignature = new AppSignatureXmlDocumentObject();
                    xAppSignature.SetData(new AppSignatureXmlObject());
                    instanceSignature = xAppSignature.SaveToXmlDocument();
                }
                return instanceSignature;
            }
            protected set
            {
                instanceSignature = value;
            }
        }
        #endregion properties

        #region public methods
        public void GoToStartupPage()
        {
            OnNavigateRequest(CooltweakProxy.WebUserAccountUrl);
        }

        public void OnBrowserNavigated(WebBrowser browser, Uri url)
        {
            // The URL is lowercased before parsing, so the "login.aspx" and "inapp" checks are
            // case-insensitive.
            UrlBuilder source = new UrlBuilder(url.ToString().ToLowerInvariant());

            bool isLoginPage = source.BaseUri.Contains("login.aspx");
            // True when the query has no "inapp" value, whether the key is missing or empty.
            bool isInApp = string.IsNullOrEmpty(source.QueryString["inapp"]);

            // An untagged login page on the account host is reloaded once with inapp=1. The
            // reloaded URL carries the value, so this does not loop.
            if (isLoginPage && isInApp && IsAccountSiteUrl(url))
            {
                source.AddQueryStringItem("inapp", "1");
                OnNavigateRequest(source.Url);
            }
        }

        /// <summary>
        /// Handles the top document first, then walks each direct frame and its sub-frames.
        /// </summary>
        public void OnDocumentCompleted(WebBrowser browser)
        {
            if (browser.Document == null)
            {
                return;
            }

            InvokeDocumentScripts(browser.Document);

            foreach (HtmlWindow window in browser.Document.Window.Frames)
            {
                BrowseAllWindowFramesRecursive(window, OnWindowDocumentCompleted);
            }
        }

        /// <summary>
        /// Returns false only for a null window; BrowseAllWindowFramesRecursive ignores the return
        /// value.
        /// </summary>
        private bool OnWindowDocumentCompleted(HtmlWindow window)
        {
            if (window == null)
            {
                return false;
            }

            if (window.Document != null)
            {
                InvokeDocumentScripts(window.Document);
            }

            string source = window.Url.ToString().ToLowerInvariant();

            // Only frames on the account host whose lowercased URL contains "inapp" anywhere are
            // checked for licence responses.
            if (source.Contains("inapp") && IsAccountSiteUrl(window.Url))
            {
                if (source.Contains(@"import/user/licence.ashx"))
                {
                    // Ok, we have to process this license
                    string data = null;
                    XDocument instanceLicence = null;
                    try
                    {
                        // The outer HTML of the document's first element is taken as the licence
                        // XML; a parse failure is reported through Error and nothing else follows.
                        data = window.Document.All[0].OuterHtml;
                        instanceLicence = XDocument.Parse(data);
                    }
                    catch (Exception x)
                    {
                        WrappedErrorException wex = new WrappedErrorException("WebAccountWindowVM_00002", "Erreur lors du chargement de la licence à importer", x);
                        wex.Data.Add("licence", data);
                        OnError(wex);
                    }
                    if (instanceLicence != null)
                    {
                        // The event is raised before the import, and the import's true or false
                        // result is then passed to the parent frame's InAppLicenceImportStatus
                        // function if the page defines it.
                        OnLicenceImportRequest(instanceLicence);
                        ILicencedApplication licencedApplication = System.Windows.Application.Current as ILicencedApplication;
                        if (licencedApplication != null)
                        {
                            bool isSuccess = licencedApplication.ImportLicence(instanceLicence);

                            if (window.Parent != null && window.Parent.Document != null)
                            {
                                window.Parent.Document.InvokeScript("eval", new object[] { "if(typeof(InAppLicenceImportStatus) == 'function') { InAppLicenceImportStatus(" + isSuccess.ToString().ToLowerInvariant() + ", ''); }" });
                            }
                        }
                    }
                }
                // A separate check rather than an else, so a URL containing both paths runs both
                // branches.
                if (source.Contains(@"download/user/licence.ashx"))
                {
                    // Ok, we have to process this license
                    string data = null;
                    XDocument instanceLicence = null;
                    try
                    {
                        data = window.Document.All[0].OuterHtml;
                        instanceLicence = XDocument.Parse(data);
                    }
                    catch (Exception x)
                    {
                        WrappedErrorException wex = new WrappedErrorException("WebAccountWindowVM_00003", "Erreur lors du chargement de la licence à importer", x);
                        wex.Data.Add("licence", data);
                        OnError(wex);
                    }
                    if (instanceLicence != null)
                    {
                        if (window.Document != null)
                        {
                            // The frame is sent back in its history after the XML is parsed,
                            // before the download event is raised.
                            window.Document.InvokeScript("eval", new object[] { "history.back();" });
                        }

                        OnLicenceDownloadRequest(instanceLicence);
                    }
                }
            }
            return true;
        }

        #endregion public methods

        #region protected methods
        /// <summary>
        /// Pages off the account host are skipped, so the identity data is only sent there; base64
        /// encoding lets the values sit inside single-quoted script literals.
        /// </summary>
        private void InvokeDocumentScripts(HtmlDocument document)
        {
            if (!IsAccountSiteUrl(document.Url))
            {
                return;
            }

            string machineNameBase64 = CryptographyUtils.ToBase64(MachineName);
            string userNameBase64 = CryptographyUtils.ToBase64(UserName);
            string instanceSignatureBase64 = CryptographyUtils.ToBase64(InstanceSignature.ToString(SaveOptions.DisableFormatting));

            // The typeof guard makes the call do nothing on pages that do not define
            // InAppSetFileSignature.
            document.InvokeScript("eval", new object[] { "if(typeof(InAppSetFileSignature) == 'function') { InAppSetFileSignature('" + machineNameBase64 + "', '" + userNameBase64 + "', '" + instanceSignatureBase64 + "'); }" });
        }

        /// <summary>
        /// Compares only the host, ignoring case; scheme and port are not checked. A null or
        /// relative URL, or an account URL that does not parse, gives false.
        /// </summary>
        private static bool IsAccountSiteUrl(Uri url)
        {
            Uri accountUri;
            return url != null
                && url.IsAbsoluteUri
                && Uri.TryCreate(CooltweakProxy.WebUserAccountUrl, UriKind.Absolute, out accountUri)
                && string.Equals(url.Host, accountUri.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Depth-first in pre-order: the callback runs on a window before any of its child frames.
        /// </summary>
        private void BrowseAllWindowFramesRecursive(HtmlWindow window, Func<HtmlWindow, bool> callback)
        {
            if (window == null)
            {
                return;
            }

            callback.Invoke(window);

            if (window.Frames != null)
            {
                foreach (HtmlWindow child in window.Frames)
                {
                    BrowseAllWindowFramesRecursive(child, callback);
                }
            }
        }


        #endregion protected methods
    }
}
