/*
 * Passes a bound collection through only when it has at least one element. It returns null for
 * empty collections and for values that are not IEnumerable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;

namespace Ixviro.Cooltweak.UI.Converters
{
    public class NullIfEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumerable = value as System.Collections.IEnumerable;

            if (enumerable == null)
                return null;

            // Only one MoveNext call is made, so the collection is never fully walked. Strings
            // count as IEnumerable, so "" gives null.
            if (enumerable.GetEnumerator().MoveNext())
                return value;
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
