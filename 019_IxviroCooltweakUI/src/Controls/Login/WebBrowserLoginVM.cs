using Ixviro.Cooltweak.Common;
namespace Ixviro.Cooltweak.UI.Controls.Login
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Configuration;
    using Configuration.Tools;
    using Core;
    using Core.Exceptions;
    using UI.ViewModels;
    using Services;

    #endregion

    /// <summary>
    /// Browser-based login. The url lists decide which pages are blocked, opened in a new window or
    /// redirected. The login form is read and filled by evaluating the subclass selector
    /// expressions as script in the page.
    /// </summary>
    public abstract class WebBrowserLoginVM : LoginBaseVM
    {
        /// <summary>
        /// The lists are exposed mutable so subclasses can add patterns, as FlickrWebLoginVM does
        /// in its constructor.
        /// </summary>
        private readonly IList<Regex> blockedUrlList = new List<Regex>();

        /// <summary>
        /// Get list of regexp to test for url that must be blocked
        /// </summary>
        public IList<Regex> BlockedUrlList
        {
            get { return this.blockedUrlList; }
        }

        private readonly IList<Regex> newWindowUrlList = new List<Regex>();

        /// <summary>
        /// Get list of regexp to test for url to open on a new browser windows
        /// </summary>
        public IList<Regex> NewWindowUrlList
        {
            get { return this.newWindowUrlList; }
        }

        /// <summary>
        /// Each pair holds a pattern and a target url. Order matters, since GetRedirectUrl returns
        /// the value of the first matching pair.
        /// </summary>
        private readonly IList<KeyValuePair<Regex, string>> redirectUrlList = new List<KeyValuePair<Regex, string>>();

        /// <summary>
        /// Get list of regexp to test for url to redirect
        /// </summary>
        public IList<KeyValuePair<Regex, string>> RedirectUrlList
        {
            get { return this.redirectUrlList; }
        }

        /// <summary>
        /// Get or set timeout max allowed by driver to receive access token from provider
        /// </summary>
        public long RequestTimeout { get; set; }

        /// <summary>
        /// Get service page url
        /// </summary>
        public string StartupUrl { get; protected set; }

        /// <summary> 
        /// Get service logout page url
        /// </summary>
        public string LogoutUrl { get; protected set; }

        /// <summary>
        /// Get login field client selector on provider login form page (for client script)
        /// </summary>
        public abstract string LoginFieldClientSelector { get; }

        /// <summary>
        /// Get password field client selector on provider login form page (for client script)
        /// </summary>
        public abstract string PasswordFieldClientSelector { get; }

        /// <summary>
        /// Get or set whether authentication form is visible
        /// </summary>
        public override bool IsAuthenticationFormVisible { get; set; }        

        protected WebBrowserLoginVM(string startupUrl, string logoutUrl, OnlineServices onlineService)
            : base(AuthenticationTypes.WebBrowser, onlineService)
        {
            // Only the startup url is required. LogoutUrl may be null or empty.
            if (string.IsNullOrEmpty(startupUrl))
            {
                throw new InvalidArgumentException("WebBrowserLoginVM_00001", "Aucune url de départ n'a été transmise");
            }

            this.StartupUrl = startupUrl;
            this.LogoutUrl = logoutUrl;
        }

        /// <summary>
        /// Check if an url must be blocked
        /// </summary>
        public virtual bool IsBlockedUrl(string url)
        {
            // Url vide ou liste des urls bloquées vide => retour false
            if (string.IsNullOrEmpty(url) || this.BlockedUrlList.Count == 0)
            {
                return false;
            }

            // Patterns are tested in list order and the scan stops at the first match. IsMatch
            // searches the whole url unless the pattern is anchored.
            foreach (var regex in this.BlockedUrlList)
            {
                if (regex.IsMatch(url))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if an url must be displayed on a new browser window
        /// </summary>
        public virtual bool IsNewWindowUrl(string url)
        {
            // Url vide ou liste des urls à ouvrir sur une nouvelle fenêtre browser vide => retour false
            if (string.IsNullOrEmpty(url) || this.NewWindowUrlList.Count == 0)
            {
                return false;
            }

            foreach (var regex in this.NewWindowUrlList)
            {
                if (regex.IsMatch(url))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if an url must be redirected
        /// </summary>
        public virtual string GetRedirectUrl(string url)
        {
            // Url vide ou liste des urls à rediriger vide => retour null
            if (string.IsNullOrEmpty(url) || this.RedirectUrlList.Count == 0)
            {
                return null;
            }

            // The first match wins. Null means no redirect, and it is also returned for a null or
            // empty url.
            foreach (var redirect in this.RedirectUrlList)
            {
                if (redirect.Key.IsMatch(url))
                {
                    return redirect.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Send authentication http error
        /// </summary>
        public void NotifyHttpError(string code)
        {
            // Determine le type d'erreur
            ProviderWebException.ErrorTypes errorType = ProviderWebException.ErrorTypes.BadResponse;
            // Only the exact, case-sensitive code "TimeOut" maps to Timeout. Any other code,
            // including null, is reported as BadResponse.
            if (code == "TimeOut")
            {
                errorType = ProviderWebException.ErrorTypes.Timeout;
            }

            // Notifie l'inteface de l'erreur
            var error = new InteractiveWorkflowVM.DialogErrorInfo("WebBrowserLogin.LoginHttpError",
                                                                  InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
            {
                Description = ProviderWebException.GetDescription(errorType),
                IsModal = true,
                MessageButtons = Controls.Dialogs.UserMessageBoxVM.DialogButtons.Close | Controls.Dialogs.UserMessageBoxVM.DialogButtons.Retry,
                Title = Translator.GetString("ProviderWebException_ImpossibleToConnect")
            };
            // The error is modal and offers Close and Retry. Acting on the chosen button is left
            // to the listeners of Error.
            OnError(error);
        }

        /// <summary>
        /// Callback when browser navigate on new url
        /// Return false to abort browsing on new url
        /// </summary>
        public virtual bool OnBrowserNavigated(WebBrowser browser)
        {
            // By default every navigation is allowed. Overrides return false to stop it.
            return true;
        }

        /// <summary>
        /// Callback when browser has finished loading document
        /// Return false to abort
        /// </summary>
        public virtual bool OnBrowserDocumentLoaded(WebBrowser browser)
        {
            return true;
        }

        /// <summary>
        /// Check authentication form credentials
        /// </summary>
        public virtual void CheckCredentials(WebBrowser browser)
        {
            // When checking is disabled, the stored credentials are left untouched.
            if (!this.IsCredentialCheckAllowed)
            {
                return;
            }

            var login = this.GetAuthenticationFormData(browser);
            if (login != null)
            {
                // A null read keeps the credentials captured earlier instead of clearing them.
                credentials = new UserAuthData { Login = login.Login, Password = login.Password.ToSecureString() };
            }
        }

        /// <summary>
        /// Check if authentication form is enabled
        /// </summary>
        public virtual bool IsAuthenticationFormEnabled(WebBrowser browser)
        {
            // Si le document browser n'est pas initialisé, retourne false
            if (browser == null || browser.Document == null)
            {
                return false;
            }

            // Get last workflow data for client headers metrics
            var workflowData = Enumerable.LastOrDefault(ApplicationStatistics.Engine.Workflows);
            // LastOrDefault gives null when no workflow has been recorded yet. In that case the
            // browser version is simply not stored.
            if (workflowData != null)
            {
                workflowData.UIBrowserVersion = browser.Version.ToString();
            }

            // Récupère la présence des champs de formulaires, s'ils sont vide, la méthode retourne false
            var isLoginFieldPresent = !string.IsNullOrEmpty(browser.Document.InvokeScript("eval", new[] { LoginFieldClientSelector }) + "");
            // Appending "" turns a null script result into an empty string. A selector whose
            // element is missing therefore counts as absent instead of throwing.
            var isPasswordFieldPresent = !string.IsNullOrEmpty(browser.Document.InvokeScript("eval", new[] { PasswordFieldClientSelector }) + "");

            return isLoginFieldPresent && isPasswordFieldPresent;
        }

        /// <summary>
        /// Récupère les données du formulaire d'authentification
        /// </summary>
        public virtual WebFormCredentials GetAuthenticationFormData(WebBrowser browser)
        {
            // Si le document browser n'est pas initialisé, retourne null
            if (browser == null || browser.Document == null)
            {
                return null;
            }

            // Si le formulaire d'authentification n'est pas disponible, retourne null
            if (!this.IsAuthenticationFormEnabled(browser))
            {
                return null;
            }

            // Retourne le login et mot de passe fournit dans la page
            return new WebFormCredentials
                       {
                           Login = browser.Document.InvokeScript("eval", new[] { LoginFieldClientSelector + ".value" }) + "",
                           Password = browser.Document.InvokeScript("eval", new[] { PasswordFieldClientSelector + ".value" }) + ""
                       };
        }

        /// <summary>
        /// Set login and password in website form
        /// </summary>
        public virtual void SetAuthenticationFormData(WebFormCredentials data, WebBrowser browser)
        {
            // Si le document browser n'est pas initialisé, on sort
            if (browser == null || browser.Document == null)
            {
                return;
            }

            // Si le formulaire d'authentification n'est pas disponible, on sort
            if (!this.IsAuthenticationFormEnabled(browser))
            {
                return;
            }

            // Saisit les credentials dans le formulaire de la page
            browser.Document.InvokeScript("eval", new[] { LoginFieldClientSelector + ".value = '" + EscapeScriptString(data.Login) + "'" });
            browser.Document.InvokeScript("eval",
                                          new[] { PasswordFieldClientSelector + ".value = '" + EscapeScriptString(data.Password) + "'" });
        }

        /// <summary>
        /// Echappe une valeur pour l'insérer dans une chaîne javascript entre apostrophes
        /// </summary>
        private static string EscapeScriptString(string value)
        {
            // Null stays null. Concatenated into the script it yields '' (an empty string), so a
            // null login or password clears the field.
            if (value == null)
            {
                return null;
            }

            // Backslashes must be doubled first, or the backslashes added for quotes would be
            // doubled too. Example: it's becomes it\'s, and a\b becomes a\\b. Line breaks are
            // escaped because a quoted script string cannot span lines.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public override void AuthenticateWithCredential(UserAuthData data, object context)
        {
            // A context that is not a WebBrowser becomes null, and the overload then throws
            // InvalidArgumentException.
            AuthenticateWithCredential(data == null ? null : new WebFormCredentials { Login = data.Login, Password = data.Password == null ? null : data.Password.GetValue() }, context as WebBrowser);
        }

        /// <summary>
        /// WinInet status codes the browser reports on a failed navigation.
        /// </summary>
        public enum WinInetErrors
        {
            Undefined = 0,
            HTTP_STATUS_OK = 200
        }

        /// <summary>
        /// Url to send the browser to after a navigation error; null leaves the error shown.
        /// </summary>
        public virtual string OnErrorRedirectUrl(string errorUrl, WinInetErrors errorCode)
        {
            return null;
        }

        /// <summary>
        /// Set login and password in website form and submit form
        /// </summary>
        public virtual void AuthenticateWithCredential(WebFormCredentials data, WebBrowser browser)
        {
            // Si le paramètre browser est nullle, on lance une exception
            if (browser == null)
            {
                throw new InvalidArgumentException("WebBrowserLoginVM_00002",
                                                   "Aucune instance de browser n'a été transmise");
            }

            // Saisit les crédentials dans la fenêtre
            this.SetAuthenticationFormData(data, browser);

            // Valide le formulaire
            this.ValidateAuthenticationForm(browser);
        }

        public abstract Nullable<bool> CheckUrl(string url);

        /// <summary>
        /// Called by AuthenticateWithCredential only after the fields have been filled.
        /// </summary>
        public abstract void ValidateAuthenticationForm(WebBrowser browser);
    }
}
