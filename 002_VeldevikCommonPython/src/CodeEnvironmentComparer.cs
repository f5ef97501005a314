using System.Collections.Generic;
using System.Linq;
using Veldevik.Common;

namespace Veldevik.Common.Python
{
    /// <summary>
    /// Represents a system component that manages script environment comparer.
    /// </summary>
    public class CodeEnvironmentComparer : IEqualityComparer<ICodeEnvironment>
    {
        /// <summary>
        /// Gets a default instance of the <see cref="CodeEnvironmentComparer"/> class.
        /// </summary>
        public static readonly CodeEnvironmentComparer Default
            = new CodeEnvironmentComparer();

        /// <summary>
        /// Determines whether the specified <see cref="object"/> are equal.
        /// </summary>
        /// <param name="a">First value.</param>
        /// <param name="b">Second value.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        public bool Equals(ICodeEnvironment? a, ICodeEnvironment? b)
        {
            // A null on either side is an error here rather than a result, so callers must filter
            // nulls before comparing.
            if (a == null || b == null)
                throw new System.InvalidOperationException();
            // Imports, references and global items are compared in order, so the same entries in a
            // different order make two environments unequal.
            return
                a.Technology.Equals(b.Technology) &&
                a.Imports.SequenceEqual(b.Imports, System.StringComparer.Ordinal) &&
                a.References.SequenceEqual(b.References, System.StringComparer.Ordinal) &&
                a.GlobalItems.SequenceEqual(b.GlobalItems, ScriptGlobalItemComparer.Default);
        }

        /// <summary>
        /// Gets a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The instance.</param>
        public int GetHashCode(ICodeEnvironment obj)
        {
            // The hash folds in every list element, so it changes whenever an entry is added,
            // removed or reordered, which matches the order-sensitive Equals.
            List<object?> hashCodes = new List<object?> { obj.Technology };
            hashCodes.AddRange(obj.References);
            hashCodes.AddRange(obj.Imports);
            hashCodes.AddRange(obj.GlobalItems.Select(x => (object)ScriptGlobalItemComparer.Default.GetHashCode(x)));
            return HashCodeHelper.CombineHashCodes(
                hashCodes.Select(x => x?.GetHashCode() ?? 0));
        }
    }
}
