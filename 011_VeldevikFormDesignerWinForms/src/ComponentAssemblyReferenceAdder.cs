/*
 * Works out which assembly references a designed component needs and appends them, without
 * duplicates, to a list of reference strings. TryAddComponentAssemblyReferences adds the
 * component's own assembly and, when that assembly has a directory, its direct references. It then
 * adds the assemblies found by loading the component's type reflection-only inside a throw-away
 * AppDomain; those results are cached per type. Every candidate goes through AddAssembly, which
 * turns it into a file path or full name, skips it if the list already names it, and lets the
 * ResolveAssemblyName event or the search paths rewrite the entry. TypeDependentAssembliesFinder
 * separately walks base types and interfaces and maps each assembly back to a reference recorded
 * by the starting type's assembly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Loads a type inside a separate AppDomain, so the reflection-only assemblies it pulls in are
    /// released when that domain is unloaded.
    /// </summary>
    internal static class DependentAssembliesDiscoveryService
    {
        private static System.AppDomain CreateAppDomain(Type type)
        {
            // Shadow copying makes the sandbox load copies of the files. The application base is
            // the type's own directory, so assemblies next to it can be found by name.
            var domainSetup = new AppDomainSetup();
            domainSetup.ShadowCopyFiles = "true";
            domainSetup.ApplicationBase = Path.GetDirectoryName(new Uri(type.Assembly.CodeBase).LocalPath);
            domainSetup.LoaderOptimization = LoaderOptimization.MultiDomainHost;
            domainSetup.AppDomainManagerType = string.Empty;
            domainSetup.AppDomainManagerAssembly = string.Empty;

            return System.AppDomain.CreateDomain("TypeDependentAssembliesFinder Sandbox", System.AppDomain.CurrentDomain.Evidence, domainSetup, new System.Security.NamedPermissionSet("FullTrust"));
        }

        /// <summary>
        /// This type operates inside the sandbox and does the gathering of assemblies
        /// </summary>
        private class SeparateAppDomainAgent : MarshalByRefObject
        {
            // Accumulator of references.
            private List<string> result;

            /// <summary>
            /// Gets the name of the dependent assemblies.
            /// </summary>
            /// <param name="assemblyName">Name of the assembly.</param>
            /// <param name="typeName">Name of the type.</param>
            public string[] GetDependentAssemblyNames(string assemblyName, string typeName)
            {
                // A fresh list for each call; the agent serves a single call before its domain is
                // unloaded.
                result = new List<string>();

                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += Domain_AssemblyResolve;

                GetDependentAssembliesForType(assemblyName, typeName);

                // Now, when the work is done, it is safe to clean the temporary handlers
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= Domain_AssemblyResolve;

                return result.ToArray();
            }

            /// <summary>
            /// Gets the dependent assemblies for certain type.
            /// </summary>
            /// <param name="typeName">Name of the type.</param>
            private void GetDependentAssembliesForType(string assemblyName, string typeName)
            {
                // Getting the type and reading its attribute data make the runtime resolve the
                // assemblies they refer to. Each resolution not met by an assembly already loaded
                // raises ReflectionOnlyAssemblyResolve, which records the name. An IOException for
                // a missing file is swallowed, so the names gathered so far are still returned.
                var assembly = Assembly.ReflectionOnlyLoad(assemblyName);
                try
                {
                    assembly.GetType(typeName, false /* do not throw */);
                }
                catch (IOException)
                {
                }

                try
                {
                    assembly.GetCustomAttributesData();
                }
                catch (IOException)
                {
                }
            }

            /// <summary>
            /// Handles the ReflectionOnlyAssemblyResolve event of the domain.
            /// This is called when assembly reference is discovered.
            /// We accumulate references, but load them too.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="args">The <see cref="System.ResolveEventArgs"/> instance containing the event data.</param>
            /// <returns>Assembly loaded into the reflection-only context.</returns>
            private Assembly Domain_AssemblyResolve(object sender, ResolveEventArgs args)
            {
                result.Add(args.Name);
                // A reference that cannot be loaded is recorded but left unresolved.
                try
                {
                    return Assembly.ReflectionOnlyLoad(args.Name);
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        public static AssemblyName[] GetDependentAssembliesForType(Type type)
        {
            // The agent is created inside the sandbox from this assembly's file and is called
            // through a proxy. Only the name strings come back, and the domain is unloaded in
            // finally even when the call throws.
            AppDomain domain = CreateAppDomain(type);

            try
            {
                return ((SeparateAppDomainAgent)domain.CreateInstanceFrom(Assembly.GetExecutingAssembly().Location, typeof(SeparateAppDomainAgent).FullName).Unwrap()).GetDependentAssemblyNames(type.Assembly.GetName().FullName, type.FullName)
                    .Select(x => new AssemblyName(x)).ToArray();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    internal static class TypeDependentAssembliesFinder
    {
        public static AssemblyName[] GetDependentAssembliesForType(Type type)
        {
            // Keyed by full name, so an assembly reached through several types is listed once.
            var assemblies = new Dictionary<string, AssemblyName>();

            // Work list of types still to visit. The HashSet stops a type from being queued twice
            // at the same time, and the walk ends because base-type chains and interface lists are
            // finite.
            var startupList = new HashSet<Type> { type };
            while (startupList.Any())
            {
                var currentType = startupList.First();
                startupList.Remove(currentType);

                var currentAssemblyName = currentType.Assembly.GetName(true);
                // Uses the starting type, not currentType, to map each name back to the reference
                // recorded by the original assembly.
                var assemblyName = GetNonRetargetedAssemblyName(type, currentAssemblyName);
                if (assemblyName != null && !assemblies.ContainsKey(assemblyName.FullName))
                {
                    assemblies[assemblyName.FullName] = assemblyName;
                }

                if (currentType.BaseType != null)
                    startupList.Add(currentType.BaseType);

                foreach (var intf in currentType.GetInterfaces())
                    startupList.Add(intf);
            }

            return assemblies.Values.ToArray();
        }

        /// <summary>
        /// Finds the reference recorded in type's assembly that matches the given assembly. It
        /// tries, in order: the assembly itself, a reference with the same full name, a reference
        /// with the same simple name (so a reference to a different version is still returned), and
        /// finally loading each reference and comparing the loaded full name. Returns null when
        /// nothing matches.
        /// </summary>
        private static AssemblyName GetNonRetargetedAssemblyName(Type type, AssemblyName policiedAssemblyName)
        {
            if (type == null || policiedAssemblyName == null)
                return null;

            if (type.Assembly.FullName == policiedAssemblyName.FullName)
                return policiedAssemblyName;

            foreach (var reference in type.Assembly.GetReferencedAssemblies())
            {
                if (reference.FullName == policiedAssemblyName.FullName)
                    return reference;
            }

            foreach (var reference in type.Assembly.GetReferencedAssemblies())
            {
                if (reference.Name == policiedAssemblyName.Name)
                    return reference;
            }

            foreach (var reference in type.Assembly.GetReferencedAssemblies())
            {
                Assembly assembly = null;

                try
                {
                    // Load failures are ignored, so one reference that cannot be loaded does not
                    // stop the search through the rest.
                    assembly = Assembly.Load(reference);
                    if (assembly != null && assembly.FullName == policiedAssemblyName.FullName)
                        return reference;
                }
                catch
                {
                }
            }

            return null;
        }
    }

    public static class ComponentAssemblyReferenceAdder
    {
        /// <summary>
        /// Discovery creates a whole AppDomain for each type, so results are kept for the life of
        /// the process; nothing in this class removes them.
        /// </summary>
        static readonly Dictionary<Type, AssemblyName[]> DependentAssembliesCache = new Dictionary<Type, AssemblyName[]>();

        private static AssemblyReferenceResolver dotNetCoreResolver;

        public static event EventHandler<ResolveReferenceEventArgs> ResolveAssemblyName;

        public static AssemblyReferenceResolver DotNetCoreResolver
        {
            get
            {
                if (dotNetCoreResolver == null)
                    dotNetCoreResolver = new AssemblyReferenceResolver(new string[] { }, null, null);

                return dotNetCoreResolver;
            }
        }

        public static DesignerReferencedAssemblies TryAddComponentAssemblyReferences(IComponent component, DesignerReferencedAssemblies referencedAssemblies)
        {
            return referencedAssemblies.WithAssemblyNames(TryAddComponentAssemblyReferences(component, referencedAssemblies.AssemblyNames, referencedAssemblies.SearchPaths));
        }

        public static IEnumerable<string> TryAddComponentAssemblyReferences(IComponent component, IEnumerable<string> referencedAssemblies, IEnumerable<string> searchPaths = null)
        {
            var assemblyReferences = referencedAssemblies;

            Assembly currentAssembly = component.GetType().Assembly;
            // An assembly from the GAC gets a null path, so it and its dependencies are added by
            // full name; otherwise entries are file paths in the component assembly's directory.
            string assemblyPath = currentAssembly.GlobalAssemblyCache ? null : GetAssemblyPath(currentAssembly);

            assemblyReferences = AddAssembly(assemblyReferences, currentAssembly.GetName(), assemblyPath, searchPaths);

            // Direct references are added only when the assembly has a directory; AddAssembly
            // drops any reference whose .dll or .exe is not in that directory.
            if (assemblyPath != null)
            {
                foreach (var assemblyName in currentAssembly.GetReferencedAssemblies())
                {
                    assemblyReferences = AddAssembly(assemblyReferences, assemblyName, assemblyPath, searchPaths);
                }
            }

            // Force the code provider to add dependent assemblies
            foreach (var assemblyName in GetDependentAssemblies(component.GetType()))
            {
                if (!assemblyName.Name.StartsWith("System.Private.", StringComparison.OrdinalIgnoreCase))
                    assemblyReferences = AddAssembly(assemblyReferences, assemblyName, assemblyPath, searchPaths);
            }

            // AddAssembly returns lazily concatenated sequences; ToArray evaluates the chain once,
            // so callers get a fixed list.
            return assemblyReferences.ToArray();
        }

        public class ResolveReferenceEventArgs : System.EventArgs
        {
            public string Name { get; set; }

            public AssemblyName AssemblyName { get; internal set; }

            public IEnumerable<string> SearchPaths { get; internal set; }

            public bool Handled { get; set; }
        }

        private static AssemblyName[] GetDependentAssemblies(Type type)
        {
            AssemblyName[] dependentAssemblies;
            if (!DependentAssembliesCache.TryGetValue(type, out dependentAssemblies))
            {
                dependentAssemblies = DependentAssembliesDiscoveryService.GetDependentAssembliesForType(type);

                DependentAssembliesCache.Add(type, dependentAssemblies);
            }

            return dependentAssemblies;
        }

        private static bool IsDllOrExe(string reference)
        {
            string extension = Path.GetExtension(reference);
            return string.Compare(extension, ".dll", true) == 0 || string.Compare(extension, ".exe", true) == 0;
        }

        /// <summary>
        /// Returns the input sequence unchanged when the assembly is already listed or its file is
        /// missing; otherwise it returns a new sequence with one more entry. The input is never
        /// modified, so callers must keep the returned value.
        /// </summary>
        private static IEnumerable<string> AddAssembly(IEnumerable<string> assemblies, AssemblyName assemblyName, string assemblyPath, IEnumerable<string> searchPaths)
        {
            string name = string.Empty;

            // Example: with assemblyPath "bin" and the name Foo, "bin\Foo.dll" is used if it
            // exists, otherwise "bin\Foo.exe"; if neither exists, the check below skips the
            // assembly.
            if (assemblyPath == null)
            {
                name = assemblyName.FullName;
            }
            else
            {
                name = Path.Combine(assemblyPath, assemblyName.Name + ".dll");
                if (!File.Exists(name))
                {
                    name = Path.Combine(assemblyPath, assemblyName.Name + ".exe");
                }
            }

            if (assemblyPath != null && !File.Exists(name))
                return assemblies;

            // Duplicate checks run in order: the same entry ignoring case, an entry equal to the
            // simple name, then any .dll or .exe entry with the same file name. Example: if the
            // list holds "Foo.dll", adding "bin\Foo.dll" is skipped because both reduce to Foo.
            if (assemblies.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase)))
                return assemblies;

            if (assemblies.Any(x => x.Equals(assemblyName.Name, StringComparison.Ordinal)))
                return assemblies;

            if (IsDllOrExe(name))
            {
                var simpleName = Path.GetFileNameWithoutExtension(name);

                if (simpleName != null && assemblies.Any(x =>
                    {
                        var xname = Path.GetFileNameWithoutExtension(x);
                        if (xname == null)
                            return false;

                        return xname.Equals(simpleName, StringComparison.OrdinalIgnoreCase);
                    }))
                    return assemblies;
            }

            // The assembly's simple name is also compared with every entry after its extension is
            // removed, so the entries "Foo" and "Foo.dll" both stop Foo from being added again.
            var aname = IsDllOrExe(assemblyName.Name)
                ? Path.GetFileNameWithoutExtension(assemblyName.Name)
                : assemblyName.Name;
            if (aname != null && assemblies.Any(x =>
                {
                    var xname = Path.GetFileNameWithoutExtension(x);
                    if (xname == null)
                        return false;

                    return xname.Equals(aname, StringComparison.OrdinalIgnoreCase);
                }))
                return assemblies;

            OnResolveAssemblyName(ref name, assemblyName, assemblyPath, searchPaths);

            return assemblies.Concat(new[] { name });
        }

        private static void OnResolveAssemblyName(ref string name, AssemblyName assemblyName, string assemblyPath, IEnumerable<string> searchPaths)
        {
            // A handler that sets Handled decides the entry by itself and may replace Name; the
            // search-path rule below is then skipped. The event is raised with a null sender.
            if (ResolveAssemblyName != null)
            {
                var args = new ResolveReferenceEventArgs { Name = name, AssemblyName = assemblyName, SearchPaths = searchPaths };
                ResolveAssemblyName(null, args);

                if (args.Handled)
                {
                    name = args.Name;
                    return;
                }
            }

            // When the assembly's directory is one of the search paths (compared ignoring case),
            // the entry becomes the bare simple name. Example: with "bin" in searchPaths,
            // "bin\Foo.dll" becomes "Foo".
            if (assemblyPath != null && searchPaths != null)
            {
                foreach (var searchPath in searchPaths)
                {
                    if (string.Compare(searchPath, assemblyPath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        name = assemblyName.Name;
                        return;
                    }
                }
            }
        }

        private static bool IsDotNetCoreAssembly(Assembly assembly)
        {
            var path = GetAssemblyLocation(assembly);

            // An assembly with no location, such as one loaded from a byte array, is not treated
            // as a .NET Core assembly.
            if (path == null)
                return false;

            return DotNetCoreResolver.IsDotNetCoreAssembly(path);
        }

        private static string GetAssemblyPath(Assembly assembly)
        {
            var path = GetAssemblyLocation(assembly);

            if (path == null)
                return null;

            return Path.GetDirectoryName(path);
        }

        private static string GetAssemblyLocation(Assembly assembly)
        {
            if (!string.IsNullOrEmpty(assembly.Location))
            {
                // Going through Uri.LocalPath and then GetFullPath gives an absolute local path.
                return Path.GetFullPath(new Uri(assembly.Location).LocalPath);
            }

            return null;
        }
    }
}
