/*
 * Holds a size unit and a DPI value and stores them as attributes of a Resolution element in
 * format version 1. Loading first sets Pixel and the WPF working DPI as defaults, so an absent or
 * empty attribute keeps its default. Any other version throws, whether loading or saving.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Medias.Tools;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class UnitResolutionInfo : SettingsInfo
    {
        public UnitResolutionInfo() { }

        public UnitResolutionInfo(XElement node, int version) : base(node, version) { }

        public SizeUnits Unit { get; set; }
        public int Dpi { get; set; }

        /// <summary>
        /// Defaults are assigned before the version test, so an unsupported version still leaves
        /// Pixel and the working DPI in place when the exception is thrown.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            Unit = SizeUnits.Pixel;
            Dpi = WpfBitmapTools.WpfWorkingDPI;

            if (version == 1)
            {
                XAttribute unitNode = node.Attribute(XName.Get("Unit"));
                if (unitNode != null && !string.IsNullOrEmpty(unitNode.Value))
                    Unit = ConvertionExtensions.ConvertTo<SizeUnits>(unitNode.Value);

                XAttribute dpiNode = node.Attribute(XName.Get("Dpi"));
                if (dpiNode != null && !string.IsNullOrEmpty(dpiNode.Value))
                    Dpi = ConvertionExtensions.ConvertTo<int>(dpiNode.Value);
                return;
            }
            throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format(Configuration.InvalidVersionFormat, version));
        }

        /// <summary>
        /// Unit is written by enum name and Dpi as a decimal string; on load both are converted
        /// back with ConvertTo.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                XElement nd = new XElement(XName.Get("Resolution"),
                    new XAttribute(XName.Get("Unit"), Unit.ToString()),
                    new XAttribute(XName.Get("Dpi"), Dpi.ToString()));
                return nd;
            }
            throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format(Configuration.InvalidVersionFormat, version));
        }
    }
}
