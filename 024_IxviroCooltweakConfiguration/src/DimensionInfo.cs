/*
 * Describes a named measurement with an optional numeric value and a SizeUnits unit, and maps it
 * to and from a "Dimension" element with Name, Value and Unit attributes. Loading first sets
 * defaults (empty name, no value, Pixel) and replaces each one only when its attribute is present
 * and non-empty. A value that does not parse is left null instead of causing an exception. Numbers
 * are parsed and printed with the invariant culture, so a file reads the same whatever the
 * machine's locale, and only format version 1 is accepted.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using System.Globalization;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class DimensionInfo : SettingsInfo
    {
        #region Properties
        public String Name
        {
            [System.Diagnostics.DebuggerStepThrough]
            get; [System.Diagnostics.DebuggerStepThrough]
            set;
        }

        /// <summary>
        /// Null means no value was given or the text could not be parsed; it is saved as an empty
        /// attribute.
        /// </summary>
        public Double? Value
        {
            [System.Diagnostics.DebuggerStepThrough]
            get; [System.Diagnostics.DebuggerStepThrough]
            set;
        }

        public SizeUnits Unit
        {
            [System.Diagnostics.DebuggerStepThrough]
            get; [System.Diagnostics.DebuggerStepThrough]
            set;
        }
        #endregion

        #region Constructor
        [System.Diagnostics.DebuggerStepThrough]
        public DimensionInfo() { }

        [System.Diagnostics.DebuggerStepThrough]
        public DimensionInfo(XElement node, Int32 version) : base(node, version)
        {
        }
        #endregion

        #region Protected Methods
        [System.Diagnostics.DebuggerStepThrough]
        protected override void LoadFromXmlNodeInternal(XElement    node,
                                                        Int32       version)
        {
            // Defaults are applied before parsing, so absent attributes give an empty name, a null
            // value and Pixel.
            Name    = string.Empty;
            Value   = null;
            Unit    = SizeUnits.Pixel;

            switch (version)
            {
                case 1:
                {
                    XAttribute attrName = node.Attribute(XName.Get("Name"));
                    if (attrName != null &&
                        !String.IsNullOrEmpty(attrName.Value))
                    {   Name    = attrName.Value;
                    }

                    Double val;
                    XAttribute attrValue = node.Attribute(XName.Get("Value"));
                    // NumberStyles.Number allows a sign, a decimal point and thousands separators
                    // but no exponent: "12.5" gives 12.5, "1,250.5" gives 1250.5, and "1e3" fails,
                    // so Value stays null.
                    if (attrValue != null &&
                        !String.IsNullOrEmpty(attrValue.Value) &&
                        Double.TryParse(
                                attrValue.Value,
                                NumberStyles.Number,
                                CultureInfo.InvariantCulture,
                                out val))
                    {   Value   = val;
                    }

                    XAttribute attrUnit = node.Attribute(XName.Get("Unit"));
                    if (attrUnit != null &&
                        !String.IsNullOrEmpty(attrUnit.Value))
                    {   Unit    = attrUnit.Value.ConvertTo(SizeUnits.Pixel);
                    }

                    break;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            switch (version)
            {
                case 1:
                {
                    // Value is written with the invariant culture, so 12.5 becomes "12.5" on any
                    // locale; a null Value becomes an empty attribute, which load reads back as
                    // null.
                    XElement node = new XElement(
                                            XName.Get("Dimension"),
                                            new XAttribute(XName.Get("Name"),     Name),
                                            new XAttribute(XName.Get("Value"),    Value != null ? Value.Value.ToString(CultureInfo.InvariantCulture) : ""),
                                            new XAttribute(XName.Get("Unit"),     Unit.ToString()));

                    return node;
                }

                default:
                {
                    throw new InvalidArgumentException(
                                    "version",
                                    $"Unknown version specified '{version}'");
                }
            }
        }
        #endregion
    }
}
