/*
 * Minimal ParameterInfo that holds only a parameter type and a name, given at construction.
 */
using System;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
    public class FakeParameterInfo : ParameterInfo
    {
        private readonly Type parameterType;
        private readonly string name;

        public FakeParameterInfo(Type parameterType, string name)
        {
            this.parameterType = parameterType;
            this.name = name;
        }

        public override Type ParameterType => this.parameterType;

        public override string Name => this.name;
    }
}
