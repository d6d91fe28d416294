using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Configuration.Tools
{
    /// <summary>
    /// Timing and tracing of the licence and feature checks, the machine and instance identities
    /// they compare against, and the encoders of the secured entries.
    /// </summary>
    public static partial class Perf
    {
        // The licence features that the windows check (ApplicationManager.GetFeature) or offer to
        // unlock, each named by its own identifier.
        public const string CAN_USE_LIVE_EDITOR = "CAN_USE_LIVE_EDITOR";
        public const string FeatureMetaWrite = "FeatureMetaWrite";

        /// <summary>
        /// Initializes the cryptographic part of the application: loads the user's licence, which
        /// the feature checks read.
        /// </summary>
        public static void Initialize()
        {
            ApplicationManager.ReloadLicence();
        }

        /// <summary>
        /// Runs a trace check at once and gives its answer; a check that throws is traced and
        /// answers false, so tracing cannot stop the caller.
        /// </summary>
        public static bool DataBind(Func<bool> check)
        {
            try
            {
                return check();
            }
            catch (Exception ex)
            {
                Tracer.Error("Perf.DataBind", ex, true);
                return false;
            }
        }

        /// <summary>
        /// Runs the action and gives how long it took, in milliseconds.
        /// </summary>
        public static long GetExecutionTime(Action action)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            action();
            watch.Stop();
            return watch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Traces a file of a downloaded update with its size and signature.
        /// </summary>
        public static void TraceFile(PerfFile file)
        {
            Tracer.Dbg(string.Format("{0}: {1} bytes, key {2}, thumbprint {3}", file.Path, file.Length, file.Key, file.Thumb));
        }

        public static PerfContext StartTimer(string context)
        {
            return new PerfContext(context);
        }

        public static void EndTimer(PerfContext context)
        {
            if (context == null)
                return;
            Tracer.Dbg(string.Format("{0}: {1} ms", context.Context, (DateTime.Now.Ticks - context.StartTime) / TimeSpan.TicksPerMillisecond));
        }

        public static void TraceFeature(string feature, string context)
        {
            Tracer.Dbg(string.Format("{0} ({1})", feature, context));
        }

        public static void TraceProperty(string name)
        {
            Tracer.Dbg(name);
        }

        public static void TraceLicenceError(AppLicenceXmlObject licence, XDocument document, Exception ex, bool isBaseLicence)
        {
            ErrorManager.TraceErrorAsync(ex, "Licence", string.Format("Licence {0} could not be loaded.", licence != null ? licence.LicenceId.ToString() : "-"), ErrorGravities.Error);
        }

        /// <summary>
        /// A feature whose check failed is recorded as not available.
        /// </summary>
        public static void TraceFeaturesError(IDictionary<string, bool> errorFeatures, Exception ex, string feature)
        {
            if (feature != null)
                errorFeatures[feature] = false;
            ErrorManager.TraceErrorAsync(ex, "Features", "Licence features could not be read: " + feature, ErrorGravities.Error);
        }

        public static string GetMachineId()
        {
            return CryptographyUtils.GetMD5(Environment.MachineName, Encoding.UTF8);
        }

        public static string GetSystemId()
        {
            return CryptographyUtils.GetMD5(Environment.OSVersion.VersionString + "|" + Environment.MachineName, Encoding.UTF8);
        }

        /// <summary>
        /// The public key token of this assembly, as hex; null when the assembly is not signed.
        /// </summary>
        public static string GetInstancePublicToken()
        {
            var token = typeof(Perf).Assembly.GetName().GetPublicKeyToken();
            if (token == null || token.Length == 0)
                return null;
            return string.Concat(token.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The id of the installed application, or empty when no application settings are loaded.
        /// </summary>
        public static Guid GetAppGuid()
        {
            try
            {
                var application = ConfigurationManager.Current.Application;
                return application != null && application.Application != null ? application.Application.Id : Guid.Empty;
            }
            catch
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// A Triple DES encoder whose key is bound to this machine, and to the user account when
        /// isUserSpecific is set.
        /// </summary>
        public static TripleDESEncoder GetEncoder(bool isUserSpecific)
        {
            var seed = GetMachineId() + (isUserSpecific ? "|" + Environment.UserName : string.Empty);
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(seed));
                return new TripleDESEncoder(hash.Take(24).ToArray(), hash.Skip(24).Take(8).ToArray());
            }
        }
    }
}
