using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
	/// <summary>
	/// A CLR class, struct, interface or delegate with the public members scripts can reach; members
	/// inherited from base types are listed as the type's own (scripts see them on the host object).
	/// </summary>
	public class TsClass : TsModuleMember
	{
		private const BindingFlags PublicMembers = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		public TsClass(Type type, TypeGenerationAdditionalInfo additionalInfo) : base(type, additionalInfo)
		{
			GenericParameterNames = type.IsGenericTypeDefinition ? type.GetGenericArguments().Select(x => x.Name).ToArray() : new string[0];

			var properties = new List<TsProperty>();
			var methods = new List<TsMethod>();
			var constructors = new List<TsMethod>();

			var allProperties = Safe(() => type.GetProperties(PublicMembers));
			foreach (var property in allProperties.Where(x => x.GetIndexParameters().Length == 0))
				properties.Add(new TsProperty(property, additionalInfo));
			var indexers = allProperties.Where(x => x.GetIndexParameters().Length != 0 && !x.DeclaringType.IsInterface).ToArray();
			if (indexers.Length != 0)
			{
				var indexer = new IndexerPropertyInfo(indexers);
				properties.Add(new TsProperty(indexer, additionalInfo));
				IndexerType = (FakeType)indexer.PropertyType;
			}
			foreach (var field in Safe(() => type.GetFields(PublicMembers)).Where(x => !type.IsEnum))
				properties.Add(new TsProperty(field, additionalInfo));
			foreach (var eventInfo in Safe(() => type.GetEvents(PublicMembers)))
				properties.Add(new TsProperty(new EventPropertyInfo(eventInfo), additionalInfo));
			if (type.BaseType != null && type.BaseType != typeof(object) && !(type is FakeType) && !type.IsValueType)
				properties.Add(new TsProperty(new BaseClassReferencePropertyInfo(type), additionalInfo));
			foreach (var method in Safe(() => type.GetMethods(PublicMembers)).Where(x => !x.IsSpecialName))
				methods.Add(new TsMethod(method, additionalInfo));

			// Explicit interface implementations come after the type's own members, so their
			// signatures are the last overloads tried.
			if (!(type is FakeType))
			{
				properties.AddRange(ExplicitInterfaceImplementationsExtractor.GetExplicitInterfaceImplementationProperties(type)
					.Where(x => x.GetIndexParameters().Length == 0).Select(x => new TsProperty(x, additionalInfo)));
				methods.AddRange(ExplicitInterfaceImplementationsExtractor.GetExplicitInterfaceImplementationMethods(type)
					.Select(x => new TsMethod(x, additionalInfo)));
			}
			if (!type.IsAbstract && !(type is FakeType))
				foreach (var constructor in Safe(() => type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)))
					constructors.Add(new TsMethod(constructor, additionalInfo));

			Properties = properties;
			Methods = methods;
			Constructors = constructors;
		}

		public IReadOnlyList<string> GenericParameterNames { get; }

		public IReadOnlyList<TsProperty> Properties { get; }

		public IReadOnlyList<TsMethod> Methods { get; }

		public IReadOnlyList<TsMethod> Constructors { get; }

		/// <summary>The synthetic type of the "Item" property when the class has indexers; else null.</summary>
		public FakeType IndexerType { get; }

		/// <summary>
		/// Types whose members can't all be loaded (a missing dependency) are declared with the
		/// members that can.
		/// </summary>
		private static T[] Safe<T>(Func<T[]> members)
		{
			try
			{
				return members();
			}
			catch (Exception)
			{
				return new T[0];
			}
		}
	}
}
