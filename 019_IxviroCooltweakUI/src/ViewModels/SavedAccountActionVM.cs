/*
 * Holds one action offered for a saved account entry, pairing the account login with the kind of
 * action.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Wpf.ViewModels;
using System;

namespace Ixviro.Cooltweak.UI.ViewModels
{
	/// <summary>
	/// VM pour actions dans les items liste SavedAccountVM
	/// </summary>
	public class SavedAccountActionVM : BaseVM
	{
		#region PROPRIETES

		public string Login
		{
			get; set;
		}

		public string ActionLabel
		{
			get
			{
				// The label is looked up by passing the Action value to Translator.GetString.
				return Translator.GetString(Action);
			}
		}

		public AccountEntryActions Action
		{
			get; set;
		}
		#endregion

		#region ENUM

		public enum AccountEntryActions
		{
			None,
			DeleteItem,
		}
		#endregion
	}
}
