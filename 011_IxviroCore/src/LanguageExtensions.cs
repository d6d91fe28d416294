using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Core
{
    /// <summary>
    ///     Extensions for Languages
    /// </summary>
    public static class LanguageExtensions
    {
        /// <summary>
        ///     Compares two strings, unsafe to null, case insensitive, invariant culture.
        /// </summary>
        /// <param name="me">This string</param>
        /// <param name="other">Other string</param>
        /// <returns>true, if me and other are equal.</returns>
        public static bool CompareInvariantCultureIgnoreCase(this string me, string other)
        {
            // Both null counts as equal and one null as smaller, so null inputs compare without
            // throwing.
            return (string.Compare(me, other, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Removes duplicates elements from the list (one by one)
        /// the order of the elements are kept "as is" 
        /// </summary>
        /// <returns>returns the new list</returns>
        public static List<T> RemoveDuplicates<T>(this List<T> inputList)
        {
            // Used only as a set for fast lookups; the stored value is never read.
            var uniqueStore = new Dictionary<T, int>();

            var finalList = new List<T>();
            // A null input yields an empty list, never null; the input list is left unchanged.
            if (inputList != null)
            {
                foreach (T currValue in inputList)
                {
                    // A null element throws here, because dictionary keys cannot be null. Equality
                    // follows the type's default comparer, and the first occurrence wins, e.g.
                    // [3,1,3,2,1] gives [3,1,2].
                    if (!uniqueStore.ContainsKey(currValue))
                    {
                        uniqueStore.Add(currValue, 0);
                        finalList.Add(currValue);
                    }
                }
            }

            return finalList;
        }

        /// <summary>
        /// <para>Compares to arrays of bytes, unsafe to nulls, correct for lengths and nulls</para>
        /// </summary>
        /// <param name="left">The array of bytes on the left</param>
        /// <param name="right">The array of bytes on the right</param>
        /// <returns>
        /// <para>true, if both arrays are not null and hold the same bytes.</para>
        /// </returns>
        public static bool AreEqual(this byte[] left, byte[] right)
        {
            // Two null arrays count as unequal, unlike string comparison above.
            if (left == null || right == null || left.Length != right.Length)
            {
                return false;
            }

            // Stops at the first differing byte, so run time depends on where the arrays differ.
            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the string contains a character beyond the Latin-1 range.
        /// </summary>
        /// <param name="input">The string to check.</param>
        /// <returns>true, if a character with a code above 255 is found.</returns>
        public static bool ContainsUnicodeCharacter(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Checks UTF-16 code units: "café" gives false, while Cyrillic or any surrogate
                // pair gives true.
                return input.ToCharArray().Any(c => c > 255);
            }

            return false;
        }
    }
}
