/*
 * Negates a boxed double for a binding; any other boxed type makes the unboxing cast throw, and
 * the error is logged and the value passed through unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Ixviro.Core;

namespace Ixviro.Wpf.Converters {
    [ValueConversion(typeof(double), typeof(double))]
    public class NumericOppositeConverter : IValueConverter {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
            Object result;
            try {
                // For example 2.5 gives -2.5, while a boxed int fails this cast.
                result = -1 * (double)value;
            }
            catch (Exception ex) {
                LogManager.LogError("Type not convertable", ex);
                result = value;
            }

            return result;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
