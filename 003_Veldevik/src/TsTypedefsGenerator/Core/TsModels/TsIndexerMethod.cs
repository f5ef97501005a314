/*
 * Describes one indexer in TypeScript terms. The constructor converts the property's type into
 * ReturnType and each index parameter into a TsMethodParameter. Name and IsOptional are not set
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.TsTypedefsGenerator.Core.Extensions;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
    public class TsIndexerMethod
    {
        public TsIndexerMethod(PropertyInfo propertyInfo, TypeGenerationAdditionalInfo additionalInfo)
        {
            // AdditionalInfo has to be assigned before InitializeTypes, because GetType passes it
            // to every TsType it creates.
            PropertyInfo = propertyInfo;
            AdditionalInfo = additionalInfo;
            InitializeTypes(propertyInfo, propertyInfo.PropertyType);
            IsIgnored = false;
        }

        public string Name { get; set; }

        public TsType ReturnType { get; set; }

        public PropertyInfo PropertyInfo { get; set; }

        public TypeGenerationAdditionalInfo AdditionalInfo { get; }

        public bool IsIgnored { get; set; }

        public bool IsOptional { get; set; }

        public IList<TsMethodParameter> Parameters { get; private set; }

        /// <summary>
        /// Maps object to TsType.Any and unwraps Nullable, so int? becomes int. It appends TsType
        /// entries for the type's generic arguments to the caller's list and returns a TsEnum for
        /// enum types.
        /// </summary>
        private static TsType GetType(Type type, IList<TsType> genericArguments, TypeGenerationAdditionalInfo additionalInfo)
        {
            if (type == typeof(object))
                return TsType.Any;

            if (type.IsNullable())
                type = type.GetNullableValueType();

            if (type.IsGenericType)
            {
                var typeArgs = type.GetGenericArguments().Select(o =>
                        new TsType(o, additionalInfo))
                    .ToArray();

                foreach (var typeArg in typeArgs)
                    genericArguments.Add(typeArg);
            }

            return type.IsEnum
                ? new TsEnum(type, additionalInfo)
                : new TsType(type, additionalInfo);
        }

        private void InitializeTypes(PropertyInfo property, Type returnType)
        {
            var parameters = new List<TsMethodParameter>();
            var generics = new List<TsType>();

            if (returnType != null)
                this.ReturnType = GetType(returnType, generics, AdditionalInfo);

            var parameterIndex = 0;
            // Unnamed parameters get "_param" plus their position among all index parameters, so
            // an unnamed second parameter is "_param1".
            foreach (var parameter in property.GetIndexParameters())
            {
                parameters.Add(new TsMethodParameter(parameter.Name ?? "_param" + parameterIndex,
                    GetType(parameter.ParameterType, generics, AdditionalInfo)));
                parameterIndex++;
            }

            // Parameters holds an array, so Add or Remove through the IList throws
            // NotSupportedException.
            Parameters = parameters.ToArray();
        }
    }
}
