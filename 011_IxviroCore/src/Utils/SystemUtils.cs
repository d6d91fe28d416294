/*
 * Collects operating system and runtime facts into an OSInfo record, either from the running
 * machine or by parsing a Windows version string. GetCurrentSystem takes the CLR version, OS
 * version string and bitness from Environment, then queries WMI for product, version, service pack
 * and a suite/model pair that flags virtualization. When fields stay empty it falls back to the
 * registry and to wmic.exe, and each stage logs and swallows its own exceptions. CurrentSystem
 * keeps the first result in a static field. GetFromSystemVersionString builds an OSInfo from text
 * alone with a regex and a version-to-name table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Principal;

namespace Ixviro.Core.Utils
{
    /// <summary>
    /// System Utilities
    /// </summary>
    /// 
    public static class SystemUtils
    {
        /// <summary>
        /// Null until CurrentSystem is first read, then holds the OSInfo built by that read.
        /// </summary>
        private static OSInfo currentsystem;
        /// <summary>
        /// Get Current System
        /// </summary>
        public static OSInfo CurrentSystem
        {
            get
            {
                // Only the first read pays for the WMI, registry and process calls; later reads
                // return the same object, so any change made to it is seen by every caller.
                if (currentsystem == null)
                    currentsystem = GetCurrentSystem();
                return currentsystem;
            }
        }
        /// <summary>
        /// OS and .NET Information
        /// </summary>
        public class OSInfo
        {
            private string productname;
            private string servicepack;
            private string version;
            private string versionstring;
            private bool is64;
            private string clrver;
            /// <summary>
            /// Set only when the suite/model text contains a known virtualization marker; otherwise
            /// it stays null.
            /// </summary>
            private string virtualization;
            public string ProductName
            {
                get { return productname; }
                set { productname = value; }
            }
            public string ServicePack
            {
                get { return servicepack; }
                set { servicepack = value; }
            }
            public string Version
            {
                get { return version; }
                set { version = value; }
            }
            public string VersionString
            {
                get { return versionstring; }
                set { versionstring = value; }
            }
            public bool Is64BitSystem
            {
                get { return is64; }
                set { is64 = value; }
            }
            public string ClrVersion
            {
                get { return clrver; }
                set { clrver = value; }
            }
            public string Virtualization
            {
                get { return virtualization; }
                set { virtualization = value; }
            }
            public string GetShortName()
            {
                // A null ProductName becomes empty, and the service pack is appended after one
                // space only when present, so "Windows 7" with "Service Pack 1" gives "Windows 7
                // Service Pack 1".
                return string.Format("{0}{1}", (ProductName ?? "").Trim(), String.IsNullOrEmpty(ServicePack) ? "" : string.Concat(" ", ServicePack.Trim()));
            }

            public string GetLongName()
            {
                // Adds version and bitness, e.g. "Windows 7 Service Pack 1 ( 6.1.7601 x64Bit )"; a
                // null Version leaves that slot empty.
                return string.Format("{0}{1} ( {2} {3}Bit )", (ProductName ?? "").Trim(), String.IsNullOrEmpty(ServicePack) ? "" : string.Concat(" ", ServicePack.Trim()), Version, Is64BitSystem ? "x64" : "x86");
            }

            public override string ToString()
            {
                return GetLongName();
            }
        }
        /// <summary>
        /// Get Current System Information
        /// </summary>
        /// <returns></returns>
        public static OSInfo GetCurrentSystem()
        {
            // These Environment values are set outside any try block, so they remain even when
            // every later stage fails.
            OSInfo result = new OSInfo()
            {
                ClrVersion = Environment.Version.ToString(),
                VersionString = Environment.OSVersion.VersionString,
                Is64BitSystem = Environment.Is64BitOperatingSystem
            };
            try
            {
                // All five WMI reads share one try block, so a failure in any of them leaves the
                // later fields unset and skips the virtualization check.
                result.ProductName = WMIManager.GetProperty("Win32_OperatingSystem", "Caption", false);
                result.Version = WMIManager.GetProperty("Win32_OperatingSystem", "Version", false);
                result.ServicePack = WMIManager.GetProperty("Win32_OperatingSystem", "CSDVersion", false);
                string feature = WMIManager.GetProperty("Win32_OperatingSystem", "ProductSuite", false);
                string computername = WMIManager.GetProperty("Win32_ComputerSystem", "Model", false);
                // Suite and model are joined and lowercased so one substring search covers both; a
                // model such as "Virtual Machine" contains "virtual" and stops the loop at that
                // first hit.
                string modeldata = (feature + "-" + computername).ToLowerInvariant();

                foreach (string virtname in new List<string>() { "v-mware", "vmware", "virtual", "virtualization", "v-box", "vbox", "nested cpu virtualization", "hyper-v" })
                {
                    if (modeldata.Contains(virtname))
                    {
                        // Records the trimmed raw suite and model text, not the marker that
                        // matched.
                        result.Virtualization = string.Concat((feature ?? "").Trim(), " + ", (computername ?? "").Trim());
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("GetCurrentSystem", ex, "SystemUtils");
            }
            // The registry fallback runs only when WMI produced no product name, and then it
            // overwrites Version and ServicePack as well.
            if (string.IsNullOrEmpty(result.ProductName))
            {
                try
                {
                    // String.Concat turns a null from GetValue (missing key or value) into an
                    // empty string, so these fields end up empty rather than null.
                    result.ProductName = string.Concat(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", null));
                    result.Version = String.Concat(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion", null));
                    result.ServicePack = String.Concat(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CSDVersion", null));
                    var buildlabid = String.Concat(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "BuildLabEx", null));
                    String NewLine = System.Environment.NewLine;
                    if (string.IsNullOrEmpty(buildlabid) == false)
                    {
                        // The build lab text goes on its own line below the CurrentVersion number.
                        result.Version = result.Version + NewLine + buildlabid;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogError("SystemUtils.GetCurrentSystem Registry", ex, "SystemUtils");
                }
            }

            // Runs only when Environment gave an empty version string; it starts wmic.exe without
            // a window and stores its cleaned output as VersionString.
            if (string.IsNullOrEmpty(result.VersionString))
            {
                try
                {
                    var process = new Process();
                    var startInfo = new ProcessStartInfo();
                    startInfo.CreateNoWindow = true;
                    startInfo.ErrorDialog = false;
                    startInfo.FileName = "wmic.exe";
                    startInfo.Arguments = " cpu get addresswidth";
                    startInfo.RedirectStandardOutput = true;

                    startInfo.UseShellExecute = false;
                    process.StartInfo = startInfo;
                    process.Start();
                    // The wait is capped at five seconds; ReadToEnd afterwards reads until the
                    // redirected output stream closes.
                    process.WaitForExit(5000);
                    String bitinfo = process.StandardOutput.ReadToEnd() ?? "";
                    // Removes the column header, "PM" and every space from the captured text.
                    bitinfo = bitinfo.Replace("AddressWidth", "").Replace("PM", "").Replace(" ", "");
                    int startindex = bitinfo.IndexOf("Version ");
                    if (startindex >= 0)
                    {
                        bitinfo = bitinfo.Substring(startindex + 1).Replace("(Build", "");
                    }
                    result.VersionString = bitinfo;
                }
                catch (Exception ex)
                {
                    LogManager.LogError("SystemUtils.GetCurrentSystem Bit", ex, "SystemUtils");
                }
            }

            if (string.IsNullOrEmpty(result.ProductName) == false)
            {
                // The "Microsoft " prefix is removed last, whichever source supplied the name.
                result.ProductName = result.ProductName.Replace("Microsoft ", "");
            }
            return result;
        }
        /// <summary>
        /// Get System Object From Windows Version String
        /// </summary>
        /// <param name="versionString">"Windows NT 4.0 workstation Build 7354 Version Service 5.0.0 Beta 3 Release 3.0"</param>
        /// <returns>OSInfo object</returns>
        public static OSInfo GetFromSystemVersionString(string versionString)
        {
            // VersionString keeps the raw input; a null or empty input returns an OSInfo with only
            // that field set.
            OSInfo result = new OSInfo() { VersionString = versionString };
            if (!string.IsNullOrEmpty(versionString))
            {
                // These removals affect only the text the regex sees; VersionString already holds
                // the unmodified input.
                versionString = versionString.Replace("Microsoft", "").Replace("Version Service", "");
                Regex r_z;
                // The product group needs "Windows NT" with a one-digit major and minor, and the
                // optional sp, release, build and version groups must follow in that order,
                // separated only by whitespace. For example, "Windows NT 5.1 Service Pack 3.0"
                // gives product "Windows NT 5.1" and sp "Service Pack 3.0", because the sp number
                // must contain a dot.
                r_z = new Regex(@"(?<product>Windows NT \d\.\d)\s*(?<sp>Service\s*(Pack)?\s*\d*\.\d*\.?\d*\.?\w*)?\s*(?<release>Release \d{1,3}\.\d*\.*\d*)?\s*(?<build>Build \d*)?\s*(?<version>Version Service \d*\.\d*\.?\d*\.?\d*\s*.*)?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (r_z.IsMatch(versionString))
                {
                    MatchCollection r_c = r_z.Matches(versionString);
                    if (r_c != null && r_c.Count > 0)
                    {
                        // Only the first match is used; an unmatched group yields an empty string,
                        // so ProductName, ServicePack and Version are never null on this path.
                        string productname = r_c[0].Groups["product"].Value.Trim() ?? "";
                        string sp = r_c[0].Groups["sp"].Value.Trim() ?? "";
                        string version = r_c[0].Groups["version"].Value.Trim() ?? "";

                        result.ProductName = productname.Replace("Microsoft ", "");
                        result.ServicePack = sp;
                        result.Version = version;
                        foreach (var sysvers in new Dictionary<string, string>()
                        {
                            {"Windows NT 4.0", "Windows NT 4.0"},
                            {"Windows NT 5.0", "Windows 2000"},   
                            {"Windows NT 5.1", "Windows XP"},
                            {"Windows NT 5.2", "Windows XP 64-Bit Edition Version 2002/Windows XP Professional x64 Edition"},
                            {"Windows NT 6.0", "Windows Vista/Windows Server2008"},
                            {"Windows NT 6.1", "Windows 7/ Windows Server Server 2008 R2"},
                            {"Windows NT 6.2", "Windows 8/ Windows Server 2012"},
                            {"Windows NT 6.3", "Windows 8.1/ Windows Server 2012 R2"}}
                        )
                        {
                            // The lookup is tested against the product group. The first matching
                            // key in insertion order wins and replaces the product name.
                            if (productname.StartsWith(sysvers.Key))
                            {
                                // Product "Windows NT 5.1" becomes "Windows XP", while a product
                                // outside the table, such as "Windows NT 3.5", keeps its matched
                                // text.
                                result.ProductName = sysvers.Value;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
