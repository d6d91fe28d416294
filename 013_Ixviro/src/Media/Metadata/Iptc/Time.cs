/*
 * Holds a time of day with its UTC offset, parsed from text or written back as hours, minutes,
 * seconds and offset. DateTime.MinValue stands for missing or unparseable input and makes IsValid
 * false.
 */
namespace Ixviro.Media.Metadata.Iptc
{
    using System;
    using System.Globalization;

    public class Time
    {
        public const string SerializationFormat = "HHmmsszzz";

        public DateTime CurrentDateTime { get; private set; }

        public bool IsValid
        {
            get { return CurrentDateTime != DateTime.MinValue; }
        }

        public Time(DateTime dateTime)
        {
            CurrentDateTime = dateTime;
        }

        public Time(string iptcstring)
        {
            CurrentDateTime = DateTime.MinValue;

            if (string.IsNullOrEmpty(iptcstring))
            {
                return;
            }

            DateTime result;

            // The exact format is tried first and the general invariant parse is the fallback; if
            // both fail, the value stays MinValue.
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
            // The zzz specifier writes the offset with a colon, which Replace removes: 14:30:05 at
            // +02:00 becomes 143005+02:00 and then 143005+0200.
            return CurrentDateTime.ToString("HHmmsszzz").Replace(@":", "");
        }
    }
}
