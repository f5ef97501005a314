/*
 * Keeps a lookup from designer type-name strings to designer types. The static constructor fills
 * it once, before any member is used, by scanning the assemblies that
 * LanguageServices.LoadNearbyAssemblies returns for public types that derive from
 * ComponentDesigner. AddDesigner adds or replaces an entry, and GetDesigner reads one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using System.Reflection;

namespace Veldevik.FormDesigner.WinForms
{
	public static class ComponentDesigners
	{
		public static string[] OverridenTypes { get; set; } = new[]
		{
			"System.Windows.Forms.Design.TableLayoutPanelDesigner"
		};

		static ComponentDesigners()
		{
			// The dictionary has to exist before InitializeDesigners writes into it.
			Designers = new Dictionary<string, Type>();
			InitializeDesigners();
		}

		public static IDictionary<string, Type> Designers { get; private set; }

		public static void AddDesigner(string desiredType, Type designer)
		{
			Designers[desiredType] = designer;
		}

		public static bool GetDesigner(string desiredType, out Type type)
		{
			return Designers.TryGetValue(desiredType, out type);
		}

		private static IList<Assembly> LoadDefaultAssemblies()
		{
			return LanguageServices.LoadNearbyAssemblies(new[]
			{
				"Veldevik.FormDesigner.Designers",
			});
		}

		private static bool InheritsFrom(Type type, Type baseType)
		{
			// The walk starts at the base type, so a type never counts as inheriting from itself,
			// but it does count at any depth of the chain.
			type = type.BaseType;
			while (type != null)
			{
				if (type == baseType)
				{
					return true;
				}
				type = type.BaseType;
			}
			return false;
		}

		private static void InitializeDesigners()
		{
			foreach (Assembly assembly in LoadDefaultAssemblies())
			{
				foreach (var type in assembly.GetTypes())
				{
					if (type.IsPublic && InheritsFrom(type, typeof(ComponentDesigner)))
					{
						// For example, a type named TableLayoutPanelDesigner is keyed as
						// "System.Windows.Forms.Design.TableLayoutPanelDesigner". A later type
						// with the same simple name replaces the earlier entry.
						var desiredType = "System.Windows.Forms.Design." + type.Name;
						Designers[desiredType] = type;
					}
				}
			}
		}
	}
}
