namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Xml.Linq;

    using Ixviro.Core.Exceptions;

    /// <summary>
    /// The action settings.
    /// </summary>
    [Serializable]
    public class ActionSettings
    {
        /// <summary>
        /// The version.
        /// </summary>
        protected int version = 1;

        /// <summary>
        /// The files.
        /// </summary>
        protected IList<FileMetaInfo> files = new List<FileMetaInfo>();

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public int Version
        {
            get
            {
                return this.version;
            }

            set
            {
                // Values below 1 are raised to 1, so Version is never less than 1. A value of 0 or
                // -5 becomes 1, and a value of 3 stays 3.
                this.version = value > 1 ? value : 1;
            }
        }

        /// <summary>
        /// Gets or sets the command id.
        /// </summary>
        public Guid CommandId { get; set; }

        /// <summary>
        /// Gets the files.
        /// </summary>
        public IList<FileMetaInfo> Files
        {
            get
            {
                return this.files;
            }
        }

        /// <summary>
        /// The load from xml.
        /// </summary>
        /// <param name="xmlDoc">
        /// The xml doc.
        /// </param>
        /// <returns>
        /// The <see cref="ActionSettings"/>.
        /// </returns>
        /// <exception cref="WrappedErrorException">
        /// Wrapped error.
        /// </exception>
        /// <exception cref="InvalidFileFormatException">
        /// Invalid file format.
        /// </exception>
        public static ActionSettings LoadFromXml(XDocument xmlDoc)
        {
            // sets the return type.
            var ret = new ActionSettings();

            // gets the root xml node.
            var root = xmlDoc.Root;

            // checks if the element name is action.
            if (root == null || root.Name != "action")
            {
                throw new InvalidFileFormatException("Root element", "Expected element is 'action'. Maybe the file is the wrong file.");
            }

            // version
            int version = -1;
            // The version is read before any child element because it is passed to every
            // FileMetaInfo. A missing or non-numeric attribute, or a value below 1, is rejected
            // before any content is parsed.
            XAttribute versionAttr = root.Attribute(XName.Get("version"));

            // checks if ver attribute is given, if its a number and if it is greater than zero.
            if (versionAttr == null || !int.TryParse(versionAttr.Value, out version) || version < 1)
            {
                // throws the exception.
                throw new InvalidFileFormatException("Versious", "Cannot read the element 'version'. The element is not present.");
            }

            // sets the version.
            ret.Version = version;

            // Errors while reading the command id or the files are wrapped in
            // WrappedErrorException, while root and version errors above escape as
            // InvalidFileFormatException. A malformed Guid string therefore surfaces as a wrapped
            // error.
            try
            {
                // getting command id.
                var cmdId = root.Element("commandId");
                if (cmdId != null)
                {
                    var cmdIdAttr = cmdId.Attribute("val");
                    if (cmdIdAttr != null)
                    {
                        var cmdIdVal = cmdIdAttr.Value;
                        // A missing or empty "val" leaves CommandId at Guid.Empty rather than
                        // failing.
                        if (!string.IsNullOrEmpty(cmdIdVal))
                        {
                            // sets the command id.
                            ret.CommandId = new Guid(cmdIdVal);
                        }
                    }
                }

                // getting the files
                var files = root.Element("files");
                if (files != null)
                {
                    // Only "File" children (as FileMetaInfo writes them) are read, in document order, and other elements under
                    // "files" are ignored. A missing "files" element gives an empty list.
                    foreach (var file in files.Elements("File"))
                    {
                        // adds the file.
                        ret.Files.Add(new FileMetaInfo(file, ret.Version));
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception so its cause stays
                // available.
                throw new WrappedErrorException("File loading failure", "The action could not be loaded.", ex);
            }
        
            // returns the resulting value.
            return ret;
        }

        /// <summary>
        /// The save to xml.
        /// </summary>
        /// <returns>
        /// The <see cref="XDocument"/>.
        /// </returns>
        /// <exception cref="WrappedErrorException">
        /// Saving fails
        /// </exception>
        public XDocument SaveToXml()
        {
            try
            {
                // sets the declaration.
                var declaration = new XDeclaration("1.0", "utf-8", "yes");

                // sets the xml doc.
                var doc = new XDocument(declaration, new XElement("action", new XAttribute("version", this.Version.ToString())));

                // sets the command id node.
                doc.Root.Add(new XElement("commandId", new XAttribute("val", this.CommandId.ToString())));

                // sets the files element.
                XElement files = new XElement("files");
                // Each file is serialized with the same version stored in the root, so the
                // document stays consistent on reload.
                foreach (var file in this.Files)
                {
                    // adds the file node.
                    files.Add(file.SaveToXmlNode(this.Version));
                }

                // adds the file node.
                doc.Root.Add(files);

                // sets the return type.
                return doc;
            }
            catch (Exception ex)
            {
                // Any failure, including one from a file entry's own serialization, is reported as
                // a single wrapped error.
                throw new WrappedErrorException("Serializing failure", "Could not serialize the action settings.", ex);
            }
        }
    }
}
