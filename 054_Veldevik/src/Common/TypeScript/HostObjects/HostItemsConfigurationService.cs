/*
 * Fills a host-items configuration from a project's list of host assemblies.
 * LoadHostItemsFromProject resets the configuration, then walks project.HostAssemblies in order,
 * parsing each entry's option string into HostItemOptions. Each entry takes the single- or
 * multi-assembly path depending on whether Names is null. Both paths try to load the files from
 * disk through TryLoadAssemblyFromFile and register the loaded Assembly objects, or fall back to
 * registering the bare names when loading fails. All methods are static and keep no state, so the
 * configuration passed in is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Veldevik.Common.TypeScript.HostObjects {
    public static class HostItemsConfigurationService {
        public static void LoadHostItemsFromProject(HostItemsConfiguration hostItemsConfiguration, ProjectData project,
            string projectDirectory) {
            // The reset runs before any additions, so it cannot remove items this project adds.
            // project.HostAssemblies must not be null, or the loop below throws.
            hostItemsConfiguration.ResetToDefault();
            AddHostItemsForProject(project, hostItemsConfiguration, projectDirectory);
        }

        /// <summary>
        /// Handles only entries whose Names is null. The guard throws for any other entry, and
        /// AddHostItemsForProject never sends one here.
        /// </summary>
        private static void AddHostItemForSingleAssembly(ProjectData project, HostItemsConfiguration hostItemsConfiguration, string projectDirectory, HostAssembly assembly, HostItemOptions options) {
            if (assembly.Names != null) {
                throw new Exception();
            }

            var loadedAssembly = TryLoadAssemblyFromFile(assembly.Name, project.HostAssembliesSearchPaths,
                projectDirectory);
            // A file found on disk is registered as a loaded assembly. Otherwise the entry is
            // still registered by its name, with a null final argument.
            if (loadedAssembly != null) {
                hostItemsConfiguration.AddAssembly(assembly.Alias, loadedAssembly, options);
            }
            else
            {
                hostItemsConfiguration.AddAssembly(assembly.Alias, assembly.Name, options, null);
            }
        }

        private static Assembly TryLoadAssemblyFromFile(string assemblyName, string[] searchPaths,
            string projectDirectory) {
            // A name that is itself an existing file path, absolute or relative to the current
            // directory, wins before any search path is tried.
            if (File.Exists(assemblyName)) {
                return Assembly.LoadFile(assemblyName);
            }

            var effectiveSearchPaths = GetEffectiveSearchPaths(searchPaths, projectDirectory);
            // The empty suffix comes first, so a name that already carries its extension matches
            // as given. For "Foo" the candidates in each path are Foo, Foo.dll and Foo.exe.
            var suffixes = new[] {string.Empty, ".dll", ".exe"};
            // The first existing candidate wins, in search-path order and then suffix order, and
            // null means nothing was found.
            foreach (var path in effectiveSearchPaths) {
                foreach (var suffix in suffixes) {
                    var pathAndSuffix = Path.GetFullPath(Path.Combine(path, assemblyName) + suffix);
                    if (File.Exists(pathAndSuffix)) {
                        return Assembly.LoadFile(pathAndSuffix);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each configured path is kept as given. When the path is relative and a project directory
        /// is known, it is also resolved against that directory, and the project directory itself
        /// is tried last. For example, paths ["lib"] with project C:\proj give lib, C:\proj\lib,
        /// C:\proj.
        /// </summary>
        private static IEnumerable<string> GetEffectiveSearchPaths(string[] searchPaths, string projectDirectory) {
            var result = new List<string>();
            if (searchPaths != null) {
                foreach (var path in searchPaths) {
                    result.Add(path);
                    if (projectDirectory != null && !Path.IsPathRooted(path)) {
                        result.Add(Path.Combine(projectDirectory, path));
                    }
                }
            }

            if (projectDirectory != null) {
                result.Add(projectDirectory);
            }

            return result;
        }

        private static void AddHostItemsForMultipleAssemblies(ProjectData project, HostItemsConfiguration hostItemsConfiguration, string projectDirectory, HostAssembly assembly, HostItemOptions options)
        {
            if (assembly.Names == null) {
                throw new Exception();
            }
            var loadedAssemblies = assembly.Names.Select(x =>
                TryLoadAssemblyFromFile(x, project.HostAssembliesSearchPaths, projectDirectory)).ToArray();
            // All-or-nothing: if any name fails to load, every name is registered as a string,
            // including those that did load.
            if (loadedAssemblies.All(x => x != null)) {
                hostItemsConfiguration.AddAssemblies(assembly.Alias, loadedAssemblies, options);
            }
            else
            {
                hostItemsConfiguration.AddAssemblies(assembly.Alias, assembly.Names, options, null);
            }
        }

        private static HostItemOptions GetHostItemOptions(string options)
        {
            if(options == null)
            {
                return HostItemOptions.None;
            }
            // A null string means None. Enum.Parse is case-sensitive here and throws
            // ArgumentException for an unknown name, so one bad option string aborts the whole
            // load.
            return (HostItemOptions)Enum.Parse(typeof(HostItemOptions), options);
        }

        private static void AddHostItemsForProject(ProjectData project, HostItemsConfiguration hostItemsConfiguration, string projectDirectory) {
            // Entries are processed in list order. A null Names sends the entry to the
            // single-assembly path using Name, and a non-null Names to the multi-assembly path.
            foreach (var assembly in project.HostAssemblies) {
                var options = GetHostItemOptions(assembly.Options);
                if (assembly.Names == null) {
                    AddHostItemForSingleAssembly(project, hostItemsConfiguration, projectDirectory, assembly, options);
                } else {
                    AddHostItemsForMultipleAssemblies(project, hostItemsConfiguration, projectDirectory, assembly, options);
                }
            }
        }
    }
}
