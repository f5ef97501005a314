using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.TypeScript.Helpers
{
    /// <summary>
    /// A list kept in ascending order by its users, searched by binary search.
    /// </summary>
    public class SortList<T> : List<T>
    {
        /// <summary>
        /// Finds the first item the comparer finds equal to the key; when there is none, index is
        /// where the key would be inserted.
        /// </summary>
        public bool FindFirst(T key, out int index, IComparer<T> comparer)
        {
            int low = 0;
            int high = Count - 1;
            bool found = false;
            while (low <= high)
            {
                int middle = (low + high) >> 1;
                int result = comparer.Compare(this[middle], key);
                if (result < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    if (result == 0)
                        found = true;
                    high = middle - 1;
                }
            }

            index = low;
            return found;
        }
    }
}
