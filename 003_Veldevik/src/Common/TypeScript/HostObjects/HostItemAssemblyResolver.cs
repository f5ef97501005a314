/*
 * Resolves an assembly name to a loaded assembly. An existing file path is loaded directly.
 * Otherwise each non-blank search path is tried with .dll and then .exe, and null is returned when
 * nothing matches or searchPaths is null.
 */
using System;
using System.IO;
using System.Reflection;

namespace Veldevik.Common.TypeScript.HostObjects
{
	internal static class HostItemAssemblyResolver
	{
		public static Assembly TryLoadAssembly(string assemblyName, string[] searchPaths)
		{
			if (File.Exists(assemblyName))
			{
				return AssemblyLoader.Load(assemblyName);
			}

			if (searchPaths != null)
			{
				var path = TryFindAssemblyInSearchPaths(assemblyName, searchPaths);
				if (path != null)
					return AssemblyLoader.Load(path);
			}

			return null;
		}

		private static string TryFindAssemblyInSearchPaths(string assemblyName, string[] searchPaths)
		{
			foreach (var searchPath in searchPaths)
			{
				if (string.IsNullOrWhiteSpace(searchPath))
					continue;

				var extensions = new[] { ".dll", ".exe" };
				foreach (var extension in extensions)
				{
					var fileName = assemblyName;
					// A name that already ends in the extension is used as is. For example,
					// Foo.dll checks dir/Foo.dll on both passes, while Foo checks dir/Foo.dll and
					// then dir/Foo.exe.
					if (!assemblyName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
						fileName += extension;

					var path = Path.Combine(searchPath, fileName);
					if (File.Exists(path))
						return path;
				}
			}

			return null;
		}
	}
}
