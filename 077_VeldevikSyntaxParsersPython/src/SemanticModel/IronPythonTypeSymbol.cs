/*
 * Represents a .NET type as a Python class symbol built by reflection. CreateFrom keeps one symbol
 * per Type in a static map and strips the generic arity from the name. Members is built on first
 * read: AddTypeMembers reflects public methods, properties, fields, constructors and events.
 * BuildFastMembers then indexes those members by name for FindMember, while Constructor scans the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
	/// <summary>
	/// Represents Python type symbol loaded by means of reflection.
	/// </summary>
	public class IronPythonTypeSymbol : PythonTypeSymbol, IPythonClassSymbol
	{
		private IList<IPythonSymbol> members;
		private Type type;
		/// <summary>
		/// Filled only by BuildFastMembers. Overloads share a name, so the last one reflected wins.
		/// </summary>
		private IDictionary<string, IPythonSymbol> fastMembers = new Dictionary<string, IPythonSymbol>();

		static IDictionary<Type, IPythonTypeSymbol> types =
			new Dictionary<Type, IPythonTypeSymbol>();

		/// <summary>
		/// Initializes a new instance of the <see cref="IronPythonTypeSymbol"/> class.
		/// </summary>
		public IronPythonTypeSymbol(string name, Type type)
			: base(name, null)
		{
			this.SymbolKind = PythonSymbolKind.Class;
			this.type = type;
			LoadSymbol();
		}

		/// <inheritdoc/>
		public IPythonClassSymbol BaseType
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the type represented by this symbol.
		/// </summary>
		public Type Type
		{
			get { return type; }
		}

		/// <inheritdoc/>
		public IList<IPythonSymbol> Members
		{
			get
			{
				if (members == null)
				{
					// The list is assigned before AddTypeMembers, so that method's Members.Add
					// calls reach this list instead of starting the load again.
					members = new List<IPythonSymbol>();
					AddTypeMembers();
				}
				
				return members;
			}

			set { members = value; }
		}

		/// <inheritdoc/>
		public IPythonSymbol Constructor
		{
			get
			{
				// Reading Members here triggers the reflection load on first use; the first
				// constructor member in reflection order is returned.
				foreach (var member in Members)
				{
					var methodSymbol = member as IPythonMethodSymbol;
					if (methodSymbol != null && methodSymbol.IsConstructor)
						return methodSymbol;
				}

				return null;
			}
		}

		/// <summary>
		/// Creates instance of <see cref="IPythonTypeSymbol"/> from specified type.
		/// </summary>
		public static IPythonTypeSymbol CreateFrom(Type type)
		{
			IPythonTypeSymbol symbol;

			if (!types.TryGetValue(type, out symbol))
			{
				// "List`1" becomes "List"; non-generic names are kept as they are.
				var name = GetGenericTypeName(type, type.Name, false);
				symbol = new IronPythonTypeSymbol(name, type);
				types[type] = symbol;
			}
			
			return symbol;
		}

		/// <inheritdoc/>
		public void AddField(string fieldName)
		{
		}

		/// <inheritdoc/>
		public IPythonSymbol FindMember(string name)
		{
			IPythonSymbol member;
			// Reading Members first runs the reflection load, which fills fastMembers; a list
			// assigned through the Members setter is not indexed.
			if (members == null)
				members = Members;
			if (fastMembers.TryGetValue(name, out member))
				return member;
			return null;
		}

		/// <inheritdoc/>
		public override string GetDisplayName()
		{
			if (type != null)
				return GetGenericTypeName(type, type.FullName, true);
			else
				return base.GetDisplayName();
		}

		/// <summary>
		/// Whethe this is special member.
		/// </summary>
		protected virtual bool IsSpecialMethod(System.Reflection.MethodBase method)
		{
			return
				IsSpecialMember(method) ||
				method.IsSpecialName;
		}

		/// <summary>
		/// Whethe this type is special member.
		/// </summary>
		protected virtual bool IsSpecialConstructor(System.Reflection.ConstructorInfo constructor)
		{
			return
				IsSpecialMember(constructor) ||
				!constructor.IsPublic;
		}

		/// <summary>
		/// Whethe this is special member.
		/// </summary>
		protected virtual bool IsSpecialMember(System.Reflection.MemberInfo member)
		{
			// Returns false, so by default no property, field or event is filtered. Methods still
			// drop special-name ones and constructors drop non-public ones, and subclasses can
			// override this to filter more.
			return false;
		}

		/// <summary>
		/// Adds this type members.
		/// </summary>
		protected virtual void AddTypeMembers()
		{
			foreach (var method in type.GetMethods(BindingFlags.Instance |
				BindingFlags.Static | BindingFlags.Public))
			{
				try
				{
					if (!IsSpecialMethod(method))
						Members.Add(new IronPythonMethodSymbol(method.Name, this, method));
				}
				catch
				{
				}
			}
			
			foreach (var property in type.GetProperties(BindingFlags.Instance |
				BindingFlags.Static | BindingFlags.Public))
			{
				try
				{
					if (!IsSpecialMember(property))
						Members.Add(new IronPythonPropertySymbol(property.Name, this, property));
				}
				catch
				{
				}
			}
			
			foreach (var field in type.GetFields(BindingFlags.Instance |
				BindingFlags.Static | BindingFlags.Public))
			{
				try 
				{
					if (!IsSpecialMember(field))
						Members.Add(new IronPythonFieldSymbol(field.Name, this, field));
				}
				catch
				{
				}
			}

			// GetConstructors with no flags returns public instance constructors; each becomes a
			// method symbol under the constructor's reflected name.
			foreach (var constructor in type.GetConstructors())
			{
				try
				{
					if (!IsSpecialConstructor(constructor))
						Members.Add(new IronPythonMethodSymbol(constructor.Name, this, constructor));
				}
				catch
				{
				}
			}

			foreach (var eventInfo in type.GetEvents(
				BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
			{
				try
				{
					if (!IsSpecialMember(eventInfo))
						Members.Add(new IronPythonEventSymbol(eventInfo.Name, this, eventInfo));
				}
				catch
				{
				}
			}

			// Runs last, so every kind of member collected above is indexed.
			BuildFastMembers();
		}

		/// <summary>
		/// Builds fastMembers dictionary.
		/// </summary>
		protected void BuildFastMembers()
		{
			fastMembers.Clear();
			foreach (var member in Members)
				fastMembers[member.Name] = member;
		}

		/// <summary>
		/// Initializes this symbol.
		/// </summary>
		protected virtual void LoadSymbol()
		{
			this.Description = DescriptionHelper.GetDescription(type);
		}

		static string GetGenericTypeName(Type type, string typeName, bool withSuffix)
		{
			if (type.IsGenericType)
			{
				// Cuts at the first backtick, so anything after the arity marker is dropped as
				// well.
				int pos = typeName.IndexOf('`');
				if (pos >= 0)
					return typeName.Substring(0, pos) + (withSuffix? "[]" : string.Empty);
			}

			return typeName;
		}
	}
}
