/*
 * UserSettings holds one user's configuration: context menus, commands, the user application,
 * preferences, encrypted entries, upgrade info and the ids of news already read. It converts that
 * data to and from an XDocument. LoadFromXml checks the root element and its Version attribute,
 * then builds each section by passing its child element and the document version to that section
 * type's constructor. SaveToXml writes every section back through SaveToXmlNode(this.Version), and
 * GetVersion reads only the version attribute without loading anything. The context menu helpers
 * treat the first entry of ContextMenus as the root menu and either filter its item tree by file
 * formats, checked against Commands, or search it by internal id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Container for user specific configuration data. Provides specialized properties.
    /// </summary>
    [System.Serializable]
    public class UserSettings
    {
        #region Variables
        protected int version = 1;
        public int Version
        {
            get { return version; }
            // Values below 2 are clamped to 1, so 0 or -5 become 1 and 3 stays 3.
            set { version = value > 1 ? value : 1; }
        }

        /// <summary>
        /// Only LoadFromXml sets this, from the CooltweakVersion attribute, and it stays null when
        /// that attribute is missing or empty. SaveToXml writes the installed application version
        /// instead of this value.
        /// </summary>
        public ShortVersionInfo SerializerVersion { get; set; }

        /// <summary>
        /// The list fields are readonly and exposed through getters only, so callers change their
        /// contents rather than replacing them, and LoadFromXml fills them with Add.
        /// </summary>
        protected readonly IList<ContextMenuInfo> contextMenus = new List<ContextMenuInfo>();
        public IList<ContextMenuInfo> ContextMenus
        {
            get { return contextMenus; }
        }

        protected readonly IList<CommandInfo> commands = new List<CommandInfo>();
        public IList<CommandInfo> Commands
        {
            get { return commands; }
        }

        public UserApplicationInfo UserApplication { get; set; }

        public UserPreferenceInfo Preferences { get; set; }

        protected readonly IList<PrivateEntryInfo> encryptedData = new List<PrivateEntryInfo>();
        public IList<PrivateEntryInfo> EncryptedData
        {
            get { return encryptedData; }
        }

        /// <summary>
        /// Holds the update informations.
        /// </summary>
        public UserAppUpgradesInfo UserApplicationUpgrades { get; set; }

        /// <summary>
        /// Ids of the news the user has already seen.
        /// </summary>
        protected readonly IList<long> readNews = new List<long>();
        public IList<long> ReadNews
        {
            get { return readNews; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The three object sections get non-null defaults, so settings built without XML, or from
        /// XML that lacks those elements, still have them. The lists start empty.
        /// </summary>
        public UserSettings()
        {
            this.UserApplication = new UserApplicationInfo();
            this.Preferences = new UserPreferenceInfo();
            UserApplicationUpgrades = new UserAppUpgradesInfo();
        }
        #endregion

        #region Load settings from formatted source
        /// <summary>
        /// Structural checks happen before the try and throw InvalidFileFormatException directly,
        /// while any failure while reading sections is wrapped in WrappedErrorException. A null
        /// xmlDoc fails at xmlDoc.Root before the try, so that exception is not wrapped.
        /// </summary>
        public static UserSettings LoadFromXml(XDocument xmlDoc)
        {
            XElement xmlRootNode = null;
            int xmlDocVersion = -1;
            var usersettings = new UserSettings();

            XAttribute xmlAttrVersion = null;

            xmlRootNode = xmlDoc.Root;

            if (xmlRootNode == null || xmlRootNode.Name != Constants.GetUserSettingsRootNodeQN())
                throw new InvalidFileFormatException("Root node invalid", "Root node must be named 'CooltweakUserSettings'");

            xmlAttrVersion = xmlRootNode.Attribute(System.Xml.Linq.XName.Get("Version"));
            // The attribute must parse as an int of at least 1, so "0", "abc" or a missing
            // attribute throw, and the setter's clamp never changes the value assigned below.
            if (xmlAttrVersion == null || !int.TryParse(xmlAttrVersion.Value, out xmlDocVersion) || xmlDocVersion < 1)
            {
                throw new InvalidFileFormatException("Invalid document format", "Root node Version attribute must exist and must be an integer value");
            }
            
            // Version is set before any section is read because every section constructor receives
            // usersettings.Version.
            usersettings.Version = xmlDocVersion;
            xmlAttrVersion = xmlRootNode.Attribute(System.Xml.Linq.XName.Get("CooltweakVersion")); 
            if (xmlAttrVersion != null && !string.IsNullOrEmpty(xmlAttrVersion.Value))
            {
                usersettings.SerializerVersion = ShortVersionInfo.FromVersion(xmlAttrVersion.Value);
            }

            // Every section is optional: a missing element leaves the constructor default or an
            // empty list in place. Sections are looked up by name, so their order in the file does
            // not matter.
            try
            {
                //context menus
                var xelement = xmlRootNode.Element(System.Xml.Linq.XName.Get(Constants.XMLNODE_CTXMENUS));
                if (xelement != null)
                {
                    foreach (var xmlNode in xelement.Elements(System.Xml.Linq.XName.Get(Constants.XMLNODE_CTXMENU)))
                    {
                        // Menus are appended in document order, and only the first one acts as the
                        // root for the helper methods below.
                        usersettings.ContextMenus.Add(new ContextMenuInfo(xmlNode, usersettings.Version));
                    }
                }

                //preferences
                var xmlElementPrefs = xmlRootNode.Element(System.Xml.Linq.XName.Get(Constants.XMLNODE_PREFS));
                if (xmlElementPrefs != null)
                {
                    usersettings.Preferences = new UserPreferenceInfo(xmlElementPrefs, usersettings.Version);
                }

                //commands
                var xmlElementCommands = xmlRootNode.Element(System.Xml.Linq.XName.Get(Constants.XMLNODE_COMMANDS));
                if (xmlElementCommands != null)
                {
                    foreach (var xmlNode in xmlElementCommands.Elements(System.Xml.Linq.XName.Get(Constants.XMLNODE_COMMAND)))
                    {
                        usersettings.Commands.Add(new CommandInfo(xmlNode, usersettings.Version));
                    }

                }

                //user app
                var xmlElementUserApp = xmlRootNode.Element(System.Xml.Linq.XName.Get(Constants.XMLNODE_USERAPP));
                if (xmlElementUserApp != null)
                {
                    usersettings.UserApplication = new UserApplicationInfo(xmlElementUserApp, usersettings.Version);
                }

                //size encryption values
                var xmlElementEncryptedData = xmlRootNode.Element(System.Xml.Linq.XName.Get(Constants.XMLDOCUMENT_ENCRYPTEDDATA));
                if (xmlElementEncryptedData != null)
                {
                    foreach (var xmlNode in xmlElementEncryptedData.Elements(System.Xml.Linq.XName.Get(Constants.XMLNODE_SIZEENTRY)))
                    {
                        usersettings.EncryptedData.Add(new PrivateEntryInfo(xmlNode, usersettings.Version));
                    }

                }

                //user app upgrades
                var xmlElementAppUpgrades = xmlRootNode.Element(System.Xml.Linq.XName.Get(Constants.XMLDOCUMENT_APPLICATIONUPGRADES));
                if (xmlElementAppUpgrades != null)
                {
                    usersettings.UserApplicationUpgrades = new UserAppUpgradesInfo(xmlElementAppUpgrades, usersettings.Version);
                }

                //read news
                var xmlElementReadNews = xmlRootNode.Element(System.Xml.Linq.XName.Get(Constants.XMLNODE_READNEWS));
                if (xmlElementReadNews != null)
                {
                    foreach (var xmlNode in xmlElementReadNews.Elements(System.Xml.Linq.XName.Get(Constants.XMLNODE_NEWS)))
                    {
                        // Each news element needs an Id attribute holding a long in invariant
                        // culture. A missing attribute or a bad number throws, and the whole load
                        // then fails as a WrappedErrorException. Duplicate ids are kept.
                        usersettings.ReadNews.Add(long.Parse(xmlNode.Attribute(System.Xml.Linq.XName.Get("Id")).Value, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }


            }
            catch (System.Exception exc)
            {
                throw new WrappedErrorException("Loading user settings failed", "Loading user settings failed miserably.", exc);
            }


            return usersettings;
        }
        #endregion 

        #region Save to xml
        /// <summary>
        /// Sections are written in this order: user app, preferences, context menus, commands,
        /// upgrades, read news, encrypted data. Loading finds elements by name, so this order need
        /// not match the load order.
        /// </summary>
        public XDocument SaveToXml()
        {
            try
            {
                //create document object
                var xmlDocument = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement(System.Xml.Linq.XName.Get(Constants.GetUserSettingsRootNodeQN().LocalName), 
                        new System.Xml.Linq.XAttribute(System.Xml.Linq.XName.Get("Version"), Version),
                        new System.Xml.Linq.XAttribute(System.Xml.Linq.XName.Get("CooltweakVersion"), ConfigurationManager.GetInstalledApplicationVersion())
                    )
                );

                //user app
                if (this.UserApplication != null)
                {
                    xmlDocument.Root.Add(this.UserApplication.SaveToXmlNode(this.Version));
                }
                else
                {
                    // A null UserApplication still produces an empty element, and reloading passes
                    // that empty element to the UserApplicationInfo constructor. A null
                    // UserApplicationUpgrades, in contrast, is left out entirely.
                    xmlDocument.Root.Add(new XElement(System.Xml.Linq.XName.Get(Constants.XMLNODE_USERAPP)));
                }

                //preferences
                if (this.Preferences != null)
                {
                    xmlDocument.Root.Add(this.Preferences.SaveToXmlNode(this.Version));
                }
                else
                {
                    xmlDocument.Root.Add(new XElement(System.Xml.Linq.XName.Get(Constants.XMLNODE_PREFS)));
                }

                //context menu
                var ctxMenusNode = new XElement(System.Xml.Linq.XName.Get(Constants.XMLNODE_CTXMENUS));
                foreach (var ctxMenu in this.ContextMenus) 
                {
                    ctxMenusNode.Add(ctxMenu.SaveToXmlNode(this.Version));
                }
                xmlDocument.Root.Add(ctxMenusNode);


                //commands
                var commandsNode = new XElement(System.Xml.Linq.XName.Get(Constants.XMLNODE_COMMANDS));

                foreach (var command in this.Commands)
                {
                    commandsNode.Add(command.SaveToXmlNode(this.Version));
                }
                xmlDocument.Root.Add(commandsNode);

                //update infos
                if (this.UserApplicationUpgrades != null)
                {
                    xmlDocument.Root.Add(this.UserApplicationUpgrades.SaveToXmlNode(this.Version));
                }

                //read news
                var readNewsNode = new XElement(System.Xml.Linq.XName.Get(Constants.XMLNODE_READNEWS));
                foreach (var newsId in this.ReadNews)
                {
                    // XAttribute formats the long in an invariant way, which matches the invariant
                    // parse used when loading.
                    readNewsNode.Add(new XElement(System.Xml.Linq.XName.Get(Constants.XMLNODE_NEWS), new XAttribute(System.Xml.Linq.XName.Get("Id"), newsId)));
                }
                xmlDocument.Root.Add(readNewsNode);

                //encrypted data
                var sizeSettingsNode = new XElement(System.Xml.Linq.XName.Get(Constants.XMLDOCUMENT_ENCRYPTEDDATA));
                foreach (var sizeSetting in this.EncryptedData)
                {
                    sizeSettingsNode.Add(sizeSetting.SaveToXmlNode(this.Version));
                }
                xmlDocument.Root.Add(sizeSettingsNode);

                return xmlDocument;
            }
            catch (System.Exception exc)
            {
                // Failures from any section serializer, or from reading the installed version,
                // arrive here wrapped.
                throw new WrappedErrorException("Unhandled Exception", "The settings could not be serialized due to a severe error", exc);
            }
        }
        #endregion 

        #region GetVersion
        /// <summary>
        /// Unlike LoadFromXml, a null document returns null instead of throwing. Here the Version
        /// text is handed to ShortVersionInfo.FromVersion, and only a missing or empty attribute is
        /// rejected.
        /// </summary>
        public static ShortVersionInfo GetVersion(XDocument xmlDoc)
        {
            if (xmlDoc == null)
                return null;

            var xmlRootNode = xmlDoc.Root;

            if (xmlRootNode == null || xmlRootNode.Name != Constants.GetUserSettingsRootNodeQN())
            {
                throw new InvalidFileFormatException("Namespace invalid", "The settings xml doesn't seem to be a user settings document.");
            }

            var xmlAttrVersion = xmlRootNode.Attribute(System.Xml.Linq.XName.Get("Version"));
            if (xmlAttrVersion == null || string.IsNullOrEmpty(xmlAttrVersion.Value))
            {
                throw new InvalidFileFormatException("Version absent", "Could not find version attribute in settings document.");
            }
            return ShortVersionInfo.FromVersion(xmlAttrVersion.Value);
        }
        #endregion

        #region Context menu helpers
        /// <summary>
        /// Returns null when there is no menu or the root menu has no items. Otherwise it returns a
        /// new menu holding filtered copies of the surviving top-level items, which can be empty. A
        /// null formats list is treated as empty, which makes every recursive call return null, so
        /// the result is then an empty menu.
        /// </summary>
        public ContextMenuInfo GetFilteredContextMenu(IList<FileFormats> formats)
        {
            ContextMenuInfo rootMenu;

            if (this.ContextMenus.Count == 0)
                return null; // no menu

            rootMenu = this.ContextMenus.FirstOrDefault();
            if (formats == null)
                formats = new List<FileFormats>();

            if (rootMenu.Items.Count == 0)
                return null;

            var resultMenu = new ContextMenuInfo();

            foreach (var info in rootMenu.Items)
            {
                var recFilteredMenu = GetFilteredMenuItemRecursive(info, formats);
                if (recFilteredMenu != null)
                {
                    resultMenu.Items.Add(recFilteredMenu);
                }
            }
            return resultMenu;
        }


        /// <summary>
        /// An item with children is kept only when at least one child survives, and its own
        /// CommandId is not checked. A leaf is kept only when its CommandId is non-empty, a command
        /// with that Id exists, that command has operations, and the format check passes. An empty
        /// formats list rejects every item at once.
        /// </summary>
        protected ContextMenuItemInfo GetFilteredMenuItemRecursive(ContextMenuItemInfo item, IList<FileFormats> formats)
        {
            // required but not existent fileformat
            if (formats.Count == 0)
                return null;

            // The copy is returned instead of the original, so the filtered menu leaves the stored
            // tree unchanged. Surviving children are added to the copy's Items.
            var resultItem = item.FlatClone();
            if (item.Items.Count > 0)
            {
                foreach (var currentSubitem in item.Items)
                {
                    var recFilteredMenu = GetFilteredMenuItemRecursive(currentSubitem, formats);
                    if (recFilteredMenu != null)
                    {
                        resultItem.Items.Add(recFilteredMenu);
                    }
                }
                return resultItem.Items.Count > 0 ? resultItem : null;
            }

            if (item.CommandId == Guid.Empty)
            {
                return null; // can't process
            }

            // If several commands share this Id, only the first is used.
            var cmdFinal = Commands.Where(x => x.Id == item.CommandId).FirstOrDefault();

            if (cmdFinal == null)
            {
                Tracer.Info(string.Format("Triggered by some vague command with ID: {0}", item.CommandId));
                return null; // command nr empty..?
            }

            if (cmdFinal.Operations.Count == 0)
            {
                Tracer.Info(string.Format("Triggered by command with ID: {0}", item.CommandId));
                return null;
            }

            // Including FileFormats.Undefined in formats skips the format check. Example: with
            // formats [Undefined], any leaf whose command exists and has operations is kept.
            // Otherwise the formats returned by GetSupportedFormats(formats) must overlap formats
            // in at least one value.
            if (!formats.Contains(FileFormats.Undefined) && cmdFinal.GetSupportedFormats(formats).Intersect(formats).Count() == 0)
            {
                return null; //unsupported fileformat for command
            }

            return resultItem;
        }


        /// <summary>
        /// Only the first context menu's items are searched, and a null or empty menu list gives
        /// null.
        /// </summary>
        public ContextMenuItemInfo GetContextMenuItemInfoByInternalId(Guid id)
        {
            if (this.ContextMenus == null)
                return null;
            if (this.ContextMenus.Count == 0)
                return null;

            return this.GetContextMenuItemInfoByInternalIdRecursive(id, this.ContextMenus.First().Items);
        }

        /// <summary>
        /// The search is depth first and looks at an item's descendants before the item itself.
        /// Example: for [A(id X, children [B(id X)])] it returns B, not A. The first top-level
        /// subtree that contains any match decides the result.
        /// </summary>
        protected ContextMenuItemInfo GetContextMenuItemInfoByInternalIdRecursive(Guid id, IList<ContextMenuItemInfo> items)
        {
            if (items == null)
                return null;
            if (items.Count == 0)
                return null;

            foreach (var currentSubitem in items)
            {
                var recResult = this.GetContextMenuItemInfoByInternalIdRecursive(id, currentSubitem.Items);
                var result = (recResult != null) ? recResult : (currentSubitem.InternalId == id ? currentSubitem : null);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        #endregion
    }
}
