/*
 * Loads the bound path as a thumbnail BitmapImage decoded 250 pixels high. An empty path is
 * swapped for a default path. A load that fails is logged and retried through the same method with
 * that default.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;
using Ixviro.Core;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Converters
{
    [ValueConversion(typeof(object), typeof(BitmapImage))]
    public class LiveEditorThumbConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Adding "" turns null into an empty string, which LoadImage then replaces with its
            // default path.
            return LoadImage(value + "", 250);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException(Module.ib<string>(2833029898u));
        }

        #endregion

        private BitmapImage LoadImage(string path, int? desiredHeight = null)
        {
            if (string.IsNullOrEmpty(path))
                path = Module.ie<string>(3364483442u);

            // A path containing the checked marker gets a prefix before it is turned into a URI.
            if (path.Contains(Module.ib<string>(1126743019u)))
                path = Module.ib<string>(1079046071u) + path;

            //source code https://stackoverflow.com/questions/473797/wpf-how-can-i-scale-an-imagesource-without-having-to-load-it-more-than-once
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                // Decoding straight to 250 pixels keeps memory small. With OnLoad, the whole image
                // is read at EndInit, so the file is not held open afterwards.
                bitmap.DecodePixelHeight = 250;
                bitmap.EndInit();
                return bitmap;
            }
            catch (Exception ex)
            {
                LogManager.LogError(Module.ib<string>(3333847852u), ex, Module.ic<string>(3602210416u) + path);
                // A path with this ending gives null. Any other failing path calls
                // LoadImage(null), which retries with the default path.
                if (path.EndsWith(Module.ib<string>(3119211586u)))
                    return null;
                return LoadImage(null);
            }
        }
    }
}
