/*
 * Passes a bound value through only when its text matches a regular expression given as the
 * converter parameter, otherwise yielding the target type's default or null. Both directions apply
 * the same test, and with no parameter the value passes through untouched.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Ixviro.Core;

namespace Ixviro.Wpf.Converters
{
    [ValueConversion(typeof(Object), typeof(Object))]
    public class MaskedTextboxConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var @return = value;
            // Concatenating with "" turns a null parameter into an empty string, so no mask means
            // no check.
            var mask = parameter + "";
            if (!String.IsNullOrEmpty(mask))
            {
                // A mask written as "/pattern/" has its slashes removed before compiling.
                // ConvertBack does the same.
                if (mask.StartsWith(@"/") && mask.EndsWith(@"/"))
                    mask = mask.Substring(1, mask.Length - 2);

                try
                {
                    // IsMatch finds the pattern anywhere in the text unless the mask carries ^ and
                    // $ anchors, so a mask of "[0-9]+" accepts "a1".
                    if (new Regex(mask).IsMatch(value + ""))
                        @return = value;
                    else
                        @return = targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
                }
                catch (Exception e)
                {
                    // An invalid pattern ends up here, and the value is returned unchanged rather
                    // than blanked.
                    LogManager.LogError("MaskedTextboxConverterhata oluştu!", e);
                    @return = value;
                }
            }

            return @return;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var @return = value;
            var mask = parameter + "";
            if (!String.IsNullOrEmpty(mask))
            {
                if (mask.StartsWith(@"/") && mask.EndsWith(@"/"))
                    mask = mask.Substring(1, mask.Length - 2);

                try
                {
                    // The test is the same as in Convert, so a rejected edit writes the default,
                    // such as 0 for an int target, back to the source.
                    if (new Regex(mask).IsMatch(value + ""))
                        @return = value;
                    else
                        @return = targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
                }
                catch (Exception e)
                {
                    LogManager.LogError("MaskedTextboxConverterBack hata oluştu!", e);
                    @return = value;
                }
            }

            return @return;
        }
        #endregion
    }
}
