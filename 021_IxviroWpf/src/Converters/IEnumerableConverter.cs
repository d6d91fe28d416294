/*
 * Lets a single item or a collection bind where a sequence is expected, wrapping anything that is
 * not a collection in a one-element list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Ixviro.Wpf.Converters
{
    [ValueConversion(typeof(Object), typeof(IEnumerable))]
    public class IEnumerableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string is itself IEnumerable and passes through unwrapped; null becomes a list
            // holding one null.
            return value as IEnumerable ?? new List<Object> { value };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
