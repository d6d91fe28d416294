/*
 * Sets up the OAuth sign-in that a publishing provider needs before it can call the API. The
 * constructor builds an OAuth client from the application's consumer key and secret, derives the
 * authorize URL that carries the callback, and creates a browser login view model for it. When
 * that login reports success, the authorized request token is exchanged for an access token and
 * wrapped in a new Api. Api is assigned only in that handler, so GetAuthenticatedUserInfo and any
 * other use of Api depend on a completed login.
 */
using System;
using Ixviro.Tordalor.Configuration;
using Ixviro.Tordalor.Editor.Controls.Login;
using Ixviro.Tordalor.Localization;
using Ixviro.Web.Social.Web500px;
using Ixviro.Core.Utils;

namespace Ixviro.Tordalor.Editor.Services
{
    /// <summary>
    /// Service de connexion à 500px
    /// </summary>
    public abstract class Web500pxAuthenticatedServiceProvider : Web500pxServiceProvider, IAuthenticationProvider
    {
        private static readonly string AutorizationSuccessUrl = "http://www.photo-publisher.example/Internal/OAuth.aspx?oan=500pxOAuth";
        private static readonly string LogoutUrl = "http://500px.com/logout";

        LoginBaseVM _loginService;

        public LoginBaseVM LoginService
        {
            get { return _loginService; }
            private set
            {
                _loginService = value;

            }
        }

        protected Web500pxOAuth OAuth { get; private set; }
        protected Web500pxAPI Api { get; private set; }

        public AuthenticatedUserInfo AuthenticatedUser { get; set; }
        protected Web500pxUserInfo User { get { return AuthenticatedUser as Web500pxUserInfo; } }

        #region Constructor

        protected Web500pxAuthenticatedServiceProvider(bool isCredentialCheckAllowed)
        {
            OAuth = new Web500pxOAuth(ApplicationSettings.Web500pxConsumerKey, ApplicationSettings.Web500pxConsumerSecret);
            string autorizeUrl = OAuth.GetOAuthAutorizeUrl(AutorizationSuccessUrl);
            LoginService = new Web500pxWebLoginVM(autorizeUrl, LogoutUrl, OAuth) { IsCredentialCheckAllowed = isCredentialCheckAllowed, RequestTimeout = 15000 };
            // The handler attached here is the only place that assigns Api.
            LoginService.AuthenticationDone += LoginService_AuthenticationDone;
        }

        #endregion

        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            // One API round trip; the raw user data is wrapped so that callers see it through the
            // AuthenticatedUserInfo base type.
            Web500pxUserData data = Api.GetUser();
            return new Web500pxUserInfo(data);
        }

        void LoginService_AuthenticationDone(object sender, EventArgs<AuthenticationInfo> e)
        {
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                // Any status other than Success, or a token of another type, leaves Api unchanged.
                var requestToken = LoginService.AuthenticationTokens as Web500pxOAuth.OAuthAuthorizedRequestToken;
                if (requestToken == null)
                    return;
                var accessToken = OAuth.GetAccessToken(requestToken);
                Api = new Web500pxAPI(ServiceId, accessToken);
            }
        }
    }
}
