/*
 * Maps an enum source to a boolean for bindings where each control names one enum member as its
 * parameter; ConvertBack writes that member back only for the matching boolean, and IsInverted
 * flips both directions.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace Ixviro.Wpf.Converters {
    public abstract class EnumToBoolConverter<T> : IValueConverter
         where T : struct, IConvertible {
        public bool IsInverted { get; set; }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
            // Compared as integers: the source is unboxed to int and the parsed member goes
            // through ToInt32.
            bool val = (int)value == ExtractParameterValue(parameter).ToInt32(culture);
            return IsInverted ? !val : val;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
            Object noChange = Binding.DoNothing;
            T val = ExtractParameterValue(parameter);
            // The unchecked side leaves the source alone: the option checked in its place sets it.
            return IsInverted ? ((bool)value ? noChange : val) : ((bool)value ? val : noChange);
        }

        protected T ExtractParameterValue(Object param) {
            T result = default(T);
            // Concatenating turns a null parameter into an empty string, so it returns default(T)
            // without parsing.
            var p = param + string.Empty;

            if (!string.IsNullOrEmpty(p)) {
                result = (T)Enum.Parse(typeof(T), p, true);
            }

            return result;
        }
    }
}
