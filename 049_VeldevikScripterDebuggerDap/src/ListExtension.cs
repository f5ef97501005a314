/*
 * Compares, copies and hashes lists of strings, element by element.
 */
using System.Collections.Generic;

namespace Veldevik.Scripter.Debugger.Dap
{
    internal static class ListExtension
    {
        public static bool EqualsTo(
            this IList<string> x,
            IList<string> y,
            bool ignoreCase)
        {
            // Lists of different lengths are never equal, and this check keeps y[i] in range in
            // the loop below.
            if (x.Count != y.Count)
            {
                return false;
            }

            for (var i = 0; i < x.Count; i++)
            {
                // Items are compared pairwise in order, using the current culture.
                if (string.Compare(x[i], y[i], ignoreCase) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        public static void CopyTo(this IList<string> source, IList<string> dest)
        {
            // Clearing first makes dest an exact copy of source rather than an append.
            dest.Clear();

            foreach (var item in source)
            {
                dest.Add(item);
            }
        }

        public static int CombineHash(int newHash, int currentHash)
        {
            return (newHash * -1521134295) + currentHash;
        }

        public static int GetHashValues(this IList<string> values)
        {
            var result = 0;

            foreach (var item in values)
            {
                // Each hash is scaled by the same constant and summed, so item order does not
                // change the result; an empty list gives 0.
                result = CombineHash(item.GetHashCode(), result);
            }

            return result;
        }
    }
}
