/*
 * Computes a list height from two bound doubles: the first minus the second plus the numeric
 * parameter, never below 1.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Converters
{
    public class OperatorListHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var height1 = (double)values[0];
                var height2 = (double)values[1];
                // For example, 600 and 150 with parameter "-20" give 430. A non-double value or an
                // unparsable parameter lands in the catch and yields 1.
                return Math.Max(1, height1 - height2 + double.Parse(parameter + ""));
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
