/*
 * Base for 500px providers that need a signed-in user. The constructor builds the OAuth client
 * from application settings and a web login view model that starts at the authorize URL and
 * returns to a fixed success URL. When the login reports success with an authorized request token,
 * the handler exchanges it for an access token and creates Api. GetAuthenticatedUserInfo then uses
 * Api to fetch the current user.
 */
using System;

using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Web.Social.Web500px;

namespace Ixviro.Cooltweak.UI.Services.Web500px
{
    public abstract class Web500pxAuthenticatedServiceProvider
        : Web500pxServiceProvider, IAuthenticationProvider
    {
        private static readonly string AutorizationSuccessUrl = "http://www.photo-publisher.example/Internal/OAuth.aspx?oan=500pxOAuth";
        private static readonly string LogoutUrl = "http://500px.com/logout";

        private LoginBaseVM loginService;
        public LoginBaseVM LoginService
        {
            get { return loginService; }
            private set { loginService = value; }
        }

        protected Web500pxOAuth OAuth { get; private set; }
        protected Web500pxAPI Api { get; private set; }
        public AuthenticatedUserInfo AuthenticatedUser { get; set; }

        /// <summary>
        /// Null when AuthenticatedUser is unset or is not 500px user info.
        /// </summary>
        protected Web500pxUserInfo User { get { return AuthenticatedUser as Web500pxUserInfo; } }

        protected Web500pxAuthenticatedServiceProvider(bool isCredentialCheckAllowed)
        {
            OAuth = new Web500pxOAuth(ApplicationSettings.Securedf94e36b25bc5deaa1f0473498f1797ac, ApplicationSettings.Secured56fb6746227a77035436c9ac6cc73562);

            // The login opens on the authorize page, which sends the browser to AutorizationSuccessUrl
            // once the user grants access.
            LoginService = new Web500pxWebLoginVM(OAuth.GetOAuthAutorizeUrl(AutorizationSuccessUrl), LogoutUrl, OAuth)
            {
                IsCredentialCheckAllowed = isCredentialCheckAllowed,
                RequestTimeout = 15000,
            };

            LoginService.AuthenticationDone += LoginService_AuthenticationDone;
        }

        /// <summary>
        /// Needs a prior successful login; until the handler has created Api there is nothing to
        /// call and this throws.
        /// </summary>
        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            return new Web500pxUserInfo(Api.GetUser());
        }

        #region Event Handlers

        private void LoginService_AuthenticationDone(object sender, EventArgs<AuthenticationInfo> e)
        {
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                // A missing token or one of another type leaves Api unchanged.
                var tokens = LoginService.AuthenticationTokens as Web500pxOAuth.OAuthAuthorizedRequestToken;
                if (tokens != null)
                {
                    var token = OAuth.GetAccessToken(tokens);
                    Api = new Web500pxAPI(ServiceId, token);
                }
            }
        }

        #endregion
    }
}
