/*
 * Runs the Twitter OAuth login inside an embedded web browser. It gives the base login view model
 * the login and password field selectors, and adds Twitter account pages (two-factor, email/phone
 * and telephone steps) to the base's new-window URL list. It then checks each navigated URL for
 * the callback address. When the callback carries an oauth_verifier, the verifier becomes the
 * authentication tokens, credentials may be offered for saving, and authentication-done is raised.
 * A denied callback yields false.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Web.Social.Twitter;

namespace Ixviro.Cooltweak.UI.Services.Twitter
{
    public class TwitterWebLoginVM : WebBrowserLoginVM
    {
        private TwitterService OAuth { get; set; }
    
        public string AuthEndUrl { get; set; }

        public override string LoginFieldClientSelector
        {
            get { return "#username_or_email"; }
        }

        public override string PasswordFieldClientSelector
        {
            get { return "#password"; }
        }

        /// <summary>
        /// Exposes the verifier captured by CheckUrl; the setter discards assigned values, so the
        /// tokens stay null until a callback with oauth_verifier is seen.
        /// </summary>
        public override object AuthenticationTokens { get { return requestVerifier; } protected set { } }

        public TwitterWebLoginVM(string startupUrl, string logoutUrl, TwitterService oauth, string authEndUrl)
            : base(startupUrl, logoutUrl, OnlineServices.TwitterApi)
        {
            // An empty authEndUrl is rejected because url.Contains("") is true for every URL, so
            // CheckUrl would treat any page as the callback.
            if (oauth == null) throw new InvalidArgumentException("oauth", "oauth cannot be null.");
            if (string.IsNullOrEmpty(authEndUrl)) throw new InvalidArgumentException("authEndUrl", "authEndUrl cannot be null.");

            OAuth = oauth;
            AuthEndUrl = authEndUrl;

            ServiceLoginDescriptionKey = "CONTROLS_LOGIN_DESCRIPTION_TWITTER";

            NewWindowUrlList.Add(new Regex("https://twitter.com/sessions/two_factor.*", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
            NewWindowUrlList.Add(new Regex(@"https://twitter.com/account/email_phone_info", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
            NewWindowUrlList.Add(new Regex(@"https://twitter.com/account/telephone/v2/cancel/.*", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
            NewWindowUrlList.Add(new Regex(@"https://twitter.com/account/telephone/successfully_updated", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
            NewWindowUrlList.Add(new Regex(@"https://twitter.com/account/telephone/v2/update", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
            // Only this pattern also accepts plain http; the others require https.
            NewWindowUrlList.Add(new Regex(@"http[s]{0,1}://twitter.com/account/telephone/v2/confirm.*", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
        }

        private string requestVerifier;

        /// <summary>
        /// Returns true on a successful callback, false when access was denied, and null otherwise.
        /// Example: a callback with oauth_verifier=abc stores abc and returns true; one with
        /// denied=xyz returns false without touching the stored verifier; a callback with neither,
        /// or any other URL, clears the verifier and returns null.
        /// </summary>
        public override bool? CheckUrl(string url)
        {
            if (url.Contains(AuthEndUrl))
            {
                Ixviro.Core.UrlBuilder authenticationUrl = new Ixviro.Core.UrlBuilder(url);
                string tempRequestVerifier = authenticationUrl.QueryString["oauth_verifier"];

                if (!string.IsNullOrEmpty(tempRequestVerifier))
                {
                    // Credentials are offered for saving only when checking is allowed and both a
                    // login and a non-empty password were captured.
                    if (IsCredentialCheckAllowed)
                    {
                        if (credentials != null && !string.IsNullOrEmpty(credentials.Login))
                        {
                            if (credentials.Password != null && credentials.Password.Length > 0)
                            {
                                OnSaveCredentialRequest(credentials);
                            }
                        }
                    }

                    // The verifier is stored before the event is raised, so handlers that read
                    // AuthenticationTokens during the event see it.
                    requestVerifier = tempRequestVerifier;
                    OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Success)
                        {
                            Login = (credentials != null ? credentials.Login : null),
                        });

                    return true;
                }

                if (!string.IsNullOrEmpty(authenticationUrl.QueryString["denied"]))
                {
                    return false;
                }
            }

            requestVerifier = null;

            return null;
        }

        public override void ValidateAuthenticationForm(WebBrowser browser)
        {
            // Does nothing when there is no browser or no loaded document.
            if (browser != null)
            {
                if (browser.Document != null)
                {
                    //  remember me
                    browser.Document.InvokeScript("eval", new object[] { "document.getElementById('remember-me').checked = true;" });
                }
            }
        }

        public override bool OnBrowserDocumentLoaded(WebBrowser browser)
        {
            if (browser != null)
            {
                if (browser.Document != null)
                {
                    // Sets a hash marker on every loaded page that has a document.
                    browser.Document.InvokeScript("eval", new object[] { "window.location.hash = 'redirectedFromTordalor';" });
                }

                // Returns false only for the logout page; any other page, or a null browser,
                // returns true.
                if (browser.Url.ToString() == LogoutUrl)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
