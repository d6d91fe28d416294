/*
 * Turns a bound value into text through Translator. With no parameter, the enum or the value's
 * text is looked up directly. With a parameter, the code builds a key from the value and appends
 * the parameter. Any lookup that throws falls back to the value's own text.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;

            var key = value + "";
            if (string.IsNullOrEmpty(parameter + ""))
            {
                try
                {
                    result = value is Enum ? Translator.GetString((Enum)value) : Translator.GetString(value + "");
                }
                catch
                {
                    result = value + "";
                }

                return result;
            }

            // An enum key is its type name, a separator and the member, so Color.Red with "_Tip"
            // becomes "Color", the separator, then "Red_Tip".
            if (value is Enum)
                key = value.GetType().Name + Module.ie<string>(1646180606u) + value;
            else
                key = value + "";

            // A null or empty non-enum value returns "" instead of looking up the parameter alone.
            if (string.IsNullOrEmpty(key))
                return "";
            else
                key += (parameter + "");

            try
            {
                result = Translator.GetString(key);
            }
            catch
            {
                result = value + "";
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
