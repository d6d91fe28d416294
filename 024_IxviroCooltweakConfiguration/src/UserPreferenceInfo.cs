/*
 * Holds the user's preference flags, UI culture, engine display mode, three folder paths and a
 * table of DPI values keyed by size unit, and converts them to and from a "UserPreference" XML
 * element. Only structure version 1 is understood; load and save both throw
 * InvalidArgumentException for any other version. The default constructor and the load routine set
 * the same defaults, and load then overwrites only values whose attribute or element is present
 * and non-empty. Clone is a full round trip through SaveToXmlNode(1) and the XML constructor.
 * Saving fills the resolution output with one entry for every SizeUnits value, using the WPF
 * working DPI for units the table lacks.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;   

    using Ixviro.Medias.Tools;

    using Ixviro.Core;
    using Ixviro.Core.Exceptions;


    /// <summary>
    /// Basit bir 'Ayar' objesi
    /// </summary>
    [Serializable]
    public class UserPreferenceInfo : SettingsInfo
    {
        #region Members
        /// <summary>
        /// Keyed by size unit and exposed unchanged through Resolutions, so callers add and remove
        /// entries on this same instance; because the field is readonly, load empties it with Clear
        /// instead of replacing it.
        /// </summary>
        protected readonly IDictionary<SizeUnits, UnitResolutionInfo> resolutions = new Dictionary<SizeUnits, UnitResolutionInfo>();
        #endregion

        /// <summary>
        /// These defaults must match the Init block of LoadFromXmlNodeInternal, or an object built
        /// here and one loaded from an element with no attributes would disagree; the three folder
        /// paths stay null.
        /// </summary>
        public UserPreferenceInfo()
        {
            Culture = CultureInfo.InvariantCulture;
            IsUpdateCheckEnabled = true;
            IsAutoUpdateInstallEnabled = true;
            IsErrorReportEnabled = true;
            IsStatsReportEnabled = true;
            IsTooltipEnabled = true;
            IsNotificationWindowEnabled = true;
            IsTrayIconBalloonEnabled = true;
            IsCredentialStorageEnabled = true;
            EngineDisplayMode = EngineActionSettings.EngineDisplayModes.Normal;
        }

        /// <summary>
        /// Xml node kullanan ctor
        /// </summary>
        public UserPreferenceInfo(XElement node, int version)
            : base(node, version)
        { }


        /// <summary>
        /// Saved with CultureInfo.ToString and loaded with new CultureInfo(name), so a stored name
        /// the runtime does not recognise makes the CultureInfo constructor throw and ends the
        /// load.
        /// </summary>
        public CultureInfo Culture { get; set; }

        /// <summary>
        /// yeni versiyon dersek, server ile temas kurulur
        /// </summary>
        public bool IsUpdateCheckEnabled { get; set; }

        /// <summary>
        /// yeni rverisyon bulunursa download edilsin mi
        /// </summary>
        public bool IsAutoUpdateInstallEnabled { get; set; }

        /// <summary>
        /// hata raporlama aktif ?
        /// </summary>
        public bool IsErrorReportEnabled { get; set; }

        /// <summary>
        /// istatistik raporlama aktif ?
        /// </summary>
        public bool IsStatsReportEnabled { get; set; }


        /// <summary>
        /// notification window aktif ?
        /// </summary>
        public bool IsNotificationWindowEnabled { get; set; }

        /// <summary>
        /// trya icon balonlari aktif ?
        /// </summary>
        public bool IsTrayIconBalloonEnabled { get; set; }

        /// <summary>
        /// The XML attribute for this flag is spelled "IsToolTipEnabled", with a capital T, on both
        /// load and save; renaming one side alone would make the stored value be ignored.
        /// </summary>
        public bool IsTooltipEnabled { get; set; }

        /// <summary>
        /// Persisted as "CredentialStorageEnabled", without the "Is" prefix that the notification,
        /// tray balloon and tooltip attributes carry.
        /// </summary>
        public bool IsCredentialStorageEnabled { get; set; }

        /// <summary>
        /// Stored as the enum's number (format "d") and cast back from an int on load, so
        /// renumbering EngineDisplayModes changes the meaning of files already saved; C# does not
        /// check that the cast number names a member.
        /// </summary>
        public EngineActionSettings.EngineDisplayModes EngineDisplayMode { get; set; }

        /// <summary>
        /// Calisma klasoru
        /// </summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// cache/temp resurce klasoru
        /// </summary>
        public string ResourcesDirectory { get; set; }

        /// <summary>
        /// yedek klasoru
        /// </summary>
        public string BackupDirectory { get; set; }


        /// <summary>
        /// Read-only property, but it hands out the live dictionary, not a copy.
        /// </summary>
        public IDictionary<SizeUnits, UnitResolutionInfo> Resolutions { get { return resolutions; } }


        /// <summary>
        /// Resets every field first, so loading into an existing instance never keeps values from
        /// an earlier load or from direct assignment; after that, attributes and elements only
        /// override the defaults.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            #region Init
            Culture = CultureInfo.InvariantCulture;
            IsUpdateCheckEnabled = true;
            IsAutoUpdateInstallEnabled = true;
            IsErrorReportEnabled = true;
            IsStatsReportEnabled = true;
            IsTooltipEnabled = true;
            IsNotificationWindowEnabled = true;
            IsTrayIconBalloonEnabled = true;
            IsCredentialStorageEnabled = true;
            EngineDisplayMode = EngineActionSettings.EngineDisplayModes.Normal;
            WorkingDirectory = null;
            ResourcesDirectory = null;
            BackupDirectory = null;
            // Needed because the dictionary is reused across loads; without it, units from a
            // previous load would survive and later duplicates would be skipped.
            Resolutions.Clear();
            #endregion

            #region Known versions
            if (version == 1)
            {
                #region Attributes
                XAttribute attr;
                // Each attribute is applied only when it exists and is non-empty; a missing or
                // blank attribute keeps the default set above.
                attr = node.Attribute(XName.Get("Culture"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    Culture = new CultureInfo(attr.Value);
                }

                attr = node.Attribute(XName.Get("UpdateCheckEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    IsUpdateCheckEnabled = attr.Value.ConvertTo<bool>(true);
                }

                attr = node.Attribute(XName.Get("AutoUpdateInstallEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    // On beta builds this flag loads as true whatever the file says, for example
                    // "false" gives true; the error and statistics report flags below follow the
                    // same rule, and when the attribute is absent the default is already true.
                    IsAutoUpdateInstallEnabled = InstallSettings.IsBetaVersion || attr.Value.ConvertTo<bool>(true);
                }

                attr = node.Attribute(XName.Get("ErrorReportEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    IsErrorReportEnabled = InstallSettings.IsBetaVersion || attr.Value.ConvertTo<bool>(true);
                }

                attr = node.Attribute(XName.Get("StatReportEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    IsStatsReportEnabled = InstallSettings.IsBetaVersion || attr.Value.ConvertTo<bool>(true);
                }

                attr = node.Attribute(XName.Get("IsNotificationWindowEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    IsNotificationWindowEnabled = attr.Value.ConvertTo<bool>(true);
                }

                attr = node.Attribute(XName.Get("IsTrayIconBalloonEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    IsTrayIconBalloonEnabled = attr.Value.ConvertTo<bool>(true);
                }

                attr = node.Attribute(XName.Get("IsToolTipEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    IsTooltipEnabled = attr.Value.ConvertTo<bool>(true);
                }

                attr = node.Attribute(XName.Get("EngineDisplayMode"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    EngineDisplayMode = (EngineActionSettings.EngineDisplayModes)attr.Value.ConvertTo<int>(0);
                }

                attr = node.Attribute(XName.Get("CredentialStorageEnabled"));
                if (attr != null && !string.IsNullOrEmpty(attr.Value))
                {
                    IsCredentialStorageEnabled = attr.Value.ConvertTo<bool>(true);
                }
                #endregion

                #region Elements
                // Each folder path is normalised to end with a backslash, e.g. C:\Work becomes
                // C:\Work\. An empty element leaves the path null, and save writes null as empty
                // CDATA, so null survives a round trip.
                XElement xmlNode;
                xmlNode = node.Element(XName.Get("WorkingDirectory"));
                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.Value))
                {
                    WorkingDirectory = xmlNode.Value;
                    if (!WorkingDirectory.EndsWith(@"\"))
                    {
                        WorkingDirectory += @"\";
                    }
                }

                xmlNode = node.Element(XName.Get("ResourcesDirectory"));
                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.Value))
                {
                    ResourcesDirectory = xmlNode.Value;
                    if (!ResourcesDirectory.EndsWith(@"\"))
                    {
                        ResourcesDirectory += @"\";
                    }
                }

                xmlNode = node.Element(XName.Get("BackupDirectory"));
                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.Value))
                {
                    BackupDirectory = xmlNode.Value;
                    if (!BackupDirectory.EndsWith(@"\"))
                    {
                        BackupDirectory += @"\";
                    }
                }

                // When several Resolution children share a unit, the first one wins and later ones
                // are dropped without error.
                xmlNode = node.Element(XName.Get("Resolutions"));
                if (xmlNode != null)
                {
                    UnitResolutionInfo r;
                    foreach (XElement n in xmlNode.Elements(XName.Get("Resolution")))
                    {
                        r = new UnitResolutionInfo(n, version);
                        if (!Resolutions.ContainsKey(r.Unit))
                        {
                            Resolutions.Add(r.Unit, r);
                        }
                    }
                }
                #endregion
            }
            #endregion
            #region Unknown versions
            else
            {
                throw new InvalidArgumentException("version", "Geçersiz versiyon id'si:" + version);
            }
            #endregion
        }

        /// <summary>
        /// The element is named "UserPreference", the name UserSettings.LoadFromXml looks for.
        /// Booleans are written as lowercase "true"/"false". Culture must not be null here, because
        /// Culture.ToString() is called directly.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            #region Known versions
            if (version == 1)
            {
                XElement node = new XElement(XName.Get("UserPreference"),
                    new XAttribute(XName.Get("Culture"), Culture.ToString()),
                    new XAttribute(XName.Get("UpdateCheckEnabled"), IsUpdateCheckEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("AutoUpdateInstallEnabled"), IsAutoUpdateInstallEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("ErrorReportEnabled"), IsErrorReportEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("StatReportEnabled"), IsStatsReportEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("CredentialStorageEnabled"), IsCredentialStorageEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("IsNotificationWindowEnabled"), IsNotificationWindowEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("IsTrayIconBalloonEnabled"), IsTrayIconBalloonEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("IsToolTipEnabled"), IsTooltipEnabled.ToString().ToLowerInvariant()),
                    new XAttribute(XName.Get("EngineDisplayMode"), EngineDisplayMode.ToString("d").ToLowerInvariant()),
new XElement(XName.Get("ResourcesDirectory"), new XCData(ResourcesDirectory ?? string.Empty)),
                    new XElement(XName.Get("BackupDirectory"), new XCData(BackupDirectory ?? string.Empty)),
                    new XElement(XName.Get("WorkingDirectory"), new XCData(WorkingDirectory ?? string.Empty))
                );

                XElement resolutions = new XElement(XName.Get("Resolutions"));
                UnitResolutionInfo r;
                // One Resolution child is written for every SizeUnits value. Units missing from
                // the dictionary get a temporary entry at WpfBitmapTools.WpfWorkingDPI that goes
                // into the XML only; the dictionary itself is not changed.
                foreach (SizeUnits u in Enum.GetValues(typeof(SizeUnits)))
                {
                    r = null;
                    if (!Resolutions.TryGetValue(u, out r))
                    {
                        r = new UnitResolutionInfo() { Unit = u, Dpi = WpfBitmapTools.WpfWorkingDPI };
                    }
                    resolutions.Add(r.SaveToXmlNode(version));
                }
                node.Add(resolutions);
                return node;
            }
            #endregion

            #region Unknown versions
            else
            {
                throw new InvalidArgumentException("version", "Geçersiz versiyon id'si:" + version);
            }
            #endregion
        }

        /// <summary>
        /// Klonlama
        /// </summary>
        public UserPreferenceInfo Clone()
        {
            // Copies only what SaveToXmlNode writes at version 1, and each call costs a full build
            // and parse of the element tree.
            return new UserPreferenceInfo(SaveToXmlNode(1), 1);
        }

        /// <summary>
        /// Onceden exception ile dogmasini engelle
        /// </summary>
        public int GetDpiResolution(SizeUnits unit)
        {
            // A default-constructed instance has an empty table, so this throws for every unit
            // until resolutions are loaded or added.
            try
            {
                return resolutions[unit].Dpi;
            }
            catch (Exception ex)
            {
                // Any failure, mainly the KeyNotFoundException for a unit with no entry, comes
                // back as a WrappedErrorException that names the unit and keeps the original
                // exception as its inner exception.
                throw new WrappedErrorException("Get DPI", string.Format("Boyut birimi {0} için DPI belirlenirken beklenmedik bir hata olustu.", unit), ex);
            }
        }
    }
}
