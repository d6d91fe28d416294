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

    /// <summary>
    /// Settings information for general application.
    /// </summary>
    /// <CreatedOn>30/10/2012</CreatedOn>
    [Serializable]
    public class ApplicationInfo : SettingsInfo
    {
        /// <summary>
        /// Maximum depth level of application context menu.
        /// </summary>
        protected int maxContextMenuDepth = 3;

        /// <summary>
        /// List of supported ui cultures.
        /// </summary>
        protected readonly IList<CultureInfo> supportedUICultures = new List<CultureInfo>()
        {
            new CultureInfo("en-US"),                                           // English
            new CultureInfo("tr-TR")                                            // Türkçe
        };
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInfo"/> class.
        /// </summary>
        /// <CreatedOn>05/11/2012</CreatedOn>
        public ApplicationInfo()
            : base()
        {
            // A new instance starts with version 1.0.0 and empty engine, shell handler and editor
            // parts, so a caller never finds these null before anything is loaded.
            this.Version = ShortVersionInfo.FromVersion(1, 0, 0);
            this.Engine = new AppEngineInfo();
            this.ShellHandler = new AppShellHandlerInfo();
            this.Editor = new AppEditorInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInfo"/> class.
        /// </summary>
        /// <CreatedOn>11/11/2012</CreatedOn>
        public ApplicationInfo(XElement node, int version)
            : base(node, version)
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the id of the application. For different installations this should be same. Used to identify application in update processes.
        /// </summary>
        /// <CreatedOn>11/07/2013</CreatedOn>
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the install id of the application.
        /// </summary>
        /// <CreatedOn>06/12/2012</CreatedOn>
        public Guid InstallId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the version information of the application.
        /// </summary>
        /// <CreatedOn>05/11/2012</CreatedOn>
        public ShortVersionInfo Version
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application installation directory.
        /// </summary>
        /// <CreatedOn>05/11/2012</CreatedOn>
        public string InstallDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application resources directory.
        /// </summary>
        /// <CreatedOn>05/11/2012</CreatedOn>
        public string ResourcesDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application updates directory.
        /// </summary>
        /// <CreatedOn>05/11/2012</CreatedOn>
        public string UpdatesDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the maximum depth level of application context menu.
        /// </summary>
        /// <CreatedOn>26/11/2012</CreatedOn>
        public int MaxContextMenuDepth
        {
            // There is no setter, so the depth stays 3 unless a derived class changes the
            // protected field.
            get { return this.maxContextMenuDepth; }
        }

        /// <summary>
        /// Gets or sets the application engine application information
        /// </summary>
        /// <CreatedOn>11/11/2012</CreatedOn>
        public AppEngineInfo Engine
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application shell handler information.
        /// </summary>
        /// <CreatedOn>05/11/2012</CreatedOn>
        public AppShellHandlerInfo ShellHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application editor application information.
        /// </summary>
        /// <CreatedOn>05/12/2012</CreatedOn>
        public AppEditorInfo Editor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the supported ui cultures.
        /// </summary>
        /// <CreatedOn>06/06/2013</CreatedOn>
        public IList<CultureInfo> SupportedUICultures
        {
            get
            {
                // The same list instance is returned each time, so changes made through this
                // property affect every later reader of this object.
                return this.supportedUICultures;
            }
        }
        #endregion

        #region SettingsInfo Methods

        /// <summary>
        /// Loads settings information from the specified version xml node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="version">The version.</param>
        /// <overrides>SettingsInfo</overrides>
        /// <CreatedOn>15/10/2012</CreatedOn>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Reset properties
            this.Id = Guid.Empty;
            // Every property is reset first so that an element missing from the node leaves a
            // known default rather than a value from an earlier load.
            this.InstallId = Guid.Empty;
            this.Version = ShortVersionInfo.FromVersion(1, 0, 0);
            this.InstallDirectory = string.Empty;
            this.ResourcesDirectory = string.Empty;
            this.UpdatesDirectory = string.Empty;
            // Unlike the parameterless constructor, loading leaves Engine, ShellHandler and Editor
            // null when their elements are absent, so callers must check for null after a load.
            this.Engine = null;
            this.ShellHandler = null;
            this.Editor = null;

            // Only encoding version 1 is understood; any other value throws.
            if (version == 1)
            {
                XAttribute idAttr = node.Attribute(XName.Get("id"));
                if ((idAttr != null) && (!string.IsNullOrEmpty(idAttr.Value)))
                {
                    // Text that is not a valid Guid makes the constructor throw a FormatException,
                    // which aborts the whole load.
                    this.Id = new Guid(idAttr.Value);
                }

                XAttribute installIdAttr = node.Attribute(XName.Get("installId"));
                if ((installIdAttr != null) && (!string.IsNullOrEmpty(installIdAttr.Value)))
                {
                    this.InstallId = new Guid(installIdAttr.Value);
                }

                XAttribute versionAttr = node.Attribute(XName.Get("version"));
                // A version string that fails the regex is ignored without error and the 1.0.0
                // default is kept.
                if ((versionAttr != null) && (!string.IsNullOrEmpty(versionAttr.Value)) && ShortVersionInfo.BuildVersionRegex.IsMatch(versionAttr.Value))
                {
                    this.Version = ShortVersionInfo.FromVersion(versionAttr.Value);
                }

                XElement e = node.Element(XName.Get("InstallDirectory"));
                // An empty element counts as missing, so the property stays an empty string.
                if ((e != null) && (!string.IsNullOrEmpty(e.Value)))
                {
                    this.InstallDirectory = e.Value;
                }

                e = node.Element(XName.Get("ResourcesDirectory"));
                if ((e != null) && (!string.IsNullOrEmpty(e.Value)))
                {
                    this.ResourcesDirectory = e.Value;
                }

                e = node.Element(XName.Get("UpdatesDirectory"));
                if ((e != null) && (!string.IsNullOrEmpty(e.Value)))
                {
                    this.UpdatesDirectory = e.Value;
                }

                e = node.Element(XName.Get("Engine"));
                if (e != null)
                {
                    // Each child part reads its own element with the same encoding version as its
                    // parent.
                    this.Engine = new AppEngineInfo(e, version);
                }

                e = node.Element(XName.Get("Editor"));
                if (e != null)
                {
                    this.Editor = new AppEditorInfo(e, version);
                }

                e = node.Element(XName.Get("ShellHandler"));
                if (e != null)
                {
                    this.ShellHandler = new AppShellHandlerInfo(e, version);
                }
            }
            else
            {
                throw new InvalidArgumentException("version", string.Format(Ixviro.Cooltweak.Configuration.Properties.Resources.ErrorMessage_UnsupportedConfigVersion, version));
            }
        }

        /// <summary>
        /// Saves settings information to the specified version xml node.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>Value of the node.</returns>
        /// <overrides>SettingsInfo</overrides>
        /// <CreatedOn>15/10/2012</CreatedOn>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            // Save accepts the same single version as load, so a node written here can always be
            // read back.
            if (version == 1)
            {
                // Null directories are written as empty CDATA sections, which load back as empty
                // strings rather than null.
                XElement n = new XElement(XName.Get("Application"),
                    new XAttribute(XName.Get("version"), this.Version.ToString()),
                    new XAttribute(XName.Get("id"), this.Id.ToString()),
                    new XAttribute(XName.Get("installId"), this.InstallId.ToString()),
                    new XElement(XName.Get("InstallDirectory"), new XCData(this.InstallDirectory ?? string.Empty)),
                    new XElement(XName.Get("ResourcesDirectory"), new XCData(this.ResourcesDirectory ?? string.Empty)),
                    new XElement(XName.Get("UpdatesDirectory"), new XCData(this.UpdatesDirectory ?? string.Empty)));

                // A null part is left out, and on load its absence makes that property null again.
                if (this.Engine != null)
                {
                    n.Add(this.Engine.SaveToXmlNode(version));
                }

                if (this.Editor != null)
                {
                    n.Add(this.Editor.SaveToXmlNode(version));
                }

                if (this.ShellHandler != null)
                {
                    n.Add(this.ShellHandler.SaveToXmlNode(version));
                }

                return n;
            }
            else
            {
                // Any other version throws here as well.
                throw new InvalidArgumentException("version", string.Format(Ixviro.Cooltweak.Configuration.Properties.Resources.ErrorMessage_UnsupportedConfigVersion, version));
            }
        }
        #endregion
    }
}
