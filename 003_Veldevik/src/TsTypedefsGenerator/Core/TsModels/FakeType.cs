using System;
using System.Globalization;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A type that exists only in the generated declarations (an indexer's get/set pair, a delegate
	/// signature). Derived types give its name, namespace, base type and methods; it has no other
	/// members and can't be instantiated or invoked.
	/// </summary>
	public abstract class FakeType : Type
	{
		private readonly Assembly assembly;

		protected FakeType(Assembly assembly)
		{
			this.assembly = assembly;
		}

		public override Assembly Assembly => assembly;

		public override string FullName => string.IsNullOrEmpty(Namespace) ? Name : Namespace + "." + Name;

		public override string AssemblyQualifiedName => FullName + ", " + assembly.FullName;

		public override Guid GUID => Guid.Empty;

		public override Module Module => assembly.ManifestModule;

		public override Type UnderlyingSystemType => this;

		public override object[] GetCustomAttributes(bool inherit) => new object[0];

		public override object[] GetCustomAttributes(Type attributeType, bool inherit) => new object[0];

		public override bool IsDefined(Type attributeType, bool inherit) => false;

		public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr) => new ConstructorInfo[0];

		public override Type GetElementType() => null;

		// Not generic. Indexer types are named after the class declaring the indexer, so classes that inherit
		// one make declarations of one name, which TsModelBuilder dedupes by their generic arity.
		public override Type[] GetGenericArguments() => Type.EmptyTypes;

		public override EventInfo GetEvent(string name, BindingFlags bindingAttr) => null;

		public override EventInfo[] GetEvents(BindingFlags bindingAttr) => new EventInfo[0];

		public override FieldInfo GetField(string name, BindingFlags bindingAttr) => null;

		public override FieldInfo[] GetFields(BindingFlags bindingAttr) => new FieldInfo[0];

		public override Type GetInterface(string name, bool ignoreCase) => null;

		public override Type[] GetInterfaces() => Type.EmptyTypes;

		public override MemberInfo[] GetMembers(BindingFlags bindingAttr) => GetMethods(bindingAttr);

		public override MethodInfo[] GetMethods(BindingFlags bindingAttr) => new MethodInfo[0];

		public override Type GetNestedType(string name, BindingFlags bindingAttr) => null;

		public override Type[] GetNestedTypes(BindingFlags bindingAttr) => Type.EmptyTypes;

		public override PropertyInfo[] GetProperties(BindingFlags bindingAttr) => new PropertyInfo[0];

		public override object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args,
			ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
		{
			throw new NotSupportedException();
		}

		protected override TypeAttributes GetAttributeFlagsImpl() => TypeAttributes.Public | TypeAttributes.Class;

		protected override ConstructorInfo GetConstructorImpl(BindingFlags bindingAttr, Binder binder, CallingConventions callConvention,
			Type[] types, ParameterModifier[] modifiers) => null;

		protected override MethodInfo GetMethodImpl(string name, BindingFlags bindingAttr, Binder binder, CallingConventions callConvention,
			Type[] types, ParameterModifier[] modifiers) => null;

		protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types,
			ParameterModifier[] modifiers) => null;

		protected override bool HasElementTypeImpl() => false;

		protected override bool IsArrayImpl() => false;

		protected override bool IsByRefImpl() => false;

		protected override bool IsCOMObjectImpl() => false;

		protected override bool IsPointerImpl() => false;

		protected override bool IsPrimitiveImpl() => false;
	}
}
