namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    using Ixviro.Core;
    using Ixviro.Core.Exceptions;

    #region Class : GeometryInfo

    /// <summary>
    /// Geometrik dönüşüm uygulamalarında aldıkları girdiyi tanımlar.
    /// </summary>
    [Serializable]
    public class GeometryInfo : SettingsInfo
    {
        /// <summary>
        /// Objeye uygulanacak açı.
        /// </summary>
        public Double Angle { get; set; }

        /// <summary>
        /// Objeye uygulanacak simetri özelliği.
        /// </summary>
        public SymmetryAxis Axis { get; set; }

        /// <summary>
        /// Yeni bir nesne oluşturur.
        /// </summary>
        public GeometryInfo()
            : base()
        { }

        /// <summary>
        /// Yeni bir nesne oluşturur.
        /// </summary>
        /// <param name="node">Nesnenin oluşturulacağı XML verisini taşır.</param>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        public GeometryInfo(XElement node, Int32 version)
            : base(node, version)
        { }

        /// <summary>
        /// Nesne özelliklerini, belirtilen şablona göre XML verisinden oluşturur.
        /// </summary>
        /// <param name="node">Nesnenin oluşturulacağı XML verisini taşır.</param>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // Reset before parsing so absent or unreadable attributes give zero angle and no axis.
            Angle = 0.0;
            Axis = SymmetryAxis.None;

            #region [ Version : 1 ]

            if (version == 1)
            {
                var angle = 0.0;
                var angleAttr = node.Attribute(XName.Get("Angle"));
                
                // Parsed with the invariant culture so the decimal separator does not depend on
                // the machine's locale; text that fails to parse leaves the angle at zero instead
                // of throwing.
                if (angleAttr != null && String.IsNullOrEmpty(angleAttr.Value) == false
                    && double.TryParse(angleAttr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out angle))
                {
                    Angle = angle;
                }

                var axisAttr = node.Attribute(XName.Get("Axis"));

                if (axisAttr != null && String.IsNullOrEmpty(axisAttr.Value) == false)
                {
                    // Unlike the angle, an axis value that does not convert is handed to ConvertTo
                    // as is, without a fallback here.
                    Axis = axisAttr.Value.ConvertTo<SymmetryAxis>();
                }

                return;
            }

            #endregion

            // Only version 1 is understood; other versions are rejected.
            throw new InvalidArgumentException(
                @"node", string.Format(
                             Properties.Resources.Configuration_InvalidInfoFormatVersion,
                             version));
        }

        /// <summary>
        /// Nesne özelliklerini, belirtilen şablona göre XML verisine çevirir.
        /// </summary>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        /// <returns>Nesne özelliklerini XML formatında barındırır.</returns>
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            #region [ Version : 1 ]

            if (version == 1)
            {
                // The angle is written with the invariant culture so that load reads it back the
                // same on every locale, e.g. 12.5 stays "12.5" and never becomes "12,5".
                return new XElement(
                    XName.Get("Info"), new XAttribute(XName.Get("Angle"), Angle.ToString(CultureInfo.InvariantCulture)), new XAttribute(XName.Get("Axis"), Axis.ToString()));
            }

            #endregion

            throw new InvalidArgumentException(
                @"version", string.Format(
                                Properties.Resources.Configuration_InvalidInfoFormatVersion,
                                version));
        }

        #region [ Enums ]

        #region Enum : SymmetryAxis

        /// <summary>
        /// Geometrik dönüşüm kurallarında objeye uygulanacak simetri ekseni.
        /// </summary>
        public enum SymmetryAxis
        {
            /// <summary>
            /// Simetri eklenmemiş.
            /// </summary>
            None,

            /// <summary>
            /// X ekseninde iki yönlü simetri.
            /// </summary>
            X,

            /// <summary>
            /// Y ekseninde iki yönlü simetri.
            /// </summary>
            Y,

            /// <summary>
            /// XY eksenlerinde dört yönlü simetri.
            /// </summary>
            XY,
        } 

        #endregion 

        #endregion
    }

    #endregion
}
