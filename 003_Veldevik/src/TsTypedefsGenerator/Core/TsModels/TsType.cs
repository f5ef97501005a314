using System;
using System.Diagnostics;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A CLR type as it is referred to from the generated declarations.
	/// </summary>
	[DebuggerDisplay("TsType - Type: {Type}")]
	public class TsType
	{
		/// <summary>Stands for a value of any type (System.Object, unknown types).</summary>
		public static readonly TsType Any = new TsType(typeof(object), null);

		public TsType(Type type, TypeGenerationAdditionalInfo additionalInfo)
		{
			Type = type;
			AdditionalInfo = additionalInfo;
		}

		public Type Type { get; }

		public TypeGenerationAdditionalInfo AdditionalInfo { get; }
	}
}
