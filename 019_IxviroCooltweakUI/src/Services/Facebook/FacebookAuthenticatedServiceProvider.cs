/*
 * Runs a Facebook token login for a workflow service and then builds the signed-in user's profile.
 * The constructor records the requested permissions and creates a web login view model aimed at a
 * login URL built from them. SetContext rebuilds that URL with the popup display type, unless the
 * workflow context was restarted. When the login view model reports success with a Facebook OAuth
 * result, the handler creates the API client from its access token. GetAuthenticatedUserInfo uses
 * that client to collect the profile, picture, privacy settings and permission grants, so that
 * handler must have run first.
 */
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Web;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Facebook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Services.Facebook
{
    public abstract class FacebookServiceProvider : WorkflowServiceProviderBase
    {
    }

    public abstract class FacebookAuthenticatedServiceProvider : FacebookServiceProvider, IAuthenticationProvider
    {
        #region Constants

        /// <summary>
        /// Used by both login URL builds; LogoutUrl also goes to the login view model.
        /// </summary>
        private static readonly string LogoutUrl;
        private static readonly string AutorizationSuccessUrl;
        private static readonly string AuthenticationFailurePage;
        // The login dialog answers with an access token, in a page sized for a popup window.
        private const string AuthenticationResponseType = "token";
        private const string AuthenticationPageType = "popup";

        #endregion

        #region Properties

        #region Service

        private LoginBaseVM loginService;
        /// <summary>
        /// Set once in the constructor; the rest of this class casts it to FacebookWebLoginVM.
        /// </summary>
        public LoginBaseVM LoginService { get { return loginService; } private set { loginService = value; } }

        #endregion

        #region Api

        /// <summary>
        /// Stays null until LoginService_AuthenticationDone receives a successful OAuth result.
        /// </summary>
        protected FacebookAPI Api { get; private set; }

        #endregion

        #region AuthenticatedUser

        public AuthenticatedUserInfo AuthenticatedUser { get; set; }

        #endregion

        #region User

        /// <summary>
        /// Null when AuthenticatedUser is unset or is not a FacebookUserInfo.
        /// </summary>
        protected FacebookUserInfo User { get { return this.AuthenticatedUser as FacebookUserInfo; } }

        #endregion

        #region Permissions

        /// <summary>
        /// Keys are the permissions requested at login, and the value marks a permission as
        /// mandatory; the constructor sets every value to true.
        /// </summary>
        private readonly IDictionary<FacebookPermissions, bool> permissions = new Dictionary<FacebookPermissions, bool>();
        public IDictionary<FacebookPermissions, bool> Permissions { get { return this.permissions; } }

        #endregion

        #region Private Properties

        #region Application Data

        private string ApplicationId
        {
            get
            {
                // The application id is read from the secured setting on every read, not cached.
                return ApplicationSettings.Secured064bafd763c93ea73d3ea582646ce157;
            }
        }

        #endregion

        #region API Version

        /// <summary>
        /// One fixed version is used for the login URLs and the API client, so both use the same
        /// version.
        /// </summary>
        private Ixviro.Web.Social.Facebook.ApiVersions ApiVersion { get { return Ixviro.Web.Social.Facebook.ApiVersions.V2_12; } }

        #endregion

        #endregion

        #endregion

        #region Constructor

        protected FacebookAuthenticatedServiceProvider(List<FacebookPermissions> permissions, bool isCredentialCheckAllowed)
        {
            // Permissions are set for login
            if (permissions != null)
            {
                // Distinct is needed because Dictionary.Add throws on a duplicate key; a list of
                // Email, Email adds a single entry.
                foreach (FacebookPermissions permission in permissions.Distinct())
                {
                    this.Permissions.Add(permission, true);
                }
            }

            // No display type is given at this point; SetContext rebuilds the URL with the popup
            // display type.
            Uri startAddress = FacebookAPI.GetTokenLoginUrl(
                    apiVersion: this.ApiVersion,
                    applicationId: this.ApplicationId,
                    permissions: this.Permissions.Keys.ToList(),
                    successNavigationUrl: AutorizationSuccessUrl,
                    failureNavigationUrl: AuthenticationFailurePage,
                    responseType: AuthenticationResponseType,
                    display: null);

            this.LoginService = new FacebookWebLoginVM(startAddress.ToString(), LogoutUrl)
            {
                IsCredentialCheckAllowed = isCredentialCheckAllowed,
                RequestTimeout = 15000L
            };
            ((FacebookWebLoginVM)LoginService).AuthenticationDone += this.LoginService_AuthenticationDone;
        }

        #endregion

        #region SetContext

        public override void SetContext(IWorkflowContext context)
        {
            base.SetContext(context);
            if ((context != null))
            {
                // A restarted context keeps the startup URL that is already set.
                if ((!context.IsRestarted))
                {
                    Uri startAddress = FacebookAPI.GetTokenLoginUrl(
                        apiVersion: this.ApiVersion,
                        applicationId: this.ApplicationId,
                        permissions: this.Permissions.Keys.ToList(),
                        successNavigationUrl: AutorizationSuccessUrl,
                        failureNavigationUrl: AuthenticationFailurePage,
                        responseType: AuthenticationResponseType,
                        display: AuthenticationPageType);

                    ((FacebookWebLoginVM)LoginService).UpdateStartupUrl(startAddress.ToString());
                }
            }
        }

        #endregion

        #region Get Authenticated User

        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            Tracer.Dbg("Calling: Userprofile");
            // Api must be non-null here; these three calls are outside the try block, so their
            // exceptions reach the caller.
            ApiUserPublicProfile userProfile = this.Api.GetUserPublicProfile();

            Tracer.Dbg("Calling: ProfilePicture");
            ApiUserProfilePicture pictureApi = this.Api.GetApiUserProfilePicture(ProfilePictureSizes.Normal);

            Tracer.Dbg("Calling: PrivacySettings");
            FacebookAppPrivacySettingsInfo privacySettings = this.Api.GetUserApplicationPrivacySettings();

            FacebookUserInfo userInfo = new FacebookUserInfo(userProfile, privacySettings)
            {
                ProfilePicture = pictureApi
            };

            try
            {
                Tracer.Dbg("Calling: Permissions");

                // Failures from here on are logged and swallowed, so the user info is still
                // returned, with a partial or empty permission list.
                IList<ApiUserAppPermission> permissions = this.Api.GetApiUserAppPermissions();
                if (permissions != null)
                {
                    foreach (ApiUserAppPermission permission in permissions)
                    {
                        // IsMandatory comes from the requested permissions; a permission Facebook
                        // reports but that was never requested has no key match, so FirstOrDefault
                        // gives false.
                        userInfo.Permissions.Add(new FacebookUserInfo.PermissionStatus()
                        {
                            IsGranted = permission.IsEnabled,
                            IsMandatory = this.Permissions.Where(p => p.Key == permission.Permission).Select(p => p.Value).FirstOrDefault(),
                            Permission = permission.Permission
                        });
                    }
                }
                // Requested permissions that Facebook did not report are added as not granted; if
                // Email was requested and the response lists only PublicProfile, Email is added
                // with IsGranted false and IsMandatory true.
                foreach (var permission in this.Permissions)
                {
                    if ((!userInfo.Permissions.Any(p => p.Permission == permission.Key)))
                    {
                        userInfo.Permissions.Add(new FacebookUserInfo.PermissionStatus()
                        {
                            IsGranted = false,
                            IsMandatory = permission.Value,
                            Permission = permission.Key
                        });
                    }
                }
            }
            catch (Exception x)
            {
                Tracer.Error("AUTH_PERMER_SYSERROR", x, false);
            }

            return userInfo;
        }

        #endregion

        #region Event Handlers

        private void LoginService_AuthenticationDone(object sender, EventArgs<AuthenticationInfo> e)
        {
            // Any other status leaves Api as it was, which may be null.
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                // The as-cast gives null for tokens of another type, and then no API client is
                // created.
                var result = ((FacebookWebLoginVM)LoginService).AuthenticationTokens as FacebookOAuthResult;
                if (result != null)
                {
                    this.Api = new FacebookAPI(this.ApiVersion, this.ApplicationId, this.ServiceId, result.AccessToken);
                }
            }
        }

        #endregion

    }
}
