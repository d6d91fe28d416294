/*
 * Converts Cooltweak settings to and from an XML document whose root is a "cooltweak" element
 * carrying an encoding version, an "appver" attribute, an "application" element holding a
 * configuration file path and an "installs" list. LoadFromXml checks the root name and version
 * attribute, then hands the root and parsed version to the node constructor, which passes them on
 * to the SettingsInfo base. SaveToXml builds the root through SaveToXmlNodeInternal at
 * LatestEncodingVersion, and each install record is written by CooltweakVersionInstallInfo at that
 * same version.
 */
namespace Ixviro.Cooltweak.Configuration
{
    #region Using Directives
    using System.Xml.Linq;
    using System;
    using System.Collections.Generic;
    using Ixviro.Core.Exceptions;
    #endregion

    /// <summary>
    /// Represents Cooltweak saved settings.
    /// </summary>
    [Serializable()]
    public class CooltweakSettings : SettingsInfo
    {
        #region Constants
        /// <summary>
        /// The only encoding version SaveToXml writes and the only one both overrides accept; any
        /// other value makes them throw InvalidArgumentException.
        /// </summary>
        public const int LatestEncodingVersion = 1;
        #endregion

        #region Fields
        /// <summary>
        /// Starts at 1, and the Version setter clamps every assignment, so it stays at least 1.
        /// </summary>
        protected int version = 1;

        /// <summary>
        /// Represents installation infos of version files.
        /// </summary>
        private readonly IList<CooltweakVersionInstallInfo> installs = new List<CooltweakVersionInstallInfo>();
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the version of the encoding.
        /// </summary>
        /// <value>The version.</value>
        public int Version
        {
            get
            {
                return this.version;
            }
            set
            {
                // Anything below 1 is raised to 1: both 0 and -5 store 1.
                this.version = value < 1 ? 1 : value; // make sure the version is higher than 0
            }
        }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>The version of the application settings are saved last time.</value>
        public string ApplicationVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application configuration file path.
        /// </summary>
        /// <value>The installation file path of the application which configuration file is being decoded.</value>
        public string ApplicationConfigurationFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a list of the installation informations about this version files.
        /// </summary>
        /// <value>The installation list.</value>
        public IList<CooltweakVersionInstallInfo> Installs
        {
            get
            {
                // The same list instance is always returned, so callers edit it in place and
                // loading clears and refills it rather than replacing it.
                return this.installs;
            }
        }
        #endregion

        public static CooltweakSettings LoadFromXml(XDocument xmlDoc)
        {
            int latestVersion = -1;
            XElement root = xmlDoc.Root;
            if (root == null || root.Name != "cooltweak")
            {
                throw new InvalidFileFormatException("Not a valid cooltweak settings xml file.", "The given xml file is not valid settings file, it must have a \"cooltweak\" node as parent.");
            }

            XAttribute xmlVersion = root.Attribute(XName.Get("version"));
            // A missing attribute, non-numeric text such as "abc" or a value below 1 all throw
            // here. A value such as 2 passes this check and goes on to the constructor.
            if (xmlVersion == null || !int.TryParse(xmlVersion.Value, out latestVersion) || latestVersion < 1)
            {
                throw new InvalidFileFormatException("Invalid version.", "There is no any valid version asigned to this xml cooltweak settings file.");
            }

            try
            {
                // Version is set after construction from the same parsed value, so the instance
                // reports the encoding it was read with.
                return new CooltweakSettings(root, latestVersion) { Version = latestVersion };
            }
            catch (Exception ex)
            {
                // Any failure while building the instance is rethrown wrapped, with the original
                // exception as its inner exception.
                throw new WrappedErrorException("Cannot load this xml file.", "The loading of the xml settings file is failed.", ex);
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CooltweakSettings"/> class.
        /// </summary>
        public CooltweakSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CooltweakSettings"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="version">The version.</param>
        public CooltweakSettings(XElement node, int version)
            : base(node, version)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <returns>Document of the Xml.</returns>
        public XDocument SaveToXml()
        {
            try
            {
                // Always encodes at LatestEncodingVersion, whatever the Version property holds.
                XElement element = this.SaveToXmlNodeInternal(LatestEncodingVersion);
                return new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new object[] { element });
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("Save error", "The settings cannot saved to a xml file.", ex);
            }
        }
        #endregion

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // The appver attribute is read before the version check, and an empty value is treated
            // like a missing one.
            this.ApplicationVersion = null;
            XAttribute appVerAttr = node.Attribute(XName.Get("appver"));
            if (appVerAttr != null && !string.IsNullOrEmpty(appVerAttr.Value))
                this.ApplicationVersion = appVerAttr.Value;

            if (version == LatestEncodingVersion)
            {
                // Reset before reading, so a node without these elements yields null and an empty
                // list instead of keeping earlier values.
                this.ApplicationConfigurationFilePath = null;
                this.Installs.Clear();

                XElement applicationSettingsNode = node.Element(XName.Get("application"));
                // XElement.Value includes CDATA text, so the path written by SaveToXmlNodeInternal
                // reads back unchanged; an empty value leaves null.
                if (applicationSettingsNode != null && !string.IsNullOrEmpty(applicationSettingsNode.Value))
                    this.ApplicationConfigurationFilePath = applicationSettingsNode.Value;

                XElement installationsNode = node.Element(XName.Get("installs"));
                if (installationsNode != null)
                {
                    // Only "install" children are read, each at the same version; other child
                    // elements are ignored.
                    foreach (XElement installNode in installationsNode.Elements(XName.Get("install")))
                    {
                        this.Installs.Add(new CooltweakVersionInstallInfo(installNode, version));
                    }
                }
            }
            else
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("version", string.Format("\"version\" must be \"{0}\" for \"ObjectSettings\".", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == LatestEncodingVersion)
            {
                XElement xSave = new XElement(XName.Get("cooltweak"),
                                                new XAttribute(XName.Get("version"), version),
                                                new XAttribute(XName.Get("appver"), this.ApplicationVersion ?? string.Empty),
                                                new XElement(XName.Get("application"),
                                                             new XCData(this.ApplicationConfigurationFilePath ?? string.Empty)));

                // The installs element is written even when the list is empty; loading it then
                // gives an empty list.
                XElement installationsNode = new XElement(XName.Get("installs"));
                foreach (CooltweakVersionInstallInfo install in this.Installs)
                {
                    installationsNode.Add(install.SaveToXmlNode(version));
                }
                xSave.Add(installationsNode);

                return xSave;
            }
            else
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("version", string.Format("\"version\" must be \"{0}\" for \"ObjectSettings\".", version));
        }
    }
}
