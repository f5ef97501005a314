/*
 * Exposes a set of assemblies under one host item name, each described by a loaded Assembly or by
 * an assembly name, along with a type filter. The constructor passes the given sequence through
 * AddAssemblies, and later AddAssemblies calls append to the same list without removing
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Veldevik.Common.TypeScript.HostObjects
{
	public class AssemblyCollectionHostItem : HostItem
	{
		public IList<AssemblyInfoBase> Assemblies { get; } = new List<AssemblyInfoBase>();

		public AssemblyCollectionHostItem(string name, IEnumerable<AssemblyInfoBase> assemblies,
			HostItemOptions options = HostItemOptions.GlobalMembers) : base(name, options)
		{
			AddAssemblies(assemblies);
		}

		public void AddAssemblies(IEnumerable<AssemblyInfoBase> assemblies)
		{
			foreach (var assembly in assemblies)
			{
				Assemblies.Add(assembly);
			}
		}

		public abstract class AssemblyInfoBase
		{
			/// <summary>
			/// Used when a subclass passes null. Nested types report IsPublic as false, so only
			/// public top-level types pass.
			/// </summary>
			private static readonly Predicate<Type> publicMembersOnlyFilter = type => type.IsPublic;

			protected AssemblyInfoBase(Predicate<Type> filter)
			{
				Filter = filter ?? publicMembersOnlyFilter;
			}

			public Predicate<Type> Filter { get; }
		}

		public class AssemblyInfo : AssemblyInfoBase
		{
			public AssemblyInfo(Assembly assembly, Predicate<Type> filter = null) : base(filter)
			{
				Assembly = assembly;
			}

			public Assembly Assembly { get; }
		}

		public class AssemblyNameInfo : AssemblyInfoBase
		{
			public AssemblyNameInfo(string assemblyName, Predicate<Type> filter = null) : base(filter)
			{
				AssemblyName = assemblyName;
			}

			public string AssemblyName { get; }
		}
	}
}
