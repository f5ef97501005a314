/*
 * Resolves an assembly name to a loaded Assembly. An existing file path is loaded directly;
 * otherwise each search path is probed for the name with a .dll or .exe extension. Returns null
 * when nothing is found or no search paths are given.
 */
using System;
using System.IO;
using System.Reflection;

namespace Veldevik.Common.TypeScript.HostObjects
{
    internal static class HostItemAssemblyResolver
    {
        public static Assembly TryLoadAssembly(string assemblyName, string[] searchPaths) {
            if (File.Exists(assemblyName)) {
                return Assembly.LoadFile(assemblyName);
            }

            if (searchPaths != null) {
                var resultPath = TryFindAssemblyInSearchPaths(assemblyName, searchPaths);
                if (resultPath != null) {
                    return Assembly.LoadFile(resultPath);
                }
            }

            return null;
        }

        private static string TryFindAssemblyInSearchPaths(string assemblyName, string[] searchPaths)
        {
            foreach (var searchPath in searchPaths)
            {
                // Null, empty and whitespace-only entries are skipped.
                if (searchPath != null && !string.IsNullOrEmpty(searchPath) && !string.IsNullOrWhiteSpace(searchPath))
                {
                    // Unlike TryLoadAssemblyFromFile, there is no bare-name candidate, and the
                    // suffix is appended only when the name does not already end with it, ignoring
                    // case. For "Foo.dll" the candidates are Foo.dll and then Foo.dll.exe, and for
                    // "Foo" they are Foo.dll and then Foo.exe.
                    var suffixes = new[] { ".dll", ".exe" };
                    foreach(var suffix in suffixes)
                    {
                        var name = assemblyName;
                        if (!assemblyName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                        {
                            name += suffix;
                        }
                        // The returned path is combined but not made absolute, so a relative
                        // search path stays relative to the current directory.
                        var path = Path.Combine(searchPath, name);
                        if (File.Exists(path))
                        {
                            return path;
                        }
                    }
                }
            }
            return null;
        }
    }
}
