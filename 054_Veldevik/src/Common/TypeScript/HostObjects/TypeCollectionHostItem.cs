/*
 * Host item that groups several type descriptions, each a loaded Type or a type name, under one
 * name and by default exposes its members as globals.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.HostObjects {
    public class TypeCollectionHostItem : HostItem {
        public TypeCollectionHostItem(string name, IEnumerable<TypeInfoBase> types, HostItemOptions options = HostItemOptions.GlobalMembers)
            : base(name, options) {
            // Copied once at construction, and a null sequence throws here.
            Types = types.ToArray();
        }

        public IReadOnlyList<TypeInfoBase> Types { get; private set; }
    }
}
