/*
 * Installer class that setup tools run because of RunInstaller(true). Install first copies the
 * ApplicationData custom parameter into the saved state. It then writes an application settings
 * file built from the install folder and a global settings file that points to it. Only after both
 * are written does it call the base Install. Commit and Rollback only pass through to the base
 * class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Runtime;
using System.Security.Principal;
using Microsoft.Win32;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Resources.Localization;
using Ixviro.Core.Data;

namespace Ixviro.Cooltweak.Install
{
    [RunInstaller(true)]
    public partial class CustomInstallAction : Installer
    {
        #region Enums

        /// <summary>
        /// Reasons a rollback can be attributed to; Undefined is the default value, so
        /// CurrentRollbackCause starts as Undefined.
        /// </summary>
        private enum RollBackCauses
        {
            Undefined,

            ErrorInInstall,

            VersionAlreadyInstalled,

            NewerVersionInstalled
        }

        #endregion

        #region Constants&ReadOnly

        private const string RollBackOptionsKey = "RollBackOptionsKey";

        private static readonly string ContextMenuRegistryKeyPath;

        private static readonly string RunOnceRegistryKeyPath;

        private static readonly IList<string> ZipFiles;

        private static readonly string OnlineUninstallHandlerUrl;

        private static readonly string OnlineUninstallPageUrl;

        #endregion

        #region Fields

        private readonly IList<string> PendingTraces;

        private string installLogFilePath;

        private string temporaryDirectory;

        private bool? is64BitOperatingSystem;

        private RollBackCauses CurrentRollbackCause { get; set; }

        #endregion

        #region Properties

        protected string InstallFileLogPath
        {
            get
            {
                return installLogFilePath;
            }
        }

        protected string TemporaryDirectory
        {
            get
            {
                return temporaryDirectory;
            }
        }

        public bool Is64BitOperatingSystem
        {
            get
            {
                // The first read stores Environment.Is64BitOperatingSystem in the nullable field
                // and returns the result of that assignment; later reads return the cached value.
                return is64BitOperatingSystem == null ? (bool)(is64BitOperatingSystem = Environment.Is64BitOperatingSystem) : (bool)is64BitOperatingSystem;
            }
        }

        #endregion

        #region Methods

        public override void Install(IDictionary stateSaver)
        {
            // The stateSaver dictionary is handed back as savedState to Commit, Rollback and
            // Uninstall, so values must be added before base.Install runs.
            HandleCustomParameters(stateSaver);
            // If building or saving the settings throws, base.Install is never reached and the
            // exception leaves Install.
            SaveApplicationSettings();
            base.Install(stateSaver);
        }

        /// <summary>
        /// Builds the application settings from the install folder (the folder of this assembly,
        /// which setup passes as "assemblypath") and saves them where ConfigurationManager reads
        /// them, with the global settings that name them.
        /// </summary>
        private void SaveApplicationSettings()
        {
            // For an assemblypath of C:\App\Setup.dll, GetDirectoryName gives C:\App and the
            // appended separator makes it C:\App\.
            var installDirectory = Path.GetDirectoryName(Context.Parameters["assemblypath"]) + Path.DirectorySeparatorChar;
            var version = ConfigurationManager.GetInstalledApplicationVersion();
            var applicationConfigPath = InstallSettings.DefaultInstallApplicationConfigPath;

            // Creates the config file's folder first, since saving to a missing folder would fail;
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(applicationConfigPath));
            ApplicationSettings.BuildFromInstaller(installDirectory, version, InstallSettings.ProductInstallCode, Is64BitOperatingSystem).SaveToXml().Save(applicationConfigPath);
            // Written after the application config so that the global settings name a file that
            // has already been saved, together with the same version.
            new CooltweakSettings { ApplicationVersion = version.ToString(), ApplicationConfigurationFilePath = applicationConfigPath }.SaveToXml().Save(InstallSettings.GlobalApplicationConfigPath);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        #endregion

        #region CustomParameters

        /// <summary>
        /// Reads the setup's custom parameters from the install context and keeps them in the
        /// saved state under their parameter names.
        /// </summary>
        private void HandleCustomParameters(IDictionary stateSaver)
        {
            var parameters = new CustomParameters(Context);
            // Stores null when the parameter is missing or empty, so later readers of the saved
            // state must allow null.
            stateSaver[CustomParameters.ApplicationDataParameterName] = parameters.ApplicationDataPath;
        }

        protected class CustomParameters
        {
            public const string ApplicationDataParameterName = "ApplicationData";

            private string applicationDataValue;

            public string ApplicationDataPath { get; private set; }

            /// <summary>
            /// The setup passes the user's application data folder as /ApplicationData="[ApplicationData]\";
            /// the path is kept without the trailing separator.
            /// </summary>
            public CustomParameters(InstallContext context)
            {
                applicationDataValue = context.Parameters[ApplicationDataParameterName];
                // TrimEnd removes every trailing slash or backslash, so C:\Data\\ becomes C:\Data;
                // an empty or missing value becomes null rather than an empty string.
                ApplicationDataPath = string.IsNullOrEmpty(applicationDataValue) ? null : applicationDataValue.TrimEnd('\\', '/');
            }
        }

        #endregion
    }
}
