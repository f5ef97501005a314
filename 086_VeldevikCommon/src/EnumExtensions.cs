/*
 * Flag tests on enum values.
 */
using System;

namespace Veldevik.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Tells whether every bit of <paramref name="flag"/> is set in <paramref name="value"/>.
        /// </summary>
        public static bool IsFlagSet<T>(this T value, T flag) where T : struct, Enum
        {
            long bits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & bits) == bits;
        }
    }
}
