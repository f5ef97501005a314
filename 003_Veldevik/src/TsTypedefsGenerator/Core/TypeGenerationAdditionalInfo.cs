using System;
using System.Collections.Generic;

namespace Veldevik.TsTypedefsGenerator.Core
{
	/// <summary>
	/// How the types of one host item are declared: under the item's name (ModuleName) or as
	/// globals (null), with or without documentation, and with the names a single exposed type
	/// takes instead of its CLR name.
	/// </summary>
	public class TypeGenerationAdditionalInfo
	{
		private readonly Dictionary<Type, string> overridenTypeNames = new Dictionary<Type, string>();

		public TypeGenerationAdditionalInfo(string moduleName)
		{
			ModuleName = moduleName;
		}

		public string ModuleName { get; }

		public bool GenerateDescription { get; set; }

		public void AddOverridenTypeName(Type type, string name)
		{
			overridenTypeNames[type] = name;
		}

		public bool TryGetOverridenTypeName(Type type, out string name)
		{
			return overridenTypeNames.TryGetValue(type, out name);
		}
	}
}
