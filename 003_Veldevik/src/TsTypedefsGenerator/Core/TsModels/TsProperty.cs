/*
 * Models a .NET property or field as a TypeScript member, holding its short name, its type as a
 * TsType or TsEnum, its generic arguments and, for const fields, the constant value. A Nullable<T>
 * member is described by T. For fields reflected from a constructed generic type, the member is
 * looked up on the generic type definition. If it is typed by a generic parameter there, its type
 * becomes TsType.Any. IsIgnored starts false and IsOptional keeps its default; both can be set
 * later.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Veldevik.TsTypedefsGenerator.Core.Extensions;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	[DebuggerDisplay("Name: {Name}")]
	public class TsProperty
	{
		public TsProperty(PropertyInfo memberInfo, TypeGenerationAdditionalInfo additionalInfo)
		{
			MemberInfo = memberInfo;
			Name = GetName(memberInfo);

			Type propertyType = memberInfo.PropertyType;
			if (propertyType.IsNullable())
			{
				propertyType = propertyType.GetNullableValueType();
			}                       

			// Generic arguments come from the unwrapped type, so int? yields none while
			// List<string> yields one TsType.
			GenericArguments = propertyType.IsGenericType
				? propertyType.GetGenericArguments().Select(o => new TsType(o, additionalInfo)).ToArray()
				: new TsType[] { };
			PropertyType = propertyType.IsEnum
				? new TsEnum(propertyType, additionalInfo)
				: new TsType(propertyType, additionalInfo);

			IsIgnored = false;
			ConstantValue = null;
		}

		public TsProperty(FieldInfo memberInfo, TypeGenerationAdditionalInfo additionalInfo)
		{
			MemberInfo = memberInfo;
			Name = GetName(memberInfo);

			// A nullable field is described by its value type.
			Type fieldType = memberInfo.FieldType;
			if (fieldType.IsNullable())
			{
				fieldType = fieldType.GetNullableValueType();
			}
			
			//Generic type with constant field.
			//Must use genetric type definition.
			if (memberInfo.ReflectedType.IsGenericType)
			{
				Type genericDefinitionType = memberInfo.ReflectedType.GetGenericTypeDefinition();
				// A property with the field's name is tried first, then a field of that name; if
				// neither exists on the definition, an exception is thrown.
				PropertyInfo propInfo = genericDefinitionType.GetProperty(memberInfo.Name);

				if (propInfo != null)
				{
					if (propInfo.PropertyType.IsGenericParameter)
					{
						PropertyType = TsType.Any;
					}
					else
					{
						PropertyType = memberInfo.FieldType.IsEnum
							? new TsEnum(memberInfo.FieldType, additionalInfo)
							: new TsType(memberInfo.FieldType, additionalInfo);
					}
				}
				else
				{
					FieldInfo fldInfo = genericDefinitionType.GetField(memberInfo.Name);

					if (fldInfo != null)
					{
						if (fldInfo.FieldType.IsGenericParameter)
						{
							PropertyType = TsType.Any;
						}
						else
						{
							PropertyType = fieldType.IsEnum
								? new TsEnum(fieldType, additionalInfo)
								: new TsType(fieldType, additionalInfo);
						}
					}
					else
					{
						throw new Exception();
					}
				}
			}
			else
			{
				PropertyType = fieldType.IsEnum
					? new TsEnum(fieldType, additionalInfo)
					: new TsType(fieldType, additionalInfo);
			}
			IsIgnored = false;
			// Only const fields (literal and not readonly) get a value, read with a null target;
			// all other fields keep null.
			if (memberInfo.IsLiteral && !memberInfo.IsInitOnly)
				ConstantValue = memberInfo.GetValue(null);
			else
				ConstantValue = null;
		}

		public string Name { get; set; }

		public TsType PropertyType { get; set; }

		public MemberInfo MemberInfo { get; set; }

		public bool IsIgnored { get; set; }

		public bool IsOptional { get; set; }

		public System.Collections.Generic.IList<TsType> GenericArguments { get; private set; }

		public object ConstantValue { get; set; }

		private static string GetName(MemberInfo memberInfo)
		{
			string name = memberInfo.Name;
			// Only the text after the last dot is kept, so "A.B.Count" becomes "Count"; a name
			// without a dot is returned whole.
			int lastIndexOf = name.LastIndexOf('.');
			if (lastIndexOf == -1)
				return name;
			return name.Substring(lastIndexOf + 1);
		}
	}
}
