/*
 * Helpers for recognizing Nullable<T> types and getting their underlying value type.
 */
using System;
using System.Linq;

namespace Veldevik.TsTypedefsGenerator.Core.Extensions {
    /// <summary>
    /// Extension methods
    /// </summary>
    public static class TypeExtensions {
        /// <summary>
        /// Returns true if type is the Nullable{} one
        /// </summary>
        public static bool IsNullable(this Type type) {
            return type.IsGenericType
                && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
        /// <summary>
        /// Gets nullable value type
        /// </summary>
        public static Type GetNullableValueType(this Type type) {
            // Single throws unless there is exactly one generic argument, so call this only after
            // IsNullable returns true.
            return type.GetGenericArguments().Single();
        }
    }
}
