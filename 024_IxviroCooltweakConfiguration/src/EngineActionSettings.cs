using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class EngineActionSettings
    {
        #region Constantes
        /// <summary>
        /// IMPORTANT: Dernire version du format d'encodage des paramtres - A modifier  la moindre mise  jour des paramtres
        /// </summary>
        public const int LatestEncodingVersion = 1;
        #endregion

        #region Fields protected
        /// <summary>
        /// La version de l'encodage
        /// </summary>
        protected int version = LatestEncodingVersion;

        /// <summary>
        /// Les fichiers traits
        /// </summary>
        protected IList<FileMetaInfo> files = new List<FileMetaInfo>();
        #endregion

        #region Proprits publiques
        /// <summary>
        /// [*REM*::]
        /// [EN::] Specifies the version of the action settings to build and load
        /// </summary>
        /// <value>Version</value>
        public int Version
        {
            get
            {
                return version;
            }

            set
            {
                // Zero or a negative value falls back to LatestEncodingVersion, so Version is
                // always at least 1.
                version = value > 0 ? value : LatestEncodingVersion;
            }
        }

        /// <summary>
        /// [*REM*::]
        /// [EN::]
        /// </summary>
        public EngineDisplayModes EngineDisplayMode { get; set; }

        /// <summary>
        /// [*REM*::]
        /// [EN::]
        /// </summary>
        public bool IsInternal { get; set; }

        /// <summary>
        /// [*REM*::]
        /// [EN::]
        /// </summary>
        public CommandInfo Command { get; set; }

        /// <summary>
        /// [*REM*::]
        /// [EN::]
        /// </summary>
        /// <value></value>
        public IList<FileMetaInfo> Files
        {
            get
            {
                return files;
            }
        }
        #endregion

        #region Methodes Statiques publiques
        /// <summary>
        /// [FR::] Charge un document xml et retourne l'objet reprsent dans ce document
        /// [EN::] Loads an xml document, and returns the available object stored within
        /// </summary>
        /// <param name="xmlDoc">Contenu XML  charger</param>
        /// <returns>EngineActionSettings</returns>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        public static EngineActionSettings LoadFromXml(XDocument xmlDoc)
        {
            var returnVar = new EngineActionSettings();
            var rootNode = xmlDoc.Root;
            // The root name and the version attribute are checked outside the try block, so a
            // format error is thrown directly and not wrapped in WrappedErrorException.
            if (rootNode == null || rootNode.Name != "engine")
            {
                throw new InvalidFileFormatException("The document should have a root node 'engine'", "XmlParsingErrorException");
            }

            var xmlVersion = -1;
            var xmlVersionAttribute = rootNode.Attribute(XName.Get("version"));
            if (xmlVersionAttribute == null || !int.TryParse(xmlVersionAttribute.Value, out xmlVersion) || xmlVersion < 1)
            {
                throw new InvalidFileFormatException("The root node should have a interger 'version' attribute greater or equal to 1", "XmlParsingErrorException");
            }

            // Version is set before the child nodes are read because CommandInfo and FileMetaInfo
            // are both parsed with returnVar.Version.
            returnVar.Version = xmlVersion;

            try
            {
                var xmlEngineDisplayModeAttribute = rootNode.Attribute(XName.Get("engine_mode"));
                if (xmlEngineDisplayModeAttribute != null && !string.IsNullOrEmpty(xmlEngineDisplayModeAttribute.Value))
                {
                    // The display mode is stored as its numeric value (flags combined), which
                    // matches the "D" format that SaveToXml writes.
                    returnVar.EngineDisplayMode = (EngineDisplayModes)xmlEngineDisplayModeAttribute.Value.ConvertTo<int>(0);
                }

                var xmlIsInternalAttribute = rootNode.Attribute(XName.Get("is_internal"));
                if (xmlIsInternalAttribute != null && !string.IsNullOrEmpty(xmlIsInternalAttribute.Value))
                {
                    returnVar.IsInternal = xmlIsInternalAttribute.Value.ConvertTo<bool>(false);
                }

                var xmlCommand = rootNode.Element(XName.Get("command"));
                if (xmlCommand != null)
                {
                    // A document without a command element leaves Command null; SaveToXml then
                    // calls Command.SaveToXmlNode and that failure is wrapped in
                    // WrappedErrorException.
                    returnVar.Command = new CommandInfo(xmlCommand, returnVar.Version);
                }

                var xmlFiles = rootNode.Element(XName.Get("files"));
                if (xmlFiles != null)
                {
                    // Only direct "file" children of "files" are read; any other element name is
                    // skipped.
                    foreach (var xmlFile in xmlFiles.Elements(XName.Get("file")))
                    {
                        returnVar.Files.Add(new FileMetaInfo(xmlFile, returnVar.Version));
                    }
                }
            }
            catch (Exception x)
            {
                // Any failure while reading the children is rethrown wrapped, with the original
                // exception kept as the inner exception.
                throw new WrappedErrorException("An error happened while reading the xml contents of the engine document", "XmlReadErrorException", x);
            }

            return returnVar;
        }
        #endregion

        #region Methodes Publiques
        /// <summary>
        /// [FR::] Sauvegarde l'objet sous forme de chaine xml et la retourne
        /// [EN::] Saves the object as an xml string and returns it
        /// </summary>
        /// <returns>Objet sous forme d'Xml document</returns>
        /// <remarks>
        /// >> v 1.7.0.0 - Initial Release
        /// </remarks>
        public XDocument SaveToXml()
        {
            try
            {
                var xmlDoc = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement(
                        XName.Get("engine"),
                        new XAttribute(XName.Get("version"), Version.ToString()),
                        new XAttribute(XName.Get("engine_mode"), EngineDisplayMode.ToString("D")),
                        new XAttribute(XName.Get("is_internal"), IsInternal.ToString())
                    )
                );

                // The command is written first and the files after it, all with the same Version
                // the root attribute carries.
                var commandNode = Command.SaveToXmlNode(Version);
                xmlDoc.Root.Add(commandNode);

                var filesNode = new XElement(XName.Get("files"));
                foreach (var file in Files)
                {
                    filesNode.Add(file.SaveToXmlNode(Version));
                }

                xmlDoc.Root.Add(filesNode);

                return xmlDoc;
            }
            catch (Exception x)
            {
                throw new WrappedErrorException("An error happened while storing data to xml", "XmlSaveErrorException", x);
            }
        }
        #endregion

        #region Enums
        /// <summary>
        /// [*REM*::]
        /// [EN::]
        /// </summary>
        [Flags]
        public enum EngineDisplayModes : short
        {
            /// <summary>
            /// [*REM*::]
            /// </summary>
            Normal = 0,

            /// <summary>
            /// [*REM*::]
            /// </summary>
            NoTrayIcon = 1,

            /// <summary>
            /// [*REM*::]
            /// </summary>
            NoTrayBalloon = 2,

            /// <summary>
            /// [*REM*::]
            /// </summary>
            NoNotification = 4,

            /// <summary>
            /// [*REM*::]
            /// </summary>
            NoUpdateWindow = 8,

            /// <summary>
            /// [*REM*::]
            /// </summary>
            NoNothing = short.MaxValue
        }
        #endregion
    }
}
