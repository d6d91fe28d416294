/*
 * Describes one shell handler: a path, an identifier and a cap on how many files it takes. These
 * are loaded from and saved to a ShellHandler XML element in the version 1 format. Loading first
 * resets every property to a default, then overrides each one whose XML part is present and
 * non-empty.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public class AppShellHandlerInfo : SettingsInfo {
        /// <summary>
        /// Starts at uint.MaxValue for objects made with the parameterless constructor. Loading
        /// replaces it with 1000 before it reads the attribute.
        /// </summary>
        private uint maxFileCount = uint.MaxValue;

        public AppShellHandlerInfo() {
        }

        public AppShellHandlerInfo(XElement node, int version)
            : base(node, version) {
        }

        public uint MaxFileCount {
            get { return maxFileCount; }
            set {
                // Zero is raised to 1, so the cap is never zero: setting 0 stores 1, while setting
                // 5 stores 5.
                this.maxFileCount = (value > 0 ? value : 1);
            }
        }

        public string HandlerPath { get; set; }
        public Guid Id { get; set; }

        #region SettingsInfo Members

        protected override void LoadFromXmlNodeInternal(XElement node, int version) {
            // The defaults are set before the version check, so a missing Path, MaxFileCount or Id
            // leaves an empty string, 1000 or Guid.Empty. Even an unsupported version resets them
            // before it throws.
            this.HandlerPath = string.Empty;
            this.MaxFileCount = 1000;
            this.Id = Guid.Empty;

            if(version == 1) {
                XElement pathXmlElement = node.Element(XName.Get("Path"));
                if(pathXmlElement != null && !string.IsNullOrEmpty(pathXmlElement.Value)) {
                    this.HandlerPath = pathXmlElement.Value;
                }
                XAttribute maxFileCountXmlAttribute = node.Attribute(XName.Get("MaxFileCount"));
                if(maxFileCountXmlAttribute != null && !string.IsNullOrEmpty(maxFileCountXmlAttribute.Value)) {
                    // The value goes through the MaxFileCount setter, so an attribute of "0" ends
                    // up as 1.
                    this.MaxFileCount = maxFileCountXmlAttribute.Value.ConvertTo<uint>();
                }
                XAttribute idXmlAttribute = node.Attribute(XName.Get("Id"));
                if(idXmlAttribute != null && !string.IsNullOrEmpty(idXmlAttribute.Value)) {
                    // The Guid constructor throws FormatException when the text is not a GUID.
                    this.Id = new Guid(idXmlAttribute.Value);
                }
                return;
            }
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version) {
            if(version == 1) {
                // The path is written as CDATA, and a null path becomes empty text, which loading
                // reads back as string.Empty. The Id uses Guid's default text form, which the Guid
                // constructor parses on load.
                XElement handlerXmlElement = new XElement(XName.Get("ShellHandler"),
                        new XAttribute(XName.Get("Id"), this.Id.ToString()),
                        new XAttribute(XName.Get("MaxFileCount"), this.MaxFileCount.ToString()),
                        new XElement(XName.Get("Path"), new XCData(this.HandlerPath ?? string.Empty))
                    );
                return handlerXmlElement;
            }
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }

        #endregion
    }
}
