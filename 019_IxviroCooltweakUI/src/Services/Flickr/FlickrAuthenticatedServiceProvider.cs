/*
 * Creates a Flickr API client and a browser login view model when constructed, then waits for that
 * view model to report a successful login. On success it exchanges the login's frob for an auth
 * token and stores the token on the client. GetAuthenticatedUserInfo then reads the account's
 * upload status, profile and default preferences into a FlickrUserInfo. Subclasses reach the
 * client through Api and the current user through User, which is null unless AuthenticatedUser
 * holds a FlickrUserInfo.
 */
using System;
using System.Security;
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Web.Social.Flickr;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.ViewModels;

namespace Ixviro.Cooltweak.UI.Services.Flickr
{
    public abstract class FlickrAuthenticatedServiceProvider : FlickrServiceProvider, IAuthenticationProvider
    {
        private static readonly string LogoutUrl = Ixviro.Web.Social.Flickr.Flickr.BaseWebUri + "/signout";

        public LoginBaseVM LoginService
        {
            get { return loginService; }
            private set { loginService = value; }
        }
        protected Ixviro.Web.Social.Flickr.Flickr Api { get; private set; }
        public AuthenticatedUserInfo AuthenticatedUser { get; set; }
        protected FlickrUserInfo User { get { return AuthenticatedUser as FlickrUserInfo; } }

        private LoginBaseVM loginService;

        protected FlickrAuthenticatedServiceProvider(AuthLevel accessLevel, bool isCredentialCheckAllowed)

        {
            // This is a static switch, so it turns caching off for every Flickr client in the
            // process, not only this one.
            Ixviro.Web.Social.Flickr.Flickr.CacheDisabled = true;

            Api = new Ixviro.Web.Social.Flickr.Flickr(ApplicationSettings.Secured72a8e525e7b35519dc0c3dc6a89d4050, ApplicationSettings.Secured797ecbf30e231a463a983b356c14c644);
            // The requested access level is built into the login URL here, so the permission the
            // user grants is fixed when the provider is constructed.
            string authenticationUrl = Api.AuthCalcWebUrl(accessLevel);

            LoginService = new FlickrWebLoginVM(authenticationUrl, LogoutUrl)
            {
                IsCredentialCheckAllowed = isCredentialCheckAllowed,
                RequestTimeout = 15 * 1000
            };
            // Without this subscription the token exchange never runs and Api never receives an
            // AuthToken.
            LoginService.AuthenticationDone += LoginService_AuthenticationDone;
        }

        /// <summary>
        /// Issues seven API calls in turn; the upload status call has to come first because its
        /// UserId selects whose profile PeopleGetInfo loads.
        /// </summary>
        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            var status = Api.PeopleGetUploadStatus();
            var user = Api.PeopleGetInfo(status.UserId);
            var geoPermissions = Api.PrefsGetGeoPerms();
            var contentType = Api.PrefsGetContentType();
            var hiddenFromSearch = Api.PrefsGetHidden();
            var privacyFilter = Api.PrefsGetPrivacy();
            var safetyLevel = Api.PrefsGetSafetyLevel();
            return new FlickrUserInfo(user, status){DefaultContentType = contentType, DefaultHiddenFromSearch = hiddenFromSearch, DefaultPrivacyFilter = privacyFilter, DefaultSafetyLevel = safetyLevel, GeoPermissions = geoPermissions};
        }

        /// <summary>
        /// Any status other than Success is ignored, so Api keeps whatever token it had before.
        /// </summary>
        private void LoginService_AuthenticationDone(object sender, EventArgs<AuthenticationInfo> e)
        {
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                // Concatenating with "" turns the token object into a string and yields "" rather
                // than throwing when it is null.
                var frob = "" + LoginService.AuthenticationTokens;
                var auth = Api.AuthGetToken(frob);
                Api.AuthToken = auth.Token;
            }
        }
    }
}
