/*
 * Loads an assembly for inspection only (types, members, attributes; no code runs), through a
 * System.Reflection.MetadataLoadContext. Callers: 023's T4Repository.RegisterAssembly (a file
 * outside .NET Framework) and 008's FormRunner (the references of a compiled form).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Veldevik.Common
{
    public static class AssemblyMetaDataLoader
    {
        /// <summary>
        /// Loads the assembly at <paramref name="path"/> into a new metadata context whose references
        /// resolve from the running framework's folder, the assembly's own folder and
        /// <paramref name="searchDirectories"/>.
        /// </summary>
        public static Assembly LoadAssemblyMetadata(string path, IEnumerable<string> searchDirectories = null)
        {
            string fullPath = Path.GetFullPath(path);
            var folders = new List<string> { RuntimeEnvironment.GetRuntimeDirectory(), Path.GetDirectoryName(fullPath) };
            if (searchDirectories != null)
                folders.AddRange(searchDirectories.Where(Directory.Exists));

            // The first file of a name wins, so the assembly's folder cannot replace the framework's core.
            var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string folder in folders.Where(Directory.Exists))
            {
                foreach (string file in Directory.GetFiles(folder, "*.dll"))
                {
                    string name = Path.GetFileName(file);
                    if (!files.ContainsKey(name))
                        files.Add(name, file);
                }
            }

            files[Path.GetFileName(fullPath)] = fullPath;
            var context = new MetadataLoadContext(new PathAssemblyResolver(files.Values));
            return context.LoadFromAssemblyPath(fullPath);
        }
    }
}
