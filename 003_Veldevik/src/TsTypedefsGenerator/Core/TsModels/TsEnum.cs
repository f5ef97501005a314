using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A CLR enum, with its members and their numbers.
	/// </summary>
	public class TsEnum : TsModuleMember
	{
		public TsEnum(Type type, TypeGenerationAdditionalInfo additionalInfo) : base(type, additionalInfo)
		{
		}

		public IEnumerable<KeyValuePair<string, long>> Values
		{
			get
			{
				// Enums of a FakeType or of a type from a reflection-only context have no values.
				if (!Type.IsEnum)
					return Enumerable.Empty<KeyValuePair<string, long>>();
				return Type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
					.Select(f => new KeyValuePair<string, long>(f.Name, ToInt64(f.GetRawConstantValue())));
			}
		}

		private static long ToInt64(object value)
		{
			// ulong values past long.MaxValue keep their bits.
			return value is ulong u ? unchecked((long)u) : Convert.ToInt64(value);
		}
	}
}
