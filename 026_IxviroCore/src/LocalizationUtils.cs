/*
 * Picks a default text encoding for a culture's language, and pulls a two-letter country part out
 * of a culture name.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Ixviro.Core
{
	using Exceptions;

	public static class LocalizationUtils
	{
		public static Encoding GetCultureDefaultEncoding(this CultureInfo culture)
		{
			if (culture == null)
				throw new InvalidArgumentException("culture", "Culture Info should be provited.");

			// Only the two-letter language decides, so fr-CA also gets iso-8859-1, and unlisted
			// languages get UTF-8.
			switch (culture.TwoLetterISOLanguageName.ToLower())
			{
				case "tr":
				case "en":
				case "es":
				case "nl":
				case "pt":
				case "it":
				case "ja": 
					return Encoding.GetEncoding("utf-8");
				case "ru": return Encoding.GetEncoding("windows-1251");
				case "el": return Encoding.GetEncoding("windows-1253");
				case "pl": return Encoding.GetEncoding("iso-8859-2");
				case "de": return Encoding.GetEncoding("iso-8859-3");
				case "fr": return Encoding.GetEncoding("iso-8859-1");
				case "zh": return Encoding.GetEncoding("GB2312");
			}

			return Encoding.GetEncoding("utf-8");
		}

		public static string GetCountryCode(this CultureInfo culture)
		{
			return culture == null ? null : culture.ToString().GetCountryCode();
		}

		public static string GetCountryCode(this string culture)
		{
			if (string.IsNullOrEmpty(culture))
				return null;

			// The last hyphen part is cut to two characters, so "en-US" gives "US". A name without
			// a hyphen, such as "en", gives null.
			if (culture.Contains("-"))
				return culture.Split('-').LastOrDefault().CheckTextLength(2);

			return null;
		}
	}
}
