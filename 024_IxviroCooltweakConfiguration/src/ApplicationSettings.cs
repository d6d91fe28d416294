namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Ixviro.Core;
    using Ixviro.Core.Data;
    using Ixviro.Core.Exceptions;
    using Ixviro.Cooltweak.Configuration.Properties;
    using Ixviro.Cooltweak.Configuration.Tools;
    using System.IO;

    /// <summary>
    /// Configuration settings for application.
    /// </summary>
    /// <CreatedOn>30/10/2012</CreatedOn>
    [Serializable]
    public class ApplicationSettings
    {
        #region Fields

        /// <summary>
        /// Stores latest config encoding version.
        /// </summary>
        public const int LatestEncodingVersion = 1;

        /// <summary>
        /// Stores config encoding version of settings.
        /// </summary>
        protected int version = LatestEncodingVersion;

        /// <summary>
        /// List of operation presets.
        /// </summary>
        protected readonly IDictionary<OperationTypes, IList<OperationPresetInfo>> operationPresets = new Dictionary<OperationTypes, IList<OperationPresetInfo>>();

        /// <summary>
        /// Definitions for user customizable context menu update commands.
        /// </summary>
        protected readonly IDictionary<string, IList<ContextMenuItemInfo>> contextMenuUpdates = new Dictionary<string, IList<ContextMenuItemInfo>>();
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettings"/> class.
        /// </summary>
        /// <CreatedOn>05/11/2012</CreatedOn>
        public ApplicationSettings()
            : base()
        {
            this.Application = new ApplicationInfo();
            this.DefaultPreferences = new UserPreferenceInfo();
            this.Templates = new AppTemplateInfo();
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Loads the settings from the xml document.
        /// </summary>
        /// <param name="xmlDoc">The XML document.</param>
        /// <returns>
        /// Loaded settings.
        /// </returns>
        /// <CreatedOn>30/10/2012</CreatedOn>
        public static ApplicationSettings LoadFromXml(XDocument xmlDoc)
        {
            // Loading starts from the constructor defaults, so a section missing from the file
            // keeps its default object.
            ApplicationSettings settings = new ApplicationSettings();
            XElement root = xmlDoc.Root;

            if ((root == null) || (root.Name != "Configuration"))
            {
                throw new InvalidFileFormatException(Resources.ExceptionMessage_InvalidConfigurationXmlFile, Resources.Label_ConfigEncodingVersion);
            }

            int version = -1;
            XAttribute versionAttr = root.Attribute(XName.Get("version"));
            // The version must be a whole number of at least 1; a missing, non-numeric, zero or
            // negative value rejects the file before any section is read.
            if ((versionAttr == null) || (!int.TryParse(versionAttr.Value, out version)) || (version < 1))
            {
                throw new InvalidFileFormatException(Resources.ExceptionMessage_InvalidConfigurationXmlVersion, Resources.Label_ConfigEncodingVersion);
            }

            // The Version setter raises values below LatestEncodingVersion, but the check above
            // has already rejected them.
            settings.Version = version;

            // Any failure inside the sections, including a bad Guid or an unknown operation type,
            // is wrapped in a single load error.
            try
            {
                // Loading Application Settings
                XElement oSettings = root.Element(XName.Get("Application"));
                if (oSettings != null)
                {
                    settings.Application = new ApplicationInfo(oSettings, settings.Version);
                }

                // Loading Default UserPreference Settings
                oSettings = root.Element(XName.Get("DefaultPreferences"));
                if (oSettings != null)
                {
                    settings.DefaultPreferences = new UserPreferenceInfo(oSettings, settings.Version);
                }

                // Loading Template Settings
                oSettings = root.Element(XName.Get("Templates"));
                if (oSettings != null)
                {
                    settings.Templates = new AppTemplateInfo(oSettings, settings.Version);
                }

                // Loading Operation Presets
                oSettings = root.Element(XName.Get("OperationPresets"));
                if (oSettings != null)
                {
                    foreach (XElement o in oSettings.Elements(XName.Get("OperationPresetTypes")))
                    {
                        XAttribute opTypeAttr = o.Attribute(XName.Get("type"));
                        if ((opTypeAttr != null) && (!string.IsNullOrEmpty(opTypeAttr.Value)))
                        {
                            OperationTypes opType = opTypeAttr.Value.ConvertTo<OperationTypes>();
                            // Several OperationPresetTypes elements with the same type are merged
                            // into one list, in the order they appear in the file.
                            if (!settings.operationPresets.ContainsKey(opType))
                            {
                                settings.operationPresets.Add(opType, new List<OperationPresetInfo>());
                            }
                            foreach (XElement op in o.Elements(XName.Get("OperationPreset")))
                            {
                                settings.operationPresets[opType].Add(new OperationPresetInfo(op, settings.Version));
                            }
                        }
                    }
                }

                // Loading Context menu update definitions
                oSettings = root.Element(XName.Get("ContextMenuUpdates"));
                if (oSettings != null)
                {
                    foreach (XElement o in oSettings.Elements(XName.Get("ContextMenuMerge")))
                    {
                        XAttribute versionAttr2 = o.Attribute(XName.Get("version"));
                        if ((versionAttr2 != null) && (!string.IsNullOrEmpty(versionAttr2.Value)))
                        {
                            string v = versionAttr2.Value;
                            // When two merges share a version key, only the first is kept and
                            // later ones are ignored.
                            if (!settings.ContextMenuUpdates.ContainsKey(v))
                            {
                                IList<ContextMenuItemInfo> its = new List<ContextMenuItemInfo>();
                                foreach (XElement item in o.Elements(XName.Get("ContextMenuItem")))
                                {
                                    its.Add(new ContextMenuItemInfo(item, settings.Version));
                                }
                                // A merge with no items is not stored, so it is dropped when the
                                // settings are saved again.
                                if (its.Count > 0)
                                {
                                    settings.ContextMenuUpdates.Add(v, its);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException(Resources.ExceptionMessage_XmlLoadError, Resources.Label_ConfigEncodingVersion, ex);
            }

            return settings;
        }

        /// <summary>
        /// Builds an <see cref="ApplicationSettings"/> instance from installer params.
        /// </summary>
        /// <param name="path">Application install path.</param>
        /// <param name="version">Application aProductVersion value.</param>
        /// <param name="installId">Unique id of this installation.</param>
        /// <returns></returns>
        /// <CreatedOn>30/10/2012</CreatedOn>
        public static ApplicationSettings BuildFromInstaller(string path, ShortVersionInfo version, Guid installId)
        {
            // An empty path is rejected because every folder and component path below is built
            // from it.
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidArgumentException("path", true);
            }
            ApplicationSettings settings = new ApplicationSettings();
            settings.Application.Version = version;
            // Each build creates a new application Id, while the install id comes from the caller.
            settings.Application.Id = Guid.NewGuid();
            settings.Application.InstallId = installId;
            settings.Application.InstallDirectory = path;
            // Paths are joined with a backslash; for example "C:\App" gives "C:\App\" followed by
            // the resources directory name.
            settings.Application.ResourcesDirectory = path + "\\" + InstallSettings.ApplicationDefaultResourcesDirectoryName;
            settings.Application.UpdatesDirectory = path + "\\" + InstallSettings.ApplicationDefaultUpdatesDirectoryName;
            settings.Application.Engine = new AppEngineInfo() { EnginePath = path + "\\" + InstallSettings.EngineAssemblyName };
            settings.Application.Editor = new AppEditorInfo() { EditorPath = path + "\\" + InstallSettings.EditorAssemblyName };
            settings.Application.ShellHandler = new AppShellHandlerInfo() { HandlerPath = path + "\\" + InstallSettings.ShellHandlerAssemblyName, Id = InstallSettings.ShellHandlerId };

            CultureInfo instCulture = CultureInfo.InstalledUICulture;
            // The first supported culture is the fallback. A German system matches no entry and
            // falls back to en-US, while a Turkish one matches tr-TR.
            CultureInfo culture = settings.Application.SupportedUICultures.First();
            foreach (CultureInfo ci in settings.Application.SupportedUICultures)
            {
                // Only the two-letter language is compared, so tr-CY would still select tr-TR.
                if (ci.TwoLetterISOLanguageName == instCulture.TwoLetterISOLanguageName)
                {
                    culture = ci;
                    break;
                }
            }

            settings.DefaultPreferences = new UserPreferenceInfo()
            {
                Culture = culture,
                WorkingDirectory = path + "\\" + InstallSettings.ApplicationDefaultTempDirectoryName,
                ResourcesDirectory = path + "\\" + InstallSettings.ApplicationDefaultResourcesDirectoryName,
                BackupDirectory = path + "\\" + InstallSettings.UserDefaultBackupDirectoryName,
                IsErrorReportEnabled = true,
                IsUpdateCheckEnabled = true,
                IsStatsReportEnabled = true,
                IsTooltipEnabled = true,
                IsCredentialStorageEnabled = true,
            };

            //// No default operation presets are available

            return settings;
        }
        #endregion

        #region Security Properties

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _FacebookApplicationId = CryptographyManager.CalculatedSecure5933137b91152c6abb91cd3494960935;

        public static String Secured064bafd763c93ea73d3ea582646ce157
        {
            get
            {
                // The calling assembly is checked on every read, before the stored value is
                // returned.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._FacebookApplicationId;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _FlickrApiKey = CryptographyManager.CalculatedSecure53a4467a8e41ebafb41d744294a813dd;

        public static String Secured72a8e525e7b35519dc0c3dc6a89d4050
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._FlickrApiKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _FlickrSKey = CryptographyManager.CalculatedSecurecbc777846a8ce56deab31b34f58014cf;

        public static String Secured797ecbf30e231a463a983b356c14c644
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._FlickrSKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TwitterConsumerKey = CryptographyManager.CalculatedSecured78c3bc183cce12a744556d9afa769d0;

        public static String Secured3d12ba824c627684bbb325a3abd08264
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TwitterConsumerKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TwitterConsumerSKey = CryptographyManager.CalculatedSecure38ae403d393a4a8962dd4516608d2ebd;

        public static String Secureda538197fdeb28b5d8f4b8f0b39fd953c
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TwitterConsumerSKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _Web500pxConsumerKey = CryptographyManager.CalculatedSecure478a2e3ff969e5efbb7dde10fd3fd2e2;

        public static String Securedf94e36b25bc5deaa1f0473498f1797ac
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._Web500pxConsumerKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _Web500pxConsumerSKey = CryptographyManager.CalculatedSecure788a9bfbe8ad29029b119205eb2065e8;

        public static String Secured56fb6746227a77035436c9ac6cc73562
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._Web500pxConsumerSKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TumblrConsumerKey = CryptographyManager.CalculatedSecure2cdb6dab859afa526979e17c2fd530df;

        public static String Secured1a82f68e1de050c5ead8d3bc3a61de13
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TumblrConsumerKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TumblrConsumerSKey = CryptographyManager.CalculatedSecure47627f168fd2a9ec06cb1fb97297516e;

        public static String Secured5f956ecc4360fc23ad79e045b4d8211c
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TumblrConsumerSKey;
            }
        }

        private static readonly String _ApplicationBaseRegistryKeyPath = String.Format(CryptographyManager.CalculatedSecurec90e1936bb13ec8045353b875da98876, InstallSettings.ProductName);

        public static String Secured456fa8d63c8bca328a4d956fac4a6c4e
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ApplicationBaseRegistryKeyPath;
            }
        }

        private static readonly String _ApplicationStateRegistryKeyName = CryptographyManager.CalculatedSecurec687007b08bc32fdde072f11037b5b61;

        public static String Secured456fa8d63c8bca328a4d956fac4a6c4f
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ApplicationStateRegistryKeyName;
            }
        }
        #endregion

        #region Other Public Properties

        private static readonly String _CompanySiteUrl = CryptographyManager.CalculatedSecure8f2dcdec15d721d4f4f79ebd3c1be50b;

        public static String CompanySiteUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._CompanySiteUrl;
            }
        }

        private static readonly String _ProductSiteUrl = CryptographyManager.CalculatedSecurea7df1fe99f7e1d793a7edd487adc692d;

        public static String ProductSiteUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ProductSiteUrl;
            }
        }

        private static readonly String _TranslateProjectPageUrl = CryptographyManager.CalculatedSecured9786e5567ddd509d4b652f11d7ac1f9;

        public static String TranslateProjectPageUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TranslateProjectPageUrl;
            }
        }

        private static readonly String _DonationPageUrl = CryptographyManager.CalculatedSecureda6009fb86e3a99e89a7ff99539cbd1c;

        public static String DonationPageUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._DonationPageUrl;
            }
        }

        public static readonly String _ContactPageUrl = CryptographyManager.CalculatedSecureee12a68f608f7a2f2f7a0fd34a620dee;

        public static String ContactPageUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ContactPageUrl;
            }
        }

        private static readonly String _TumblrPageUrl = CryptographyManager.CalculatedSecure7965778628bebff458841a51c3edb793;

        public static String TumblrPageUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TumblrPageUrl;
            }
        }

        private static readonly String _FacebookPageUrl = CryptographyManager.CalculatedSecurece377d159cd8886265bc25c9821f629;

        public static String FacebookPageUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._FacebookPageUrl;
            }
        }

        public static readonly String _TwitterPageUrl = CryptographyManager.CalculatedSecure975e426c6ce1c71f8f8feaefd98ad19e;

        public static String TwitterPageUrl
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TwitterPageUrl;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the version of the settings.
        /// </summary>
        /// <CreatedOn>30/10/2012</CreatedOn>
        public int Version
        {
            get { return this.version; }
            // Values below LatestEncodingVersion are raised to it; for example 0 becomes 1, while
            // 2 is kept.
            set { this.version = value > LatestEncodingVersion ? value : LatestEncodingVersion; }
        }

        /// <summary>
        /// Gets the application settings.
        /// </summary>
        /// <CreatedOn>30/10/2012</CreatedOn>
        public ApplicationInfo Application
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the default preferences of the user.
        /// </summary>
        /// <CreatedOn>30/10/2012</CreatedOn>
        public UserPreferenceInfo DefaultPreferences
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the template settings.
        /// </summary>
        /// <value>
        /// The templates.
        /// </value>
        /// <CreatedOn>04/11/2012</CreatedOn>
        public AppTemplateInfo Templates
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the list of operation presets.
        /// </summary>
        /// <CreatedOn>05/12/2012</CreatedOn>
        public IDictionary<OperationTypes, IList<OperationPresetInfo>> OperationPresets
        {
            get
            {
                return this.operationPresets;
            }
        }

        /// <summary>
        /// Gets the definitions for user customizable context menu update commands.
        /// </summary>
        /// <CreatedOn>30/07/2013</CreatedOn>
        public IDictionary<string, IList<ContextMenuItemInfo>> ContextMenuUpdates
        {
            get
            {
                return this.contextMenuUpdates;
            }
        }
        #endregion

        #region Identical Methods

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <returns>
        /// A <see cref="XDocument"/> instance.
        /// </returns>
        /// <CreatedOn>30/10/2012</CreatedOn>
        public XDocument SaveToXml()
        {
            try
            {
                // The root version is written from Version and is passed down to every section, so
                // all parts of the file share one encoding version.
                XDocument doc = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement(XName.Get("Configuration"),
                        new XAttribute(XName.Get("version"), this.Version.ToString())));

                // Save application information
                if (this.Application != null)
                {
                    doc.Root.Add(this.Application.SaveToXmlNode(this.Version));
                }

                // Save DefaultPreferences information
                if (this.DefaultPreferences != null)
                {
                    doc.Root.Add(this.DefaultPreferences.SaveToXmlNode(this.Version));
                }

                // Save Templates information
                if (this.Templates != null)
                {
                    doc.Root.Add(this.Templates.SaveToXmlNode(this.Version));
                }

                // Save operation presets
                XElement oSettings = new XElement(XName.Get("OperationPresets"));
                foreach (KeyValuePair<OperationTypes, IList<OperationPresetInfo>> op in this.OperationPresets)
                {
                    XElement oType = new XElement(XName.Get("OperationPresetTypes"), new XAttribute(XName.Get("type"), op.Key.ToString()));
                    foreach (OperationPresetInfo opPreset in op.Value)
                    {
                        oType.Add(opPreset.SaveToXmlNode(this.Version));
                    }
                    oSettings.Add(oType);
                }

                doc.Root.Add(oSettings);

                // Save context menu merge elements
                XElement gSettings = new XElement(XName.Get("ContextMenuUpdates"));
                foreach (KeyValuePair<String, IList<ContextMenuItemInfo>> mrg in this.ContextMenuUpdates)
                {
                    // The dictionary key becomes the version attribute that the load step reads
                    // back as the merge key.
                    XElement mrgSettings = new XElement(XName.Get("ContextMenuMerge"), new XAttribute(XName.Get("version"), mrg.Key.ToString()));
                    foreach (ContextMenuItemInfo m in mrg.Value)
                    {
                        mrgSettings.Add(m.SaveToXmlNode(this.Version));
                    }
                    gSettings.Add(mrgSettings);
                }
                // As with the presets, ContextMenuUpdates is always written, even when it is
                // empty.
                doc.Root.Add(gSettings);

                return doc;
            }
            catch (Exception ex)
            {
                // Any failure while building the document is wrapped in a single save error.
                throw new WrappedErrorException(Resources.ExceptionMessage_XmlSaveError, Resources.Label_ConfigEncodingVersion, ex);
            }
        }

        /// <summary>
        /// Gets the eula file path for the current application install.
        /// </summary>
        /// <returns>eula file path.</returns>
        /// <CreatedOn>06/06/2013</CreatedOn>
        public string GetEulaFilePath(CultureInfo culture)
        {
            // A null culture would throw here, and so would a null Application.
            string path = this.Application.InstallDirectory;
            const string langEula = @"{0}\{1}.eula";

            // For example, install directory "C:\App" and culture tr-TR give "C:\App\tr.eula".
            string targetEula = string.Format(langEula, path, culture.TwoLetterISOLanguageName);

            // If requested eula not found use default one instead.
            if (!File.Exists(targetEula))
            {
                // The fallback path "C:\App\en.eula" is returned without checking that this file
                // exists.
                return string.Format(langEula, path, "en");
            }

            return targetEula;
        }
        #endregion
    }
}
