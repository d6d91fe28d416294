/*
 * Maps a culture to a single-byte text encoding and extracts a country code from a culture name.
 * GetCultureDefaultEncoding looks only at the culture's language, not its region, so every culture
 * that shares a language gets the same encoding. The two GetCountryCode overloads chain together:
 * the CultureInfo overload turns the culture into its name string and hands it to the string
 * overload, which does the actual parsing. Nothing here keeps state between calls.
 */
using System;
using System.Text;
using System.Globalization;
using System.Linq;

using Ixviro.Core.Exceptions;

namespace Ixviro.Core
{
    /// <summary>
    ///     Utilities for cultures and their encodings.
    /// </summary>
    public static class LocalizationUtils
    {
        /// <summary>
        ///     Gets the default encoding of the culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>The default encoding of the culture's language.</returns>
        public static Encoding GetCultureDefaultEncoding(this CultureInfo culture)
        {
            // A null culture is rejected up front because the switch below reads a property of it
            // and would otherwise fail with a less descriptive exception.
            if (culture == null)
            {
                throw new InvalidArgumentException("culture", "must be != null");
            }

            // Only the language part matters, so "de-AT" and "de-CH" both map through "de".
            // Lower-casing makes the case labels below the only spelling that has to be matched.
            string code = culture.TwoLetterISOLanguageName.ToLower();
            // Each case returns at once, so order among the cases does not matter. A duplicate
            // label would fail to compile, so each code maps to exactly one encoding. Labels such
            // as "x-kok", "x-sr" and "syr" only match if the culture reports exactly that string
            // as its language name.
            switch (code)
            {
                case "af":
                    return Encoding.GetEncoding(1252);
                case "ar":
                    return Encoding.GetEncoding(1256);
                case "az":
                    return Encoding.GetEncoding(1250);
                case "be":
                    return Encoding.GetEncoding(1251);
                case "bg":
                    return Encoding.GetEncoding(1251);
                case "bs":
                    return Encoding.GetEncoding(1250);
                case "ca":
                    return Encoding.GetEncoding(1252);
                case "zh":
                    // Passing 0 to Encoding.GetEncoding asks the framework for its default
                    // encoding instead of a fixed code page. Every language given 0 in this switch
                    // therefore depends on the machine or runtime it runs on.
                    return Encoding.GetEncoding(0);
                case "hr":
                    return Encoding.GetEncoding(1250);
                case "cs":
                    return Encoding.GetEncoding(1250);
                case "da":
                    return Encoding.GetEncoding(1252);
                case "dv":
                    return Encoding.GetEncoding(0);
                case "nl":
                    return Encoding.GetEncoding(1252);
                case "en":
                    return Encoding.GetEncoding(1252);
                case "et":
                    return Encoding.GetEncoding(1257);
                case "fo":
                    return Encoding.GetEncoding(1252);
                case "fa":
                    return Encoding.GetEncoding(0);
                case "fi":
                    return Encoding.GetEncoding(1252);
                case "fr":
                    return Encoding.GetEncoding(1252);
                case "gl":
                    return Encoding.GetEncoding(1252);
                case "ka":
                    return Encoding.GetEncoding(0);
                case "de":
                    return Encoding.GetEncoding(1252);
                case "el":
                    return Encoding.GetEncoding(1253);
                case "gu":
                    return Encoding.GetEncoding(0);
                case "he":
                    return Encoding.GetEncoding(1255);
                case "hi":
                    return Encoding.GetEncoding(0);
                case "hu":
                    return Encoding.GetEncoding(1250);
                case "is":
                    return Encoding.GetEncoding(1252);
                case "id":
                    return Encoding.GetEncoding(1252);
                case "it":
                    return Encoding.GetEncoding(1252);
                case "ja":
                    return Encoding.GetEncoding(0);
                case "kn":
                    return Encoding.GetEncoding(0);
                case "kk":
                    return Encoding.GetEncoding(1251);
                case "x-kok":
                    return Encoding.GetEncoding(0);
                case "ko":
                    return Encoding.GetEncoding(0);
                case "ky":
                    return Encoding.GetEncoding(1251);
                case "lv":
                    return Encoding.GetEncoding(1257);
                case "lt":
                    return Encoding.GetEncoding(1257);
                case "mk":
                    return Encoding.GetEncoding(1251);
                case "ms":
                    return Encoding.GetEncoding(1252);
                case "mr":
                    return Encoding.GetEncoding(0);
                case "mn":
                    return Encoding.GetEncoding(1251);
                case "nb":
                    return Encoding.GetEncoding(1252);
                case "nn":
                    return Encoding.GetEncoding(1252);
                case "pl":
                    return Encoding.GetEncoding(1250);
                case "pt":
                    return Encoding.GetEncoding(1252);
                case "pa":
                    return Encoding.GetEncoding(0);
                case "ro":
                    return Encoding.GetEncoding(1250);
                case "ru":
                    return Encoding.GetEncoding(1251);
                case "sa":
                    return Encoding.GetEncoding(0);
                case "x-sr":
                    return Encoding.GetEncoding(1251);
                case "sk":
                    return Encoding.GetEncoding(1250);
                case "sl":
                    return Encoding.GetEncoding(1250);
                case "es":
                    return Encoding.GetEncoding(1252);
                case "sw":
                    return Encoding.GetEncoding(1252);
                case "sv":
                    return Encoding.GetEncoding(1252);
                case "syr":
                    return Encoding.GetEncoding(0);
                case "ta":
                    return Encoding.GetEncoding(0);
                case "te":
                    return Encoding.GetEncoding(0);
                case "th":
                    return Encoding.GetEncoding(874);
                case "tr":
                    return Encoding.GetEncoding(1254);
                case "uk":
                    return Encoding.GetEncoding(1251);
                case "ur":
                    return Encoding.GetEncoding(1256);
                case "uz":
                    return Encoding.GetEncoding(1251);
                case "vi":
                    return Encoding.GetEncoding(1258);
                // Any language not listed, including the empty name of the invariant culture,
                // falls back to the same encoding as "en". So an unknown culture never raises an
                // error here.
                default:
                    return Encoding.GetEncoding(1252);
            }
        }

        /// <summary>
        ///     Gets the country code.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>The country code, or null.</returns>
        public static string GetCountryCode(this CultureInfo culture)
        {
            // A null culture yields null instead of throwing. This differs from
            // GetCultureDefaultEncoding, which throws on null.
            if (culture != null)
            {
                // ToString on a CultureInfo returns its name, such as "en-US", so the string
                // overload does all the parsing. The invariant culture's name is empty, so it ends
                // up as null.
                return culture.ToString().GetCountryCode();
            }

            return null;
        }

        /// <summary>
        ///     Gets the country code.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>The country code, or null if the culture names no country.</returns>
        public static string GetCountryCode(this string culture)
        {
            // Both null and empty names return null, which keeps the Contains and Split calls
            // below from running on a null string.
            if (string.IsNullOrEmpty(culture))
            {
                return null;
            }

            // A name without a hyphen, such as "fr", carries no region part, so the result is null
            // rather than the language code.
            if (culture.Contains("-"))
            {
                // Only the last hyphen-separated segment is taken. For "zh-Hant-TW" that is "TW";
                // for "sr-Latn" it is "Latn". In both cases the segment is passed through
                // CheckTextLength(2) before being returned. Split on a string that contains a
                // hyphen always yields at least two segments, so LastOrDefault is never null here.
                return culture.Split('-').LastOrDefault().CheckTextLength(2);
            }

            return null;
        }
    }
}
