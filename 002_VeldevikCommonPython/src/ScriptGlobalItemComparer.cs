using System.Collections;
using System.Collections.Generic;
using Veldevik.Common;

namespace Veldevik.Common.Python
{
    /// <summary>
    /// Represents a system component that manages global items.
    /// </summary>
    internal class ScriptGlobalItemComparer : IComparer<IScriptGlobalItem>,
        IEqualityComparer<IScriptGlobalItem>
    {
        /// <summary>
        /// Gets a default instance of the <see cref="ScriptGlobalItemComparer"/> class.
        /// </summary>
        public static readonly ScriptGlobalItemComparer Default
            = new ScriptGlobalItemComparer();

        /// <summary>
        /// Compares two objects and returns a value indicating whether
        /// one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="a">First value.</param>
        /// <param name="b">Second value.</param>
        public int Compare(IScriptGlobalItem? a, IScriptGlobalItem? b)
        {
            // Nulls throw instead of sorting first or last.
            if (a == null || b == null)
                throw new System.InvalidOperationException();
            // Names are ordered ignoring case; only equal names fall back to comparing the values,
            // which throws if they are not comparable.
            int result = System.StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name);
            if (result == 0)
            {
                result = System.Collections.Comparer.Default.Compare(a.Obj, b.Obj);
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> are equal.
        /// </summary>
        /// <param name="a">First value.</param>
        /// <param name="b">Second value.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        public bool Equals(IScriptGlobalItem? a, IScriptGlobalItem? b)
        {
            if (a == null || b == null)
                throw new System.InvalidOperationException();
            // Name case is ignored, matching the comparer's ordering and hash.
            return System.StringComparer.OrdinalIgnoreCase.Equals(a.Name, b.Name)
                && EqualityComparer<object?>.Default.Equals(a.Obj, b.Obj);
        }

        /// <summary>
        /// Gets a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The instance.</param>
        public int GetHashCode(IScriptGlobalItem obj)
        {
            return HashCodeHelper.CombineHashCodesForObjects(
                System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name ?? string.Empty), obj.Obj ?? 0);
        }
    }
}
