/*
 * Base classes for Picasa workflow services. The authenticated one builds a Picasa login view
 * model when constructed and listens for its AuthenticationDone event. On a successful result, it
 * creates the API client from the login's authentication tokens. GetAuthenticatedUserInfo reads
 * the user through that client, so it works only after a successful login.
 */
using System;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Core.Utils;
using Ixviro.Media;
using Ixviro.Web.Social.Google.Photos;
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Services.Picasa
{
    public abstract class PicasaServiceProvider : WorkflowServiceProviderBase
    {
        protected PicasaServiceProvider()
        {
        }
    }
    public abstract class PicasaAuthenticatedServiceProvider : PicasaServiceProvider, IAuthenticationProvider
    {
        private LoginBaseVM loginService;
        public LoginBaseVM LoginService
        {
            get { return this.loginService; }
            private set { this.loginService = value; }
        }

        protected Ixviro.Web.Social.Google.Picasa.PicasaAPI Api { get; private set; }

        #region Implementation of IAuthenticationProvider

        public AuthenticatedUserInfo AuthenticatedUser { get; set; }

        #endregion

        /// <summary>
        /// AuthenticatedUser cast to PicasaUserInfo: null when unset or when it holds another type.
        /// </summary>
        protected PicasaUserInfo User
        {
            get { return this.AuthenticatedUser as PicasaUserInfo; }
        }

        protected PicasaAuthenticatedServiceProvider(bool isCredentialCheckAllowed)
        {
            // The flag decides whether the login view model may check credentials; the handler is
            // attached at once so no completion is missed.
            this.LoginService = new PicasaRequestLoginVM { IsCredentialCheckAllowed = isCredentialCheckAllowed };
            this.LoginService.AuthenticationDone += this.LoginService_AuthenticationDone;
        }

        public AuthenticatedUserInfo GetAuthenticatedUserInfo()
        {
            var user = this.Api.GetUserInfo();
            return new PicasaUserInfo(user);
        }

        private void LoginService_AuthenticationDone(object sender, Core.Utils.EventArgs<AuthenticationInfo> e)
        {
            // Any status other than Success leaves Api as it was.
            if (e.Value.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
            {
                // The login's tokens are cast to PicasaService before being handed to the API
                // constructor.
                this.Api = new Ixviro.Web.Social.Google.Picasa.PicasaAPI(this.LoginService.AuthenticationTokens as PicasaService);
            }
        }
    }
}
