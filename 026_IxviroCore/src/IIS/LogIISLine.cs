/*
 * Reads one IIS log data line into typed values, using column positions taken from the header that
 * precedes it.
 */
using System;
using System.Globalization;

namespace Ixviro.Core.IIS
{
	public class LogIISLine
	{
		public LogIISLine(LogIISFields fields, string line)
		{
			// Splitting on single spaces assumes that no value in the line contains a space.
			string[] inputParameters = line.Split(' ');

			string date = fields.Get(LogIISFields.EIISField.date, inputParameters);
			string time = fields.Get(LogIISFields.EIISField.time, inputParameters);

			// The date and time columns are joined and parsed with the invariant culture, so any
			// other layout throws FormatException. Status columns go through Convert.ToInt32.
			Date = DateTime.ParseExact(date + " " + time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			IpClient = fields.Get(LogIISFields.EIISField.c_ip, inputParameters);
			Uri = fields.Get(LogIISFields.EIISField.cs_uri_stem, inputParameters);
			UriQuery = fields.Get(LogIISFields.EIISField.cs_uri_query, inputParameters);
			Cookie = fields.Get(LogIISFields.EIISField.cs11Cookie22, inputParameters);
			HttpStatus = Convert.ToInt32(fields.Get(LogIISFields.EIISField.sc_status, inputParameters));
			Win32Status = Convert.ToInt32(fields.Get(LogIISFields.EIISField.sc_win32_status, inputParameters));
		}

		public DateTime Date { get; protected set;  }

		public string IpClient { get; protected set; }

		public string Uri { get; protected set; }

		public string UriQuery { get; protected set; }

		public string Cookie { get; protected set; }

		public int HttpStatus { get; protected set; }

		public int Win32Status { get; protected set; }
	}
}
