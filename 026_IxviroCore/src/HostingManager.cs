/*
 * Finds the ASP.NET hosting trust level that the running code is granted.
 */
using System.Security;
using System.Web;
using System.Security.Permissions;

namespace Ixviro.Core
{
	public class HostingManager
	{
		/// <summary>
		/// http://stackoverflow.com/questions/293048/using-code-to-determine-net-trust-level
		/// </summary>
		public static AspNetHostingPermissionLevel GetCurrentTrustLevel()
		{
			// Levels are tried from highest to lowest, so the first Demand that does not throw
			// SecurityException gives the highest granted level. None is returned when every
			// demand fails.
			foreach (AspNetHostingPermissionLevel trustLevel in
					new AspNetHostingPermissionLevel[] {
						AspNetHostingPermissionLevel.Unrestricted,
						AspNetHostingPermissionLevel.High,
						AspNetHostingPermissionLevel.Medium,
						AspNetHostingPermissionLevel.Low,
						AspNetHostingPermissionLevel.Minimal
					})
			{
				try
				{
					new AspNetHostingPermission(trustLevel).Demand();
				}
				catch (SecurityException)
				{
					continue;
				}

				return trustLevel;
			}

			return AspNetHostingPermissionLevel.None;
		}
	}
}
