/*
 * Base classes for services that run their workflow against Facebook. The authenticated variant
 * builds a web login view model from a token login URL for the requested permissions and listens
 * for its result. A successful login with a Facebook OAuth token creates the FacebookAPI client.
 * GetAuthenticatedUserInfo relies on that client, so it can only be used after such a login.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Utils;
using Ixviro.Web.Social;
using System.Collections.Generic;
using Ixviro.Cooltweak.Editor.Controls.Login;
using EventArgs = Ixviro.Core.Utils.EventArgs;

namespace Ixviro.Cooltweak.Editor.Services
{
    public abstract class FacebookServiceProvider : WorkflowServiceProviderBase
    {
        protected FacebookServiceProvider()
        {
        }

    }

    public abstract class FacebookAuthenticatedServiceProvider : FacebookServiceProvider, IAuthenticationProvider
    {
        static readonly string LogoutUrl = "http://www.facebook.com/logout.php";


        LoginBaseVM loginService;
        public LoginBaseVM LoginService
        {
            get { return loginService; }
            private set { loginService = value; }
        }

        /// <summary>
        /// Stays null until LoginService_AuthenticationDone receives a successful status together
        /// with a FacebookOAuthResult token.
        /// </summary>
        protected FacebookAPI Api { get; private set; }
        public AuthenticatedUserInfo AuthenticatedUser{get;set;}

    	protected FacebookUserInfo User
    	{
    		// Null when AuthenticatedUser is unset or holds another kind of user info.
    		get { return AuthenticatedUser as FacebookUserInfo; }
    	}

        protected FacebookAuthenticatedServiceProvider(List<FacebookPermissions> permissions, bool isCredentialCheckAllowed)
        {
            var loginUrl = FacebookAPI.GetTokenLoginUrl(ApplicationSettings.FacebookAppId, permissions).ToString();
            LoginService = new FacebookWebLoginVM(loginUrl, LogoutUrl)
                               {
                                   IsCredentialCheckAllowed = isCredentialCheckAllowed,
                                   RequestTimeout = 15000
                               };
            LoginService.AuthenticationDone += LoginService_AuthenticationDone;

        }


        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            // Requires Api, which means a prior successful login. The profile and the app privacy
            // settings are fetched in two calls and combined into one FacebookUserInfo.
            Web.Social.FacebookUserInfo user = Api.GetUserInfo();
            FacebookAppPrivacySettingsInfo priv = Api.GetUserApplicationPrivacySettings();
            
            return new FacebookUserInfo( user,   priv);
        }

        

		void LoginService_AuthenticationDone(object sender, EventArgs<AuthenticationInfo> e)
		{
			// Other statuses are ignored and Api keeps its previous value. On success, tokens that
			// are not a FacebookOAuthResult also leave Api unchanged.
			if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
			{
				var t = LoginService.AuthenticationTokens as Web.Social.Facebook.FacebookOAuthResult;
				if (t == null)
					return;
				Api = new FacebookAPI(ApplicationSettings.FacebookAppId, ServiceId, t.AccessToken);
			}
		}

    }
}
