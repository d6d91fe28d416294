/*
 * Extension helpers for removing duplicates from lists, comparing LINQ binary values and testing
 * string membership.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Data.Linq;
using Ixviro.Core;

namespace Ixviro.Core {
    public static class CollectionsExtensions {
        /// <summary>
        /// Keeps the first occurrence of each value in its original order, using the dictionary
        /// only as a set of values already seen. For example, [3, 1, 3, 2, 1] gives [3, 1, 2], and
        /// a null list gives an empty list.
        /// </summary>
        public static List<T> RemoveDuplicates<T>(this List<T> inputList) {
            Dictionary<T, int> uniqueStore = new Dictionary<T, int>();
            List<T> finalList = new List<T>();

			if(inputList != null) {
				foreach(T currValue in inputList) {
					if(!uniqueStore.ContainsKey(currValue)) {
						uniqueStore.Add(currValue, 0);
						finalList.Add(currValue);
					}
				}
			}
            return finalList;
        }

        public static bool AreEqual(this Binary binA, Binary binB) {
            if (binA == null && binB == null)
                return true;
            if (binA == null || binB == null)
                return false;
            return binA.ToArray().AreEqual(binB.ToArray());
        }

        public static bool IsInList(this string me, IEnumerable<string> stringList) {
            if (me == null || stringList == null)
                return false;
            // The match ignores case and culture, so "abc" matches "ABC"; a null string or a null
            // list gives false.
            return stringList.Contains(me, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
