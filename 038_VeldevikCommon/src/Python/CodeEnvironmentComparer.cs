/*
 * Decides whether two script environments are equivalent, so a caller can reuse work done for an
 * earlier one. Equals checks technology, imports, references and global items in order and stops
 * at the first difference; module search paths are never compared. Imports and references must
 * match element by element, in the same order and case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.Python
{
    public class CodeEnvironmentComparer :
        IEqualityComparer<ICodeEnvironment>
    {
        public static readonly CodeEnvironmentComparer Default = new CodeEnvironmentComparer();

        public bool Equals(ICodeEnvironment a, ICodeEnvironment b)
        {
            // Null environments are rejected with an exception rather than being treated as equal
            // or unequal.
            if (a == null || b == null)
                throw new InvalidOperationException();

            if (!a.Technology.Equals(b.Technology))
                return false;

            if (!a.Imports.SequenceEqual(b.Imports, StringComparer.Ordinal))
                return false;

            if (!a.References.SequenceEqual(b.References, StringComparer.Ordinal))
                return false;

            // Global items match by case-insensitive name plus object equality, through
            // ScriptGlobalItemComparer.
            if (!a.GlobalItems.SequenceEqual(b.GlobalItems, ScriptGlobalItemComparer.Default))
                return false;

            return true;
        }

        public int GetHashCode(ICodeEnvironment obj)
        {
            List<object> items = new List<object>();

            items.Add(obj.Technology);
            items.AddRange(obj.References);
            items.AddRange(obj.Imports);
            items.AddRange(obj.GlobalItems);

            // Each entry hashes with its own GetHashCode, and null entries count as 0.
            return HashCodeHelper.CombineHashCodes(items.Select(x => x != null ? x.GetHashCode() : 0));
        }
    }
}
