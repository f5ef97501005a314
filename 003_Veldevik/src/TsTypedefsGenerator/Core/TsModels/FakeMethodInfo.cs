using System;
using System.Globalization;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A public instance method that exists only in the generated declarations. Derived types give
	/// its name, return type, declaring type and parameters; it can't be invoked.
	/// </summary>
	public abstract class FakeMethodInfo : MethodInfo
	{
		public override MethodAttributes Attributes => MethodAttributes.Public;

		public override RuntimeMethodHandle MethodHandle => throw new NotSupportedException();

		public override Type ReflectedType => DeclaringType;

		public override ICustomAttributeProvider ReturnTypeCustomAttributes => null;

		public override MethodInfo GetBaseDefinition() => this;

		public override MethodImplAttributes GetMethodImplementationFlags() => MethodImplAttributes.Managed;

		public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public override object[] GetCustomAttributes(bool inherit) => new object[0];

		public override object[] GetCustomAttributes(Type attributeType, bool inherit) => new object[0];

		public override bool IsDefined(Type attributeType, bool inherit) => false;
	}
}
