using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Collections;
using System.Linq;
using System.Globalization;

namespace Ixviro.Core
{
    /// <summary>
    /// Provides sundry convertion methods for the core namespace
    /// </summary>
    public static class ConvertionExtensions
    {
        private static readonly Regex IsIntegerRegex = new Regex(@"^-?[0-9]{1,30}$", RegexOptions.Compiled);
        private static readonly Regex IsFloatRegex = new Regex(@"^[-]?[0-9]{1,50}[.]{1}[0-9]{1,30}$", RegexOptions.Compiled);
        private static readonly Regex IsBoolRegex = new Regex(@"^\s*(true|on|yes|ok|1|false|off|no|0)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The epoch has DateTimeKind.Unspecified, and Subtract and AddSeconds ignore Kind, so
        /// timestamps count seconds since 1970-01-01 UTC only when the dates given are UTC.
        /// </summary>
        private static readonly DateTime unixDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        #region ToUnixTimestamp()

        /// <summary>
        /// Возвращает количество секунд, прошедших со времени UnixDate до указанной даты
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static double ToTimeStamp(this DateTime date)
        {
            // Fractions round up: 0.2 seconds after the epoch gives 1, and 1.2 seconds before it
            // gives -1.
            double timestamp = Math.Ceiling(date.Subtract(unixDate).TotalSeconds);
            return timestamp;
        }

        #endregion

        #region FromUnixTimeStamp()

        /// <summary>
        /// Возвращает дату (DateTime), которая наступит (наступила) через указанное число секунд.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime FromTimeStamp(this double timestamp)
        {
            // The result has DateTimeKind.Unspecified, whatever kind the timestamp was taken from.
            var date = unixDate.AddSeconds(timestamp);
            return date;
        }

        #endregion

        /// <summary>
        /// Returns the compatible type for deserialized instance of value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Type AnalyseType(this String value)
        {
            // Null and empty strings count as text.
            if (string.IsNullOrEmpty(value))
                return typeof(string);

            // This runs before the boolean check, so "1" and "0" come back as Int32 rather than
            // bool. Up to 30 digits pass the pattern, and those beyond the Int64 range, such as
            // twenty nines, fail TryParse and are reported as double.
            if (IsIntegerRegex.IsMatch(value))
            {
                Int64 int64;
                if (!Int64.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out int64))
                    return typeof(double);
                // -2147483648 to 2147483647 gives Int32; 3000000000 gives Int64.
                if (int64 >= (-2147483647 - 1) && int64 <= 2147483647)
                    return typeof(Int32);
                return typeof(Int64);
            }

            // A dot with digits on both sides is required: "1.5" matches, while "1.", ".5" and
            // "1e5" do not and end as string.
            if (IsFloatRegex.IsMatch(value))
            {
                double @double = double.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
                // Only magnitude is tested, not precision, so "0.1234567890123" still reports
                // float.
                if (@double >= float.MinValue && @double <= float.MaxValue)
                    return typeof(float);
                return typeof(double);
            }

            // White space around the word is allowed here but not in the numeric patterns, so " 1
            // " reports bool while "1" reports Int32.
            if (IsBoolRegex.IsMatch(value))
            {
                return typeof(bool);
            }

            return typeof(string);
        }


        #region Parse

        /// <summary>
        /// Returns the <see cref="T"/> instance which represents conversion of given string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T Parse<T>(this string value)
        {
            // Null or empty input gives default(T), e.g. 0 for int, without asking any converter.
            T val = default(T);
            if (!string.IsNullOrEmpty(value))
            {
                // ConvertFrom without a culture argument parses with the current culture.
                var converter = TypeDescriptor.GetConverter(typeof (T));
                val = (T) converter.ConvertFrom(value);
            }
            return val;
        }

        #endregion

        #region Convertion

        /// <summary>
        /// Converts the value into specified type using specified culture format.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(this object value, IFormatProvider culture)
        {
            // Unlike the overload taking a default value, null input throws here.
            if (value == null)
                throw new InvalidCastException("There is no simple way to convert a null reference to the specified type.");
            return (T)value.ConvertTo(typeof(T), culture);
        }

        /// <summary>
        /// Converts the value into specified type using current culture format.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(this object value)
        {
            // Uses the invariant culture.
            return ConvertTo<T>(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the value into specified type using current culture format.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(this object value, T defaultValue)
        {
            return ConvertTo<T>(value, CultureInfo.InvariantCulture, defaultValue);
        }

        /// <summary>
        /// Converts the value into specified type using specified culture format.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="culture"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(this object value, IFormatProvider culture, T defaultValue)
        {
            // Only null selects defaultValue; a value that fails to convert still throws
            // InvalidCastException.
            if (value == null)
                return defaultValue;
            return (T)value.ConvertTo(typeof(T), culture);
        }

        /// <summary>
        /// Converts the value into specified type using specified culture format
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public static object ConvertTo(this object value, Type type, IFormatProvider culture)
        {
            try
            {
                // Checked first, so any value converts to string through Convert.ToString.
                if (type == typeof(string))
                    return System.Convert.ToString(value, culture);

                if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    // Null or empty text for a Nullable target gives null; otherwise conversion
                    // goes on with the underlying type, e.g. int for int?.
                    if (string.IsNullOrEmpty(value + ""))
                        return null;
                    var nullableConverter = new NullableConverter(type);
                    type = nullableConverter.UnderlyingType;
                }

                if (type.IsEnum)
                {
                    int n;
                    // Numeric text goes straight to Enum.ToObject, so numbers with no named member
                    // are accepted too.
                    if (int.TryParse(value.ToString(), out n))
                        return Enum.ToObject(type, n);

                    string[] names = Enum.GetNames(type);
                    // A name is accepted ignoring case only when exactly one member matches;
                    // otherwise control falls through to ChangeType at the end.
                    if (names.Count(e => e.ToLowerInvariant() == (value + "").ToLowerInvariant()) == 1)
                        return Enum.Parse(type, value.ToString(), true);
                }

                if (type == typeof(TimeSpan))
                {
                    // Parsed without the given culture.
                    return TimeSpan.Parse(value.ToString());
                }

                if (type == typeof(DateTimeOffset))
                {

                    return DateTimeOffset.Parse(value.ToString(), culture);
                }

                if (type == typeof(Guid))
                {
                    Guid guid = Guid.Empty;

                    try
                    {
                        // Text that does not parse as a Guid falls through to ChangeType at the
                        // end.
                        return new Guid(value + "");
                    }
                    catch
                    {
                    }
                }

                return System.Convert.ChangeType(value, type, culture);
            }
            catch (Exception ex)
            {
                // Every failure surfaces as InvalidCastException carrying the original exception
                // as inner exception.
                throw new InvalidCastException(string.Format("Cannot convert value {0} from type {1} to type {2}.", value, value.GetType(), type), ex);
            }
        }

        /// <summary>
        /// Converts the value into specified type using current culture format.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object ConvertTo(this object value, Type type)
        {
            return value.ConvertTo(type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region ToBitArray

        /// <summary>
        /// Converts the integer value to the binary counterpart in bit array
        /// </summary>
        /// <param name="numeral"></param>
        /// <returns></returns>
        public static BitArray ToBitArray(this int numeral)
        {
            // Bit 0 of the result is the least significant bit and the array always has 32 bits: 5
            // gives true, false, true, then 29 false.
            var array = new[] { numeral };
            return new BitArray(array);
        }

        #endregion

        #region ToInt32

        /// <summary>
        /// Converts the binary value in bit array to the valued integer form.
        /// </summary>
        /// <param name="binary"></param>
        /// <returns></returns>
        public static int ToInt32(this BitArray binary)
        {
            if (binary == null)
                throw new Core.Exceptions.InvalidOperationException("Binary value to convert is null", "Please provide a valid BitArray object or new valid instance for processing.");

            // Up to 32 bits are accepted; shorter arrays fill only the low bits, and a set bit 31
            // makes the result negative.
            if (binary.Length > 32)
                throw new Core.Exceptions.InvalidOperationException("Binary value to convert is null", "The value to convert should be less than Int.Max(4 byte) ");

            var result = new int[1];
            binary.CopyTo(result, 0);

            return result[0];
        }
        #endregion

        #region GetExceptin()

        /// <summary>
        /// Walks the InnerException chain, ex included, and returns the first exception of type T,
        /// or null when none is found. Only InnerException is followed, so the other inner
        /// exceptions of an AggregateException are not searched.
        /// </summary>
        public static T GetException<T>(this Exception ex) where T : Exception
        {
            if (ex == null)
                return default(T);
            if (ex is T)
                return ex as T;
            if (ex.InnerException != null)
                return GetException<T>(ex.InnerException);
            return default(T);
        }

        #endregion
    }
}
