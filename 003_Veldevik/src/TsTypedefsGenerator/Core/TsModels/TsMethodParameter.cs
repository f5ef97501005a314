namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	public class TsMethodParameter
	{
		public TsMethodParameter(string name, TsType parameterType)
		{
			Name = name;
			ParameterType = parameterType;
		}

		public string Name { get; }

		public TsType ParameterType { get; }

		public bool IsOptional { get; set; }

		public bool IsParamArray { get; set; }
	}
}
