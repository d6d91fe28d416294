/*
 * Reads IIS W3C text log files line by line and turns each request line into a typed record.
 * LogIISFields maps every known field to its column index by scanning a "#Fields:" directive,
 * LogIISLine splits a data line and reads date, client IP, URI, query, cookie and status codes
 * through that map, and LogIIS is a file-backed enumerator that feeds lines through both. Column
 * maps are rebuilt whenever a new "#Fields:" directive appears, so data lines are always read with
 * the most recent layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Ixviro.Core.IIS
{
    /// <summary>
    /// Enum.GetValues returns values sorted by underlying value, so for EIISField the sequence
    /// follows declaration order, which the fields array relies on.
    /// </summary>
    public static class Enums
    {
        public static IEnumerable<T> Get<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }

    public class LogIISFields
    {
        /// <summary>
        /// Declaration order matters: a field's number is its default column, and GetIndex checks
        /// the header token one place after it. Names here turn into header names, "_" to "-" and
        /// "cs11"/"22" to "cs(" and ")", so cs11Cookie22 matches "cs(Cookie)".
        /// </summary>
        public enum EIISField
        {
            date,
            time,
            s_ip,
            cs_method,
            cs_uri_stem,
            cs_uri_query,
            s_port,
            cs_username,
            c_ip,
            cs11User_Agent22,
            cs11Cookie22,
            cs11Referer22,
            sc_status,
            sc_win32_status,
            sc_bytes,
            cs_bytes
        }

        /// <summary>
        /// fields[n] is the data-line column for the EIISField whose value is n.
        /// </summary>
        private int[] fields;

        /// <summary>
        /// Splitting on single spaces puts "#Fields:" at token 0 and field names from token 1 on;
        /// every field in EIISField must be found or GetIndex throws.
        /// </summary>
        public LogIISFields(String line)
        {
            var split = line.Split(new char[] { ' ' });
            fields = Enums.Get<EIISField>().Select(m => GetIndex(m, split)).ToArray();
        }

        public static Boolean IsFieldsLine(String line)
        {
            if (line.StartsWith("#Fields: "))
                return true;
            return false;
        }

        public String Get(EIISField field, String[] line)
        {
            return line[fields[(Int32)field]];
        }

        #region Private Methods

        private static String GetField(EIISField field)
        {
            return field.ToString().Replace('_', '-').Replace("cs11", "cs(").Replace("22", ")");
        }

        /// <summary>
        /// Fast path: if header token field+1 already holds the name, the column equals the field's
        /// own number. Otherwise a name found at header token i means data column i-1, because
        /// "#Fields:" takes token 0; for example "c-ip" at token 5 gives column 4.
        /// </summary>
        private static Int32 GetIndex(EIISField field, String[] line)
        {
            var name = GetField(field);
            if (line[(Int32)field + 1] != name)
            {
                for (Int32 i = 0; i < line.Length; i++)
                {
                    if (line[i] == name)
                        return i - 1;
                }
                throw new Exception("IIS field not found: " + name);
            }
            return (Int32)field;
        }

        #endregion
    }

    /// <summary>
    /// Parses one data line eagerly in the constructor; the map passed in must be non-null and
    /// match the line's layout.
    /// </summary>
    public class LogIISLine
    {
        LogIISFields fields;

        public DateTime Date { get; protected set; }
        public String IpClient { get; protected set; }
        public String Uri { get; protected set; }
        public String UriQuery { get; protected set; }
        public String Cookie { get; protected set; }
        public int HttpStatus { get; protected set; }
        public int Win32Status { get; protected set; }

        public LogIISLine(LogIISFields fields, String line)
        {
            this.fields = fields;
            var split = line.Split(new Char[] { ' ' });
            var date = fields.Get(LogIISFields.EIISField.date, split);
            var time = fields.Get(LogIISFields.EIISField.time, split);
            // Date and time are joined with "-" and parsed as one value in the invariant culture;
            // anything not in this exact shape throws FormatException.
            Date = DateTime.ParseExact(date + "-" + time, "yyyy-MM-dd-HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            IpClient = fields.Get(LogIISFields.EIISField.c_ip, split);
            Uri = fields.Get(LogIISFields.EIISField.cs_uri_stem, split);
            UriQuery = fields.Get(LogIISFields.EIISField.cs_uri_query, split);
            Cookie = fields.Get(LogIISFields.EIISField.cs11Cookie22, split);
            // Both status columns must hold integers; Convert.ToInt32 throws FormatException on
            // any other text.
            HttpStatus = Convert.ToInt32(fields.Get(LogIISFields.EIISField.sc_status, split));
            Win32Status = Convert.ToInt32(fields.Get(LogIISFields.EIISField.sc_win32_status, split));
        }
    }

    /// <summary>
    /// GetEnumerator returns the object itself, so there is one shared cursor; a foreach disposes
    /// it at loop end, which closes the stream.
    /// </summary>
    class LogIIS : IEnumerable<LogIISLine>, IEnumerator<LogIISLine>
    {
        private readonly String Filename;
        private readonly FileStream stream;

        /// <summary>
        /// The date comes from characters 2 to 7 of the file name read as yyMMdd; a shorter name
        /// makes Substring throw and non-digits make ParseExact throw.
        /// </summary>
        public DateTime LogDate { get { return DateTime.ParseExact(GetDatePart(Filename), "yyMMdd", System.Globalization.CultureInfo.InvariantCulture); } }
        private static String GetDatePart(String filename) { return filename.Substring(2, 6); }

        public LogIIS(String filePath)
        {
            Filename = Path.GetFileName(filePath);
            // FileShare.ReadWrite lets the log be opened while another process still holds it open
            // for writing.
            stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            reader = new StreamReader(stream);
        }

        #region IEnumerable Implementation
        public IEnumerator<LogIISLine> GetEnumerator() { return this; }
        IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }
        #endregion

        #region IEnumerator Implementation
        private StreamReader reader;
        private LogIISLine actual = null;
        private LogIISFields fields;

        public LogIISLine Current { get { return actual; } }
        object IEnumerator.Current { get { return Current; } }

        public void Dispose() { stream.Close(); }
        /// <summary>
        /// Directive lines are skipped, and each "#Fields:" line replaces the column map, so a
        /// "#Fields:" line must come before the first data line. Returns true at the next data line
        /// and false at end of file.
        /// </summary>
        public Boolean MoveNext()
        {
            var line = reader.ReadLine();
            while (line != null)
            {
                if (line[0] == '#')
                {
                    if (LogIISFields.IsFieldsLine(line))
                        fields = new LogIISFields(line);
                    line = reader.ReadLine();
                }
                else
                { actual = new LogIISLine(fields, line); return true; }
            }
            return false;
        }
        /// <summary>
        /// Clears Current and wraps the same stream in a new reader.
        /// </summary>
        public void Reset() { actual = null; reader = new StreamReader(stream); }
        #endregion

    }
}
