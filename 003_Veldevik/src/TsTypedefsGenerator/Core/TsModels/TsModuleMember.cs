using System;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A declaration of the generated module: a class, an enum or a variable. Name is the declared
	/// name (the overriden name of a single exposed type, else the CLR name without its arity).
	/// </summary>
	public class TsModuleMember : TsType
	{
		public TsModuleMember(Type type, TypeGenerationAdditionalInfo additionalInfo) : base(type, additionalInfo)
		{
			string overriden = null;
			if (additionalInfo != null && additionalInfo.TryGetOverridenTypeName(type, out overriden))
			{
				Name = overriden;
				IsNameOverriden = true;
			}
			else
			{
				var name = type.Name;
				var tick = name.IndexOf('`');
				Name = tick < 0 ? name : name.Substring(0, tick);
				Namespace = type.Namespace;
			}
		}

		public string Name { get; }

		/// <summary>Null for a declaration at the top of its module.</summary>
		public string Namespace { get; }

		public bool IsNameOverriden { get; }

		/// <summary>The host item name the declaration sits under; null for globals.</summary>
		public string ModuleName => AdditionalInfo?.ModuleName;

		/// <summary>Dotted name scripts use: module, namespace and name.</summary>
		public string QualifiedName
		{
			get
			{
				var result = Name;
				if (!string.IsNullOrEmpty(Namespace))
					result = Namespace + "." + result;
				if (!string.IsNullOrEmpty(ModuleName))
					result = ModuleName + "." + result;
				return result;
			}
		}

		/// <summary>The namespace the declaration is written in, module included; null for none.</summary>
		public string ContainerName
		{
			get
			{
				if (string.IsNullOrEmpty(ModuleName))
					return string.IsNullOrEmpty(Namespace) ? null : Namespace;
				return string.IsNullOrEmpty(Namespace) ? ModuleName : ModuleName + "." + Namespace;
			}
		}
	}
}
