/*
 * Wraps an IronPython module as a symbol, built either from a .NET type such as ClrModule or from
 * a .NET namespace, and fills its members by reflection. CreateFrom keeps one instance per type or
 * per namespace string in a static map, so repeated imports share one symbol. AddTypeMembers gives
 * a static module its public static methods and properties, gives other type-backed modules their
 * public nested types, and adds every public type the resolver reports for the namespace.
 * GlobalTypes is filled lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Implements Ironpython module symbol.
	/// </summary>
	public class IronPythonModuleSymbol : PythonModuleSymbol
	{
		Type module;
		string nameSpace;
		Veldevik.Common.Python.ICodeEnvironment codeEnvironment;
		bool globalTypesLoaded;

		/// <summary>
		/// Keys are either a Type or a namespace string. The file name and environment from the
		/// first call stick for every later hit.
		/// </summary>
		static IDictionary<object, IPythonModuleSymbol> modules =
			new Dictionary<object, IPythonModuleSymbol>();

		/// <summary>
		/// Initializes a new instance of the <see cref="IronPythonModuleSymbol"/> class.
		/// </summary>
		public IronPythonModuleSymbol(string fileName, string name, Type module,
			Veldevik.Common.Python.ICodeEnvironment codeEnvironment) : base(fileName, name, null)
		{
			this.SymbolKind = PythonSymbolKind.Module;
			this.module = module;
			// Only the ClrModule type gets Static scope here; other type-backed modules keep the
			// base scope.
			if (module?.Name == "ClrModule")
				this.Scope = PythonScope.Static;
			this.codeEnvironment = codeEnvironment;
			if (module != null)
				LoadSymbol();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IronPythonModuleSymbol"/> class.
		/// </summary>
		public IronPythonModuleSymbol(string fileName, string nameSpace,
			Veldevik.Common.Python.ICodeEnvironment codeEnvironment)
			: base(fileName, nameSpace, null)
		{
			this.SymbolKind = PythonSymbolKind.Module;
			this.nameSpace = nameSpace;
			this.codeEnvironment = codeEnvironment;
			if (module != null)
				LoadSymbol();
		}

		/// <inheritdoc/>
		public override IList<IPythonTypeSymbol> GlobalTypes
		{
			get
			{
				if (!globalTypesLoaded)
				{
					// Set before loading, so the load runs at most once, even if it throws part
					// way.
					globalTypesLoaded = true;
					LoadGlobalTypes(base.GlobalTypes);
				}
				
				return base.GlobalTypes;
			}
		}

		/// <summary>
		/// Creates instance of <see cref="IPythonModuleSymbol"/>
		/// from specified type.
		/// </summary>
		public static IPythonModuleSymbol CreateFrom(string fileName, Type type,
			Veldevik.Common.Python.ICodeEnvironment codeEnvironment)
		{
			IPythonModuleSymbol module;
			if (!modules.TryGetValue(type, out module))
			{
				module = new IronPythonModuleSymbol(fileName, type.Name, type, codeEnvironment);
				module.IsGlobal = false;
				modules[type] = module;
			}
			
			return module;
		}

		/// <summary>
		/// Creates instance of <see cref="IPythonModuleSymbol"/>
		/// from specified namespace.
		/// </summary>
		public static IPythonModuleSymbol CreateFrom(string fileName, string nameSpace,
			Veldevik.Common.Python.ICodeEnvironment codeEnvironment)
		{
			IPythonModuleSymbol module;
			if (!modules.TryGetValue(nameSpace, out module))
			{
				module = new IronPythonModuleSymbol(fileName, nameSpace, codeEnvironment);
				module.IsGlobal = false;
				modules[nameSpace] = module;
			}
			
			return module;
		}

		/// <summary>
		/// Check is this special type.
		/// </summary>
		protected bool IsSpecialType(Type type)
		{
			// Keeps non-public, nested private and special-name types out of completion, along
			// with any name starting "$$", "<" or "__".
			return
				type.IsSpecialName ||
				type.IsNotPublic ||
				type.IsNestedPrivate ||
				type.Name.StartsWith("$$") ||
				type.Name.StartsWith("<") ||
				type.Name.StartsWith("__");
		}

		/// <inheritdoc/>
		protected override void AddTypeMembers()
		{
			if (module != null)
			{
				if (IsStatic)
				{
					foreach (var method in module.GetMethods(
						System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
					{
						// The empty catch drops a single method whose reflection or symbol
						// construction throws, and the loop goes on with the rest.
						try
						{
							if (!method.IsSpecialName)
								Members.Add(new IronPythonMethodSymbol(method.Name, this, method));
						}
						catch
						{
						}
					}
					foreach (var property in module.GetProperties(
						System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
					{
						try
						{
							Members.Add(new IronPythonPropertySymbol(property.Name, this, property));
						}
						catch
						{
						}
					}
				}
				else
				{
					foreach (var type in module.GetNestedTypes(
						System.Reflection.BindingFlags.Instance |
						System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
					{
						try
						{
							if (!IsSpecialType(type))
								Members.Add(IronPythonTypeSymbol.CreateFrom(type));
						}
						catch
						{
						}
					}
				}
			}

			// Runs independently of the type branch above; only the namespace constructor sets
			// nameSpace, so namespace-backed modules get their members here.
			if (!string.IsNullOrEmpty(nameSpace))
			{
				foreach (var type in IronPythonTypeResolver.GetTypes(nameSpace, codeEnvironment))
				{
					try
					{
						if (!IsSpecialType(type))
							Members.Add(IronPythonTypeSymbol.CreateFrom(type));
					}
					catch
					{
					}
				}
			}

			// Base members are appended after the reflected ones.
			base.AddTypeMembers();
		}

		/// <summary>
		/// Load Ironpython global types.
		/// </summary>
		protected virtual void LoadGlobalTypes(IList<IPythonTypeSymbol> globalTypes)
		{
			var types = IronPythonTypeResolver.LoadTypes(codeEnvironment);

			foreach (var typeName in types.Keys)
			{
				// Only names with no dot are added: a key "String" becomes a global type, while
				// "System.String" is skipped.
				bool isShortName = typeName.IndexOf(".") >= 0;
				
				if (!isShortName)
					globalTypes.Add(IronPythonTypeSymbol.CreateFrom(types[typeName]));
			}
		}

		/// <summary>
		/// Initializes this symbol.
		/// </summary>
		protected virtual void LoadSymbol()
		{
			Description = DescriptionHelper.GetDescription(module);
		}
	}
}
