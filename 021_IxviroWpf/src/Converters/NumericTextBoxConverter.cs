/*
 * Lets bound values through in both directions only when their text looks like an integer or, when
 * IsDecimal is set, a decimal number.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Ixviro.Wpf.Converters
{
    [ValueConversion(typeof(Object), typeof(Object))]
    public class NumericTextboxConverter : IValueConverter
    {
        private static Regex IntegerRegex = new Regex(@"^\-?[0-9]*$", RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled);
        /// <summary>
        /// Every part of both patterns is optional, so "-", "." and "-." all match, and only '.' is
        /// accepted as the separator whatever the culture.
        /// </summary>
        private static Regex DecimalRegex = new Regex(@"^\-?[0-9]*\.?[0-9]*$", RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled);

        public bool IsDecimal { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strVal = value + "";

            // Empty text maps to the target type's default, such as 0 for an int, before the
            // pattern test is reached.
            if (String.IsNullOrEmpty(strVal))
            {
                if (targetType.IsValueType)
                    return Activator.CreateInstance(targetType);
                else
                    return null;
            }

            // A mismatch yields null even for value-type targets, and a match returns the original
            // object, not a parsed number.
            return (IsDecimal ? DecimalRegex : IntegerRegex).IsMatch(strVal) ? value : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strVal = value + "";

            if (String.IsNullOrEmpty(strVal))
            {
                if (targetType.IsValueType)
                    return Activator.CreateInstance(targetType);
                else
                    return null;
            }

            return (IsDecimal ? DecimalRegex : IntegerRegex).IsMatch(strVal) ? value : null;
        }
        #endregion
    }
}
