/*
 * A WPF application base class that starts a statistics report and exposes product and version
 * labels read from install settings and the configuration manager. It keeps the entry-point
 * arguments and a parser built from them; the parser is null until the arguments are assigned. It
 * also offers a culture-changed event whose subscriptions are updated without locks. It provides a
 * shared lock object and a per-instance id for code that coordinates startup.
 */
namespace Ixviro.Cooltweak.Common
{
    using System;
    using System.Windows;
    using Configuration;
    using Core.Utils;
    using Media;
    using Messaging;
    using System.Collections.Generic;
    using Common.Features;
    using Ixviro.Cooltweak.Web.Requests.V3;
    using Common.Data;

    public class ApplicationBase : Application
    {
        /// <summary>
        /// Occurs when Language Changed.
        /// </summary>		
        private EventHandler<EventArgs<System.Globalization.CultureInfo>> _cultureChangedEvent;

        public event EventHandler<EventArgs<System.Globalization.CultureInfo>> CultureChanged
        {
            // Combines the new handler with the current delegate and publishes it only if the
            // field still holds what was read. If another thread changed it in between, the loop
            // retries, so concurrent subscriptions are not lost.
            add
            {
                EventHandler<EventArgs<System.Globalization.CultureInfo>> handler;
                EventHandler<EventArgs<System.Globalization.CultureInfo>> combined;
                var current = this._cultureChangedEvent;
                do
                {
                    handler = current;
                    combined = (EventHandler<EventArgs<System.Globalization.CultureInfo>>)Delegate.Combine(handler, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<System.Globalization.CultureInfo>>>(ref this._cultureChangedEvent, combined, handler);
                }
                while (current != handler);
            }
            // Works like add; Delegate.Remove returns null once the last handler is gone, which
            // leaves the field null so OnCultureChanged raises nothing.
            remove
            {
                EventHandler<EventArgs<System.Globalization.CultureInfo>> handler;
                EventHandler<EventArgs<System.Globalization.CultureInfo>> remaining;
                var current = this._cultureChangedEvent;
                do
                {
                    handler = current;
                    remaining = (EventHandler<EventArgs<System.Globalization.CultureInfo>>)Delegate.Remove(handler, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<System.Globalization.CultureInfo>>>(ref this._cultureChangedEvent, remaining, handler);
                }
                while (current != handler);
            }
        }

        /// <summary>
        /// Raises CultureChanged with this application as sender and the culture wrapped in
        /// EventArgs, only when at least one handler is subscribed.
        /// </summary>
        protected void OnCultureChanged(System.Globalization.CultureInfo culture)
        {
            if (this._cultureChangedEvent != null)
            {
                this._cultureChangedEvent(this, new EventArgs<System.Globalization.CultureInfo>(culture));
            }
        }

        /// <summary>
        /// Assigned only by the ApplicationArguments setter, so it always matches the last array
        /// assigned there.
        /// </summary>
        private static CommandLineParser _ApplicationStartupArgs = null;
        private static String[] _ApplicationArguments = null;

        /// <summary>
        /// Argument of CommandLine.
        /// </summary>
        protected static CommandLineParser ApplicationStartupArgs
        {
            get
            {
                return _ApplicationStartupArgs;
            }
        }

        /// <summary>
        /// Argument of Entry Point.
        /// </summary>
        protected static string[] ApplicationArguments
        {
            get
            {
                return _ApplicationArguments;
            }
            // Keeps the parser in step with the raw arguments: a non-null array builds a new
            // CommandLineParser, and null clears it.
            set
            {
                _ApplicationArguments = value;
                if (value != null)
                {
                    _ApplicationStartupArgs = new CommandLineParser(value);
                }
                else
                {
                    _ApplicationStartupArgs = null;
                }
            }
        }

        protected static PerfTraceContext AppStartupPerf = null;

        /// <summary>
        /// Shared by every instance and handed out to callers that lock around initialization; this
        /// class never locks on it itself.
        /// </summary>
        private static readonly Object _AppInitializerSyncLock = new Object();
        public static Object AppInitializerSyncLock
        {
            get { return _AppInitializerSyncLock; }
        }

        public Guid AppInstanceId
        {
            get
            {
                return this.appInstanceId;
            }
        }

        /// <summary>
        /// Generated once per instance at construction, so two application objects never share an
        /// id.
        /// </summary>
        private readonly Guid appInstanceId = Guid.NewGuid();

        /// <summary>
        /// Reads LocalizationManager.Current on every access instead of caching the dictionary.
        /// </summary>
        public IDictionary<string, LocalizedPackageInfo> LocalizedPackages
        {
            get
            {
                return LocalizationManager.Current.LocalizedPackages;
            }
        }

        protected IList<string> AditionnalDictionaries
        {
            get
            {
                return this.aditionnalDictionaries;
            }
        }
        /// <summary>
        /// Starts empty; derived classes add names through AditionnalDictionaries, and nothing here
        /// reads it.
        /// </summary>
        private readonly IList<string> aditionnalDictionaries = new List<string>();

        /// <summary>
        /// Initializes the statistics report for the given target first, then records each
        /// WIC-supported image file extension in it.
        /// </summary>
        public ApplicationBase(ApplicationStatistics.AppStatTargets statisticsTarget)
            : base()
        {
            ApplicationStatistics.InitializeReport(statisticsTarget);

            foreach (var supportedImageFileExtension in InstallSettings.GetWICSupportedFileExtensions())
            {
                ApplicationStatistics.ReportData.Application.AddSupportedImageFormat(supportedImageFileExtension);
            }
        }

        public String ApplicationLabel
        {
            get
            {
                return InstallSettings.ProductName;
            }
        }

        public String ApplicationVersionLabel
        {
            get
            {
                // Fills the TitleFormat resource with the product name, the actual version and
                // "beta" or an empty string.
                return string.Format(Ixviro.Cooltweak.Common.Properties.Resources.TitleFormat, InstallSettings.ProductName, ConfigurationManager.GetActualApplicationVersion(), InstallSettings.IsBetaVersion ? "beta" : "");
            }
        }

        public String ApplicationVersion
        {
            get
            {
                return ConfigurationManager.GetActualApplicationVersion().ToString();
            }
        }

        public String ApplicationShortVersion
        {
            get
            {
                return ConfigurationManager.GetActualApplicationVersion().ToShortString();
            }
        }

        public String ApplicationVersionSplashVersion
        {
            get
            {
                var actualApplicationVersion = ConfigurationManager.GetActualApplicationVersion();
                // Keeps only major and minor, so major 2 and minor 5 give "2.5".
                return string.Format("{0}.{1}", actualApplicationVersion.MajorVersion, actualApplicationVersion.MinorVersion);
            }
        }

        public Boolean ApplicationIsBeta
        {
            get
            {
                return InstallSettings.IsBetaVersion;
            }
        }

        static ApplicationBase()
        {
        }
    }
}
