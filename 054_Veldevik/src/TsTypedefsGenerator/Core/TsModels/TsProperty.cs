/*
 * Builds a TypeScript member model from a reflected C# property or field, choosing the TsType that
 * describes the member's value. Both constructors take the member's short name, unwrap Nullable
 * value types, and pick TsEnum for enum types and TsType for everything else, passing the shared
 * additional info to each new type. The field constructor also resolves members of closed generic
 * types against their generic definition, mapping members declared as a type parameter to
 * TsType.Any, and records the value of const fields. IsIgnored starts false and IsOptional keeps
 * its default, so callers set them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Veldevik.TsTypedefsGenerator.Core.Extensions;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels {
    /// <summary>
    /// Represents member of type
    /// </summary>
    [DebuggerDisplay("Name: {Name}")]
    public class TsProperty {
        /// <summary>
        /// Create an instance of TsProperty from PropertyInfo
        /// </summary>
        public TsProperty(PropertyInfo memberInfo, TypeGenerationAdditionalInfo additionalInfo) {
            MemberInfo = memberInfo;
            // GetName keeps only the text after the last dot, so explicit interface
            // implementations get their plain member name.
            Name = GetName(memberInfo);

            var propertyType = memberInfo.PropertyType;
            // Unwrapping happens before the generic check, so an int? property yields type int and
            // no generic arguments, while List<string> yields one argument for string.
            if (propertyType.IsNullable())
                propertyType = propertyType.GetNullableValueType();

            GenericArguments = propertyType.IsGenericType ? propertyType.GetGenericArguments().Select(o => new TsType(o, additionalInfo)).ToArray()
                                                          : new TsType[0];

            PropertyType = propertyType.IsEnum ? (TsType)new TsEnum(propertyType, additionalInfo)
                                           : new TsType(propertyType, additionalInfo);

            IsIgnored = false;
            ConstantValue = null;
        }

        /// <summary>
        /// Create an instance of TsProperty from FieldInfo
        /// </summary>
        public TsProperty(FieldInfo memberInfo, TypeGenerationAdditionalInfo additionalInfo) {
            MemberInfo = memberInfo;
            Name = GetName(memberInfo);

            // For a member reflected from a closed generic type, the declaration on the generic
            // type definition is consulted, because only there can it be seen whether the member
            // was declared as a type parameter such as T.
            if (memberInfo.ReflectedType.IsGenericType) {
                var baseType = memberInfo.ReflectedType.GetGenericTypeDefinition();
                // The field's name is looked up as a property first and only then as a field.
                var baseProperty = baseType.GetProperty(memberInfo.Name);

                if (baseProperty != null) {
                    if (baseProperty.PropertyType.IsGenericParameter) {
                        // A member whose declared type is a type parameter becomes TsType.Any
                        // rather than the concrete closed type.
                        PropertyType = TsType.Any;
                    } else {
                        PropertyType = memberInfo.FieldType.IsEnum ? (TsType)new TsEnum(memberInfo.FieldType, additionalInfo)
                                                                   : new TsType(memberInfo.FieldType, additionalInfo);
                    }
                } else {
                    var baseField = baseType.GetField(memberInfo.Name);
                    if (baseField != null) {
                        if (baseField.FieldType.IsGenericParameter)
                            PropertyType = TsType.Any;
                        else {
                            var baseFieldType = memberInfo.FieldType;
                            if (baseFieldType.IsNullable())
                                baseFieldType = baseFieldType.GetNullableValueType();
                            PropertyType = baseFieldType.IsEnum ? (TsType)new TsEnum(baseFieldType, additionalInfo)
                                                                : new TsType(baseFieldType, additionalInfo);
                        }
                    } else {
                        // Construction fails when the generic definition has neither a property
                        // nor a field of this name.
                        throw new Exception();
                    }
                }
            } else {
                var fieldType = memberInfo.FieldType;
                if (fieldType.IsNullable())
                    fieldType = fieldType.GetNullableValueType();

                PropertyType = fieldType.IsEnum ? (TsType)new TsEnum(fieldType, additionalInfo)
                                            : new TsType(fieldType, additionalInfo);
            }

            // GenericArguments is not assigned by this constructor, so it stays null for fields.
            IsIgnored = false;

            // Only const fields qualify; GetValue(null) reads their compile-time value without an
            // instance, while static readonly and instance fields get null.
            if (memberInfo.IsLiteral && !memberInfo.IsInitOnly)
                ConstantValue = memberInfo.GetValue(null);
            else
                ConstantValue = null;
        }

        /// <summary>
        /// Name of the member
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the member
        /// </summary>
        public TsType PropertyType { get; set; }

        /// <summary>
        /// Info about the original C# member
        /// </summary>
        public MemberInfo MemberInfo { get; set; }

        /// <summary>
        /// Specifies if the member should be ignored (not included in definition file)
        /// </summary>
        public bool IsIgnored { get; set; }

        /// <summary>
        /// Specifies if the member type has designated a nullable type (i.e. it returns nullable payload when accessed)
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// (only for generic types) List of generic types used on the member
        /// </summary>
        public IList<TsType> GenericArguments { get; private set; }

        /// <summary>
        /// The constant value of this property type.
        /// </summary>
        public object ConstantValue { get; set; }

        /// <summary>
        /// For example "IFoo.Bar" has its last dot at index 4 and returns "Bar"; a name with no dot
        /// is returned unchanged.
        /// </summary>
        private static string GetName(MemberInfo memberInfo) {
            string name = memberInfo.Name;
            int lastDot = name.LastIndexOf('.');
            if (lastDot == -1)
                return name;
            else
                return name.Substring(lastDot + 1);
        }
    }
}
