/*
 * Collects the assemblies that define a type, its base types and its interfaces, walking them with
 * a work set until it is empty. Each assembly name is mapped back to the name under which the
 * starting type's assembly references it, so results match the compiled references rather than
 * names after version policy. Assemblies that cannot be mapped are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.FormDesigner.WinForms
{
	internal static class TypeDependentAssembliesFinder
	{
		public static AssemblyName[] GetDependentAssembliesForType(Type type)
		{
			var dependentAssemblies = new Dictionary<string, AssemblyName>();

			// The HashSet keeps a type from being queued twice at once; the dictionary keyed by
			// full name keeps the result unique even if a type is seen again later.
			var typesToCheck = new HashSet<Type>(new[] { type });

			while (typesToCheck.Any())
			{
				var checkType = typesToCheck.First();

				typesToCheck.Remove(checkType);

				var assemblyName = checkType.Assembly.GetName(true);

				// Mapping always uses the references of the starting type's assembly, not those of
				// checkType.
				var nonRetargedAssemblyName = GetNonRetargetedAssemblyName(type, assemblyName);

				if (nonRetargedAssemblyName != null
					&& !dependentAssemblies.ContainsKey(nonRetargedAssemblyName.FullName))
				{
					dependentAssemblies[nonRetargedAssemblyName.FullName] = nonRetargedAssemblyName;
				}

				if (checkType.BaseType != null)
				{
					typesToCheck.Add(checkType.BaseType);
				}

				foreach (var inType in checkType.GetInterfaces())
				{
					typesToCheck.Add(inType);
				}
			}

			return dependentAssemblies.Values.ToArray();
		}

		static AssemblyName GetNonRetargetedAssemblyName(Type type, AssemblyName policiedAssemblyName)
		{
			if (type == null || policiedAssemblyName == null)
			{
				return null;
			}

			if (type.Assembly.FullName == policiedAssemblyName.FullName)
			{
				return policiedAssemblyName;
			}

			var assemblyName = type.Assembly.GetReferencedAssemblies();

			foreach (var an in assemblyName)
			{
				if (an.FullName == policiedAssemblyName.FullName)
				{
					return an;
				}
			}

			foreach (var an in assemblyName)
			{
				if (an.Name == policiedAssemblyName.Name)
				{
					return an;
				}
			}

			foreach (var an in assemblyName)
			{
				Assembly assembly = null;

				try
				{

					assembly = Assembly.Load(an);

					if (assembly != null && assembly.FullName == policiedAssemblyName.FullName)
					{
						return an;
					}
				}
				catch
				{
				}
			}

			return null;
		}
	}
}
