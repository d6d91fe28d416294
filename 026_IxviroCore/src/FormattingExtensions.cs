/*
 * Formatting helpers that turn byte counts into scaled strings or value-unit pairs, capitalise
 * words, truncate text, and cap longs before converting them to another numeric type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Ixviro.Core
{
	using Exceptions;
	using Enums;

	public static class FormattingExtensions
	{
		public struct WeightInfo
		{
			public double Weight;
			public WeightUnits Unit;

			public WeightInfo(double weight, WeightUnits unit)
			{
				Weight = weight;
				Unit = unit;
			}
		}

		public static string GetFormatedSize(this long size, CultureInfo culture, int radix = 1024, string unit = "b", int decimalCount = 1)
		{
			string[] endings = { string.Empty, "k", "m", "g", "t" };

			double quotient = size;
			// Each pass divides by radix and moves up one suffix: with radix 1024 and unit "B",
			// 1536 becomes 1.5kB, and a value still at or above radix to the fifth power throws.
			for (int i = 0; i < endings.Length; i++)
			{
				if (quotient < radix)
					return Math.Round(quotient, decimalCount) + endings[i] + unit;

				quotient /= radix;
			}

			throw new InvalidArgumentException("Size type range", "Invalid value: " + size);
		}

		public static string GetFormatedSize(this long size)
		{
			return GetFormatedSize(size, Thread.CurrentThread.CurrentCulture, 1024, "B", 1);
		}

		public static WeightInfo GetAdjustedSize(this double size, WeightUnits unit, int decimalCount = 1)
		{
			WeightUnits returnUnit = unit;
			double adjusted = size;

			// While the amount is below 1, the unit steps down by dividing its numeric value by
			// 1024. While the amount exceeds 1024, it steps up by multiplying, so 2048 Byte
			// becomes 2 in the next unit.
			while (adjusted < 1 && returnUnit != WeightUnits.Byte)
			{
				adjusted *= 1024;
				returnUnit = (WeightUnits)((long)returnUnit / 1024);

				if (size > 1)
					return new WeightInfo(Math.Round(adjusted, decimalCount), returnUnit);
			}

			while (adjusted > 1024 && returnUnit != WeightUnits.TeraByte)
			{
				adjusted /= 1024;
				returnUnit = (WeightUnits)((long)returnUnit * 1024);
			}

			return new WeightInfo(Math.Round(adjusted, decimalCount), returnUnit);
		}

		public static string UpperCaseFirstWordsLetter(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			var delimiterList = new[] { ' ', '(', '-' };

			// All text is lowered first, and only the first letter at the start or after a space,
			// '(' or '-' is raised, so "hELLO (wORLD)" becomes "Hello (World)".
			string textLower = text.ToLowerInvariant();
			var chars = new List<char>();
			bool shouldUpper = true;
			foreach (var character in textLower.ToCharArray())
			{
				if (delimiterList.Contains(character))
				{
					shouldUpper = true;
					chars.Add(character);
					continue;
				}

				if (shouldUpper)
				{
					chars.Add(char.ToUpperInvariant(character));
					shouldUpper = false;
					continue;
				}

				chars.Add(character);
			}

			return new string(chars.ToArray());
		}

		public static string CheckTextLength(this string text, int maxlength)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			if (maxlength <= 0)
				return string.Empty;

			if (text.Length <= maxlength)
				return text;

			return text.Substring(0, maxlength);
		}

		public static T CastNumber<T>(this long number, long maxValue) where T : struct
		{
			// Only the upper bound is clamped, so 300 with maxValue 255 becomes 255 as a byte. A
			// value that still does not fit T makes Convert.ChangeType throw.
			return (T)Convert.ChangeType(number > maxValue ? maxValue : number, typeof(T));
		}
	}
}
