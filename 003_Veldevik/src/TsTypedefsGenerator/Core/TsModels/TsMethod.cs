using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A method or constructor signature. Unnamed parameters get positional names ("_param2").
	/// </summary>
	public class TsMethod
	{
		public TsMethod(MethodBase method, TypeGenerationAdditionalInfo additionalInfo)
		{
			MethodBase = method;
			Name = method.Name.Substring(method.Name.LastIndexOf('.') + 1);
			IsStatic = method.IsStatic;
			IsConstructor = method is ConstructorInfo;
			var info = method as MethodInfo;
			ReturnType = info == null ? null : new TsType(info.ReturnType, additionalInfo);
			GenericParameterNames = method.IsGenericMethodDefinition
				? method.GetGenericArguments().Select(x => x.Name).ToArray()
				: new string[0];

			var parameters = new List<TsMethodParameter>();
			var parameterIndex = 0;
			foreach (var parameter in method.GetParameters())
			{
				parameters.Add(new TsMethodParameter(parameter.Name ?? "_param" + parameterIndex, new TsType(parameter.ParameterType, additionalInfo))
				{
					IsOptional = parameter.IsOptional,
					IsParamArray = parameter.ParameterType.IsArray && parameter.IsDefined(typeof(System.ParamArrayAttribute), false),
				});
				parameterIndex++;
			}
			Parameters = parameters;
		}

		public MethodBase MethodBase { get; }

		public string Name { get; }

		public bool IsStatic { get; }

		public bool IsConstructor { get; }

		/// <summary>Null for a constructor.</summary>
		public TsType ReturnType { get; }

		public IReadOnlyList<string> GenericParameterNames { get; }

		public IReadOnlyList<TsMethodParameter> Parameters { get; }
	}
}
