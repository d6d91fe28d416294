/*
 * Wraps a System.DateTime for Exif values, using DateTime.MinValue to mean no valid date. The
 * string constructor starts from that marker. It replaces it only when the input is exactly 19
 * characters long, differs from the localized null-date text, and parses. Parsing tries the
 * localized pattern first and then a general invariant-culture parse. IsValid tests against the
 * marker, and ToString formats with a localized format string.
 */
using System;
using Ixviro.Core.Extensions;

namespace Ixviro.Media.Metadata.Exif
{
    public class DateTime
    {
        private System.DateTime currentDateTime;

        #region Constructors

        public DateTime(System.DateTime dateTime)
        {
            this.Set(dateTime);
        }

        public DateTime(string exifString)
        {
            Set(System.DateTime.MinValue);

            // Null, empty or any other length leaves the value at MinValue without attempting a
            // parse.
            if (!string.IsNullOrEmpty(exifString) && exifString.Length == 19 && exifString != GLanguage.Tools.GetSentence("TiffNullDate"))
            {
                System.DateTime date;
                // The general parse below runs only when this exact-pattern parse fails.
                if (System.DateTime.TryParseExact(exifString, GLanguage.Tools.GetSentence("TiffDatePattern"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out date))
                {
                    Set(date);
                    return;
                }

                if (System.DateTime.TryParse(exifString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out date))
                {
                    this.Set(date);
                }
            }
        }

        #endregion

        #region Built-in Getters & Setters

        public System.DateTime CurrentDateTime
        {
            get { return currentDateTime; }
        }
        #endregion Built-in Getters & Setters

        #region Private Methods

        private void Set(System.DateTime dateTime)
        {
            currentDateTime = dateTime;
        }

        #endregion Private Methods

        #region Check Methods

        public bool IsValid
        {
            // A date that parses to exactly MinValue, or a constructor given MinValue, is also
            // reported invalid.
            get { return this.CurrentDateTime != System.DateTime.MinValue; }
        }

        #endregion Check Methods

        #region ToString Methods

        public override string ToString()
        {
            return this.CurrentDateTime.ToString(GLanguage.Tools.GetSentence("TiffDateString"));
        }

        #endregion
    }
}
