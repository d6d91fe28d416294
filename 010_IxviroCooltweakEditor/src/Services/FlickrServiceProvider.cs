/*
 * Wraps Flickr API access behind the editor's workflow service providers. The authenticated
 * subclass creates a Flickr client from the application's key and secret. It also builds a
 * web-login view model pointed at the Flickr authorization URL for the requested access level.
 * When that login reports success, the handler exchanges the collected tokens for a Flickr auth
 * token and stores it on the client. Only after that can GetAuthenticatedUserInfo issue the
 * per-user preference calls.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Login;
using Ixviro.Media.ImageProcessing;
using Ixviro.Web.Social.Flickr;

namespace Ixviro.Cooltweak.Editor.Services
{
    public abstract class FlickrServiceProvider : WorkflowServiceProviderBase
    {
        #region Constructors

        protected FlickrServiceProvider()
            : base()
        {
        } // ctor

        #endregion

    } // c:FlickrServiceProvider

    public abstract class FlickrAuthenticatedServiceProvider : FlickrServiceProvider, IAuthenticationProvider
    {
        /// <summary>
        /// Created in the constructor and exposed read-only, so callers show or drive this login
        /// view model rather than supplying their own.
        /// </summary>
        private LoginBaseVM loginService;
        public LoginBaseVM LoginService
        {
            get { return this.loginService; }
            private set { this.loginService = value; }
        } // LoginService

        private Flickr api;
        protected Flickr Api
        {
            get { return this.api; }
            private set { this.api = value; }
        } // Api

        /// <summary>
        /// Flickr's web logout page; it is handed to the login view model together with the
        /// authorization URL.
        /// </summary>
        private static readonly string LogoutUrl = string.Concat(Flickr.BaseWebUri, "/logout.gne");

        public AuthenticatedUserInfo AuthenticatedUser { get; set; }
        protected FlickrUserInfo User
        {
            // Because of the as-cast, this yields null when AuthenticatedUser is unset or holds a
            // non-Flickr user type.
            get { return this.AuthenticatedUser as FlickrUserInfo; }
        } // User

        #region Constructors

        /// <summary>
        /// accessLevel decides which permissions the computed authorization URL asks for.
        /// isCredentialCheckAllowed is handed unchanged to the login view model.
        /// </summary>
        protected FlickrAuthenticatedServiceProvider(AuthLevel accessLevel, bool isCredentialCheckAllowed)
            : base()
        {
            // Sets a static flag on Flickr, so it affects every Flickr client in the process, not
            // just this one.
            Flickr.CacheDisabled = true;
            this.Api = new Flickr(Configuration.ApplicationSettings.API_KEY_FL, Configuration.ApplicationSettings.SHARED_SECRET_FL);
            string url = Api.AuthCalcWebUrl(accessLevel);
            LoginService = new FlickrWebLoginVM(url, LogoutUrl) { IsCredentialCheckAllowed = isCredentialCheckAllowed, RequestTimeout = 15000 };
            // The subscription is what turns a successful web login into an API token; without it
            // Api stays unauthenticated.
            LoginService.AuthenticationDone += new EventHandler<EventArgs<AuthenticationInfo>>(LoginService_AuthenticationDone);
        } // ctor

        #endregion

        #region Public Methods

        /// <summary>
        /// Issues six separate Flickr calls, one for upload status and five for preferences, and
        /// packs the results into a new FlickrUserInfo. It does not assign AuthenticatedUser. It
        /// relies on Api.AuthToken having been set by the login handler.
        /// </summary>
        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            // Benutzerstatus bzw. benutzerspezifische Einstellungen generieren
            UserStatus status = Api.PeopleGetUploadStatus();
            UserGeoPermissions permissions = Api.PrefsGetGeoPerms();
            FlickrContentType contentType = Api.PrefsGetContentType();
            HiddenFromSearch searchHidden = Api.PrefsGetHidden();
            PrivacyFilter privacy = Api.PrefsGetPrivacy();
            FlickrSafetyLevel safetyLevel = Api.PrefsGetSafetyLevel();

            return new FlickrUserInfo()
            {
                DefaultContentType = contentType,
                DefaultHiddenFromSearch = searchHidden,
                DefaultPrivacyFilter = privacy,
                DefaultSafetyLevel = safetyLevel,
                GeoPermissions = permissions,
                Status = status
            };
        } // GetAuthenticatedUserInfo

        #endregion

        #region Private Methods

        /// <summary>
        /// Any status other than Success leaves Api.AuthToken as it was.
        /// </summary>
        private void LoginService_AuthenticationDone(object sender, EventArgs<AuthenticationInfo> e)
        {
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                // The login's token parts are joined with no separator into the single string
                // AuthGetToken expects.
                string token = string.Concat(LoginService.AuthenticationTokens);
                Auth flickrAuth = Api.AuthGetToken(token);
                Api.AuthToken = flickrAuth.Token;
            } // if
        } // LoginService_AuthenticationDone

        #endregion
    } // c:FlickrAuthenticatedServiceProvider
} // ns:Ixviro.Cooltweak.Editor.Services
