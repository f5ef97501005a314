/*
 * Orders and equates script global items by a case-insensitive name first and the object second.
 * CodeEnvironmentComparer uses it to compare global item lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Veldevik.Common.Python
{
    internal class ScriptGlobalItemComparer :
        IComparer<IScriptGlobalItem>,
        IEqualityComparer<IScriptGlobalItem>
    {
        public static readonly ScriptGlobalItemComparer Default = new ScriptGlobalItemComparer();

        public int Compare(IScriptGlobalItem a, IScriptGlobalItem b)
        {
            // Null items throw rather than sorting first.
            if (a == null || b == null)
                throw new InvalidOperationException();

            var res = StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name);

            // Ties on name fall back to Comparer.Default, which throws ArgumentException when
            // neither object implements IComparable.
            if (res == 0)
                res = Comparer.Default.Compare(a.Obj, b.Obj);

            return res;
        }

        public bool Equals(IScriptGlobalItem a, IScriptGlobalItem b)
        {
            if (a == null || b == null)
                throw new InvalidOperationException();

            return StringComparer.OrdinalIgnoreCase.Equals(a.Name, b.Name) &&
                EqualityComparer<object>.Default.Equals(a.Obj, b.Obj);
        }

        public int GetHashCode(IScriptGlobalItem obj)
        {
            // A null name or object is replaced by an empty string or a boxed 0 before hashing, so
            // null members never throw.
            return HashCodeHelper.CombineHashCodesForObjects(
                obj.Name ?? string.Empty, obj.Obj ?? 0);
        }
    }
}
