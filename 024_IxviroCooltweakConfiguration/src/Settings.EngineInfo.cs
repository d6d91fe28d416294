using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// settings block holding the path of the engine program, plus the packing of its startup
    /// arguments into one string.
    /// </summary>
    [Serializable]
    public class AppEngineInfo : SettingsInfo
    {
        /// <summary>
        /// engine command line switches
        /// </summary>
        public enum EngineArguments
        {
            /// <summary>
            /// command id
            /// </summary>
            CommandId = 0,

            /// <summary>
            /// action file
            /// </summary>
            ActionFile,
        }
    
        /// <summary>
        /// creates a new instance
        /// </summary>
        public AppEngineInfo() : base() { }

        /// <summary>
        /// creates a new instance
        /// </summary>
        /// <param name="node">the xml node to load data from</param>
        /// <param name="version">the version related to the xml node structure</param>
        public AppEngineInfo(XElement node, int version) : base(node, version) { }

        /// <summary>
        /// gets or sets the path of the engine program
        /// </summary>
        public string EnginePath { get; set; }

        /// <summary>
        /// loads information from an xml node
        /// </summary>
        /// <param name="node">the xml node</param>
        /// <param name="version">the version related to the xml node structure</param>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            this.EnginePath = string.Empty;
            switch (version)
            {
                case 1:
                    {
                        // the engine path is read from an element named "editorPath", matching the
                        // name used when saving below.
                        XElement xElement = node.Element(XName.Get("editorPath"));
                        if (xElement != null && !string.IsNullOrEmpty(xElement.Value))
                        {
                            this.EnginePath = xElement.Value;
                        }
                        return;
                    }
                default:
                    {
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
                        // stored under "engine" with the same inner element name as the editor
                        // block, so both blocks share one shape.
                        return new XElement(
                            XName.Get("engine"),
                            new XElement(XName.Get("editorPath"), new XCData(this.EnginePath ?? string.Empty)));
                    }
                default:
                    {
                        throw new InvalidArgumentException("version", string.Format("version {0} is not supported!", version));
                    }
            }
        }

        /// <summary>
        /// serializes the arguments for engine startup
        /// </summary>
        /// <param name="arguments">the arguments</param>
        /// <returns>string</returns>
        public static string SerializeArguments(IDictionary<EngineArguments, string> arguments)
        {
            // get all the arguments
            string result = null;
            // null or empty input gives null, not an empty string.
            if (arguments == null || arguments.Count == 0)
            {
                return result;
            }
            IList<string> pairs = new List<string>();
            foreach (var argument in arguments)
            {
                // values are URL-encoded so "|" and "=" inside them cannot break the format; the
                // key is the enum name. Example: CommandId with "a|b" becomes "CommandId=a%7cb".
                pairs.Add(string.Format("{0}={1}", argument.Key, System.Web.HttpUtility.UrlEncode(argument.Value)));
            }
            return string.Join("|", pairs.ToArray());
        }

        /// <summary>
        /// deserializes the arguments from string 
        /// </summary>
        /// <param name="arguments">the serialized arguments</param>
        /// <returns>the arguments</returns>
        public static IDictionary<EngineArguments, string> DeserializeArguments(string arguments)
        {
            // never returns null; empty input yields an empty dictionary.
            IDictionary<EngineArguments, string> result = new Dictionary<EngineArguments, string>();
            if (string.IsNullOrEmpty(arguments))
            {
                return result;
            }
            // split the arguments
            string[] pairs = arguments.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pair in pairs)
            {
                try
                {
                    // a pair without exactly two non-empty parts, such as "CommandId=" or "a=b=c",
                    // is skipped.
                    string[] pairParts = pair.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (pairParts.Length != 2 || string.IsNullOrEmpty(pairParts[0]))
                    {
                        continue;
                    }
                    // an unknown key or a key seen twice throws, and the catch below drops just
                    // that pair so the rest still load.
                    result.Add(
                        pairParts[0].ConvertTo<EngineArguments>(), 
                        System.Web.HttpUtility.UrlDecode(pairParts[1]));
                }
                catch { }
            }
            return result;
        }
    }
}
