/*
 * Small helpers shared by all parts.
 */
using System;

namespace Veldevik.Common
{
    public static class Utilities
    {
        /// <summary>
        /// Disposes the object the field holds and clears the field.
        /// </summary>
        public static void Dispose<T>(ref T obj) where T : class, IDisposable
        {
            var value = obj;
            obj = null;
            value?.Dispose();
        }

        /// <summary>
        /// Does nothing; marks a value as deliberately unused.
        /// </summary>
        public static void Nop(object value)
        {
        }
    }
}
