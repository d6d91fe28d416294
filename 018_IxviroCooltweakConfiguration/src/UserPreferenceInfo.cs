/*
 * Holds the user's preferences (culture, on/off switches, an engine display mode bit set, several
 * directory paths, per-unit DPI resolutions and favorite places) and converts them to and from an
 * XML element in format version 1. The XML constructor passes the node to the base class, and
 * LoadFromXmlNodeInternal resets every value to its default before reading the element.
 * SaveToXmlNodeInternal writes the same attribute and element names back out. Clone copies the
 * object by saving it and parsing the result again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Medias.Tools;

namespace Ixviro.Cooltweak.Configuration
{
  [Serializable]
  public class UserPreferenceInfo : SettingsInfo
  {
    public CultureInfo Culture { get; set; }

    public bool IsUpdateCheckEnabled { get; set; }

    public bool IsAutoUpdateInstallEnabled { get; set; }

    public bool IsErrorReportEnabled { get; set; }

    public bool IsStatsReportEnabled { get; set; }

    public bool IsTooltipEnabled { get; set; }

    public bool IsCredentialStorageEnabled { get; set; }

    public bool IsCooltweakOnlyNews { get; set; }

    public bool IsNewsNotificationEnabled { get; set; }

    /// <summary>
    /// Treated as a bit set by SetEngineDisplayModeFlag and stored in XML as its numeric value.
    /// </summary>
    public EngineActionSettings.EngineDisplayModes EngineDisplayMode { get; set; }

    public string WorkingDirectory { get; set; }

    public string ResourcesDirectory { get; set; }

    public string BackupDirectory { get; set; }

    public string LicenceDirectory { get; set; }

    public string LocaleDirectory { get; set; }

    public string UpdatesDirectory { get; set; }

    public string ScriptsDirectory { get; set; }

    /// <summary>
    /// The property is read-only, but the dictionary it returns can be changed, and it holds at
    /// most one entry per unit.
    /// </summary>
    public IDictionary<SizeUnits, UnitResolutionInfo> Resolutions { get { return resolutions; } }

    public IList<FavoritePlaceInfo> FavoritePlaces { get { return favoritePlaces; } }

    /// <summary>
    /// Field initializers run before the base constructor, so these collections already exist if
    /// the base constructor loads the node.
    /// </summary>
    protected readonly IDictionary<SizeUnits, UnitResolutionInfo> resolutions = new Dictionary<SizeUnits, UnitResolutionInfo>();
    protected readonly IList<FavoritePlaceInfo> favoritePlaces = new List<FavoritePlaceInfo>();

    /// <summary>
    /// Directories start as null and both collections start empty; the other defaults match those
    /// restored at the start of LoadFromXmlNodeInternal.
    /// </summary>
    public UserPreferenceInfo()
    {
      Culture = CultureInfo.InvariantCulture;
      IsUpdateCheckEnabled = true;
      IsAutoUpdateInstallEnabled = true;
      IsErrorReportEnabled = true;
      IsStatsReportEnabled = true;
      IsTooltipEnabled = true;
      IsCredentialStorageEnabled = true;
      EngineDisplayMode = EngineActionSettings.GetDefaultEngineDisplayMode();
      IsCooltweakOnlyNews = false;
      IsNewsNotificationEnabled = true;
    }

    public UserPreferenceInfo(XElement node, int version)
      : base(node, version)
    {
    }

    /// <summary>
    /// All values are reset first so that an attribute missing from the node gives its default
    /// rather than a value left from an earlier load. Because the reset comes before the version
    /// check, an unsupported version throws and leaves the object holding defaults.
    /// </summary>
    protected override void LoadFromXmlNodeInternal(XElement node, int version)
    {
      Culture = CultureInfo.InvariantCulture;
      IsUpdateCheckEnabled = true;
      IsAutoUpdateInstallEnabled = true;
      IsErrorReportEnabled = true;
      IsStatsReportEnabled = true;
      IsTooltipEnabled = true;
      IsCredentialStorageEnabled = true;
      EngineDisplayMode = EngineActionSettings.GetDefaultEngineDisplayMode();
      IsCooltweakOnlyNews = false;
      IsNewsNotificationEnabled = true;

      WorkingDirectory = null;
      ResourcesDirectory = null;
      BackupDirectory = null;
      LicenceDirectory = null;
      LocaleDirectory = null;
      UpdatesDirectory = null;
      ScriptsDirectory = null;

      Resolutions.Clear();
      FavoritePlaces.Clear();

      if (version != 1)
      {
        throw new InvalidArgumentException("version", String.Format("Version is out of range [{0}]", version));
      }

      var cultureName = node.GetAttributeValue<string>("Culture", "");
      // An empty or missing Culture attribute maps back to the invariant culture, which is also
      // what Culture.ToString() writes for it on save.
      Culture = String.IsNullOrEmpty(cultureName) ? CultureInfo.InvariantCulture : new CultureInfo(cultureName);
      // In a beta install, auto-install is forced on whatever the stored attribute says.
      IsAutoUpdateInstallEnabled = InstallSettings.IsBetaVersion || node.GetAttributeValue<bool>("IsAutoUpdateInstallEnabled", true);
      IsUpdateCheckEnabled = node.GetAttributeValue<bool>("IsUpdateCheckEnabled", true);
      IsErrorReportEnabled = node.GetAttributeValue<bool>("IsErrorReportEnabled", true);
      IsStatsReportEnabled = node.GetAttributeValue<bool>("IsStatsReportEnabled", true);
      IsTooltipEnabled = node.GetAttributeValue<bool>("IsTooltipEnabled", true);
      // The missing-attribute default here is 0, not GetDefaultEngineDisplayMode(). The integer is
      // cast to the enum without a range check.
      EngineDisplayMode = (EngineActionSettings.EngineDisplayModes)node.GetAttributeValue<int>("EngineDisplayMode", 0);
      IsCredentialStorageEnabled = node.GetAttributeValue<bool>("IsCredentialStorageEnabled", true);
      IsCooltweakOnlyNews = node.GetAttributeValue<bool>("IsCooltweakOnlyNews", false);
      IsNewsNotificationEnabled = node.GetAttributeValue<bool>("IsNewsNotificationEnabled", true); 

      WorkingDirectory = GetNode(node, "WorkingDirectory");
      // The element names differ from the property names here and for LocaleDirectory
      // ("LocalizationDirectory"), and they must match the names written in SaveToXmlNodeInternal.
      ResourcesDirectory = GetNode(node, "ResourceDirectory");
      BackupDirectory = GetNode(node, "BackupDirectory");
      LicenceDirectory = GetNode(node, "LicenceDirectory");
      LocaleDirectory = GetNode(node, "LocalizationDirectory");
      UpdatesDirectory = GetNode(node, "UpdatesDirectory");
      ScriptsDirectory = GetNode(node, "ScriptsDirectory");

      {
        var nodes = node.Element("UnitResolutions");
        if(nodes != null)
        {
          foreach(var child in nodes.Elements("Unit"))
          {
            var newInfo = new UnitResolutionInfo(child, version);
            // When a unit appears more than once, the first entry is kept and later ones are
            // skipped.
            if(Resolutions.ContainsKey(newInfo.Unit))
            {
              continue;
            }
            Resolutions.Add(newInfo.Unit, newInfo);
          }
        }
      }

      {
        var nodes = node.Element("FavoritePlaces");
        if(nodes != null)
        {
          foreach(var child in nodes.Elements("FavoritePlace"))
          {
            var newInfo = new FavoritePlaceInfo(child, version);

            // Contains uses FavoritePlaceInfo's equality, so that type decides what counts as a
            // duplicate.
            if(FavoritePlaces.Contains(newInfo)) continue;

            FavoritePlaces.Add(newInfo);
          }
        }
      }
    }

    protected override XElement SaveToXmlNodeInternal(int version)
    {
      if(version == 1)
      {
        var unitResolutionsNode = new XElement("UnitResolutions");

        // One entry is written for every SizeUnits value, and units missing from Resolutions get
        // WpfWorkingDPI. The saved XML therefore always has a full table, and a reloaded copy has
        // an entry for every unit.
        foreach(SizeUnits unit in Enum.GetValues(typeof(SizeUnits)))
        {
          UnitResolutionInfo dpiResolution;
          if(!Resolutions.TryGetValue(unit, out dpiResolution))
          {
            dpiResolution = new UnitResolutionInfo { Unit = unit, Dpi = WpfBitmapTools.WpfWorkingDPI };
          }
          unitResolutionsNode.Add(dpiResolution.SaveToXmlNode(version));
        }
        // Booleans are written as lowercase "true"/"false". EngineDisplayMode is written with
        // format "d", as a decimal number such as "6", matching the int read in
        // LoadFromXmlNodeInternal.
        var node =
          new XElement("Information",
                       new XAttribute("Culture", Culture.ToString()),
                       new XAttribute("IsAutoUpdateInstallEnabled", IsAutoUpdateInstallEnabled.ToString().ToLowerInvariant()),
                       new XAttribute("IsUpdateCheckEnabled", IsUpdateCheckEnabled.ToString().ToLowerInvariant()),
                       new XAttribute("IsErrorReportEnabled", IsErrorReportEnabled.ToString().ToLowerInvariant()),
                       new XAttribute("IsStatsReportEnabled", IsStatsReportEnabled.ToString().ToLowerInvariant()),
                       new XAttribute("IsCredentialStorageEnabled", IsCredentialStorageEnabled.ToString().ToLowerInvariant()),
                       new XAttribute("IsTooltipEnabled", IsTooltipEnabled.ToString().ToLowerInvariant()),
                       new XAttribute("IsCooltweakOnlyNews", IsCooltweakOnlyNews.ToString().ToLowerInvariant()), 
                       new XAttribute("IsNewsNotificationEnabled", IsNewsNotificationEnabled.ToString().ToLowerInvariant()), 
                       new XAttribute("EngineDisplayMode", EngineDisplayMode.ToString("d")),
                       new XElement("ResourceDirectory",
                                    new XCData(ResourcesDirectory ?? string.Empty)),
                       new XElement("BackupDirectory",
                                    new XCData(BackupDirectory ?? string.Empty)),
                       new XElement("LicenceDirectory",
                                    new XCData(LicenceDirectory ?? string.Empty)),
                       new XElement("LocalizationDirectory",
                                    new XCData(LocaleDirectory ?? string.Empty)),
                       new XElement("UpdatesDirectory",
                                    new XCData(UpdatesDirectory ?? string.Empty)),
                       new XElement("WorkingDirectory",
                                    new XCData(WorkingDirectory ?? string.Empty)),
                       new XElement("ScriptsDirectory",
                                    new XCData(ScriptsDirectory ?? string.Empty)),
                       unitResolutionsNode);

        // Favorite places are appended after the unit resolutions, in list order.
        var favoritePlacesNode = new XElement("FavoritePlaces");
        foreach (var favoritePlaceInfo in FavoritePlaces) {
          favoritePlacesNode.Add(favoritePlaceInfo.SaveToXmlNode(version));
        }
        node.Add(favoritePlacesNode);
        return node;
      }

      throw new InvalidArgumentException("version", String.Format("Version is out of range [{0}]", version));
    }

    public UserPreferenceInfo Clone()
    {
      // Because the copy goes through XML, it has its own collections, gets the beta auto-install
      // override and gets default DPI entries for any missing units.
      return new UserPreferenceInfo(SaveToXmlNode(1), 1);
    }

    public int GetDpiResolution(SizeUnits unit)
    {
      try
      {
        // A unit with no entry makes the indexer throw, and that exception is wrapped with the
        // unit's name.
        return Resolutions[unit].Dpi;
      }
      catch(Exception e)
      {
        throw new WrappedErrorException("GetDpiResolution", string.Format("Unit '{0}' is unknown", unit), e);
      }
    }

    public void SetEngineDisplayModeFlag(EngineActionSettings.EngineDisplayModes mode, bool isEnabled)
    {
      if (isEnabled)
      {
        EngineDisplayMode |= mode;
      }
      else
      {
        // Subtracting mode from short.MaxValue gives a mask of the low 15 bits with mode's bits
        // cleared. For example, with EngineDisplayMode 6 and mode 2, 32767 - 2 = 32765 and 6 &
        // 32765 = 4. The mask also clears bit 15.
        EngineDisplayMode = (EngineActionSettings.EngineDisplayModes) ((short) EngineDisplayMode & (short.MaxValue - (short) mode));
      }
    }

    private string GetNode(XElement node, string nodeName)
    {
      var value = node.GetNodeValue<string>(nodeName, null);
      // A trailing backslash is added so that file names can be appended directly; "C:\Data"
      // becomes "C:\Data\". Null and empty values are returned unchanged.
      if (!String.IsNullOrEmpty(value) && !value.EndsWith("\\"))
      {
        value = value + "\\";
      }
      return value;
    }
  }
}
