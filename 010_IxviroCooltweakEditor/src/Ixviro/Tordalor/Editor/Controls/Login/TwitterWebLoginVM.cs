/*
 * Watches the pages an embedded web browser visits during an OAuth login and turns arrival at the
 * callback address into an authentication outcome. The base class receives the startup and logout
 * addresses plus a key name. CheckUrl is called with each visited address; it reports success,
 * abort or failure through OnAuthenticationDone and stores the verifier from the callback query as
 * AuthenticationTokens. ValidateAuthenticationForm clicks the authorization button in the loaded
 * page by running script, and the two selector properties give script expressions that locate the
 * page's login and password inputs.
 */
namespace Ixviro.Tordalor.Editor.Controls.Login
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using Ixviro.Tordalor.Configuration;
    using Ixviro.Core;

    public class TwitterWebLoginVM : WebBrowserLoginVM
    {
        #region const
        private static readonly string SecuredKeyName = "TwitterOAuth";
        private static readonly string ServiceSuccessUrl = "http://www.oauth-callback.example/Internal/OAuth.aspx?oan=TwitterOAuth";
        #endregion

        #region properties

        /// <summary>
        /// These return script expressions to be evaluated in the page, not bare element ids.
        /// </summary>
        public override string LoginFieldClientSelector{ get { return "document.getElementById('username_or_email')";} }

        public override string PasswordFieldClientSelector { get { return "document.getElementById('password')";} }

        public override object AuthenticationTokens { get; protected set; }
        #endregion

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public TwitterWebLoginVM(string startupUrl, string logoutUrl)
            : base(startupUrl, logoutUrl, SecuredKeyName)
        {
        }

        /// <summary>
        /// Returns null for any address that does not contain the callback address, so navigation
        /// carries on untouched. It returns true once a verifier is present and false when the
        /// callback carries none. A callback with a non-empty denied parameter is reported as
        /// Aborted, and one with neither a verifier nor denied is reported as Failure.
        /// </summary>
        public override bool? CheckUrl(string url)
        {
            if (url.Contains(ServiceSuccessUrl))
            {
                var urlBuiler = new UrlBuilder(url);
                var token = urlBuiler.QueryString["oauth_verifier"];

                // This is assigned before the empty check, so after a failed or aborted callback
                // AuthenticationTokens holds the null or empty verifier.
                AuthenticationTokens = token;

                if (String.IsNullOrEmpty(token))
                {
                    if (!String.IsNullOrEmpty(urlBuiler.QueryString["denied"]))
                    {
                        OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Aborted));
                        return false;
                    }

                    OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Failure));
                    return false;
                }

                // Saving is requested only when it is allowed and both login and password are
                // non-empty, and the request goes out before the Success notification.
                if (IsCredentialCheckAllowed && credentials != null && 
                    !string.IsNullOrEmpty(credentials.Login) && !string.IsNullOrEmpty(credentials.Password))
                {                        
                    OnSaveCredentialRequest(credentials);
                }

                OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Success));
                return true;
            }

            return null;
        }

        public override void ValidateAuthenticationForm(WebBrowser browser)
        {
            if (browser != null && browser.Document != null)
            {
                browser.Document.InvokeScript("eval", new object[] { @"document.getElementById('allow').click()" });
            }
        }
    }
}
