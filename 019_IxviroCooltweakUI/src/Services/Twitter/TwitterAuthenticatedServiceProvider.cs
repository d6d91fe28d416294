/*
 * Base class for Twitter providers that need a signed-in user. Construction creates the API
 * client, obtains a request token, builds the authorization address from it and wires a
 * TwitterWebLoginVM to that address. When the login succeeds, the verifier it captured is
 * exchanged, together with the same request token, for an access token that the Api then uses for
 * later calls.
 */
using System;
using System.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Messaging;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Services.Twitter
{
    public abstract class TwitterAuthenticatedServiceProvider : TwitterServiceProvider, IAuthenticationProvider
    {
        #region Properties

        private static readonly string AutorizationSuccessUrl = @"http://www.tweakstudio.example/Internal/OAuth.aspx?oan=TwitterOAuth";

        /// <summary>
        /// Passed as the login VM's logout address; OnBrowserDocumentLoaded compares page URLs to
        /// it exactly.
        /// </summary>
        private static readonly string LogoutUrl = @"https://twitter.com/logout";

        private LoginBaseVM loginService;
        public LoginBaseVM LoginService
        {
            get { return this.loginService; }
            private set { this.loginService = value; }
        }

        /// <summary>
        /// Must remain the token the authorization address was built from, because the access-token
        /// exchange in LoginService_AuthenticationDone reuses it.
        /// </summary>
        private Ixviro.Web.Social.Twitter.OAuthRequestToken RequestToken { get; set; }

        protected Ixviro.Web.Social.Twitter.TwitterService Api { get; private set; } 

        #endregion

        #region Initialisation

        /// <summary>
        /// Web API calls for the request token and the authorization address happen here, during
        /// construction, before any login page is shown.
        /// </summary>
        protected TwitterAuthenticatedServiceProvider(Boolean isCredentialCheckAllowed)
        {
            this.Api = new Ixviro.Web.Social.Twitter.TwitterService(ApplicationSettings.Secured3d12ba824c627684bbb325a3abd08264, ApplicationSettings.Secureda538197fdeb28b5d8f4b8f0b39fd953c);

            this.RequestToken = this.Api.GetRequestToken();

            // String.Concat of a single object returns its string form, or an empty string when it
            // is null.
            var authorizationUri = String.Concat(this.Api.GetAuthorizationUri(this.RequestToken));

            this.LoginService = new TwitterWebLoginVM(authorizationUri, LogoutUrl, this.Api, AutorizationSuccessUrl)
            {
                IsCredentialCheckAllowed = isCredentialCheckAllowed,
                RequestTimeout = 15000 // 15 secondes
            };

            this.LoginService.AuthenticationDone += this.LoginService_AuthenticationDone;
        }

        #endregion
        
        #region Management

        public AuthenticatedUserInfo AuthenticatedUser { get; set; }

        protected TwitterUserInfo User { get { return this.AuthenticatedUser as TwitterUserInfo; } }

        /// <summary>
        /// Makes three separate API calls (configuration, profile and rate limits) and combines
        /// their results into one TwitterUserInfo; the Api must already be authenticated.
        /// </summary>
        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            var configuration = this.Api.GetHelpConfiguration();

            var userResult = this.Api.GetUserProfile();

            var rateLimiteStatus = this.Api.GetApplicationRateLimiteStatus();

            return new TwitterUserInfo(userResult) { ApplicationRateLimits = rateLimiteStatus, Configuration = configuration };
        }

        private void LoginService_AuthenticationDone(object sender, Core.Utils.EventArgs<AuthenticationInfo> e)
        {
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                // String.Concat turns a null token into an empty string, so the check below covers
                // both null and empty, and no exchange is attempted without a verifier.
                var token = String.Concat(this.LoginService.AuthenticationTokens);

                if (String.IsNullOrEmpty(token))
                {
                    return;
                }
                
                var accessToken = this.Api.GetAccessToken(RequestToken, token);

                this.Api.AuthenticateWith(accessToken.Token, accessToken.TokenSecret);
            }
        }
        
        #endregion
    }
}
