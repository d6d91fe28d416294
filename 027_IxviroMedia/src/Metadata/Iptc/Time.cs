/*
 * Wraps a DateTime as an IPTC-style time. Text is parsed as HHmmss with an optional zone suffix
 * first, then as any invariant-culture date or time, and written back as HHmmss. DateTime.MinValue
 * marks an unset or unparseable time, which IsValid reports.
 */
using System;
using System.Globalization;
using Ixviro.Tools;


namespace Ixviro.Media.Metadata.Iptc
{
    public class Time
    {
        #region Constructors

        public Time(DateTime dateTime)
        {
            this.SetDateTime(dateTime);
        }


        public Time(string iptcstring)
        {
            this.SetDateTime(DateTime.MinValue);

            if (string.IsNullOrEmpty(iptcstring) == false)
            {
                DateTime dt;
                // K accepts a trailing offset such as +0100 or Z, and a value with an offset is
                // converted to local time.
                if (DateTime.TryParseExact(iptcstring, "HHmmssK", CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces, out dt))
                    this.SetDateTime(dt);
                else if (DateTime.TryParse(iptcstring, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces,
                    out dt))
                    this.SetDateTime(dt);
            }
        }

        #endregion

        #region Properties

        public DateTime CurrentDateTime
        {
            get { return this.m_DateTime; }
        }

        private void SetDateTime(DateTime DateTime)
        {
            this.m_DateTime = DateTime;
        }

        public bool IsValid
        {
            get { return (this.CurrentDateTime != DateTime.MinValue); }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Writes hours, minutes and seconds only, e.g. 14:05:09 gives 140509, then removes any
            // Characters.PLUSSIGN occurrences.
            return this.CurrentDateTime.ToString("HHmmss").Replace(Characters.PLUSSIGN, string.Empty);
        }

        #endregion

        #region Fields

        private DateTime m_DateTime;

        #endregion
    }
}
