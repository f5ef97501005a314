/*
 * Helpers for string lists: compare two lists element by element, replace one list's contents with
 * another's, and combine element hashes into one order-dependent value.
 */
using System.Collections.Generic;

namespace Veldevik.Scripter.IronPython
{
    internal static class ListExtension
    {
        public static bool EqualsTo(this IList<string> x, IList<string> y, bool ignoreCase)
        {
            // Lists of different length are unequal at once. Otherwise elements are compared
            // pairwise in order with culture-aware string.Compare, so the same items in another
            // order are unequal.
            if (x.Count != y.Count)
                return false;

            for (var i = 0; i < x.Count; i++)
            {
                if (string.Compare(x[i], y[i], ignoreCase) != 0)
                    return false;
            }

            return true;
        }

        public static void CopyTo(this IList<string> source, IList<string> dest)
        {
            dest.Clear();
            foreach (var item in source)
            {
                dest.Add(item);
            }
        }

        /// <summary>
        /// Each step multiplies the element hash by a fixed constant and adds the running total.
        /// </summary>
        public static int CombineHash(int newHash, int currentHash)
        {
            return (newHash * unchecked((int)0xA5555529)) + currentHash;
        }

        public static int GetHashValues(this IList<string> values)
        {
            var result = 0;
            foreach (var value in values)
            {
                // An empty list gives 0, and changing the order changes the result. A null element
                // throws when GetHashCode is called on it.
                result = CombineHash(value.GetHashCode(), result);
            }

            return result;
        }
    }
}
