/*
 * Maps the columns named in an IIS log "#Fields:" header to their positions in the data lines that
 * follow, so values can be read by field.
 */
using System;
using System.Linq;

namespace Ixviro.Core.IIS
{
	public class LogIISFields
	{
		public LogIISFields(string line)
		{
			var inputParameters = line.Split(' ');

			// Enum values run from 0 in declaration order, so Get indexes this array directly by
			// (int)field.
			indexList = Enums.Get<EIISField>().Select(current => FindFieldIndex(current, inputParameters)).ToArray();
		}

		private int[] indexList;

		public static bool IsFieldsLine(string line)
		{
			if (line.StartsWith("#Fields:"))
				return true;

			return false;
		}

		public string Get(EIISField field, string[] line)
		{
			return line[indexList[(int)field]];
		}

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
		/// Turns member names into header names: s_ip becomes s-ip, and cs11User_Agent22 becomes
		/// cs(User-Agent).
		/// </summary>
		private static string ExctractFieldName(EIISField field)
		{
			var fieldName = field.ToString();

			fieldName = fieldName.Replace('_', '-');
			fieldName = fieldName.Replace("11", "(");
			fieldName = fieldName.Replace("22", ")");

			return fieldName;
		}

		private static int FindFieldIndex(EIISField field, string[] inputParameters)
		{
			var fieldName = ExctractFieldName(field);

			// Header token 0 is "#Fields:", so a name at token k is data column k-1. The usual
			// position is tried before the scan, and a name that is missing throws.
			if (inputParameters[(int)field + 1] == fieldName)
				return (int)field;

			for (int i = 0; i < inputParameters.Length; i++)
			{
				if (inputParameters[i] == fieldName)
					return i - 1;
			}

			throw new Exception("Kolon bulunamadı: " + fieldName);
		}
	}
}
