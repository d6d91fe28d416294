namespace Ixviro.Cooltweak.Configuration
{
    #region Requirements
    using System;
    using System.Xml.Linq;
    using Ixviro.Core;
    using Ixviro.Core.Exceptions;
    using System.Globalization;
    #endregion

    /// <summary>
    /// Represents a object dimension and placement infos.
    /// </summary>
    [Serializable()]
    public class DimensionInfo : SettingsInfo
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name of the component.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the value of the dimension.
        /// </summary>
        /// <value>The value.</value>
        public double? Value { get; set; }
        /// <summary>
        /// Gets or sets the size unit of the dimension.
        /// </summary>
        /// <value>The unit.</value>
        public SizeUnits Unit { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionInfo"/> class.
        /// </summary>
        public DimensionInfo()
        {
        }

        public DimensionInfo(XElement node, int version)
            : base(node, version)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionInfo"/> class.
        /// </summary>
        /// <param name="name">The name of the dimension.</param>
        /// <param name="value">The value of the dimension.</param>
        /// <param name="unit">The unit of the dimension size.</param>
        public DimensionInfo(string name, double? value, SizeUnits unit)
        {
            this.Name = name;
            this.Value = value;
            this.Unit = unit;
        }
        #endregion

        /// <summary>
        /// Defaults are set first so attributes that are missing or unreadable end as empty name,
        /// null value and Pixel unit.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            this.Name = string.Empty;
            this.Value = null;
            this.Unit = SizeUnits.Pixel;

            if (version == 1)
            {
                XAttribute xmlname = node.Attribute(XName.Get("name"));
                if (xmlname != null)
                {
                    this.Name = xmlname.Value;
                }

                XAttribute valueAttr = node.Attribute(XName.Get("value"));
                if (valueAttr != null)
                {
                    double value = 0;
                    // Invariant culture keeps "1.5" meaning one and a half whatever the machine's
                    // culture; text that does not parse leaves Value null instead of throwing.
                    if (!string.IsNullOrEmpty(valueAttr.Value) && double.TryParse(valueAttr.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    {
                        this.Value = value;
                    }
                }

                XAttribute sizeAttr = node.Attribute(XName.Get("size"));
                if (sizeAttr != null && !string.IsNullOrEmpty(sizeAttr.Value))
                {
                    // The unit text is converted with Pixel passed as the fallback.
                    this.Unit = sizeAttr.Value.ConvertTo(SizeUnits.Pixel);
                }
            }
            else
            {
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("node", string.Format("Xml element is invalid for the version {0}.", version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
                return new XElement(XName.Get("dim"),
                                    new XAttribute(XName.Get("name"), this.Name),
                                    new XAttribute(XName.Get("value"), this.Value == null ? "" : ((double)this.Value).ToString(CultureInfo.InvariantCulture)),
                                    new XAttribute(XName.Get("size"), this.Unit.ToString()));
            else
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("version", string.Format("\"version\" must be \"{0}\" for \"DimensionInfo\".", version));
        }
    }
}
