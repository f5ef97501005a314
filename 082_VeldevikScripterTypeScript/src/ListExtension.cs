/*
 * Helpers that compare, copy and hash ordered lists of strings.
 */
using System.Collections.Generic;

namespace Veldevik.Scripter.TypeScript
{
    internal static class ListExtension
    {
        public static bool EqualsTo(this IList<string> x, IList<string> y, bool ignoreCase)
        {
            // Lists of different length never match, so the element loop below can index both
            // lists safely.
            if (x.Count != y.Count)
            {
                return false;
            }

            for (int i = 0; i < x.Count; i++)
            {
                // Elements are compared pairwise by position: with case ignored, {"A","b"} equals
                // {"a","B"} but not {"b","a"}.
                if (string.Compare(x[i], y[i], ignoreCase) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        public static void CopyTo(this IList<string> source, IList<string> dest)
        {
            // Clearing first makes dest an exact copy instead of an append.
            dest.Clear();
            foreach(var x in source)
            {
                dest.Add(x);
            }
        }

        public static int CombineHash(int newHash, int currentHash)
        {
            // Multiplying the new hash before adding makes the result depend on element order.
            return (newHash * -1521134295) + currentHash;
        }

        public static int GetHashValues(this IList<string> values)
        {
            // An empty list hashes to 0.
            int res = 0;
            foreach(var x in values)
            {
                res = CombineHash(x.GetHashCode(), res);
            }

            return res;
        }
    }
}
