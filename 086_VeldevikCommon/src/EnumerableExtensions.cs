using System;
using System.Collections.Generic;

namespace Veldevik.Common
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The index of the first element matching <paramref name="predicate"/>, or -1.
        /// </summary>
        public static int IndexOfFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                    return index;
                index++;
            }

            return -1;
        }
    }
}
