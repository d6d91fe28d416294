/*
 * Text converters for bindings: sentence case, upper case, lower case and plain ToString. Each
 * turns null into an empty string before converting, and the casing converters hand edited text
 * back unchanged, so the casing shown in the view is not written to the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixviro.Core;

namespace Ixviro.Wpf.Converters
{
    [ValueConversion(typeof(String), typeof(String))]
    public class StringToSentenceCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding's culture is passed on to the Ixviro.Core ToSentenceCase extension.
            return (value + "").ToSentenceCase(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value + "";
        }
    }

    [ValueConversion(typeof(String), typeof(String))]
    public class StringToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Casing follows the binding culture, so under Turkish culture "i" becomes "İ" rather
            // than "I".
            return (value + "").ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value + "";
        }
    }

    [ValueConversion(typeof(String), typeof(String))]
    public class StringToLowerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value + "").ToLower(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value + "";
        }
    }

    [ValueConversion(typeof(Object), typeof(String))]
    public class ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any object becomes its ToString text, and null gives "".
            return value + "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since ConvertBack throws.
            throw new NotImplementedException();
        }
    }
}
