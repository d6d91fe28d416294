/*
 * Builds a URI for an image in the current language. It puts the UI thread's two-letter language
 * code and the bound value into a format string.
 */
using System;
using System.Windows.Data;

namespace Ixviro.Cooltweak.UI.Converters
{
    using System.Globalization;
    using System.Threading;

    [ValueConversion(typeof(string), typeof(Uri))]
    public class LocalizedImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The code uses the thread's CurrentUICulture, not the culture argument passed in by
            // WPF, so a German UI supplies "de" here.
            return new Uri(string.Format(Module.hz<string>(2026148265u), Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, value), UriKind.RelativeOrAbsolute);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
