/*
 * Root settings object: holds application info, preferences, upgrade status, context menus,
 * commands and encrypted entries, and reads and writes them as an XML document whose root element
 * is "Settings". LoadFromXml checks the root name and StructureVersion, then passes that number to
 * each section's XML constructor; SaveToXml writes the sections back with the current Version and
 * stamps InstallSettings.ProductVersion as SerializerVersion. The menu methods work only on the
 * first context menu. GetFilteredContextMenu builds a pruned copy whose leaf items point, by id
 * into Commands, at commands that fit the given file formats, and
 * GetContextMenuItemInfoByInternalId searches the same tree depth-first.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Ixviro.Core;
    using Ixviro.Core.Exceptions;
    using Ixviro.Core.Data;
    using Ixviro.Core.Enums;


    /// <summary>
    /// Ayarlarimiz
    /// </summary>
    [Serializable]
    public class UserSettings
    {
        #region Members
        /// <summary>
        /// mevcut settings obj versiyonu. serializer versionu degil
        /// </summary>
        protected int version = 1;


        /// <summary>
        /// tum context menu'ler
        /// </summary>
        protected readonly IList<ContextMenuInfo> contextMenus = new List<ContextMenuInfo>();

        /// <summary>
        /// tüm tanımlanmış komutlar
        /// </summary>
        protected readonly IList<CommandInfo> commands = new List<CommandInfo>();

        /// <summary>
        /// Sifrelenmis bilgiler
        /// </summary>
        protected readonly IList<PrivateEntryInfo> encryptedData = new List<PrivateEntryInfo>();
        #endregion

        /// <summary>
        /// The three section objects are created up front, so a new instance saves a complete
        /// document and their properties are non-null until a caller sets them to null; the three
        /// lists start empty.
        /// </summary>
        public UserSettings()
        {
            UserApplication = new UserApplicationInfo();
            Preferences = new UserPreferenceInfo();
            UserApplicationUpgrades = new UserAppUpgradesInfo();
        }


        /// <summary>
        /// serialize 'stan sonra hangi versiyon oldugu onemli. Formatimizin degisip-degismedigi onemli.
        /// </summary>
        public int Version
        {
            get { return version; }
            // Values below 1 are raised to 1, so 0 or -5 both become 1.
            set { version = value > 1 ? value : 1; }
        }

        /// <summary>
        /// serializerin hangi dll ile kaydedildigi bilgisi. kaydetme isleminden sonra set edilir.. elle set edilmis olsada oynamaz
        /// </summary>
        public ShortVersionInfo SerializerVersion { get; set; }


        /// <summary>
        /// Context menu
        /// </summary>
        public IList<ContextMenuInfo> ContextMenus { get { return contextMenus; } }

        /// <summary>
        /// Commands
        /// </summary>
        public IList<CommandInfo> Commands { get { return commands; } }

        /// <summary>
        /// user application configs
        /// </summary>
        public UserApplicationInfo UserApplication { get; set; }

        /// <summary>
        /// user preference
        /// </summary>
        public UserPreferenceInfo Preferences { get; set; }

        /// <summary>
        /// user Privayte data
        /// </summary>
        public IList<PrivateEntryInfo> EncryptedData { get { return encryptedData; } }

        /// <summary>
        /// application update status
        /// </summary>
        public UserAppUpgradesInfo UserApplicationUpgrades { get; set; }


        /// <summary>
        /// Problems with the root or StructureVersion are thrown before the try block and reach the
        /// caller as InvalidFileFormatException; any failure while parsing a section is wrapped in
        /// WrappedErrorException. Missing sections keep the objects made by the constructor.
        /// </summary>
        public static UserSettings LoadFromXml(XDocument xmlDoc)
        {
            UserSettings s = new UserSettings();
            XElement node = xmlDoc.Root;
            // The name is compared with an XName built from the plain string, so a root that
            // carries an XML namespace fails this check.
            if (node == null || node.Name != "Settings")
            {
                throw new InvalidFileFormatException(null, "Xml root node must be 'Settings'.");
            }

            int v = -1;
            XAttribute attr = node.Attribute(XName.Get("StructureVersion"));
            // Rejects a missing attribute, non-numeric text such as "abc", and values below 1 such
            // as "0", so the clamping in the Version setter never comes into play here.
            if (attr == null || !int.TryParse(attr.Value, out v) || v < 1)
            {
                throw new InvalidFileFormatException(null, "Attribute 'StructureVersion' is missing or corrupted.");
            }
            // This number is passed to every section constructor; UserPreferenceInfo's load code
            // accepts only 1, so a file with any other StructureVersion and a UserPreference
            // element fails to load.
            s.Version = v;

            attr = node.Attribute(XName.Get("SerializerVersion"));
            if (attr != null && !string.IsNullOrEmpty(attr.Value))
            {
                // Optional here, unlike GetVersion, which throws when this attribute is missing.
                s.SerializerVersion = ShortVersionInfo.FromVersion(attr.Value);
            }

            try
            {
                XElement _node;
                #region UserAppSettings
                _node = node.Element(XName.Get("UserApplication"));
                if (_node != null)
                {
                    s.UserApplication = new UserApplicationInfo(_node, s.Version);
                }
                #endregion

                #region UserPreference
                _node = node.Element(XName.Get("UserPreference"));
                if (_node != null)
                {
                    s.Preferences = new UserPreferenceInfo(_node, s.Version);
                }
                #endregion

                #region ContextMenus
                _node = node.Element(XName.Get("ContextMenus"));
                if (_node != null)
                {
                    foreach (XElement item in _node.Elements(XName.Get("Context")))
                    {
                        s.ContextMenus.Add(new ContextMenuInfo(item, s.Version));
                    }
                }
                #endregion

                #region Commands
                _node = node.Element("Commands");
                if (_node != null)
                {
                    foreach (XElement item in _node.Elements("Command"))
                    {
                        s.Commands.Add(new CommandInfo(item, s.Version));
                    }
                }
                #endregion

                #region UserApplicationUpgrades
                _node = node.Element(XName.Get("UserApplicationUpgrades"));
                if (_node != null)
                {
                    s.UserApplicationUpgrades = new UserAppUpgradesInfo(_node, s.Version);
                }
                #endregion

                #region EncryptedData
                _node = node.Element(XName.Get("EncryptedData"));
                if (_node != null)
                {
                    foreach (XElement item in _node.Elements(XName.Get("Entry")))
                    {
                        s.EncryptedData.Add(new PrivateEntryInfo(item, s.Version));
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("Load", "Ayar dosyası yüklenirken beklenmedik eroor oluştu", ex);
            }
            return s;
        }

        /// <summary>
        /// Every section is written in a fixed order. A null UserApplication or Preferences is
        /// written as an empty element, while a null UserApplicationUpgrades is left out;
        /// LoadFromXml tolerates both cases.
        /// </summary>
        public XDocument SaveToXml()
        {
            try
            {
                XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement("Settings",
                        new XAttribute(XName.Get("StructureVersion"), Version.ToString()),
                        new XAttribute(XName.Get("SerializerVersion"), InstallSettings.ProductVersion)
                    )
                );

                if (UserApplication != null)
                {
                    xmlDoc.Root.Add(UserApplication.SaveToXmlNode(Version));
                }
                else
                {
                    // The empty placeholder is later handed to the section's XML constructor on
                    // reload; for preferences that load code finds no attributes and keeps its
                    // defaults.
                    xmlDoc.Root.Add(new XElement(XName.Get("UserApplication")));
                }

                if (Preferences != null)
                {
                    xmlDoc.Root.Add(Preferences.SaveToXmlNode(Version));
                }
                else
                {
                    xmlDoc.Root.Add(new XElement(XName.Get("UserPreference")));
                }

                XElement node = new XElement(XName.Get("ContextMenus"));
                foreach (ContextMenuInfo c in ContextMenus)
                {
                    node.Add(c.SaveToXmlNode(Version));
                }
                xmlDoc.Root.Add(node);

                node = new XElement(XName.Get("Commands"));
                foreach (CommandInfo c in Commands)
                {
                    node.Add(c.SaveToXmlNode(Version));
                }
                xmlDoc.Root.Add(node);

                if (UserApplicationUpgrades != null)
                {
                    xmlDoc.Root.Add(UserApplicationUpgrades.SaveToXmlNode(Version));
                }


                node = new XElement(XName.Get("EncryptedData"));
                foreach (PrivateEntryInfo pi in EncryptedData)
                {
                    node.Add(pi.SaveToXmlNode(Version));
                }
                xmlDoc.Root.Add(node);

                return xmlDoc;
            }
            catch (Exception ex)
            {
                // Failures from any section serializer, such as a null Culture in preferences,
                // reach the caller as a WrappedErrorException.
                throw new WrappedErrorException("Save", "Ayar dosyası kaydederken beklenmedik eroor oluştu", ex);
            }
        }

        /// <summary>
        /// Just reads the serializer version
        /// </summary>
        public static ShortVersionInfo GetVersion(XDocument xmlDoc)
        {
            // A null document gives null, but a document with a wrong root or no SerializerVersion
            // throws; no section is parsed.
            if (xmlDoc == null)
            {
                return null;
            }
            XElement node = xmlDoc.Root;
            if (node == null || node.Name != "Settings")
            {
                throw new InvalidFileFormatException(null, "Xml root node must be 'Settings'.");
            }

            XAttribute attr = node.Attribute(XName.Get("SerializerVersion"));
            if (attr != null && !string.IsNullOrEmpty(attr.Value))
            {
                return ShortVersionInfo.FromVersion(attr.Value);
            }

            throw new InvalidFileFormatException(null, "Attribute 'SerializerVersion' is missing or corrupted.");
        }

        public ContextMenuInfo GetFilteredContextMenu(IList<FileFormats> formats)
        {
            #region No menu case
            // No menus gives null, while a first menu with no items is returned as it is, not as a
            // copy, so callers that change it change these settings.
            if (ContextMenus.Count == 0)
            {
                return null;
            }
            #endregion

            ContextMenuInfo mainMenu = ContextMenus.FirstOrDefault();

            #region Empty menu
            if (mainMenu.Items.Count == 0)
            {
                return mainMenu;
            }
            #endregion

            #region Init
            // A null formats list is treated as empty; the recursive filter drops every item for
            // an empty list, so the result is a new, empty menu.
            if (formats == null)
            {
                formats = new List<FileFormats>();
            }
            // A new menu built from filtered clones, leaving the stored menu unchanged.
            ContextMenuInfo result = new ContextMenuInfo();
            #endregion

            ContextMenuItemInfo clone;
            foreach (ContextMenuItemInfo item in mainMenu.Items)
            {
                clone = GetFilteredMenuItemRecursive(item, formats);
                if (clone != null)
                {
                    result.Items.Add(clone);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a filtered copy of one item, or null when the item should be hidden. Submenus
        /// keep only the children that pass and are hidden when none pass. Leaves need a non-empty
        /// CommandId that matches a command with at least one operation, and a format match.
        /// </summary>
        protected ContextMenuItemInfo GetFilteredMenuItemRecursive(ContextMenuItemInfo item, IList<FileFormats> formats)
        {
            ContextMenuItemInfo clone;
            ContextMenuItemInfo subClone;

            #region No formats
            if (formats.Count == 0)
            {
                return null;
            }
            #endregion

            // Filtered children are appended to the clone's Items, not the original's, so the
            // stored tree is never changed.
            clone = item.FlatClone();
            if (item.Items.Count > 0)
            {
                /*
                 * recursif dongu ile 'clone' ile ayni ust menu'ye sahip,
                 * ama alt menulerdeki items'lari farkli olan(filtrelenmis) 'subOne' lari olusturur
                 */
                foreach (ContextMenuItemInfo subItem in item.Items)
                {
                    subClone = GetFilteredMenuItemRecursive(subItem, formats);
                    if (subClone != null)
                    {
                        clone.Items.Add(subClone);
                    }
                }

                /*
                 * filtred menu'nun tamamen bos mu yoksa koyayim mi
                 * - eger menu sadece ust menu ise ve alt menusu boş ise, ust menuyu gosterme.
                 */
                if (clone.Items.Count == 0)
                {
                    return null;
                }
            }
            else
            {
                #region No commands
                if (item.CommandId == Guid.Empty)
                {
                    return null;
                }
                #endregion

                #region Check format
                // The first command with a matching Id is used; later commands with the same Id
                // are never consulted.
                CommandInfo command = Commands.Where(x => x.Id == item.CommandId).FirstOrDefault();
                if (command == null || command.Operations.Count == 0)
                {
                    if (command == null)
                    {
                        // A missing command or one with no operations only writes an info trace
                        // and hides the item; the caller gets no error.
                        Tracer.Info(string.Format("Komut set edilmemiş: '{0}'", item.CommandId));
                    }
                    else
                    {
                        Tracer.Info(string.Format("Operations set edilmemiş: '{0}'", item.CommandId));
                    }

                    return null;
                }
                else if (formats.Count > 0 && !formats.Contains(FileFormats.Other) && command.GetSupportedFormats(formats).Intersect(formats).Count() == 0)
                {
                    return null;
                }
                #endregion
            }

            return clone;
        }


        /// <summary>
        /// Only the first context menu is searched. The item returned is the stored instance, not a
        /// clone.
        /// </summary>
        public ContextMenuItemInfo GetContextMenuItemInfoByInternalId(Guid id)
        {
            if (ContextMenus == null || ContextMenus.Count == 0)
            {
                return null;
            }

            return GetContextMenuItemInfoByInternalIdRecursive(id, ContextMenus.First().Items);
        }

        /// <summary>
        /// Pre-order depth-first search: an item is tested before its children, and one sibling's
        /// whole subtree before the next sibling, so the first match in that order is returned.
        /// </summary>
        protected ContextMenuItemInfo GetContextMenuItemInfoByInternalIdRecursive(Guid id, IList<ContextMenuItemInfo> items)
        {
            if (items == null || items.Count == 0)
            {
                return null;
            }

            ContextMenuItemInfo result;
            foreach (ContextMenuItemInfo item in items)
            {
                if (item.InternalId == id)
                {
                    return item;
                }

                result = GetContextMenuItemInfoByInternalIdRecursive(id, item.Items);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
