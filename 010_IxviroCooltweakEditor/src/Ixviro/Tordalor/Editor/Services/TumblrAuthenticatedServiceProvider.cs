/*
 * Base for Tumblr services that need a signed-in user. The constructor builds the OAuth client
 * from the application's consumer keys, derives the authorize start address from the callback
 * address, and wires a TumblrWebLoginVM as LoginService. When that login reports success, the
 * handler reads the authorized request token from the login view model, exchanges it for an access
 * token, and creates Api for this provider's ServiceId. Api is set only in that handler, so it
 * stays null until a successful login completes.
 */
namespace Ixviro.Tordalor.Editor.Services
{
    using System;
    using System.ComponentModel;
    using Ixviro.Tordalor.Configuration;
    using Ixviro.Tordalor.Editor.Controls.Login;
    using Ixviro.Core;
    using Ixviro.Core.Exceptions;
    using Ixviro.Core.Utils;
    using Ixviro.Web.Social.Tumblr;

    public abstract class TumblrAuthenticatedServiceProvider : TumblrServiceProvider, IAuthenticationProvider
    {
        #region readonly static variables
        private static readonly string AutorizationSuccessUrl = "http://www.oauth-callback.example/Internal/OAuth.aspx?oan=TumblrOAuth";
        private static readonly string LogoutUrl = "http://www.tumblr.com/logout";
        #endregion

        #region private fields
        private LoginBaseVM loginService;
        #endregion

        #region public properties

        public LoginBaseVM LoginService
        {
            get { return loginService; }
            private set { loginService = value; }
        }

        protected TumblrOAuth OAuth { get; private set; }

        protected TumblrAPI Api { get; private set; }

        public AuthenticatedUserInfo AuthenticatedUser { get; set; }

        protected TumblrUserInfo User
        {
            get { return AuthenticatedUser as TumblrUserInfo; }
        } 

        #endregion

        #region constructors
        protected TumblrAuthenticatedServiceProvider(bool isCredentialCheckAllowed)
        {
            OAuth = new TumblrOAuth(ApplicationSettings.TumblrConsumerKey, ApplicationSettings.TumblrSecretKey);

            var startUrl = OAuth.GetOAuthAutorizeUrl(AutorizationSuccessUrl);
            LoginService = new TumblrWebLoginVM(startUrl, LogoutUrl, OAuth)
                                {
                                    IsCredentialCheckAllowed = isCredentialCheckAllowed, 
                                    RequestTimeout = 10 * 1000
                                };

            LoginService.AuthenticationDone += LoginService_AuthenticationDone;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Returns a new, empty TumblrUserInfo on each call; it does not return the
        /// AuthenticatedUser property.
        /// </summary>
        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {          
            return new TumblrUserInfo();
        }
        #endregion

        #region private methods

        void LoginService_AuthenticationDone(object sender, Core.Utils.EventArgs<AuthenticationInfo> e)
        {
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                var requestToken = LoginService.AuthenticationTokens as TumblrOAuth.OAuthAuthorizedRequestToken;
                // A success whose token is not of the expected type leaves Api unchanged. Any
                // status other than Success is ignored entirely.
                if (requestToken == null) return;

                var accessToken = OAuth.GetAccessToken(requestToken);
                // ServiceId is read here at callback time from the derived class's override; for
                // publishing, that value is Tumblr.Publishing.
                Api = new TumblrAPI(ServiceId, accessToken);
            }            
        }
        #endregion
    }
}
