/*
 * Maps a project's assembly names to the set used for host objects on .NET Core. A name in the
 * framework default list is replaced by the core provider's NetFramework host-object defaults. A
 * name in the NetStandard list is replaced by its NetStandard host-object defaults, and any other
 * name passes through. The result is a set, so duplicates collapse and input order is not kept.
 */
#nullable enable

using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.DotNet.DefaultAssemblies.DotNetCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.HostObjects
{
	internal class ProjectReferencesDotNetCoreAdapter
	{
		public static IEnumerable<string> GetAssemblies(IEnumerable<string> assemblies)
		{
			var frameworkProvider = new DotNetFrameworkDefaultAssembliesProvider();
			var coreProvider = new DotNetCoreDefaultAssembliesProvider();

			// Both lookup sets come from frameworkProvider, so membership is judged by the framework provider's
			// lists while replacements come from coreProvider.
			var frameworkDefaultAssemblies = new HashSet<string>(
				frameworkProvider.GetDefaultAssemblies(TechnologyEnvironment.NetFramework));

			var coreDefaultAssemblies = new HashSet<string>(
				frameworkProvider.GetDefaultAssemblies(TechnologyEnvironment.NetStandard));

			// These flags make each default group expand at most once, however many matching names
			// appear. A name found in both lists takes the framework branch.
			bool frameworkAddedDefaultAssemblies = false;
			bool coreAddedDefaultAssemblies = false;

			HashSet<string> result = new HashSet<string>();

			foreach (var assembly in assemblies)
			{
				if (frameworkDefaultAssemblies.Contains(assembly))
				{
					if (!frameworkAddedDefaultAssemblies)
					{
						foreach (var x in coreProvider.GetDefaultAssemblies(TechnologyEnvironment.NetFramework, hostObjects: true))
						{
							result.Add(x);
						}

						frameworkAddedDefaultAssemblies = true;
					}
				}
				else if (coreDefaultAssemblies.Contains(assembly))
				{
					if (!coreAddedDefaultAssemblies)
					{
						foreach (var x in coreProvider.GetDefaultAssemblies(TechnologyEnvironment.NetStandard, hostObjects: true))
						{
							result.Add(x);
						}

						coreAddedDefaultAssemblies = true;
					}
				}
				else
				{
					result.Add(assembly);
				}
			}

			return result;
		}
	}
}
