/*
 * Returns the offset that centers an object in a container: half the container width minus half
 * the object width. NaN is the answer whenever the inputs are unusable.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace Ixviro.Cooltweak.UI.Converters
{
    public class TooltipCenterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly two values are required. FirstOrDefault returns a non-null result only when
            // some binding is still DependencyProperty.UnsetValue, and that case also gives NaN.
            if (values == null || values.Length != 2 || values.FirstOrDefault((v) => v == DependencyProperty.UnsetValue) != null)
                return double.NaN;

            try
            {
                //Calculate the middle minus the object width/2
                double centerWidth = ((double)values[0]) * 0.5;
                double objWidth = ((double)values[1]) * 0.5;
                // For example, a container of 300 and an object of 100 give 150 - 50 = 100. A
                // non-double value throws, and the catch returns NaN.
                return centerWidth - objWidth;
            }
            catch
            {
                return double.NaN;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
