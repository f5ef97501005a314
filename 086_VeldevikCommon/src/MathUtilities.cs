/*
 * Numeric helpers.
 */
using System;

namespace Veldevik.Common
{
    public static class MathUtilities
    {
        /// <summary>
        /// The value limited to the range [min, max].
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }
}
