/*
 * Keeps a process-wide reflection cache of .NET types for code completion, held in static tables
 * guarded by one lock. AddAssembly reads an assembly's own and forwarded types and drops nested or
 * compiler-generated ones through IsSpecialType. It hands each remaining type to AddType,
 * AddForwardedType and AddNamespace, which index it by generic name, by namespace and, for
 * extension methods, by the name of the first parameter's type. GetTypeByName, GetAssemblies,
 * GetNamespaces, GetGlobalTypes and GetExtensionMethods answer from those tables, and
 * GetTypeByName falls back to Type.GetType and a per-assembly search for names not cached.
 * RemoveAssembly undoes a registration by reading the assembly's types again and removing each
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    public class NetTypes
    {
        /// <summary>
        /// Monitor for the locked methods. C# lock is reentrant, so AddAssembly can call AddType
        /// and AddNamespace, which lock again, on the same thread without deadlocking.
        /// </summary>
        private static object typesLock = new object();

        /// <summary>
        /// Registered assemblies. AddAssembly uses this set to skip an assembly it already has, and
        /// RemoveAssembly uses it to ignore one it never added.
        /// </summary>
        private static HashSet<Assembly> assemblies = new HashSet<Assembly>();
        /// <summary>
        /// Filled by AddAssembly with the types that passed IsSpecialType, forwarded types
        /// included, in the order they were read.
        /// </summary>
        private static IDictionary<Assembly, IList<Type>> assemblyTypes
            = new Dictionary<Assembly, IList<Type>>();

        /// <summary>
        /// Keyed by GetGenericName, so generic arity is dropped: List`1 is stored as
        /// "System.Collections.Generic.List&lt;&gt;". A later type with the same key replaces the
        /// earlier one.
        /// </summary>
        private static IDictionary<string, Type> types = new Dictionary<string, Type>();
        /// <summary>
        /// Maps a namespace to the assemblies that contributed types to it. RemoveNamespace deletes
        /// the key once its list becomes empty.
        /// </summary>
        private static IDictionary<string, IList<Assembly>> namespaces =
            new Dictionary<string, IList<Assembly>>();
        /// <summary>
        /// Holds only types passed to AddType with global set to true. AddAssembly always passes
        /// false, so this list grows only through direct AddType calls.
        /// </summary>
        private static IList<Type> globalTypes = new List<Type>();
        /// <summary>
        /// Maps a type to the assemblies that forward it. GetTypeByName uses this so a cached type
        /// defined elsewhere still matches a set that holds only the forwarding assembly.
        /// </summary>
        private static IDictionary<Type, IList<Assembly>> forwardedTypes =
            new Dictionary<Type, IList<Assembly>>();
        /// <summary>
        /// Keyed by the simple Name of the first parameter's type, with no namespace. A method
        /// extending IEnumerable&lt;T&gt; lands under "IEnumerable`1", so same-named types from
        /// different namespaces share one bucket.
        /// </summary>
        private static IDictionary<string, IList<MethodInfo>> extensionMethods =
            new Dictionary<string, IList<MethodInfo>>();
        /// <summary>
        /// While false, a caseSensitive=false request in either GetTypeByName overload still does
        /// only exact-case lookups.
        /// </summary>
        public static bool AllowIgnoreCase { get; set; } = false;

        /// <summary>
        /// These properties return the live collections, not copies.
        /// </summary>
        public static HashSet<Assembly> Assemblies => assemblies;
        public static IDictionary<Assembly, IList<Type>> AssemblyTypes => assemblyTypes;
        public static IDictionary<string, Type> Types => types;
        public static IList<Type> GlobalTypes => globalTypes;
        public static IDictionary<Type, IList<Assembly>> ForwardedTypes => forwardedTypes;
        public static IDictionary<string, IList<MethodInfo>> ExtensionMethods => extensionMethods;
        public static IDictionary<string, IList<Assembly>> Namespaces => namespaces;

        /// <summary>
        /// Matches on the simple name "ExtensionAttribute", so an attribute of that name counts
        /// whatever its namespace or assembly. It also counts when that type appears only as the
        /// type of a constructor or named argument. If the attributes cannot be read, the exception
        /// is swallowed and the result is false.
        /// </summary>
        public static bool IsExtensionMethod(MethodInfo method)
        {
            IList<CustomAttributeData> attributes = null;
            try
            {
                attributes = CustomAttributeData.GetCustomAttributes(method);
            }
            catch { }
            if (attributes != null)
            {
                foreach (CustomAttributeData attribute in attributes)
                {
                    if (attribute != null)
                    {
                        Type type = attribute.Constructor.DeclaringType;
                        if (type != null && type.Name == "ExtensionAttribute")
                            return true;
                        foreach (CustomAttributeTypedArgument arg
                            in attribute.ConstructorArguments)
                        {
                            type = arg.ArgumentType;
                            if (type != null && type.Name == "ExtensionAttribute")
                                return true;
                        }
                        foreach (CustomAttributeNamedArgument arg
                            in attribute.NamedArguments)
                        {
                            type = arg.TypedValue.ArgumentType;
                            if (type != null && type.Name == "ExtensionAttribute")
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Takes no lock itself; GetTypeByName calls it while holding typesLock. When the type is
        /// not listed, assemblies comes back null.
        /// </summary>
        public static bool IsForwardedType(Type type,
            out IList<Assembly> assemblies)
        {
            if (forwardedTypes.TryGetValue(type, out assemblies))
            {
                return true; // Found type on list of forwarded
            }
            return false;
        }

        /// <summary>
        /// For a cached name the answer is final: the cached type or null, with no reflection
        /// search. A null assemblies set means no filter. Otherwise the type's own assembly, or an
        /// assembly forwarding it, must be in the set. Uncached names go to Type.GetType and then
        /// to a per-assembly search. The declared return type is object, but the value is a Type or
        /// null.
        /// </summary>
        public static object GetTypeByName(string name,
            HashSet<Assembly> assemblies, bool caseSensitive)
        {
            lock (typesLock)
            {
                Type type = null;
                if (types.TryGetValue(name, out type))
                {
                    if (assemblies == null)
                        return type;
                    if (assemblies.Contains(type.Assembly))
                        return type;
                    IList<Assembly> forwardAssemblies;
                    if (IsForwardedType(type, out forwardAssemblies) &&
                        assemblies.Intersect(forwardAssemblies).Any())
                        return type;
                    return null;
                }
                try
                {
                    // Without an assembly-qualified name, Type.GetType searches only the calling
                    // assembly and the core library, so most names fall through to the
                    // per-assembly loop.
                    type = Type.GetType(name, false, false);
                    if (!caseSensitive && type == null && AllowIgnoreCase)
                    {
                        try
                        {
                            type = Type.GetType(name, false, true); // ignoreCase
                        }
                        catch { }
                    }
                    if (type == null && assemblies != null)
                    {
                        // Iterates over a snapshot in HashSet order, and the first assembly that
                        // yields a type wins.
                        foreach (Assembly assembly in assemblies.ToArray())
                        {
                            type = GetTypeByName(name, assembly, caseSensitive);
                            if (type != null)
                                break;
                        }
                    }
                }
                catch (Exception) { }
                // A swallowed exception leaves type at whatever it held before the throw, so a
                // failed lookup returns null.
                return type;
            }
        }

        /// <summary>
        /// A known namespace returns the live cached list, so later AddNamespace calls show up in
        /// it. An unknown namespace gets a new empty list that is not stored.
        /// </summary>
        public static IList<Assembly> GetAssemblies(string nspace)
        {
            lock (typesLock)
            {
                IList<Assembly> result;
                if (namespaces.TryGetValue(nspace, out result))
                    return result;
            }
            return new List<Assembly>();
        }

        /// <summary>
        /// typeName must be the simple type name that AddType used as the key, for example "String"
        /// rather than "System.String".
        /// </summary>
        public static IList<MethodInfo> GetExtensionMethods(string typeName)
        {
            lock (typesLock)
            {
                IList<MethodInfo> result;
                if (ExtensionMethods.TryGetValue(typeName, out result))
                    return result;
            }
            return new List<MethodInfo>();
        }

        /// <summary>
        /// Returns the list that AddAssembly built. An assembly that was never added, or that
        /// failed to load, gives a new empty list.
        /// </summary>
        public static IList<Type> GetTypes(Assembly assembly)
        {
            lock (typesLock)
            {
                IList<Type> result;
                if (assemblyTypes.TryGetValue(assembly, out result))
                    return result;
            }
            return new List<Type>();
        }

        /// <summary>
        /// A namespace is included if any of the given assemblies contributed to it. The order
        /// follows the enumeration of the dictionary keys.
        /// </summary>
        public static IList<string> GetNamespaces(IList<Assembly> assemblies)
        {
            lock (typesLock)
            {
                IList<string> result = new List<string>();
                foreach (string nspace in namespaces.Keys)
                {
                    IList<Assembly> nspaceAssemblies = new List<Assembly>();
                    if (namespaces.TryGetValue(nspace, out nspaceAssemblies))
                    {
                        foreach (Assembly assembly in assemblies)
                        {
                            if (nspaceAssemblies.Contains(assembly))
                            {
                                result.Add(nspace);
                                break;
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets list of all available global Net types for some namespace
        /// that were explictily defined as global with AddType method.
        /// </summary>
        /// <param name="types">List of types to be filled with result.</param>
        /// <param name="nspace">Namespace to find types in.</param>
        /// <param name="caseSensitive">Flag of should search be case sensitive or not.</param>
        public static int GetGlobalTypes(IList<Type> types,
            string nspace, bool caseSensitive)
        {
            lock (typesLock)
            {
                // The caller's list is cleared first, so it ends up holding only this namespace's
                // matches. The return value equals types.Count.
                types.Clear();
                foreach (Type type in globalTypes)
                {
                    // The third argument is ignoreCase, hence the negation. A global type with a
                    // null Namespace matches only a null nspace.
                    if ((string.Compare(type.Namespace, nspace, !caseSensitive) == 0))
                    {
                        types.Add(type);
                    }
                }
                return types.Count;
            }
        }

        /// <summary>
        /// Extension methods are collected only from sealed, non-generic, top-level types, which
        /// includes static classes because they are sealed in metadata. Adding the same type twice
        /// appends its extension methods to their buckets a second time, since the append has no
        /// duplicate check.
        /// </summary>
        public static void AddType(Type type, bool global)
        {
            lock (typesLock)
            {
                types[GetGenericName(type)] = type;
                if ((global) && !globalTypes.Contains(type))
                    globalTypes.Add(type);

                // Extension-method indexing depends on the SyntaxParserConsts.UseExtensionMethods
                // switch. When it is off, AddType only records the type by name and, if requested,
                // as global.
                if (SyntaxParserConsts.UseExtensionMethods)
                {
                    if (type.IsSealed && !type.IsGenericType && !type.IsNested)
                    {
                        MethodInfo[] methods =
                            type.GetMethods(BindingFlags.Public |
                            BindingFlags.NonPublic | BindingFlags.Static);
                        foreach (MethodInfo method in methods)
                        {
                            if (IsExtensionMethod(method))
                            {
                                System.Reflection.ParameterInfo[] ps = method.GetParameters();
                                // A method with no parameters has no receiver type to file it
                                // under, so it is skipped.
                                if (ps.Length > 0)
                                {
                                    Type fstPar = ps[0].ParameterType;
                                    if (fstPar != null)
                                    {
                                        IList<MethodInfo> methodInfo;
                                        if (!extensionMethods.TryGetValue(fstPar.Name,
                                            out methodInfo))
                                        {
                                            methodInfo = new List<MethodInfo>();
                                            extensionMethods.Add(fstPar.Name, methodInfo);
                                        }
                                        methodInfo.Add(method);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolved once through reflection. If the running Assembly type has no public
        /// GetForwardedTypes, this stays null and GetForwardedTypes returns null.
        /// </summary>
        private static MethodInfo getForwardedTypesMethodInfo =
            typeof(Assembly).GetMethod("GetForwardedTypes",
                BindingFlags.Public | BindingFlags.Instance);

        /// <summary>
        /// MethodInfo.Invoke wraps any exception thrown by the target in TargetInvocationException,
        /// which is why AddAssembly unwraps it.
        /// </summary>
        private static Type[] GetForwardedTypes(Assembly assembly)
        {
            if (getForwardedTypesMethodInfo != null)
                return getForwardedTypesMethodInfo.Invoke(
                    assembly, null) as Type[];
            return null;
        }

        /// <summary>
        /// Takes no lock itself; AddAssembly calls it inside typesLock. Adding the same type and
        /// assembly pair twice stores the assembly once.
        /// </summary>
        public static void AddForwardedType(Type type, Assembly assembly)
        {
            IList<Assembly> assemblies;
            if (!forwardedTypes.TryGetValue(type, out assemblies))
            {
                assemblies = new List<Assembly>();
                forwardedTypes.Add(type, assemblies);
            }
            if (!assemblies.Contains(assembly))
                assemblies.Add(assembly);
        }

        /// <summary>
        /// Removal is by generic name, so it also drops any other type sharing that key. Extension
        /// methods declared by the type are taken out of their buckets, but empty buckets keep
        /// their keys. The loop runs backwards so RemoveAt does not shift indexes still to be
        /// visited.
        /// </summary>
        public static void RemoveType(Type type)
        {
            lock (typesLock)
            {
                string name = GetGenericName(type);
                if (types.ContainsKey(name))
                    types.Remove(name);
                if (forwardedTypes.ContainsKey(type))
                    forwardedTypes.Remove(type);
                if (globalTypes.Contains(type))
                    globalTypes.Remove(type);
                foreach (IList<MethodInfo> methodInfo in extensionMethods.Values)
                    for (int i = methodInfo.Count - 1; i >= 0; i--)
                        if (methodInfo[i].DeclaringType == type)
                            methodInfo.RemoveAt(i);
            }
        }

        /// <summary>
        /// Adds the assembly to the namespace's list, creating the list on first use and ignoring a
        /// repeat of the same assembly.
        /// </summary>
        public static void AddNamespace(string nspace, Assembly assembly)
        {
            lock (typesLock)
            {
                IList<Assembly> assemblies;
                if (!namespaces.TryGetValue(nspace, out assemblies))
                {
                    assemblies = new List<Assembly>();
                    namespaces.Add(nspace, assemblies);
                }

                if (!assemblies.Contains(assembly))
                    assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// Deletes the namespace key when its last assembly is removed, so GetNamespaces stops
        /// reporting it.
        /// </summary>
        public static void RemoveNamespace(string nspace, Assembly assembly)
        {
            lock (typesLock)
            {
                IList<Assembly> assemblies;
                if (namespaces.TryGetValue(nspace, out assemblies))
                {
                    if (assemblies.Contains(assembly))
                        assemblies.Remove(assembly);
                    if (assemblies.Count == 0)
                        namespaces.Remove(nspace);
                }
            }
        }

        /// <summary>
        /// Excludes non-public types, nested types of every visibility, special-name types, and
        /// names starting with "$$", "&lt;" or "__". For example, the public nested
        /// List&lt;T&gt;.Enumerator is excluded.
        /// </summary>
        public static bool IsSpecialType(Type type)
        {
            return type.IsSpecialName ||
                type.IsNotPublic ||
                type.IsNestedPublic ||
                type.IsNestedPrivate ||
                type.IsNestedAssembly ||
                type.IsNestedFamily ||
                type.IsNestedFamANDAssem ||
                type.IsNestedFamORAssem ||
                type.Name.StartsWith("$$") ||
                type.Name.StartsWith("<") ||
                type.Name.StartsWith("__");
        }

        /// <summary>
        /// When Assembly.GetTypes throws ReflectionTypeLoadException, its Types array still holds
        /// the types that loaded and has nulls for the rest, and AddTypesInfo skips the nulls. Any
        /// other exception ends the registration silently, but the assembly stays in the assemblies
        /// set, so calling AddAssembly again does nothing.
        /// </summary>
        public static void AddAssembly(Assembly assembly)
        {
            lock (typesLock)
            {
                if (!assemblies.Contains(assembly))
                {
                    assemblies.Add(assembly);
                    try
                    {
                        Type[] types = null;
                        Type[] forwardedTypes = null;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            types = e.Types;
                        }
                        try
                        {
                            forwardedTypes = GetForwardedTypes(assembly);
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            forwardedTypes = e.Types;
                        }
                        catch (TargetInvocationException e)
                            when (e.InnerException is ReflectionTypeLoadException)
                        {
                            forwardedTypes = ((ReflectionTypeLoadException)e.InnerException).Types;
                        }

                        if (types != null || forwardedTypes != null)
                        {
                            IList<Type> asmTypes = new List<Type>();
                            // Both passes share this local function, so forwarded types go through
                            // the same filter and are also recorded in forwardedTypes.
                            void AddTypesInfo(Type[] types, bool isForward = false)
                            {
                                if (types != null)
                                {
                                    foreach (Type type in types)
                                    {
                                        if ((type != null) && !IsSpecialType(type))
                                        {
                                            AddType(type, false);
                                            if (isForward)
                                                AddForwardedType(type, assembly);
                                            asmTypes.Add(type);
                                            // Types in the global namespace have a null or empty
                                            // Namespace and are not added to the namespace table.
                                            if (type.Namespace != null && type.Namespace != string.Empty)
                                                AddNamespace(type.Namespace, assembly);
                                        }
                                    }
                                }
                            }
                            AddTypesInfo(types);
                            AddTypesInfo(forwardedTypes, true);
                            // Stored only when at least one of the two arrays was obtained. A
                            // failed read leaves no entry, and GetTypes then returns an empty
                            // list.
                            assemblyTypes[assembly] = asmTypes;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// The filter here differs from IsSpecialType: it skips only special names and names
        /// starting with "_". Nested and non-public types therefore reach RemoveType and
        /// RemoveNamespace even though AddAssembly never added them.
        /// </summary>
        public static void RemoveAssembly(Assembly assembly)
        {
            void RemoveTypes(Type[] types, Assembly asm)
            {
                if (types != null)
                {
                    foreach (Type type in types)
                    {
                        if (type != null && !type.IsSpecialName && !type.Name.StartsWith("_"))
                        {
                            RemoveType(type);
                            if (type.Namespace != null && type.Namespace != string.Empty)
                                RemoveNamespace(type.Namespace, asm);
                        }
                    }
                }
            }
            lock (typesLock)
            {
                if (assemblies.Contains(assembly))
                {
                    try
                    {
                        Type[] types = null;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            types = e.Types;
                        }
                        RemoveTypes(types, assembly);

                        Type[] forwardedTypes = null;
                        try
                        {
                            forwardedTypes = GetForwardedTypes(assembly);
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            forwardedTypes = e.Types;
                        }

                        // Unlike AddAssembly, this path does not unwrap a
                        // TargetInvocationException. That exception reaches the outer catch, and
                        // the forwarded types stay cached.
                        RemoveTypes(forwardedTypes, assembly);

                    }
                    catch { }
                    // Runs even if reading the types threw, so the assembly is always unregistered
                    // and its type list dropped.
                    assemblies.Remove(assembly);
                    assemblyTypes.Remove(assembly);
                }
            }
        }

        #region Helpers

        /// <summary>
        /// Cuts at the first backtick and adds "&lt;&gt;":
        /// "System.Collections.Generic.Dictionary`2" becomes
        /// "System.Collections.Generic.Dictionary&lt;&gt;". Anything after that backtick, such as a
        /// nested part or type arguments, is discarded.
        /// </summary>
        protected static string GetGenericName(Type type)
        {
            string result = type.FullName;
            if (type.IsGenericType)
            {
                int i = result.IndexOf('`');
                if (i >= 0)
                    result = result.Substring(0, i) + "<>";
            }
            return result;
        }

        /// <summary>
        /// Looks up a type in one assembly, and is used by the public overload for each assembly in
        /// its set. A null assembly gives null.
        /// </summary>
        protected static Type GetTypeByName(string name,
            Assembly assembly,
            bool caseSensitive)
        {
            Type AssemblyGetType(string nam)
            {
                if (assembly == null)
                    return null;
                Type type = assembly.GetType(nam, false, false);

                if (!caseSensitive)
                    if (type == null)
                        if (AllowIgnoreCase)
                            try
                            {
                                type = assembly.GetType(nam, false, true); // ignoreCase
                            }
                            catch { }
                return type;
            }

            // get Type directly from given assembly;
            Type result = AssemblyGetType(name);

            // get last part of type name and get it's name;
            //   since we get type name inside given assembly, we don't
            //   expect that this name includes an assembly name or namespace.
            //   Something like: Type = "Sorm.Couple`1.Radio`1"
            if (result == null)
            {
                // Retries with the last dot replaced by '+', the runtime's nested-type separator:
                // "Ns.Outer.Inner" becomes "Ns.Outer+Inner". Only the last dot changes, so a type
                // nested two levels deep written with dots is not found.
                int index = name.LastIndexOf(".");
                if (index >= 0)
                {
                    name = name.Substring(0, index) + "+" + name.Substring(index + 1);
                    result = AssemblyGetType(name);
                }
            }
            return result;
        }

        #endregion

    }
}
