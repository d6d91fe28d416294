using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Reflection;

using Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;

namespace Ixviro.Core
{
    public static class FormattingExtensions
    {
        /// <summary>
        /// <para>Biriminden bağımsız olarak bayt, kilobayt, megabayt, gigabayt gibi boyutları belirtilen formata çevirir.</para>
        /// <para>Converts bytes, kilobytes, megabytes, gigabytes etc. into specified format independently from the unit.</para>
        /// </summary>
        /// <param name="size">Boyut / Size</param>
        /// <param name="culture">Bölge ayarı. Boyutu virgülle ayıracak veya nokta ile.. / Culture. To use comma or point..</param>
        /// <param name="radix">Bir sonraki birim ile aradaki fark. Örneğin; 1024 Bayt = 1 Kilobayt / The difference between one unit and other</param>
        /// <param name="unit">Birim. Varsayılan olarak Bayt / Unit. Byte is default</param>
        /// <param name="decimalCount">Virgülden sonraki basamak sayısı / The count of the digits after comma</param>
        /// <returns>Formatlanmış boyut. / Formatted size.</returns>
        public static string GetFormatedSize(this long size, CultureInfo culture, int radix = 1024, string unit = "B", int decimalCount = 1)
        {
            string[] postfixs = new string[] { string.Empty, "K", "M", "G", "T" };
            int postfixIndex = 0;
            double d_size = size;

            // Runs while the value still reaches one radix and a prefix slot remains. A size of
            // radix^5 or more (1024^5 with the default) leaves the index at 5, past the last
            // prefix, and is rejected below. Negative sizes never enter the loop and print with no
            // prefix.
            while (d_size >= radix && postfixIndex < postfixs.Length)
            {
                d_size = (d_size / radix);
                postfixIndex += 1;
            }

            if (postfixIndex >= postfixs.Length)
                throw new InvalidArgumentException("size", "Size is too big: " + size);

            // Example: 1536 with radix 1024 divides once, giving 1.5 and prefix "K", so the result
            // is "1.5 KB" or "1,5 KB" depending on the culture's decimal separator.
            return Math.Round(d_size, decimalCount).ToString(culture) + " " + postfixs[postfixIndex] + unit;
        }

        /// <summary>
        /// <para>Biriminden bağımsız olarak bayt, kilobayt, megabayt, gigabayt gibi boyutları bulunduğunuz bölgeye göre formatlar.</para>
        /// <para>Converts bytes, kilobytes, megabytes, gigabytes etc. into specified format independently from the unit.</para>
        /// </summary>
        /// <param name="size">Boyut / Size</param>
        /// <returns>Formatlanmış boyut. / Formatted size.</returns>
        public static string GetFormatedSize(this long size)
        {
            return GetFormatedSize(size, Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Ağırlık birimine göre ağırlığı hesaplar ve en uygun birime göre ağırlığı formatlar.
        /// Calculates the weight according to specified unit and formats it to the most appropriate unit.
        /// </summary>
        /// <param name="size">Boyut / Size</param>
        /// <param name="unit">Ağırlık Birimi / Weight Unit</param>
        /// <param name="decimalCount">Virgülden sonraki basamak sayısı / The cound of the digit after comma</param>
        public static WeightInfo GetAdjustedSize(this double size, WeightUnits unit, int decimalCount = 1)
        {
            var adjustedUnit = unit;
            var adjustedSize = size;

            // Byte is the floor, so zero or negative sizes fall all the way down to Byte and keep
            // their value.
            while (adjustedSize < 1)
            {
                if (adjustedUnit == WeightUnits.Byte)
                    break;

                // Steps one unit down by dividing the enum value by 1024, so the WeightUnits
                // members are expected to be successive powers of 1024. Example: 0.5 KiloByte
                // becomes 512 Byte.
                adjustedUnit = (WeightUnits)((long)adjustedUnit / 1024);
                adjustedSize = adjustedSize * 1024;
            }

            // Strictly greater, so exactly 1024 stays in the current unit. TeraByte is the
            // ceiling, so larger values stay in TeraByte with a large number.
            while (adjustedSize > 1024)
            {
                if (adjustedUnit == WeightUnits.TeraByte)
                    break;

                adjustedUnit = (WeightUnits)((long)adjustedUnit * 1024);
                adjustedSize = adjustedSize / 1024;
            }

            return new WeightInfo(Math.Round(adjustedSize, decimalCount), adjustedUnit);
        }

        public struct WeightInfo
        {
            public double Weight;
            public WeightUnits Unit;

            public WeightInfo(double weight, WeightUnits unit)
            {
                Weight = weight;
                Unit = unit;
            }
        }

        /// <summary>
        /// Cümleleri büyük harfle başlatır.
        /// Starts the sentences with capital.
        /// </summary>
        /// <param name="text">Cümle / Sentence</param>
        /// <param name="culture">Bölge ayarı. Boşsa Invariant Culture kullanılır. / Culture. If null Invariant Culture is used.</param>
        /// <returns>Düzeltilmiş cümle. / Corrected sentence.</returns>
        public static string ToSentenceCase(this string text, CultureInfo culture = null)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            string result = "";
            string[] splittedSentences = (text ?? "").Split(new char[] {'.'});

            for (int i = 0; i < splittedSentences.Length; i++)
            {
                string sentence = splittedSentences[i];
                int start = sentence.Length - sentence.TrimStart().Length;

                if (i > 0)
                    result = result + ".";

                // Empty or blank segments, such as those from consecutive or trailing periods, are kept as they are.
                // Each other segment gets its first non-blank character upper-cased and the rest
                // lower-cased.
                if (start == sentence.Length)
                {
                    result = result + sentence;
                    continue;
                }

                if (culture != null)
                    result = result + sentence.Substring(0, start) + (sentence[start].ToString() ?? "").ToUpper(culture) + sentence.Substring(start + 1).ToLower(culture);
                else
                    result = result + sentence.Substring(0, start) + sentence[start].ToString().ToUpperInvariant() + sentence.Substring(start + 1).ToLowerInvariant();
            }

            return result;
        }

        /// <summary>
        /// Metnin belirli bir uzunluktan fazla olması durumunda metni belirtilen uzunlukta keser.
        /// Cuts the text at the specified length if text length is greater than the specified length.
        /// </summary>
        /// <param name="text">Metin / Text</param>
        /// <param name="maxlength">Kesilecek uzunluk / Length to cut</param>
        /// <returns>Kesilmiş metin / Cut Text</returns>
        public static string CheckTextLength(this string text, int maxlength)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            if (text.Length <= maxlength)
                return text;

            // Checked only after the length test, so null or empty input is returned as is even
            // for a non-positive length.
            if (maxlength <= 0)
                return string.Empty;

            return text.Substring(0, maxlength);
        }

        public static T CastNumber<T>(this double number, double minValue = double.MinValue, double maxValue = double.MaxValue)
            where T : struct
        {
            double result;

            // Reads the public static MaxValue and MinValue fields of T, which the built-in
            // numeric types expose. A struct without them leaves the caller's bounds untouched.
            FieldInfo currTypeMaxValue = typeof (T).GetField("MaxValue", BindingFlags.Static | BindingFlags.Public);
            FieldInfo currTypeMinValue = typeof (T).GetField("MinValue", BindingFlags.Static | BindingFlags.Public);

            if (currTypeMinValue != null)
            {
                double typeMinValue = (double)Convert.ChangeType(currTypeMinValue.GetValue(null), typeof(double));

                // Keeps the tighter of the caller's bound and the type's bound, so the clamped
                // value always fits T and ChangeType cannot overflow for types that declare
                // limits.
                if (typeMinValue > minValue)
                    minValue = typeMinValue;
            }

            double typeMaxValue = 0;
            if (currTypeMaxValue != null)
            {
                typeMaxValue = (double)Convert.ChangeType(currTypeMaxValue.GetValue(null), typeof(double));

                if (typeMaxValue < maxValue)
                    maxValue = typeMaxValue;
            }

            result = number;

            if (result < minValue)
                result = minValue;
            else if (result > maxValue)
                result = maxValue;

            if (currTypeMaxValue != null && result >= typeMaxValue)
                return (T)currTypeMaxValue.GetValue(null);

            // For integral targets ChangeType rounds to nearest, with halves to even, instead of
            // truncating. Example: 300.7 as byte clamps to 255, and 2.5 as int becomes 2.
            return (T) Convert.ChangeType(result, typeof (T));
        }

        public static T CastNumber<T>(this long number, long minValue = long.MinValue, long maxValue = long.MaxValue)
            where T : struct
        {
            // Every overload widens to double. Above 2^53, long and ulong values and bounds can
            // lose low-order digits before clamping.
            return(CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this ulong number, ulong minValue = ulong.MinValue, ulong maxValue = ulong.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this float number, float minValue = float.MinValue, float maxValue = float.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this int number, int minValue = int.MinValue, int maxValue = int.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this uint number, uint minValue = uint.MinValue, uint maxValue = uint.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this short number, short minValue = short.MinValue, short maxValue = short.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this ushort number, ushort minValue = ushort.MinValue, ushort maxValue = ushort.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this byte number, byte minValue = byte.MinValue, byte maxValue = byte.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        public static T CastNumber<T>(this sbyte number, sbyte minValue = sbyte.MinValue, sbyte maxValue = sbyte.MaxValue)
            where T : struct
        {
            return (CastNumber<T>((double)number, (double)minValue, (double)maxValue));
        }

        /// <summary>
        /// Zaman arasını formatlar.
        /// Formats the timespan.
        /// </summary>
        /// <param name="span">Zaman aralığı. / Timespan.</param>
        /// <param name="translations">
        /// Ms, S, M, H yerine kullanılacak dizgileri içerir. Dört öğe içermiyorsa varsayılanlar kullanılır.
        /// Contains the strings used instead of Ms, S, M, H. If it doesn't contain four items, the defaults are used.
        /// </param>
        public static string GetFormatedDuration(this TimeSpan span, IList<string> translations = null)
        {
            string result = "";
            int seconds;
            int minutes;
            double millis;

            // The indexes are fixed as 0 for milliseconds, 1 for seconds, 2 for minutes and 3 for
            // hours, so a list of any other length is replaced rather than partly used.
            if (translations == null || translations.Count != 4)
                translations = new List<string> { "Ms", "S", "M", "H" };

            millis = span.TotalMilliseconds;

            // Below one second the value is shown as whole milliseconds. Below one minute it is
            // shown as seconds with one decimal.
            if (millis < 1000)
                return ((int) Math.Round(millis)) + translations[0];
            else if (millis < 60000)
                return Math.Round((millis / 1000), 1) + translations[1];

            // Rounded to whole seconds. Minutes and hours below are derived from this value, so
            // all parts agree. Example: 3725000 ms gives 3725 s and 62 min, printed as "1H 2M 5S".
            seconds = (int) Math.Round(millis/1000);
            minutes = seconds / 60;

            if (millis < (60 * 60 * 1000))
            {
                result = minutes + translations[2];

                // Zero components are left out, so 120000 ms prints as "2M".
                if (seconds % 60 > 0)
                    result = result + " " + (seconds % 60) + translations[1];

                return result;
            }

            result = (minutes / 60) + translations[3];

            if (minutes % 60 > 0)
                result = result + " " + (minutes % 60) + translations[2];

            if (seconds % 60 > 0)
                result = result + " " + (seconds % 60) + translations[1];

            return result;
        }

        /// <summary>
        /// Dosya yolunu sıkıştatır. Örn; c:/users/username/documents/test.txt -&gt; c:/users/.../documents/test.txt
        /// </summary>
        /// <param name="path">Dosya yolu / Path</param>
        /// <param name="maxLength">Azami uzunluk / Maximum length</param>
        /// <param name="ellipsis">Daha fazla doçu simgesi / More icon</param>
        public static string GetCompactPath(this string path, int maxLength, string ellipsis = " ... ")
        {
            if (string.IsNullOrEmpty(path))
                return path;

            if (path.Length < maxLength)
                return path;

            string[] parts = path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            bool startsWithSlash = path.StartsWith("/") || path.StartsWith("\\");

            int frontParts = 0;
            // Half the parts rounded up. Each pass handles one part from the end and one from the
            // start, which covers every part of an odd count.
            if (parts.Length % 2 != 0)
                frontParts = (parts.Length / 2) + 1;
            else
                frontParts = (parts.Length / 2);

            var startItems = new List<string>();
            var endItems = new List<string>();
            bool isBackEnded = false, isFrontEnded = false;

            // Reserves room for the leading separator. Every accepted part adds one more for its
            // own separator.
            int currentLenght = startsWithSlash ? 2 : 0;
            // Room left after the ellipsis and its surrounding separator.
            int finalMaxLength = maxLength - (ellipsis ?? "").Length - 1;

            for (int i = 0; i < frontParts; i++)
            {
                if (isFrontEnded & isBackEnded)
                    break;

                // The end is tried before the start in each pass, so the trailing parts, such as
                // the file name, get space first. Once one side overflows it stops taking parts,
                // while the other side may continue.
                if (isBackEnded || currentLenght + parts[parts.Length - i - 1].Length > finalMaxLength)
                    isBackEnded = true;
                else
                {
                    currentLenght = currentLenght + parts[parts.Length - i - 1].Length + 1;
                    endItems.Insert(0, parts[parts.Length - i - 1]);
                }

                if (isFrontEnded || currentLenght + parts[i].Length > finalMaxLength)
                    isFrontEnded = true;
                else
                {
                    currentLenght = currentLenght + parts[i].Length + 1;
                    startItems.Add(parts[i]);
                }
            }

            // Always rebuilt with '/' as the separator, whichever separator the input used.
            return string.Join("", 
                new string[] 
                { 
                    (startsWithSlash ? "/" : ""),
                    string.Join("/", startItems), 
                    "/", ellipsis, "/", 
                    string.Join("/", endItems) 
                });
        }

        /// <summary>
        /// Semantik olarak atılacak kesme kelimeyi de dikkate alarak belirli bir uzunluktan daha az yapar.
        /// Cuts text by respecting semantic unimportant words.
        /// </summary>
        /// <param name="text">Dizge. / String</param>
        /// <param name="maxLength">Dizgenin azami uzunluğu. / Maximum length of the string.</param>
        /// <param name="suffix">Kesinti olduğunu bildiren bilgi. / Cut info string.</param>
        public static string WordWiseCut(this string text, int maxLength, string suffix = " ...")
        {
            // Text length left once the suffix is reserved.
            int newLength = maxLength - (suffix ?? "").Length;
            string result;
            char[] importantText = new List<char>()
            {
                ' ', ',', ';', '.', '-', '\''
            }.ToArray();

            if (maxLength <= 0)
                return string.Empty;

            if (string.IsNullOrEmpty(text))
                return string.Empty;

            if (text.Length <= maxLength)
                return text;

            // If the suffix alone does not fit, the text is cut hard to maxLength with no suffix.
            if (newLength <= 0)
                return text.Substring(0, maxLength);

            result = text.Substring(0, newLength);

            // The cut counts as landing inside a word only when neither the last kept character
            // nor the next dropped one is a separator. Example: "Hello world again" with maxLength
            // 12 keeps "Hello wo". Both 'o' and 'r' are letters, so it backs off to the space and
            // returns "Hello ...".
            if (!importantText.Contains(result[result.Length - 1]) && (text.Length <= result.Length || !importantText.Contains(text[result.Length])))
            {
                int lastIndex = result.LastIndexOfAny(importantText);

                // A separator at position 0 is ignored, so the cut is never shortened to an empty
                // string.
                if (lastIndex > 0)
                    result = result.Substring(0, lastIndex);
            }

            return result + suffix;
        }
    }
}
