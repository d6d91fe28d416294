/*
 * Login view model for Tumblr's OAuth flow in an embedded browser. It needs the TumblrOAuth client
 * that produced the start address. CheckUrl asks that client whether each visited address is the
 * authorized callback and, if so, keeps the parsed request token. The AuthenticationTokens getter
 * exposes that token to the service provider, which then exchanges it. ValidateAuthenticationForm
 * submits the page's form by clicking its submit button through script.
 */
namespace Ixviro.Cooltweak.UI.Services.Tumblr
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.UI.Controls.Login;
    using Ixviro.Core;
    using Ixviro.Core.Exceptions;
    using Ixviro.Web.Social.Tumblr;

    public class TumblrWebLoginVM : WebBrowserLoginVM
    {
        #region const
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Complicated to use")]
        public static readonly string SecuredKeyName = "TumblrOAuth";
        #endregion

        #region fields
        private TumblrOAuth.OAuthAuthorizedRequestToken requestToken; 
        #endregion

        #region properties

        private TumblrOAuth OAuth { get; set; }

        public override string LoginFieldClientSelector { get { return "document.getElementById('signup_email')"; } }

        public override string PasswordFieldClientSelector { get { return "document.getElementById('signup_password')"; }}

        /// <summary>
        /// Returns the last token parsed by CheckUrl. The setter discards any value, so the base
        /// class cannot replace the token.
        /// </summary>
        public override object AuthenticationTokens
        {
            get { return requestToken; }
            protected set { }
        }

        #endregion


        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public TumblrWebLoginVM(string startupUrl, string logoutUrl, TumblrOAuth oauth)
            : base(startupUrl, logoutUrl, OnlineServices.TumblrApi)
        {
            // A null client throws at construction, because CheckUrl dereferences OAuth for every
            // address.
            if (oauth == null)
            {
                throw new InvalidArgumentException("TumblrWebLoginVM_00001", "Aucun gestionnaire oauth n'a été transmis");
            }

            OAuth = oauth;
        }

        /// <summary>
        /// Returns true and reports Success when the address parses as an authorized callback.
        /// Otherwise it clears the stored token and returns null so navigation continues; this
        /// method never returns false.
        /// </summary>
        public override bool? CheckUrl(string url)
        {
            TumblrOAuth.OAuthAuthorizedRequestToken outRequestToken;
            if (OAuth.TryParse(url, out outRequestToken))
            {
                requestToken = outRequestToken;

                // Credentials are offered for saving only when saving is allowed and both login
                // and password are non-empty, and the offer is made before the Success
                // notification.
                if (IsCredentialCheckAllowed && credentials != null && 
                    !string.IsNullOrEmpty(credentials.Login) && credentials.Password != null && credentials.Password.Length > 0)
                {                        
                    OnSaveCredentialRequest(credentials);
                }

                OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Success));
                return true;
            }

            requestToken = null;
            return null;
        }

        public override void ValidateAuthenticationForm(WebBrowser browser)
        {
            if (browser != null && browser.Document != null)
            {
                browser.Document.InvokeScript("eval", new object[] { @"document.getElementById('signup_forms_submit').click()" });
            }
        }
    }
}
