/*
 * Holds PNG compression settings: a fixed Png format plus a mode. The mode is stored as a mode
 * attribute added to the element that the base compression class reads and writes.
 */
using System;
using System.Dynamic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class PngFileCompressionInfo : FileCompressionInfo
    {
        #region Const
        /// <summary>
        /// The palette modes use their palette size as their value, but the mode is saved by name,
        /// not by number.
        /// </summary>
        public enum Modes
        {
            WpfPng24 = 0,
            PngQuantPalette256 = 1,
            WpfPalette256 = 256,
            WpfPalette128 = 128,
            WpfPalette64 = 64,
            WpfPalette32 = 32,
            WpfPalette16 = 16
        }
        #endregion

        #region Init
        public PngFileCompressionInfo() { }
        public PngFileCompressionInfo(XElement node, int version) : base(node, version) { }
        #endregion

        /// <summary>
        /// The setter discards assignments, so Format always reports Png.
        /// </summary>
        public override FileFormats Format { get { return FileFormats.Png; } set { } }
        public PngFileCompressionInfo.Modes Mode { get; set; }

        public override string GetStatsData()
        {
            // For example, this gives "Type=Png; Mode=WpfPalette64".
            return string.Format("Type={0}; Mode={1}", this.Format, this.Mode);
        }
        #region Cloning & Serialization
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Default for a node without a mode attribute. A new instance that is never loaded has
            // Mode 0, WpfPng24, instead. It is set before the base load runs.
            this.Mode = Modes.PngQuantPalette256;
            base.LoadFromXmlNodeInternal(node, version);
            if (version == 1)
            {
                var attribute = node.Attribute(XName.Get("mode"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    this.Mode = attribute.Value.ConvertTo<Modes>();
                }
            }
            else
            {
                throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            var result = base.SaveToXmlNodeInternal(version);
            if (version == 1)
            {
                // The mode is appended to the element the base class built.
                result.Add(new XAttribute(XName.Get("mode"), ((Modes)this.Mode).ToString()));
                return result;
            }
            
            throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
        }
        #endregion
    }
}
