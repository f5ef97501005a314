/*
 * Provides string-list helpers for element-wise comparison, copying and hashing.
 */
using System.Collections.Generic;

namespace Veldevik.Scripter.IronPython
{
    internal static class ListExtension
    {
        public static bool EqualsTo(
            this IList<string> x,
            IList<string> y,
            bool ignoreCase)
        {
            // A null list throws here. Elements are compared in order with string.Compare, so a
            // difference in order counts as unequal.
            if (x.Count != y.Count)
                return false;

            for (int i = 0; i < x.Count; i++)
            {
                if (string.Compare(x[i], y[i], ignoreCase) != 0)
                    return false;
            }

            return true;
        }

        public static void CopyTo(this IList<string> source, IList<string> dest)
        {
            // The destination is cleared first, so it ends up holding exactly the source's items.
            dest.Clear();

            foreach (string s in source)
                dest.Add(s);
        }

        public static int CombineHash(int newHash, int currentHash)
        {
            return newHash * -1521134295 + currentHash;
        }

        public static int GetHashValues(this IList<string> values)
        {
            int hash = 0;

            // Each new element hash is multiplied and the running total is added, so the result is
            // the constant times the sum of element hashes, wrapping on overflow. Reordering the
            // list therefore gives the same value. A null element throws.
            foreach (string s in values)
                hash = CombineHash(s.GetHashCode(), hash);

            return hash;
        }
    }
}
