/*
 * Runs the Flickr login inside an embedded WinForms browser. It names the username and password
 * fields, adds URL patterns to NewWindowUrlList, and submits the form through injected script.
 * Each navigated URL goes through CheckUrl, which watches for the landing page that carries the
 * frob. On success it may request that credentials be saved, then raises AuthenticationDone, whose
 * frob the provider exchanges for a token.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI.Controls.Login;

namespace Ixviro.Cooltweak.UI.Services.Flickr
{
    public class FlickrWebLoginVM : WebBrowserLoginVM
    {
        /// <summary>
        /// Matched as a substring, so any URL containing this text is treated as the landing page.
        /// </summary>
        private static readonly string ServiceSuccessUrl="flickr.com/?";

        public override string LoginFieldClientSelector
        {
            get { return "input_username"; }
        }

        public override string PasswordFieldClientSelector
        {
            get { return "input_password_normal"; }
        }

        public override object AuthenticationTokens
        {
            get { return Frob; }
            // Assignments are discarded; the value always comes from Frob as captured by CheckUrl.
            protected set {}
        }

        public FlickrWebLoginVM(string startupUrl, string logoutUrl) : base(startupUrl, logoutUrl, OnlineServices.FlickrApi)
        {
            NewWindowUrlList.Add(new Regex(@"yahoo.+login", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
            NewWindowUrlList.Add(new Regex(@"yimg.+yucs", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
            ServiceLoginDescriptionKey = "FlickrLogin";
        }

        private string Frob;
        /// <summary>
        /// Returns null while the URL lacks the marker and clears Frob. Returns true when the
        /// marker is present with a non-empty firstloginfmnpes parameter. Returns false after
        /// raising Failure when the marker is present but that parameter is missing.
        /// </summary>
        public override bool? CheckUrl(string url)
        {
			if (url.Contains(ServiceSuccessUrl))
			{
				var urlInfo = new UrlBuilder(url);

				if (!string.IsNullOrEmpty(urlInfo.QueryString["firstloginfmnpes"]))
				{
					Frob = urlInfo.QueryString["frob"];
					// Saving is requested only when credential checks are allowed and either no
					// login was entered or a non-empty password was entered.
					if ((credentials != null) && ((IsCredentialCheckAllowed && (string.IsNullOrEmpty(credentials.Login) || (credentials.Password != null && credentials.Password.Length>0)))))
					{
						OnSaveCredentialRequest(credentials);
					}

                    OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Success){Login=credentials==null ? null : credentials.Login});
					return true;
				}
				
			}
			else
			{
				Frob = null;
				return null;
			}

            OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Failure));
            return false;
        }

        public override void ValidateAuthenticationForm(WebBrowser browser)
        {
            if (browser != null)
            {
                string script;
                if (browser.Document != null)
                {
                    // "v" plus a hyphen-free GUID forms a valid JavaScript identifier that will
                    // not clash with page functions or with earlier injections.
                    var uniqueName = "v" + Guid.NewGuid().ToString().Replace("-", "");
                    script = 
                        "function " + uniqueName + "() {" +
                            "document.getElementById('login_form').submit();}" +
                        "document.addEventListener('DOMContentLoaded'," + uniqueName + ",false);" +
                        uniqueName + "();";

                    // The page's own prepareLoginForm runs first; eval then defines the submit
                    // function, calls it at once and also registers it for DOMContentLoaded.
                    browser.Document.InvokeScript("prepareLoginForm", new object[] { "login_form" });
                    browser.Document.InvokeScript("eval", new object[] { script });
                }
            }
        }

        public override bool OnBrowserNavigated(System.Windows.Forms.WebBrowser browser)
        {
            if (browser != null)
            {
                // Returns false only when the browser has landed on the logout URL.
                return ((browser.Url.ToString() != LogoutUrl));
            }

            return true;
        }

        public override bool OnBrowserDocumentLoaded(System.Windows.Forms.WebBrowser browser)
        {
            if (browser != null)
            {
                if ((browser.Document != null) && (browser.Url.ToString() == LogoutUrl))
                {
                    // On the logout page, the page's updatePanelWrapper script is called and false
                    // is returned.
                    browser.Document.InvokeScript("updatePanelWrapper", new object[] { "toggle_country_picker" });
                    return false;
                }
            }
            return true;
        }

        public override string OnErrorRedirectUrl(string errorUrl, WebBrowserLoginVM.WinInetErrors errorCode)
        {
            if (errorCode == WinInetErrors.HTTP_STATUS_OK)
            {
                // An OK status sends the browser back to the start URL unless it is already there,
                // and returning null in that case avoids a redirect loop.
                if (errorUrl!=StartupUrl) return StartupUrl;
            }
            
            return null;
        }
    }
}
