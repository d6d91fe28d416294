/*
 * Runs a Facebook login inside an embedded browser. The constructor registers URL patterns for
 * pages to open in a new window and for pages to send back to the start URL. Each navigated URL
 * goes to CheckUrl. Once a URL parses as an OAuth result, the result is stored, credentials may be
 * saved, and completion of authentication is raised. ValidateAuthenticationForm submits the login
 * form by script.
 */
namespace Ixviro.Cooltweak.Editor.Services
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using Controls.Login;

    using Web.Social.Facebook;

    public class FacebookWebLoginVM : WebBrowserLoginVM
    {
        public static readonly String SecuredKeyName = "FacebookOAuth";

        /// <summary>
        /// Holds the OAuth result of the last checked URL, and is reset to null when that URL does
        /// not parse.
        /// </summary>
        private FacebookOAuthResult facebookOAuthResult;

        public override String LoginFieldClientSelector
        {
            get { return "document.getElementById('email')"; }
        }

        public override String PasswordFieldClientSelector
        {
            get { return "document.getElementById('pass')"; }
        }

        public override Object AuthenticationTokens
        {
            get { return facebookOAuthResult; }
            // Assignments are ignored, so the tokens always come from the stored OAuth result.
            protected set { }
        }

        public FacebookWebLoginVM (String startupUrl, String logoutUrl) 
            : base(startupUrl, logoutUrl, SecuredKeyName)
        {
            NewWindowUrlList.Add(new Regex(@"^.*facebook.com/apps/.*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
            NewWindowUrlList.Add(new Regex(@"^.*facebook.com/recover/.*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
            NewWindowUrlList.Add(new Regex(@"^.*facebook.com/login/identify.*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
            NewWindowUrlList.Add(new Regex(@"^.*facebook.com/r.php?api_key=.+&app_id=.+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

            RedirectUrlList.Add(
                new KeyValuePair<Regex, String>(new Regex(@"^.*facebook.com/recover.php.+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), startupUrl)
            );

            RedirectUrlList.Add(
                new KeyValuePair<Regex, String>(new Regex(@"^.*facebook.com/login.php$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), startupUrl)
            );
        }

        /// <summary>
        /// Returns null for URLs that are not OAuth results, meaning the login is still in
        /// progress; otherwise it returns true on success and false on failure.
        /// </summary>
        public override Boolean? CheckUrl (String url)
        {
            if (FacebookOAuthResult.TryParse(url, out facebookOAuthResult))
            {
                // Credentials are saved only if checking is allowed, the login succeeded, and both
                // the login and the password are non-empty.
                if (IsCredentialCheckAllowed && facebookOAuthResult.IsSuccess && credentials != null && !String.IsNullOrEmpty(credentials.Login) && !String.IsNullOrEmpty(credentials.Password))
                {
                    this.OnSaveCredentialRequest(credentials);
                }

                OnAuthenticationDone(new AuthenticationInfo(facebookOAuthResult.IsSuccess ? AuthenticationInfo.AuthenticationStatuses.Success : AuthenticationInfo.AuthenticationStatuses.Failure));

                return facebookOAuthResult.IsSuccess;
            }

            facebookOAuthResult = null;
            
            return null;
        }

        public override void ValidateAuthenticationForm (WebBrowser browser)
        {
            if (browser != null && browser.Document != null)
            {
                // Clicks the first element named 'login' through script eval. Nothing runs when
                // the browser or its document is null.
                browser.Document.InvokeScript("eval", new Object[] { "document.getElementsByName('login')[0].click()" });
            }
        }
    }
}
