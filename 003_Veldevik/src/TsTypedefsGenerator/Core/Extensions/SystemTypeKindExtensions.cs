/*
 * Maps a SystemTypeKind to its TypeScript type name: Void, Date and Bool have fixed names, and any
 * other kind becomes its enum member name in lower case.
 */
using Veldevik.TsTypedefsGenerator.Core.TsModels;

namespace Veldevik.TsTypedefsGenerator.Core.Extensions
{
	public static class SystemTypeKindExtensions
	{
		public static string ToTypeScriptString(this SystemTypeKind type)
		{
			switch (type)
			{
				case SystemTypeKind.Void:
					return "void";

				case SystemTypeKind.Date:
					return "Date";

				case SystemTypeKind.Bool:
					return "boolean";

				default:
					return type.ToString().ToLower();
			}
		}
	}
}
