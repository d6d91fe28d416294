/*
 * Builds layout values from several bound doubles: a full Rect, a Rect at the origin sized by
 * width and height, or a Thickness that sets only the left and top margins. Each converter logs
 * any failure and falls back to an all-zero result, and none supports ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ixviro.Core;

namespace Ixviro.Wpf.Converters
{
    public class RectangleConverter : IMultiValueConverter
    {
        public object Convert(Object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Values come in x, y, width, height order and must be boxed doubles; an int,
                // fewer than four values or a negative size throws and ends in the catch.
                return new Rect((Double)values[0], (Double)values[1], (Double)values[2], (Double)values[3]);
            }
            catch (Exception ex)
            {
                LogManager.LogError("RectangleConverter hata oluştu!", ex);
                return new Rect(0, 0, 0, 0);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class RectangleSizeConverter : IMultiValueConverter
    {
        public object Convert(Object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Object @return;

            try
            {
                // values[0] is the width and values[1] the height, and the rectangle always starts
                // at 0,0.
                @return = new Rect(0, 0, (double)values[0], (double)values[1]);
            }
            catch (Exception ex)
            {
                LogManager.LogError("RectangleSizeConverter hata oluştu!", ex);
                @return = new Rect(0, 0, 0, 0);
            }

            return @return;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class MarginTopLeftConverter : IMultiValueConverter
    {
        public object Convert(Object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[0] sets the left margin and values[1] the top, while right and bottom
                // stay 0.
                return new Thickness((Double)values[0], (Double)values[1], 0, 0);
            }
            catch (Exception ex)
            {
                LogManager.LogError("RectangleConverter hata oluştu!", ex);
                return new Thickness(0, 0, 0, 0);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
