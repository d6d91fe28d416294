using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Core
{
	using Exceptions;

	public static class LanguageExtensions
	{
		public static bool CompareInvariantCultureIgnoreCase(this string me, string other)
		{
			return string.Compare(me, other, StringComparison.InvariantCultureIgnoreCase) == 0;
		}

		/// <summary>
		/// Removes duplicates from List
		/// </summary>
		public static List<T> RemoveDuplicates<T>(this List<T> inputList)
		{
			var myList = new List<T>();
			if (inputList != null)
			{
				var dictionary = new Dictionary<T, int>();
				foreach (T current in inputList)
				{
					if (!dictionary.ContainsKey(current))
					{
						dictionary.Add(current, 0);
						myList.Add(current);
					}
				}
			}
			return myList;
		}

		/// <summary>
		/// Tests two byte arrays for equality.
		/// </summary>
		/// <param name="left">The left array.</param>
		/// <param name="right">The right array.</param>
		/// <returns>True if both arrays are null, or are the same length and equal for all bytes; otherwise, false.</returns>
		public static bool AreEqual(this byte[] left, byte[] right)
		{
			if (left == null && right == null)
				return true;

			if (left == null || right == null ||
			    left.Length != right.Length)
				return false;

			for (int i = 0; i < left.Length; i++)
				if (left[i] != right[i])
					return false;

			return true;
		}

		/// <summary>
		/// True when any character is above code 255, meaning it falls outside the single-byte
		/// range.
		/// </summary>
		public static bool ContainsUnicodeCharacter(this string input)
		{
			const Int32 MaxAnsiCode = 255;

			if (!string.IsNullOrEmpty(input))
			{
				var charArr = input.ToCharArray();
				return charArr.Any(c => c > MaxAnsiCode);
			}
			
			return false;
		}
	}
}
