/*
 * Stores a rotation angle and a symmetry axis for an image step. They round-trip through a version
 * 1 GEOMETRY element with ANGLE and AXIS attributes. Loading resets both values first and then
 * takes each attribute only if it is present and parses; any other version throws in both
 * directions.
 */
using System;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Entities;
using Ixviro.Core.Namespaces;
using Ixviro.Media;
using Ixviro.Core.Extensions;
using System.Xml.Linq;
using Ixviro.Core.Processes;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class GeometryInfo : SettingsInfo
    {

        #region ENUMS
        public enum SymmetryAxis
        {
            None,
            X,
            Y,
            XY
        }
        #endregion


        #region CONSTRUCTORS
        public GeometryInfo()
        { }

        public GeometryInfo(XElement node, int version) : base(node, version) { }
        #endregion

        #region PROPERTIES

        public Double Angle
        {
            get;
            set;
        }
        public SymmetryAxis Axis
        {
            get;
            set;
        }


        #endregion

        #region METHODS
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // The float literal 0.0F widens to the double 0.0. Resetting here means a missing
            // attribute leaves Angle at 0 and Axis at None.
            this.Angle = 0.0F;
            this.Axis = SymmetryAxis.None;
            if (version == 1)
            {
                Double fValue = 0.0F;
                XAttribute axAttibute = node.Attribute(XName.Get("ANGLE"));
                // Parsing uses the invariant culture with NumberStyles.Float, so "12.5" gives 12.5
                // on any machine. "12,5" fails because thousands separators are not allowed,
                // leaving Angle at 0. No range is enforced, so 450 is kept as 450.
                if (axAttibute != null && !String.IsNullOrEmpty(axAttibute.Value) && Double.TryParse(axAttibute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fValue))
                {
                    this.Angle = fValue;
                }
                XAttribute axeAttibute = node.Attribute(XName.Get("AXIS"));
                if (axeAttibute != null && !String.IsNullOrEmpty(axeAttibute.Value))
                {
                    this.Axis = axeAttibute.Value.ConvertTo<SymmetryAxis>();
                }
            }
            else
                throw new InvalidArgumentException("Güncel versiyonunda olmayan bir geometri versiyonu", "XML Dosyası hatalı");
        }
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            if (version == 1)
            {
                // Writing with the invariant culture produces the dot-decimal text the load
                // parses, and Axis is written as its enum member name.
                XElement node = new XElement(XName.Get("GEOMETRY"), new XAttribute(XName.Get("ANGLE"), this.Angle.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                                             new XAttribute(XName.Get("AXIS"), this.Axis.ToString()));
                return node;
            }
            else
                throw new InvalidArgumentException("Üzgünüz :(", "Serialization-GeometryInfo_1 Şu anda Geçerli Faydalı Yük için serileştirilemiyor");
        }

        #endregion

    }
}
