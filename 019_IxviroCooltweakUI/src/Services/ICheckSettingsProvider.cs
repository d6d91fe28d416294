/*
 * Extends the authentication provider with a user settings check returning a list of message
 * types.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.UI.Controls.Publishing;

namespace Ixviro.Cooltweak.UI.Services
{
	public interface ICheckSettingsProvider : IAuthenticationProvider
	{
		IList<CheckSettingsVM.MessageTypes> CheckUserSettings();
	}
}
