/*
 * Builds the list of assembly references a designed component needs, as file paths or full display
 * names. TryAddComponentAssemblyReferences adds the component's own assembly, then, when that
 * assembly has a directory on disk, its direct references found beside it, then the dependent
 * assemblies discovered for the component type, cached per type. Each candidate passes through
 * AddAssembly, which drops missing files and duplicates, then lets ResolveAssemblyName subscribers
 * rewrite the entry or shortens it to a simple name when its directory is a search path. The input
 * sequence is left unchanged and a new array is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Adds assembly names of the component.
    /// </summary>
    public static class ComponentAssemblyReferenceAdder
    {
        /// <summary>
        /// Gets or sets the .NET Core <see cref="AssemblyReferenceResolver"/>.
        /// </summary>
        /// <value>The resolver.</value>
        public static AssemblyReferenceResolver DotNetCoreResolver
        {
            // Created lazily on the first get and reused afterwards.
            get
            {
                if (dotNetCoreResolver == null)
                {
                    dotNetCoreResolver = new AssemblyReferenceResolver(new string[] { });
                }

                return dotNetCoreResolver;
            }
        }

        /// <summary>
        /// Static and shared by all calls, so dependency discovery runs only once for each
        /// component type.
        /// </summary>
        private static readonly Dictionary<Type, AssemblyName[]> DependentAssembliesCache = new Dictionary<Type, AssemblyName[]>();

        private static AssemblyReferenceResolver dotNetCoreResolver;

        /// <summary>
        /// Occurs when setting assemlby reference allowing different referencing style for example aliases in VB.NET
        /// </summary>
        public static event EventHandler<ResolveReferenceEventArgs> ResolveAssemblyName;

        /// <summary>
        /// Adds assembly name of the component.
        /// </summary>
        public static DesignerReferencedAssemblies TryAddComponentAssemblyReferences(
            IComponent component,
            DesignerReferencedAssemblies referencedAssemblies)
        {
            // Delegates to the string-based overload and wraps the resulting names back into a
            // DesignerReferencedAssemblies.
            return referencedAssemblies.WithAssemblyNames(TryAddComponentAssemblyReferences(
                component,
                referencedAssemblies.AssemblyNames,
                referencedAssemblies.SearchPaths));
        }

        /// <summary>
        /// Adds assembly name of the component.
        /// </summary>
        public static IEnumerable<string> TryAddComponentAssemblyReferences(
            IComponent component,
            IEnumerable<string> referencedAssemblies,
            IEnumerable<string> searchPaths = null)
        {
            IEnumerable<string> result = referencedAssemblies;
            var componentAssembly = component.GetType().Assembly;
            // GAC assemblies get a null path, which makes AddAssembly record them by full display
            // name instead of a file path.
            var assemblyPath = componentAssembly.GlobalAssemblyCache ? null : GetAssemblyPath(componentAssembly);

            result = AddAssembly(result, componentAssembly.GetName(), assemblyPath, searchPaths);
            // Direct references are tried only for assemblies with a directory on disk, and
            // AddAssembly keeps only those whose file exists in that same directory.
            if (assemblyPath != null)
            {
                foreach (var assembly in componentAssembly.GetReferencedAssemblies())
                {
                    result = AddAssembly(result, assembly, assemblyPath, searchPaths);
                }
            }

            var dependentAssemblies = GetDependentAssemblies(component.GetType());
            foreach (var dependentAssembly in dependentAssemblies)
            {
                // System.Private.CoreLib is excluded from the references even when discovery
                // reports it.
                if (!dependentAssembly.Name.Equals("System.Private.CoreLib", StringComparison.OrdinalIgnoreCase))
                {
                    result = AddAssembly(result, dependentAssembly, assemblyPath, searchPaths);
                }
            }

            // Materializes the chain of Concat wrappers built by AddAssembly so later enumeration
            // does not repeat the work.
            return result.ToArray();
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
            var ext = Path.GetExtension(reference);
            // Case-insensitive extension test: "Foo.DLL" and "Foo.exe" match, "Foo" does not.
            return string.Compare(ext, ".dll", true) == 0 || string.Compare(ext, ".exe", true) == 0;
        }

        private static IEnumerable<string> AddAssembly(
            IEnumerable<string> assemblies,
            AssemblyName assemblyName,
            string assemblyPath,
            IEnumerable<string> searchPaths)
        {
            string name = string.Empty;

            if (assemblyPath == null)
            {
                // GAC
                name = assemblyName.FullName;
            }
            else
            {
                // Prefers a .dll beside the component and falls back to .exe; if neither exists
                // the candidate is dropped by the check below.
                name = Path.Combine(assemblyPath, assemblyName.Name + ".dll");
                if (!File.Exists(name))
                {
                    name = Path.Combine(assemblyPath, assemblyName.Name + ".exe");
                }
            }

            if (assemblyPath != null && !File.Exists(name))
            {
                return assemblies;
            }

            // Duplicates are rejected in order: same entry ignoring case, same simple name, then
            // same file name without extension; with "C:\lib\Foo.dll" listed, "D:\other\Foo.dll"
            // is rejected because both reduce to "Foo".
            if (assemblies.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                return assemblies;
            }

            if (assemblies.Any(x => x.Equals(assemblyName.Name, StringComparison.Ordinal)))
            {
                return assemblies;
            }

            if (IsDllOrExe(name))
            {
                var fileNameWithoutExt = Path.GetFileNameWithoutExtension(name);
                if (fileNameWithoutExt != null && assemblies.Any(x => Path.GetFileNameWithoutExtension(x)?.Equals(fileNameWithoutExt, StringComparison.OrdinalIgnoreCase) == true))
                {
                    return assemblies;
                }
            }

            // A simple name that itself ends in .dll or .exe is compared without that extension.
            var simpleName = IsDllOrExe(assemblyName.Name) ? Path.GetFileNameWithoutExtension(assemblyName.Name) : assemblyName.Name;
            if (simpleName != null && assemblies.Any(x => Path.GetFileNameWithoutExtension(x)?.Equals(simpleName, StringComparison.OrdinalIgnoreCase) == true))
            {
                return assemblies;
            }

            // Subscribers or the search-path rule may replace the name before it is appended.
            OnResolveAssemblyName(ref name, assemblyName, assemblyPath, searchPaths);
            // Concat yields a new lazy sequence; the caller's sequence is not modified.
            return assemblies.Concat(new[] { name });
        }

        private static void OnResolveAssemblyName(ref string name, AssemblyName assemblyName, string assemblyPath, IEnumerable<string> searchPaths)
        {
            if (ResolveAssemblyName != null)
            {
                var args = new ResolveReferenceEventArgs()
                {
                    Name = name,
                    AssemblyName = assemblyName,
                    SearchPaths = searchPaths,
                };

                // Raised with a null sender because the event is static; only when Handled is set
                // does the subscriber's Name replace the entry, which also skips the search-path
                // rule.
                ResolveAssemblyName(null, args);
                if (args.Handled)
                {
                    name = args.Name;
                    return;
                }
            }

            // When the assembly's directory equals a search path, compared as exact strings
            // ignoring case, the entry becomes the simple name: "C:\lib\Foo.dll" becomes "Foo"
            // when "C:\lib" is listed.
            if (assemblyPath != null && searchPaths != null)
            {
                foreach (var searchPath in searchPaths)
                {
                    if (string.Compare(searchPath, assemblyPath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // use simple name instead of full path
                        name = assemblyName.Name;
                        break;
                    }
                }
            }
        }

        private static bool IsDotNetCoreAssembly(Assembly assembly)
        {
            var path = GetAssemblyLocation(assembly);

            // GAC
            if (path == null)
            {
                return false;
            }

            return DotNetCoreResolver.IsDotNetCoreAssembly(path);
        }

        private static string GetAssemblyPath(Assembly assembly)
        {
            var path = GetAssemblyLocation(assembly);

            if (path == null)
            {
                return null;
            }

            return Path.GetDirectoryName(path);
        }

        private static string GetAssemblyLocation(Assembly assembly)
        {
            // An empty Location yields null, which GetAssemblyPath passes on so the assembly is
            // treated like a GAC one; the URI conversion and GetFullPath produce a normalized
            // local path.
            string path = string.IsNullOrEmpty(assembly.Location) ? null : Path.GetFullPath(new Uri(assembly.Location).LocalPath);
            return path;
        }

        public class ResolveReferenceEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets the name of the assembly reference.
            /// </summary>
            /// <value>The name of assembly reference.</value>
            public string Name { get; set; }

            /// <summary>
            /// Gets the assembly name.
            /// </summary>
            /// <value>The name of assembly.</value>
            public AssemblyName AssemblyName { get; internal set; }

            /// <summary>
            /// Gets the search paths.
            /// </summary>
            /// <value>The search paths.</value>
            public IEnumerable<string> SearchPaths { get; internal set; }

            /// <summary>
            /// Set to true by a ResolveAssemblyName subscriber to have its Name used as the
            /// reference entry.
            /// </summary>
            public bool Handled { get; set; }
        }
    }
}
