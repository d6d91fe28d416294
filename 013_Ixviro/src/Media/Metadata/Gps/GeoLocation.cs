using System;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using Ixviro.Core.Extensions;

namespace Ixviro.Media.Metadata.Gps 
{
    /// <summary>
    /// Provides the ability to store and manipulate geographical locations.
    /// </summary>
    public partial class GeoLocation : IFormattable
    {
        #region Code-gen >>

        #region Regular Expressions

        /// <summary>
        /// These patterns are static, so all instances share them. They are compiled once, match
        /// case-insensitively and do not depend on the current culture.
        /// </summary>
        private static readonly Regex CoordinateRegex1 = new Regex(Module.ax<string>(3936227998), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex2 = new Regex(Module.ba<string>(3018008636), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex3 = new Regex(Module.ax<string>(1569730683), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex4 = new Regex(Module.ay<string>(1635763629), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex5 = new Regex(Module.ba<string>(3804859901), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex6 = new Regex(Module.ay<string>(1343212172), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex7 = new Regex(Module.ax<string>(499342287), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex8 = new Regex(Module.ay<string>(1748166583), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex9 = new Regex(Module.ba<string>(706129451), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex CoordinateRegex10 = new Regex(Module.ax<string>(1252691158), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        #endregion
        #endregion

        #region Private Fields
        /// <summary>
        /// Both axes are stored in arc-seconds, with 1 degree = 3600 and 1 minute = 60. The float
        /// keeps about 24 significant bits, so at 180 degrees (648000 arc-seconds) adjacent values
        /// are 1/16 of an arc-second apart.
        /// </summary>
        float latitudeSeconds;
        float longitudeSeconds;

        #endregion

        /// <summary>
        /// Gets the latitude position.
        /// </summary>
        protected float Latitude
        {
            get { return latitudeSeconds; }
            set { latitudeSeconds = value; }
        }

        /// <summary>
        /// Gets the longitude position.
        /// </summary>
        protected float Longitude
        {
            get { return longitudeSeconds; }
            set { longitudeSeconds = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLocation"/> class as state.
        /// </summary>
        public GeoLocation() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLocation"/> class with the provided <see cref="LongitudeLatitude"/>.
        /// </summary>
        /// <param name="lonlat"></param>
        public GeoLocation(LongitudeLatitude lonlat) { Set(lonlat); }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLocation"/> class with the provided <see cref="DegreesMinutes"/>.
        /// </summary>
        /// <param name="degmin"></param>
        public GeoLocation(DegreesMinutes degmin) { Set(degmin); }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLocation"/> class with the provided <see cref="DegreesMinutesSeconds"/>.
        /// </summary>
        /// <param name="dms"></param>
        public GeoLocation(DegreesMinutesSeconds dms) { Set(dms); }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLocation"/> class with the provided <see cref="Coordinate"/> pair.
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public GeoLocation(Coordinate latitude, Coordinate longitude) { Set(latitude, longitude);  }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLocation"/> class with the provided coordinates string.
        /// </summary>
        /// <param name="coordinates"></param>
        public GeoLocation(string coordinates) { Set(coordinates); }

        /// <summary>
        /// Sets the geo location.
        /// </summary>
        /// <param name="lonlat">The location.</param>
        public void Set(LongitudeLatitude lonlat)
        {
            Latitude = lonlat.Latitude * 3600;
            Longitude = lonlat.Longitude * 3600;
        }

        /// <summary>
        /// Returns -1 for negative degrees, including negative zero, and 1 otherwise.
        /// </summary>
        private static int DegreesSign(float degrees)
        {
            return degrees < 0 || (degrees == 0 && float.IsNegativeInfinity(1 / degrees)) ? -1 : 1;
        }

        /// <summary>
        /// Sets the geo location.
        /// </summary>
        /// <param name="degmin">The location.</param>
        public void Set(DegreesMinutes degmin)
        {
            // The sign comes only from the degrees. The minutes are added to the magnitude and are
            // expected to be non-negative. For example, -12 degrees 30 minutes gives -(12*3600 +
            // 30*60) = -45000 arc-seconds.
            Latitude = DegreesSign(degmin.LatitudeDegrees) * ((Math.Abs(degmin.LatitudeDegrees) * 3600) + (degmin.LatitudeMinutes * 60));
            Longitude = DegreesSign(degmin.LongitudeDegrees) * ((Math.Abs(degmin.LongitudeDegrees) * 3600) + (degmin.LongitudeMinutes * 60));
        }

        /// <summary>
        /// Sets the geo location.
        /// </summary>
        /// <param name="dms">The location.</param>
        public void Set(DegreesMinutesSeconds dms)
        {
            // This follows the same sign rule as the degrees-minutes overload, with the seconds
            // also added to the magnitude. For example, -12 degrees 30 minutes 5 seconds gives
            // -(43200 + 1800 + 5) = -45005.
            Latitude = DegreesSign(dms.LatitudeDegrees) * ((Math.Abs(dms.LatitudeDegrees) * 3600) + (dms.LatitudeMinutes * 60) + dms.LatitudeSeconds);
            Longitude = DegreesSign(dms.LongitudeDegrees) * ((Math.Abs(dms.LongitudeDegrees) * 3600) + (dms.LongitudeMinutes * 60) + dms.LongitudeSeconds);
        }

        /// <summary>
        /// Sets the geo location.
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public void Set(Coordinate latitude, Coordinate longitude)
        {
            float latDegrees = 0, longDegrees = 0;
            GeoLocation gl1 = null, gl2 = null;
            if (latitude != null)
            {
                if (longitude == null)
                {
                    return;
                }

                // The seconds are checked before the minutes, so a value with both is treated as
                // degrees-minutes-seconds. A value with neither is treated as plain degrees.
                string latitudeKind = null;
                if (latitude.Secondes.ToDouble() != 0)
                {
                    latitudeKind = Module.az<string>(676712436);
                }
                else if (latitude.Minutes.ToDouble() != 0)
                {
                    latitudeKind = Module.bb<string>(1025875176);
                }
                else
                {
                    latitudeKind = Module.ax<string>(2865575201);
                }

                string longitudeKind = null;
                if (longitude.Secondes.ToDouble() != 0)
                {
                    longitudeKind = Module.az<string>(676712436);
                }
                else if (longitude.Minutes.ToDouble() != 0)
                {
                    longitudeKind = Module.bb<string>(1025875176);
                }
                else
                {
                    longitudeKind = Module.ay<string>(4257992928);
                }

                // The sign is carried by the degrees alone, because the Set overloads multiply the
                // whole magnitude by the sign of the degrees.
                latDegrees = (float)latitude.Degrees.ToDouble() * (latitude.IsNegative ? -1 : 1);
                longDegrees = (float)longitude.Degrees.ToDouble() * (longitude.IsNegative ? -1 : 1);

                // When the two axes use different forms, no single structure can hold both. Each
                // axis is therefore converted through its own temporary location, and the two
                // results are joined into one decimal-degree pair.
                if (latitudeKind != longitudeKind)
                {
                    gl1 = new GeoLocation();
                    if (latitudeKind == Module.bb<string>(1444597406))
                    {
                        gl1.Set(new DegreesMinutesSeconds( //
                            latDegrees, //
                            (float)latitude.Minutes.ToDouble(), //
                            (float)latitude.Secondes.ToDouble(), //
                            0, //
                            0, //
                            0));
                    }
                    else if (latitudeKind == Module.ay<string>(2797037976))
                    {
                        gl1.Set(new DegreesMinutes( //
                            latDegrees, //
                            (float)latitude.Minutes.ToDouble(), //
                            0, //
                            0));
                    }
                    else
                    {
                        gl1.Set(LongitudeLatitude.FromDegrees( //
                            latDegrees, //
                            0));
                    }

                    gl2 = new GeoLocation();
                    if (longitudeKind == Module.ax<string>(614911731))
                    {
                        gl2.Set(new DegreesMinutesSeconds( //
                            0, //
                            0, //
                            0, //
                            longDegrees, //
                            (float)longitude.Minutes.ToDouble(), //
                            (float)longitude.Secondes.ToDouble()));
                    }
                    else if (longitudeKind == Module.az<string>(3700977262))
                    {
                        gl2.Set(new DegreesMinutes( //
                            0, //
                            0, //
                            longDegrees, //
                            (float)longitude.Minutes.ToDouble()));
                    }
                    else
                    {
                        gl2.Set(LongitudeLatitude.FromDegrees( //
                            0, //
                            longDegrees));
                    }

                    // The two halves go through decimal degrees and back, so each axis may pick up
                    // float rounding.
                    Set(new LongitudeLatitude( //
                        gl1.ToLongitudeLatitude().Latitude, //
                        gl2.ToLongitudeLatitude().Longitude));
                    return;
                }

                // From here on, both axes use the same form, so a single structure can set the
                // position in one step.
                if (latitudeKind == Module.ay<string>(1419889202))
                {
                    Set(new DegreesMinutesSeconds( //
                        latDegrees, //
                        (float)latitude.Minutes.ToDouble(), //
                        (float)latitude.Secondes.ToDouble(), //
                        longDegrees, //
                        (float)longitude.Minutes.ToDouble(), //
                        (float)longitude.Secondes.ToDouble()));
                    return;
                }

                if (latitudeKind == Module.bb<string>(1025875176))
                {
                    Set(new DegreesMinutes( //
                        latDegrees, //
                        (float)latitude.Minutes.ToDouble(), //
                        longDegrees, //
                        (float)longitude.Minutes.ToDouble()));
                    return;
                }

                Set(new LongitudeLatitude(latDegrees, longDegrees));
            }

        }

        /// <summary>
        /// Converts the value of the current <see cref="GeoLocation"/> object to a <see cref="LongitudeLatitude"/> structure.
        /// </summary>
        /// <returns></returns>
        public LongitudeLatitude ToLongitudeLatitude() { return new LongitudeLatitude(Latitude / 3600, Longitude / 3600); }

        /// <summary>
        /// Converts the value of the current <see cref="GeoLocation"/> object to a <see cref="DegreesMinutes"/> structure.
        /// </summary>
        /// <returns></returns>
        public DegreesMinutes ToDegreesMinutes()
        {
            var result = default(DegreesMinutes);
            result.LatitudeDegrees = (float)Math.Truncate(Latitude / 3600D);
            // The absolute values keep the minutes non-negative for negative positions. Otherwise
            // west and south values would come out with negative minutes.
            result.LatitudeMinutes = (float)(Math.Abs(Latitude) - Math.Abs(result.LatitudeDegrees * 3600D)) / 60F;
            result.LongitudeDegrees = (float)Math.Truncate(Longitude / 3600D);
            result.LongitudeMinutes = (float)(Math.Abs(Longitude) - Math.Abs(result.LongitudeDegrees * 3600D)) / 60F;
            return result;
        }

        /// <summary>
        /// Converts the value of the current <see cref="GeoLocation"/> object to a <see cref="DegreesMinutesSeconds"/> structure.
        /// </summary>
        /// <returns></returns>
        public DegreesMinutesSeconds ToDegreesMinutesSeconds()
        {
            var result = default(DegreesMinutesSeconds);
            result.LatitudeDegrees = (float)Math.Truncate(Latitude / 3600D);
            // This holds the arc-seconds left after the whole degrees are removed, not minutes.
            // For example, 1805.5 for the value above.
            var latitudeMinutes = Math.Abs(Latitude) - Math.Abs(result.LatitudeDegrees * 3600D);
            result.LatitudeMinutes = (float)Math.Truncate(latitudeMinutes / 60D);
            // The seconds are taken from the double remainder, before any float rounding of the
            // minutes can build up.
            result.LatitudeSeconds = (float)(latitudeMinutes - (result.LatitudeMinutes * 60D));
            result.LongitudeDegrees = (float)Math.Truncate(Longitude / 3600D);
            var longitudeMinutes = Math.Abs(Longitude) - Math.Abs(result.LongitudeDegrees * 3600D);
            result.LongitudeMinutes = (float)Math.Truncate(longitudeMinutes / 60D);
            result.LongitudeSeconds = (float)(longitudeMinutes - (result.LongitudeMinutes * 60D));
            return result;
        }

        /// <summary>
        /// Converts the value of the current <see cref="GeoLocation"/> object to its equivalent <see cref="string"/> representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString() { return ToString(null); }

        /// <summary>
        /// Converts the value of the current <see cref="GeoLocation"/> object to its equivalent <see cref="string"/> representation by using the specified format for its value.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string ToString(string format) { return ToString(format, null); }

        /// <summary>
        /// Converts the value of the current <see cref="GeoLocation"/> object to its equivalent <see cref="string"/> representation by using the specified format for its value.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            var sb = new StringBuilder();
            var info = NumberFormatInfo.InvariantInfo;
            bool latitudeOnly = false;
            bool longitudeOnly = false;

            // A format that contains the separator marker is split into parts. The first part
            // names the style, and the other parts can restrict the output to one axis.
            if (!string.IsNullOrEmpty(format) && format.Contains(Module.ay<string>(2211935062)))
            {
                var components = format.Split(new[] { Module.az<string>(3929626128) }, StringSplitOptions.RemoveEmptyEntries);
                // A format that begins with this marker has no style part, so the style falls back
                // to the final branch.
                if (format.StartsWith(Module.bb<string>(3741440794)))
                {
                    format = "";
                }
                else
                {
                    format = components[0];
                }

                foreach (var component in components)
                {
                    if (component == Module.bb<string>(3322718564))
                    {
                        latitudeOnly = true;
                    }
                    else if (component == Module.bb<string>(965873801))
                    {
                        longitudeOnly = true;
                    }
                }

                // Asking for both axes alone is treated as asking for both, so the result is never
                // empty.
                if (latitudeOnly && longitudeOnly)
                {
                    latitudeOnly = false;
                    longitudeOnly = false;
                }
            }

            // A null format is mapped to the empty string here, so the style comparisons below
            // never see null.
            var kind = format ?? "";

            if (kind == Module.ba<string>(2233861516))
            {
                // The hemisphere or sign marker is chosen from the sign of the stored value, and
                // only magnitudes are written. This keeps a minus sign from appearing twice.
                if (!longitudeOnly)
                {
                    sb.AppendFormat(info, Module.ax<string>(1285795941), Latitude >= 0 ? Module.az<string>(193676235) : Module.ay<string>(2211935062), Math.Abs(Latitude / 3600));
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.ax<string>(608634372), Longitude >= 0 ? Module.ay<string>(611215813) : Module.bb<string>(3741440794), Math.Abs(Longitude / 3600));
                }
            }
            else if (kind == Module.ax<string>(3942505357))
            {
                if (!longitudeOnly)
                {
                    sb.AppendFormat(info, Module.bb<string>(2533017725), Math.Abs(Latitude / 3600), Latitude > 0 ? Module.bb<string>(2008509093) : Module.ba<string>(3789639787));
                }
                // The separator is written only when both axes are written, so a single-axis
                // result has no trailing separator.
                if (!longitudeOnly && !latitudeOnly)
                {
                    sb.Append(Module.ba<string>(1100824761));
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.ba<string>(1118749020), Math.Abs(Longitude / 3600), Longitude > 0 ? Module.az<string>(1859620599) : Module.bb<string>(1649788238));
                }
            }
            else if (kind == Module.ba<string>(1438897816))
            {
                // Degrees-minutes styles take their sign from the stored value, because the
                // minutes are always non-negative and the truncated degrees can be zero.
                var dm = ToDegreesMinutes();
                if (!longitudeOnly)
                {
                    sb.AppendFormat(info, Module.ax<string>(640880161), Latitude >= 0 ? Module.ax<string>(1447024886) : Module.ba<string>(3031529361), Math.Abs(dm.LatitudeDegrees), dm.LatitudeMinutes);
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.az<string>(3675415108), Longitude >= 0 ? Module.ay<string>(611215813) : Module.az<string>(3929626128), Math.Abs(dm.LongitudeDegrees), dm.LongitudeMinutes);
                }
            }
            else if (kind == Module.bb<string>(2700764096))
            {
                var dm = ToDegreesMinutes();
                if (!longitudeOnly)
                {
                    sb.AppendFormat(info, Module.bb<string>(1013617422), Math.Abs(dm.LatitudeDegrees), dm.LatitudeMinutes, Latitude > 0 ? Module.ay<string>(4239744883) : Module.az<string>(2062883626));
                }
                if (!longitudeOnly && !latitudeOnly)
                {
                    sb.Append(Module.ax<string>(356945419));
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.ax<string>(1995203299), Math.Abs(dm.LongitudeDegrees), dm.LongitudeMinutes, Longitude > 0 ? Module.ax<string>(460224546) : Module.ay<string>(2079481730));
                }
            }
            else if (kind == Module.az<string>(2175711142))
            {
                if (!longitudeOnly)
                {
                    // This style writes signed decimal degrees directly, with no hemisphere
                    // marker.
                    sb.AppendFormat(info, Module.ba<string>(4143937712), Latitude / 3600);
                }
                if (!longitudeOnly && !latitudeOnly)
                {
                    sb.Append(Module.ay<string>(2633517002));
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.az<string>(2328555121), Longitude / 3600);
                }
            }
            else if (kind == Module.ay<string>(4148627740))
            {
                var dms = ToDegreesMinutesSeconds();
                if (!longitudeOnly)
                {
                    sb.AppendFormat(info, Module.az<string>(1947238591), Math.Abs(dms.LatitudeDegrees), dms.LatitudeMinutes, dms.LatitudeSeconds, Latitude > 0 ? Module.bb<string>(2008509093) : Module.ay<string>(702332956));
                }
                if (!longitudeOnly && !latitudeOnly)
                {
                    sb.Append(Module.bb<string>(1493012226));
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.ax<string>(1060075418), Math.Abs(dms.LongitudeDegrees), dms.LongitudeMinutes, dms.LongitudeSeconds, Longitude > 0 ? Module.ay<string>(1321926361) : Module.ay<string>(2079481730));
                }
            }
            else if (kind == Module.ba<string>(3831901351))
            {
                var dm = ToDegreesMinutes();
                if (!longitudeOnly)
                {
                    // This style writes the sign of the stored value on the degrees and adds no
                    // marker, because below one degree the degrees are a negative zero that formats as 0.
                    sb.AppendFormat(info, Module.ax<string>(1672745409), (Latitude < 0 ? "-" : "") + Math.Abs(dm.LatitudeDegrees).ToString(info), dm.LatitudeMinutes);
                }
                if (!longitudeOnly && !latitudeOnly)
                {
                    sb.Append(Module.ax<string>(356945419));
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.ba<string>(4141233567), (Longitude < 0 ? "-" : "") + Math.Abs(dm.LongitudeDegrees).ToString(info), dm.LongitudeMinutes);
                }
            }
            else if (kind == Module.az<string>(574992765))
            {
                var dms = ToDegreesMinutesSeconds();
                if (!longitudeOnly)
                {
                    sb.AppendFormat(info, Module.bb<string>(1216849660), Latitude >= 0 ? Module.ax<string>(1447024886) : Module.ax<string>(3233097999), Math.Abs(dms.LatitudeDegrees), dms.LatitudeMinutes, dms.LatitudeSeconds);
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.ba<string>(478451428), Longitude >= 0 ? Module.ax<string>(1447024886) : Module.ax<string>(3233097999), Math.Abs(dms.LongitudeDegrees), dms.LongitudeMinutes, dms.LongitudeSeconds);
                }
            }
            else
            {
                // This is the default style, used when the format is null, empty or unrecognised.
                // It writes degrees, minutes and seconds with a sign marker.
                var dms = ToDegreesMinutesSeconds();
                if (!longitudeOnly)
                {
                    sb.AppendFormat(info, Module.ba<string>(2225749081), Latitude >= 0 ? Module.bb<string>(2006550499) : Module.az<string>(3929626128), Math.Abs(dms.LatitudeDegrees), dms.LatitudeMinutes, dms.LatitudeSeconds);
                }
                if (!longitudeOnly && !latitudeOnly)
                {
                    sb.Append(Module.ax<string>(2981673447));
                }
                if (!latitudeOnly)
                {
                    sb.AppendFormat(info, Module.ay<string>(1928315086), Longitude >= 0 ? Module.ay<string>(611215813) : Module.bb<string>(3741440794), Math.Abs(dms.LongitudeDegrees), dms.LongitudeMinutes, dms.LongitudeSeconds);
                }
            }

            return sb.ToString();
        }

        #region Equals and Hashcode support.
        /// <summary>
        /// Provides the ability to test for equality.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var loc = obj as GeoLocation;
            if (loc != null && Latitude == loc.Latitude && Longitude == loc.Longitude) { return true;  }

            return false; 
        }

        /// <summary>
        /// Provides a unique hashcode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() { return (Latitude + Module.ba<string>(2876863253) + Longitude).GetHashCode(); }
        #endregion

        #region Structures

        /// <summary>
        /// Represents a longitude and latitude pair.
        /// </summary>
        public struct LongitudeLatitude
        {
            /// <summary>
            /// Indicates the latitude.
            /// </summary>
            public float Latitude;
            /// <summary>
            /// Indicates the longitude.
            /// </summary>
            public float Longitude;
            /// <summary>
            /// Initializes a new instance of the <see cref="LongitudeLatitude"/> structure with known values.
            /// </summary>
            public LongitudeLatitude(float latitude, float longitude) { Latitude = latitude; Longitude = longitude; }

            /// <summary>
            /// Constructs a <see cref="LongitudeLatitude"/> object from a set of coordinates.
            /// </summary>
            public static LongitudeLatitude FromDegrees(float latDegrees, float lonDegrees) { return new LongitudeLatitude(latDegrees, lonDegrees); }
        }

        /// <summary>
        /// Represents a longitude and latitude pair in degrees and minutes.
        /// </summary>
        public struct DegreesMinutes
        {
            /// <summary>
            /// Indicates the latitude degress.
            /// </summary>
            public float LatitudeDegrees;
            /// <summary>
            /// Indicates the latitude minutes.
            /// </summary>
            public float LatitudeMinutes;
            /// <summary>
            /// Indicates the longitude degress.
            /// </summary>
            public float LongitudeDegrees;
            /// <summary>
            /// Indicates the longitude minutes.
            /// </summary>
            public float LongitudeMinutes;

            /// <summary>
            /// Initializes a new instance of the <see cref="DegreesMinutes"/> structure with known values.
            /// </summary>
            public DegreesMinutes(float latitudeDegrees, float latitudeMinutes, float longitudeDegrees, float longitudeMinutes)
            {
                LatitudeDegrees = latitudeDegrees;
                LatitudeMinutes = latitudeMinutes;
                LongitudeDegrees = longitudeDegrees;
                LongitudeMinutes = longitudeMinutes;
            }
        }

        /// <summary>
        /// Represents a longitude and latitude pair in degrees, minutes and seconds.
        /// </summary>
        public struct DegreesMinutesSeconds
        {
            /// <summary>
            /// Indicates the latitude degress.
            /// </summary>
            public float LatitudeDegrees;
            /// <summary>
            /// Indicates the latitude minutes.
            /// </summary>
            public float LatitudeMinutes;
            /// <summary>
            /// Indicates the latitude seconds.
            /// </summary>
            public float LatitudeSeconds;
            /// <summary>
            /// Indicates the longitude degress.
            /// </summary>
            public float LongitudeDegrees;
            /// <summary>
            /// Indicates the longitude minutes.
            /// </summary>
            public float LongitudeMinutes;
            /// <summary>
            /// Indicates the longitude seconds.
            /// </summary>
            public float LongitudeSeconds;

            /// <summary>
            /// Initializes a new instance of the <see cref="DegreesMinutesSeconds"/> structure with known values.
            /// </summary>
            public DegreesMinutesSeconds(float latitudeDegrees, float latitudeMinutes, float latitudeSeconds, float longitudeDegrees, float longitudeMinutes, float longitudeSeconds)
            {
                LatitudeDegrees = latitudeDegrees;
                LatitudeMinutes = latitudeMinutes;
                LatitudeSeconds = latitudeSeconds;
                LongitudeDegrees = longitudeDegrees;
                LongitudeMinutes = longitudeMinutes;
                LongitudeSeconds = longitudeSeconds;
            }
        }

        /// <summary>
        /// Represents a Universal Transverse Mercator.
        /// </summary>
        public struct Utm
        {
            /// <summary>
            /// Indicates the letter of the coordinates.
            /// </summary>
            public char Letter;
            /// <summary>
            /// Indicates the x coordinate.
            /// </summary>
            public float X;
            /// <summary>
            /// Indicates the y coordinate.
            /// </summary>
            public float Y;

            /// <summary>
            /// Initializes a new instance of the <see cref="Utm"/> structure with known values.
            /// </summary>
            public Utm(char letter, float x, float y) { Letter = letter; X = x; Y = y; }
        }
        #endregion
    }
}
