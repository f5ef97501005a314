using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.TsTypedefsGenerator.Core.TsModels;

namespace Veldevik.TsTypedefsGenerator.Core
{
	/// <summary>
	/// Collects the types (whole assemblies or single types) and host variables to declare, each
	/// with the generation options of its host item.
	/// </summary>
	public class TsModelBuilder
	{
		private readonly List<KeyValuePair<Type, TypeGenerationAdditionalInfo>> types = new List<KeyValuePair<Type, TypeGenerationAdditionalInfo>>();
		private readonly List<KeyValuePair<string, Type>> variables = new List<KeyValuePair<string, Type>>();

		public void Add(Assembly assembly, TypeGenerationAdditionalInfo additionalInfo)
		{
			Type[] exported;
			try
			{
				exported = assembly.GetExportedTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				exported = e.Types.Where(x => x != null && x.IsPublic).ToArray();
			}
			catch (Exception)
			{
				// Dynamic assemblies or assemblies whose dependencies are missing export nothing.
				exported = Type.EmptyTypes;
			}

			foreach (var type in exported)
				Add(type, additionalInfo);
		}

		public void Add(Type type, TypeGenerationAdditionalInfo additionalInfo)
		{
			// Nested types are reached through their declaring type at run time and are not
			// declared on their own.
			if (type.IsNested && !(type is FakeType))
				return;
			types.Add(new KeyValuePair<Type, TypeGenerationAdditionalInfo>(type, additionalInfo));
		}

		public void AddVariable(string name, Type type)
		{
			variables.Add(new KeyValuePair<string, Type>(name, type));
		}

		public TsModel Build()
		{
			var members = new List<TsModuleMember>();
			var seen = new HashSet<string>();
			var pending = new Queue<KeyValuePair<Type, TypeGenerationAdditionalInfo>>(types);

			while (pending.Count != 0)
			{
				var item = pending.Dequeue();
				var type = item.Key;
				// One declaration per type and module; generic types of one name but different
				// arity make a single declaration (the one of the highest arity).
				var probe = new TsModuleMember(type, item.Value);
				var key = probe.QualifiedName;
				if (seen.Contains(key))
				{
					var index = members.FindIndex(x => x.QualifiedName == key);
					if (index < 0 || members[index].Type.GetGenericArguments().Length >= type.GetGenericArguments().Length)
						continue;
					members.RemoveAt(index);
				}
				seen.Add(key);

				if (type.IsEnum)
				{
					members.Add(new TsEnum(type, item.Value));
					continue;
				}

				var tsClass = new TsClass(type, item.Value);
				members.Add(tsClass);
				if (tsClass.IndexerType != null)
					pending.Enqueue(new KeyValuePair<Type, TypeGenerationAdditionalInfo>(tsClass.IndexerType, item.Value));
			}

			var model = new TsModel(members);
			foreach (var variable in variables)
			{
				var declared = model.FindDeclaration(variable.Value);
				model.Variables.Add(new TsVariable(variable.Key, (TsType)declared ?? TsType.Any));
			}
			return model;
		}
	}

	/// <summary>
	/// The declarations to generate.
	/// </summary>
	public class TsModel
	{
		private readonly Dictionary<Type, TsModuleMember> byType = new Dictionary<Type, TsModuleMember>();

		public TsModel(IEnumerable<TsModuleMember> members)
		{
			Members = members.ToArray();
			// A type declared under several host items is referred to by its first declaration.
			foreach (var member in Members)
				if (!byType.ContainsKey(member.Type))
					byType.Add(member.Type, member);
		}

		public IReadOnlyList<TsModuleMember> Members { get; }

		public IList<TsVariable> Variables { get; } = new List<TsVariable>();

		public TsModuleMember FindDeclaration(Type type)
		{
			TsModuleMember result;
			if (type == null)
				return null;
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
				type = type.GetGenericTypeDefinition();
			return byType.TryGetValue(type, out result) ? result : null;
		}
	}
}
