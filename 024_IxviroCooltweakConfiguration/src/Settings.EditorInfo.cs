using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// settings block holding the path of the editor program; only structure version 1 is known.
    /// </summary>
    [Serializable]
    public class AppEditorInfo : SettingsInfo
    {
        /// <summary>
        /// creates a new instance
        /// </summary>
        public AppEditorInfo() : base() { }

        /// <summary>
        /// creates a new instance
        /// </summary>
        /// <param name="node">the xml node to load data from</param>
        /// <param name="version">the version related to the xml node structure</param>
        public AppEditorInfo(XElement node, int version) : base(node, version) { }

        /// <summary>
        /// gets or sets the path of the editor program
        /// </summary>
        public string EditorPath { get; set; }

        /// <summary>
        /// loads information from an xml node
        /// </summary>
        /// <param name="node">the xml node</param>
        /// <param name="version">the version related to the xml node structure</param>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // cleared first so a missing or empty element leaves an empty string rather than a
            // value from earlier.
            this.EditorPath = string.Empty;
            switch (version)
            {
                case 1:
                    {
                        XElement xElement = node.Element(XName.Get("editorPath"));
                        if (xElement != null && !string.IsNullOrEmpty(xElement.Value))
                        {
                            this.EditorPath = xElement.Value;
                        }
                        return;
                    }
                default:
                    {
                        // any version other than 1 is rejected instead of being read with a
                        // guessed layout.
                        throw new InvalidArgumentException("version", string.Format("version {0} is not supported!", version));
                    }
            }
        }

        /// <summary>
        /// stores the information into an xml node
        /// </summary>
        /// <param name="version">the version related to the xml node structure</param>
        /// <returns>the resulting xml node</returns>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (version)
            {
                case 1:
                    {
                        // the path goes into a CDATA section so characters such as & or < need no
                        // escaping; a null path is saved as empty.
                        return new XElement(
                            XName.Get("editor"),
                            new XElement(XName.Get("editorPath"), new XCData(this.EditorPath ?? string.Empty)));
                    }
                default:
                    {
                        throw new InvalidArgumentException("version", string.Format("version {0} is not supported!", version));
                    }
            }
        }
    }
}
