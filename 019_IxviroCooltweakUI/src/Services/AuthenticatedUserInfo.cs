/*
 * Abstract read-only description of a user: identifier, display name and picture path.
 */
using System;

namespace Ixviro.Cooltweak.UI.Services
{
	public abstract class AuthenticatedUserInfo
	{
		public abstract String Id { get; }

		public abstract String DisplayName { get; }

		public abstract String ProfilePicturePath { get; }
	}
}
