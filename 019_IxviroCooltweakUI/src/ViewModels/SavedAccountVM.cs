#region NS

using System;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Wpf.ViewModels;
using System.ComponentModel;
using System.Collections.Generic;

#endregion

namespace Ixviro.Cooltweak.UI.ViewModels
{
	/// <summary>
	/// VM referencing saved account
	/// </summary>
	public class SavedAccountVM : BaseVM, IEquatable<SavedAccountVM>, INotifyPropertyChanged
	{
		#region FIELDS

		/// <summary>
		/// Display limit for login and name; longer text is cut to 20 characters plus "...", so a
		/// 25-character login shows as 23 characters.
		/// </summary>
		private const int MAX_CHARS = 20;

		protected string login;
		protected string displayName;
		protected string profileImagePath;

		private bool isEnabled = false;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// To allow binding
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
				// Both derived properties depend on Login, so bindings to them must be told to
				// refresh too.
				OnPropertyChanged("DisplayLogin");
				OnPropertyChanged("TooltipDisplayLogin");
			}
		}

		/// <summary>
		/// To allow binding
		/// </summary>
		public string DisplayLogin
		{
			get
			{
				// A null login displays as empty text instead of throwing on Length.
				string result = Login ?? string.Empty;

				if(result.Length > MAX_CHARS)
				{
					result = result.Substring(0, MAX_CHARS) + "...";
				}

				return result;
			}
		}

		/// <summary>
		/// To allow binding
		/// </summary>
		public string DisplayName
		{
			get
			{			   
				// Null or empty names are returned unchanged, so a null name stays null for the
				// binding.
				if(!string.IsNullOrEmpty(displayName))
				{
					string result = displayName;

					if(result.Length > MAX_CHARS)
					{
						result = result.Substring(0, MAX_CHARS) + "...";
					}

					return result;
				}
				else
				{
					return displayName;
				}
			}
			set
			{
				displayName = value;
				OnPropertyChanged("DisplayName");
			}
		}

		/// <summary>
		/// To allow binding
		/// </summary>
		public string ProfileImagePath
		{
			get
			{
				return profileImagePath;
			}
			set
			{
				profileImagePath = value;
				OnPropertyChanged("ProfileImagePath");
			}
		}

		/// <summary>
		/// To allow binding
		/// </summary>
		public string TooltipDisplayLogin
		{
			get
			{
				// The tooltip shows the full login, not the shortened one.
				return string.Format(Translator.GetString("accountTooltip"), Login);
			}
		}

		/// <summary>
		/// To allow binding
		/// </summary>
		public IList<SavedAccountActionVM> MenuActions
		{
			get
			{
				// A new list and action are built on every read, so the delete action always
				// carries the current login.
				return new List<SavedAccountActionVM>() { new SavedAccountActionVM() { Login = this.Login, Action = SavedAccountActionVM.AccountEntryActions.DeleteItem } };
			}
		}

		/// <summary>
		/// To allow binding
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				isEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}

		#endregion

		#region CONSTRUCTORS

		/// <summary>
		/// Default constructor
		/// </summary>
		public SavedAccountVM() { }

		/// <summary>
		/// Specialized constructor
		/// </summary>
		/// <param name="credentials"></param>
		public SavedAccountVM(UserAuthData credentials)
		{
			// A null credential leaves every field at its default rather than throwing.
			if(credentials == null)
				return;

			Login = credentials.Login;
			DisplayName = credentials.DisplayName;
			ProfileImagePath = credentials.ProfileImagePath ;
		}
		#endregion

		#region IEquatable --------------------------------------------------------------------------------------------
		/// <summary>
		/// Tests if this object is equal to another.
		/// Used for Dictionary.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(SavedAccountVM other)
		{
			if(other != null)
				return other.Login == Login;
			return false ;
		}

		/// <summary>
		/// Gets the hash code of this object.
		/// Used for Dictionary.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the same key Equals compares, with null treated as empty so a login-less
			// entry still hashes.
			return (Login ?? "").GetHashCode();
		}
		#endregion
	}
}
