/*
 * Compares, copies and hashes string lists position by position. Two lists match, or hash alike,
 * only when they hold the same strings in the same order.
 */
using System.Collections.Generic;

namespace Veldevik.Scripter.Python
{
    static internal class ListExtension
    {
        public static bool EqualsTo(this IList<string> x, IList<string> y, bool ignoreCase)
        {
            if (x.Count != y.Count)
                return false;

            for (int i = 0; i < x.Count; i++)
            {
                if (string.Compare(x[i], y[i], ignoreCase) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        public static void CopyTo(this IList<string> source, IList<string> dest)
        {
            // Clearing first leaves dest holding exactly source's items, not its old items
            // followed by them.
            dest.Clear();

            foreach (var item in source)
                dest.Add(item);
        }

        public static int CombineHash(int newHash, int currentHash)
        {
            return (newHash * unchecked((int)0xA5555529)) + currentHash;
        }

        public static int GetHashValues(this IList<string> values)
        {
            // An empty list hashes to 0. Each string's hash is folded into the running result in
            // list order, so reordering the strings changes the value.
            int result = 0;

            foreach (var x in values)
                result = CombineHash(x.GetHashCode(), result);

            return result;
        }
    }
}
