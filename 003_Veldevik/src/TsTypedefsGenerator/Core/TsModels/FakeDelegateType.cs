using System;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
    public class FakeDelegateType : FakeType
    {
        private readonly string name;
        private readonly string @namespace;

        private readonly Type delegateReturnType;
        private readonly ParameterInfo[] delegateParameters;

        private readonly MethodInfo[] methods;

        public FakeDelegateType(string name, Assembly assembly, string @namespace, Type returnType, ParameterInfo[] parameters) : base(assembly)
        {
            this.name = name;
            this.@namespace = @namespace;
            this.delegateReturnType = returnType;
            this.delegateParameters = parameters;

            MethodInfo[] methodInfos =
            {
                new InvokeMethodInfo(this),
            };

            this.methods = methodInfos;
        }

        public override string Namespace => this.@namespace;

        /// <summary>
        /// Reports System.Delegate as the base, so code checking the base type treats this as a
        /// delegate.
        /// </summary>
        public override Type BaseType => typeof(Delegate);

        public override string Name => this.name;

        public override MethodInfo[] GetMethods(BindingFlags bindingAttr) => this.methods;

        private class InvokeMethodInfo : FakeMethodInfo
        {
            private readonly FakeDelegateType owner;

            public InvokeMethodInfo(FakeDelegateType owner)
            {
                this.owner = owner;
            }

            public override string Name => "Invoke";

            public override Type ReturnType => this.owner.delegateReturnType;

            public override Type DeclaringType => this.owner;

            public override ParameterInfo[] GetParameters() => this.owner.delegateParameters;
        }
    }
}
