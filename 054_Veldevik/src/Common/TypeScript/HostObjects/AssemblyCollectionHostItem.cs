/*
 * Host item that names a set of assemblies to expose to the script engine, each given either as a
 * loaded Assembly or by name. Each entry also carries a predicate that chooses which of its types
 * to include. The list is copied into an array when the item is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.ClearScript;

namespace Veldevik.Common.TypeScript.HostObjects {
    public class AssemblyCollectionHostItem : HostItem {
        public AssemblyCollectionHostItem(string name, IEnumerable<AssemblyInfoBase> assemblies, HostItemOptions options = HostItemOptions.GlobalMembers)
            : base(name, options) {
            // ToArray enumerates the input once, so later changes to the source sequence are not
            // seen, and a null sequence throws here.
            Assemblies = assemblies.ToArray();
        }

        public IReadOnlyList<AssemblyInfoBase> Assemblies { get; private set; }

        public abstract class AssemblyInfoBase {
            /// <summary>
            /// This default filter applies when none is given. Type.IsPublic is false for nested
            /// types, so only top-level public types pass.
            /// </summary>
            private static Predicate<Type> publicMembersOnlyFilter = type => type.IsPublic;

            protected AssemblyInfoBase(Predicate<Type> filter) {
                Filter = filter ?? publicMembersOnlyFilter;
            }

            public Predicate<Type> Filter { get; }
        }

        public class AssemblyInfo : AssemblyInfoBase {
            public AssemblyInfo(Assembly assembly, Predicate<Type> filter = null)
                : base(filter) {
                Assembly = assembly;
            }

            public Assembly Assembly { get; }
        }

        public class AssemblyNameInfo : AssemblyInfoBase {
            public AssemblyNameInfo(string assemblyName, Predicate<Type> filter = null)
                : base(filter) {
                AssemblyName = assemblyName;
            }

            public string AssemblyName { get; }
        }
    }
}
