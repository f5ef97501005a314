/*
 * Fills a host items configuration from a project's host assembly entries.
 * LoadHostItemsFromProject first resets the configuration. Off .NET Framework, it then adds the
 * .NET Core system assemblies when any entry names mscorlib, and after that walks every entry.
 * Entries with a single Name and entries with a Names list take separate paths. Each path tries to
 * load the files from disk and falls back to registering the bare names when loading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Veldevik.Common;

namespace Veldevik.Common.TypeScript.HostObjects
{
	public static class HostItemsConfigurationService
	{
		public static void LoadHostItemsFromProject(HostItemsConfiguration hostItemsConfiguration,
			ProjectData project, string projectDirectory)
		{
			// NOTE: this function doesn't automatically load referenced assemblies

			hostItemsConfiguration.ResetToDefault();

			if (!Consts.IsNetFramework)
			{
				// Add system assemblies if one of the assemblies is mscorlib
				if (project.HostAssemblies.SelectMany(x => x.Names ?? new[] { x.Name }).Any(
					x => string.Equals(x, "mscorlib", StringComparison.OrdinalIgnoreCase)))
				{
					hostItemsConfiguration.AddSystemAssemblies(
						TechnologyEnvironment.NetCore, HostItemOptions.GlobalMembers);
				}
			}

			AddHostItemsForProject(project, hostItemsConfiguration, projectDirectory);
		}

		private static void AddHostItemForSingleAssembly(ProjectData project,
			HostItemsConfiguration hostItemsConfiguration, string projectDirectory,
			HostAssembly assembly, HostItemOptions options)
		{
			// This path handles only entries whose Names is null, and AddHostItemsForProject
			// routes entries accordingly.
			if (assembly.Names != null)
				throw new Exception();

			var mayBeLoadedAssembly = TryLoadAssemblyFromFile(
				assembly.Name, project.HostAssembliesSearchPaths, projectDirectory);

			if (mayBeLoadedAssembly != null)
			{
				// If we may already load the assembly, use loaded assembly as a host item.
				hostItemsConfiguration.AddAssembly(assembly.Alias, mayBeLoadedAssembly, options);
			}
			else
			{
				// If we could not load the assembly, pass its name.
				hostItemsConfiguration.AddAssembly(assembly.Alias, assembly.Name, options, null);
			}
		}

		private static Assembly TryLoadAssemblyFromFile(string assemblyName,
			string[] searchPaths, string projectDirectory)
		{
			// The name as given is checked first, relative to the current directory. After that,
			// each effective search path is probed with the bare name, then .dll, then .exe.
			if (File.Exists(assemblyName))
				return AssemblyLoader.Load(assemblyName);

			var paths = GetEffectiveSearchPaths(searchPaths, projectDirectory);
			var fileNames = new[] { string.Empty, ".dll", ".exe" };

			foreach (var path in paths)
				foreach (var fileName in fileNames)
				{
					// The suffix is appended after combining, and GetFullPath normalizes relative
					// segments before the existence check.
					var file = Path.GetFullPath(Path.Combine(path, assemblyName) + fileName);
					if (File.Exists(file))
						return AssemblyLoader.Load(file);
				}

			return null;
		}

		private static IEnumerable<string> GetEffectiveSearchPaths(string[] searchPaths, string projectDirectory)
		{
			// Each search path is kept as given. A relative path is also resolved against the
			// project directory when one exists, and the project directory itself comes last. For
			// example, ["lib"] with project directory P gives lib, P/lib, P.
			var result = new List<string>();
			if (searchPaths != null)
				foreach (var searchPath in searchPaths)
				{
					result.Add(searchPath);

					if (projectDirectory != null && !Path.IsPathRooted(searchPath))
						result.Add(Path.Combine(projectDirectory, searchPath));
				}

			if (projectDirectory != null)
				result.Add(projectDirectory);

			return result;
		}

		private static void AddHostItemsForMultipleAssemblies(ProjectData project,
			HostItemsConfiguration hostItemsConfiguration, string projectDirectory,
			HostAssembly assembly, HostItemOptions options)
		{
			if (assembly.Names == null)
				throw new Exception();

			var loadedAssemblies = assembly.Names
				.Select(x => TryLoadAssemblyFromFile(x, project.HostAssembliesSearchPaths, projectDirectory))
				.ToArray();

			// Loaded assemblies are used only when every name loaded. A single failure makes the
			// whole entry fall back to its names.
			if (loadedAssemblies.All(x => x != null))
				hostItemsConfiguration.AddAssemblies(assembly.Alias, loadedAssemblies, options);
			else
				hostItemsConfiguration.AddAssemblies(assembly.Alias, assembly.Names, options, null);
		}

		private static HostItemOptions GetHostItemOptions(string options)
		{
			// A missing option string yields None, not the GlobalMembers default of the host item
			// constructors. Any other string is parsed case-sensitively, and an unknown name
			// throws.
			if (options == null)
				return HostItemOptions.None;

			return (HostItemOptions)Enum.Parse(typeof(HostItemOptions), options);
		}

		private static void AddHostItemsForProject(ProjectData project,
			HostItemsConfiguration hostItemsConfiguration, string projectDirectory)
		{
			foreach (var hostAssembly in project.HostAssemblies)
			{
				var options = GetHostItemOptions(hostAssembly.Options);
				if (hostAssembly.Names == null)
				{
					AddHostItemForSingleAssembly(
						project, hostItemsConfiguration, projectDirectory, hostAssembly, options);
				}
				else
				{
					AddHostItemsForMultipleAssemblies(
						project, hostItemsConfiguration, projectDirectory, hostAssembly, options);
				}
			}
		}
	}
}
