/*
 * Handles the Twitter OAuth sign-in inside an embedded browser. CheckUrl inspects each URL it is
 * given; when the URL contains the authentication end address, it extracts oauth_verifier,
 * optionally offers the typed credentials for saving, and raises the authentication-done event.
 * The verifier is exposed through AuthenticationTokens, and script helpers click the authorize
 * button and submit the logout form.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Ixviro.Core.Exceptions;
using Ixviro.Tordalor.Editor.Controls;
using Ixviro.Tordalor.Editor.Controls.Login;
using System.Windows.Forms;
using Ixviro.Web.Social.Twitter;
using Ixviro.Core;

namespace Ixviro.Tordalor.Editor.Services
{
    /// <summary>
    /// Portail d'authentification OAuth avec Twitter permettant de gérer les connections à plusieurs utilisateurs
    /// </summary>
    public class TwitterWebLoginVM : WebBrowserLoginVM
    {
        public static readonly String SecuredKeyName = "TwitterOAuth";

        /// <summary>
        /// Holds the verifier from the last successful CheckUrl; it is reset to null whenever
        /// CheckUrl returns null.
        /// </summary>
        private String requestVerifier;

        #region Properties
        
        private TwitterService OAuth { get; set; }

        public String AuthEndUrl { get; set; }

        public override String LoginFieldClientSelector { get { return "document.getElementById('username_or_email')"; } }

        public override String PasswordFieldClientSelector { get { return "document.getElementById('password')"; } }

        /// <summary>
        /// Returns the stored verifier; values assigned through the setter are discarded.
        /// </summary>
        public override Object AuthenticationTokens { get { return this.requestVerifier; } protected set { } }

        #endregion 

        #region Initialisation

        /// <summary>
        /// Both the OAuth service and the end URL are required. The patterns registered below are
        /// case-insensitive and anchored at both ends, so a URL matches only when its path ends in
        /// /signup (optionally followed by a query), /home, /account/resend_password,
        /// /settings/applications, /tos or /privacy.
        /// </summary>
        public TwitterWebLoginVM(String startupUrl, String logoutUrl, TwitterService oauth, String authEndUrl)
            : base(startupUrl, logoutUrl, TwitterWebLoginVM.SecuredKeyName)
        {
            if (oauth == null)
            {
                throw new InvalidArgumentException("TwitterWebLoginVM_00001", "Aucun gestionnaire oauth n'a été transmis");
            }

            if (String.IsNullOrEmpty(authEndUrl))
            {
                throw new InvalidArgumentException("TwitterWebLoginVM_00002", "Aucun url de fin d'authentification n'a été transmise");
            }

            this.OAuth = oauth;

            this.AuthEndUrl = authEndUrl;
            
            this.NewWindowUrlList.Add(new Regex(@"^.+/signup(\?.+)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
            this.NewWindowUrlList.Add(new Regex(@"^.+/home$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
            this.NewWindowUrlList.Add(new Regex(@"^.+/account/resend_password$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
            this.NewWindowUrlList.Add(new Regex(@"^.+/settings/applications$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
            this.NewWindowUrlList.Add(new Regex(@"^.+/tos$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
            this.NewWindowUrlList.Add(new Regex(@"^.+/privacy$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant));
        }

        #endregion

        #region WebBrowserLoginVM Members

        /// <summary>
        /// Has three results: true when the end URL carries a verifier, false when it carries no
        /// verifier but a non-empty denied parameter, and null in every other case, including an
        /// end URL with neither. The end URL is matched as a substring anywhere in url.
        /// </summary>
        public override bool? CheckUrl(String url)
        {
            if (url.Contains(this.AuthEndUrl))
            {
                var uRLBuilder = new UrlBuilder(url);

                //Récupèrer le verifier oauth
                var requestVerifier = uRLBuilder.QueryString["oauth_verifier"];

                //Quand oauth_verifier ne contient aucune valeur
                if (String.IsNullOrEmpty(requestVerifier))
                {
                    //vérifier si l'utilisateur à refusé la connexion, dans ce cas, retourner faux
                    if (!String.IsNullOrEmpty(uRLBuilder.QueryString["denied"]))
                    {
                        return false;
                    }
                }
                else
                {
                    // Credentials are offered for saving only when checking is allowed and both
                    // the login and the password are non-empty; this happens before the verifier
                    // is stored and the done event is raised.
                    if (this.IsCredentialCheckAllowed && this.credentials != null && !String.IsNullOrEmpty(this.credentials.Login) && !String.IsNullOrEmpty(this.credentials.Password))
                    {
                        this.OnSaveCredentialRequest(credentials);
                    }

                    //Définir le token alloué par l'authorization
                    this.requestVerifier = requestVerifier;

                    //Signaler la fin de l'authentification
                    this.OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Success));

                    return true;
                }
            }
            
            this.requestVerifier = null;
            
            return null;
        }

        /// <summary>
        /// Clicks the element with id allow through eval; nothing happens when the browser or its
        /// document is missing.
        /// </summary>
        public override void ValidateAuthenticationForm(WebBrowser browser)
        {
            if (browser != null && browser.Document != null)
            {
                browser.Document.InvokeScript(@"eval", new Object[] { @"document.getElementById('allow').click()" });
            }
        }

        /// <summary>
        /// Only an exact string match with LogoutUrl triggers the scripted submit of the form whose
        /// action ends in logout; the method then returns false, and it returns true for every
        /// other page.
        /// </summary>
        public override bool OnBrowserDocumentLoaded(WebBrowser browser)
        {
            if (browser != null && browser.Document != null && browser.Url.ToString() == this.LogoutUrl)
            {
                browser.Document.InvokeScript(@"eval", new Object[] { @"$('form[action$=logout] :submit').click()" });

                return false;
            }

            return true;
        }

        #endregion
    }
}
