/*
 * Shows a double as whole-number text and turns edited text back into a double, with unparsable
 * text becoming 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixviro.Wpf.Converters
{
    [ValueConversion(typeof(double), typeof(String))]
    public class DoubleToIntegerStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast truncates toward zero, so 3.7 shows as "3" and -3.7 as "-3"; a value that
            // is not a boxed double throws.
            return ((int)(Double)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var inputValue = (String)value;

            Double convertedNumber;
            if (!Double.TryParse(inputValue, out convertedNumber))
            {
                convertedNumber = 0;
            }

            return convertedNumber;
        }
    }
}
