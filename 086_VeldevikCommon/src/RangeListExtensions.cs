/*
 * RangeList helpers.
 */
using System.Collections.Generic;

namespace Veldevik.Common
{
    public static class RangeListExtensions
    {
        /// <summary>
        /// Adds the list's ranges, in order, to <paramref name="ranges"/>.
        /// </summary>
        public static void GetRanges(this RangeList list, IList<IRange> ranges)
        {
            foreach (var range in list)
                ranges.Add(range);
        }
    }
}
