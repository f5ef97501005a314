/*
 * Exposes a type's base class as a read-only instance property named "clrSuper" whose PropertyType
 * is declaringType.BaseType, so that value is null for System.Object or an interface.
 */
using System;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
    internal class BaseClassReferencePropertyInfo : FakePropertyInfo
    {
        private readonly Type declaringType;

        public BaseClassReferencePropertyInfo(Type declaringType)
        {
            this.declaringType = declaringType;
        }

        public override Type PropertyType => this.declaringType.BaseType;

        public override bool CanWrite => false;

        public override string Name => "clrSuper";

        public override Type DeclaringType => this.declaringType;

        public override bool IsStatic => false;
    }
}
