/*
 * Maps type names to .NET types for code completion. LoadTypes builds one dictionary per code
 * environment: GetAssemblies merges the default assemblies of the environment's technology with
 * its references, FindOrLoadAssembly turns each name or path into an Assembly through the shared
 * Assemblies map, and InternalLoadTypes files each accepted type under its full name and, for
 * imported namespaces, under its short name too. FindType and GetTypes only read that cached
 * dictionary, which is built once per environment and never rebuilt in this class.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Provides type search methods.
    /// It is used from CodeCompletion.
    /// </summary>
    public static class IronPythonTypeResolver
    {
        #region Private static fields

        /// <summary>
        /// One type dictionary per environment. Keys are compared by
        /// CodeEnvironmentComparer.Default, so environments that this comparer treats as equal
        /// share one dictionary.
        /// </summary>
        private static readonly Dictionary<Common.Python.ICodeEnvironment, IDictionary<string, Type>> TypeCache =
            new Dictionary<Common.Python.ICodeEnvironment, IDictionary<string, Type>>(Common.Python.CodeEnvironmentComparer.Default);

        /// <summary>
        /// Returned for a null environment; no type loading runs for it here, and every such caller
        /// gets the same instance.
        /// </summary>
        private static readonly IDictionary<string, Type> DefaultCodeEnvironmentCache = new Dictionary<string, Type>(StringComparer.Ordinal);

        #endregion Private static fields

        #region Private static properties

        /// <summary>
        /// Built on the first read of Assemblies. It maps simple assembly names, plus raw reference
        /// strings added by FindOrLoadAssembly, to assemblies, and holds null for references that
        /// failed to load.
        /// </summary>
        private static IDictionary<string, Assembly> assemblies;

        #endregion Private static properties

        #region Public static properties

        /// <summary>
        /// Returns all loaded assemblies in current application domain.
        /// </summary>
        public static IDictionary<string, Assembly> Assemblies
        {
            get
            {
                // The snapshot is taken only once, so assemblies loaded into the domain later are
                // missing unless FindOrLoadAssembly adds them.
                if (assemblies == null)
                {
                    assemblies = new Dictionary<string, Assembly>();
                    // Keys are simple names such as "System.Drawing"; if two loaded assemblies
                    // share a name, the one enumerated last wins.
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        assemblies[assembly.GetName().Name] = assembly;
                }

                return assemblies;
            }
        }

        #endregion Public static properties

        #region Public static methods

        /// <summary>
        /// Returns all assemblies referenced in given code environment and also
        /// the default assemblies.
        /// </summary>
        /// <param name="codeEnvironment">Default code environment that contains information
        /// about other files in project.</param>
        public static string[] GetAssemblies(Common.Python.ICodeEnvironment codeEnvironment)
        {
            // A null environment or a null reference list counts as no references.
            IList<string> refs = codeEnvironment?.References;
            if (refs == null)
                refs = new string[0];

            IList<string> allReferences = refs;

            // Defaults for the environment's technology come first, using System when the
            // environment is null. So when a reference differs from a default only by case, the
            // default's spelling is kept.
            return RemoveDuplicateReferences(
                Common.DotNet.DefaultAssemblies.DefaultAssembliesProviderFactory
                .CreateDefaultAssembliesProvider().GetDefaultAssemblies(
                    codeEnvironment?.Technology ?? Common.TechnologyEnvironment.System,
                    null, true).Concat(allReferences)).ToArray();
        }

        /// <summary>
        /// Loads all types that are accessible in given code environment.
        /// </summary>
        /// <param name="codeEnvironment">Code environment to search types within.</param>
        public static IDictionary<string, Type> LoadTypes(Common.Python.ICodeEnvironment codeEnvironment)
        {
            if (codeEnvironment == null)
                return DefaultCodeEnvironmentCache;

            IDictionary<string, Type> typeDictionary;

            // A cache hit returns the same mutable dictionary instance on every call.
            if (TypeCache.TryGetValue(codeEnvironment, out typeDictionary))
                return typeDictionary;

            typeDictionary = new Dictionary<string, Type>(StringComparer.Ordinal);

            // The dictionary is registered before it is filled; InternalLoadTypes then fills this
            // same instance in place.
            TypeCache.Add(codeEnvironment, typeDictionary);
            InternalLoadTypes(codeEnvironment, typeDictionary);

            return typeDictionary;
        }

        /// <summary>
        /// Finds type in code environment.
        /// </summary>
        /// <param name="name">Type name to look for.</param>
        /// <param name="codeEnvironment">Environment that knows all references of code.</param>
        public static Type FindType(string name, Common.Python.ICodeEnvironment codeEnvironment)
        {
            // The name must match a key exactly, ordinal and case-sensitive. That is a full name
            // such as "System.Drawing.Color", or "Color" only when System.Drawing is among the
            // environment's imports.
            IDictionary<string, Type> typeCache = LoadTypes(codeEnvironment);
            Type type;
            return typeCache.TryGetValue(name, out type) ? type : null;
        }

        /// <summary>
        /// Returns all types in given namespace.
        /// </summary>
        /// <param name="nameSpace">Namespace to look for types inside.</param>
        /// <param name="codeEnvironment">Code environment that knows about all references.</param>
        public static IList<Type> GetTypes(string nameSpace, Common.Python.ICodeEnvironment codeEnvironment)
        {
            var types = new List<Type>();
            IDictionary<string, Type> typeCache = LoadTypes(codeEnvironment);
            // The trailing dot stops "System.Drawing" from matching types in "System.DrawingX".
            // The test runs on FullName, so types from deeper namespaces such as
            // System.Drawing.Imaging are included too.
            string namespacePrefix = nameSpace + ".";
            foreach (Type type in typeCache.Values.Distinct())
            {
                string typeFullName = type.FullName;
                if (typeFullName.StartsWith(namespacePrefix))
                    types.Add(type);
            }

            return types;
        }

        /// <summary>
        /// Finds or loads assembly with given name.
        /// </summary>
        /// <param name="reference">Reference to look for, it can be fully qualified path
        /// or just the assembly name.</param>
        public static Assembly FindOrLoadAssembly(string reference)
        {
            Assembly assembly;

            // The reference string is looked up exactly as given, so a path and a simple name for
            // the same assembly are cached under separate keys.
            if (!Assemblies.TryGetValue(reference, out assembly))
            {
                try
                {
                    // A path to an existing file is loaded from disk (unless the process already runs
                    // that assembly); anything else is treated as an assembly name. Any load error is
                    // swallowed and leaves the assembly null.
                    Assembly loaded;
                    assembly = File.Exists(reference)
                        ? (Assemblies.TryGetValue(Path.GetFileNameWithoutExtension(reference), out loaded) && loaded != null ? loaded : Assembly.LoadFile(reference))
                        : Assembly.Load(reference);
                    // ReSharper disable EmptyGeneralCatchClause
                }
                catch
                {
                }

                // Null results are cached too, so a reference that failed once is not tried again.
                Assemblies[reference] = assembly;
            }

            return assembly;
        }

        #endregion Public static methods

        #region Private static methods

        /// <summary>
        /// Walks the merged reference list in order, so later assemblies overwrite earlier entries
        /// that have the same key.
        /// </summary>
        private static void InternalLoadTypes(Common.Python.ICodeEnvironment codeEnvironment, IDictionary<string, Type> typeDictionary)
        {
            foreach (string reference in GetAssemblies(codeEnvironment))
            {
                Assembly refAssembly = FindOrLoadAssembly(reference);

                if (refAssembly != null)
                {
                    // Any other failure while reading an assembly skips the rest of that assembly
                    // and moves on to the next reference.
                    try
                    {
                        Type[] types = null;

                        try
                        {
                            // GetTypes throws when some types can't load. The exception's Types
                            // array still holds the types that did load, with null in place of the
                            // rest.
                            types = refAssembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            types = ex.Types;
                        }

                        foreach (Type type in types)
                        {
                            // The null check drops the failed entries of a partial load.
                            if (type != null && !IsSpecialType(type))
                            {
                                // Short-name keys exist only for types whose namespace is in
                                // Imports. For example, with System.IO imported, both "File" and
                                // "System.IO.File" map to the same type.
                                if (codeEnvironment != null && codeEnvironment.Imports.Contains(type.Namespace))
                                    typeDictionary[type.Name] = type;
                                typeDictionary[type.FullName] = type;
                            }
                        }
                    }
                    // ReSharper disable EmptyGeneralCatchClause
                    catch
                    {
                    }

                    // ReSharper restore EmptyGeneralCatchClause
                }
            }
        }

        /// <summary>
        /// Rejects special-name and non-public types, nested types with any of the listed
        /// visibilities, and names starting with "$$", "&lt;" or "__".
        /// </summary>
        private static bool IsSpecialType(Type type)
        {
            // ReSharper disable InconsistentNaming
            return type.IsSpecialName ||
                   type.IsNotPublic ||
                   type.IsNestedPublic ||
                   type.IsNestedPrivate ||
                   type.IsNestedAssembly ||
                   type.IsNestedFamily ||
                   type.IsNestedFamANDAssem ||

                   // IronPython compiled dynamic code generates lots of types
                   type.Name.StartsWith("$$") ||
                   type.Name.StartsWith("<") ||
                   type.Name.StartsWith("__");

            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Yields each reference lazily, the first time it appears, comparing case-insensitively.
        /// For example, "System.dll" after "system.dll" is dropped, and the first spelling and the
        /// original order are kept.
        /// </summary>
        private static IEnumerable<string> RemoveDuplicateReferences(IEnumerable<string> references)
        {
            var existingReferences = new HashSet<string>();
            foreach (string reference in references)
            {
                if (!existingReferences.Contains(reference, StringComparer.OrdinalIgnoreCase))
                {
                    existingReferences.Add(reference);
                    yield return reference;
                }
            }
        }

        #endregion Private static methods
    }
}
