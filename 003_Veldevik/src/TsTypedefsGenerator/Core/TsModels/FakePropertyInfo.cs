using System;
using System.Globalization;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A property that exists only in the generated declarations. Derived types give its name,
	/// type, declaring type, writability and whether it is static; it can't be read or written.
	/// </summary>
	public abstract class FakePropertyInfo : PropertyInfo
	{
		public abstract bool IsStatic { get; }

		public override PropertyAttributes Attributes => PropertyAttributes.None;

		public override bool CanRead => true;

		public override Type ReflectedType => DeclaringType;

		public override MethodInfo[] GetAccessors(bool nonPublic) => new MethodInfo[0];

		public override MethodInfo GetGetMethod(bool nonPublic) => null;

		public override MethodInfo GetSetMethod(bool nonPublic) => null;

		public override ParameterInfo[] GetIndexParameters() => new ParameterInfo[0];

		public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public override object[] GetCustomAttributes(bool inherit) => new object[0];

		public override object[] GetCustomAttributes(Type attributeType, bool inherit) => new object[0];

		public override bool IsDefined(Type attributeType, bool inherit) => false;
	}
}
