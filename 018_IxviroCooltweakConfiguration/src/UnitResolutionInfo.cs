/*
 * Reads and writes a unit-and-resolution setting as XML attributes, through overrides of the
 * SettingsInfo load and save hooks. Loading falls back to pixels and the WPF working DPI when
 * attributes are missing. Saving supports only version 1 and always writes both attributes.
 */
using System;
using System.Xml.Linq;

using Ixviro.Core.Exceptions;
using Ixviro.Medias.Tools;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;


namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class UnitResolutionInfo : SettingsInfo
    {
        public SizeUnits  Unit { get; set; }

        public Int32      Dpi { get; set; }

        public UnitResolutionInfo()
            : base()
        {
        }

        public UnitResolutionInfo(XElement node, Int32 version)
            : base(node, version)
        {
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Pixel is the default kept when the Unit attribute is absent or empty; it is set
            // before the version check, so it stays assigned even if that check throws.
            this.Unit = SizeUnits.Pixel;

            XAttribute unit = node.Attribute(XName.Get("Unit"));
            XAttribute dpi  = node.Attribute(XName.Get("DPI" ));

            if ((unit == null) || (string.IsNullOrEmpty(unit.Value)))
            {
                // A missing unit is accepted only for version 1; any other version throws.
                if (version == 1)
                { this.Dpi = WpfBitmapTools.WpfWorkingDPI; }
                else
                { throw new InvalidArgumentException("version", String.Format("Version {0} incorrecte.", version)); }
            }
            else
            {
                this.Unit = unit.Value.ConvertTo<SizeUnits>();

                // DPI is read only when a unit is present; a missing or empty value falls back to
                // the WPF working DPI.
                if ((dpi == null) || (string.IsNullOrEmpty(dpi.Value)))
                { this.Dpi = WpfBitmapTools.WpfWorkingDPI; }
                else
                { this.Dpi = dpi.Value.ConvertTo<Int32>(); }
            }
        }

        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            if (version == 1)
            { return new XElement(XName.Get("Unit"), new XAttribute(XName.Get("Unit"), this.Unit.ToString()), new XAttribute(XName.Get("DPI"), this.Dpi.ToString())); }
            throw new InvalidArgumentException("version", string.Format("Version {0} incorrecte.", version));
        }
    }
}
