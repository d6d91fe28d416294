using System.Collections.Generic;

namespace Ixviro.Core
{
    /// <summary>
    /// Sundry static conversion methods
    /// </summary>
    /// <remarks>
    /// Normally, new convertion method go here instead of <see cref="ConvertionExtensions"/>
    /// </remarks>
    public static class ConvertUtils
    {
        #region ToList()

        /// <summary>
        /// Returns a type safe typed <see cref="System.Collections.Generic.IList{T}"/>.
        /// </summary>
        /// <see cref="System.Collections.Generic.IList{T}"/>
        /// <typeparam name="T"></typeparam>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IList<T> ToList<T>(params T[] args)
        {
            if (args != null && args.Length > 0)
                return new List<T>(args);

            // A null array, as from ToList<string>(null), gives null; an empty call such as
            // ToList<int>() gives an empty list.
            if (args == null)
                return null;

            return new List<T>();
        }

        #endregion

        #region Merge()

        /// <summary>
        /// Merges given generic dictionary objects
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="initial"></param>
        /// <param name="overload"></param>
        /// <returns></returns>
        /// <remarks>
        /// <see cref="T:System.Collections.Generic.IDictionary`2"/> types are
        /// normally located as a secondary datasource, and if the key/value is
        /// not assigned in the first place, it gets assigned.
        /// In opposite, first extracted dictionary source gets overriden with the
        /// <paramref name="overload"/> key/value pairs.
        /// </remarks>
        public static IDictionary<U, T> Merge<U, T>(IDictionary<U, T> initial, IDictionary<U, T> overload)
        {
            // When one side is null the other is returned as is, not copied, so the caller may get
            // back the very instance it passed in.
            if (initial == null)
                return overload;
            if (overload == null)
                return initial;
            // The copy uses the default key comparer, not the comparer of initial. Keys present in
            // both take the overload value: {a:1,b:2} merged with {b:3} gives {a:1,b:3}.
            IDictionary<U, T> dictionary = new Dictionary<U, T>(initial);

            // then merge the source dictionary as the 
            // overload source in case it overrides the value 
            // assigned already
            foreach (var pair in overload)
                if (dictionary.ContainsKey(pair.Key))
                    dictionary[pair.Key] = pair.Value;
                else dictionary.Add(pair);
            return dictionary;
        }

        #endregion
    }
}
