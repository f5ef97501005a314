/*
 * Finds the assemblies a type depends on in two ways. DependentAssembliesDiscoveryService loads
 * the type's assembly reflection-only inside a temporary app domain based in that assembly's
 * directory and records every assembly name the reflection-only resolver is asked for while the
 * type and the assembly's attributes are resolved; the domain is unloaded afterwards.
 * TypeDependentAssembliesFinder instead walks the type's base types and interfaces in the current
 * domain and maps each declaring assembly back to the name as referenced by the starting type's
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;

namespace Veldevik.FormDesigner.WinForms
{
    // https://stackoverflow.com/questions/51193243/how-to-find-all-the-assemblies-a-net-core-app-depends-on-programatically
    internal static class DependentAssembliesDiscoveryService
    {
        public static AssemblyName[] GetDependentAssembliesForType(Type type)
        {
            // A fresh domain per call lets everything loaded during discovery be discarded by
            // unloading it.
            AppDomain sandbox = CreateAppDomain(type);

            try
            {
                var agentType = typeof(SeparateAppDomainAgent);
                // The agent is created inside the new domain from this assembly's file; as a
                // MarshalByRefObject it is called through a proxy, and only the string array of
                // names crosses back to be turned into AssemblyName objects here.
                var agent = (SeparateAppDomainAgent)sandbox.CreateInstanceFrom(Assembly.GetExecutingAssembly().Location, agentType.FullName).Unwrap();
                var dependentAssemblies = agent.GetDependentAssemblyNames(type.Assembly.GetName().FullName, type.FullName).Select(x => new AssemblyName(x)).ToArray();
                return dependentAssemblies;
            }
            finally
            {
                // Unloaded in finally so the domain is discarded even when discovery throws.
                AppDomain.Unload(sandbox);
            }
        }

        private static AppDomain CreateAppDomain(Type type)
        {
            var dotNetAppDomainConfig = new AppDomainSetup();

            // Shadow copying loads copies of the assemblies, so the original files are not kept
            // locked by the domain.
            dotNetAppDomainConfig.ShadowCopyFiles = "true";
            // Basing the domain in the type's assembly directory lets probing find dependencies
            // stored beside it; LocalPath turns the CodeBase URI into a file path.
            dotNetAppDomainConfig.ApplicationBase = Path.GetDirectoryName(new Uri(type.Assembly.CodeBase).LocalPath);
            dotNetAppDomainConfig.LoaderOptimization = LoaderOptimization.MultiDomainHost;
            dotNetAppDomainConfig.AppDomainManagerType = string.Empty;
            dotNetAppDomainConfig.AppDomainManagerAssembly = string.Empty;

            // The domain receives the current domain's evidence and the named FullTrust permission
            // set.
            var sandbox = AppDomain.CreateDomain("TypeDependentAssembliesFinder Sandbox", AppDomain.CurrentDomain.Evidence, dotNetAppDomainConfig, new NamedPermissionSet("FullTrust"), new StrongName[0]);
            return sandbox;
        }

        private class SeparateAppDomainAgent : MarshalByRefObject
        {
            /// <summary>
            /// Filled anew on each GetDependentAssemblyNames call by the resolve handler.
            /// </summary>
            private List<string> result;

            public string[] GetDependentAssemblyNames(string assemblyName, string typeName)
            {
                this.result = new List<string>();
                // The handler is attached only for the duration of the walk, so every name
                // requested while resolving the type lands in result.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += this.Domain_AssemblyResolve;
                GetDependentAssembliesForType(assemblyName, typeName);
                // Unloading the sandbox discards the handler anyway.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= this.Domain_AssemblyResolve;
                return this.result.ToArray();
            }

            private void GetDependentAssembliesForType(string assemblyName, string typeName)
            {
                // Reflection-only loading reads metadata without running code; each reference it
                // needs triggers Domain_AssemblyResolve.
                var assembly = Assembly.ReflectionOnlyLoad(assemblyName);
                try
                {
                    // Resolving the type pulls in assemblies that declare its base types and
                    // interfaces; the type itself is discarded, and IOException is swallowed so
                    // names collected so far are kept.
                    var type = assembly.GetType(typeName, false);
                }
                catch (IOException)
                {
                }

                try
                {
                    // Reading attribute data requests the assemblies that define the attribute
                    // types.
                    assembly.GetCustomAttributesData();
                }
                catch (IOException)
                {
                }
            }

            private Assembly Domain_AssemblyResolve(object sender, ResolveEventArgs args)
            {
                // Recorded before the load attempt, so names that fail to load still appear in the
                // result.
                this.result.Add(args.Name);
                // A reference that cannot be loaded is recorded but left unresolved.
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

    /// <summary>
    /// Provides functionality for find assemblies that specified type depends on.
    /// </summary>
    internal static class TypeDependentAssembliesFinder
    {
        /// <summary>
        /// Gets assemblies specified type depends on.
        /// </summary>
        /// <param name="type">Type to find assemblies of.</param>
        /// <returns>Array of assemblies.</returns>
        public static AssemblyName[] GetDependentAssembliesForType(Type type)
        {
            // Keyed by full name so each dependency appears once.
            Dictionary<string, AssemblyName> assemblies = new Dictionary<string, AssemblyName>();
            HashSet<Type> checkedTypes = new HashSet<Type>(new Type[] { type });

            // Work list of types to visit; a type can be queued again through another path, and
            // the dictionary check keeps the result free of duplicates.
            while (checkedTypes.Any())
            {
                Type curType = checkedTypes.First();
                checkedTypes.Remove(curType);

                AssemblyName asseblyName = curType.Assembly.GetName(true);
                // Mapped relative to the starting type's assembly references, not those of
                // curType.
                var nonRetargetedAssemblyName = GetNonRetargetedAssemblyName(type, asseblyName);

                // Assemblies that cannot be matched to the starting assembly's references are left
                // out.
                if (nonRetargetedAssemblyName != null)
                {
                    if (!assemblies.ContainsKey(nonRetargetedAssemblyName.FullName))
                        assemblies[nonRetargetedAssemblyName.FullName] = nonRetargetedAssemblyName;
                }

                if (curType.BaseType != null)
                {
                    checkedTypes.Add(curType.BaseType);
                }

                foreach (Type interfaceType in curType.GetInterfaces())
                {
                    checkedTypes.Add(interfaceType);
                }
            }

            return assemblies.Values.ToArray();
        }

        /// <summary>
        /// Tries in order: the type's own assembly, a reference with the same full name, a
        /// reference with the same simple name (covering a loaded version that differs from the
        /// referenced one), then a reference that loads to the same full name; returns null if none
        /// match.
        /// </summary>
        private static AssemblyName GetNonRetargetedAssemblyName(Type type, AssemblyName policiedAssemblyName)
        {
            if (type == null || policiedAssemblyName == null)
            {
                return null;
            }

            if (type.Assembly.FullName == policiedAssemblyName.FullName)
            {
                return policiedAssemblyName;
            }

            foreach (var assemblyName in type.Assembly.GetReferencedAssemblies())
            {
                if (assemblyName.FullName == policiedAssemblyName.FullName)
                {
                    return assemblyName;
                }
            }

            foreach (var assemblyName in type.Assembly.GetReferencedAssemblies())
            {
                if (assemblyName.Name == policiedAssemblyName.Name)
                {
                    return assemblyName;
                }
            }

            foreach (var assemblyName in type.Assembly.GetReferencedAssemblies())
            {
                Assembly assembly = null;
                try
                {
                    // Load failures are ignored and the next reference is tried.
                    assembly = Assembly.Load(assemblyName);
                    if (assembly != null && assembly.FullName == policiedAssemblyName.FullName)
                    {
                        return assemblyName;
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
