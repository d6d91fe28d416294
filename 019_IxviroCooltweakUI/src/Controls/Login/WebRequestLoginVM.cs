/*
 * Drives a login form that checks a login and password through the subclass's
 * AuthenticateInternal, either on the calling thread via Authenticate or in the background via
 * AuthenticateWithCredential. Setting Login, Password or Message also raises change notices for
 * the derived IsValidateButtonEnabled and IsMessageVisible flags, so bound controls update. Both
 * paths store the credentials in the inherited credentials field, ask to save them on success when
 * IsCredentialCheckAllowed, and end with OnAuthenticationDone. The background path wraps the work
 * in OnLoading and OnLoaded and clears Password afterwards.
 */
using System;
using System.Text;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration.Tools;
using static Ixviro.Core.AsyncManager;
using Ixviro.Core.Exceptions;
using Ixviro.Core;

namespace Ixviro.Cooltweak.UI.Controls.Login
{
	public abstract class WebRequestLoginVM : LoginBaseVM
	{
		protected string login;
		protected string password;
		protected string message;

		public string Login
		{
			get { return login; }
			set
			{
				login = value;
				OnPropertyChanged("Login");
				OnPropertyChanged("IsValidateButtonEnabled");
			}
		}

		public string Password
		{
			get { return password; }
			set
			{
				password = value;
				OnPropertyChanged("Password");
				OnPropertyChanged("IsValidateButtonEnabled");
			}
		}

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				OnPropertyChanged("Message");
				OnPropertyChanged("IsMessageVisible");
			}
		}

		/// <summary>
		/// True only when both Login and Password are non-empty; for example, Login "a" with a null
		/// Password gives false.
		/// </summary>
		public bool IsValidateButtonEnabled
		{
			get { return !string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password); }
		}

		public bool IsMessageVisible
		{
			get { return !string.IsNullOrEmpty(Message); }
		}

		/// <summary>
		/// Always reports true; the setter ignores any value assigned.
		/// </summary>
		public override bool IsAuthenticationFormVisible
		{
			get { return true; }
			set { }
		}

		protected WebRequestLoginVM(OnlineServices onlineService)
			: base(AuthenticationTypes.WebRequest, onlineService) { }

		/// <summary>
		/// Runs AuthenticateInternal on the caller's thread, so any exception it throws reaches the
		/// caller and OnAuthenticationDone is not raised.
		/// </summary>
		public void Authenticate(UserAuthData id)
		{
			if (id == null || string.IsNullOrEmpty(id.Login))
				throw new InvalidArgumentException("AuthenticateWithCredential", "IDManager id must contain at least a Login field.");

			credentials = id;

			AuthenticationInfo infos = AuthenticateInternal(credentials);
			if (infos.AuthenticationStatus == AuthenticationInfo.AuthenticationStatuses.Success)
			{
				if (IsCredentialCheckAllowed)
					OnSaveCredentialRequest(credentials);
			}

			OnAuthenticationDone(infos);
		}

		protected abstract AuthenticationInfo AuthenticateInternal(UserAuthData id);

		/// <summary>
		/// A null id throws ArgumentNullException, and an empty Login throws
		/// InvalidArgumentException; only after both checks are the credentials stored and shown.
		/// </summary>
		public override void AuthenticateWithCredential(UserAuthData id, object context)
		{
			if (id == null)
				throw new ArgumentNullException("id", "An id instance is required for calling AuthenticateWithCredential method with Id:id and Context:context.");

			if (string.IsNullOrEmpty(id.Login))
				throw new InvalidArgumentException("AuthenticateWithCredential", "IDManager id must contain at least a Login field.");

			credentials = id;

			Login = id.Login;

			OnLoading(Translator.GetString("MSG_PleaseWait"));

			AsyncManager.StartAsync<UserAuthData, AsyncMethodResults<AuthenticationInfo>>(
				new AsyncMethodDelegate<UserAuthData, AsyncMethodResults<AuthenticationInfo>>(AuthenticateAsync),
				credentials,
				new AsyncMethodCallbackDelegate<AsyncMethodResults<AuthenticationInfo>>(OnAuthenticateAsyncDone));
		}

		/// <summary>
		/// Turns an exception into a Failure result with IsSuccess false, so the callback gets an
		/// error result instead of the exception.
		/// </summary>
		private AsyncMethodResults<AuthenticationInfo> AuthenticateAsync(UserAuthData credentials)
		{
			AsyncMethodResults<AuthenticationInfo> results = new AsyncMethodResults<AuthenticationInfo>(null);
			try
			{
				results.Data = AuthenticateInternal(credentials);
			}
			catch (Exception err)
			{
				results.IsSuccess = false;
				results.Error = err;
				results.Data = new AuthenticationInfo(AuthenticationInfo.AuthenticationStatuses.Failure);
			}

			return results;
		}

		private void OnAuthenticateAsyncDone(AsyncMethodResults<AuthenticationInfo> results)
		{
			AuthenticationInfo infos = results.Data;

			if (infos.AuthenticationStatus != AuthenticationInfo.AuthenticationStatuses.Success)
			{
				Message = Translator.GetString("MSG_AuthenticationFailed");
			}
			else
			{
				if (IsCredentialCheckAllowed)
					OnSaveCredentialRequest(credentials);
			}

			// Cleared after both success and failure, which also disables the validate button
			// until a new password is typed.
			Password = null;

			// Ends the loading state before OnAuthenticationDone is raised.
			OnLoaded();

			OnAuthenticationDone(infos);
		}
	}
}
