/*
 * Describes a type exposed to scripts, either as a loaded Type or as a type name string, both
 * under TypeInfoBase. TypeHostItem derives a name through GetName when none is given.
 */
using System;
using System.Reflection;

namespace Veldevik.Common.TypeScript.HostObjects
{
	public abstract class TypeInfoBase
	{
		protected TypeInfoBase()
		{
		}
	}

	public class TypeInfo : TypeInfoBase
	{
		public TypeInfo(Type type)
		{
			Type = type;
		}

		public Type Type { get; }
	}

	public class TypeNameInfo : TypeInfoBase
	{
		public TypeNameInfo(string typeName)
		{
			TypeName = typeName;
		}

		public string TypeName { get; }
	}

	public class TypeHostItem : HostItem
	{
		public TypeHostItem(string name, Type type, HostItemOptions options = HostItemOptions.None) : base(
			GetName(name, type.FullName), options)
		{
			Type = new TypeInfo(type);
		}

		public TypeHostItem(string name, string typeName, HostItemOptions options = HostItemOptions.GlobalMembers) :
			base(GetName(name, typeName), options)
		{
			Type = new TypeNameInfo(typeName);
		}

		public TypeInfoBase Type { get; private set; }

		private static string GetName(string name, string typeName)
		{
			if (name != null)
				return name;

			// The short name is the text before the first comma, then the part after the last dot.
			// For example, "A.B.C, Asm" gives "C", while a leading comma or a trailing dot gives
			// null.
			var result = typeName;

			var index = result.IndexOf(',');
			if (index != -1)
			{
				if (index == 0)
					return null;
				result = typeName.Substring(0, index);
			}

			var lastIndex = result.LastIndexOf('.');
			if (lastIndex == -1)
				return result;

			if (lastIndex >= result.Length - 1)
				return null;

			return result.Substring(lastIndex + 1);
		}
	}
}
