/*
 * Describes a single type to expose to the script engine, either as a loaded Type or by type name,
 * through the TypeInfoBase subclasses. When no explicit name is given, TypeHostItem derives the
 * script name from the full or assembly-qualified type name. The two constructors differ in
 * default options: None for a Type, GlobalMembers for a name.
 */
using System;

namespace Veldevik.Common.TypeScript.HostObjects {
    public abstract class TypeInfoBase {
        protected TypeInfoBase() {
        }
    }

    public class TypeInfo : TypeInfoBase {
        public TypeInfo(Type type) {
            Type = type;
        }

        public Type Type { get; }
    }

    public class TypeNameInfo : TypeInfoBase {
        public TypeNameInfo(string typeName) {
            TypeName = typeName;
        }

        public string TypeName { get; }
    }

    public class TypeHostItem : HostItem {
        public TypeHostItem(string name, Type type, HostItemOptions options = HostItemOptions.None)
            : base(GetName(name, type.FullName), options) {
            Type = new TypeInfo(type);
        }

        public TypeHostItem(string name, string typeName, HostItemOptions options = HostItemOptions.GlobalMembers)
            : base(GetName(name, typeName), options) {
            Type = new TypeNameInfo(typeName);
        }

        public TypeInfoBase Type { get; private set; }

        #region private

        /// <summary>
        /// Returns name unchanged when it is set. Otherwise it drops any assembly part after the
        /// first comma and keeps the text after the last period, so "System.Text.StringBuilder,
        /// mscorlib" gives "StringBuilder" and "Foo" gives "Foo".
        /// </summary>
        private static string GetName(string name, string typeName) {
            if (name != null) {
                return name;
            }

            // With both name and typeName null, the IndexOf call below throws
            // NullReferenceException.
            var assemblyName = typeName;
            var commaIndex = assemblyName.IndexOf(',');
            if (commaIndex != -1) {
                // A leading comma leaves no type part, so no name can be derived.
                if (commaIndex == 0) {
                    return null;
                }

                assemblyName = typeName.Substring(0, commaIndex);
            }

            var periodIndex = assemblyName.LastIndexOf('.');
            if (periodIndex == -1) {
                return assemblyName;
            }

            // A trailing period, as in "Foo.", leaves nothing after it, so the result is null.
            if (periodIndex >= assemblyName.Length - 1) {
                return null;
            }

            return assemblyName.Substring(periodIndex + 1);
        }

        #endregion
    }
}
