/*
 * Extends a list of assembly references with what a placed component needs. That means the
 * component's own assembly, its direct references found as files beside it (for non-GAC assemblies
 * only), and the assemblies found by DependentAssembliesDiscoveryService. GAC assemblies are
 * listed by full display name and others by file path. Each addition goes through AddAssembly,
 * which skips files that do not exist and anything already listed by path or simple name.
 * Discovery results are cached per component type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Veldevik.FormDesigner.WinForms
{
	public static class ComponentAssemblyReferenceAdder
	{
		public static DesignerReferencedAssemblies TryAddComponentAssemblyReferences(IComponent component,
			DesignerReferencedAssemblies referencedAssemblies)
		{
			return referencedAssemblies.WithAssemblyNames(TryAddComponentAssemblyReferences(component, referencedAssemblies.AssemblyNames));
		}

		public static IEnumerable<string> TryAddComponentAssemblyReferences(IComponent component,
			IEnumerable<string> referencedAssemblies)
		{
			var result = referencedAssemblies;

			var assembly = component.GetType().Assembly;

			// A null search path (GAC assembly, or no CodeBase) makes AddAssembly add full names,
			// and it also skips the scan of direct references below.
			var searchPath = assembly.GlobalAssemblyCache ? null : GetSearchPath(assembly);

			result = AddAssembly(result, assembly.GetName(), searchPath);

			if (searchPath != null)
			{
				foreach (var assemblyName in assembly.GetReferencedAssemblies())
				{
					result = AddAssembly(result, assemblyName, searchPath);
				}
			}

			// Discovered assemblies use the same search path, so for a non-GAC component they
			// count only when a matching file sits in its folder.
			var dependentAssemblies = GetDependentAssemblies(component.GetType());

			foreach (var assemblyName in dependentAssemblies)
			{
				result = AddAssembly(result, assemblyName, searchPath);
			}

			return result.ToArray();
		}

		// Cache results for designer operation to prevent out of memory exception, 
		// if designer.reload operations is made too many times
		static readonly Dictionary<Type, AssemblyName[]> DependentAssembliesCache = new Dictionary<Type, AssemblyName[]>();

		static AssemblyName[] GetDependentAssemblies(Type type)
		{
			AssemblyName[] result;

			if (!DependentAssembliesCache.TryGetValue(type, out result))
			{
				result = DependentAssembliesDiscoveryService.GetDependentAssembliesForType(type);
				// Entries are never removed, so later reloads reuse the first result for a type
				// instead of creating another sandbox domain.
				DependentAssembliesCache.Add(type, result);
			}

			return result;
		}

		static IEnumerable<string> AddAssembly(IEnumerable<string> assemblies, AssemblyName assemblyName, string searchPath)
		{
			string result;

			if (searchPath == null)
			{
				result = assemblyName.FullName;
			}
			else
			{
				// Example: search path "C:\Lib" and name "Grid" try "C:\Lib\Grid.dll", then
				// "C:\Lib\Grid.exe"; if neither exists, the list is returned unchanged.
				result = Path.Combine(searchPath, assemblyName.Name + ".dll");

				if (!File.Exists(result))
				{
					result = Path.Combine(searchPath, assemblyName.Name + ".exe");
				}
			}

			if (searchPath != null && !File.Exists(result))
			{
				return assemblies;
			}

			if (assemblies.Any(x => x.Equals(result, StringComparison.OrdinalIgnoreCase)))
			{
				return assemblies;
			}

			// Also skips when the list already holds the bare simple name, compared
			// case-sensitively, unlike the path check above.
			if (assemblies.Any(x => x.Equals(assemblyName.Name, StringComparison.Ordinal)))
			{
				return assemblies;
			}

			// Returns a lazily concatenated sequence; the public overload makes it an array with
			// ToArray.
			return assemblies.Concat(new[] { result });
		}

		static string GetSearchPath(Assembly assembly)
		{
			var path = assembly.CodeBase == null ? null : Path.GetFullPath(new Uri(assembly.CodeBase).LocalPath);

			if (path == null)
			{
				return null;
			}

			return Path.GetDirectoryName(path);
		}
	}
}
