/*
 * Gathers static installation constants: the supported cultures, the operation types on offer,
 * product identifiers, fixed file and folder names, and properties that build machine-wide and
 * per-user paths from Windows special folders. The instance constructor exists, but every member
 * is static, so nothing depends on an instance. Path builders join parts with backslashes through
 * string.Format and do not normalise separators.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core;
using Ixviro.Core.Extensions;
using Ixviro;
using System.Globalization;
using System.Security.Principal;
using Ixviro.Core.Hashing;
namespace Ixviro.Cooltweak.Configuration
{
    [Serializable()]
    public class InstallSettings
    {
        #region METHODS
        public InstallSettings() { }
        #endregion

        #region FIELDS
        /// <summary>
        /// The list holds the neutral cultures tr and en. The property returns this same list
        /// instance.
        /// </summary>
        private static readonly IList<CultureInfo> _SupportedCultures = new List<CultureInfo>()
        {
            new CultureInfo("tr"),
            new CultureInfo("en")
        };

        /// <summary>
        /// There are seven operation types; the property returns this same list instance.
        /// </summary>
        private static readonly IList<OperationTypes> _AvailableOperators = new List<OperationTypes>()
        {
            OperationTypes.Resize,
            OperationTypes.Watermark,
			OperationTypes.FacebookPublish,
            OperationTypes.PicasaPublish,
            OperationTypes.TwitterPublish,
OperationTypes.FlickrPublish,
OperationTypes.Web500pxPublish,
        };

        public static readonly Int32 MaxUserConfigFileBackupCount = 20;
        public static readonly String ProductName = "COOLTWEAK";
        public static readonly String ProductVersion = "2.0.0";
        public static readonly Boolean IsBetaVersion = true;
        public static readonly Guid ProductInstallCode = new Guid("{D5C2B7A8-2EBB-434F-AE73-CAEBD6CD6BE6}");
        public static readonly Guid ShellHandlerId = new Guid("{0FF6ECF4-53A4-4881-B7A5-87AE10871171}");
        #endregion


        #region PROPERTIES
        public static IList<CultureInfo> SupportedCultures
        {
            get
            {
                return InstallSettings._SupportedCultures;
            }
        }
           public static IList<OperationTypes> AvailableOperators
        {
            get
            {
                return InstallSettings._AvailableOperators;
            }
        }
        public static String GlobalApplicationPath
        {
            get
            {
                // For example C:\ProgramData\Ixviro\COOLTWEAK on a machine whose common
                // application data folder is C:\ProgramData.
                return string.Format("{0}\\Ixviro\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductName);
            }
        }
        /// <summary>
        /// The result has the form {GlobalApplicationPath}\Updates\2.0.0, with the version folder
        /// taken from ProductVersion.
        /// </summary>
        public static String GlobalApplicationUpdatePath
        {
            get
            {
                return string.Format("{0}\\Updates\\{1}", GlobalApplicationPath, ProductVersion);
            }
        }
        public static String GlobalApplicationConfigPath
        {
            get
            {
                return string.Format("{0}\\{1}", GlobalApplicationPath, GlobalApplicationConfigFileName);
            }
        }
        public static String DefaultInstallApplicationConfigPath
        {
            get
            {
                // ApplicationConfigFileName already contains a Settings folder, so the result has
                // the form {GlobalApplicationPath}\2.0.0\Install\Settings\{file}.
                return string.Format("{0}\\{1}\\Install\\{2}", GlobalApplicationPath, ProductVersion, ApplicationConfigFileName);
            }
        }
        public static String ShellHandlerAssemblyName
        {
            get { return "Cooltweak.ShellHandler.dll"; }
        }
        public static String EditorAssemblyName
        {
            get { return "Cooltweak.Export.Ultralite.exe"; }
        }
        public static String EngineAssemblyName
        {
            get { return "Cooltweak.Engine.Multilayer.Plainverter.exe"; }
        }
        public static String UninstallProcessExeName
        {
            get { return "Cooltweak.Installer.exe"; }
        }
        public static String DefaultApplicationIcon
        {
            get { return "skin\\CooltweakSpyro.ico"; }
        }
        public static String GlobalApplicationConfigFileName
        {
            get { return "Cooltweak.App.xml"; }
        }
        public static String ApplicationConfigFileName
        {
            // This and UserConfigFileName carry a subfolder, so any path built from them gains a
            // Settings level.
            get { return "Settings\\CooltweakApp.xml"; }
        }
        public static String UserConfigFileName
        {
            get { return "Settings\\CooltweakUser.xml"; }
        }
        public static String ApplicationDefaultResourcesDirectoryName
        {
            get { return "Resources"; }
        }
        public static String ApplicationDefaultTempDirectoryName
        {
            get { return "Tmp"; }
        }
        public static String ApplicationDefaultHelpDirectoryName
        {
            get { return "Help"; }
        }
        public static String ApplicationDefaultUpdatesDirectoryName
        {
            get { return "Updates"; }
        }

        public static String UserDefaultBackupDirectoryName
        {
            get { return "Backups"; }
        }
        public static String UserDefaultResourcesDirectoryName
        {
            get { return "Resources"; }
        }
        public static String UserDefaultResourcesIconDirectoryName
        {
            get { return "Resources\\Icons"; }
        }
        public static String UserDefaultWorkingDirectoryName
        {
            get { return "Tmp"; }
        }
        /// <summary>
        /// Roaming uses the ApplicationData special folder and local uses LocalApplicationData;
        /// both pass through GetCutomUserConfigPath.
        /// </summary>
        public static string GetCurrentRoamingUserConfigPath(string userId)
        {
            // A null or empty userId becomes "User"; the callee repeats this default for callers
            // that use it directly.
            if (string.IsNullOrEmpty(userId)) userId = "User";
            return InstallSettings.GetCutomUserConfigPath(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), userId);
        }
        public static string GetCurrentLocalUserConfigPath(string userId)
        {
            if (string.IsNullOrEmpty(userId)) userId = "User";
            return InstallSettings.GetCutomUserConfigPath(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), userId);
        }
        public static string GetCutomUserConfigPath(string userApplicationData, string userId)
        {
            if (string.IsNullOrEmpty(userId)) userId = "User";
            // For example, the folder C:\Data with an empty userId gives
            // C:\Data\{ProductName}\User\Settings\{user file}. A trailing backslash on
            // userApplicationData produces a doubled separator because nothing trims it.
            return string.Format("{0}\\{1}\\{2}\\{3}", userApplicationData, InstallSettings.ProductName, userId, InstallSettings.UserConfigFileName);
        }

        #endregion
    }
}
