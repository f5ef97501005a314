/*
 * Saves a toolbox's categories and tools as XML and rebuilds them from it. Save copies each
 * category name and each tool's display name, type name, full assembly name and assembly file path
 * into the nested ToolboxData classes, which XmlSerializer writes. Load reads them back and
 * resolves each type, first by assembly-qualified name and then by loading the stored file. It
 * returns LoadedCategory objects that pair each Type with a new ToolboxItem. A type that cannot be
 * resolved throws and aborts the whole load.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
	public class ToolboxSerialization
	{
		/// <summary>
		/// Created on first read with empty arguments, then shared by all instances through the
		/// static field.
		/// </summary>
		protected static AssemblyReferenceResolver AssemblyResolver
		{
			get
			{
				if (assemblyResolver == null)
				{
					assemblyResolver = new AssemblyReferenceResolver(
						new string[] { },
						string.Empty,
						string.Empty);
				}

				return assemblyResolver;
			}
		}

		private static AssemblyReferenceResolver assemblyResolver = null;

		public void Save(IToolboxControl toolbox, Stream stream)
		{
			var serializer = new XmlSerializer(typeof(ToolboxData));
			var toolboxData = GetToolboxData(toolbox);

			serializer.Serialize(stream, toolboxData);
		}

		public IEnumerable<LoadedCategory> Load(Stream stream)
		{
			var serializer = new XmlSerializer(typeof(ToolboxData));
			ToolboxData toolboxData;
			// DTDs are ignored and no XmlResolver is set, so reading fetches no external
			// resources.
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (var reader = XmlReader.Create(stream, settings))
			{
				toolboxData = (ToolboxData)serializer.Deserialize(reader);
			}

			// ToArray forces the lazy iterator, so type resolution and its exceptions happen
			// inside Load.
			return LoadData(toolboxData).ToArray();
		}

		private IEnumerable<LoadedCategory> LoadData(ToolboxData data)
		{
			foreach (var categoryData in data.Categories)
			{
				yield return new LoadedCategory(
					categoryData.Name,
					categoryData.Items.Select(LoadItem).ToArray()
					);
			}
		}

		private LoadedCategory.Item LoadItem(ToolboxData.Category.Item data)
		{
			// Example: TypeName "Lib.Widget" with AssemblyName "Lib" becomes "Lib.Widget, Lib";
			// GetType returns null when this cannot be resolved.
			Type type = Type.GetType(string.Format("{0}, {1}", data.TypeName, data.AssemblyName));
			// The file fallback runs only when a path was saved; LoadFrom throws if the file
			// cannot be loaded, and that ends Load.
			if (type == null && data.AssemblyCodeBase != null)
			{
				var assembly = Assembly.LoadFrom(data.AssemblyCodeBase);
				if (assembly != null)
				{
					type = assembly.GetType(data.TypeName);
				}
			}

			if (type == null)
				throw new Exception("Cannot load type for toolbox item: " + data.TypeName);

			// The saved display name replaces the one the type would supply.
			return new LoadedCategory.Item(type, new ToolboxItem(type) { DisplayName = data.DisplayName });
		}

		private ToolboxData GetToolboxData(IToolboxControl toolbox)
		{
			return new ToolboxData()
			{
				Categories = toolbox
					.CategoryNames
					.Cast<string>()
					.Select(categoryName => new ToolboxData.Category()
					{
						Name = categoryName,
						Items = toolbox
							.GetToolsFromCategory(categoryName)
							.Cast<ToolboxItem>()
							.Select(GetItemData)
							.ToArray()
					})
					.ToArray()
			};
		}

		private ToolboxData.Category.Item GetItemData(ToolboxItem item)
		{
			return new ToolboxData.Category.Item()
			{
				DisplayName = item.DisplayName,
				TypeName = item.TypeName,
				AssemblyName = item.AssemblyName.FullName,
				AssemblyCodeBase = GetAssemblyCodeBase(item.AssemblyName)
			};
		}

		private bool IsDotNetCoreAssembly(string assemblyPath)
		{
			// A null or empty path returns false without creating the shared resolver.
			if (string.IsNullOrEmpty(assemblyPath))
				return false;

			return AssemblyResolver.IsDotNetCoreAssembly(assemblyPath);
		}

		private string GetAssemblyCodeBase(AssemblyName assemblyName)
		{
			var codeBase = assemblyName.CodeBase;
			// Without a CodeBase the path is null, and LoadItem then skips the file fallback.
			if (codeBase == null)
				return null;

			// The file URI becomes an absolute local path for Assembly.LoadFrom.
			return Path.GetFullPath(new Uri(codeBase).LocalPath);
		}

		/// <summary>
		/// XmlRoot names the document's root element and namespace; nested members are written
		/// under their property names.
		/// </summary>
		[Serializable]
		[XmlRoot(ElementName = "Toolbox", Namespace = "http://vendor.example/es/formdesigner")]
		public class ToolboxData
		{
			public Category[] Categories { get; set; }

			[Serializable]
			[XmlRoot("Category")]
			public class Category
			{
				public string Name { get; set; }

				public Item[] Items { get; set; }

				[Serializable]
				[XmlRoot("Item")]
				public class Item
				{
					public string DisplayName { get; set; }

					public string TypeName { get; set; }

					public string AssemblyName { get; set; }

					public string AssemblyCodeBase { get; set; }
				}
			}
		}

		/// <summary>
		/// Read-only result of Load, pairing a category name with its resolved tools.
		/// </summary>
		public class LoadedCategory
		{
			public LoadedCategory(string name, IEnumerable<Item> items)
			{
				Name = name;
				Items = items;
			}

			public string Name { get; private set; }

			public IEnumerable<Item> Items { get; private set; }

			public class Item
			{
				public Item(Type type, ToolboxItem toolboxItem)
				{
					Type = type;
					ToolboxItem = toolboxItem;
				}

				public Type Type { get; private set; }

				public ToolboxItem ToolboxItem { get; private set; }
			}
		}
	}
}
