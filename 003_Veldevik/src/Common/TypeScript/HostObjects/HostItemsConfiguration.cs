using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.TypeScript.HostObjects
{
	/// <summary>
	/// Configuration which host items *Host objects*
	/// will be added to the Script of the <see cref="ScriptContext"/> created with
	/// the <see cref="TsProject.CreateScriptContext"/> and the
	/// <see cref="TsProject.CreateScriptContextWithInspector"/> call.
	/// </summary>
	public class HostItemsConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HostItemsConfiguration" /> class.
		/// </summary>
		public HostItemsConfiguration()
		{
			// Items must exist before ResetToDefault, which clears it and then adds the default
			// entries, so a new configuration never starts empty.
			Items = new List<HostItem>();
			ResetToDefault();
		}

		/// <summary>
		/// Host items that will be added to *Host Object Media*.
		/// </summary>
		public IList<HostItem> Items { get; private set; }

		/// <summary>
		/// Adds the object to Host Object Media as an object instance.
		/// </summary>
		/// <param name="name">Name of the item.</param>
		/// <param name="object">The object.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		public HostItemsConfiguration AddObject(
			string name,
			object @object,
			HostItemOptions options = HostItemOptions.None)
		{
			Items.Add(new ObjectHostItem(name, @object, options));
			return this;
		}

		/// <summary>
		/// Adds the given <c>Type</c> object to Host Object Media as a type object.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="type">The type.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		public HostItemsConfiguration AddType(
			string name,
			Type type,
			HostItemOptions options = HostItemOptions.None)
		{
			Items.Add(new TypeHostItem(name, type, options));
			return this;
		}

		/// <summary>
		/// Adds the given <c>Type</c> objects to Host Object Media as a types object.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="types">Types.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		public HostItemsConfiguration AddTypes(
			string name,
			IEnumerable<Type> types,
			HostItemOptions options = HostItemOptions.None)
		{
			Items.Add(new TypeCollectionHostItem(name, types.Select(x => new TypeInfo(x)), options));
			return this;
		}

		/// <summary>
		/// Adds the assemblies by their assembly names.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="assemblyNames">The assembly names.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		/// <param name="searchPaths">Pats which will be searched for assemblies.</param>
		public HostItemsConfiguration AddAssemblies(
			string name,
			IEnumerable<string> assemblyNames,
			HostItemOptions options = HostItemOptions.GlobalMembers,
			string[] searchPaths = null)
		{
			IEnumerable<string> names = assemblyNames;

			// Materialized once so the null checks below and the index loop see the same load
			// results, in the same order as the names.
			var assemblies = names.Select(x => HostItemAssemblyResolver.TryLoadAssembly(x, searchPaths)).ToArray();

			// An empty name list also lands here, since All is true for an empty sequence; the
			// name-only item then gets no names and nothing is added.
			if (assemblies.All(x => x == null))
			{
				// All could not be resolved.
				AddAssemblyNamesItem(name, names, options);
			}
			else if (assemblies.All(x => x != null))
			{
				AddAssemblies(name, assemblies, options);
			}
			else
			{
				// Some assemblies was not resolved.
				List<string> assemblyNamesNotResolved = new List<string>();
				// Index i matches assemblies[i] because both arrays come from the same sequence in
				// the same order; a sequence that yields differently on a second pass would break
				// this pairing.
				var arrNames = names.ToArray();
				for (int i = 0; i < arrNames.Length; i++)
				{
					if (assemblies[i] == null)
						assemblyNamesNotResolved.Add(arrNames[i]);
				}

				// Split into 2 items: with assemblies resolved and not resolved.
				AddAssemblies(name, assemblies.Where(x => x != null), options);
				// The unresolved names go under a separate item, e.g. name "core" gives
				// "core_AssemblyNames", so the resolved item keeps the plain name.
				AddAssemblyNamesItem(name + "_AssemblyNames", assemblyNamesNotResolved, options);
			}

			return this;
		}

		/// <summary>
		/// Adds the assemblies to Host Object Media.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="assemblies">Assemblies.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		/// <returns></returns>
		public HostItemsConfiguration AddAssemblies(
			string name,
			IEnumerable<System.Reflection.Assembly> assemblies,
			HostItemOptions options = HostItemOptions.GlobalMembers)
		{
			Items.Add(new AssemblyCollectionHostItem(name, assemblies.Select(x => new AssemblyCollectionHostItem.AssemblyInfo(x)), options));
			return this;
		}

		/// <summary>
		/// Adds the assembly by its assembly name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="assemblyName">Short name of the assembly.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		/// <param name="searchPaths">Pats which will be searched if the assembly can not be loaded.</param>
		public HostItemsConfiguration AddAssembly(
			string name,
			string assemblyName,
			HostItemOptions options = HostItemOptions.GlobalMembers,
			string[] searchPaths = null)
		{
			var assembly = HostItemAssemblyResolver.TryLoadAssembly(assemblyName, searchPaths);

			if (assembly != null)
			{
				Items.Add(new AssemblyCollectionHostItem(name, new[] { new AssemblyCollectionHostItem.AssemblyInfo(assembly) }, options));
			}
			else
			{
				AddAssemblyNamesItem(name, new[] { assemblyName }, options);
			}

			return this;
		}

		/// <summary>
		/// Adds the assembly by its <c>System.Reflection.Assembly</c> object.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="assembly">The assembly.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		/// <returns></returns>
		public HostItemsConfiguration AddAssembly(
			string name,
			System.Reflection.Assembly assembly,
			HostItemOptions options = HostItemOptions.GlobalMembers)
		{
			Items.Add(new AssemblyCollectionHostItem(name, new[] { new AssemblyCollectionHostItem.AssemblyInfo(assembly) }, options));
			return this;
		}

		/// <summary>
		/// Resets to default.
		/// </summary>
		/// <returns></returns>
		public HostItemsConfiguration ResetToDefault()
		{
			// Any items added earlier are dropped; only the host functions, the scriptContext
			// entry and the resource manager type remain.
			Items.Clear();

			AddObject("host", new ExtendedHostFunctions(), HostItemOptions.None);
			// Added directly rather than through AddObject so the item is a
			// SkipAtRuntimeObjectHostItem instead of a plain ObjectHostItem.
			Items.Add(new SkipAtRuntimeObjectHostItem("scriptContext", new Scripter.TypeScript.ScriptContext(new string[0]), HostItemOptions.None));

			// TypeScriptResourceManager
			Type type = typeof(Scripter.TypeScript.TypeScriptResourceManager);
			// The script name is the short type name, so scripts see "TypeScriptResourceManager"
			// without its namespace.
			AddType(type.Name, type, HostItemOptions.None);

			return this;
		}

		/// <summary>
		/// Adds the system assemblies to the *Host Object Media*.
		/// </summary>
		/// <param name="technology">The technology.</param>
		/// <param name="options">Options which apply only when adding this item.</param>
		public HostItemsConfiguration AddSystemAssemblies(
			TechnologyEnvironment technology = TechnologyEnvironment.System,
			HostItemOptions options = HostItemOptions.GlobalMembers)
		{
			string[] references;

			if (Consts.IsNetFramework)
			{
				references = DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider().GetDefaultAssemblies(
					technology,
					null,
					true);
			}
			else
			{
				// Either Mono (.NET FW) or .NET Core.
				references = MinimalDotNetCoreDependenciesService.GetReferences(
					technology,
					trimAssemblyExeSuffixes: true,
					targetFrameworkIsMonoAndFullFramework: true,
					targetFramework: null,
					forWindows: false,
					addSystemPrivateCoreLib: true).Concat(new[] { typeof(int).Assembly.Location }).ToArray();
			}

			// All system references go into one item named "core"; paths that resolve and those
			// that don't are split as in the name-based AddAssemblies.
			return AddAssemblies(
				"core",
				RemoveDuplicateReferences(references),
				options);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			Items.Clear();
		}

		private static IEnumerable<string> RemoveDuplicateReferences(IEnumerable<string> references)
		{
			var existingReferences = new HashSet<string>();

			foreach (string path in references)
			{
				// Paths differing only in case count as duplicates and only the first one is kept;
				// the set itself compares case-sensitively, so every lookup must go through this
				// comparer.
				if (!existingReferences.Contains(path, StringComparer.OrdinalIgnoreCase))
				{
					existingReferences.Add(path);
					yield return path;
				}
			}
		}

		/// <summary>
		/// Adds assembly names that could not be loaded as name-only entries. With GlobalMembers,
		/// names already held by a global item are skipped, and names are merged into an existing
		/// global item of the same name instead of creating a second one.
		/// </summary>
		private void AddAssemblyNamesItem(string name, IEnumerable<string> assemblyNames, HostItemOptions options)
		{
			IEnumerable<string> GetAssemblyNames()
			{
				// Check the assembly names which are added with AddAssemblyNamesItem. If assembly with such a name is added
				// then the assembly will contain members of this assembly name too. So there is no need to add assembly name as well.
				var alreadyAdded = GetGlobalAssemblyNames();
				return assemblyNames.Where(x => !alreadyAdded.Contains(x));
			}

			HashSet<string> GetGlobalAssemblyNames()
			{
				return new HashSet<string>(
					Items.OfType<AssemblyCollectionHostItem>().Where(x => (x.Options & HostItemOptions.GlobalMembers) != 0)
						.SelectMany(x => x.Assemblies.OfType<AssemblyCollectionHostItem.AssemblyNameInfo>().Select(a => a.AssemblyName)));
			}

			IEnumerable<string> GetItems()
			{
				if ((options & HostItemOptions.GlobalMembers) == 0)
					return assemblyNames;
				return GetAssemblyNames().Distinct();
			}

			string[] names = GetItems().ToArray();

			// If every name was filtered out, nothing is added, so no empty item is created.
			if (names.Length != 0)
			{
				if ((options & HostItemOptions.GlobalMembers) != 0)
				{
					// The cast yields null when the matching item is not an
					// AssemblyCollectionHostItem; a new item is then added beside it.
					var existing = Items.FirstOrDefault(x => x.Name == name && (x.Options & HostItemOptions.GlobalMembers) != 0) as AssemblyCollectionHostItem;
					if (existing != null)
					{
						existing.AddAssemblies(names.Select(x => new AssemblyCollectionHostItem.AssemblyNameInfo(x)));
						return;
					}
				}

				Items.Add(new AssemblyCollectionHostItem(name, names.Select(x => new AssemblyCollectionHostItem.AssemblyNameInfo(x)), options));
			}
		}
	}
}
