/*
 * Wraps a DateTime as an IPTC-style date. Text is parsed in the compact yyyyMMdd form first, then
 * as any invariant-culture date, and written back as yyyyMMdd. DateTime.MinValue marks an unset or
 * unparseable date, which IsValid reports.
 */
using System;
using System.Globalization;


namespace Ixviro.Media.Metadata.Iptc
{
    public class Date
    {
        #region Constructors

        public Date(DateTime dateTime)
        {
            this.SetDateTime(dateTime);
        }


        public Date(string iptcstring)
        {
            // Starting from MinValue means null, empty or unparseable input leaves the date
            // invalid instead of throwing.
            this.SetDateTime(DateTime.MinValue);

            if (string.IsNullOrEmpty(iptcstring) == false)
            {
                DateTime dt;
                if (DateTime.TryParseExact(iptcstring, "yyyyMMdd", CultureInfo.InvariantCulture,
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
            // Only the date part is written, e.g. 2021-03-05 14:00 gives 20210305, and an invalid
            // date gives 00010101.
            return this.CurrentDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Fields

        private DateTime m_DateTime;
        
        #endregion
    }
}
