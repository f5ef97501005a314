/*
 * Resolves an import name to a module symbol backed by IronPython. LoadModule first checks a
 * static cache, then asks TryGetTypeForModule for a .NET type. On first use, that method builds a
 * name-to-type map from the PythonModuleAttribute entries on the IronPython.Modules assembly, and
 * adds the ClrModule type under "clr". A found type gives a type-backed module symbol. Otherwise
 * the name is treated as a .NET namespace. The cache and the map are static and shared by every
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Implements Ironpython module loader.
	/// </summary>
	public static class IronPythonModuleLoader
	{
		/// <summary>
		/// Keyed by the module name as given; Clear empties only this map, not the symbol cache
		/// inside IronPythonModuleSymbol.
		/// </summary>
		static IDictionary<string, IPythonModuleSymbol> importedModules =
			new Dictionary<string, IPythonModuleSymbol>();

		static IDictionary<string, Type> typesByModuleNames;

		static bool typesByModuleNamesLoadAttempted;

		/// <summary>
		///  Clears internal cache.
		/// </summary>
		public static void Clear()
		{
			importedModules.Clear();
		}

		/// <summary>
		/// Loads module by its name.
		/// </summary>
		public static IPythonModuleSymbol LoadModule(Veldevik.Common.Python.ICodeEnvironment codeEnvironment, string moduleName)
		{
			// The cache key and the type lookup below both use the name as given, so "CLR" and
			// "clr" are cached separately.
			string moduleKey = moduleName;
			IPythonModuleSymbol module;
			if (importedModules.TryGetValue(moduleKey, out module))
				return module;

			Type type = TryGetTypeForModule(moduleName);
			if (type != null)
			{
				module = IronPythonModuleSymbol.CreateFrom(
					type.Assembly.Location, type, codeEnvironment);
			}
			else
			{
				module = IronPythonModuleSymbol.CreateFrom(string.Empty, moduleName, codeEnvironment);
			}

			// The type overload never returns null, so only a null from the namespace path stays
			// uncached.
			if (module != null)
				importedModules[moduleKey] = module;
			
			return module;
		}

		static Type LoadClrModule()
		{
			var assembly = IronPythonTypeResolver.FindOrLoadAssembly("IronPython");
			if (assembly == null)
				return null;
			
			return assembly.GetType("IronPython.Runtime.ClrModule");
		}

		static IDictionary<string, Type> LoadTypeByModuleNames()
		{
			var dictionary = new Dictionary<string, Type>();
			var assembly = IronPythonTypeResolver.FindOrLoadAssembly("IronPython.Modules");
			if (assembly != null)
			{
				var attributes = 
					from x in assembly.GetCustomAttributesData()
					where x.AttributeType.FullName == "IronPython.Runtime.PythonModuleAttribute"
					select x;

				// ToDictionary throws if two attributes name the same module. Constructor argument
				// 0 is the module name and argument 1 the implementing type.
				dictionary = attributes.ToDictionary(
					x => (string)x.ConstructorArguments[0].Value,
					x => (Type)x.ConstructorArguments[1].Value);
			}

			var clrType = LoadClrModule();
			if (clrType != null)
				dictionary["clr"] = clrType;

			return dictionary;
		}

		static Type TryGetTypeForModule(string moduleName)
		{
			if (!typesByModuleNamesLoadAttempted)
			{
				typesByModuleNames = LoadTypeByModuleNames();
				// The flag is set only after the load returns, so an exception leaves it false and
				// the next call tries again.
				typesByModuleNamesLoadAttempted = true;				
			}

			if (typesByModuleNames == null)
				return null;

			Type type;
			if (typesByModuleNames.TryGetValue(moduleName, out type))
				return type;
			
			return null;
		}
	}
}
