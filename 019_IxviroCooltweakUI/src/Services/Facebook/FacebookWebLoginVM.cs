/*
 * Drives a browser-based Facebook login. CheckUrl parses each URL it is given as an OAuth result
 * and stores it as the authentication tokens. It then raises the authentication-done notification
 * and, on success, may ask for the credentials to be saved. The constructor registers profile,
 * settings and privacy URL patterns in NewWindowUrlList, and login-host patterns that redirect to
 * the startup URL. ValidateAuthenticationForm runs a script in the loaded page, and
 * UpdateStartupUrl lets the startup address change after construction.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Core.Exceptions;
using Ixviro.Wpf;
using Ixviro.Web.Social;
using Ixviro.Web.Social.Facebook;
using Ixviro.Media;

namespace Ixviro.Cooltweak.UI.Services.Facebook
{
	public class FacebookWebLoginVM : WebBrowserLoginVM
	{
		#region fields
		/// <summary>
		/// Holds the last OAuth result from CheckUrl. It is reset to null when a URL fails to
		/// parse, so AuthenticationTokens never keeps a result after a non-OAuth page.
		/// </summary>
		private FacebookOAuthResult facebookOAuthResult;
		#endregion

		#region properties - FIBLO
		public override string LoginFieldClientSelector { get { return "[name='email']"; } }
		public override string PasswordFieldClientSelector { get { return "[name='pass']"; } }
		public override object AuthenticationTokens
		{
			get { return facebookOAuthResult; }
			// The setter ignores assignments, so the tokens change only through CheckUrl.
			protected set { }
		}
		#endregion

		#region methods - construction
		public FacebookWebLoginVM(string startupUrl, string logoutUrl)
			: base(startupUrl, logoutUrl, OnlineServices.FacebookGraphApi)
		{
			ServiceLoginDescriptionKey = "service_login_desc_facebook";
			// URLs to be ShellExec'ed.
			NewWindowUrlList.Add(new Regex(@"^https?://(www\.|apps\.)?facebook\.com/profile.php\?id=.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
			NewWindowUrlList.Add(new Regex(@"^https?://(www\.|apps\.)?facebook\.com/profile.php\?id=.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
			NewWindowUrlList.Add(new Regex(@"^https?://(www\.|apps\.)?facebook\.com/settings/.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
			NewWindowUrlList.Add(new Regex(@"^https?://(www\.|apps\.)?facebook\.com/privacy/.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));
			// URL redirections
			RedirectUrlList.Add(new KeyValuePair<Regex, string>(new Regex(@"^http://(coollogin\.facebook\.com|www\.coologin\.facebook\.com)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase), startupUrl));
			// The second pattern covers the apps. subdomain. Both patterns are anchored only at
			// the start and match only http, so any path after a matching host is redirected too.
			RedirectUrlList.Add(new KeyValuePair<Regex, string>(new Regex(@"^http://(apps\.coollogin\.facebook\.com|www\.apps\.coologin\.facebook\.com)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase), startupUrl));
		}
		#endregion

		#region methods
		/// <summary>
		/// Returns null when the URL is not an OAuth result, true for a successful result and false
		/// for a parsed failure.
		/// </summary>
		public override bool? CheckUrl(string url)
		{
			FacebookOAuthResult result;
			if (!FacebookOAuthResult.TryParse(url, out result))
			{
				facebookOAuthResult = null;
				return null;
			}
			facebookOAuthResult = result;
			// Authentication is reported for any parsed result, with failures mapped to Undefined
			// rather than to a failure status.
			OnAuthenticationDone(new AuthenticationInfo(facebookOAuthResult.IsSuccess ? AuthenticationInfo.AuthenticationStatuses.Success : AuthenticationInfo.AuthenticationStatuses.Undefined) { Login = (credentials == null ? null : credentials.Login) });
			// Credentials are offered for saving only after success, only when checking is
			// allowed, and only when both a login and a non-empty password are present.
			if (credentials != null && facebookOAuthResult.IsSuccess)
				if (IsCredentialCheckAllowed && !String.IsNullOrEmpty(credentials.Login) && credentials.Password != null && credentials.Password.Length > 0)
					OnSaveCredentialRequest(credentials);
			return facebookOAuthResult.IsSuccess;
		}
		/// <summary>
		/// Does nothing when there is no browser or no loaded document. Otherwise it calls the
		/// page's PerformApproval script with an empty-string argument.
		/// </summary>
		public override void ValidateAuthenticationForm(WebBrowser browser)
		{
			if (browser != null)
			{
				HtmlDocument browserDoc = browser.Document;
				if (browserDoc != null)
					browserDoc.InvokeScript("PerformApproval", new object[] { String.Empty });
			}
		}
		public void UpdateStartupUrl(string startupUrl)
		{
			// Rejects null or empty values with InvalidArgumentException, so StartupUrl is never
			// overwritten with a blank address.
			if (String.IsNullOrEmpty(startupUrl))
				throw new InvalidArgumentException("startupUrl", "Startup URL cannot be either 'null' or empty.");
			StartupUrl = startupUrl;
		}
		#endregion
	}
}
