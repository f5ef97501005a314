using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Common.DotNet.DefaultAssemblies.DotNetCore;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.TypeScript.HostObjects
{
	/// <summary>
	/// The smallest set of .NET (Core) runtime assemblies whose types scripts get as host objects:
	/// the core system assemblies, plus Windows Forms and WPF ones for those technologies. Paths
	/// come from the shared framework the process runs on.
	/// </summary>
	internal static class MinimalDotNetCoreDependenciesService
	{
		private static readonly string[] SystemReferences =
		{
			"System.Runtime", "System.Console", "System.Collections", "System.Linq", "System.IO.FileSystem",
		};

		/// <summary>The .NET Framework facades scripts written for Mono or .NET Framework name.</summary>
		private static readonly string[] FullFrameworkReferences = { "mscorlib", "System", "System.Core" };

		private static readonly string[] WinFormsReferences = { "System.Windows.Forms", "System.Drawing", "System.Drawing.Primitives" };

		private static readonly string[] WpfReferences = { "PresentationCore", "PresentationFramework", "System.Xaml", "WindowsBase" };

		public static IEnumerable<string> GetReferences(
			TechnologyEnvironment technology,
			bool trimAssemblyExeSuffixes,
			bool targetFrameworkIsMonoAndFullFramework,
			TargetFramework targetFramework,
			bool forWindows,
			bool addSystemPrivateCoreLib)
		{
			var names = new HashSet<string>(SystemReferences, StringComparer.OrdinalIgnoreCase);
			if (targetFrameworkIsMonoAndFullFramework)
				names.UnionWith(FullFrameworkReferences);
			if (addSystemPrivateCoreLib)
				names.Add("System.Private.CoreLib");
			if (technology == TechnologyEnvironment.WindowsForms || technology == TechnologyEnvironment.WpfAndWindowsForms)
				names.UnionWith(WinFormsReferences);
			if (forWindows && (technology == TechnologyEnvironment.Wpf || technology == TechnologyEnvironment.WpfAndWindowsForms))
				names.UnionWith(WpfReferences);

			var all = new DotNetCoreDefaultAssembliesProvider().GetDefaultAssemblies(technology, targetFramework, hostObjects: true);
			foreach (var path in all)
			{
				if (!names.Contains(Path.GetFileNameWithoutExtension(path)))
					continue;
				// An executable's ".exe" suffix is dropped when asked, leaving the assembly path.
				if (trimAssemblyExeSuffixes && path.EndsWith(".exe.dll", StringComparison.OrdinalIgnoreCase))
					yield return path.Substring(0, path.Length - ".exe.dll".Length) + ".dll";
				else
					yield return path;
			}
		}
	}
}
