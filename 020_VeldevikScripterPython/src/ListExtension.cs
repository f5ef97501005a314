/*
 * Compares, copies and hashes string lists: EqualsTo checks length and then each position in
 * order, CopyTo replaces the destination's contents, and GetHashValues folds every string's hash
 * into an order-sensitive total.
 */
using System.Collections.Generic;

#nullable disable

namespace Veldevik.Scripter.Python
{
    internal static class ListExtension
    {
        public static bool EqualsTo(
            this IList<string> x,
            IList<string> y,
            bool ignoreCase)
        {
            if (x.Count != y.Count)
                return false;

            for (int i = 0; i < x.Count; i++)
            {
                // Uses the current culture, so ignoreCase follows that culture's casing rules.
                if (string.Compare(x[i], y[i], ignoreCase) != 0)
                    return false;
            }

            return true;
        }

        public static void CopyTo(
            this IList<string> source,
            IList<string> dest)
        {
            dest.Clear();
            foreach (var item in source)
                dest.Add(item);
        }

        public static int CombineHash(int newHash, int currentHash)
        {
            // Overflow wraps in the default unchecked context.
            return newHash * -1521134295 + currentHash;
        }

        public static int GetHashValues(
            this IList<string> values)
        {
            // An empty list hashes to 0.
            int hash = 0;
            foreach (var name in values)
            {
                hash = CombineHash(name.GetHashCode(), hash);
            }

            return hash;
        }
    }
}
