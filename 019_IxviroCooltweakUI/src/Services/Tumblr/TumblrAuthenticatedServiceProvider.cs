/*
 * Sets up Tumblr OAuth sign-in for derived providers. The constructor builds the OAuth client from
 * secured settings, derives an authorize URL that uses a fixed callback address, and hands it to a
 * web login view model whose completion event it subscribes to. When that view model reports
 * success with an authorized request token, the handler exchanges the token for an access token
 * and only then creates the API client, so Api stays null until a login succeeds.
 */
using System.Security;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Web.Social.Tumblr;

namespace Ixviro.Cooltweak.UI.Services.Tumblr
{
	public abstract class TumblrAuthenticatedServiceProvider : TumblrServiceProvider, IAuthenticationProvider
	{
		private static readonly string AutorizationSuccessUrl = "http://done";

		private static readonly string LogoutUrl = "https://www.tumblr.com/logout";
       
		private LoginBaseVM loginService;
		protected TumblrOAuth OAuth { get; private set; }
		protected TumblrAPI Api { get; private set; }

		public LoginBaseVM LoginService
		{
			get { return loginService; }
			private set { loginService = value; }
		}

		public AuthenticatedUserInfo AuthenticatedUser { get; set; }
		/// <summary>
		/// Null whenever AuthenticatedUser is unset or holds some other AuthenticatedUserInfo type.
		/// </summary>
		protected TumblrUserInfo User { get { return AuthenticatedUser as TumblrUserInfo; } }
		
		protected TumblrAuthenticatedServiceProvider(bool isCredentialCheckAllowed)
		{
			// Consumer key and secret come from the secured settings before the
			// OAuth client is built.
			OAuth = new TumblrOAuth(ApplicationSettings.Secured1a82f68e1de050c5ead8d3bc3a61de13, ApplicationSettings.Secured5f956ecc4360fc23ad79e045b4d8211c);

			var autorizeUrl = OAuth.GetOAuthAutorizeUrl(AutorizationSuccessUrl);
			LoginService = new TumblrWebLoginVM(autorizeUrl, LogoutUrl, OAuth)
			{
				IsCredentialCheckAllowed = isCredentialCheckAllowed,
				RequestTimeout = 10000
			};
			LoginService.AuthenticationDone += LoginService_AuthenticationDone;
		}

		public AuthenticatedUserInfo GetAuthenticatedUserInfo()
		{
			// Returns a new empty record on every call and does not read AuthenticatedUser.
			return new TumblrUserInfo();
		}

		private void LoginService_AuthenticationDone(object sender, Ixviro.Core.Utils.EventArgs<AuthenticationInfo> e)
		{
			if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
			{
				var reqToken = LoginService.AuthenticationTokens as TumblrOAuth.OAuthAuthorizedRequestToken;
				// Tokens of any other type are ignored, leaving Api at its previous value.
				if (reqToken != null)
				{
					var accessToken = OAuth.GetAccessToken(reqToken);
					Api = new TumblrAPI(ServiceId, accessToken);
				}
			}
		}
	}
}
