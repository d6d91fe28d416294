/*
 * Holds one position as a latitude and a longitude in arc-seconds, and converts it between
 * structures, strings and several text layouts. Every input path ends in one of the three
 * structure-based Set overloads. They multiply degrees by 3600, minutes by 60 and add seconds,
 * taking the sign from the degrees alone. Set(Coordinate) and the ISO 6709 branch of Set(string)
 * can handle latitude and longitude in different layouts. They do this by filling separate scratch
 * instances, reading each back as decimal degrees and combining the two. ToDegreesMinutes and
 * ToDegreesMinutesSeconds split the stored seconds back into parts, and ToString formats those
 * parts according to a named format. Equals and GetHashCode depend only on the two stored floats.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

#endregion

// ReSharper disable CheckNamespace
namespace Ixviro.Media.Metadata.Gps
{
    /// <summary>
    /// Represents a geographical location.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Values are converted to Seconds internally. This has been chosen to
    /// match the highest common output format, which is deg/min/sec.
    /// </para>
    /// <para>
    /// Aspects, ie. South/West are represented by negative values.
    /// </para>
    /// </remarks>
    public class GeoLocation : IFormattable
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="GeoLocation" /> instance.
        /// </summary>
        public GeoLocation()
        {
        }

        /// <summary>
        /// Creates a new <see cref="GeoLocation" /> instance.
        /// </summary>
        /// <param name="lonlat">A <see cref="LongitudeLatitude" /> structure.</param>
        public GeoLocation(LongitudeLatitude lonlat)
        {
            // Decimal degrees are scaled straight to seconds, so a latitude of 46.5 is stored as
            // 167400.
            Set(lonlat);
        }

        /// <summary>
        /// Creates a new <see cref="GeoLocation" /> instance.
        /// </summary>
        /// <param name="degmin">A <see cref="DegreesMinutes" /> structure.</param>
        public GeoLocation(DegreesMinutes degmin)
        {
            // The sign of each degrees field applies to the whole value, so -25 degrees 14.8675
            // minutes becomes -(90000 + 892.05) = -90892.05 seconds.
            Set(degmin);
        }

        /// <summary>
        /// Creates a new <see cref="GeoLocation" /> instance.
        /// </summary>
        /// <param name="dms">A <see cref="DegreesMinutesSeconds" /> structure.</param>
        public GeoLocation(DegreesMinutesSeconds dms)
        {
            // The seconds are added after the degrees and minutes are scaled, and the sign of the
            // degrees is then applied to the whole sum.
            Set(dms);
        }

        /// <summary>
        /// Creates a new <see cref="GeoLocation" /> instance.
        /// </summary>
        /// <param name="latitude">The Latitude.</param>
        /// <param name="longitude">The Longitude.</param>
        public GeoLocation(Coordinate latitude, Coordinate longitude)
        {
            // If either argument is null, Set returns without assigning, so this instance keeps
            // its default of zero for both values.
            Set(latitude, longitude);
        }

        /// <summary>
        /// Creates a new <see cref="GeoLocation" /> instance.
        /// </summary>
        /// <param name="coordinates">A coordinates strings set as an ISO combined string; e.g. +37.1234+122.1234/</param>
        public GeoLocation(string coordinates)
        {
            // The bool result of Set is discarded here. When no pattern accepts the string, no
            // value is assigned, and the instance reads as 0,0, the same as a real position at
            // that point.
            Set(coordinates);
        }

        #endregion

        #region Members

        /// <summary>
        /// Accepts a decimal latitude with an optional leading plus, then one sign character, a
        /// decimal longitude, another sign character, and a closing slash. The parsing branch reads
        /// only the two number groups.
        /// </summary>
        private static readonly Regex _longitudeLatitudeRegex =
            new Regex(
                @"^(?<latitude>\+?\d*(\.\d*)?)(?<lat>[-+])(?<longitude>\d*(\.\d*)?)(?<lon>[-+])/$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Decimal degrees for both axes. Each may have a degree sign, a minute-like mark
        /// (apostrophe, curly quotes, prime or backslash-apostrophe) and a hemisphere letter.
        /// Nearly every part is optional. The (?!\.) lookaheads stop the mark group from starting
        /// at a dot. This is the only difference from _degreesMinutesRegex.
        /// </summary>
        private static readonly Regex _degreesMinutesRegexDec =
            new Regex(
                @"^(?<latitude>-?\d*(\.\d*)?)°?\s*(?!\.)(?<latspecialchar>(?:(\'|‘|’|′|\\')))?\s*(?<latneg>[NS]?|[N-S]?)\s*?(?<longitude>-?\d*(\.\d*)?)°?\s*(?!\.)(?<lonspecialchar>(?:(\'|‘|’|′|\\')))?\s*(?<lonneg>[EW]?|[E-W]?)$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Same layout as _degreesMinutesRegexDec but without the lookaheads. Set(string) parses
        /// matches of both patterns in the same branch.
        /// </summary>
        private static readonly Regex _degreesMinutesRegex =
            new Regex(
                @"^(?<latitude>-?\d*(\.\d*)?)°?\s*(?<latspecialchar>(?:(\'|‘|’|′|\\')))?\s*(?<latneg>[NS]?|[N-S]?)\s*?(?<longitude>-?\d*(\.\d*)?)°?\s*(?<lonspecialchar>(?:(\'|‘|’|′|\\')))?\s*(?<lonneg>[EW]?|[E-W]?)$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        // 46°32.991' 06°57.861'
        private static readonly Regex _degreesMinutesSignedRegex =
            new Regex(
                @"^(?<latitude>-?\d{1,3}°\s*\d{1,2}(?:\.\d*)?['‘]?)\s*[,;]?\s*(?<longitude>-?\d{1,3}°\s*\d{1,2}(?:\.\d*)?['‘]?)$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        // 46°32.991' N 06°57.861' E
        private static readonly Regex _degreesMinutesRegexDec1 =
            new Regex(
                @"^(?<latitude>\d{1,3}°\s*\d{1,2}(?:\.\d*)?['‘]?)\s*(?<latneg>[NS])\s*[,;]?\s*(?<longitude>\d{1,3}°\s*\d{1,2}(?:\.\d*)?['‘]?)\s*(?<lonneg>[EW])$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        // N 46°32.991' E 06°57.861'
        private static readonly Regex _degreesMinutesRegexDec2 =
            new Regex(
                @"^(?<latneg>[NS])\s*(?<latitude>\d{1,3}°\s*\d{1,2}(?:\.\d*)?['‘]?)\s*[,;]?\s*(?<lonneg>[EW])\s*(?<longitude>\d{1,3}°\s*\d{1,2}(?:\.\d*)?['‘]?)$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        // 46°32'54.45" 06°49'43.35"
        private static readonly Regex _degreesMinutesSecondsSignedRegex =
            new Regex(
                @"^(?<latitude>-?\d{1,3}°\s*\d{1,2}['′]\s*\d{1,2}(?:\.\d*)?(?:""|″)?)\s*[,;]?\s*(?<longitude>-?\d{1,3}°\s*\d{1,2}['′]\s*\d{1,2}(?:\.\d*)?(?:""|″)?)$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Two decimal numbers with optional degree signs, marks and hemisphere letters. Unlike the
        /// degrees-minutes patterns, a separator from a fixed set of quote and prime forms must
        /// come between latitude and longitude. The trailing separator may instead be just
        /// whitespace up to the end.
        /// </summary>
        private static readonly Regex _degreesMinutesSecondsRegexDec =
            new Regex(
                @"^(?<latitude>-?\d*(\.\d*)?)°?\s*(?<latspecialchar>['‘’′])?\s*(?<latneg>[NS]?|[N-S]?)\s*?(?<latsecondesspecialchar>\\'|‘|’|′|\\'\s*'\s*?)(?<longitude>-?\d*(\.\d*)?)°?\s*(?<lonspecialchar>['‘’′])?\s*(?<lonneg>[EW]?|[E-W]?)\s*(?<lonsecondesspecialchar>\\'|‘|’|′|\\'\s*'\s*?|\s*$)$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Parsed in the same branch as _degreesMinutesSecondsRegexDec. That branch rejects a match
        /// whose groups lack both degree and minute marks.
        /// </summary>
        private static readonly Regex _degreesMinutesSecondsRegex =
            new Regex(
                @"^(?<latitude>-?\d*(\.\d*)?)°?\s*(?<latspecialchar>['‘’′])?\s*(?<latneg>[NS]?|[N-S]?)\s*?(?<latsecondesspecialchar>\\'|‘|’|′|\\'\s*'\s*?)(?<longitude>-?\d*(\.\d*)?)°?\s*(?<lonspecialchar>['‘’′])?\s*(?<lonneg>[EW]?|[E-W]?)\s*(?<lonsecondesspecialchar>\\'|‘|’|′|\\'\s*'\s*?|\s*$)$",
                RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// -2514.8675+13155.9725
        /// </summary>
        private static readonly Regex _iso6709Regex =
            new Regex(
                @"^(?<latitude>[+-](?:\d{2}\.\d*|\d{4}\.\d*|\d{6}(?:\.\d*)?))(?<longitude>[+-](?:\d{3}\.\d*|\d{5}\.\d*|\d{7}(?:\.\d*)?))$",
                RegexOptions.Compiled
                | RegexOptions.CultureInvariant
                | RegexOptions.IgnoreCase);

        /// <summary>
        /// Degrees, minutes and seconds for both axes. Only the degrees carry the sign; Set applies
        /// it to the sum, so -46 degrees 32 minutes 54.45 seconds gives -(165600 + 1920 + 54.45) =
        /// -167574.45 seconds.
        /// </summary>
        public struct DegreesMinutesSeconds
        {
            public float LatitudeDegrees;
            public float LatitudeMinutes;
            public float LatitudeSeconds;
            public float LongitudeDegrees;
            public float LongitudeMinutes;
            public float LongitudeSeconds;

            /// <summary>
            /// Values are stored as given, with no range check. Minutes of 75 on 10 degrees are
            /// accepted, and Set folds them into 10*3600 + 75*60 = 40500 seconds, which is 11.25
            /// degrees.
            /// </summary>
            public DegreesMinutesSeconds(float latitudeDegrees, float latitudeMinutes, float latitudeSeconds,
                float longitudeDegrees, float longitudeMinutes, float longitudeSeconds)
            {
                this.LatitudeDegrees = latitudeDegrees;
                this.LatitudeMinutes = latitudeMinutes;
                this.LatitudeSeconds = latitudeSeconds;
                this.LongitudeDegrees = longitudeDegrees;
                this.LongitudeMinutes = longitudeMinutes;
                this.LongitudeSeconds = longitudeSeconds;
            }
        }

        /// <summary>
        /// Whole degrees with fractional minutes. 46 degrees 32.991 minutes becomes 165600 +
        /// 1979.46 = 167579.46 seconds in Set.
        /// </summary>
        public struct DegreesMinutes
        {
            public float LatitudeDegrees;
            public float LatitudeMinutes;
            public float LongitudeDegrees;
            public float LongitudeMinutes;

            /// <summary>
            /// Fields are assigned as passed; minutes are expected to be non-negative because the
            /// sign is read from the degrees.
            /// </summary>
            public DegreesMinutes(float latitudeDegrees, float latitudeMinutes, float longitudeDegrees,
                float longitudeMinutes)
            {
                this.LatitudeDegrees = latitudeDegrees;
                this.LatitudeMinutes = latitudeMinutes;
                this.LongitudeDegrees = longitudeDegrees;
                this.LongitudeMinutes = longitudeMinutes;
            }
        }

        /// <summary>
        /// Decimal degrees for both axes. Despite the name, the constructor takes latitude first
        /// and longitude second.
        /// </summary>
        public struct LongitudeLatitude
        {
            public LongitudeLatitude(float latitude, float longitude)
            {
                this.Latitude = latitude;
                this.Longitude = longitude;
            }

            public float Latitude;
            public float Longitude;

            /// <summary>
            /// Takes latitude before longitude, the same order as the constructor.
            /// </summary>
            public static LongitudeLatitude FromDegrees(float latDegrees, float lonDegrees)
            {
                // Returns the degrees as given; Set(LongitudeLatitude) scales them to arc-seconds.
                return new LongitudeLatitude(latDegrees, lonDegrees);
            }
        }

        public struct Utm
        {
            /// <summary>
            /// Stores the zone letter and the two coordinates as given.
            /// </summary>
            public Utm(char letter, float x, float y)
            {
                this.Letter = letter;
                this.X = x;
                this.Y = y;
            }

            public char Letter;
            public float X;
            public float Y;
        }

        /// <summary>
        /// Latitude in arc-seconds, negative for south. With a float, values near 324000 (90
        /// degrees) are spaced 2^-5 = 0.03125 seconds apart. Longitudes near 648000 (180 degrees)
        /// are spaced 0.0625 seconds apart.
        /// </summary>
        private float _latitude;
        /// <summary>
        /// All reads and writes in this class go through this property, and derived classes can
        /// assign raw seconds here without any scaling.
        /// </summary>
        protected float Latitude
        {
            get { return this._latitude; }
            set { this._latitude = value; }
        }

        /// <summary>
        /// Longitude in arc-seconds, negative for west, with the same float spacing limits as the
        /// latitude.
        /// </summary>
        private float _longitude;
        protected float Longitude
        {
            get { return this._longitude; }
            set { this._longitude = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Multiplies both decimal-degree values by 3600 with no range check; -25.5 becomes -91800.
        /// </summary>
        public void Set(LongitudeLatitude lonlat)
        {
            this.Latitude = lonlat.Latitude*3600;
            this.Longitude = lonlat.Longitude*3600;
        }

        /// <summary>
        /// Takes the absolute degrees so the minutes are added in the same direction, then restores
        /// the sign. Without Math.Abs, -25 degrees 14 minutes would come out as -90000 + 840
        /// instead of -90840.
        /// </summary>
        public void Set(DegreesMinutes degmin)
        {
            this.Latitude = DegreesSign(degmin.LatitudeDegrees)*
                (Math.Abs(degmin.LatitudeDegrees)*3600 + degmin.LatitudeMinutes*60);
            this.Longitude = DegreesSign(degmin.LongitudeDegrees)*
                (Math.Abs(degmin.LongitudeDegrees)*3600 + degmin.LongitudeMinutes*60);
        }

        /// <summary>
        /// Same scheme as the DegreesMinutes overload, with the seconds added last. Minutes and
        /// seconds are used as given, so negative ones are subtracted from the total.
        /// </summary>
        public void Set(DegreesMinutesSeconds dms)
        {
            this.Latitude = DegreesSign(dms.LatitudeDegrees)*
                (Math.Abs(dms.LatitudeDegrees)*3600 + dms.LatitudeMinutes*60 + dms.LatitudeSeconds);
            this.Longitude = DegreesSign(dms.LongitudeDegrees)*
                (Math.Abs(dms.LongitudeDegrees)*3600 + dms.LongitudeMinutes*60 + dms.LongitudeSeconds);
        }

        /// <summary>
        /// Returns -1 for negative degrees, including negative zero, and 1 otherwise.
        /// </summary>
        private static int DegreesSign(float degrees)
        {
            // Comparing with zero alone cannot tell -0 from 0. Dividing 1 by a negative zero gives
            // negative infinity, which is how a value like minus zero degrees and 30 minutes still
            // comes out as -1800 seconds.
            return degrees < 0 || (degrees == 0 && float.IsNegativeInfinity(1 / degrees)) ? -1 : 1;
        }

        /// <summary>
        /// Chooses a structure for each axis from the finest nonzero part of the Coordinate, then
        /// passes the degrees, minutes and seconds through the matching Set overload.
        /// </summary>
        public void Set(Coordinate latitude, Coordinate longitude)
        {
            // With a null argument nothing is assigned, and the current values stay as they were.
            if (latitude == null || longitude == null) { return; }

            // Nonzero seconds select the full degrees-minutes-seconds form. Otherwise nonzero
            // minutes select degrees and minutes. Otherwise the degrees are used alone as decimal
            // degrees.
            string latModel = null;
            if (latitude.Secondes.ToDouble() != 0)
                latModel = "DegreesMinutesSeconds";
            else if (latitude.Minutes.ToDouble() != 0)
                latModel = "DegreesMinutes";
            else
                latModel = "LongitudeLatitude";

            // The longitude model is picked by the same rule, independently of the latitude.
            string lonModel = null;
            if (longitude.Secondes.ToDouble() != 0)
                lonModel = "DegreesMinutesSeconds";
            else if (longitude.Minutes.ToDouble() != 0)
                lonModel = "DegreesMinutes";
            else
                lonModel = "LongitudeLatitude";

            // The sign is carried only on the degrees. Minutes and seconds stay non-negative,
            // which matches how the Set overloads apply the sign of the degrees to the whole sum.
            var latDegrees = (float)latitude.Degrees.ToDouble() * (latitude.IsNegative ? -1 : 1);
            // Multiplying zero degrees by -1 gives negative zero. DegreesSign treats that as
            // negative, so a west longitude under one degree keeps its sign.
            var lonDegrees = (float)longitude.Degrees.ToDouble() * (longitude.IsNegative ? -1 : 1);

            // When the axes use different models, each is converted on its own scratch instance,
            // read back in decimal degrees, and combined. For example, with a latitude of 46
            // degrees 32 minutes 54.45 seconds and a longitude of 6 degrees 57.861 minutes, latGeo
            // holds 167574.45 seconds (46.548458 degrees) and lonGeo holds 25071.66 seconds
            // (6.96435 degrees).
            if (latModel != lonModel)
            {
                // combine to longlat
                var latGeo = new GeoLocation();
                if (latModel == "DegreesMinutesSeconds")
                {
                    // The longitude slots are zero because only the latitude of latGeo is read
                    // afterwards.
                    latGeo.Set(new DegreesMinutesSeconds((float)latDegrees, (float)latitude.Minutes.ToDouble(), (float)latitude.Secondes.ToDouble(), 0, 0, 0));
                }
                else if (latModel == "DegreesMinutes")
                {
                    latGeo.Set(new DegreesMinutes((float)latDegrees, (float)latitude.Minutes.ToDouble(), 0, 0));
                }
                else
                {
                    latGeo.Set(LongitudeLatitude.FromDegrees(latDegrees, 0));
                }

                var lonGeo = new GeoLocation();
                if (lonModel == "DegreesMinutesSeconds")
                {
                    // The latitude slots are zero because only the longitude of lonGeo is read
                    // afterwards.
                    lonGeo.Set(new DegreesMinutesSeconds(0, 0, 0, (float)lonDegrees, (float)longitude.Minutes.ToDouble(), (float)longitude.Secondes.ToDouble()));
                }
                else if (lonModel == "DegreesMinutes")
                {
                    lonGeo.Set(new DegreesMinutes(0, 0, (float)lonDegrees, (float)longitude.Minutes.ToDouble()));
                }
                else
                {
                    lonGeo.Set(LongitudeLatitude.FromDegrees(0, lonDegrees));
                }
                // The values are divided by 3600 and then multiplied again by the
                // LongitudeLatitude overload. In float arithmetic, the result can differ in the
                // last bits from the seconds computed directly.
                Set(new LongitudeLatitude(latGeo.ToLongitudeLatitude().Latitude, lonGeo.ToLongitudeLatitude().Longitude));
                return;
            }

            // At this point both axes share one model, so one structure carries both and a single
            // Set call assigns them.
            if (latModel == "DegreesMinutesSeconds")
            {
                Set(new DegreesMinutesSeconds((float)latDegrees, (float)latitude.Minutes.ToDouble(), (float)latitude.Secondes.ToDouble(), (float)lonDegrees, (float)longitude.Minutes.ToDouble(), (float)longitude.Secondes.ToDouble()));
            }
            else if (latModel == "DegreesMinutes")
            {
                Set(new DegreesMinutes((float)latDegrees, (float)latitude.Minutes.ToDouble(), (float)lonDegrees, (float)longitude.Minutes.ToDouble()));
            }
            else
            {
                // Minutes and seconds are zero on both axes here, so the degrees are passed as
                // decimal degrees.
                Set(new LongitudeLatitude((float)latDegrees, (float)lonDegrees));
            }
        }

        /// <devdoc>
        /// Parse a ISO6709 string. http://en.wikipedia.org/wiki/ISO_6709.
        /// </devdoc>
        public bool Set(string isoString)
        {
            // A null or empty string is rejected before anything is assigned.
            if (string.IsNullOrEmpty(isoString)) { return false; }

            // One trailing slash is removed before matching, so the patterns see the text without
            // it.
            if (isoString.EndsWith("/")) { isoString = isoString.Remove(isoString.Length - 1); }
            // Every pair of adjacent left single quotation marks is removed before matching.
            isoString = isoString.Replace("‘‘", string.Empty);

            // Rebuilt on each call. The first entry whose pattern matches, in enumeration order,
            // picks the parsing branch. A string that several patterns accept is parsed only by
            // that first one, so the order of entries decides which parser runs.
            IDictionary<String, Regex> regexx =
                new Dictionary<String, Regex>
                {
                    {"_longitudeLatitudeRegex", _longitudeLatitudeRegex},
                    {"_degreesMinutesRegexDec", _degreesMinutesRegexDec},
                    {"_degreesMinutesRegex", _degreesMinutesRegex},
                    {"_degreesMinutesSignedRegex", _degreesMinutesSignedRegex},
                    {"_degreesMinutesRegexDec1", _degreesMinutesRegexDec1},
                    {"_degreesMinutesRegexDec2", _degreesMinutesRegexDec2},
                    {"_degreesMinutesSecondsSignedRegex", _degreesMinutesSecondsSignedRegex},
                    {"_degreesMinutesSecondsRegexDec", _degreesMinutesSecondsRegexDec},
                    {"_degreesMinutesSecondsRegex", _degreesMinutesSecondsRegex},
                    {"_iso6709Regex", _iso6709Regex},
                };
            // Stays empty when no pattern matches; the switch then has no matching case and the
            // method returns false at the end.
            var regexKey = string.Empty;
            foreach (var regex in regexx)
            {
                if (regex.Value.IsMatch(isoString))
                {
                    regexKey = regex.Key;
                    break;
                }
            }

            // Each case runs its pattern again to get the named groups. Every return false happens
            // before any Set call, so a rejected string never changes the stored values.
            switch (regexKey)
            {
                case "_longitudeLatitudeRegex":
                    {
                        var longitudeLatitudeRegex = _longitudeLatitudeRegex.Matches(isoString);
                        if (longitudeLatitudeRegex != null && longitudeLatitudeRegex.Count > 0)
                        {
                            // Only the two number groups are parsed. The latitude group may start
                            // with a plus sign, which NumberStyles.Float accepts.
                            var match1 = longitudeLatitudeRegex[0].Groups["latitude"].Value;
                            var match2 = longitudeLatitudeRegex[0].Groups["longitude"].Value;
                            var result1 = 0.0f;
                            var result2 = 0.0f;
                            // Because the patterns use \d* and \d*, a group can be empty or just a
                            // dot. TryParse fails on such a group, and the method returns false.
                            if (!Single.TryParse(match1, NumberStyles.Float, CultureInfo.InvariantCulture,
                                out result1) || !Single.TryParse(match2, NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out result2))
                            { return false; }
                            // The parsed numbers are decimal degrees; Set scales them by 3600.
                            var longlat = LongitudeLatitude.FromDegrees(result1, result2);
                            Set(longlat);
                            return true;
                        }
                        break;
                    }

                // 46.5497 N 6.9643 E
                case "_degreesMinutesRegexDec":
                // Both degrees-minutes patterns use the same group names, so one body serves both
                // and only the pattern used for Matches differs.
                case "_degreesMinutesRegex":
                    {
                        var degreesMinutesRegex = (regexKey ?? string.Empty) == "_degreesMinutesRegexDec"
                            ? _degreesMinutesRegexDec.Matches(isoString)
                            : _degreesMinutesRegex.Matches(isoString);
                        if (degreesMinutesRegex != null && degreesMinutesRegex.Count > 0)
                        {
                            var latitude = degreesMinutesRegex[0].Groups["latitude"].Value;
                            var latNeg = degreesMinutesRegex[0].Groups["latneg"].Value;
                            var longitude = degreesMinutesRegex[0].Groups["longitude"].Value;
                            var lonNeg = degreesMinutesRegex[0].Groups["lonneg"].Value;

                            var result1 = 0.0f;
                            var result2 = 0.0f;
                            // Both numbers are read as decimal degrees, so for example 46.5497 N
                            // 6.9643 E gives 46.5497 and 6.9643.
                            if (!Single.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture,
                                out result1) || !Single.TryParse(longitude, NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out result2))
                            { return false; }

                            // The letter is compared after upper-casing, so s and w also negate.
                            // N, E or an empty group keep the sign as parsed.
                            if (latNeg.ToUpperInvariant() == "S") { result1 *= -1; }
                            if (lonNeg.ToUpperInvariant() == "W") { result2 *= -1; }

                            var longlat = LongitudeLatitude.FromDegrees(result1, result2);

                            Set(longlat);
                            return true;
                        }
                        break;
                    }

                // 46°32.991' 06°57.861'
                case "_degreesMinutesSignedRegex":
                    {
                        // The pattern requires exactly one degree sign in each group, so each
                        // Split below yields a degrees part and a minutes part.
                        var degreesMinutesSignedRegex = _degreesMinutesSignedRegex.Matches(isoString);
                        if (degreesMinutesSignedRegex != null && degreesMinutesSignedRegex.Count > 0)
                        {
                            var latitude = degreesMinutesSignedRegex[0].Groups["latitude"].Value;
                            // Minute marks are removed so that the minutes part parses as a plain
                            // number, for example 46°32.991' becomes 46°32.991.
                            latitude = latitude.Replace("\'", string.Empty).Replace("‘", string.Empty);
                            var longitude = degreesMinutesSignedRegex[0].Groups["longitude"].Value;
                            longitude = longitude.Replace("\'", string.Empty).Replace("‘", string.Empty);

                            // Splitting 46°32.991 on the degree sign gives 46 and 32.991. The
                            // minutes text may keep leading spaces, which NumberStyles.Float
                            // allows.
                            var divideLat = latitude.Split('°');
                            var latDegree = divideLat[0];
                            var latMinute = divideLat[1];
                            var divideLon = longitude.Split('°');
                            var lonDegree = divideLon[0];
                            var lonMinute = divideLon[1];

                            var latDeg = 0.0f;
                            var latMin = 0.0f;
                            var lonDeg = 0.0f;
                            var lonMin = 0.0f;
                            if (!Single.TryParse(latDegree, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out latDeg) ||
                                !Single.TryParse(latMinute, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out latMin) ||
                                !Single.TryParse(lonDegree, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out lonDeg) ||
                                !Single.TryParse(lonMinute, NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out lonMin))
                            { return false; }

                            // The sign written on the degrees stays there, so -46°32.991' becomes
                            // -(165600 + 1979.46) = -167579.46 seconds through Set.
                            var degmin = new DegreesMinutes(latDeg, latMin, lonDeg, lonMin);

                            Set(degmin);
                            return true;
                        }
                        break;
                    }

                // 46°32.991' N 06°57.861' E
                // 51°39.516' N; 0°2.180' E
                case "_degreesMinutesRegexDec1":
                // Dec1 puts the hemisphere letter after each number and Dec2 puts it before. The
                // group names match, so one body parses both.
                case "_degreesMinutesRegexDec2":
                    {
                        var degreesMinutesRegexDec1 = (regexKey ?? string.Empty) == "_degreesMinutesRegexDec1"
                            ? _degreesMinutesRegexDec1.Matches(isoString)
                            : _degreesMinutesRegexDec2.Matches(isoString);
                        if (degreesMinutesRegexDec1 != null && degreesMinutesRegexDec1.Count > 0)
                        {
                            var latitude1 = degreesMinutesRegexDec1[0].Groups["latitude"].Value;
                            latitude1 = latitude1.Replace("\'", string.Empty).Replace("‘", string.Empty);
                            var latNeg = degreesMinutesRegexDec1[0].Groups["latneg"].Value;
                            var longitude1 = degreesMinutesRegexDec1[0].Groups["longitude"].Value;
                            longitude1 = longitude1.Replace("\'", string.Empty).Replace("‘", string.Empty);
                            var lonNeg = degreesMinutesRegexDec1[0].Groups["lonneg"].Value;

                            // The degree sign splits each cleaned group into degrees and minutes,
                            // as in the signed branch.
                            var divideLat = latitude1.Split('°');
                            var latDegree = divideLat[0];
                            var latMinute = divideLat[1];
                            var divideLon = longitude1.Split('°');
                            var lonDegree = divideLon[0];
                            var lonMinute = divideLon[1];

                            var latDeg = 0.0f;
                            var latMin = 0.0f;
                            var lonDeg = 0.0f;
                            var lonMin = 0.0f;
                            if (!Single.TryParse(latDegree, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out latDeg) ||
                                !Single.TryParse(latMinute, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out latMin) ||
                                !Single.TryParse(lonDegree, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out lonDeg) ||
                                !Single.TryParse(lonMinute, NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out lonMin))
                            { return false; }
                            // Applied to the degrees only. For 51°39.516' N; 0°2.180' W, lonDeg
                            // becomes negative zero, so Set still gives -(0 + 130.8) = -130.8
                            // seconds.
                            if (latNeg.ToUpperInvariant() == "S") { latDeg *= -1; }
                            if (lonNeg.ToUpperInvariant() == "W") { lonDeg *= -1; }

                            var degmin = new DegreesMinutes(latDeg, latMin, lonDeg, lonMin);

                            Set(degmin);
                            return true;
                        }
                        break;
                    }

                // 46°32'54.45" 06°49'43.35"
                case "_degreesMinutesSecondsSignedRegex":
                    {
                        // Matches values with signed degrees, minutes and seconds but no
                        // hemisphere letters. The sign comes only from a leading minus on the
                        // degrees.
                        var degreesMinutesSecondsSignedRegex = _degreesMinutesSecondsSignedRegex.Matches(isoString);
                        if (degreesMinutesSecondsSignedRegex != null && degreesMinutesSecondsSignedRegex.Count > 0)
                        {
                            var latitude = degreesMinutesSecondsSignedRegex[0].Groups["latitude"].Value;
                            // Second marks, both straight double quotes and double primes, are
                            // removed so that the seconds part parses as a number.
                            latitude = latitude.Replace("\"", string.Empty).Replace("″", string.Empty);
                            var longitude = degreesMinutesSecondsSignedRegex[0].Groups["longitude"].Value;
                            longitude = longitude.Replace("\"", string.Empty).Replace("″", string.Empty);

                            // Splitting on the degree sign, apostrophe and prime gives three
                            // parts, so 46°32'54.45 becomes 46, 32 and 54.45. The pattern requires
                            // both marks, so indices 0 to 2 exist.
                            var divideLat = latitude.Split('°', '\'', '′');
                            var latDegree = divideLat[0];
                            var latMinute = divideLat[1];
                            var latSeconde = divideLat[2];
                            var divideLon = longitude.Split('°', '\'', '′');
                            var lonDegree = divideLon[0];
                            var lonMinute = divideLon[1];
                            var lonSeconde = divideLon[2];

                            var latDeg = 0.0f;
                            var latMin = 0.0f;
                            var latSec = 0.0f;
                            var lonDeg = 0.0f;
                            var lonMin = 0.0f;
                            var lonSec = 0.0f;

                            // Any part that fails to parse rejects the whole string; the degrees
                            // may carry a leading minus.
                            if (!Single.TryParse(latDegree, NumberStyles.Float, CultureInfo.InvariantCulture, out latDeg) ||
                                !Single.TryParse(latMinute, NumberStyles.Float, CultureInfo.InvariantCulture, out latMin) ||
                                !Single.TryParse(latSeconde, NumberStyles.Float, CultureInfo.InvariantCulture, out latSec) ||
                                !Single.TryParse(lonDegree, NumberStyles.Float, CultureInfo.InvariantCulture, out lonDeg) ||
                                !Single.TryParse(lonMinute, NumberStyles.Float, CultureInfo.InvariantCulture, out lonMin) ||
                                !Single.TryParse(lonSeconde, NumberStyles.Float, CultureInfo.InvariantCulture, out lonSec))
                            { return false; }

                            // With -46, 32 and 54.45, Set stores -167574.45 seconds for the
                            // latitude.
                            var dms = new DegreesMinutesSeconds(latDeg, latMin, latSec, lonDeg, lonMin, lonSec);

                            Set(dms);
                            return true;
                        }
                        break;
                    }

                // 46°32'54.45"N 06°49'43.35"E
                case "_degreesMinutesSecondsRegexDec":
                // The two degrees-minutes-seconds patterns share group names and are parsed by the
                // same body.
                case "_degreesMinutesSecondsRegex":
                    {
                        var degreesMinutesSecondsRegex = (regexKey ?? string.Empty) == "_degreesMinutesSecondsRegexDec"
                            ? _degreesMinutesSecondsRegexDec.Matches(isoString)
                            : _degreesMinutesSecondsRegex.Matches(isoString);

                        if (degreesMinutesSecondsRegex != null && degreesMinutesSecondsRegex.Count > 0)
                        {
                            var latitude = degreesMinutesSecondsRegex[0].Groups["latitude"].Value;
                            // Second marks are removed before splitting, as in the signed branch.
                            latitude = latitude.Replace("\"", string.Empty).Replace("″", string.Empty);
                            var latNeg = degreesMinutesSecondsRegex[0].Groups["latneg"].Value;
                            var longitude = degreesMinutesSecondsRegex[0].Groups["longitude"].Value;
                            longitude = longitude.Replace("\"", string.Empty).Replace("″", string.Empty);
                            var lonNeg = degreesMinutesSecondsRegex[0].Groups["lonneg"].Value;

                            // This relies on the matched text containing degree and minute marks.
                            // If either mark is absent, the split yields fewer parts and the
                            // string is rejected.
                            var divideLat = latitude.Split('°', '\'', '′');
                            if (divideLat.Length < 3) { return false; }
                            var latDegree = divideLat[0];
                            var latMinute = divideLat[1];
                            var latSeconde = divideLat[2];
                            var divideLon = longitude.Split('°', '\'', '′');
                            if (divideLon.Length < 3) { return false; }
                            var lonDegree = divideLon[0];
                            var lonMinute = divideLon[1];
                            var lonSeconde = divideLon[2];

                            var latDeg = 0.0f;
                            var latMin = 0.0f;
                            var latSec = 0.0f;
                            var lonDeg = 0.0f;
                            var lonMin = 0.0f;
                            var lonSec = 0.0f;

                            if (!Single.TryParse(latDegree, NumberStyles.Float, CultureInfo.InvariantCulture, out latDeg) ||
                                !Single.TryParse(latMinute, NumberStyles.Float, CultureInfo.InvariantCulture, out latMin) ||
                                !Single.TryParse(latSeconde, NumberStyles.Float, CultureInfo.InvariantCulture, out latSec) ||
                                !Single.TryParse(lonDegree, NumberStyles.Float, CultureInfo.InvariantCulture, out lonDeg) ||
                                !Single.TryParse(lonMinute, NumberStyles.Float, CultureInfo.InvariantCulture, out lonMin) ||
                                !Single.TryParse(lonSeconde, NumberStyles.Float, CultureInfo.InvariantCulture, out lonSec))
                            { return false; }
                            // Upper-cased S or W negates the degrees; Set then applies that sign
                            // to the minutes and seconds too.
                            if (latNeg.ToUpperInvariant() == "S") { latDeg *= -1; }
                            if (lonNeg.ToUpperInvariant() == "W") { lonDeg *= -1; }

                            // All six parts are passed together, so both axes are set in one call.
                            var dms = new DegreesMinutesSeconds(latDeg, latMin, latSec, lonDeg, lonMin, lonSec);

                            Set(dms);
                            return true;
                        }
                        break;
                    }

                // -2514.8675+13155.9725/
                case "_iso6709Regex":
                    {
                        // Latitude is a sign with 2, 4 or 6 digits and longitude a sign with 3, 5
                        // or 7 digits, for decimal degrees, degrees and minutes, or degrees,
                        // minutes and seconds. The position of the decimal point tells which
                        // layout applies.
                        var iso6709Regex = _iso6709Regex.Matches(isoString);
                        if (iso6709Regex != null && iso6709Regex.Count > 0)
                        {
                            var latitude = iso6709Regex[0].Groups["latitude"].Value;
                            var longitude = iso6709Regex[0].Groups["longitude"].Value;

                            // Scratch instance that receives only the latitude, so the two axes
                            // can use different layouts.
                            var latlon = new GeoLocation();
                            // The sign character is kept apart and the digits are parsed unsigned;
                            // the sign is applied to the degrees afterwards.
                            var latdegsign = latitude[0];
                            latitude = latitude.Substring(1);

                            // A point at index 2 means decimal degrees and at 4 means degrees and
                            // minutes. Any other position, including -1 when there is no point, is
                            // read as six-digit degrees, minutes and seconds.
                            var point = latitude.IndexOf('.');

                            // For +46.5497, the whole text after the sign is decimal degrees.
                            if (point == 2)
                            {
                                var result = 0.0f;
                                if (Single.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out result))
                                { latlon.Set(LongitudeLatitude.FromDegrees((latdegsign == '-') ? -result : result, 0)); }
                            }
                            else if (point == 4)
                            {
                                // For -2514.8675, the first two digits are degrees (25) and the
                                // rest is minutes (14.8675), giving -(90000 + 892.05) = -90892.05
                                // seconds.
                                var latDeg = 0.0f;
                                var latMin = 0.0f;
                                if (Single.TryParse(latitude.Substring(0, 2), NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out latDeg) &&
                                    Single.TryParse(latitude.Substring(2), NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out latMin))
                                { latlon.Set(new DegreesMinutes((latdegsign == '-') ? -latDeg : latDeg, latMin, 0, 0)); }
                            }
                            else
                            {
                                // For +463254.45, the digits split into 46, 32 and 54.45, and
                                // Substring(4) keeps the fraction with the seconds.
                                var latDeg = 0.0f;
                                var latMin = 0.0f;
                                var latSec = 0.0f;
                                if (Single.TryParse(latitude.Substring(0, 2), NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out latDeg) &&
                                    Single.TryParse(latitude.Substring(2, 2), NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out latMin) &&
                                    Single.TryParse(latitude.Substring(4), NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out latSec))
                                {
                                    latlon.Set(new DegreesMinutesSeconds((latdegsign == '-') ? -latDeg : latDeg, latMin,
                                        latSec, 0, 0, 0));
                                }
                            }


                            // Longitude follows the same steps with three-digit degrees; the
                            // latDeg, latMin and latSec locals below hold longitude parts.
                            var lonlat = new GeoLocation();
                            var londegsign = longitude[0];
                            longitude = longitude.Substring(1);
                            point = longitude.IndexOf('.');

                            // A point at index 3 means decimal longitude, for example +131.9327.
                            if (point == 3)
                            {
                                var result = 0.0f;
                                if (Single.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out result))
                                { lonlat.Set(LongitudeLatitude.FromDegrees(0, (londegsign == '-') ? -result : result)); }
                            }
                            else if (point == 5)
                            {
                                // For +13155.9725, the parts are 131 and 55.9725, giving 471600 +
                                // 3358.35 = 474958.35 seconds.
                                var latDeg = 0.0f;
                                var latMin = 0.0f;
                                if (Single.TryParse(longitude.Substring(0, 3), NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out latDeg) &&
                                    Single.TryParse(longitude.Substring(3), NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out latMin))
                                { lonlat.Set(new DegreesMinutes(0, 0, (londegsign == '-') ? -latDeg : latDeg, latMin)); }
                            }
                            else
                            {
                                // Seven digits split into three of degrees, two of minutes and the
                                // rest as seconds with any fraction.
                                var latDeg = 0.0f;
                                var latMin = 0.0f;
                                var latSec = 0.0f;
                                if (Single.TryParse(longitude.Substring(0, 3), NumberStyles.Float,
                                    CultureInfo.InvariantCulture, out latDeg) &&
                                    Single.TryParse(longitude.Substring(3, 2), NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out latMin) &&
                                    Single.TryParse(longitude.Substring(5), NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out latSec))
                                {
                                    lonlat.Set(new DegreesMinutesSeconds(0, 0, 0, (londegsign == '-') ? -latDeg : latDeg,
                                        latMin, latSec));
                                }
                            }

                            // Each axis is read back from its scratch instance in decimal degrees
                            // and scaled by 3600 again, so -2514.8675+13155.9725 stores about
                            // -90892.05 and 474958.35 seconds.
                            Set(new LongitudeLatitude(latlon.ToLongitudeLatitude().Latitude,
                                lonlat.ToLongitudeLatitude().Longitude));
                            return true;
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Divides the stored seconds by 3600, so 167574.45 gives about 46.548458 degrees.
        /// </summary>
        public LongitudeLatitude ToLongitudeLatitude()
        {
            return new LongitudeLatitude(this.Latitude/3600, this.Longitude/3600);
        }

        /// <summary>
        /// Degrees keep the sign and minutes are built from absolute values, so they are never
        /// negative.
        /// </summary>
        public DegreesMinutes ToDegreesMinutes()
        {
            var dms = new DegreesMinutes();
            // Truncation goes toward zero. For -90892.05 seconds, -25.2478 becomes -25, and the
            // minutes come out as (90892.05 - 90000) / 60 = 14.8675. Below one degree the degrees
            // are zero, so ToString takes the sign from Latitude and prints the absolute degrees.
            dms.LatitudeDegrees = (float)Math.Truncate(this.Latitude/3600d);
            dms.LatitudeMinutes = (float)(Math.Abs(this.Latitude) - Math.Abs(dms.LatitudeDegrees*3600d))/60;
            dms.LongitudeDegrees = (float)Math.Truncate(this.Longitude/3600d);
            dms.LongitudeMinutes = (float)(Math.Abs(this.Longitude) - Math.Abs(dms.LongitudeDegrees*3600d))/60;
            return dms;
        }

        /// <summary>
        /// Whole degrees and whole minutes, with the remaining seconds kept as a fraction.
        /// </summary>
        public DegreesMinutesSeconds ToDegreesMinutesSeconds()
        {
            var dms = new DegreesMinutesSeconds();
            // For 167574.45 seconds, degrees are 46 and the rest is 1974.45 seconds. That gives 32
            // whole minutes and 1974.45 - 1920 = 54.45 seconds, within float rounding.
            dms.LatitudeDegrees = (float)Math.Truncate(this.Latitude/3600d);
            var secs = Math.Abs(this.Latitude) - Math.Abs(dms.LatitudeDegrees*3600d);
            dms.LatitudeMinutes = (float)Math.Truncate(secs/60);
            dms.LatitudeSeconds = (float)(secs - dms.LatitudeMinutes*60);
            dms.LongitudeDegrees = (float)Math.Truncate(this.Longitude/3600d);
            var lonSecs = Math.Abs(this.Longitude) - Math.Abs(dms.LongitudeDegrees*3600d);
            dms.LongitudeMinutes = (float)Math.Truncate(lonSecs/60);
            dms.LongitudeSeconds = (float)(lonSecs - dms.LongitudeMinutes*60);
            return dms;
        }

        public override string ToString()
        {
            // A null format falls to the default case, which gives the degrees-minutes-seconds
            // digits with a space between the two axes.
            return ToString(null);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        /// <summary>
        /// The format is a name that may be followed by -withHyphen or -withSpace. withHyphen keeps
        /// only the latitude, withSpace keeps only the longitude, and giving both cancels both.
        /// Numbers are always written with the invariant culture's format.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            var sb = new StringBuilder();
            var numberFormat = NumberFormatInfo.InvariantInfo;

            var withHyphen = false;
            var withSpace = false;

            // Only a format containing a hyphen needs its options read; other formats are used as
            // given.
            if (!String.IsNullOrEmpty(format) && (format.Contains("-")))
            {
                // Splitting degreesMinutes-withHyphen gives degreesMinutes and withHyphen, and
                // empty pieces from doubled or edge hyphens are dropped.
                var formats = format.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                // A format that starts with a hyphen has no name, so it is treated as empty and
                // reaches the default case.
                if (format.StartsWith("-"))
                { format = String.Empty; }
                else
                { format = formats[0]; }

                // The name itself also passes through this switch but matches neither option.
                foreach (var f in formats)
                {
                    switch (f)
                    {
                        case "withHyphen":
                            withHyphen = true;
                            break;
                        case "withSpace":
                            {
                                withSpace = true;
                            }
                            break;
                    }
                }
                // With both options, neither axis would be printed, so both flags are cleared and
                // the full pair is printed instead.
                if (withHyphen && withSpace)
                {
                    withHyphen = false;
                    withSpace = false;
                }
            }

            // A name that matches no case uses the default layout.
            switch (format ?? string.Empty)
            {
                case "longitudeLatitude":
                    // Prints decimal degrees joined by a comma, for example 46.548458,6.96435.
                    if (!withSpace) { sb.AppendFormat(numberFormat, "{0}", Latitude/3600); }
                    if (!withSpace && !withHyphen) { sb.Append(","); }
                    // With withHyphen the longitude is left out, so only the latitude is written.
                    if (withHyphen) { break; }
                    sb.AppendFormat(numberFormat, "{0}", Longitude/3600);
                    break;
                // Prints absolute decimal degrees followed by the degree sign, the hemisphere
                // letter and an apostrophe, for example 46.548458°N'. A value of exactly zero
                // prints as S or W because the test is greater than zero.
                case "longitudeLatitudeComp":
                    {
                        if (!withSpace)
                        {
                            sb.AppendFormat(numberFormat, "{0}°{1}'",
                                Math.Abs(Latitude/3600),
                                Latitude > 0 ? "N" : "S");
                        }
                        if (!withSpace && !withHyphen) { sb.Append(" "); }
                        if (withHyphen) { break; }
                        sb.AppendFormat(numberFormat, "{0}°{1}'",
                            Math.Abs(Longitude/3600),
                            Longitude > 0 ? "E" : "W");
                        break;
                    }
                case "degreesMinutes":
                    {
                        var deg = this.ToDegreesMinutes();
                        // Takes the minus from Latitude and prints absolute degrees, so
                        // -25°14.8675' keeps its sign even when the whole degrees are zero.
                        if (!withSpace) { sb.AppendFormat(numberFormat, "{0}{1}°{2}'", Latitude < 0 ? "-" : "", Math.Abs(deg.LatitudeDegrees), deg.LatitudeMinutes); }
                        if (!withSpace && !withHyphen) { sb.Append(","); }
                        if (withHyphen) { break; }
                        sb.AppendFormat(numberFormat, "{0}{1}°{2}'", Longitude < 0 ? "-" : "", Math.Abs(deg.LongitudeDegrees), deg.LongitudeMinutes);
                        break;
                    }
                case "degreesMinutesComp":
                    {
                        var deg = this.ToDegreesMinutes();
                        if (!withSpace)
                        {
                            // Prints unsigned degrees and minutes followed by the hemisphere
                            // letter, for example 25°14.8675'S.
                            sb.AppendFormat(numberFormat, "{0}°{1}'{2}",
                                Math.Abs(deg.LatitudeDegrees),
                                deg.LatitudeMinutes,
                                Latitude > 0 ? "N" : "S");
                        }
                        if (!withSpace && !withHyphen) { sb.Append(","); }
                        if (withHyphen) { break; }
                        sb.AppendFormat(numberFormat, "{0}°{1}'{2}",
                            Math.Abs(deg.LongitudeDegrees),
                            deg.LongitudeMinutes,
                            Longitude > 0 ? "E" : "W");
                        break;
                    }
                case "degreesMinutesSecondsComp":
                    {
                        var dms = this.ToDegreesMinutesSeconds();
                        if (!withSpace)
                        {
                            // Prints degrees, minutes and seconds with the hemisphere letter, for
                            // example about 46°32'54.45"N, with a space before the longitude.
                            sb.AppendFormat(numberFormat, "{0}°{1}'{2}\"{3}",
                                Math.Abs(dms.LatitudeDegrees),
                                dms.LatitudeMinutes,
                                dms.LatitudeSeconds,
                                Latitude > 0 ? "N" : "S");
                        }
                        if (!withSpace && !withHyphen) { sb.Append(" "); }
                        if (withHyphen) { break; }
                        sb.AppendFormat(numberFormat, "{0}°{1}'{2}\"{3}",
                            Math.Abs(dms.LongitudeDegrees),
                            dms.LongitudeMinutes,
                            dms.LongitudeSeconds,
                            Longitude > 0 ? "E" : "W");
                        break;
                    }
                case "iso6709_1":
                    {
                        // Sign followed by absolute decimal degrees, with the longitude appended
                        // directly and no separator or trailing slash, for example
                        // -25.247792+131.9327.
                        if (!withSpace) { sb.AppendFormat(numberFormat, "{0}{1}", Latitude >= 0 ? "+" : "-", Math.Abs(Latitude/3600)); }
                        if (withHyphen) { break; }
                        sb.AppendFormat(numberFormat, "{0}{1}", Longitude >= 0 ? "+" : "-", Math.Abs(Longitude/3600));
                        break;
                    }
                case "iso6709_2":
                    {
                        var deg = this.ToDegreesMinutes();
                        if (!withSpace)
                        {
                            // Sign, degrees and minutes are written with no padding or separator,
                            // so minutes under ten add only one digit.
                            sb.AppendFormat(numberFormat, "{0}{1}{2}",
                                Latitude >= 0 ? "+" : "-", Math.Abs(deg.LatitudeDegrees), deg.LatitudeMinutes);
                        }
                        if (withHyphen) { break; }
                        sb.AppendFormat(numberFormat, "{0}{1}{2}",
                            Longitude >= 0 ? "+" : "-", Math.Abs(deg.LongitudeDegrees), deg.LongitudeMinutes);
                        break;
                    }
                case "iso6709_3":
                    {
                        var dms = this.ToDegreesMinutesSeconds();
                        if (!withSpace)
                        {
                            // Sign, then degrees, minutes and seconds joined together, for example
                            // about +463254.45.
                            sb.AppendFormat(numberFormat, "{0}{1}{2}{3}",
                                Latitude >= 0 ? "+" : "-",
                                Math.Abs(dms.LatitudeDegrees),
                                dms.LatitudeMinutes,
                                dms.LatitudeSeconds);
                        }
                        if (withHyphen) { break; }
                        sb.AppendFormat(numberFormat, "{0}{1}{2}{3}",
                            Longitude >= 0 ? "+" : "-",
                            Math.Abs(dms.LongitudeDegrees),
                            dms.LongitudeMinutes,
                            dms.LongitudeSeconds);
                        break;
                    }
                default:
                    // Uses the same digits as iso6709_3 but puts a space between the latitude and
                    // the longitude.
                    var dmss = this.ToDegreesMinutesSeconds();
                    if (!withSpace)
                    {
                        sb.AppendFormat(numberFormat, "{0}{1}{2}{3}",
                            Latitude >= 0 ? "+" : "-",
                            Math.Abs(dmss.LatitudeDegrees),
                            dmss.LatitudeMinutes,
                            dmss.LatitudeSeconds);
                    }
                    if (!withSpace && !withHyphen) { sb.Append(" "); }
                    if (!withHyphen)
                    {
                        sb.AppendFormat(numberFormat, "{0}{1}{2}{3}",
                            Longitude >= 0 ? "+" : "-",
                            Math.Abs(dmss.LongitudeDegrees),
                            dmss.LongitudeMinutes,
                            dmss.LongitudeSeconds);
                    }
                    break;
            }

            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            var geoLocation = obj as GeoLocation;
            // Null and objects of other types are never equal.
            if (geoLocation == null) { return false; }

            // Exact float comparison of the stored seconds. Two instances of the same place built
            // by different routes, such as the mixed-model Coordinate path, can differ by rounding
            // and compare unequal.
            return this.Latitude == geoLocation.Latitude && this.Longitude == geoLocation.Longitude;
        }

        public override int GetHashCode()
        {
            // Built from the same two values that Equals compares, so equal floats give the same
            // text and the same hash. Calling Set on an instance that is already a key in a
            // hash-based collection changes its hash.
            return String.Format("{0}, {1}", this.Latitude, this.Longitude).GetHashCode();
        }

        #endregion
    }
}
