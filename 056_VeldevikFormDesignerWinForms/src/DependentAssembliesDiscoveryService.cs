/*
 * Finds the assemblies that must be resolved to read a type's assembly attributes, doing the work
 * in a throwaway AppDomain so nothing loaded for the check stays in the designer's domain.
 * GetDependentAssembliesForType creates the sandbox and runs a SeparateAppDomainAgent inside it.
 * The agent collects every name the reflection-only loader had to resolve. The sandbox is unloaded
 * in the finally block, even when discovery fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;

namespace Veldevik.FormDesigner.WinForms
{
	internal static class DependentAssembliesDiscoveryService
	{
		public static AssemblyName[] GetDependentAssembliesForType(Type type)
		{
			var sandbox = CreateAppDomain(type);

			try
			{
				// The agent is created from this same assembly inside the sandbox and reached
				// through a proxy, since it derives from MarshalByRefObject; only string names
				// cross back.
				var agent = (SeparateAppDomainAgent)sandbox.CreateInstanceFrom(
					Assembly.GetExecutingAssembly().Location,
					typeof(SeparateAppDomainAgent).FullName).Unwrap();

				var assemblyNames = agent.GetDependentAssemblyNames(type.Assembly.GetName().FullName, type.FullName);
				return assemblyNames.Select(x => new AssemblyName(x)).ToArray();
			}
			finally
			{
				AppDomain.Unload(sandbox);
			}
		}

		static AppDomain CreateAppDomain(Type type)
		{
			var domainSetup = new AppDomainSetup();
			// Shadow copying makes the sandbox load copies of the files, so the component's files
			// stay unlocked. ApplicationBase points at the component's folder, so assemblies
			// beside it can be probed.
			domainSetup.ShadowCopyFiles = "true";
			domainSetup.ApplicationBase = Path.GetDirectoryName(new Uri(type.Assembly.CodeBase).LocalPath);
			domainSetup.LoaderOptimization = LoaderOptimization.MultiDomainHost;
			domainSetup.AppDomainManagerType = string.Empty;
			domainSetup.AppDomainManagerAssembly = string.Empty;


			var domain = AppDomain.CreateDomain(
				"TypeDependentAssembliesFinder Sandbox",
				AppDomain.CurrentDomain.Evidence,
				domainSetup,
				new System.Security.NamedPermissionSet("FullTrust"),
				new StrongName[0]);
			
			return domain;
		}

		sealed class SeparateAppDomainAgent : MarshalByRefObject
		{
			List<string> result;
			public string[] GetDependentAssemblyNames(string assemblyName, string typeName)
			{
				result = new List<string>();
				// Each reference the reflection-only loader cannot find on its own raises this
				// event, and the handler records it. Removing with a new delegate instance works
				// because delegates compare equal by target and method.
				AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(Domain_AssemblyResolve);
				GetDependentAssembliesForType(assemblyName, typeName);
				AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(Domain_AssemblyResolve);
				return result.ToArray();
			}

			void GetDependentAssembliesForType(string assemblyName, string typeName)
			{
				var assembly = Assembly.ReflectionOnlyLoad(assemblyName);
				
				try
				{
					var type = assembly.GetType(typeName, false);
				}
				catch (IOException)
				{
				}

				// Reading the attribute data makes the loader resolve the assemblies needed to
				// describe the custom attributes, and each one it cannot find passes through
				// Domain_AssemblyResolve into result.
				try
				{
					assembly.GetCustomAttributesData();
				}
				catch (IOException)
				{
				}
			}

			private Assembly Domain_AssemblyResolve(object sender, ResolveEventArgs args)
			{
				result.Add(args.Name);
				// Records the requested display name, then loads it reflection-only so resolution
				// can continue; any nested references raise the event again. A reference that
				// cannot be loaded is recorded but left unresolved.
				try
				{
					return Assembly.ReflectionOnlyLoad(args.Name);
				}
				catch (IOException)
				{
					return null;
				}
			}
		}

	}
}
