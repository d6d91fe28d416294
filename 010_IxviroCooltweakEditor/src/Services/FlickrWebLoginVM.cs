namespace Ixviro.Cooltweak.Editor.Services
{
    #region Namespaces

    using System;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Controls.Login;
    using Core;

    #endregion

    /// <summary>
    /// ViewModel associé à la fenêtre d'authentification de l'application pour Flickr via le navigateur web
    /// </summary>
    public class FlickrWebLoginVM : WebBrowserLoginVM
    {
        // Nom du fichier de sauvegarde des credentials saisies d'un utilisateur
        public static readonly string SecuredKeyName = "FlickrOAuth";

        /// <summary>
        /// This is tested as a substring of the visited url, so any extra query parameters, such as
        /// frob, still match.
        /// </summary>
        private static readonly string ServiceSuccessUrl = "http://www.product-site.example/Internal/OAuth.aspx?oan=FlickrOAuth";

        /// <summary>
        /// The token taken from the frob query parameter of the success url. It is exposed as
        /// AuthenticationTokens and cleared on any other url.
        /// </summary>
        private string Frob;

        public override string LoginFieldClientSelector
        {
            get { return "document.getElementById('username')"; }
            
        }

        public override string PasswordFieldClientSelector
        {
            get { return "document.getElementById('passwd')"; }
        }

        public override object AuthenticationTokens
        {
            get
            {
                return Frob;
            }

            // Assignments are ignored. Only CheckUrl sets the token.
            protected set { }
        }

        public FlickrWebLoginVM(string startupUrl, string logoutUrl)
            : base(startupUrl, logoutUrl, SecuredKeyName)
        {
            // Ajoute les url qui doivent être affichées dans une nouvelle fenêtre du navigateur web
            NewWindowUrlList.Add(new Regex(@"^.*[a-z\.]*yahoo\.com/?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
            NewWindowUrlList.Add(new Regex(@"^.*help.yahoo.com/.*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
        }

        /// <summary>
        /// There are three outcomes. The success url with a non-empty frob returns true. The
        /// success url without a frob raises Failure and returns false. Any other url clears the
        /// frob and returns null without raising AuthenticationDone.
        /// </summary>
        public override Nullable<bool> CheckUrl(string url)
        {
            // Vérifie le pattern d'url du succès
            if (url.Contains(ServiceSuccessUrl))
            {
                var urlBuilder = new UrlBuilder(url);
                if (!string.IsNullOrEmpty(urlBuilder.QueryString["frob"]))
                {
                    // The frob is stored before the events are raised, so handlers reading
                    // AuthenticationTokens already see it.
                    Frob = urlBuilder.QueryString["frob"];

                    // Sauvegarde les credentials si IsCredentialCheckAllowed = true
                    if (IsCredentialCheckAllowed && credentials != null)
                    {
                        // Credentials are saved only when both login and password are non-empty,
                        // so a partial capture is never sent.
                        if (!string.IsNullOrEmpty(credentials.Login) && !string.IsNullOrEmpty(credentials.Password))
                        {
                            OnSaveCredentialRequest(credentials);
                        }
                    }

                    OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Success));
                    return true;
                }
                else
                {
                    OnAuthenticationDone(new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Failure));
                    return false;
                }
            }

            // Efface la frob
            Frob = null;

            // Valeur par défaut lorsqu'aucune url de succès n'a été rencontrée
            return null;
        }

        public override void ValidateAuthenticationForm(WebBrowser browser)
        {
            // Si le document browser n'est pas initialisé, on sort
            if (browser == null || browser.Document == null)
            {
                return;
            }            

            // Soumet le formulaire d'authentification
            browser.Document.InvokeScript("eval", new object[] { "document.getElementById('.save').click()" });
        }

        /// <summary>
        /// The check is exact string equality with LogoutUrl, so a url differing by case, trailing
        /// slash or query is not filtered.
        /// </summary>
        public override bool OnBrowserNavigated(WebBrowser browser)
        {
            // Filtre l'url de logout pour empêcher le browser de déclencher une action dessus
            if (browser != null && browser.Url.ToString() == LogoutUrl)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// On the logout page, the element named 'go' is clicked and processing stops. On other
        /// pages, the login form is checked.
        /// </summary>
        public override bool OnBrowserDocumentLoaded(WebBrowser browser)
        {
            // Traite uniquement un document browser initialisé
            if (browser != null && browser.Document != null)
            {
                // Vérifie si l'url en cours correspond à la demande de logout
                if (browser.Url.ToString() == LogoutUrl)
                {
                    // Valide la fin de la demande de logout
                    browser.Document.InvokeScript("eval", new object[] { "document.getElementsByName('go')[0].click()" });

                    // Stop la navigation vers l'url
                    return false;
                }

                // Si le formulaire d'authentification est disponible
                if (this.IsAuthenticationFormEnabled(browser))
                {
                    // Traite le cas du service yahoo où le login est situé dans un paragraphe au lieu d'un input
                    string loginNode = browser.Document.InvokeScript("eval",
                                                                              new string[]
                                                                                  {"document.getElementById('username').nodeName"}) +
                                              "";
                    // A paragraph instead of an input means the field cannot be filled. The first
                    // link inside 'other' is followed, and false stops handling of this page.
                    if (loginNode.ToLowerInvariant() == "p")
                    {
                        browser.Document.InvokeScript("eval",
                                                      new string[]
                                                          {"(document.getElementById('other').getElementsByTagName('a')[0]).click()"});
                        return false;
                    }

                    
                }
            }

            // Autorise la navigation
            return true;
        }       
    }
}
