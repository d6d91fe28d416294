using System;
using System.Globalization;

namespace Ixviro.Media.Metadata.Exif {
    /// <summary>
    /// Wraps an EXIF timestamp. MinValue marks a missing or unreadable value.
    /// </summary>
    public class DateTime {
        /// <summary>
        /// The format in which the date time is formatted and de-serialized.
        /// Normally its "yyyy:MM:dd HH:mm:ss"
        /// </summary>
        public const string SerializationFormat = "yyyy:MM:dd HH:mm:ss";

        /// <summary>
        /// Compared against the input in the string constructor; at 11 characters it never reaches
        /// that comparison.
        /// </summary>
        private const string UnsetValue = "UNSET_VALUE";

        /// <summary>
        /// Gets the current date and time.
        /// </summary>
        public System.DateTime CurrentDateTime { get; private set; }

        /// <summary>
        /// Gets whether the current value exists.
        /// </summary>
        public bool IsValid { get => CurrentDateTime != System.DateTime.MinValue; }

        /// <summary>
        /// Creates a new instance of <see cref="DateTime"/> for a given <see cref="System.DateTime"/>.
        /// </summary>
        /// <param name="dateTime"></param>
        public DateTime(System.DateTime dateTime) => CurrentDateTime = dateTime;

        /// <summary>
        /// Creates a new instance of <see cref="DateTime"/> for a given <paramref name="exifString"/> in the standard format <term>yyyy:MM:dd HH:mm:ss</term>.
        /// </summary>
        /// <param name="exifString"></param>
        public DateTime(string exifString) {
            System.DateTime date;
            // Set before any parsing so every early exit leaves the value invalid.
            CurrentDateTime = System.DateTime.MinValue;
            if (String.IsNullOrEmpty(exifString)) {
                return;
            }
            // Only 19-character strings, the length of the serialization format, are parsed;
            // anything else stays invalid.
            if (exifString.Length == 19 && exifString != UnsetValue) {
                if (System.DateTime.TryParseExact(exifString, SerializationFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal, out date)) {
                    CurrentDateTime = date;
                } else if (System.DateTime.TryParse(exifString, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date)) {
                    CurrentDateTime = date;
                }
            }
        }

        /// <summary>
        /// Prints with dashes, not the colon-separated EXIF form. An invalid value prints as
        /// "0001-01-01 00:00:00".
        /// </summary>
        public override string ToString() => CurrentDateTime.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
