/*
 * Describes where a step's output is moved: the Target choice, a directory path kept as the
 * element's text, and whether a new window is opened. Version 1 XML uses a MOVEOUTPUT element with
 * TARGET and ISNEWWINDOW attributes and the path in CDATA. Any other version throws when loading
 * or saving. IsValidPath checks a path through DirectoryPathInfo.
 */
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Extensions;
using System;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable()]
    public class MoveOutputRule : SettingsInfo
    {
        #region ENUMS
        public enum MoveTargets
        {
            Original,
            New
        }
        #endregion
        #region METHODS

        public MoveOutputRule()
        {
        }
        public MoveOutputRule(XElement node, int version) : base(node, version) { }

        public MoveOutputRule.MoveTargets Target
        {
            get;
            set;
        }
        public string DirectoryPath
        {
            get;
            set;
        }
        public Boolean IsNewWindowOpened
        {
            get;
            set;
        }
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // Target and DirectoryPath are reset here, but IsNewWindowOpened is not. When
            // ISNEWWINDOW is absent, that flag keeps the value it held before the load.
            this.Target = MoveTargets.Original;
            this.DirectoryPath = string.Empty;
            if (version == 1)
            {
                XAttribute targetNode = node.Attribute(XName.Get("TARGET"));
                if (targetNode != null && !string.IsNullOrEmpty(targetNode.Value))
                {
                    this.Target = targetNode.Value.ConvertTo<MoveTargets>();
                }
                // XElement.Value joins all descendant text, so the CDATA written by the save comes
                // back as the plain path.
                this.DirectoryPath = node.Value;
                XAttribute inNewWindowAttribute = node.Attribute(XName.Get("ISNEWWINDOW"));
                if (inNewWindowAttribute != null && !String.IsNullOrEmpty(inNewWindowAttribute.Value))
                {
                    this.IsNewWindowOpened = inNewWindowAttribute.Value.ConvertTo<Boolean>();
                }
            }
            else
                throw new InvalidArgumentException("Güncel versiyonunda olmayan bir MOVE OUTPUT versiyonu", "XML Dosyası hatalı");
        }
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            if (version == 1)
            {
                // Boolean.ToString writes "True" or "False" with a capital letter, and the load
                // reads that text back through ConvertTo<Boolean>.
                XElement node = new XElement(XName.Get("MOVEOUTPUT"),
                    new XAttribute(XName.Get("TARGET"), this.Target.ToString()),
                    new XAttribute(XName.Get("ISNEWWINDOW"), this.IsNewWindowOpened.ToString()),
                    new XCData(
                        this.DirectoryPath ?? string.Empty));
                return node;
            }
            else
                throw new InvalidArgumentException("Üzgünüz :(", "Serialization-MoveRulesOperationInfo_1 Şu anda Geçerli Faydalı Yük için serileştirilemiyor");
        }
        /// <summary>
        /// Returns true whenever DirectoryPathInfo.GetFromPath gives a non-null result; which paths
        /// qualify is decided entirely by that method.
        /// </summary>
        public static Boolean IsValidPath(string path)
        {
            var dpi = DirectoryPathInfo.GetFromPath(path);
            return dpi != null;
        }
        #endregion

    }
}
