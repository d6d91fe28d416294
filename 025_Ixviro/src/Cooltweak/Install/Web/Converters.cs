/*
 * Provides two one-way WPF binding converters: one maps how "truthy" a value is to Visibility, and
 * the other tests whether a binding value matches the converter parameter as text.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Ixviro.Cooltweak.Install.Web
{
	[ValueConversion(typeof(object), typeof(Visibility))]
	public class VisibilityConverter : IValueConverter
	{
		public bool Invert { get; set; }

		/// <summary>
		/// Bool true, a non-zero Int32, a non-empty string or any other non-null object gives
		/// Visible, otherwise Collapsed; Invert swaps the result, so 0 with Invert set becomes
		/// Visible.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Visibility? v;

			v = null;
			if(value is bool)
			{
				v = ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
			}
			else if(value is Int32)
			{
				v = ((Int32)value) != 0 ? Visibility.Visible : Visibility.Collapsed;
			}
			else if(value is string)
			{
				v = !string.IsNullOrEmpty(value.ToString()) ? Visibility.Visible : Visibility.Collapsed;
			}
			else 
			{
				v = value != null ? Visibility.Visible : Visibility.Collapsed;
			}

			if(v.HasValue)
			{
				return Invert ? (v.Value == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed) : v.Value;
			}
			else
			{
				return Invert ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	[ValueConversion(typeof(object), typeof(bool))]
	public class StringEqualityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// string.Concat turns null into an empty string, so a null value equals a null or
				// empty parameter, and an int 2 equals the parameter "2".
				return string.Concat(parameter) == string.Concat(value);
			}
			catch
			{
				return false;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException("ValueEqualityConverter.ConvertBack: cette opération n'est pas implémentée");
		}
	}

}
