/*
 * Holds the installation-wide settings of the application and moves them between memory and an XML
 * document. LoadFromXml checks the root element, reads its version attribute and passes that
 * version to the constructor of each optional section. BuildFromInstaller fills a fresh instance
 * from an install directory, and SaveToXml writes every section back with the instance version.
 * Instance state is the application, default-preference and template objects, plus three readonly
 * collections that callers fill through getter-only properties. A static constructor separately
 * seeds SecureString fields with base64 ciphertext, rebuilds a key and vector from two byte lists,
 * and decrypts each field in place; static properties hand these fields out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration.Tools;


namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// ApplicationSettings class
    /// ---------------------------------------------
    /// Contains application settings of cooltweak.
    /// Initial instances of this class is created from installer.
    /// </summary>
    [Serializable]
    public partial class ApplicationSettings
    {
        /// <summary>
        /// Encoding version that new instances start with, through the initializer of the version
        /// field. SaveToXml passes the instance version to every child SaveToXmlNode call, so
        /// raising this constant changes what freshly built settings write.
        /// </summary>
        public const int LatestEncodingVersion = 1;

        #region Embedded Encrypted Data

        /// <summary>
        /// Comma-separated list of decimal byte values. The static constructor does not use it in
        /// the listed order: it picks entries by stepping through the list with the offset in the
        /// next field, wrapping around at the end.
        /// </summary>
        private static readonly string __rawDataCryptoKey;
        /// <summary>
        /// Step used when picking key bytes: key byte i comes from list entry (i * offset) % entry
        /// count.
        /// </summary>
        private static readonly int __rawDataCryptoKeyOffset;
        /// <summary>
        /// Comma-separated byte list for the initialization vector, read the same way as the key
        /// list but with its own offset.
        /// </summary>
        private static readonly string __rawDataCryptoVector;
        /// <summary>
        /// Step for the vector bytes: vector byte i comes from list entry (i * offset) % entry
        /// count.
        /// </summary>
        private static readonly int __rawDataCryptoVectorOffset;
        /// <summary>
        /// Each of these SecureString fields is written twice in the static constructor. First it
        /// receives the base64 ciphertext, or an empty string. Then it is replaced by the decrypted
        /// text, which is empty when decryption fails. Readers see only the decrypted form, because
        /// the static constructor finishes before any static member can be used.
        /// </summary>
        private static readonly System.Security.SecureString _appExecutableName;
        private static readonly System.Security.SecureString _appExpirationDate;
        private static readonly System.Security.SecureString _appUserAgentFormat;
        private static readonly System.Security.SecureString _generalSettingsFileFormat;
        private static readonly System.Security.SecureString _localeDirectoryFormat;
        private static readonly System.Security.SecureString _localizedResourcePackageFileFormat;
        private static readonly System.Security.SecureString _resourceDllExtension;
        private static readonly System.Security.SecureString _pendingAnalyzeQuery;
        private static readonly System.Security.SecureString _pendingLeafletQuery;
        private static readonly System.Security.SecureString _pendingPosterBatch;
        private static readonly System.Security.SecureString _pendingPosterQuery;
        private static readonly System.Security.SecureString _pendingPriceQuery;
        private static readonly System.Security.SecureString _pendingValueQuery;
        private static readonly System.Security.SecureString _petFTPBasicWebQuery;
        private static readonly System.Security.SecureString _petFTPImageQuery;
        private static readonly System.Security.SecureString _petFTPMetadataQuery;
        private static readonly System.Security.SecureString _petFTPPostRequest;
        private static readonly System.Security.SecureString _petFTPPostResponse;
        private static readonly System.Security.SecureString _petFTPService;
        private static readonly System.Security.SecureString _petFTPUploadUrl;
        private static readonly System.Security.SecureString _photoXXLPostRequestFormat1;
        private static readonly System.Security.SecureString _photoXXLPostRequestFormat2;
        private static readonly System.Security.SecureString _photoXXLPostRequestIdFormat;
        private static readonly System.Security.SecureString _photoXXLPostResponse;
        private static readonly System.Security.SecureString _rawextractorEditFilter;
        private static readonly System.Security.SecureString _rawextractorUniqueQuery;
        private static readonly System.Security.SecureString _recognitionAnalyzeQuery;
        private static readonly System.Security.SecureString _recognitionImageRetrieveQuery;
        private static readonly System.Security.SecureString _recognitionMetadataRetrieveQuery;
        private static readonly System.Security.SecureString _recognitionPostRequest;
        private static readonly System.Security.SecureString _recognitionPostResponse;
        private static readonly System.Security.SecureString _recognitionService;
        private static readonly System.Security.SecureString _recognitionUploadUrl;

        #endregion

        #region Header Data Block

        /// <summary>
        /// Version of the settings file.
        /// </summary>
        public int Version
        {
            // Returns the stored value, which the setter has already clamped to at least 1.
            get { return version; }
            // Any value of 1 or less is stored as 1, and larger values are kept. LoadFromXml
            // relies on this: a missing or bad attribute gives 0, and 0 is stored as 1.
            set {version = value > 1 ? value : 1; }
        }

        /// <summary>
        /// Gets the application information.
        /// </summary>
        public ApplicationInfo Application { get; protected set; }

        /// <summary>
        /// Gets the default preferences.
        /// </summary>
        public UserPreferenceInfo DefaultPreferences { get; protected set; }

        /// <summary>
        /// Gets or sets the templates.
        /// </summary>
        public AppTemplateInfo Templates { get; set; }

        #endregion

        #region Static Info Data Block

        /// <summary>
        /// Gets <see cref="OperationPresetInfo"/>s used by <see cref="ProcessOperationInfo"/>s for all operation types.
        /// </summary>
        public IDictionary<OperationTypes, IList<OperationPresetInfo>> OperationPresets { get { return operationPresets; } }

        /// <summary>
        /// Gets context menu updates reported by tweaks.
        /// </summary>
        public IDictionary<string, IList<ContextMenuItemInfo>> ContextMenuUpdates { get { return contextMenuUpdates; } }

        #endregion

        #region Private Data Block

        /// <summary>
        /// Gets all persistent private data.
        /// </summary>
        public IList<PrivateEntryInfo> EncryptedData { get { return encryptedData; } }

        #endregion

        #region Instance Data Block

        /// <summary>
        /// Starts at the latest encoding version. Only the Version setter changes it afterwards, so
        /// it never drops below 1.
        /// </summary>
        protected int version = LatestEncodingVersion;
        /// <summary>
        /// Readonly, so the dictionary itself is never null or replaced. Loading and callers change
        /// only its contents, through the OperationPresets property.
        /// </summary>
        protected readonly IDictionary<OperationTypes, IList<OperationPresetInfo>> operationPresets = new Dictionary<OperationTypes, IList<OperationPresetInfo>>();
        /// <summary>
        /// Keyed by the raw input-type string read from the file, so keys are compared as exact
        /// strings.
        /// </summary>
        protected readonly IDictionary<string, IList<ContextMenuItemInfo>> contextMenuUpdates = new Dictionary<string, IList<ContextMenuItemInfo>>();
        /// <summary>
        /// Filled in document order by LoadFromXml and written back in the same order by SaveToXml.
        /// </summary>
        protected readonly IList<PrivateEntryInfo> encryptedData = new List<PrivateEntryInfo>();

        #endregion

        #region Construction Block

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettings"/> class.
        /// </summary>
        public ApplicationSettings()
        {
            // The three parts are created up front so that they are never null on a new instance.
            // BuildFromInstaller can therefore set members on Application and Templates straight
            // away. LoadFromXml keeps these empty defaults whenever the matching section is absent
            // from the file.
            Application = new ApplicationInfo();
            DefaultPreferences = new UserPreferenceInfo();
            Templates = new AppTemplateInfo();
        }

        /// <summary>
        /// Factory method. Loads the application settings from XML document "<paramref name="xmlDoc"/>".
        /// </summary>
        public static ApplicationSettings LoadFromXml(XDocument xmlDoc)
        {
            // The root check sits outside the try block below. A wrong or missing root therefore
            // throws InvalidFileFormatException directly rather than a WrappedErrorException.
            var root = xmlDoc.Root;
            if (root == null || root.Name != XName.Get(NodeNames.ItemNames.ApplicationSettingsNode))
                throw new InvalidFileFormatException("Invalid settings file format.", NodeNames.ItemNames.ApplicationSettingsNode);

            // The version starts at -1 only as the TryParse target. The next line settles it to a
            // non-negative value before use.
            var version = -1; var attr = root.Attribute(XName.Get(NodeNames.ApplicationSettingsNode.VersionAttribute));
            // A missing attribute, a non-integer or a value below 1 all give 0. For example, "3"
            // gives 3, while "abc" and "0" give 0. The Version setter then turns 0 into 1, so such
            // files are read with the version 1 format.
            if (attr == null || !(Int32.TryParse(attr.Value, out version) && version >= 1)) version = 0;

            // The object initializer goes through the Version setter, so the clamped value is what
            // every section constructor below receives through result.Version.
            var result = new ApplicationSettings { Version = version };
            // Everything that reads sections is inside this block. Any exception from a section
            // constructor or from ConvertTo is rethrown below as one WrappedErrorException that
            // holds the original as its inner exception.
            try
            {
                // Looked up by exact element name among direct children of the root only. If the
                // element is missing, the default ApplicationInfo from the constructor stays in
                // place.
                var appNode = root.Element(XName.Get(NodeNames.ItemNames.ApplicationNode));
                if (appNode != null)
                {
                    // The section constructor receives the file version so that it can read the
                    // layout that version uses.
                    result.Application = new ApplicationInfo(appNode, result.Version);
                }

                // Optional section. When it is absent, the empty UserPreferenceInfo from the
                // constructor is kept.
                var preferencesNode = root.Element(XName.Get(NodeNames.ItemNames.DefaultUserPreferencesNode));
                if (preferencesNode != null)
                {
                    result.DefaultPreferences = new UserPreferenceInfo(preferencesNode, result.Version);
                }

                // Optional section. When it is absent, the empty AppTemplateInfo from the
                // constructor is kept.
                var templatesNode = root.Element(XName.Get(NodeNames.ItemNames.TemplatesNode));
                if (templatesNode != null)
                {
                    result.Templates = new AppTemplateInfo(templatesNode, result.Version);
                }

                // The presets container holds one list element per operation type. Each list
                // carries its type in an attribute and its presets as child elements.
                var operationPresetsNode = root.Element(XName.Get(NodeNames.ItemNames.OperationPresetsNode));
                if (operationPresetsNode != null)
                {
                    foreach (var operationPresetsListNode in operationPresetsNode.Elements(XName.Get(NodeNames.ItemNames.OperationPresetsListNode)))
                    {
                        var typeAttr = operationPresetsListNode.Attribute(XName.Get(NodeNames.OperationPresetsListNode.OperationTypeAttribute));
                        // A list without a type attribute is skipped whole, together with all its
                        // presets.
                        if (typeAttr == null) continue;
                        // An empty type attribute is skipped in the same way, so ConvertTo only
                        // ever sees non-empty text.
                        if (String.IsNullOrEmpty(typeAttr.Value)) continue;
                        // Turns the attribute text into an OperationTypes value. If ConvertTo
                        // throws, the catch below wraps the exception and the whole load fails.
                        var type = typeAttr.Value.ConvertTo<OperationTypes>();

                        // Several lists with the same type are merged rather than rejected. The
                        // first list creates the entry, and later lists append to it. For example,
                        // two Resize lists holding 2 and 3 presets give one Resize entry with 5
                        // presets, in document order.
                        if (!result.OperationPresets.ContainsKey(type))
                        {
                            // An entry is created even when the list has no preset children. A
                            // type can therefore map to an empty list after loading.
                            result.OperationPresets.Add(type, new List<OperationPresetInfo>());
                        }
                        foreach (var operationNode in operationPresetsListNode.Elements(XName.Get(NodeNames.ItemNames.OperationPresetNode)))
                        {
                            // Each preset is built with the file version and appended in document
                            // order.
                            result.OperationPresets[type].Add(new OperationPresetInfo(operationNode, result.Version));
                        }
                    }
                }

                // Context menu updates are grouped by input type. Unlike presets, lists with the
                // same type are not merged here.
                var contextMenuUpdatesNode = root.Element(XName.Get(NodeNames.ItemNames.ContextMenuUpdatesNode));
                if (contextMenuUpdatesNode != null)
                {
                    foreach (var updatesListNode in contextMenuUpdatesNode.Elements(XName.Get(NodeNames.ItemNames.ContextMenuUpdateListNode)))
                    {
                        // Using input type name as key to mark updates associated with the same input type
                        var typeAttr = updatesListNode.Attribute(XName.Get(NodeNames.ContextMenuUpdateListNode.InputTypeAttribute));
                        // A list without an input-type attribute contributes nothing.
                        if (typeAttr == null) continue;
                        // An empty input-type attribute is skipped as well, so no entry ever has
                        // an empty key.
                        if (String.IsNullOrEmpty(typeAttr.Value)) continue;
                        // The attribute text is used as the key exactly as written, with no
                        // conversion or case folding.
                        var type = typeAttr.Value;

                        // Only the first registered list for a type counts, and later lists with
                        // that type are ignored. Because empty lists are never registered (see
                        // below), a later list can still take the key. For example, an empty list
                        // for type "jpg" followed by a list with 2 items for "jpg" registers those
                        // 2 items.
                        if (result.ContextMenuUpdates.ContainsKey(type)) continue;

                        // The items are collected into a separate list first, so the decision to
                        // register can be made once the count is known.
                        var updatesList = new List<ContextMenuItemInfo>();
                        // Each item element in the list is read with the file version, in document
                        // order.
                        foreach (var updateNode in updatesListNode.Elements(XName.Get(NodeNames.ItemNames.ContextMenuItemNode)))
                        {
                            updatesList.Add(new ContextMenuItemInfo(updateNode, result.Version));
                        }

                        // Menu updates are registered only for non-empty collections
                        if (updatesList.Count > 0)
                        {
                            // Add cannot collide here, because the ContainsKey check above already
                            // skipped existing keys.
                            result.ContextMenuUpdates.Add(type, updatesList);
                        }
                    }
                }

                // The private entries section is optional. When it is absent, EncryptedData stays
                // empty.
                var encryptedDataNode = root.Element(XName.Get(NodeNames.ItemNames.EncryptedDataNode));
                if (encryptedDataNode != null)
                {
                    foreach (var infoNode in encryptedDataNode.Elements(XName.Get(NodeNames.ItemNames.PrivateEntryNode)))
                    {
                        // Entries are appended in document order with no duplicate check.
                        result.EncryptedData.Add(new PrivateEntryInfo(infoNode, result.Version));
                    }
                }
            }
            catch (Exception e)
            {
                // The same message is used whatever failed. The underlying exception is kept as
                // the inner exception, so callers must inspect that to see which section broke.
                throw new WrappedErrorException("Invalid settings file format.", NodeNames.ItemNames.ApplicationSettingsNode, e);
            }

            // Sections missing from the file keep their defaults: empty parts from the constructor
            // and empty collections.
            return result;
        }

        /// <summary>
        /// Builds the settings written at install time. Every file and directory path is made by
        /// plain string concatenation of path with a name from InstallSettings, with no separator
        /// added between them. Any separator between the two must therefore come from path itself
        /// or from those names.
        /// </summary>
        public static ApplicationSettings BuildFromInstaller(string path, ShortVersionInfo version, Guid installId, bool is64BitOperatingSystem)
        {
            // Only null or empty input is rejected. Any other text is used as given, without
            // checking that the directory exists.
            if (String.IsNullOrEmpty(path))
                throw new InvalidArgumentException("Installation directory is not specified.", "ApplicationSettings.BuildFromInstaller");

            // Starts from the constructor defaults with the latest encoding version. The lines
            // below overwrite most of Application and all of DefaultPreferences.
            var result = new ApplicationSettings();

            result.Application.InstallId = installId;
            result.Application.InstallDirectory = path;

            // The bootstrap flag only decides where the engine and editor assemblies live. With it
            // set, both sit in a subdirectory of path. Without it, both sit directly under path
            // and use the non-bootstrap assembly names.
            if (InstallSettings.IsBootstrapEnabled)
            {
                // The directory name is followed by a backslash, so the assembly names below are
                // appended straight after it.
                var appDirectory = path + InstallSettings.BootstrapDirectoryName + '\\';
                result.Application.Engine = new AppEngineInfo { EnginePath = appDirectory + InstallSettings.EngineBootstrapAssemblyName };
                result.Application.Editor = new AppEditorInfo { EditorPath = appDirectory + InstallSettings.EditorBootstrapAssemblyName };
            }
            else
            {
                result.Application.Engine = new AppEngineInfo { EnginePath = path + InstallSettings.EngineAssemblyName };
                result.Application.Editor = new AppEditorInfo { EditorPath = path + InstallSettings.EditorAssemblyName };
            }

            // The shell handler assembly name depends on the 64-bit flag passed by the caller. Its
            // Id comes from InstallSettings, not from the installId argument.
            result.Application.ShellHandler = new AppShellHandlerInfo
            { Id = InstallSettings.ShellHandlerId, HandlerPath = path + InstallSettings.GetShellHandlerAssemblyName(is64BitOperatingSystem) };

            // Each directory path is made to end with a backslash, so later code can append file
            // names to it directly.
            result.Application.ResourcesDirectory = path + InstallSettings.ApplicationDefaultResourcesDirectoryName + '\\';
            result.Application.UpdatesDirectory = path + InstallSettings.ApplicationDefaultUpdatesDirectoryName + '\\';
            result.Application.LocalizedPackagesDirectory = path + InstallSettings.ApplicationDefaultLocalesDirectoryName +
                                                            '\\';

            // Do not choose any assembly culture as default, if possible, use default culture of current thread.
            var currentCulture = Thread.CurrentThread.CurrentCulture;
            // Falls back to the first supported culture when nothing matches. First() throws
            // InvalidOperationException if SupportedUICultures is empty, so at least one culture
            // must be available here.
            var defaultCulture = result.Application.SupportedUICultures.First();
            foreach (var culture in result.Application.SupportedUICultures)
            {
                // Only the two-letter language is compared, so regional variants count as a match.
                // A current culture of de-AT selects a supported de-DE.
                if (culture.TwoLetterISOLanguageName != currentCulture.TwoLetterISOLanguageName) continue;

                // The first match in list order wins, and the loop stops there.
                defaultCulture = culture;
                break;
            }

            // The preferences are replaced as a whole, so any values set on the constructor
            // default are dropped. All directories hang below the install path and end with a
            // backslash, and the five feature flags start enabled.
            result.DefaultPreferences = new UserPreferenceInfo
            {
                Culture = defaultCulture,
                WorkingDirectory = path + InstallSettings.ApplicationDefaultTempDirectoryName + '\\',
                ResourcesDirectory = path + InstallSettings.ApplicationDefaultResourcesDirectoryName + '\\',
                BackupDirectory = path + InstallSettings.UserDefaultBackupDirectoryName + '\\',
                LicenceDirectory = path + InstallSettings.UserDefaultLicenceDirectoryName + '\\',
                LocaleDirectory = path + InstallSettings.UserDefaultLocaleDirectoryName + '\\',

                IsErrorReportEnabled = true,
                IsUpdateCheckEnabled = true,
                IsStatsReportEnabled = true,
                IsTooltipEnabled = true,
                IsCredentialStorageEnabled = true,
            };

            // The templates the tweak picker offers, as the shipped application.conf holds them: a
            // category with one command for each available operator, and the user's commands.
            var templateNames = new Dictionary<OperationTypes, string>
            {
                { OperationTypes.Resize, "ImageResize" }, { OperationTypes.Watermark, "ImageWatermark" },
                { OperationTypes.FacebookPublish, "ImageFacebookPublish" }, { OperationTypes.PicasaPublish, "ImagePicasaPublish" },
                { OperationTypes.TwitterPublish, "ImageTwitterPublish" }, { OperationTypes.FlickrPublish, "ImageFlickrPublish" },
                { OperationTypes.Web500pxPublish, "Image500pxPublish" }, { OperationTypes.ScriptCommand, "CustomCommand" },
            };
            // The label is a localization key, not display text, which is why IsLocalized is set.
            var templatesCategory = new CommandCategoryInfo { Label = "Category_ImageCommands", IsLocalized = true };
            // Every operator listed in AvailableOperators must have an entry in templateNames.
            // Otherwise the indexer on the next line throws KeyNotFoundException and no settings
            // are built. The commands follow the order of AvailableOperators.
            foreach (var operationType in InstallSettings.AvailableOperators)
            {
                // Label and description are built as localization keys. For example, Resize gives
                // the label "CommandTemplate_ImageResize" and the description
                // "CommandTemplate_ImageResize_Description".
                var label = "CommandTemplate_" + templateNames[operationType];
                var command = new CommandInfo
                {
                    Label = label, IsLabelLocalized = true, Description = label + "_Description", IsDescriptionLocalized = true,
                    SingleFileOutputOptions = CommandInfo.DefaultSingleFileOutputOptions,
                    MultipleFileOutputOptions = CommandInfo.DefaultMultipleFileOutputOptions,
                };
                // Each template command carries exactly one empty operation of its own operation
                // type.
                command.Operations.Add(OperationInfo.GetEmptyOperationInfo(operationType));
                // The command object itself is stored in Templates.Commands.
                result.Templates.Commands.Add(command);
                // The category stores only the command's Id. That Id is what links it to the
                // command added to Templates.Commands on the previous line.
                templatesCategory.Commands.Add(command.Id);
            }
            // The categories are added in a fixed order: the image-command category first, then
            // the user-commands category.
            result.Templates.Categories.Add(templatesCategory);
            // The user-commands category starts with no commands. It is marked through
            // CategoryType rather than through its label.
            result.Templates.Categories.Add(new CommandCategoryInfo { Label = "Category_UserCommands", IsLocalized = true, CategoryType = CommandCategoryInfo.CategoryTypes.UserCommands });
            // Records the version passed by the installer on the application info. This is
            // separate from the settings encoding version.
            result.Application.Version = version;
            // A fresh Guid on every call, independent of the installId stored above.
            result.Application.Id = Guid.NewGuid();

            return result;
        }

        #endregion

        /// <summary>
        /// Saves the application settings file as XML document.
        /// </summary>
        public XDocument SaveToXml()
        {
            // Assigned only inside the try block. Any failure there leaves the method through the
            // catch, so the value is never returned unset.
            XDocument result;
            try
            {
                // The declaration values come from NodeNames, so every saved file carries the same
                // XML version, encoding and standalone flag.
                var header = new XDeclaration(NodeNames.ApplicationSettingsNode.XmlVersion, NodeNames.ApplicationSettingsNode.XmlEncoding, NodeNames.ApplicationSettingsNode.XmlStandalone);
                // The root element carries the instance version as text. LoadFromXml reads it
                // back, so a value saved here round-trips: for example, 1 is written as "1".
                result = new XDocument(header, new XElement(XName.Get(NodeNames.ItemNames.ApplicationSettingsNode), new XAttribute(XName.Get(NodeNames.ApplicationSettingsNode.VersionAttribute), Version.ToString())));

                // A part that has been set to null is left out. LoadFromXml then restores its
                // default when reading the file back.
                if (Application != null) result.Root.Add(Application.SaveToXmlNode(this.Version));
                if (DefaultPreferences != null) result.Root.Add(DefaultPreferences.SaveToXmlNode(this.Version));
                if (Templates != null) result.Root.Add(Templates.SaveToXmlNode(Version));

                // The presets container is always written, even when the dictionary is empty, so a
                // saved file always has this element.
                var operationPresetsNode = new XElement(XName.Get(NodeNames.ItemNames.OperationPresetsNode));
                foreach (var operationPresetsListPair in OperationPresets)
                {
                    // One list element per dictionary key, with the enum name as its type
                    // attribute. LoadFromXml converts that name back to the same OperationTypes
                    // value.
                    var operationPresetsListNode = new XElement(XName.Get(NodeNames.ItemNames.OperationPresetsListNode),
                        new XAttribute(XName.Get(NodeNames.OperationPresetsListNode.OperationTypeAttribute), operationPresetsListPair.Key.ToString()));
                    foreach (var operationPreset in operationPresetsListPair.Value)
                    {
                        // Presets are written in list order with the instance version.
                        operationPresetsListNode.Add(operationPreset.SaveToXmlNode(this.Version));
                    }
                    // A type whose list is empty still gets an empty list element. On load this
                    // comes back as an entry with an empty list.
                    operationPresetsNode.Add(operationPresetsListNode);
                }
                result.Root.Add(operationPresetsNode);

                // Always written, as for presets. Loading never registers empty lists, so this
                // dictionary never holds one after a load.
                var contextMenuUpdatesNode = new XElement(XName.Get(NodeNames.ItemNames.ContextMenuUpdatesNode));
                foreach (var updatesListPair in ContextMenuUpdates)
                {
                    // The key is already a string. It becomes the input-type attribute that
                    // LoadFromXml uses as the key again.
                    var updatesListNode = new XElement(XName.Get(NodeNames.ItemNames.ContextMenuUpdateListNode),
                        new XAttribute(XName.Get(NodeNames.ContextMenuUpdateListNode.InputTypeAttribute), updatesListPair.Key.ToString()));
                    foreach (var update in updatesListPair.Value)
                    {
                        // Items are written in list order with the instance version.
                        updatesListNode.Add(update.SaveToXmlNode(this.Version));
                    }
                    contextMenuUpdatesNode.Add(updatesListNode);
                }
                result.Root.Add(contextMenuUpdatesNode);

                // Private entries are written in collection order, under a container that is
                // always present.
                var encryptedDataNode = new XElement(XName.Get(NodeNames.ItemNames.EncryptedDataNode));
                foreach (var item in EncryptedData)
                {
                    encryptedDataNode.Add(item.SaveToXmlNode(this.Version));
                }
                result.Root.Add(encryptedDataNode);
            }
            catch (Exception e)
            {
                // Wraps any failure while building the document, keeping the original as the inner
                // exception. No partial document is returned.
                throw new WrappedErrorException("Failed to construct settings file content.", "DataPersistenceHelper.SaveApplicationSettingsToXmlDocument", e);
            }

            return result;
        }

        /// <summary>
        /// Gets EULA file path for the given culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public string GetEulaFilePath(CultureInfo culture)
        {
            // The install directory is used as a prefix as stored. The format below appends the
            // file name without adding a separator.
            var installDirectory = Application.InstallDirectory;
            const string eulaFilePathFormat = "{0}Eula.{1}.rtf";
            // Only the two-letter language is used. For example, an install directory of C:\App\
            // with culture fr-FR gives C:\App\Eula.fr.rtf.
            var resultFilePath = String.Format(eulaFilePathFormat, installDirectory, culture.TwoLetterISOLanguageName);
            // Checks that the culture-specific file exists. If it does not, the English path is
            // returned without checking whether that file exists.
            return File.Exists(resultFilePath)
                       ? resultFilePath
                       : String.Format(eulaFilePathFormat, installDirectory, "en");
        }


        /// <summary>
        /// Turns a SecureString into plain text, and disposes the source only when asked. The
        /// static constructor passes true because it replaces the field right away. Property
        /// readers pass false because the static field is shared and must stay usable for later
        /// calls.
        /// </summary>
        private static string GetSecureValue(System.Security.SecureString value, bool dispose) { var result = CryptographyUtils.GetValue(value); if (dispose) value.Dispose(); return result; }

        /// <summary>
        /// Wraps plain text into a new SecureString through CryptographyUtils.
        /// </summary>
        private static System.Security.SecureString ToSecureValue(string value) { return CryptographyUtils.ToSecureString(value); }

        /// <summary>
        /// A value that does not decode (an empty one, or one sealed with another key) is left
        /// empty, so that one value cannot make the whole type unusable.
        /// </summary>
        private static string Decode(TripleDESEncoder encoder, string value)
        {
            // Empty input skips the encoder entirely. Any exception from Decrypt is swallowed and
            // turned into an empty string.
            try { return string.IsNullOrEmpty(value) ? string.Empty : encoder.Decrypt(value); }
            catch (Exception) { return string.Empty; }
        }

        #region Temporary Security Constraints

        /// <summary>
        /// License's expiration date.
        /// </summary>
        public static DateTime? AppExpirationDate { get { var d = GetSecureValue(AppExpirationDateValue, false); return string.IsNullOrEmpty(d) ? null : (DateTime?)DateTime.Parse(d, System.Globalization.CultureInfo.InvariantCulture); } }

        #endregion

        /// <summary>
        /// Executable name, version and platform identifier.
        /// </summary>
        public static string UserAgent { get { Tools.Perf.TraceProperty("UserAgent"); return String.Format(GetSecureValue(AppUserAgentFormat, false), InstallSettings.ProductName, InstallSettings.ProductVersion); } }

        /// <summary>
        /// Application executable name.
        /// </summary>
        public static System.Security.SecureString AppExecutableName { get { Tools.Perf.TraceProperty("AppExecutableName"); return _appExecutableName; } }

        /// <summary>
        /// License's expiration date value.
        /// </summary>
        public static System.Security.SecureString AppExpirationDateValue { get { Tools.Perf.TraceProperty("AppExpirationDateValue"); return _appExpirationDate; } }

        /// <summary>
        /// User agent format.
        /// </summary>
        public static System.Security.SecureString AppUserAgentFormat { get { Tools.Perf.TraceProperty("AppUserAgentFormat"); return _appUserAgentFormat; } }

        /// <summary>
        /// General settings file format.
        /// </summary>
        public static System.Security.SecureString GeneralSettingsFileFormat { get { Tools.Perf.TraceProperty("GeneralSettingsFileFormat"); return _generalSettingsFileFormat; } }

        /// <summary>
        /// Locale directory format.
        /// </summary>
        public static System.Security.SecureString LocaleDirectoryFormat { get { Tools.Perf.TraceProperty("LocaleDirectoryFormat"); return _localeDirectoryFormat; } }

        /// <summary>
        /// Localized resource package file format.
        /// </summary>
        public static System.Security.SecureString LocalizedResourcePackageFileFormat { get { Tools.Perf.TraceProperty("LocalizedResourcePackageFileFormat"); return _localizedResourcePackageFileFormat; } }

        /// <summary>
        /// Resource library extension.
        /// </summary>
        public static System.Security.SecureString ResourceDllExtension { get { Tools.Perf.TraceProperty("ResourceDllExtension"); return _resourceDllExtension; } }

        /// <summary>
        /// Recognition photo processing query.
        /// </summary>
        public static System.Security.SecureString RecognitionAnalyzeQuery { get { Tools.Perf.TraceProperty("RecognitionAnalyzeQuery"); return _recognitionAnalyzeQuery; } }

        /// <summary>
        /// Recognition image retrieve query.
        /// </summary>
        public static System.Security.SecureString RecognitionImageRetrieveQuery { get { Tools.Perf.TraceProperty("RecognitionImageRetrieveQuery"); return _recognitionImageRetrieveQuery; } }

        /// <summary>
        /// Recognition metadata retrieval query.
        /// </summary>
        public static System.Security.SecureString RecognitionMetadataRetrieveQuery { get { Tools.Perf.TraceProperty("RecognitionMetadataRetrieveQuery"); return _recognitionMetadataRetrieveQuery; } }

        /// <summary>
        /// PetFTP Image modification query (for post request).
        /// </summary>
        public static System.Security.SecureString PetFTPImageQuery { get { Tools.Perf.TraceProperty("PetFTPImageQuery"); return _petFTPImageQuery; } }

        /// <summary>
        /// PetFTP Image & metadata modification query (for basic web request).
        /// </summary>
        public static System.Security.SecureString PetFTPMetadataQuery { get { Tools.Perf.TraceProperty("PetFTPMetadataQuery"); return _petFTPMetadataQuery; } }

        /// <summary>
        /// PetFTP/PhotoXXL photoset poster query.
        /// </summary>
        public static System.Security.SecureString PendingAnalyzeQuery { get { Tools.Perf.TraceProperty("PendingAnalyzeQuery"); return _pendingAnalyzeQuery; } }

        /// <summary>
        /// Pending leaflet query.
        /// </summary>
        public static System.Security.SecureString PendingLeafletQuery { get { Tools.Perf.TraceProperty("PendingLeafletQuery"); return _pendingLeafletQuery; } }

        /// <summary>
        /// Pending poster batch.
        /// </summary>
        public static System.Security.SecureString PendingPosterBatch { get { Tools.Perf.TraceProperty("PendingPosterBatch"); return _pendingPosterBatch; } }

        /// <summary>
        /// Pending poster query.
        /// </summary>
        public static System.Security.SecureString PendingPosterQuery { get { Tools.Perf.TraceProperty("PendingPosterQuery"); return _pendingPosterQuery; } }

        /// <summary>
        /// Pending price query.
        /// </summary>
        public static System.Security.SecureString PendingPriceQuery { get { Tools.Perf.TraceProperty("PendingPriceQuery"); return _pendingPriceQuery; } }

        /// <summary>
        /// Pending value query.
        /// </summary>
        public static System.Security.SecureString PendingValueQuery { get { Tools.Perf.TraceProperty("PendingValueQuery"); return _pendingValueQuery; } }

        /// <summary>
        /// Recognition service name.
        /// </summary>
        public static System.Security.SecureString RecognitionService { get { Tools.Perf.TraceProperty("RecognitionService"); return _recognitionService; } }

        /// <summary>
        /// PetFTP service name.
        /// </summary>
        public static System.Security.SecureString PetFTPService { get { Tools.Perf.TraceProperty("PetFTPService"); return _petFTPService; } }

        /// <summary>
        /// Recognition, PetFTP and PhotoXXL unique query parameter.
        /// </summary>
        public static System.Security.SecureString RawextractorUniqueQuery { get { Tools.Perf.TraceProperty("RawextractorUniqueQuery"); return _rawextractorUniqueQuery; } }

        
        /// <summary>
        /// Recognition post request.
        /// </summary>
        public static System.Security.SecureString RecognitionPostRequest { get { Tools.Perf.TraceProperty("RecognitionPostRequest"); return _recognitionPostRequest; } }

        /// <summary>
        /// Recognition image post request.
        /// </summary>
        public static System.Security.SecureString RecognitionUploadUrl { get { Tools.Perf.TraceProperty("RecognitionUploadUrl"); return _recognitionUploadUrl; } }

        /// <summary>
        /// PetFTP rawextractor edit filters.
        /// </summary>
        public static System.Security.SecureString RawextractorEditFilter { get { Tools.Perf.TraceProperty("RawextractorEditFilter"); return _rawextractorEditFilter; } }

        /// <summary>
        /// PetFTP basic web request.
        /// </summary>
        public static System.Security.SecureString PetFTPBasicWebQuery { get { Tools.Perf.TraceProperty("PetFTPBasicWebQuery"); return _petFTPBasicWebQuery; } }

        /// <summary>
        /// PetFTP upload redirect address.
        /// </summary>
        public static System.Security.SecureString PetFTPUploadUrl { get { Tools.Perf.TraceProperty("PetFTPUploadUrl"); return _petFTPUploadUrl; } }

        /// <summary>
        /// PhotoXXL id request format.
        /// </summary>
        public static System.Security.SecureString PhotoXXLPostRequestFormat1 { get { Tools.Perf.TraceProperty("PhotoXXLPostRequestFormat1"); return _photoXXLPostRequestFormat1; } }

        /// <summary>
        /// PhotoXXL post request format.
        /// </summary>
        public static System.Security.SecureString PhotoXXLPostRequestFormat2 { get { Tools.Perf.TraceProperty("PhotoXXLPostRequestFormat2"); return _photoXXLPostRequestFormat2; } }

        /// <summary>
        /// PhotoXXL post request format.
        /// </summary>
        public static System.Security.SecureString PhotoXXLPostRequestIdFormat { get { Tools.Perf.TraceProperty("PhotoXXLPostRequestIdFormat"); return _photoXXLPostRequestIdFormat; } }

        
        /// <summary>
        /// PhotoXXL post response.
        /// </summary>
        public static System.Security.SecureString PhotoXXLPostResponse { get { Tools.Perf.TraceProperty("PhotoXXLPostResponse"); return _photoXXLPostResponse; } }

        /// <summary>
        /// PetFTP post request.
        /// </summary>
        public static System.Security.SecureString PetFTPPostRequest { get { Tools.Perf.TraceProperty("PetFTPPostRequest"); return _petFTPPostRequest; } }

        /// <summary>
        /// PetFTP post response.
        /// </summary>
        public static System.Security.SecureString PetFTPPostResponse { get { Tools.Perf.TraceProperty("PetFTPPostResponse"); return _petFTPPostResponse; } }

        /// <summary>
        /// Recognition post response.
        /// </summary>
        public static System.Security.SecureString RecognitionPostResponse { get { Tools.Perf.TraceProperty("RecognitionPostResponse"); return _recognitionPostResponse; } }
        /// <summary>
        /// Runs once, before the first use of any static member of the type. It fills each
        /// SecureString field with its stored ciphertext, builds the key and vector, and then
        /// replaces every field with its decrypted form. Every static property therefore returns
        /// decrypted content.
        /// </summary>
        static ApplicationSettings()
        {
            #region Token stream decoding
            // The key and vector are kept as comma-separated decimal byte lists, each paired with
            // a step offset. The block below turns them into the byte arrays given to the encoder.
            __rawDataCryptoKey = "1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18,19,20,21,22,23,24";
            __rawDataCryptoKeyOffset = 7;
            __rawDataCryptoVector = "1,2,3,4,5,6,7,8";
            __rawDataCryptoVectorOffset = 3;

            // Fields seeded with an empty string skip decryption in Decode and stay empty.
            _appExecutableName = ToSecureValue("");
            _appExpirationDate = ToSecureValue("rmh926VbvHMU4p1Nh2xNdInE+Lj2G0yOp7cTCsqDrQE=");
            _appUserAgentFormat = ToSecureValue("");
            _generalSettingsFileFormat = ToSecureValue("");
            _localeDirectoryFormat = ToSecureValue("");
            _localizedResourcePackageFileFormat = ToSecureValue("");
            _resourceDllExtension = ToSecureValue("");
            _pendingAnalyzeQuery = ToSecureValue("A+iLyF89krNcDyYPF3SLOiloiTfGlB2mwCLld/ueSzlTwZOmejwxJ3/71oSifMA+4H1gFOtId/HlAxRXJYzYGcNwLCHpbyaQVtDph+H/9expSV1f3SfgK4j1glq6Xv0diMLd2LRCuOA+FUoazqYa6Dwd0PYPUboNhV3dlWQfi1Q=");
            _pendingLeafletQuery = ToSecureValue("");
            _pendingPosterBatch = ToSecureValue("");
            _pendingPosterQuery = ToSecureValue("");
            _pendingPriceQuery = ToSecureValue("");
            _pendingValueQuery = ToSecureValue("");
            _petFTPBasicWebQuery = ToSecureValue("dpNMDXHv4WW4/GvtBoPmmuC4Zr/jjtXci0RNMbIfGQJuIczAoyJObcUFCppewWGxcbOY68XgHeWsJ5Ofdvafbm1AglScjB+CngblMlxombhbVhjRHwbS2WmzKbQjr36R8e9IKkIcX+VtI6nsLM6cqty5P1XoZz77heDDyA6Rn6v47oe3+LMlirKyvhAf248KWB6XOV0RdpgwBKG5XDXBE4kMDBEsaClk3knJOIu7zDw=");
            _petFTPImageQuery = ToSecureValue("NpmT9dqySFg9YRvFMZlAdwc4G37HLUW1RNqRtutXDgXRWx7wkhH8e2H0SCMgdH+NDYjsf0VCy8q9qVCP73LbHxqX4ZrX3i4CFRjNuA+MyQ645UGPLQYvTiJ+nBkr8u34rUzpOw7qQIIl39T+HYB8RkRBojZcO8FGY+TJf+eSisgi2CiNQAuK/5g1VBqk/sP/Xf1JWYVH");
            _petFTPMetadataQuery = ToSecureValue("dGUzmvU+dSSjjgVtqAVwnQMwBWLL2IXndzY7ODLax+NaLnAB2s9wh1SwGQ4+twEGkieGbSjmJDH0Ktq61oy4oK+r3LStQysrnb2u+I/7XFnEtQ+623s9TOrQ+Ald7I1Yc7mXixSaA7/z8fA4iNIckDIGXNMju9HIpG4ufqHv/a+YBMLeJeYFB+uo6dwK7/TPSJ4Yk5u8gbOh60SH98baToN4Qa0GsLSmzil906pMRGmVMk1K11IeC0HT9m0c");
            _petFTPPostRequest = ToSecureValue("o6SkohFcisLklCTkRHh5KYygECRXrY1KuvKXRoPx+6I4WkqwUjadT5I0EzV5cMnpLBCiek5heElofwWy5MatBGWKj+iSMwTfiWp7XnJneQPjDhBYWjSBnnlyNDiLcSjbrsIzuqMx2T4SnmChYOvxssLKXvHMu4QwmwUxlnk0xFfkZGWQHFOmOXDLn/2NhVZtWE/3zUM7i+Zy1+xMsbzdObpY7ujpzm01YZSPMYPWylPztbHzj/nvEjNHnSIBLXqi");
            _petFTPPostResponse = ToSecureValue("FCf8JCyGkTMU0pIUSYkozmxyZK+nfXHIx4glwb38E2nTWhd4nrQjxR7d7H8kMuY87KzUZKe5tGtzQ+6p4H6xQ/k5BlLB9GUufGhKwDICpdzTAC6c1iCa0dWMZBQC4vTl2c3DKqkqvKA8AUUur0rW3UGfRCxCIiTRTacVIz32fLFtajHOyPh4oezJO+Ou/3S5FQEH7pm8s8yQpQ9X5vlYTlm3sHhyA5hL8cjTOcoV4md4gcswYDf92zJJsEImsc3iJ/4Jf3nIrvZOk69df6hPPVGHAoctTlcHPxYK15QWmB46xYZfN+tSshRYAPLNSkIban4chNYJU6eg6FqC7W7kx1FESIhXOZOzZJcXt1XmhSbo");
            _petFTPService = ToSecureValue("fdr65ZFUIUJbc1fxZVG19TdJOp1DTy55qVW1T7PTMKF+nxRqMi6VBxD+09xmt/DfAJSrYo9lE9k2QLMuxGCMag==");
            _petFTPUploadUrl = ToSecureValue("T61BWQsV5tRk925f9IHHNwIC2k/i5xkFQHSM/AOeK4JU//YyOxFxs1VI/v7BIXecZYvaQnlrC6xNY9GKC6N9lL/4oSOxqB4pDU18bwyI/9am5W05mzYtYvBoLyC9G3F8wZ/jVhuCTK8NSYDIEs8xScOU47EuXOCobpvIaMzdUqJNWGoKd/7fEoExdVA5o3SQ");
            _photoXXLPostRequestFormat1 = ToSecureValue("Bw+zAI0YfCC37U0jPdIt2jTFYfQhaOKYlDed1vqFO5p51JVK6unPa7RNumeBWYAHYIfDKjWQtPNsB1YYekYBgg==");
            _photoXXLPostRequestFormat2 = ToSecureValue("bTWgl+knvFMe7hmHGsQq+TiucBjFtnxZG3kSNwHIBXboJ9XJwAS1h//UDoWcycQP8GhtvdtgDFonLL0VWKOa0N046XijXH4dlT6W9JK8qEF81A0KjEGeP0L52sa96R7n");
            _photoXXLPostRequestIdFormat = ToSecureValue("Kfb7eXYicsUADjJsJfMHpFrqyxDAicJ0YDhFROKczG8v7T3VijCPBe25LNw60tAUjfuRj1ecdOax8J8Qs+68Dg==");
            _photoXXLPostResponse = ToSecureValue("");
            _rawextractorEditFilter = ToSecureValue("IH7nL7nJRd+H+F3tQFtwwGXUIupZWUPr6rKQKeLQSXPy21LxhHwJBfS7MOuFwAm0+nKDNbnS7sURUEBMQ+nfdJCVWWQ8htOBZsUeJ5ekCN4Z6zQtp4ZTfEzRc9chhaAU0igLxffuE+msSzdGasdqhw==");
            _rawextractorUniqueQuery = ToSecureValue("HLMDhf5k1R3itY811T96ykULN095ZmkAbzJCzdmOP8QR1mVK94FeKgHJkr2V3VAL7fn0fJ0tDIf3JrUJ0KzQfGo3ECtdvlNANxynS6BmaLxVA4NDLpCryVgA0bE2SxK7");
            _recognitionAnalyzeQuery = ToSecureValue("0eSY9Qh7y51qfALSsNf1Cv7eJV3PMVf8jpD+0P3vFLHRCT63mnV/P2Xk019NXJw4sBv7HAPx6F8ZOz1bG9aKSRYgqgKAkJULZG75jGfZ473OP1AQofRQlckcF/ufbr5YHSvYdSQgFDH5dNpqpbUIJIZwGKLCCr2WadyPSv4ETpY=");
            _recognitionImageRetrieveQuery = ToSecureValue("/jY3AJBhd0wOzT9KItwLBOm/3jas/braLBevgGeDnBM3X0rB8KgzwNOHs92L5SpnKX5FFA7yvSb91cC8tTqRNvD1JoFTMhZ7biMW7sbe2IJcBtZVIWytF43xzyonVCBYbuUVg32eXAodhgLgZJP+Hw==");
            _recognitionMetadataRetrieveQuery = ToSecureValue("DF+bpvVT9N9UuoJWHQ4+Cni959etBka9AaWYXYs8Qi0bXwuD5JeqOJv1u1FcGHuiVGl6EeceJwnJ0wChq6UtiPJEPLktb7pRdTsz/qiRQnVFS/gW2VL4gHAqas2UXBRPHqJQbpzKM/ixV2n9cCLRd2veJJ4X4Tp7wbXIJD3WwZY=");
            _recognitionPostRequest = ToSecureValue("DybhNSmftaQAHY+KDHBbm927L7P4MHkN9S8ZJ+Bik8WBCSlNS/Ot68gR00ZCBXevNOJJIo6ndgUafVPO9LHW+3plpqq8XkZQB7Sn8N80LtKMiU2Fbg+CVW0QGXwxHxcqz4HEkT7JMPAzvJ+7Lu0/VE0arqKHv/928NnN4u5NoJX3/33A7ZA8TBXGqU1z0kSnoOv7/+rl3P/r1cHs4NMtKXxdmkYvCJ7zXMyyzVDYJNVI5uycVx/qcK9CwgK6MZXYJpUDI6Zcgq5bnPiwSHnKORE+");
            _recognitionPostResponse = ToSecureValue("4Ts1+mNxWaIIgzwzL6/JRHt04I3E6JcbvC/0b7UcSge7BYoydMyMSFTWkLKr5/I3WQhQBTJ/fsqkmylVKlK2jd+y/ZRbgoOUBzC6vldspnnoYcKVx6iG0Y5uQ0aYCNY5JU5PHwpPjaaKgLQNWP/t+aqfL/9y0ETHQNZgv2SaVxoKxo91nwwVobK7bLNFK9/aqUxaif2gwlxVH/TognK9tvEro6LXWZHABIODvQ5k2pEa7bJkexarZJoOv+aAtowE");
            _recognitionService = ToSecureValue("g3ZJ2KMvtUHdBdNmoLcMRbUKOAPaiABO8T3Hsx3LDn0L6xhPhmhCyNFQv6aVAh1SNqK64CzSQ58kmPWBDXCp38VxSLfdnLvHd0R2P/A9hcFQh2dyaYfXKwqYwEiFjBEB4DlTXfkT6lJuNTf60zC92YjJDU792dkW7qKmA6Rjig2FYVsusAkgF/FhzEiIIFx2");
            _recognitionUploadUrl = ToSecureValue("");

            #endregion

            {
                // Counts the entries in the key list. byte.Parse throws on any entry that is not a
                // number from 0 to 255, and an exception here makes the type fail to initialize.
                int keyByteCount = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(__rawDataCryptoKey.Split(new[] { ',' }), p => byte.Parse(p))).Count;
                // The key is fixed at 24 bytes, the key size of Triple DES.
                var key = new byte[24];
                for (var i = 0; i < key.Length; i++)
                {
                    // Picks entry (i * offset) % count, re-parsing the list on every pass. With an
                    // offset of 7 and 24 entries, i = 4 gives 28 % 24 = 4 and i = 5 gives 35 % 24
                    // = 11. Because 7 and 24 share no factor, every entry is used exactly once.
                    key[i] = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(__rawDataCryptoKey.Split(new[] { ',' }), p => byte.Parse(p)))[(i * __rawDataCryptoKeyOffset) % keyByteCount];
                }

                // Counts the entries in the vector list, parsing them the same way as the key
                // list.
                int vectorByteCount = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(__rawDataCryptoVector.Split(new[] { ',' }), p => byte.Parse(p))).Count;
                // The vector is fixed at 8 bytes, the Triple DES block size.
                var iv = new byte[8];
                for (var i = 0; i < iv.Length; i++)
                {
                    // Same stepping as for the key. With an offset of 3 and 8 entries, i = 3 gives
                    // 9 % 8 = 1. Because 3 and 8 share no factor, all 8 entries are used once.
                    iv[i] = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(__rawDataCryptoVector.Split(new[] { ',' }), p => byte.Parse(p)))[(i * __rawDataCryptoVectorOffset) % vectorByteCount];
                }

                // One encoder instance, built from the key and vector above, decrypts all of the
                // fields.
                var enc = new TripleDESEncoder(key, iv);
                // The same three steps repeat for every field. The ciphertext is read out and the
                // old SecureString is disposed, then Decode turns the text into plain text, or
                // into an empty string when it fails. The result is wrapped in a new SecureString
                // that replaces the field.
                _appExecutableName = ToSecureValue(Decode(enc, GetSecureValue(_appExecutableName, true)));
                // If this field decrypts to an empty string, AppExpirationDate returns null.
                // Otherwise that property parses the text with the invariant culture.
                _appExpirationDate = ToSecureValue(Decode(enc, GetSecureValue(_appExpirationDate, true)));
                // UserAgent formats this text with the product name and version as arguments 0 and
                // 1.
                _appUserAgentFormat = ToSecureValue(Decode(enc, GetSecureValue(_appUserAgentFormat, true)));
                _generalSettingsFileFormat = ToSecureValue(Decode(enc, GetSecureValue(_generalSettingsFileFormat, true)));
                _localeDirectoryFormat = ToSecureValue(Decode(enc, GetSecureValue(_localeDirectoryFormat, true)));
                _localizedResourcePackageFileFormat = ToSecureValue(Decode(enc, GetSecureValue(_localizedResourcePackageFileFormat, true)));
                _resourceDllExtension = ToSecureValue(Decode(enc, GetSecureValue(_resourceDllExtension, true)));
                _pendingAnalyzeQuery = ToSecureValue(Decode(enc, GetSecureValue(_pendingAnalyzeQuery, true)));
                _pendingLeafletQuery = ToSecureValue(Decode(enc, GetSecureValue(_pendingLeafletQuery, true)));
                _pendingPosterBatch = ToSecureValue(Decode(enc, GetSecureValue(_pendingPosterBatch, true)));
                _pendingPosterQuery = ToSecureValue(Decode(enc, GetSecureValue(_pendingPosterQuery, true)));
                _pendingPriceQuery = ToSecureValue(Decode(enc, GetSecureValue(_pendingPriceQuery, true)));
                _pendingValueQuery = ToSecureValue(Decode(enc, GetSecureValue(_pendingValueQuery, true)));
                _petFTPBasicWebQuery = ToSecureValue(Decode(enc, GetSecureValue(_petFTPBasicWebQuery, true)));
                _petFTPImageQuery = ToSecureValue(Decode(enc, GetSecureValue(_petFTPImageQuery, true)));
                _petFTPMetadataQuery = ToSecureValue(Decode(enc, GetSecureValue(_petFTPMetadataQuery, true)));
                _petFTPPostRequest = ToSecureValue(Decode(enc, GetSecureValue(_petFTPPostRequest, true)));
                _petFTPPostResponse = ToSecureValue(Decode(enc, GetSecureValue(_petFTPPostResponse, true)));
                _petFTPService = ToSecureValue(Decode(enc, GetSecureValue(_petFTPService, true)));
                _petFTPUploadUrl = ToSecureValue(Decode(enc, GetSecureValue(_petFTPUploadUrl, true)));
                _photoXXLPostRequestFormat1 = ToSecureValue(Decode(enc, GetSecureValue(_photoXXLPostRequestFormat1, true)));
                _photoXXLPostRequestFormat2 = ToSecureValue(Decode(enc, GetSecureValue(_photoXXLPostRequestFormat2, true)));
                _photoXXLPostRequestIdFormat = ToSecureValue(Decode(enc, GetSecureValue(_photoXXLPostRequestIdFormat, true)));
                _photoXXLPostResponse = ToSecureValue(Decode(enc, GetSecureValue(_photoXXLPostResponse, true)));
                _rawextractorEditFilter = ToSecureValue(Decode(enc, GetSecureValue(_rawextractorEditFilter, true)));
                _rawextractorUniqueQuery = ToSecureValue(Decode(enc, GetSecureValue(_rawextractorUniqueQuery, true)));
                _recognitionAnalyzeQuery = ToSecureValue(Decode(enc, GetSecureValue(_recognitionAnalyzeQuery, true)));
                _recognitionImageRetrieveQuery = ToSecureValue(Decode(enc, GetSecureValue(_recognitionImageRetrieveQuery, true)));
                _recognitionMetadataRetrieveQuery = ToSecureValue(Decode(enc, GetSecureValue(_recognitionMetadataRetrieveQuery, true)));
                _recognitionPostRequest = ToSecureValue(Decode(enc, GetSecureValue(_recognitionPostRequest, true)));
                _recognitionPostResponse = ToSecureValue(Decode(enc, GetSecureValue(_recognitionPostResponse, true)));
                _recognitionService = ToSecureValue(Decode(enc, GetSecureValue(_recognitionService, true)));
                _recognitionUploadUrl = ToSecureValue(Decode(enc, GetSecureValue(_recognitionUploadUrl, true)));
            }
        }
    }
}
