/*
 * Finds the highest ASP.NET hosting trust level granted to the running code by demanding each
 * level from Unrestricted down to Minimal, returning the first that succeeds, or None when every
 * demand fails.
 */
using System.Security;
using System.Web;

namespace Ixviro.Core
{
    public class HostingManager
    {
        public static AspNetHostingPermissionLevel GetCurrentTrustLevel()
        {
            var trustLevels = new[]
            {
                AspNetHostingPermissionLevel.Unrestricted,
                AspNetHostingPermissionLevel.High,
                AspNetHostingPermissionLevel.Medium,
                AspNetHostingPermissionLevel.Low,
                AspNetHostingPermissionLevel.Minimal
            };

            for (int i = 0; i < trustLevels.Length; i++)
            {
                AspNetHostingPermissionLevel level = trustLevels[i];
                try
                {
                    // Demand throws SecurityException when the level is not granted, and the empty
                    // catch then moves on to the next, lower level.
                    new AspNetHostingPermission(level).Demand();
                    return level;
                }
                catch (SecurityException) { }
            }

            return AspNetHostingPermissionLevel.None;
        }
    }
}
