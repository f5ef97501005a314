/*
 * Argument and state checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common
{
    public static class Check
    {
        public static void NonNull(object value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);
        }

        public static void NonNullOrEmpty(string value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);
            if (value.Length == 0)
                throw new ArgumentException("Value cannot be empty.", paramName);
        }

        public static void NonNullOrEmpty<T>(IEnumerable<T> value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);
            if (!value.Any())
                throw new ArgumentException("Value cannot be empty.", paramName);
        }

        public static void Verify(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("Verification failed.");
        }

        public static Exception GetEnumValueNotSupportedException(object value)
        {
            return new NotSupportedException(
                string.Format("The value {0} of {1} is not supported.", value, value?.GetType().Name));
        }
    }
}
