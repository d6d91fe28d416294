/*
 * Drives the 500px login page inside a browser control. The base view model opens the start URL,
 * and CheckUrl inspects each visited URL. When OAuth recognises the callback, the authorized
 * request token is stored, the credentials are offered for saving if that is allowed, and Success
 * is raised. The field selectors and ValidateAuthenticationForm fill in and submit the login form
 * by script, finding the email, password and submit elements by name.
 */
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Web.Social.Web500px;
using System;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Services.Web500px
{
    /// <summary>
    /// VM de connexion à 500px pour publier
    /// </summary>
    public class Web500pxWebLoginVM : WebBrowserLoginVM
    {
        public static readonly String SecuredKeyName = "500pxOAuth";

        Web500pxOAuth.OAuthAuthorizedRequestToken requestToken;

        Web500pxOAuth OAuth { get; set; }

        public override string LoginFieldClientSelector
        {
            get { return "document.getElementsByName('email')[0]"; }
        }

        public override string PasswordFieldClientSelector
        {
            get { return "document.getElementsByName('password')[0]"; }
        }

        public override object AuthenticationTokens
        {
            get { return requestToken; }
            // Assignments are ignored; the token is set only by CheckUrl.
            protected set { }
        }

        public Web500pxWebLoginVM(string startupUrl, string logoutUrl, Web500pxOAuth oauth)
            : base(startupUrl, logoutUrl, OnlineServices.Web500pxApi)
        {
            if (oauth == null)
                throw new InvalidArgumentException("Web500pxWebLoginVM_00001", "Aucun gestionnaire oauth n'a été transmis");

            OAuth = oauth;
        }

        public override bool? CheckUrl(string url)
        {
            Web500pxOAuth.OAuthAuthorizedRequestToken requestToken;
            // A URL that parses as the OAuth callback ends the login with success and returns
            // true.
            if (OAuth.TryParse(url, out requestToken))
            {
                this.requestToken = requestToken;

                if (IsCredentialCheckAllowed)
                {
                    // Only a non-empty login together with a non-empty password is offered for
                    // saving.
                    if (credentials != null && !String.IsNullOrEmpty(credentials.Login) && credentials.Password != null && credentials.Password.Length > 0)
                        OnSaveCredentialRequest(credentials);
                }

                OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Success));
                return true;
            }

            // Any other URL clears the token and returns null, which leaves the decision open.
            this.requestToken = null;
            return null;
        }

        public override void ValidateAuthenticationForm(System.Windows.Forms.WebBrowser browser)
        {
            // Submits the form by script, calling click on the first element named 'commit'; does
            // nothing without a loaded document.
            if (browser != null && browser.Document != null)
                browser.Document.InvokeScript("eval", new object[] { "document.getElementsByName('commit')[0].click()" });
        }
    }

}
