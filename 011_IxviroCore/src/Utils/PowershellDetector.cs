/*
 * Builds a list of the PowerShell installations recorded in the local machine registry and picks
 * the newest one. GetInstalledPowershellVersions walks each subkey under
 * SOFTWARE\Microsoft\PowerShell, keeps only those whose Install value reads "1", and reads three
 * values from their PowerShellEngine subkey into a PowershellVersion. The static list is filled
 * once, when the class is first used, and LatestVersion sorts it by the lazily parsed Version on
 * each call. The small internal wrappers route every registry and comparison call through one
 * place, so tests can replace them.
 */
using System;
using Ab = Ixviro.Core.Utils.PowershellDetector;
using System.Data;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using bm = Ixviro.Core.LogManager;

namespace Ixviro.Core.Utils
{
    public class PowershellDetector
    {
        public PowershellDetector()
        {

        }
        /// <summary>
        /// Filled during type initialization, so the registry is read once per process and later
        /// changes are not seen.
        /// </summary>
        private static IList<PowershellVersion> installed = GetInstalledPowershellVersions();

        public static PowershellVersion LatestVersion
        {
            // Returns null when nothing was found. With raw versions "2.0" and "5.1" it returns
            // the 5.1 entry; an entry whose raw version cannot be parsed sorts as 0.0, after any
            // parsed version.
            get { return installed.OrderByDescending(p => p.Version).FirstOrDefault(); }
        }

        private static IList<PowershellVersion> GetInstalledPowershellVersions()
        {
            List<PowershellVersion> installedVersions = new List<PowershellVersion>();
            try
            {
                // Opened read-only; a missing key yields null, which leaves the list empty without
                // an exception.
                using (RegistryKey powershellRoot = Ab.OpenKey(Registry.LocalMachine, "SOFTWARE\\Microsoft\\PowerShell", false))
                {
                    if (powershellRoot != null)
                    {
                        string[] powershellInstances = Ab.GetKeyNames(powershellRoot);
                        if (powershellInstances != null)
                        {
                            foreach (string instance in powershellInstances)
                            {
                                using (RegistryKey powershellInstance = Ab.OpenKey(powershellRoot, instance))
                                {
                                    // ToText turns a missing value into an empty string, so
                                    // instances with no Install value are skipped as well as those
                                    // with a value other than "1".
                                    if (Ab.AreDifferent(Ab.ToText(Ab.GetKeyValue(powershellInstance, "Install")), "1"))
                                    {
                                        continue;
                                    }
                                    // Instances without a PowerShellEngine subkey are skipped
                                    // silently.
                                    using (RegistryKey engine = Ab.OpenKey(powershellInstance, "PowerShellEngine"))
                                    {
                                        if (engine != null)
                                        {
                                            installedVersions.Add(new PowershellVersion(
                                                Ab.ToText(Ab.GetKeyValue(engine, "PowerShellVersion")),
                                                Ab.ToText(Ab.GetKeyValue(engine, "ApplicationBase")),
                                                Ab.ToText(Ab.GetKeyValue(engine, "RuntimeVersion"))));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry failure is logged, and whatever versions were collected before it
                // are still returned.
                bm.LogError("PowershellDetector.GetInstalledPowershellVersions", ex, "Could not determine the installed Powershell versions");
            }
            return installedVersions;
        }

        #region Mock encapsulations for unit tests
        internal static Microsoft.Win32.RegistryKey OpenKey(Microsoft.Win32.RegistryKey a,string b ,bool c) { return a.OpenSubKey(b, c); }
        internal static string[] GetKeyNames(Microsoft.Win32.RegistryKey a){ return a.GetSubKeyNames(); }
        internal static Microsoft.Win32.RegistryKey OpenKey(Microsoft.Win32.RegistryKey a,string b){ return a.OpenSubKey(b); }
        internal static object GetKeyValue(Microsoft.Win32.RegistryKey a,string b){ return a.GetValue(b); }
        /// <summary>
        /// string.Concat on a null object gives an empty string, so callers never receive null from
        /// this helper.
        /// </summary>
        internal static string ToText(object a){ return string.Concat(a); }
        internal static bool AreDifferent(string a, string B) { return a != B; }
        internal static void DisposeObject(IDisposable a){ a.Dispose(); }
        #endregion
    }

    [System.Diagnostics.DebuggerDisplay("{RawVersion}, runtime: {RuntimeVersion}, path: {ApplicationBase}")]
    public class PowershellVersion
    {
        private Version version;
        private string applicationBase;
        private string rawVersion;
        private string runtimeVersion;
        public Version Version
        {
            get
            {
                // The parse runs only on first access; the result, including the fallback, is
                // cached in the field.
                if (AreEqual(version, null))
                {
                    try
                    {
                        version = ParseVersion(RawVersion);
                    }
                    catch
                    {
                        // A null, empty or malformed raw version, such as "abc", becomes version
                        // 0.0 instead of throwing out of the getter.
                        version = CreateEmptyVersion();
                    }
                }
                return version;
            }
        }
        public string ApplicationBase { get { return applicationBase; } private set { applicationBase = value; } }
        public string RawVersion { get { return rawVersion; } private set { rawVersion = value; } }
        public string RuntimeVersion { get { return runtimeVersion; } private set { runtimeVersion = value; } }

        /// <summary>
        /// The first argument is the raw text from the registry and is not parsed here; parsing is
        /// deferred to the Version getter.
        /// </summary>
        public PowershellVersion(string version, string applicationBase, string runtimeVersion)
        {
            this.RawVersion = version;
            this.ApplicationBase = applicationBase;
            this.RuntimeVersion = runtimeVersion;
        }

        #region Mock encapsulations for unit tests
        internal static bool AreEqual(Version a,Version b) { return a == b; }
        internal static Version ParseVersion(string a){ return new Version(a); }
        internal static Version CreateEmptyVersion(){ return new Version(); }
        #endregion
    }
}
