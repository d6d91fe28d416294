/*
 * Holds the settings for one encoding engine action (display flags, origin, a command, file
 * entries and a session token) and converts them to and from an XML document whose root element is
 * "settings". LoadFromXml first checks the root name and a positive integer "version" attribute.
 * It then builds a fresh instance and passes that version to the CommandInfo and
 * EngineFileMetaInfo constructors for the child elements. SaveToXml walks the same state in
 * reverse, passing Version to each child's SaveToXmlNode, so the two methods must change together
 * when a field is added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using System.Xml.Linq;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class EngineActionSettings
    {
        public enum ActionOrigins
        {
            None,
            ShellHandler,
            LiveEditor,
            EditorTest,
            UnitTest
        }

        /// <summary>
        /// Flag values combine with bitwise OR; NoNothing sets all 15 low bits, the largest
        /// positive short value, so it includes every named flag.
        /// </summary>
        [Flags]
        public enum EngineDisplayModes : short
        {
            Normal = 0x0,

            NoTrayIcon = 0x1,
            NoTrayBalloon = 0x2,

            NoEndNotification = 0x4,
            NoUpdateWindow = 0x8,

            NoProgress = 0x10,

            NoNothing = 0x7FFF
        }

        public const int LatestEncodingVersion = 1;

        public int Version
        {
            get { return version; }
            // Any value below 2 is stored as 1: for example, 0 or -5 stores 1, while 3 stores 3.
            set { version = (value > 1) ? value : 1; }
        }
        protected int version = EngineActionSettings.LatestEncodingVersion;

        public EngineDisplayModes EngineDisplayMode { get; set; }

        public bool IsInternal { get; set; }
        public ActionOrigins ActionOrigin { get; set; }

        public CommandInfo Command { get; set; }
        public IList<EngineFileMetaInfo> Files
        {
            get { return files; }
        }
        /// <summary>
        /// Files returns this list itself, so callers and LoadFromXml add entries directly to it;
        /// there is no setter to replace it.
        /// </summary>
        protected IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

        public string SessionToken { get; set; }

        public EngineActionSettings()
        {
        }

        /// <summary>
        /// After modifying this structure, don't forget to modify SaveToXml and the constructor!
        /// </summary>
        public static EngineActionSettings LoadFromXml(XDocument xmlDoc)
        {
            XElement settingsNode = xmlDoc.Root;

            if ((settingsNode == null) || (settingsNode.Name != "settings"))
                throw new InvalidFileFormatException("Setting file is not a Cooltweak Encoding Engine settings file.", "The root tag of the xml file is not named \"settings\".");

            XAttribute versionAttr = settingsNode.Attribute("version");

            int version = -1;

            // The version must parse as an integer and be at least 1. A missing, non-numeric or
            // zero value throws here, outside the try block, so this error is not wrapped.
            if ((versionAttr == null) || (!int.TryParse(versionAttr.Value, out version)) || (version < 1))
                throw new InvalidFileFormatException("Specified settings file doesn't contain encoding version information;", "Required attribute (\"loadversion\") on the \"settings\" tag is missing.");

            EngineActionSettings engineSettings = new EngineActionSettings();

            engineSettings.Version = version;

            // Any failure while reading attributes or child elements, including one from the
            // CommandInfo or EngineFileMetaInfo constructors, is rethrown as a
            // WrappedErrorException that holds the original exception.
            try
            {
                // The display mode is read as a plain integer and cast, which matches the numeric
                // form that SaveToXml writes; a missing attribute gives Normal.
                engineSettings.EngineDisplayMode = (EngineDisplayModes)settingsNode.GetAttributeValue<int>("enginedisplaymode", 0);
                engineSettings.IsInternal = settingsNode.GetAttributeValue<bool>("isinternal", false);
                engineSettings.ActionOrigin = settingsNode.GetAttributeValue<ActionOrigins>("actionorigin", ActionOrigins.None);

                XElement commandNode = settingsNode.Element("Command");
                if (commandNode != null)
                    engineSettings.Command = new CommandInfo(commandNode, engineSettings.Version);

                XElement filesCollectionNode = settingsNode.Element("files");

                engineSettings.SessionToken = settingsNode.GetNodeValue<string>("session", null);

                if (filesCollectionNode != null)
                {
                    foreach (var fileNode in filesCollectionNode.Elements("File"))
                    {
                        engineSettings.Files.Add(new EngineFileMetaInfo(fileNode, engineSettings.Version));
                    }
                }
            }
            catch (Exception e)
            {
                throw new WrappedErrorException("Format of the specified parameter file was invalid.", "Encoding engine settings parameter file could not be loaded.", e);
            }

            return engineSettings;
        }

        /// <summary>
        /// After modifying this structure, don't forget to modify LoadFromXml and the constructor!
        /// </summary>
        public XDocument SaveToXml()
        {
            try
            {


            XDocument outputDoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                                                new XElement("settings",
                                                             new XAttribute("version", Version.ToString()),
                                                             new XAttribute("enginedisplaymode", EngineDisplayMode.ToString("d")),
                                                             new XAttribute("isinternal", IsInternal.ToString()),
                                                             new XAttribute("actionorigin", ActionOrigin.ToString())));

            XElement commandNode = Command.SaveToXmlNode(Version);
            outputDoc.Root.Add(commandNode);

            // A null SessionToken is written as an empty CDATA section.
            outputDoc.Root.Add(new XElement("session", new XCData(SessionToken??"")));

            XElement filesCollectionNode = new XElement("files");

            foreach (EngineFileMetaInfo fileInfo in files)
                filesCollectionNode.Add(fileInfo.SaveToXmlNode(Version));

            outputDoc.Root.Add(filesCollectionNode);

            return outputDoc; 
            }
            catch (Exception e)
            {
                throw new WrappedErrorException("Cooltweak Engine action could not be saved.", "Error occured while saving settings to the file.", e);
            }
        }

        /// <summary>
        /// The constructor does not apply this default; a new instance starts with Normal until a
        /// caller assigns this value.
        /// </summary>
        public static EngineDisplayModes GetDefaultEngineDisplayMode()
        {
            return EngineDisplayModes.NoTrayBalloon;
        }
    }
}
