/*
 * Reads and writes an action's settings as an XML document with an "actionSettings" root that
 * carries a version attribute, an optional "actionData" element holding the command id, and a
 * "targetFiles" list. LoadFromXml checks the root name and the version first and throws
 * InvalidFileFormatException for either problem. It then wraps any failure while reading the body
 * in WrappedErrorException. SaveToXml builds the same structure and wraps its own failures the
 * same way. The version is passed to every FileMetaInfo on both load and save, so each file entry
 * is read and written in the document's version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class ActionSettings
    {
        /// <summary>
        /// the version of the configuration file
        /// </summary>
        protected int version = 1;

        /// <summary>
        /// file meta-infos
        /// </summary>
        protected IList<FileMetaInfo> files = new List<FileMetaInfo>();

        /// <summary>
        /// creates a new instance
        /// </summary>
        public ActionSettings() : base() { }

        /// <summary>
        /// gets or sets the version of the configuration file
        /// </summary>
        public int Version { get { return this.version; } set { this.version = (value > 1 ? value : 1); } }

        /// <summary>
        /// gets or sets the command id
        /// </summary>
        public Guid CommandId { get; set; }

        /// <summary>
        /// gets the file meta-infos
        /// </summary>
        public IList<FileMetaInfo> Files { get { return this.files; } }

        /// <summary>
        /// loads settings from xml document
        /// </summary>
        /// <param name="xmlDoc">the document</param>
        /// <returns>the settings</returns>
        public static ActionSettings LoadFromXml(XDocument xmlDoc)
        {
            ActionSettings settings = new ActionSettings();
            XElement rootNode = xmlDoc.Root;
            if (rootNode == null || rootNode.Name != "actionSettings")
            {
                throw new InvalidFileFormatException("Root", "Root node not found!");
            }

            int version = -1;
            XAttribute versionAttr = rootNode.Attribute(XName.Get("version"));
            // A missing attribute, non-numeric text, or a value below 1 all fail. For example,
            // version="0" parses but is still rejected.
            if (versionAttr == null || !int.TryParse(versionAttr.Value, out version) || version < 1)
            {
                throw new InvalidFileFormatException("Version", "Version attribute not found!");
            }
            // This must be set before the files are read, because each FileMetaInfo is built with
            // settings.Version.
            settings.Version = version;

            // Only body errors are wrapped here; the root and version errors above reach the
            // caller as InvalidFileFormatException.
            try
            {
                XElement actionNode = rootNode.Element(XName.Get("actionData"));
                if (actionNode != null)
                {
                    // command id
                    XAttribute commandIdAttr = actionNode.Attribute(XName.Get("commandId"));
                    // A missing or empty commandId leaves CommandId at its default, while
                    // malformed text makes the Guid constructor throw, and that is wrapped below.
                    if (commandIdAttr != null && !string.IsNullOrEmpty(commandIdAttr.Value))
                    {
                        settings.CommandId = new Guid(commandIdAttr.Value);
                    }
                }

                // files
                XElement filesNode = rootNode.Element(XName.Get("targetFiles"));
                if (filesNode != null)
                {
                    // internal file container
                    foreach (XElement fileNode in filesNode.Elements(XName.Get("targetFile")))
                    {
                        // Entries are added in document order, and a missing targetFiles element
                        // leaves the list empty.
                        settings.Files.Add(new FileMetaInfo(fileNode, settings.Version));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("Deserialize", "Could not deserialize!", ex);
            }
            return settings;
        }

        /// <summary>
        /// stores the information into an xml document and returns it
        /// </summary>
        /// <returns>the resulting document</returns>
        public XDocument SaveToXml()
        {
            try
            {
                XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement(XName.Get("actionSettings"),
                        new XAttribute(XName.Get("version"), this.Version.ToString())));
                // actionData is always written, using CommandId's string form, even when no
                // command id was ever assigned.
                xmlDoc.Root.Add(
                    new XElement(
                        XName.Get("actionData"),
                        new XAttribute(XName.Get("commandId"), this.CommandId.ToString())));

                // file nodes
                XElement filesNode = new XElement(XName.Get("targetFiles"));
                // Files are written in list order, and an empty targetFiles element is still added
                // when the list is empty.
                foreach (FileMetaInfo fileInfo in this.Files)
                {
                    filesNode.Add(fileInfo.SaveToXmlNode(this.Version));
                }
                xmlDoc.Root.Add(filesNode);

                // returns the stuff
                return xmlDoc;
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("Serialize", "Could not serialize!", ex);
            }
        }
    }
}
