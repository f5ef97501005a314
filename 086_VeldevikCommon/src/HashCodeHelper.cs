/*
 * Combines hash codes of several values into one.
 */
using System.Collections.Generic;

namespace Veldevik.Common
{
    public static class HashCodeHelper
    {
        public static int CombineHashCodes(IEnumerable<int> hashCodes)
        {
            unchecked
            {
                int hash = 17;
                foreach (var code in hashCodes)
                    hash = hash * 31 + code;
                return hash;
            }
        }

        public static int CombineHashCodesForObjects(params object[] objects)
        {
            unchecked
            {
                int hash = 17;
                foreach (var obj in objects)
                    hash = hash * 31 + (obj != null ? obj.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
