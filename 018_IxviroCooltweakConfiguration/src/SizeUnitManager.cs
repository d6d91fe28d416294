namespace Ixviro.Cooltweak.Configuration
{
	using System;

	public static class SizeUnitManager
	{
		public static bool IsDecimal(SizeUnits unit)
		{
			// Only inch and percent take fractional values.
			if (unit != SizeUnits.Inch &&
				unit != SizeUnits.Percent
				)
				return false;

			return true;
		}

		public static Int32 ConvertToPixel(Double value, Int32 pixelDpi, Int32 unitDpi)
		{
			// Floors rather than rounds, so 1.5 inches at 96 pixel dpi over 1 unit dpi gives 144,
			// and 0.99 gives 0. A zero unitDpi divides by zero.
			return (Int32)Math.Floor(value * pixelDpi / unitDpi);
		}

		public static Int32 ConvertToPixel(Double value, SizeUnits unit)
		{
			// A length goes through its units to the inch and the resolution held for its unit:
			// 4 in at 96 dpi give 384 px, 100 mm at 300 dpi 1181 px.
			var perInch = GetUnitsPerInch(unit);
			if (perInch > 0)
				return ConvertToPixel(value / perInch, ConfigurationManager.Current.User.Preferences.Resolutions[unit].Dpi, 1);

			return ConvertToPixel(
					value,
					ConfigurationManager.Current.User.Preferences.Resolutions[SizeUnits.Pixel].Dpi,
					ConfigurationManager.Current.User.Preferences.Resolutions[unit].Dpi
				);
		}

		/// <summary>
		/// Units per inch of each length unit; 0 for pixels and percents.
		/// </summary>
		private static Double GetUnitsPerInch(SizeUnits unit)
		{
			switch (unit)
			{
				case SizeUnits.Inch: return 1;
				case SizeUnits.Millimetre: return 25.4;
				case SizeUnits.Picas: return 6;
				case SizeUnits.Dot: return 72;
				case SizeUnits.Twip: return 1440;
				default: return 0;
			}
		}
	}
}
