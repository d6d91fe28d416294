using System.Linq;
using System.Management;

namespace Ixviro.Core.Utils
{
    /// <summary>
    /// Reads values from Windows Management Instrumentation.
    /// </summary>
    public static class WMIManager
    {
        public class UserAccountInfo
        {
            public string UserName { get; set; }
        }

        /// <summary>
        /// The value of a property of the first instance of a WMI class, or null when there is
        /// none. A failed query gives null too, unless throwOnError is set.
        /// </summary>
        public static string GetProperty(string className, string propertyName, bool throwOnError)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(string.Format("SELECT {0} FROM {1}", propertyName, className)))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        var value = item[propertyName];
                        if (value != null)
                            return value.ToString();
                    }
                }
                return null;
            }
            catch
            {
                if (throwOnError)
                    throw;
                return null;
            }
        }

        /// <summary>
        /// The owner of the first running process of that name, or null when none is found.
        /// </summary>
        public static UserAccountInfo GetProcessOwnerByProcessName(string processName)
        {
            // The name is compared here rather than put into the query text.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process"))
            {
                foreach (ManagementObject process in searcher.Get().Cast<ManagementObject>())
                {
                    if (!string.Equals(process["Name"] as string, processName, System.StringComparison.OrdinalIgnoreCase))
                        continue;
                    var owner = new object[2];
                    if (System.Convert.ToInt32(process.InvokeMethod("GetOwner", owner)) == 0 && owner[0] != null)
                        return new UserAccountInfo { UserName = owner[0].ToString() };
                }
            }
            return null;
        }
    }
}
