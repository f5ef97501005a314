/*
 * Detects constructed Nullable<T> types and returns their single type argument;
 * GetNullableValueType throws unless exactly one exists.
 */
using System;
using System.Linq;

namespace Veldevik.TsTypedefsGenerator.Core.Extensions
{
	public static class TypeExtensions
	{
		public static bool IsNullable(this Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof (Nullable<>);
		}

		public static Type GetNullableValueType(this Type type)
		{
			return type.GetGenericArguments().Single();
		}
	}
}
