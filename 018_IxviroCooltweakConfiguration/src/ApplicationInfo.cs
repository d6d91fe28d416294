/*
 * Holds application-wide settings (identifiers, version, directories and three nested sections)
 * and converts them to and from one XML element in configuration format version 1. The default
 * constructor gives fresh defaults with every nested section present. Loading resets each value
 * before reading it, so anything absent in the XML ends up empty, Guid.Empty, version 1.0.0 or a
 * null section. Saving writes the same names that loading reads, so a save followed by a load
 * gives back the same values.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
namespace Ixviro.Cooltweak.Configuration {
    /// <summary>
    /// Represents application info
    /// </summary>
    [Serializable]
    public class ApplicationInfo : SettingsInfo
    {
        public Guid Id { get; set; }
        
        public Guid InstallId { get; set; }

        public Core.Data.ShortVersionInfo Version { get; set; }

        public string InstallDirectory { get; set; }

        public string ResourcesDirectory { get; set; }

        public string UpdatesDirectory { get; set; }

        public string LocalizedPackagesDirectory { get; set; }

        /// <summary>
        /// Default depth of 3; the XML load and save below neither read nor write it, so it can
        /// only change through this field or a derived class.
        /// </summary>
        protected int maxContextMenuDepth = 3;
        public int MaxContextMenuDepth
        {
            get { return maxContextMenuDepth; }
        }

        public AppEngineInfo Engine { get; set; }
        
        public AppShellHandlerInfo ShellHandler { get; set; }

        public AppEditorInfo Editor { get; set; }

        /// <summary>
        /// Field initializers run before any constructor body, so this list already exists while
        /// the base constructor runs.
        /// </summary>
        protected readonly IList<CultureInfo> supportedUICultures = new List<CultureInfo>()
            {
                new CultureInfo("en"), 
                new CultureInfo("tr"),
                new CultureInfo("ru"),
                new CultureInfo("ja")
            };

        /// <summary>
        /// Supported languages
        /// </summary>
        public IList<CultureInfo> SupportedUICultures
        {
            // Returns the live list, not a copy, so a caller who adds or removes cultures changes
            // them for this instance.
            get { return supportedUICultures; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInfo"/> class.
        /// </summary>
        public ApplicationInfo() : base()
        {
            // Only the parameterless path builds default nested sections; the XML path leaves them
            // null when their elements are missing.
            Version = Core.Data.ShortVersionInfo.FromVersion(1, 0, 0);

            // Initialize settings
            Engine = new AppEngineInfo();
            ShellHandler = new AppShellHandlerInfo();
            Editor = new AppEditorInfo();
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="ApplicationInfo"/> class.
		/// </summary>
        /// <param name="node">The node.</param>
		/// <param name="version">The version.</param>
		public ApplicationInfo(XElement node, int version) : base(node, version)
		{
            // Replaces the list built by the field initializer with a new list of the same four
            // cultures; a readonly field may be reassigned inside a constructor.
            supportedUICultures = new List<CultureInfo>()
            {
                new CultureInfo("en"), 
                new CultureInfo("tr"),
                new CultureInfo("ru"),
                new CultureInfo("ja")
            };
		}

        /// <summary>
        /// Loads from XML node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="version">The version.</param>
        /// <exception cref="Core.Exceptions.InvalidArgumentException"></exception>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Id stays Guid.Empty when the attribute is missing or empty; a non-empty value that
            // is not a valid Guid makes the Guid constructor throw a FormatException.
            Id = Guid.Empty;

            // Find the required attributes: id
            var attrId = node.Attribute(XName.Get(ApplicationInfoNodeNames.AppIdName));
            if (attrId != null && !string.IsNullOrEmpty(attrId.Value))
                Id = new Guid(attrId.Value);

            InstallId = Guid.Empty;

            // Find the required attributes: id
            var attrInstallId = node.Attribute(ApplicationInfoNodeNames.AppInstallIdName);
            if (attrInstallId != null && !string.IsNullOrEmpty(attrInstallId.Value))
                InstallId = new Guid(attrInstallId.Value);

            // A version attribute that fails BuildVersionRegex is ignored, not rejected, and 1.0.0
            // remains.
            Version = Core.Data.ShortVersionInfo.FromVersion(1, 0, 0);

            // Find the required attributes: version
            var attrVersion = node.Attribute(ApplicationInfoNodeNames.AppVersionName);
            if (attrVersion != null && Core.Data.ShortVersionInfo.BuildVersionRegex.IsMatch(attrVersion.Value))
                Version = Core.Data.ShortVersionInfo.FromVersion(attrVersion.Value);

            // Find the install directory node
            var nodeInstallDirectory = node.Element(XName.Get(ApplicationInfoNodeNames.AppInstallDirectoryName));
            // Unlike the directories below, this one has no emptiness check, but an element with
            // no text has an empty Value, so the result is the same.
            if (nodeInstallDirectory != null)
                InstallDirectory = nodeInstallDirectory.Value;
            else InstallDirectory = string.Empty;

            // Find the resources directory node
            var nodeResourcesDirectory = node.Element(XName.Get(ApplicationInfoNodeNames.AppResourcesDirectoryName));
            if (nodeResourcesDirectory != null && !string.IsNullOrEmpty(nodeResourcesDirectory.Value))
                ResourcesDirectory = nodeResourcesDirectory.Value;
            else ResourcesDirectory = string.Empty;

            // Find the update directory node
            var nodeUpdatesDirectory = node.Element(XName.Get(ApplicationInfoNodeNames.AppUpdatesDirectoryName));
            if (nodeUpdatesDirectory != null && !string.IsNullOrEmpty(nodeUpdatesDirectory.Value))
                UpdatesDirectory = nodeUpdatesDirectory.Value;
            else UpdatesDirectory = string.Empty;

            // Find the localized packages directory node
            var nodeLocalizedPackagesDirectory = node.Element(XName.Get(ApplicationInfoNodeNames.LocalizedPackagesDirectoryName));
            if (nodeLocalizedPackagesDirectory != null && !string.IsNullOrEmpty(nodeLocalizedPackagesDirectory.Value))
                LocalizedPackagesDirectory = nodeLocalizedPackagesDirectory.Value;
            else LocalizedPackagesDirectory = string.Empty;

            // Cleared first so a repeated load on this instance keeps no sections from earlier
            // data.
            Engine = null;
            ShellHandler = null;
            Editor = null;

            // All properties above are already assigned before this check, so an unknown version
            // throws only after they have been overwritten.
            if (version == 1)
            {
                // Engine
                var nodeEngine = node.Element(XName.Get(ApplicationInfoNodeNames.AppEngineName));
                if (nodeEngine != null)
                    Engine = new AppEngineInfo(nodeEngine, version);

                // ShellHandler
                var nodeShellHandler = node.Element(XName.Get(ApplicationInfoNodeNames.AppShellHandlerName));
                // The child element is handed to AppShellHandlerInfo, which reads its own path,
                // file limit and id from it. For example, a missing max-file-count attribute gives
                // 1000, and a value of 0 becomes 1 through the MaxFileCount setter.
                if (nodeShellHandler != null)
                    ShellHandler = new AppShellHandlerInfo(nodeShellHandler, version);

                // Editor
                var nodeEditor = node.Element(XName.Get(ApplicationInfoNodeNames.AppEditorName));
                if (nodeEditor != null)
                    Editor = new AppEditorInfo(nodeEditor, version);
            }
            else throw new Core.Exceptions.InvalidArgumentException("version", string.Format("Unknown configuration version: {0}", version));
        }

        /// <summary>
        /// Saves to XML node.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>
        /// The Xml node
        /// </returns>
        /// <exception cref="Core.Exceptions.InvalidArgumentException"></exception>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement node = null;

            if (version == 1)
            {
                // Version, Id and InstallId go into attributes, and a Guid.Empty is still written,
                // so loading it back gives Guid.Empty again.
                node = new XElement(XName.Get(ApplicationInfoNodeNames.AppInfoName),
                            new XAttribute(XName.Get(ApplicationInfoNodeNames.AppVersionName), Version),
                            new XAttribute(XName.Get(ApplicationInfoNodeNames.AppIdName), Id),
                            new XAttribute(XName.Get(ApplicationInfoNodeNames.AppInstallIdName), InstallId));

                // Each directory is wrapped in CDATA, so path characters need no escaping. A null
                // property is written as an empty element, which loads back as an empty string
                // rather than null.
                node.Add(new XElement(XName.Get(ApplicationInfoNodeNames.AppInstallDirectoryName), new XCData(InstallDirectory ?? string.Empty)),
                         new XElement(XName.Get(ApplicationInfoNodeNames.AppResourcesDirectoryName), new XCData(ResourcesDirectory ?? string.Empty)),
                         new XElement(XName.Get(ApplicationInfoNodeNames.AppUpdatesDirectoryName), new XCData(UpdatesDirectory ?? string.Empty)),
                         new XElement(XName.Get(ApplicationInfoNodeNames.LocalizedPackagesDirectoryName), new XCData(LocalizedPackagesDirectory ?? string.Empty)));

                // A null section is omitted from the XML, and loading then leaves that section
                // null again, so absence survives the round trip.
                if (Engine != null)
                    node.Add(Engine.SaveToXmlNode(version));

                if (ShellHandler != null)
                    node.Add(ShellHandler.SaveToXmlNode(version));

                if (Editor != null)
                    node.Add(Editor.SaveToXmlNode(version));

                return node;
            }
            else throw new Core.Exceptions.InvalidArgumentException("version", string.Format("Unknown configuration version: {0}", version));
        }
    }
}
