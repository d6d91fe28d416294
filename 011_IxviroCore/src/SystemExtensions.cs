/*
 * Holds general helpers: order-preserving removal of duplicates from a list, null-aware comparison
 * of LINQ to SQL Binary values, case-insensitive string matching, and conversion of text to and
 * from WPF Color values. GetColor tries hexadecimal text first, then comma-separated byte lists,
 * then the names of the Colors class. Those names are read once by reflection into a static
 * dictionary. Text that fits none of these forms yields Transparent. Three marker attributes for
 * tagging methods are declared as well.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System;
using System.Reflection;
using System.Windows.Media;
using Ixviro.Core.Enums;

namespace Ixviro.Core
{
	/// <summary>
	/// Use this tag on methods that are still in implementation process.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
	sealed public class NotImplementedAttribute : Attribute
	{
		public NotImplementedAttribute() { }
	}

	/// <summary>
	/// Use this tag on methods that are already implementated, but they need a revision check which means they are likely to be a buggy.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
	sealed public class NotTestedAttribute : Attribute
	{
		public NotTestedAttribute() { }
	}

	/// <summary>
	/// Use this tag on methods that are already implementated and revised. But they need to be proved
	/// with a unit test since they are important methods that can be used in several places.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
	sealed public class NotUnitTestedAttribute : Attribute
	{
		public NotUnitTestedAttribute() { }
	}

	public static class CollectionsExtensions
	{
		/// <summary>
		/// Keeps the first occurrence of each element, in the original order. The dictionary serves
		/// only as a record of seen elements, and its values are never read. A null list yields a
		/// new empty list rather than null.
		/// </summary>
		public static List<T> RemoveDuplicates<T>(this List<T> inputList)
		{
			Dictionary<T, int> dictionary = new Dictionary<T, int>();

			List<T> finalList = new List<T>();
			if (inputList == null)
				return finalList;

			foreach (var temp in inputList)
			{
				if (!dictionary.ContainsKey(temp))
				{
					dictionary.Add(temp, 0);
					finalList.Add(temp);
				}
			}
			return finalList;
		}

		/// <summary>
		/// Two nulls count as equal and a single null as unequal. Otherwise the arrays from ToArray
		/// are compared through the byte-array AreEqual extension.
		/// </summary>
		public static bool AreEqual(this Binary binA, Binary binB)
		{
			if (binA == null)
			{
				return binB == null;
			}
			else
			{
				if (binB == null)
				{
					return false;
				}
				else
				{
					return binA.ToArray().AreEqual(binB.ToArray());
				}
			}
		}

		public static bool IsInList(this string me, IEnumerable<string> stringList)
		{
			if (me == null)
				return false;

			if (stringList == null)
				return false;

			// Matching ignores case under the invariant culture, so "abc" is found in a list
			// holding "ABC". A null string or a null list gives false.
			return stringList.Contains(me, StringComparer.InvariantCultureIgnoreCase);
		}
	}

	public class StringInvariantEqualityComparer : System.Collections.Generic.IEqualityComparer<string>
	{
		#region IEqualityComparer<string> Members

		public bool Equals(string x, string y)
		{
			return (StringComparer.InvariantCultureIgnoreCase.Compare(x, y) == 0);
		}

		/// <summary>
		/// The string is lowercased invariantly before hashing, so "Red" and "RED" get the same
		/// hash, as Equals treats them as equal. Null and empty strings both hash to 0.
		/// </summary>
		public int GetHashCode(string obj)
		{
			if (!string.IsNullOrEmpty(obj))
				return obj.ToLowerInvariant().GetHashCode();
			else
				return 0;
		}
		#endregion
	}

	public static class ColorExtensions
	{
		/// <summary>
		/// Built once when the class is first used. Keys are the Colors property names under the
		/// default case-sensitive comparer, so "Red" is found and "red" is not.
		/// </summary>
		private static IDictionary<string, Color> colors = GetColors();

		private static IDictionary<string, Color> GetColors()
		{
			IDictionary<string, Color> colorDictionary = new Dictionary<string, Color>();

			PropertyInfo[] properties = typeof(Colors).GetProperties();
			for (var i = 0; i < properties.Length; i++)
			{
				string colorEnumString = properties[i].Name;
				// Colors exposes static properties, so GetValue takes a null target.
				Color colorEnum = (Color)properties[i].GetValue(null, null);

				colorDictionary.Add(colorEnumString, colorEnum);
			}

			return colorDictionary;
		}

		public static Color GetColor(this string color)
		{
			// if color is <empty>, return transparent.
			if (string.IsNullOrEmpty(color))
				return Colors.Transparent;

			string theColorHexaARGB = null;
			string theColorHexaRGB = null;

			// check hexa ARGB...
			if (RegExpExtensions.IsValidHexaArgbColor(color))
				theColorHexaARGB = color;
			else if (RegExpExtensions.IsValidHexaArgbColor("#" + color))
				theColorHexaARGB = "#" + color;

			// check hexa RGB...
			else if (RegExpExtensions.IsValidHexaRgbColor(color))
				theColorHexaARGB = color.Replace("#", "#FF");

			// parse hexa RGB...
			else if (RegExpExtensions.IsValidHexaRgbColor("#" + color))
				theColorHexaARGB = ("#" + color).Replace("#", "#FF");

			if (!string.IsNullOrEmpty(theColorHexaARGB))
				return (Color)ColorConverter.ConvertFromString(theColorHexaARGB);


			// check 1 byte list...
			if (RegExpExtensions.IsValidRgbListColor(color))
				theColorHexaRGB = color;

			// check 1 byte list...
			else if (RegExpExtensions.IsValidArgbListColor(color))
				theColorHexaRGB = color;

			if (!string.IsNullOrEmpty(theColorHexaRGB))
			{
				// Parentheses are stripped and the text is split on commas. For example,
				// "(10,20,30)" gives three parts, read as R, G and B with alpha 255. Four parts
				// are read as A, R, G and B.
				string[] result = theColorHexaRGB.Replace("(", "").Replace(")", "").Trim().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

				Color theByteListColor = new Color();

				if (result.Length == 3)
				{
					theByteListColor.R = Byte.Parse(result[0]);
					theByteListColor.G = Byte.Parse(result[1]);
					theByteListColor.B = Byte.Parse(result[2]);
					theByteListColor.A = 255;
				}

				if (result.Length == 4)
				{
					theByteListColor.A = Byte.Parse(result[0]);
					theByteListColor.R = Byte.Parse(result[1]);
					theByteListColor.G = Byte.Parse(result[2]);
					theByteListColor.B = Byte.Parse(result[3]);
				}

				return theByteListColor;

			}

			// check dictionary...
			if (colors.ContainsKey(color))
				return colors[color];

			return Colors.Transparent;
		}

		/// <summary>
		/// Channels are written as two-digit uppercase hex or as plain decimals. For example,
		/// A=255, R=16, G=32, B=48 gives "#FF102030" as HexaARGB and "255,16,32,48" as
		/// ByteListARBG.
		/// </summary>
		public static string ToString(this Color color, ColorFormats format)
		{
			switch (format)
			{
				case ColorFormats.HexaRGB:
					return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
				case ColorFormats.HexaARGB:
					return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
				case ColorFormats.HexaRGBNoHash:
					return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
				case ColorFormats.ByteListRBG:
					return string.Format("{0},{1},{2}", color.R, color.G, color.B);
				case ColorFormats.ByteListARBG:
					return string.Format("{0},{1},{2},{3}", color.A, color.R, color.G, color.B);
				case ColorFormats.HexaARGBNoHash:
					return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);

			}
			// Any format not listed above falls back to Color's own ToString.
			return color.ToString();
		}
	}
}
