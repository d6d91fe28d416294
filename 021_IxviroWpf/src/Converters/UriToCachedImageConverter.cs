/*
 * Turns a bound path or address into a BitmapImage that is fully decoded when it is created. It
 * returns null for null or empty input and for any load failure, which is logged together with the
 * value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Ixviro.Core;

namespace Ixviro.Wpf.Converters
{
    [ValueConversion(typeof(Object), typeof(BitmapImage))]
    public class UriToCachedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            try
            {
                var str = value.ToString();

                if (!String.IsNullOrEmpty(str))
                {
                    // Text with a colon that is not already an absolute address gets a leading slash
                    // before it is turned into a Uri.
                    Uri absoluteUri;
                    if (str.Contains(@":") && !Uri.TryCreate(str, UriKind.Absolute, out absoluteUri))
                        str = @"/" + str;

                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(str, UriKind.RelativeOrAbsolute);
                    // OnLoad reads the whole image during EndInit and then releases the source, so
                    // the file is not held open; it must be set between BeginInit and EndInit.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();

                    return image;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("UriToCachedImageConverter hata oluştu!", ex, @"value: " + value);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so only one-way bindings can use this converter.
            throw new NotImplementedException(@"Path");
        }
    }
}
