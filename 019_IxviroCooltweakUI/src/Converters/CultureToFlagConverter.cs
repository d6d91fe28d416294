/*
 * Maps a bound CultureInfo to a flag BitmapImage whose URI comes from a format string. Any value
 * that is not a culture gives null.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace Ixviro.Cooltweak.UI.Converters
{
    [ValueConversion(typeof(object), typeof(BitmapImage))]
    public class CultureToFlagConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueCulture = value as CultureInfo;
            if (valueCulture != null)
                return new BitmapImage(new Uri(string.Format(Module.ic<string>(2256441690u), valueCulture.ToString().Substring(3).ToLowerInvariant()), UriKind.RelativeOrAbsolute));

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
