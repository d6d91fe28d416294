/*
 * Logs in to the Picasa service with a user's login and password and reports the outcome as an
 * AuthenticationInfo. The constructor creates one PicasaService, named after the product and its
 * version, and AuthenticateInternal sets credentials on it and proves them with a real query.
 * Because the service object itself is exposed as the authentication token, callers receive the
 * same logged-in client.
 */
using System;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Core;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Localization;
using Ixviro.Web.Social.Google.Client;
using Ixviro.Web.Social.Google.Photos;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Services.Picasa
{
    /// <summary>
    /// Login view model whose authentication token is the PicasaService itself. Saved accounts are
    /// kept under OnlineServices.GoogleApi.
    /// </summary>
    public class PicasaRequestLoginVM : WebRequestLoginVM
    {
        #region Constantes

        public static readonly string SecuredKeyName = "PicasaAuth";

        #endregion

        #region Accesseurs

        public override object AuthenticationTokens
        {
            // Assigning this property has no effect; the value is always the service built in the
            // constructor.
            get { return Service; }
            // ReSharper disable once ValueParameterNotUsed
            protected set { }
        }

        protected PicasaService Service { get; private set; }

        #endregion

        #region Constructeurs

        public PicasaRequestLoginVM() : base(OnlineServices.GoogleApi)
        {
            Service = new PicasaService($"ixviro-{InstallSettings.ProductName}-{InstallSettings.ProductVersion}");
        }

        #endregion

        #region Méthodes

        protected override AuthenticationInfo AuthenticateInternal(UserAuthData id)
        {
            var result = new AuthenticationInfo();

            try
            {
                // A null password is passed on as null instead of being read through GetValue.
                Service.setUserCredentials(id.Login, id.Password == null ? null : id.Password.GetValue());

                // Querying the user's album feed makes the server check the credentials; reaching
                // the next line is the only test of success.
                var _query = new AlbumQuery(PicasaQuery.CreatePicasaUri(id.Login));
                Service.Query(_query);

                result.AuthenticationStatus = AuthenticationInfo.AuthenticationStatuses.Success;
            }
            catch (InvalidCredentialsException)
            {
                // Rejected credentials get a dedicated translated message; any other exception is
                // reported with its own message put into the general error text.
                result.AuthenticationStatus = AuthenticationInfo.AuthenticationStatuses.Failure;
                result.Messages.Add(Translator.GetString("OperationPicasaPublish_ConnectInvalidCredential"));
            }
            catch (Exception e)
            {
                result.AuthenticationStatus = AuthenticationInfo.AuthenticationStatuses.Failure;
                result.Messages.Add(string.Format(Translator.GetString("OperationPicasaPublish_ConnectError"), e.Message));
            }

            return result;
        }

        #endregion
    }
}
