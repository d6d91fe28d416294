/*
 * Recycles the IIS application pool that hosts the running process through the IIS metabase ADSI
 * provider. RecycleCurrentApplicationPool first checks that the AppDomain name has the IIS form
 * and that the W3SVC metabase node exists. It then turns that name into a metabase application
 * path, reads the application's AppPoolId and invokes Recycle on that pool's entry, reporting
 * success as a bool.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Ixviro.Core.Utils;

namespace Ixviro.Core.IIS
{
    /// <summary>
    /// Application Pool Utilities
    /// </summary>
    public static class ApplicationPool
    {
        /// <summary>
        /// Recycles Current App Pool
        /// </summary>
        /// <returns></returns>
        public static bool RecycleCurrentApplicationPool()
        {
            bool result = false;
            try
            {
                if (IsRunningInAppPool())
                {
                    RecycleCurrentPool(GetCurrentAppPoolName());
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                // Any exception from the metabase lookup or from the Recycle call ends here and is
                // reported only as false.
                result = false;
            }
            return result;
        }
        private static bool IsRunningInAppPool()
        {
            String friendlyname = AppDomain.CurrentDomain.FriendlyName;
            // The prefix test comes first, so a process outside IIS returns false without touching
            // the metabase.
            if (friendlyname.StartsWith("/LM/W3SVC", StringComparison.Ordinal) == false)
            {
                return false;
            }
            return DirectoryEntry.Exists("IIS://localhost/W3SVC");
        }
        private static String GetCurrentAppPoolName()
        {
            String friendlyname = AppDomain.CurrentDomain.FriendlyName;
            friendlyname = friendlyname.Substring(4);
            int lastpos = friendlyname.Length + 1;
            // Each backward search starts just before the previous hit, so the second result is
            // the second-to-last hyphen; for "W3SVC/1/ROOT-1-1234" the Remove below leaves
            // "W3SVC/1/ROOT".
            lastpos = friendlyname.LastIndexOf("-", lastpos - 1, lastpos - 1, StringComparison.Ordinal);
            lastpos = friendlyname.LastIndexOf("-", lastpos - 1, lastpos - 1, StringComparison.Ordinal);
            //
            // Remove the trailing text, leaving just the application path
            friendlyname = "IIS://localhost/" + friendlyname.Remove(lastpos);
            DirectoryEntry appEntry = new DirectoryEntry(friendlyname);
            return appEntry.Properties["AppPoolId"].Value.ToString();
        }
        private static void RecycleCurrentPool(String appname)
        {
            DirectoryEntry appPool = new DirectoryEntry("IIS://localhost/W3SVC/AppPools/" + appname);
            // Recycle takes no arguments, hence the empty argument array.
            appPool.Invoke("Recycle", new object[0]);
        }
    }
}
