/*
 * Converts a bound value to the Type given as the converter parameter through the Ixviro.Core
 * ConvertTo extension, returning null when no Type is given or when the conversion throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixviro.Core;

namespace Ixviro.Wpf.Converters
{
    [ValueConversion(typeof(Object), typeof(Object))]
    public class TypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // In XAML the parameter must be a Type object, such as one from x:Type; a type name
            // written as plain text fails this cast and gives null.
            var toType = parameter as Type;
            if (toType == null)
                return null;

            object convertedObject;

            try
            {
                convertedObject = value.ConvertTo(toType);
            }
            catch (Exception e)
            {
                LogManager.LogError("Tip dönüşüm hatası oluştu!", e);
                convertedObject = null;
            }

            return convertedObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
