using System;
using System.Xml.Linq;
using Ixviro.Core;
namespace Ixviro.Cooltweak.Configuration {
    /// <summary>
    /// Represents ShellHandler info
    /// </summary>
    [Serializable]
    public class AppShellHandlerInfo : SettingsInfo
    {
        /// <summary>
        /// Maximum supported file selection count
        /// </summary>
        public uint MaxFileCount
        {
            get { return maxFileCount; }
            // Zero is clamped to 1, so the count can never be 0; any positive value, up to
            // uint.MaxValue, passes unchanged.
            set { maxFileCount = value > 0 ? value : 1; }
        }

        /// <summary>
        /// Unlimited by default for instances built in code; loading from XML replaces this with
        /// 1000 when the attribute is absent.
        /// </summary>
        private uint maxFileCount = uint.MaxValue;

        public string HandlerPath { get; set; }

        public Guid Id { get; set; }
        
        public AppShellHandlerInfo() : base() { }
        
        /// <summary>
		/// Initializes a new instance of the <see cref="AppShellHandlerInfo"/> class.
		/// </summary>
        /// <param name="node">The node.</param>
		/// <param name="version">The version.</param>
		public AppShellHandlerInfo(XElement node, int version) : base(node, version) { }

        /// <summary>
		/// Loads from XML node.
		/// </summary>
        /// <param name="node">The node.</param>
		/// <param name="version">The version.</param>
        /// <exception cref="Core.Exceptions.InvalidArgumentException"></exception>
		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
            HandlerPath = string.Empty;
            // Load default of 1000 applies whenever the attribute is missing or empty, so an XML
            // round trip never restores the uint.MaxValue default.
            MaxFileCount = 1000;

            if (version == 1)
            {
                // HandlerPath
                var handlerPathNode = node.Element(XName.Get(ApplicationInfoNodeNames.AppShellHandlerPathNodeName));
                if (handlerPathNode != null && !string.IsNullOrEmpty(handlerPathNode.Value))
                    HandlerPath = handlerPathNode.Value;
                
                // MaxFileCount
                var attrMaxFileCount = node.Attribute(XName.Get(ApplicationInfoNodeNames.AppShellHandlerMaxFileCountAttrName));
                if (attrMaxFileCount != null && !string.IsNullOrEmpty(attrMaxFileCount.Value))
                    MaxFileCount = attrMaxFileCount.Value.ConvertTo<uint>();

                // Id is read from the same attribute name the application node uses for its own
                // id; reset here first so a missing attribute gives Guid.Empty.
                Id = Guid.Empty;

                // Find the required attributes: id
                var attrId = node.Attribute(XName.Get(ApplicationInfoNodeNames.AppIdName));
                if (attrId != null && !string.IsNullOrEmpty(attrId.Value))
                    Id = new Guid(attrId.Value);
            }
            else throw new Core.Exceptions.InvalidArgumentException("version", string.Format("Unknown configuration version: {0}", version));
		}

        /// <summary>
		/// Saves to XML node.
		/// </summary>
        /// <param name="version"></param>
		/// <returns>
		/// The Xml node
		/// </returns>
		/// <exception cref="Core.Exceptions.InvalidArgumentException"></exception>
		protected override XElement SaveToXmlNodeInternal(int version)
		{
            // MaxFileCount is always written, so a saved file keeps its exact value, including
            // uint.MaxValue.
            if (version == 1)
                return new XElement(XName.Get(ApplicationInfoNodeNames.AppShellHandlerName),
                                    new XAttribute(XName.Get(ApplicationInfoNodeNames.AppIdName), Id),
                                    new XAttribute(XName.Get(ApplicationInfoNodeNames.AppShellHandlerMaxFileCountAttrName), MaxFileCount.ToString()),
                                    new XElement(XName.Get(ApplicationInfoNodeNames.AppShellHandlerPathNodeName), new XCData(HandlerPath ?? string.Empty)));
            else throw new Core.Exceptions.InvalidArgumentException("version", string.Format("Unknown configuration version: {0}", version));
		}
    }
}
