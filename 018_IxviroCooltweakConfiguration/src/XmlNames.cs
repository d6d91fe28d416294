// The element and attribute names the settings files are read and written with. Each name is
// used both to save and to load, and matches the element that the child settings class writes.
namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>Names of the application settings file (application.conf).</summary>
    public static class NodeNames
    {
        public static class ItemNames
        {
            public const string ApplicationSettingsNode = "ApplicationSettings";
            public const string ApplicationNode = ApplicationInfoNodeNames.AppInfoName;
            public const string DefaultUserPreferencesNode = "Information";
            public const string TemplatesNode = "Action";
            public const string OperationPresetsNode = "OperationPresets";
            public const string OperationPresetsListNode = "OperationPresetList";
            public const string OperationPresetNode = "info";
            public const string ContextMenuUpdatesNode = "ContextMenuUpdates";
            public const string ContextMenuUpdateListNode = "ContextMenuUpdateList";
            public const string ContextMenuItemNode = "item";
            public const string EncryptedDataNode = "EncryptedData";
            public const string PrivateEntryNode = "setting-info";
        }

        public static class ApplicationSettingsNode
        {
            public const string VersionAttribute = "Version";
            public const string XmlVersion = "1.0";
            public const string XmlEncoding = "utf-8";
            public const string XmlStandalone = "yes";
        }

        public static class OperationPresetsListNode
        {
            public const string OperationTypeAttribute = "type";
        }

        public static class ContextMenuUpdateListNode
        {
            public const string InputTypeAttribute = "inputType";
        }
    }

    /// <summary>Names of the user settings file (user.conf) and default option names.</summary>
    public static class Constants
    {
        public const string XMLNODE_USERAPP = "UserApplicationInfo";
        public const string XMLNODE_PREFS = "Information";
        public const string XMLNODE_CTXMENUS = "ContextMenus";
        public const string XMLNODE_CTXMENU = "ContextMenu";
        public const string XMLNODE_COMMANDS = "Commands";
        public const string XMLNODE_COMMAND = "Command";
        public const string XMLDOCUMENT_ENCRYPTEDDATA = "EncryptedData";
        public const string XMLNODE_SIZEENTRY = "setting-info";
        public const string XMLDOCUMENT_APPLICATIONUPGRADES = "Upgrades";
        public const string XMLNODE_READNEWS = "ReadNews";
        public const string XMLNODE_NEWS = "News";
        /// <summary>Written to a probe file to check that a folder can be written to.</summary>
        public const string WriteAcces_Test = "write access test";
        public const string WIDTH_OPTION_NAME = ResizeDimensionNames.Width;
        public const string HEIGHT_OPTION_NAME = ResizeDimensionNames.Height;

        public static System.Xml.Linq.XName GetUserSettingsRootNodeQN()
        {
            return System.Xml.Linq.XName.Get("CooltweakUserSettings");
        }
    }

    /// <summary>Names of the application information section.</summary>
    public static class ApplicationInfoNodeNames
    {
        public const string AppInfoName = "Application";
        public const string AppIdName = "Id";
        public const string AppVersionName = "Version";
        public const string AppInstallIdName = "InstallId";
        public const string AppInstallDirectoryName = "InstallDirectory";
        public const string AppResourcesDirectoryName = "ResourcesDirectory";
        public const string AppUpdatesDirectoryName = "UpdatesDirectory";
        public const string LocalizedPackagesDirectoryName = "LocalizedPackagesDirectory";
        public const string AppEngineName = "settingAppEngine";
        public const string AppEditorName = "editorinfo";
        public const string AppShellHandlerName = "ShellHandler";
        public const string AppShellHandlerPathNodeName = "HandlerPath";
        public const string AppShellHandlerMaxFileCountAttrName = "MaxFileCount";
    }

    /// <summary>Names of the application signature file.</summary>
    public static class XmlConstants
    {
        public const string ApplicationSignatureRootNodeName = "signature";
        public const string ApplicationSignatureVersionAttributeName = "version";
        public const string ApplicationSignatureAppElementName = "app";
        public const string ApplicationSignatureTokenIdAttributeName = "tokenId";
        public const string ApplicationSignatureKeyAttributeName = "key";
        public const string ApplicationSignatureValidationHashAttribute = "hash";
        public const string SaveDeclarationVersion = "1.0";
        public const string SaveDeclarationEncoding = "utf-8";
        public const string SaveDeclarationStandalone = "yes";
    }

    /// <summary>Names of the resize operation's value node.</summary>
    public static class ResizeNodeNames
    {
        public const string Value = "value";
        public const string ResizingMode = "resizingMode";
        public const string ResizingOption = "resizingOption";
        public const string InterpolationMode = "interpolationMode";
        public const string CropAnchor = "cropAnchor";
        public const string Dimension = "dim";
    }

    /// <summary>Names of the resize dimensions.</summary>
    public static class ResizeDimensionNames
    {
        public const string Width = "Width";
        public const string Height = "Height";
    }

    /// <summary>Name prefix of the localized preset nodes and the settings version message.</summary>
    public static class SettingsFormatValues
    {
        public const string LocalizedNodeNamePrefix = "";
        public const string UnsupportedSettingsVersionMessage = "Unsupported settings version: {0}";
    }

    public static class CommonValues
    {
        /// <summary>Prefix of the relative folder that new files are moved to.</summary>
        public const string NewFilesRelativeDirectoryPathPrefix = @".\";
    }

    /// <summary>
    /// Node names of the geometry and pixel shader operations. Each value is the member's own name
    /// in lower case, but GeometryInfo's: the element that GeometryInfo writes.
    /// </summary>
    public static class OperationNodeNames
    {
        public const string Options = "options";
        public const string BackgroundColor = "backgroundcolor";
        public const string Equipments = "equipments";
        public const string Parameters = "parameters";
        public const string Position = "position";
        public const string GeometryInfo = "Info";
        public const string Trash = "trash";
        public const string Description = "description";
        public const string Instances = "instances";
    }

    /// <summary>What the geometry operation's GetStatsData returns.</summary>
    public static class GeometryStatsData
    {
        public const string QueryExecutions = "QueryExecutions";
    }

    /// <summary>What the pixel shader operation's GetStatsData returns.</summary>
    public static class PixelShaderStatsData
    {
        public const string LogFiles = "LogFiles";
    }

    /// <summary>Validation error messages of the pixel shader operation.</summary>
    public static class PixelShaderValidationMessages
    {
        public const string History = "history";
        public const string Changeset = "changeset";
    }
}
