/*
 * Wraps a DateTime for a date field stored as eight digits (year, month, day). It is read from
 * text or written back with SerializationFormat. DateTime.MinValue marks a date that is missing or
 * could not be parsed, and IsValid reports it.
 */
namespace Ixviro.Media.Metadata.Iptc
{
    using System;
    using System.Globalization;

    public class Date
    {
        public const string SerializationFormat = "yyyyMMdd";

        public DateTime CurrentDateTime { get; private set; }

        public bool IsValid
        {
            get { return CurrentDateTime != DateTime.MinValue; }
        }

        public Date(DateTime dateTime)
        {
            CurrentDateTime = dateTime;
        }

        public Date(string iptcstring)
        {
            // MinValue is set first, so null, empty or unparseable text leaves IsValid false.
            CurrentDateTime = DateTime.MinValue;

            if (string.IsNullOrEmpty(iptcstring))
            {
                return;
            }

            DateTime result;
            // The strict eight-digit form is tried first. The looser culture-invariant parse runs
            // only if that fails, so text in another recognised date layout still yields a value.
            if (DateTime.TryParseExact(iptcstring, SerializationFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                CurrentDateTime = result;
            }
            else if (DateTime.TryParse(iptcstring, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                CurrentDateTime = result;
            }
        }

        public override string ToString()
        {
            return CurrentDateTime.ToString(SerializationFormat, CultureInfo.InvariantCulture);
        }
    }
}
