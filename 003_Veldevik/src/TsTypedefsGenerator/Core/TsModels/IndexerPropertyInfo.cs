/*
 * Merges all indexer overloads of a type into one read-only property named "Item". Its
 * PropertyType is a synthetic IndexerType that lists one "get" method for each readable overload
 * and one "set" method for each writable one.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
    public class IndexerPropertyInfo : FakePropertyInfo
    {
        private readonly Type propertyType;

        private Type declaringType;

        /// <summary>
        /// The declaring type is taken from the first overload, so an empty array makes First throw
        /// InvalidOperationException.
        /// </summary>
        public IndexerPropertyInfo(PropertyInfo[] propertyInfos)
        {
            declaringType = propertyInfos.First().DeclaringType;
            propertyType = new IndexerType(declaringType, propertyInfos);
        }

        public override Type PropertyType => propertyType;

        public override bool CanWrite => false;

        public override string Name => "Item";

        public override Type DeclaringType => this.declaringType;

        public override bool IsStatic => false;

        public class IndexerType : FakeType
        {
            private readonly MethodInfo[] methods;
            private Type declaringType;

            public IndexerType(Type declaringType, PropertyInfo[] propertyInfos) : base(declaringType.Assembly)
            {
                this.declaringType = declaringType;
                // All getters come before all setters. For a class Foo with this[int] get/set and
                // this[string] get, the methods are get(int), get(string), set(int, value).
                var getters = propertyInfos.Select(this.TryCreateGetter).Where(x => x != null);
                var setters = propertyInfos.Select(this.TryCreateSetter).Where(x => x != null);
                methods = getters.Concat(setters).ToArray();
            }

            public override string Namespace => this.declaringType.Namespace;

            public override Type BaseType => null;

            public override string Name => "Indexer_" + this.declaringType.Name;

            public override MethodInfo[] GetMethods(BindingFlags bindingAttr) => this.methods;

            private MethodInfo TryCreateGetter(PropertyInfo indexer)
            {
                if (!indexer.CanRead) return null;

                // The getter takes the indexer's parameters as they are and returns the indexer's
                // value type; its declaring type is this IndexerType, not the class.
                return new GetterMethodInfo(this, indexer.GetIndexParameters(), indexer.PropertyType);
            }

            private MethodInfo TryCreateSetter(PropertyInfo indexer)
            {
                if (!indexer.CanWrite) return null;

                return new SetterMethodInfo(this, indexer.GetIndexParameters(), indexer.PropertyType);
            }

            private class GetterMethodInfo : FakeMethodInfo
            {
                private readonly Type declaringType;

                private ParameterInfo[] indexParameters;

                private Type returnType;

                public GetterMethodInfo(Type declaringType, ParameterInfo[] indexParameters, Type returnType)
                {
                    this.declaringType = declaringType;
                    this.indexParameters = indexParameters;
                    this.returnType = returnType;
                }

                public override string Name => "get";

                public override Type ReturnType => this.returnType;

                public override Type DeclaringType => this.declaringType;

                public override ParameterInfo[] GetParameters() => this.indexParameters;
            }

            private class SetterMethodInfo : FakeMethodInfo
            {
                private readonly Type declaringType;

                private ParameterInfo[] parameters;

                public SetterMethodInfo(Type declaringType, ParameterInfo[] indexParameters, Type valueType)
                {
                    this.declaringType = declaringType;

                    // The value parameter goes after the index parameters, so this[int i] with a
                    // string value gives set(i, value) with value typed as string.
                    this.parameters = indexParameters.Concat(new[]
                    {
                        new FakeParameterInfo(valueType, "value"),
                    }).ToArray();
                }

                public override string Name => "set";

                public override Type ReturnType => typeof(void);

                public override Type DeclaringType => this.declaringType;

                public override ParameterInfo[] GetParameters() => this.parameters;
            }
        }
    }
}
