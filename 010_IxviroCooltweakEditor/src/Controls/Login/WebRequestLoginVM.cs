using Ixviro.Core.AsyncManager;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Cooltweak.Localization;
using Ixviro.Web.Social;
using System;
using System.Text;

namespace Ixviro.Cooltweak.Editor.Controls.Login
{
	/// <summary>
	/// Authenticate runs AuthenticateInternal on the caller's thread. AuthenticateWithCredential
	/// runs it in the background and finishes in OnAuthenticateAsyncDone.
	/// </summary>
	public abstract class WebRequestLoginVM : LoginBaseVM
	{
		#region > Propriétés

		protected string login;
		protected string password;
		protected string message;

		/// <summary>
		/// Login pour l'authentification
		/// </summary>
		public string Login
		{
			get
			{
				return login;
			}
			set
			{
				login = value;
				OnPropertyChanged("Login");
				// The validate button depends on both fields, so changing either one also raises
				// its notification.
				OnPropertyChanged("IsValidateButtonEnabled");
			}
		}

		/// <summary>
		/// Mot de passe pour l'authentification
		/// </summary>
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
				OnPropertyChanged("Password");
				OnPropertyChanged("IsValidateButtonEnabled");
			}
		}

		/// <summary>
		/// Message accompagnant la tentative d'identification
		/// </summary>
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
				OnPropertyChanged("Message");
				OnPropertyChanged("IsMessageVisible");
			}
		}

		/// <summary>
		/// Détermine si les champs login / password sont corrects
		/// </summary>
		public bool IsValidateButtonEnabled { get { return !string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password); } }

		/// <summary>
		/// Détermine si la zone de message est visible
		/// </summary>
		public bool IsMessageVisible { get { return !string.IsNullOrEmpty(Message); } }

		/// <summary>
		/// Détermine si le formulaire d'autentification doit être visible
		/// </summary>
		public override bool IsAuthenticationFormVisible
		{
			get { return true; }
			// The value is ignored and the form always stays visible.
			set { /* Impossible de changer l'état de la propriété, l'implementation de ILoginVM n'est pas respectée */ }
		}

		#endregion

		protected WebRequestLoginVM(string securedKeyname)
			: base(AuthenticationTypes.WebRequest, securedKeyname)
        {
        }

		/// <summary>
		/// Méthode générique pour l'identification d'un utilisateur
		/// </summary>
		/// <param name="id">Identifiants</param>
		/// <returns></returns>
		protected abstract AuthenticationInfo AuthenticateInternal(WebFormCredentials id);

		/// <summary>
		/// Authentifie l'utilisateur avec les paramètres transmis
		/// </summary>
		/// <param name="id">Identifiants</param>
		public void Authenticate(WebFormCredentials id)
		{
			// Only a login is required here. The password may still be empty.
			if (id == null || string.IsNullOrEmpty(id.Login))
				throw new InvalidArgumentException("WebRequestLoginVM_00001", "aucun identifiant n'a été transmis");

			// Stored first so that a later save request uses these credentials.
			this.credentials = id;

			var autInfo = AuthenticateInternal(this.credentials);

			// Credentials are saved only on success when IsCredentialCheckAllowed. A failure on
			// this path leaves Message and Password untouched.
			if (autInfo.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success && IsCredentialCheckAllowed)
				OnSaveCredentialRequest(this.credentials);

			OnAuthenticationDone(autInfo);
		}

		/// <summary>
		/// Authentifie l'utilisateur avec les paramètres transmis
		/// </summary>
		/// <param name="id">Identifiants</param>
		/// <param name="context">Contexte</param>
		public override void AuthenticateWithCredential(WebFormCredentials id, object context)
		{
			if (id == null || string.IsNullOrEmpty(id.Login))
				throw new InvalidArgumentException("WebRequestLoginVM_00001", "aucun identifiant n'a été transmis");

			this.credentials = id;

			this.Login = id.Login;

			// Paired with OnLoaded in OnAuthenticateAsyncDone.
			OnLoading(Translator.GetString("WebLoginWindow_Connecting"));

			// Returns at once, and the result arrives in OnAuthenticateAsyncDone.
			Core.AsyncManager.AsyncManager.StartAsync<WebFormCredentials, AsyncMethodResults<AuthenticationInfo>>(AuthenticateAsync, this.credentials, OnAuthenticateAsyncDone);
		}

		private AsyncMethodResults<AuthenticationInfo> AuthenticateAsync(WebFormCredentials credentials)
		{
			var arg = new AsyncMethodResults<AuthenticationInfo>(null);

			try
			{
				// Exceptions are recorded in the result instead of escaping the background call.
				arg.Data = AuthenticateInternal(credentials);
			}
			catch (Exception ex)
			{
				arg.IsSuccess = false;
				arg.Error = ex;
				arg.Data = new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Failure);
			}

			return arg;
		}

		private void OnAuthenticateAsyncDone(AsyncMethodResults<AuthenticationInfo> results)
		{
			var autInfo = results.Data;

			if (autInfo.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
			{
				if (IsCredentialCheckAllowed)
					OnSaveCredentialRequest(this.credentials);
			}
			else
			{
				// On any outcome other than success, the message is shown and the password
				// cleared, while Login is kept.
				Message = Translator.GetString("WebLoginWindow_SignInFailure");
				Password = null;
			}

			// OnLoaded runs before OnAuthenticationDone, so the loading state ends first.
			OnLoaded();
			OnAuthenticationDone(autInfo);
		}
	}
}
