namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Linq;

    using System.Xml.Linq;

    using Ixviro.Core.Exceptions;

    /// <summary>
    /// The app editor info.
    /// </summary>
    [Serializable]
    public class AppEditorInfo : SettingsInfo
    {
        /// <summary>
        /// Gets or sets the editor path.
        /// </summary>
        public string EditorPath { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppEditorInfo"/> class.
        /// </summary>
        public AppEditorInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppEditorInfo"/> class.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="version">
        /// The version.
        /// </param>
        public AppEditorInfo(XElement node, int version)
            : base(node, version)
        {
        }

        /// <summary>
        /// The load from xml node internal.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <exception cref="InvalidArgumentException">
        /// Wrong argument.
        /// </exception>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // sets the empty program path.
            this.EditorPath = string.Empty;

            // checks the version.
            if (version == 1)
            {
                // Version 1 reads the path from the "editorpath" child. A missing or empty element
                // leaves EditorPath as the empty string set above, so it is never null after
                // loading.
                var editorPath = node.Element(XName.Get("editorpath"));
                if (editorPath != null && !string.IsNullOrEmpty(editorPath.Value))
                {
                    this.EditorPath = editorPath.Value;
                }

                // returns to caller.
                return;
            }

            // Every version other than 1 is rejected, including versions that ActionSettings
            // itself would accept. Adding a new version means extending both this method and
            // SaveToXmlNodeInternal.
            throw new InvalidArgumentException("version", string.Format("The given version {0} is not known.", version));
        }

        /// <summary>
        /// The save to xml node internal.
        /// </summary>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        /// <exception cref="InvalidArgumentException">
        /// Wrong argument.
        /// </exception>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            // The path is written inside CDATA, so characters such as '&' or '<' in it need no
            // escaping. A null path is stored as an empty value, which loads back as the empty
            // string.
            if (version == 1)
            {
                // sets the return type.
                return new XElement(XName.Get("editorinfo"), new XElement(XName.Get("editorpath"), new XCData(this.EditorPath ?? string.Empty)));
            }

            // Saving is refused for unknown versions so the service never writes a layout it
            // cannot read back.
            throw new InvalidArgumentException("version", string.Format("The given version {0} is not known.", version));
        }
    }
}
