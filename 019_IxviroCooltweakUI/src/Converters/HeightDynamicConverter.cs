/*
 * Computes a height from a multi-binding. It takes the first value, adds the numeric converter
 * parameter, subtracts every later value and keeps the result at least 1.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Converters
{
    public class HeightDynamicConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Each value must be a boxed double. An int, an unset value, no values, or a
                // missing or unparsable parameter throws, and the catch returns 1.
                var height = (double)values[0] + double.Parse(parameter + "");
                for (int j = 1; j < values.Length; j++)
                    height -= (double)values[j];

                // For example, 500 + "10" - 200 - 50 gives 260, while a negative result becomes 1.
                return Math.Max(1, height);
            }
            catch
            {
                return 1;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
