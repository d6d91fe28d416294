/*
 * Shows a bound value as text, blanking integers that are zero or less. Every other value passes
 * through as its string form.
 */
using System;
using System.Windows.Data;

namespace Ixviro.Cooltweak.UI.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class NonNumericLabelDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int i;
            // For example, "5" shows "5", while "0" and "-3" show empty. "abc" and "2.5" fail the
            // parse and show as they are, and null becomes "".
            if (int.TryParse(value + "", out i))
                return (i > 0) ? value + "" : "";
            else
                return value + "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
