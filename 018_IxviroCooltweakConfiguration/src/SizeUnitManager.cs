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
			return ConvertToPixel(
					value,
					ConfigurationManager.Current.User.Preferences.Resolutions[SizeUnits.Pixel].Dpi,
					ConfigurationManager.Current.User.Preferences.Resolutions[unit].Dpi
				);
		}
	}
}
