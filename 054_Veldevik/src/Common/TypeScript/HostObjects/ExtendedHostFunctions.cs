/*
 * Extends ClearScript's ExtendedHostFunctions with script-callable helpers for building typed host
 * arrays, converting to byte, looking up types by name and passing values through unchanged. Each
 * method either forwards to the base implementation or works on a dynamic script value.
 */
using System;
using Microsoft.ClearScript;

namespace Veldevik.Common.TypeScript.HostObjects {
    public class ExtendedHostFunctions : Microsoft.ClearScript.ExtendedHostFunctions {
        /// <summary>
        /// Converts the specified array to a new or existing array of the specified type.
        /// </summary>
        /// <typeparam name="T">The array element type.</typeparam>
        /// <param name="array">The original array.</param>
        /// <returns>The resulting array.</returns>
        public object toArray<T>(dynamic array) {
            // Sizes the target array from the script array's length, then copies element by
            // element through dynamic indexing, so the source only needs a length and an indexer.
            var tmpArr = newArr<T>(array.length);
            for (int i = 0; i < array.length; i++) {
                tmpArr[i] = array[i];
            }
            return tmpArr;
        }

        /// <param name="input">The input.</param>
        /// <returns>The result.</returns>
        public object toByte(object input) {
            // The cast throws InvalidCastException when input does not implement IConvertible,
            // before the base conversion runs.
            return base.toByte((IConvertible)input);
        }

        /// <param name="name">The name.</param>
        /// <returns>The result.</returns>
        public object type(string name) {
            // Exposes the base lookup by name as an object-returning member.
            return base.type(name);
        }

        /// <summary>
        /// Gets an untyped script object for the specified value.
        /// </summary>
        /// <param name="value">The value for which to get a script object.</param>
        /// <returns>The untyped script object corresponding to the value.</returns>
        public object toObject(object value) {
            // Returns the value itself, with no wrapping or conversion.
            return value;
        }
    }
}
