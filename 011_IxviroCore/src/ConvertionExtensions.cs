using System;
using ConvExceptions = Ixviro.Core.Exceptions;

namespace Ixviro.Core
{
    using System.Collections;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Provides extensions for conversion.
    /// </summary>
    public static class ConvertionExtensions
    {
        private static readonly Regex intPattern;
        private static readonly Regex floatPattern;
        private static readonly Regex guidPattern;
        private static readonly DateTime unixEpoch;

        static ConvertionExtensions()
        {
            floatPattern = new Regex(@"^[-+]?([0-9]+\.[0-9]*|\.[0-9]+)([eE][-+]?[0-9]+)? *[ £€$Ł¤¥ƒ]?$", RegexOptions.Compiled);
            intPattern = new Regex(@"^[-+]?[0-9]+$", RegexOptions.Compiled);
            guidPattern = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        }

        /// <summary>
        /// Converts a DateTime to an unix timestamp.
        /// </summary>
        /// <param name="date">A date.</param>
        /// <returns>An unix timestamp.</returns>
        public static double ToTimeStamp(this DateTime date)
        {
            // Ceiling rounds any fractional second up, so 1.2 seconds after the epoch gives 2. The
            // Kind of the date is ignored: a local time is measured as if it were on the same
            // clock as the epoch.
            return Math.Ceiling(date.Subtract(unixEpoch).TotalSeconds);
        }

        /// <summary>
        /// Converts an unix timestamp to a DateTime.
        /// </summary>
        /// <param name="timestamp">An unix timestamp.</param>
        /// <returns>A date.</returns>
        public static DateTime FromTimeStamp(this double timestamp)
        {
            // The result has DateTimeKind.Unspecified, like the epoch it is added to. A negative
            // timestamp yields a date before the epoch.
            return unixEpoch.AddSeconds(timestamp);
        }

        /// <summary>
        /// Returns the age of a person by his days of birth.
        /// </summary>
        /// <param name="birthDate">
        /// The birth date.
        /// </param>
        /// <returns>
        /// The age.
        /// </returns>
        public static int GetAge(this DateTime birthDate)
        {
            var now = int.Parse(DateTime.Now.ToString("yyyyMMdd"), CultureInfo.InvariantCulture);
            var birth = int.Parse(birthDate.ToString("yyyyMMdd"), CultureInfo.InvariantCulture);
            // Each date is packed as the integer yyyyMMdd. The month and day part is always below
            // 10000, so integer division leaves only whole years, and a year counts only once the
            // anniversary is reached. A difference of 339999 gives 33 and 340000 gives 34.
            // DateTime.Now is local time.
            return (now - birth) / 10000;
        }

        /// <summary>
        /// Analyses the <paramref name="value"/> and returns the appropriate <see cref="T:System.Type"/>.
        /// </summary>
        /// <param name="value">The value as string, that should be analysed.</param>
        /// <returns>The corrensponding <see cref="T:System.Type"/>.</returns>
        public static Type AnalyseType(this string value)
        {
            // Null and empty text are both classified as string.
            if (string.IsNullOrEmpty(value))
            {
                return typeof(string);
            }

            if (intPattern.IsMatch(value))
            {
                // The pattern allows any number of digits, so text beyond the long range is
                // reported as double.
                long @int;
                if (!long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out @int))
                {
                    return typeof(double);
                }

                // Integers outside the Int32 range are reported as long; everything else as int.
                if (@int < int.MinValue || @int > int.MaxValue)
                {
                    return typeof(long);
                }

                return typeof(int);
            }

            if (floatPattern.IsMatch(value))
            {
                var @double = double.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);

                // Values outside the float range are reported as double; everything else as float,
                // even when precision would be lost.
                if (@double < float.MinValue || @double > float.MaxValue)
                {
                    return typeof(double);
                }

                return typeof(float);
            }

            if (guidPattern.IsMatch(value))
            {
                Guid guid;
                if (Guid.TryParse(value, out guid))
                {
                    return typeof(Guid);
                }
            }

            return typeof(string);
        }

        /// <summary>
        /// Converts the string to the given generic type.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="value">The string value to convert.</param>
        /// <returns>The value coverted to the given <typeparamref name="T"/>.</returns>
        public static T Parse<T>(this string value)
        {
            // Null or empty text returns default(T), for example 0 for int and null for reference
            // types.
            T val = default(T);

            if (!string.IsNullOrEmpty(value))
            {
                var tc = TypeDescriptor.GetConverter(typeof(T));
                // The TypeDescriptor converter parses with the current culture and throws if it
                // cannot convert the text.
                val = (T)tc.ConvertFrom(value);
            }

            return val;
        }

        /// <summary>
        /// Converts the object to the given generic <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="value">The value.</param>
        /// <param name="culture">The conversion culture.</param>
        /// <returns>The value coverted to the given type <typeparamref name="T"/>.</returns>
        /// <exception cref="System.InvalidCastException">
        /// The value cannot be null.
        /// or
        /// conversion error.
        /// </exception>
        public static T ConvertTo<T>(this object value, IFormatProvider culture)
        {
            // Unlike the overloads taking a default value, null is rejected here instead of being
            // mapped to a fallback.
            if (value == null)
            {
                throw new InvalidCastException("The value cannot be null.");
            }

            return (T)value.ConvertTo(typeof(T), culture);
        }

        /// <summary>
        /// Converts the object to the given generic <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="value">The value.</param>
        /// <returns>The value coverted to the given type <typeparamref name="T"/>.</returns>
        /// <exception cref="System.InvalidCastException">
        /// The value cannot be null.
        /// or
        /// conversion error.
        /// </exception>
        public static T ConvertTo<T>(this object value)
        {
            return value.ConvertTo<T>(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the value to the given generic <typeparamref name="T"/> type and uses the default value on error.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value, which is returned on error.</param>
        /// <returns>The value coverted to the given type <typeparamref name="T"/> or the <paramref name="defaultValue"/> value on error.</returns>
        public static T ConvertTo<T>(this object value, T defaultValue)
        {
            return value.ConvertTo(CultureInfo.InvariantCulture, defaultValue);
        }

        /// <summary>
        /// Converts the value to the given generic <typeparamref name="T"/> type and uses the default value on error.
        /// </summary>
        /// <typeparam name="T">The target type.</typeparam>
        /// <param name="value">The value.</param>
        /// <param name="culture">The conversion culture.</param>
        /// <param name="defaultValue">The default value, which is returned on error.</param>
        /// <returns>The value coverted to the given type <typeparamref name="T"/> or the <paramref name="defaultValue"/> value on error.</returns>
        public static T ConvertTo<T>(this object value, IFormatProvider culture, T defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }

            // Every conversion failure, whatever its exception type, is turned into the default
            // value.
            try
            {
                return (T)value.ConvertTo(typeof(T), culture);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts a given <paramref name="value"/> to a specific <paramref name="type"/>.
        /// </summary>
        /// <param name="value">The value, which should be converted.</param>
        /// <param name="type">The target type.</param>
        /// <param name="culture">The conversion culture.</param>
        /// <returns>The converted value.</returns>
        /// <exception cref="System.InvalidCastException">Cannot convert: { value } { value.GetType() } to { type }.</exception>
        public static object ConvertTo(this object value, Type type, IFormatProvider culture)
        {
            try
            {
                // String targets are handled first, so no parsing is attempted. Convert.ToString
                // returns an empty string for null.
                if (type == typeof(string))
                {
                    return Convert.ToString(value, culture);
                }

                if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    // Concatenating with "" turns null into an empty string, so both null and
                    // empty text become a null Nullable.
                    if (string.IsNullOrEmpty("" + value))
                    {
                        return null;
                    }

                    // From here on the conversion targets the underlying type, for example int for
                    // int?.
                    type = new NullableConverter(type).UnderlyingType;
                }

                if (type.IsEnum)
                {
                    var num = -1;
                    // Numeric text is replaced by an int, so Enum.IsDefined checks it as a value
                    // rather than as a name. For example "2" is tested against the defined values.
                    if (int.TryParse(value.ToString(), out num))
                    {
                        value = num;
                    }

                    if (Enum.IsDefined(type, value))
                    {
                        // The ignoreCase argument means names with different casing still parse.
                        return Enum.Parse(type, value.ToString(), true);
                    }

                    var lowerValue = ("" + value).ToLowerInvariant();
                    // A case-insensitive name is accepted only when exactly one enum name matches
                    // it. Names differing only in case do not pass. Otherwise control falls
                    // through to Convert.ChangeType.
                    if (Enum.GetNames(type).Count(name => name.ToLowerInvariant() == lowerValue) == 1)
                    {
                        return Enum.Parse(type, value.ToString(), true);
                    }
                }

                if (type == typeof(TimeSpan))
                {
                    // TimeSpan and DateTimeOffset are handled explicitly because
                    // Convert.ChangeType does not support them. TimeSpan.Parse uses the current
                    // culture, not the one passed in.
                    return TimeSpan.Parse(value.ToString());
                }

                if (type == typeof(DateTimeOffset))
                {
                    return DateTimeOffset.Parse(value.ToString(), culture);
                }

                if (type == typeof(Guid))
                {
                    try
                    {
                        // Invalid Guid text is not fatal here. It falls through to
                        // Convert.ChangeType, and that failure is then wrapped below.
                        return new System.Guid("" + value);
                    }
                    catch
                    {
                    }
                }

                return Convert.ChangeType(value, type, culture);
            }
            catch (Exception ex)
            {
                // All failures surface as InvalidCastException, with the original exception kept
                // as InnerException.
                throw new InvalidCastException(string.Format("Cannot convert: {0} {1} to {2}.", value, value != null ? value.GetType() : null, type), ex);
            }
        }

        /// <summary>
        /// Converts the object to the given <paramref name="type" />.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="type">The target type.</param>
        /// <returns>The value coverted to the given b<paramref name="type" />.</returns>
        /// <exception cref="System.InvalidCastException">conversion error.</exception>
        public static object ConvertTo(this object value, Type type)
        {
            return value.ConvertTo(type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a 32-bit signed integer to it's binary representation.
        /// </summary>
        /// <param name="numeral">The nummeral we want to present in it's binary form. Eg. '22 as int'.</param>
        /// <returns>The presentation of the given numeral as an binary value.</returns>
        public static BitArray ToBitArray(this int numeral)
        {
            // Bit 0 of the result is the least significant bit of the integer, and the array
            // always has 32 bits. For example 22 sets bits 1, 2 and 4.
            return new BitArray(new[] { numeral });
        }

        /// <summary>
        /// Converts a 32-bit signed integer's binary representation to it's numeral.
        /// </summary>
        /// <param name="binary">The nummeral we want to present in it's binary form. Eg. '22 as int'.</param>
        /// <returns>The numeral presentation a the given <paramref name="binary"/> value.</returns>
        /// <exception cref="Exceptions.InvalidOperationException">
        /// The given binary cannot be null.
        /// or
        /// The value exceeds the limit of the numeral (Integer32-bit will store a maximum of 32 child bits)
        /// </exception>
        public static int ToInt32(this BitArray binary)
        {
            if (binary == null)
            {
                throw new ConvExceptions.InvalidOperationException(Messages.Exceptions.CONVERTION.BINARY_VALUE_CANNOT_BE_NULL, Messages.Exceptions.CONVERTION.BINARY_VALUE_CANNOT_BE_NULL);
            }

            // Longer arrays cannot fit into one Int32. Shorter arrays are accepted, and their
            // missing upper bits come out as zero.
            if (binary.Length > 32)
            {
                throw new ConvExceptions.InvalidOperationException(Messages.Exceptions.CONVERTION.BINARY_VALUE_CANNOT_BE_NULL, Messages.Exceptions.CONVERTION.VALUE_EXCEEDS_INTEGER_LIMIT);
            }

            int[] array = new int[1];
            // CopyTo packs the bits in the same order that ToBitArray produced them, so the two
            // methods round-trip.
            binary.CopyTo(array, 0);
            return array[0];
        }

        /// <summary>
        /// Gets the typed exception.
        /// </summary>
        /// <typeparam name="T">The type of the exception.</typeparam>
        /// <param name="ex">The exception.</param>
        /// <returns>T returns an exception of the type given or null.</returns>
        public static T GetException<T>(this Exception ex)
            where T : Exception
        {
            // This walks only the InnerException chain, from the outermost exception inward, and
            // returns the first exception assignable to T. For example, an ArgumentNullException
            // is returned when T is ArgumentException.
            if (ex == null)
            {
                return null;
            }
            else if (ex is T)
            {
                return ex as T;
            }
            else if (ex.InnerException != null)
            {
                return ex.InnerException.GetException<T>();
            }

            return default(T);
        }

        /// <summary>
        /// String to int.
        /// </summary>
        /// <param name="text">The given text.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns>Returns a converted int or the fallback value.</returns>
        public static int ToInt(this string text, int fallbackValue = 0)
        {
            int result;
            if (!string.IsNullOrEmpty(text))
            {
                // TryParse uses the current culture and allows a leading sign and surrounding
                // white space. Text that is out of range also falls back.
                if (!int.TryParse(text, out result))
                {
                    result = fallbackValue;
                }

                return result;
            }

            result = fallbackValue;
            return result;
        }

        /// <summary>
        /// String to DateTime.
        /// </summary>
        /// <param name="text">The given text.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns>Returns a converted DateTime or the fallback value.</returns>
        public static DateTime ToDateTime(this string text, DateTime fallbackValue)
        {
            DateTime result;
            if (!string.IsNullOrEmpty(text))
            {
                // Parsing uses the current culture, so the same text can give different dates or
                // fail on other machines.
                if (!DateTime.TryParse(text, out result))
                {
                    result = fallbackValue;
                }

                return result;
            }

            result = fallbackValue;
            return result;
        }
    }
}
