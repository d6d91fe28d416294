/*
 * Represents the root settings document: the application version, a configuration file path and a
 * list of recorded installs, read from and written to an XML document whose root is "Cooltweak".
 * LoadFromXml checks the root name and its integer Version attribute before passing the root
 * element and version to the constructor, then records that version on the result. SaveToXml
 * serializes with LatestEncodingVersion and wraps the element in a document with an XML
 * declaration. Install entries are delegated to CooltweakVersionInstallInfo, which reads and
 * writes each "Install" child with the same version number, and a failure on either path is
 * rethrown as WrappedErrorException.
 */
using Ixviro.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class CooltweakSettings : SettingsInfo
    {
        #region Properties
        /// <summary>
        /// Format number SaveToXml writes; the internal switches below accept only version 1.
        /// </summary>
        public const Int32 LatestEncodingVersion = 1;
        protected       Int32   version        = LatestEncodingVersion;
        public          Int32   Version
        {
            [System.Diagnostics.DebuggerStepThrough]
            get     { return version; }
            // Clamps to a minimum of 1: setting 0 or -5 stores 1, while 3 is kept as 3.
            [System.Diagnostics.DebuggerStepThrough]
            set     { version = (value > 1) ? value : 1; }
        }

        public           String ApplicationVersion
        {
            [System.Diagnostics.DebuggerStepThrough]
            get; [System.Diagnostics.DebuggerStepThrough]
            set;
        }

        public           String ApplicationConfigurationFilePath
        {
            [System.Diagnostics.DebuggerStepThrough]
            get; [System.Diagnostics.DebuggerStepThrough]
            set;
        }

        /// <summary>
        /// The same list for the object's whole lifetime; loading clears and refills it rather than
        /// replacing it.
        /// </summary>
        private readonly IList<CooltweakVersionInstallInfo> installs = new List<CooltweakVersionInstallInfo>();
        public IList<CooltweakVersionInstallInfo> Installs
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return installs; }
        }
        #endregion

        #region Constructor
        [System.Diagnostics.DebuggerStepThrough]
        public CooltweakSettings() { }

        [System.Diagnostics.DebuggerStepThrough]
        public CooltweakSettings(
            XElement node,
            Int32    version) : base(
                                    node,
                                    version)
        {
        }
        #endregion

        #region Public Methods
        [System.Diagnostics.DebuggerStepThrough]
        public static CooltweakSettings LoadFromXml(XDocument xmlDoc)
        {
            XElement rootNode = xmlDoc.Root;
            // A missing root or any other root name is rejected before anything else is parsed.
            if (rootNode == null ||
                rootNode.Name != XName.Get("Cooltweak"))
            {
                throw new InvalidFileFormatException("Invalid root tag", "The XML document does not have the expected format. The root tag 'Cooltweak' was not found.");
            }

            Int32 iVersion = -1;
            XAttribute attrVersion = rootNode.Attribute(
                                        XName.Get("Version"));
            // Rejects a missing attribute, text that is not an Int32 such as "abc", and values
            // below 1 such as "0"; "2" passes this check but then reaches the default case of the
            // internal switch and is wrapped below.
            if (attrVersion == null ||
                !Int32.TryParse(
                        attrVersion.Value,
                        out iVersion) ||
                iVersion < 1)
            {
                throw new InvalidFileFormatException(
                                "Invalid version number",
                                "The XML document does not have the expected format. The root node does not have a valid non-zero integer value of the 'Version' attribute value.");
            }

            try
            {
                // The version read from the file is also stored in Version, so a loaded object
                // reports the format it came from, while SaveToXml still writes
                // LatestEncodingVersion.
                return new CooltweakSettings(
                            rootNode,
                            iVersion)
                {
                    Version = iVersion
                };
            }
            catch (Exception ex)
            {
                // Any error raised while reading the tree, including the unknown-version exception
                // and parse failures in install entries, surfaces as this wrapper with the
                // original kept as the inner exception.
                throw new WrappedErrorException(
                    "Error loading XML document",
                     "There is an occured while processing the XML document.",
                     ex);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public XDocument SaveToXml()
        {
            try
            {
                // Calls the override directly with the constant rather than with the Version
                // property, so the written format does not depend on what was loaded.
                XElement rootNode = SaveToXmlNodeInternal(LatestEncodingVersion);

                // The declaration marks the document as standalone.
                return new XDocument(
                    new XDeclaration("1.0", Encoding, "yes"),
                    rootNode);
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException(
                    "Error generating XML document",
                     "There is an occured while creating the XML document.",
                     ex);
            }
        }
        #endregion

        #region Private Methods
        [System.Diagnostics.DebuggerStepThrough]
        protected override void LoadFromXmlNodeInternal(XElement    node,
                                                        Int32       version)
        {
            // Reset first so that values missing from the document end up null rather than keeping
            // values from an earlier load.
            ApplicationVersion              = null;
            ApplicationConfigurationFilePath= null;
            Installs.Clear();

            switch (version)
            {
                case 1:
                {
                    XAttribute attrVer  = node.Attribute(XName.Get("ApplicationVersion"));
                    // An empty attribute is treated like a missing one, so a null saved as an
                    // empty string reads back as null.
                    if (attrVer != null &&
                        !String.IsNullOrEmpty(attrVer.Value))
                    {   ApplicationVersion  = attrVer.Value;
                    }

                    // Only the first "ConfigFile" child is used; its Value is the element's text
                    // content, which also covers the CDATA section that save writes.
                    XElement nodeConf = node.Element(XName.Get("ConfigFile"));
                    if (nodeConf != null &&
                        !String.IsNullOrEmpty(nodeConf.Value))
                    {   ApplicationConfigurationFilePath = nodeConf.Value;
                    }

                    XElement installsNode = node.Element(XName.Get("Installs"));
                    if (installsNode != null)
                    {
                        // Only "Install" elements directly under "Installs" are read; a missing
                        // "Installs" element leaves the list empty.
                        foreach (XElement installNode in installsNode.Elements(XName.Get("Install")))
                        {   Installs.Add(new CooltweakVersionInstallInfo(
                                                        installNode,
                                                        version));
                        }
                    }

                    break;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            switch (version)
            {
                case 1:
                {
                    // Version is written from the argument, not the property. The config path goes
                    // in a CDATA section so that characters such as & or < in a path are stored
                    // without entity escaping.
                    XElement rootNode  = new XElement(
                                                XName.Get("Cooltweak"),
                                                new XAttribute(XName.Get("Version"), version),
                                                new XAttribute(XName.Get("ApplicationVersion"), ApplicationVersion ?? ""),
                                                new XElement(XName.Get("ConfigFile"), new XCData(ApplicationConfigurationFilePath ?? "")));
                    // The "Installs" element is written even when empty, and entries keep their
                    // list order.
                    XElement  installsNode = new XElement(
                                                XName.Get("Installs"));
                    foreach (var install in Installs)
                    {
                        installsNode.Add(install.SaveToXmlNode(version));
                    }

                    rootNode.Add(installsNode);

                    return rootNode;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }
        #endregion
    }
}
