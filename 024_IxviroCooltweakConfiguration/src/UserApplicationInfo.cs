/*
 * Stores the last-use dates of the engine and the editor as optional values in an Application
 * element for format version 1. Each date is saved as a tick count. A missing date is saved as an
 * empty attribute, which the loader turns back into null. Both properties are cleared before
 * reading, so absent attributes leave them null, and any other version throws.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Kullanıcı Uygulama (Araçlarımız başta olmak üzere) ayarları için kullanılacak veri modeli     
    /// </summary>
    [Serializable]
    public class UserApplicationInfo : SettingsInfo
    {
        public UserApplicationInfo() { }

        public UserApplicationInfo(XElement node, int version) : base(node, version) { }

        /// <summary>
        /// Uygulama: Engine: Son kullanım tarihi 
        /// </summary>
        public DateTime? EngineLastUseDate { get; set; }

        /// <summary>
        /// Uygulama: Editör: Son kullanım tarihi 
        /// </summary>
        public DateTime? EditorLastUseDate { get; set; }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            EngineLastUseDate = null;
            EditorLastUseDate = null;

            if (version == 1)
            {
                XAttribute enatr = node.Attribute(XName.Get("EngineLastUseDate"));
                if (enatr != null && !string.IsNullOrEmpty(enatr.Value))
                {
                    // long.Parse throws FormatException on a non-numeric value. The rebuilt
                    // DateTime has Unspecified kind, so a local or UTC meaning is not preserved
                    // across a save and load; the editor date below behaves the same way.
                    EngineLastUseDate = new DateTime(long.Parse(enatr.Value));
                }

                XAttribute editoratr = node.Attribute(XName.Get("EditorLastUseDate"));
                if (editoratr != null && !string.IsNullOrEmpty(editoratr.Value))
                {
                    EditorLastUseDate = new DateTime(long.Parse(editoratr.Value));
                }
                return;
            }
            throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format(Configuration.InvalidVersionFormat, version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // Both attributes are always written, even when empty, so the element has the same
                // shape whether or not the dates are known.
                XElement nd = new XElement(XName.Get("Application"),
                    new XAttribute(XName.Get("EngineLastUseDate"), EngineLastUseDate.HasValue ? EngineLastUseDate.Value.Ticks.ToString() : string.Empty),
                    new XAttribute(XName.Get("EditorLastUseDate"), EditorLastUseDate.HasValue ? EditorLastUseDate.Value.Ticks.ToString() : string.Empty)
                    );

                return nd;
            }
            throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format(Configuration.InvalidVersionFormat, version));
        }
    }
}
