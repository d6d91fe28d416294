using System.Collections.Generic;

namespace Ixviro.Core
{
	/// <summary>
	/// Conversion utilities in general, not string-specific. For those, please see `StringUtils`
	/// </summary>
	public static class ConvertUtils
	{
		/// <summary>
		/// Constructs an `IList`
		/// </summary>
		/// <typeparam name="T">Type argument, used for generics-based list</typeparam>
		/// <param name="args">Arguments to be added to list, if applicable</param>
		public static IList<T> ToList<T>(params T[] args)
		{
			// A null array gives null rather than an empty list, so callers must check; an empty
			// array gives a new empty list.
			if (args != null)
			{
				if (args.Length != 0)
				{
					// The list is a copy, so later changes to args do not affect it.
					return new List<T>(args);
				}
				return new List<T>();
			}
			return null;
		}

		/// <summary>
		/// Merges the dictionaries together, with a priority given to overload (which takes precedence over initial).
		/// Values are overwriteen if a key occurs in both dictionaries
		/// </summary>
		/// <param name="initial">The 'default' values. Is the base of the merge.</param>
		/// <param name="overload">The 'overriding' values. It is where preference will be given.</param>
		/// <returns>Returns the resulting merged dictionary with a preference for overload-values</returns>
		public static IDictionary<U, T> Merge<U, T>(IDictionary<U, T> initial, IDictionary<U, T> overload)
		{
			// When one side is null the other dictionary itself is returned, not a copy, so
			// changes to the result change that input.
			if (initial == null) { return overload; }
			if (overload == null) { return initial; }

			// Copying initial first leaves both inputs untouched; overload entries are then
			// applied on top, so for keys in both, overload wins.
			IDictionary<U, T> merged = new Dictionary<U, T>(initial);

			foreach (var entry in overload)
			{
				//If we have a duplicate key, the overload will replace the initial
				if (merged.ContainsKey(entry.Key))
				{
					merged[entry.Key] = entry.Value;
				}
				else
				{
					merged.Add(entry);
				}
			}

			return merged;
		}
	}
}
