/*
 * Holds a saved map place with coordinates, zoom, label, details and creation time, and converts
 * it to and from a version-1 XML element through the SettingsInfo load and save overrides. Any
 * other version throws InvalidArgumentException on both load and save. Loading tolerates missing
 * or malformed attributes by falling back to defaults. Equality considers only the coordinates.
 */
using Ixviro.Core.Exceptions;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class FavoritePlaceInfo : SettingsInfo, IEquatable<FavoritePlaceInfo>

    {
        /// <summary>
        /// Zoom used when the XML has no zoomLevel attribute or its value is not an integer.
        /// </summary>
        private const int DefaultZoomLevel = 10;
        private string label;
        /// <summary>
        /// With no label set, the getter builds one from the coordinates rounded to four decimals
        /// in invariant culture, so 51.50735 and -0.12776 show as 51.5074 and -0.1278; assigning
        /// null or empty restores this fallback.
        /// </summary>
        public string Label
        {
            get
            {
                return string.IsNullOrEmpty(label)
                           ? string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.FmtFavPlaceDefaultLabelCoords,
                                           Math.Round(Latitude, 4), Math.Round(Longitude, 4))
                           : label;
            }
            set { label = value; }
        }
        public string Details { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        private int zoomLevel = 10;
        public int ZoomLevel { get
        {
            return zoomLevel;
        }
            // Values are clamped into 0..20, so 25 becomes 20 and -3 becomes 0.
            set { zoomLevel = Math.Max(0, Math.Min(20,value)); } }
        public DateTime DateCreated { get; set; }

        #region Constructors

        /// <summary>
        /// Zoom is not assigned here, so it keeps its field default of 10.
        /// </summary>
        public FavoritePlaceInfo()
        {
            Label = null;
            Latitude = 0.0;
            Longitude = 0.0;
            Details = null;
            DateCreated = DateTime.Now;
        }

        public FavoritePlaceInfo(XElement node, int version)
            : base(node, version)
        {
        }

        #endregion Constructors

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            Label = null;
            if (version == 1)
            {
                var eName = node.Element(XName.Get("name"));
                var aName = node.Attribute(XName.Get("lat"));
                var aZoom = node.Attribute(XName.Get("lon"));
                Latitude = 0.0;
                Longitude = 0.0;
                // Parsing with NumberStyles.Any and invariant culture matches how
                // SaveToXmlNodeInternal writes the coordinates, so "51.5" reads the same under any
                // locale.
                if (aName != null && !string.IsNullOrEmpty(aName.Value))
                {
                    double val = 0.0;
                    if (double.TryParse(aName.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
                        Latitude = val;
                }
                if (aZoom != null && !string.IsNullOrEmpty(aZoom.Value))
                {
                    double val = 0.0;
                    if (double.TryParse(aZoom.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
                        Longitude = val;
                }
                var zoomLevel = DefaultZoomLevel;
                if (eName != null)
                    Label = eName.Value;

                // This attribute is parsed with the current culture, and assigning through
                // ZoomLevel clamps the result, so a stored "35" loads as 20.
                var temp = node.Attribute(XName.Get("zoomLevel"));
                if (temp != null)
                {
                    int val;
                    if (int.TryParse(temp.Value, out val))
                        zoomLevel = val;
                }
                ZoomLevel = zoomLevel;

                var eDetails = node.Element(XName.Get("details"));
                Details = null;
                if (eDetails != null)
                    Details = eDetails.Value;
                // The created attribute holds ticks; if it is absent, non-numeric, zero or
                // negative, DateCreated stays MinValue.
                DateCreated = DateTime.MinValue;
                temp = node.Attribute(XName.Get("created"));
                if (temp != null && !string.IsNullOrEmpty(temp.Value))
                {
                    long val = 0;
                    if (long.TryParse(temp.Value, out val))
                        if (val > 0)
                            DateCreated = new DateTime(val);
                }
                return;
            }
            throw new InvalidArgumentException("version", string.Format(Properties.Resources.FmtErrorUnsupportedSysVersion, version));
        }


        /// <summary>
        /// Label is read through its getter, so an unset label is written as the coordinate text
        /// and comes back as an explicit label on reload. The name and details are stored as CDATA,
        /// with null details written as an empty section.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                return new XElement(XName.Get(Properties.Resources.DataFavPlaceNodeName),
                               new XAttribute(XName.Get("lat"), Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                               new XAttribute(XName.Get("lon"), Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                               new XAttribute(XName.Get("zoomLevel"), ZoomLevel.ToString()),
                               new XAttribute(XName.Get("created"), DateCreated.Ticks.ToString()),
                               new XElement(XName.Get("name"), new XCData(Label ?? "")),
                               new XElement(XName.Get("details"), new XCData(Details ?? ""))
                               );
            }
            throw new InvalidArgumentException("version", string.Format(Properties.Resources.FmtUnsupportedSysVersion, version));
        }

        /// <summary>
        /// Label, zoom, details and creation date are ignored, and the coordinates must match
        /// exactly, so 51.5 and 51.50001 count as different places.
        /// </summary>
        public bool Equals(FavoritePlaceInfo other)
        {
            if (other == null) return false;
            if (Latitude != other.Latitude) return false;
            return Longitude == other.Longitude;
        }
    }
}
