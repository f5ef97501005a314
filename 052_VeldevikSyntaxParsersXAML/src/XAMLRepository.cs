/*
 * Builds the completion list for a XAML editor from the caret position, the parser's syntax nodes
 * and a store of known types. CodeCompletion finds the word at the caret and uses
 * IsInsideParamValue and NeedCodeCompletion to decide what is wanted: an attribute value, a
 * binding, a qualified member, an attribute name or an element name. It then refreshes namespace
 * data from the parser and hands off to one FillMembers or FillBindingMembers branch, which adds
 * items through CreateListMember. All lookups share the typeInfos, resources, nameSpaces and
 * bindings dictionaries, which are filled at construction and by the public load methods, and
 * staticProperties caches one per-type answer. Snippet items hook the list's close event so an
 * accepted snippet is completed with its closing text.
 */
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.Syntax.Parsers.XAML
{
	/// <summary>
	/// Provides code completion functionality for XAML text.
	/// </summary>
	public partial class XAMLRepository : CodeCompletionRepository, IXAMLRepository
	{
		/// <summary>
		/// When this is a XAMLParser, its Namespaces map (prefix to namespace name) resolves
		/// prefixes, and its Delimiters drive every word split.
		/// </summary>
		private ISyntaxParser owner;
		private ImageList internalImages;
		private ImageList internalImagesHighDpi;

		/// <summary>
		/// Snippet names offered beside element types; IsTemplate maps each one to the text that
		/// closes it.
		/// </summary>
		private IList<string> templates = new List<string>();
		/// <summary>
		/// Lazy cache filled by HasStaticProperty, keyed by type name, telling whether a type has
		/// any IsStaticParam member.
		/// </summary>
		private IDictionary<string, bool> staticProperties = new Dictionary<string, bool>();
		private IDictionary<string, bool> bindingTypes = new Dictionary<string, bool>();
		/// <summary>
		/// Searched after typeInfos by GetTypeByName; FillTypes offers these only inside a parent
		/// whose name appears in their ParentName.
		/// </summary>
		private IDictionary<string, TypeInfo> resources = new Dictionary<string, TypeInfo>();
		/// <summary>
		/// Keyed by full namespace name, which matches the values of the parser's prefix map, never
		/// by prefix.
		/// </summary>
		private IDictionary<string, NameSpaceInfo> nameSpaces = new Dictionary<string, NameSpaceInfo>();
		private IDictionary<string, TypeInfo> typeInfos = new Dictionary<string, TypeInfo>();
		/// <summary>
		/// Maps a binding name to the type names it applies to; FillBindingMembers filters on this
		/// list.
		/// </summary>
		private IDictionary<string, IList<string>> bindings = new Dictionary<string, IList<string>>();

		internal class NameSpaceInfo
		{
			public string Name { get; set; } = string.Empty;

			public IList<BaseMemberInfo> Elements { get; set; } = new List<BaseMemberInfo>();
		}

		internal class BaseMemberInfo
		{
			public string Name { get; set; }
		}

		internal class TypeInfo : BaseMemberInfo
		{
			/// <summary>
			/// Comma-separated parent element names, each compared exactly with the parent's local
			/// name.
			/// </summary>
			public string ParentName { get; set; } = string.Empty;

			public IList<TypeMemberInfo> Members { get; set; } = new List<TypeMemberInfo>();
		}

		internal class TypeMemberInfo : BaseMemberInfo
		{
			public string TypeName { get; set; }

			public bool IsStatic { get; set; }

			/// <summary>
			/// IsInstanceParam members are offered as attributes of their own type by FillParams;
			/// IsStaticParam members are offered after a qualified prefix, and they make
			/// HasStaticProperty true.
			/// </summary>
			public bool IsInstanceParam { get; set; }

			public bool IsStaticParam { get; set; }

			/// <summary>
			/// Comma-separated allowed values, split with empty entries dropped; each one becomes
			/// an enum-icon item.
			/// </summary>
			public string Values { get; set; } = string.Empty;
		}

		/// <summary>
		/// Image indexes into the embedded image strips, used as item icons.
		/// </summary>
		private const int NamespaceIndex = 2;
		private const int EnumIndex = 6;
		private const int EventIndex = 7;
		private const int TypeIndex = 8;
		private const int PropertyIndex = 11;
		private const int TemplateIndex = 44;

		/// <summary>
		/// Initializes a new instance of the <see cref="XAMLRepository"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="syntaxTree">The syntax tree.</param>
		public XAMLRepository(ISyntaxParser owner, ISyntaxTree syntaxTree) : base(true, syntaxTree)
		{
			this.owner = owner;

			try
			{
				this.internalImages = LoadImageListFromStrip("DotNetImages.png");
				this.internalImagesHighDpi = LoadImageListFromStrip("DotNetImagesHighDpi.png");
				// The delegates read the Images and ImagesHighDpi getters, so the scaled images
				// always use whichever lists the fields currently hold.
				DisplayScaledImages = new DisplayScaledImages(() => Images, () => ImagesHighDpi);
			}
			catch
			{
			}

			internalImages.TransparentColor = SyntaxConsts.DefaultTransparentColor;
			internalImagesHighDpi.TransparentColor = SyntaxConsts.DefaultTransparentColor;

			// The initial load fills all four lookup dictionaries; the later public load methods
			// touch fewer of them.
			XAMLTypeLoader.LoadTypesFromXml(this.typeInfos, this.bindings, this.resources, this.nameSpaces);

			InitTemplates();
		}

		/// <inheritdoc cref="CodeCompletionRepository.Dispose(bool)"/>
		~XAMLRepository()
		{
			Dispose(false);
		}

		/// <summary>
		/// Gets the images list.
		/// </summary>
		/// <value>The images list.</value>
		public override ImageList Images
		{
			get
			{
				return internalImages;
			}
		}

		/// <inheritdoc/>
		public override ImageList ImagesHighDpi
		{
			get
			{
				return internalImagesHighDpi;
			}
		}

		/// <summary>
		/// Gets the display scaled images.
		/// </summary>
		/// <value>The display scaled images.</value>
		protected DisplayScaledImages DisplayScaledImages
		{
			get;
			private set;
		}

		/// <summary>
		/// Populates <see cref="CodeCompletionArgs.Provider"/> with completion items.
		/// </summary>
		/// <param name="position">Position in source code text where code completion was requested.</param>
		/// <param name="e">Code completion arguments.</param>
		/// <param name="node">Node of the open xml tag.</param>
		/// <param name="text">The source code text.</param>
		public void CodeCompletion(Point position, CodeCompletionArgs e, ISyntaxNode node, string text)
		{
			// With None, nothing in e is changed.
			if (e.CompletionType != CodeCompletionType.None)
			{
				var endPos = new Point(-1, -1);
				var startPos = position;
				var baseName = text;

				switch (e.CompletionType)
				{
					case CodeCompletionType.CloseElement:
					case CodeCompletionType.InstanceMember:
					case CodeCompletionType.StaticElement:
					case CodeCompletionType.Auto:
						{
							// Close-tag case: when the caret sits one column past the open tag's
							// close-tag token and the element has no end-element node, the only
							// item is "|</" plus the name, e.g. "|</Grid>" for a Grid node.
							if (e.CompletionType == CodeCompletionType.CloseElement)
							{
								var att = node.FindAttribute(XmlLexerToken.CloseTag.ToString());
								if (att != null)
								{
									Point p = new Point(att.Position.X + 1, att.Position.Y);
									if (p.Equals(position))
									{
										var closeTag = node.FindNode((int)XmlNodeType.EndElement);
										if (closeTag == null)
										{
											var list = new XAMLListMembers();
											IListMember lm = list.AddListMember();
											lm.Name = "|</" + node.Name + ">";
											list.Add(lm);

											list.SelIndex = 0;
											list.UseHtmlFormatting = false;
											e.Provider = list;
											e.SelIndex = 0;
											e.StartPosition = position;
											return;
										}
									}
								}
							}

							// If the caret is on whitespace or a delimiter right after a
							// non-whitespace character, step back one so the word ending at the
							// caret is found; e.g. in "<Grid Wi " with the caret at 8, cWordPos
							// becomes 7.
							int cWordPos = position.X;

							// check if it's white space
							// then find previous/next non-white space pos
							if (cWordPos > 0 && cWordPos < text.Length)
							{
								if (StringUtils.IsWhitespace(text[cWordPos]) || IsDelimiter(text[cWordPos]))
								{
									if (!StringUtils.IsWhitespace(text[cWordPos - 1]))
										cWordPos--;
								}
							}

							// True when the character before cWordPos (the one at cWordPos when it
							// is 0) is not a delimiter, meaning the caret touches a word.
							bool checkWord = cWordPos == 0 && cWordPos < text.Length ?
								!IsDelimiter(text[cWordPos]) :
								cWordPos > 0 && cWordPos <= text.Length ? !IsDelimiter(text[cWordPos - 1]) : false;

							bool bracketsAdded = true;
							ISyntaxNode openTagNode = FindOpenTagNode(node);
							int wordEnd = 0;
							if (checkWord)
							{
								// The replaced span becomes the whole word; e.g. for "Width" at
								// columns 6–10, startPos.X is 6, endPos.X is 11 and baseName is
								// "Width".
								if (GetWord(text, cWordPos, out var left, out wordEnd))
								{
									startPos.X = left;
									endPos = new Point(wordEnd + 1, position.Y);
									baseName = baseName.Substring(left, wordEnd - left + 1);
								}
							}

							string paramName = string.Empty;
							var paramPos = Point.Empty;
							// Fills paramName and paramPos only when the caret is inside an
							// attribute's value.
							var insideParam = IsInsideParamValue(position, ref paramName, ref paramPos);
							bool isQualified = e.KeyChar == '.' || e.KeyChar == ':';

							// It is a binding when the text after the attribute position, once
							// trimmed, starts with '{'.
							var isBinding = insideParam ?
								text.Substring(paramPos.X + 1).Trim().StartsWith("{") : false;

							if (isBinding)
							{
								// Moves the replacement start just past the first '{' after the
								// attribute, so the brace stays in the text.
								var pos = text.IndexOf('{', paramPos.X + 1);
								if (pos >= 0 && pos < startPos.X)
									startPos.X = pos + 1;
							}

							// NeedCodeCompletion may rewrite baseName, bracketsAdded and
							// isQualified, so it must run before the list is chosen. Outside a
							// binding, being inside an attribute value is enough on its own.
							if (NeedCodeCompletion(openTagNode ?? node, ref baseName, text, cWordPos, checkWord, ref bracketsAdded, ref isQualified, isBinding) ||
								(!isBinding && !string.IsNullOrEmpty(paramName)))
							{
								// Accepted attribute names get ="caret" appended, but only while
								// completing names and not values.
								string equalChar = bracketsAdded && string.IsNullOrEmpty(paramName) ?
									string.Format("=\"{0}\"", SyntaxConsts.DefaultCaretSymbol) : string.Empty;

								if (checkWord && !string.IsNullOrEmpty(equalChar))
								{
									// Scans the delimiters that follow the word; if an '=' is
									// already there, nothing is appended, so a second equals sign
									// is never inserted.
									for (int i = Math.Max(wordEnd + 1, position.X); i < text.Length; i++)
									{
										char ch = text[i];
										if (ch == '=')
											equalChar = string.Empty;

										if (!IsDelimiter(ch))
											break;
									}
								}

								// Runs before filling so prefixes declared since the last request
								// can be resolved.
								UpdateNamespaces();

								if (isBinding)
								{
									e.Provider = FillBindingMembers(node, paramName);
								}
								else if (!string.IsNullOrEmpty(paramName))
								{
									e.Provider = FillMembers(node, paramName);
								}
								else
								{
									e.Provider = FillMembers(e.CompletionType, openTagNode ?? node, bracketsAdded, baseName, isQualified, equalChar);
								}
							}

							// The positions are set even when no provider was assigned above.
							e.StartPosition = startPos;
							e.DisplayPosition = startPos;
							e.EndPosition = endPos;
						}

						break;
				}
			}
		}

		/// <summary>
		/// Loads the information about instance properties of items in <paramref name="types"/> collection.
		/// </summary>
		/// <param name="types">Array of .Net types to add.</param>
		public void AddTypeInfoFromTypes(System.Type[] types)
		{
			// Each type goes through the same loader as AddTypeInfoFromType, in array order.
			foreach (var type in types)
			{
				this.AddTypeInfoFromType(type);
			}
		}

		/// <summary>
		/// Loads the information about instance properties of <paramref name="type"/>.
		/// </summary>
		/// <param name="type">.Net type to add.</param>
		public void AddTypeInfoFromType(System.Type type)
		{
			XAMLTypeLoader.LoadTypeInfoFromType(this.typeInfos, type);
		}

		/// <summary>
		/// Loads the xml file from <paramref name="path"/> containing the .NET Framework types information.
		/// </summary>
		/// <param name="path">File name.</param>
		/// <param name="keepExisting">Keep existing types.</param>
		public void LoadTypesFromXml(string path, bool keepExisting = true)
		{
			// This load passes only typeInfos and bindings; resources and nameSpaces are left
			// alone.
			XAMLTypeLoader.LoadTypesFromXml(this.typeInfos, this.bindings, path, keepExisting);
		}

		/// <summary>
		/// Loads the xml string containing the .NET Framework types information.
		/// </summary>
		/// <param name="xml">Xml string.</param>
		/// <param name="keepExisting">Keep existing types.</param>
		public void LoadTypesFromXmlString(string xml, bool keepExisting = true)
		{
			XAMLTypeLoader.LoadTypesFromXmlString(this.typeInfos, xml, keepExisting);
		}

		/// <summary>
		/// Clears <see cref="CodeCompletionRepository.TypeInfos"/> collection.
		/// </summary>
		public void ClearTypeInfos()
		{
			// Types, resources and the static-property cache are cleared together, so the cache
			// cannot answer for removed types. Bindings and namespaces are kept.
			this.typeInfos.Clear();
			this.resources.Clear();
			this.staticProperties.Clear();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="CodeCompletionRepository"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Images are released only on explicit disposal; the finalizer passes false and
				// skips them.
				Utilities.Dispose(ref this.internalImages);
				Utilities.Dispose(ref this.internalImagesHighDpi);
			}

			base.Dispose(disposing);
		}

		/// <inheritdoc/>
		public void LoadNameSpaceTypesFromAssemby(string fullName)
		{
			var nameSpaceInfo = new NameSpaceInfo();
			// The entry is stored only on a successful load; an entry already stored under
			// fullName is replaced.
			if (XAMLTypeLoader.LoadNameSpaceTypesFromAssemby(nameSpaceInfo, fullName))
			{
				this.nameSpaces[fullName] = nameSpaceInfo;
			}
		}

		/// <summary>
		/// Initializes completion templates.
		/// </summary>
		protected virtual void InitTemplates()
		{
			// build in
			templates.Add("!--");
			templates.Add("![CDATA[");
			templates.Add("#endregion");
			templates.Add("#region");
			templates.Add("?");
		}

		private void UpdateNamespaces()
		{
			// Tries to load each namespace the parser knows but the store lacks. A failed load
			// stores nothing, so it is tried again on the next request.
			if (owner != null && owner is XAMLParser parser)
			{
				var namespaces = parser.Namespaces;
				foreach (string name in namespaces.Values)
				{
					if (!this.nameSpaces.ContainsKey(name))
					{
						var nameSpaceInfo = new NameSpaceInfo();
						if (XAMLTypeLoader.LoadNameSpaceTypesFromAssemby(nameSpaceInfo, name))
						{
							this.nameSpaces.Add(name, nameSpaceInfo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Treats name as a type first: static members, or all members at instance level. Otherwise
		/// it treats name as a prefix and lists that namespace's types plus its static members.
		/// </summary>
		private void FillStaticProperties(XAMLListMembers list, string name, string insertText, bool isInstance)
		{
			var nameInfo = GetTypeByName(name);
			if (nameInfo != null)
			{
				foreach (var member in nameInfo.Members)
				{
					if (member.IsStatic || isInstance)
					{
						CreateListMember(list, member.Name, PropertyIndex, insertText);
					}
				}
			}
			else
			{
				var spaceInfo = GetNamespaceByName(name);
				if (spaceInfo != null && spaceInfo.Elements.Count > 0)
				{
					foreach (var m in spaceInfo.Elements)
					{
						var flag = m is TypeInfo || (m is TypeMemberInfo memberInfo ? memberInfo.IsStatic : false);
						if (flag)
						{
							CreateListMember(
								list, m.Name, m is TypeInfo ? TypeIndex : PropertyIndex, insertText);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same shape as FillStaticProperties, but the filter is IsStaticParam, and a namespace
		/// type is listed only when HasStaticProperty is true for it.
		/// </summary>
		private void FillStaticParams(XAMLListMembers list, string name, string insertText)
		{
			var nameInfo = GetTypeByName(name);
			if (nameInfo != null)
			{
				foreach (var member in nameInfo.Members)
				{
					if (member.IsStaticParam)
					{
						CreateListMember(list, member.Name, PropertyIndex, insertText);
					}
				}
			}
			else
			{
				var spaceInfo = GetNamespaceByName(name);
				if (spaceInfo != null && spaceInfo.Elements.Count > 0)
				{
					foreach (var m in spaceInfo.Elements)
					{
						var flag = m is TypeInfo ?
							HasStaticProperty(m.Name) : m is TypeMemberInfo ? ((TypeMemberInfo)m).IsStaticParam : false;

						if (flag)
						{
							CreateListMember(
								list, m.Name, m is TypeInfo ? TypeIndex : PropertyIndex, insertText);
						}
					}
				}
			}
		}

		/// <summary>
		/// E.g. Values "Left,,Right" yields the items Left and Right.
		/// </summary>
		private void FillParamValues(XAMLListMembers list, TypeMemberInfo member)
		{
			if (member != null && !string.IsNullOrEmpty(member.Values))
			{
				string[] items = member.Values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string item in items)
				{
					CreateListMember(list, item, EnumIndex, string.Empty);
				}
			}
		}

		private void FillParams(XAMLListMembers list, TypeInfo typeInfo, string insertText)
		{
			if (typeInfo != null)
			{
				foreach (var member in typeInfo.Members)
				{
					if (member.IsInstanceParam)
					{
						CreateListMember(list, member.Name, PropertyIndex, insertText);
					}
				}
			}
		}

		/// <summary>
		/// Each call uses a new list, so DoClosePopup is attached once per list.
		/// </summary>
		private void FillTemplates(XAMLListMembers list)
		{
			foreach (string t in templates)
			{
				IListMember lm = new XAMLListMember(list, false) { Name = t, ImageIndex = TemplateIndex, InsertText = string.Empty };
				list.Add(lm);
			}

			list.ClosePopup += DoClosePopup;
		}

		/// <summary>
		/// On acceptance a snippet becomes its text plus caret plus suffix, e.g. "!--" becomes
		/// "!--", caret, "--&gt;".
		/// </summary>
		private void DoClosePopup(object sender, ClosingEventArgs e)
		{
			if (e.Accepted)
			{
				var text = e.Text;
				if (IsTemplate(ref text, out string result))
				{
					e.Text = text + SyntaxConsts.DefaultCaretSymbol + result;
				}
			}
		}

		/// <summary>
		/// The result only reflects membership in templates. Region snippets are wrapped in a
		/// comment: "#region" becomes "!--#region" with the suffix "--&gt;".
		/// </summary>
		private bool IsTemplate(ref string text, out string suffix)
		{
			suffix = string.Empty;
			bool result = templates.Contains(text);
			switch (text)
			{
				case "!--":
					suffix = "-->";
					break;
				case "![CDATA[":
					suffix = "]]>";
					break;
				case "#region":
				case "#endregion":
					text = "!--" + text;
					suffix = "-->";
					break;
				case "?":
					suffix = "?>";
					break;
			}

			return result;
		}

		/// <summary>
		/// Adds every known type, then the resources whose ParentName lists localName, then the
		/// prefix of each loaded namespace the parser maps.
		/// </summary>
		private void FillTypes(XAMLListMembers list, string localName)
		{
			foreach (var item in this.typeInfos.Values)
			{
				CreateListMember(list, item.Name, TypeIndex, string.Empty);
			}

			foreach (var item in this.resources.Values)
			{
				if (!string.IsNullOrEmpty(item.ParentName))
				{
					var parentToks = item.ParentName.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string parentName in parentToks)
					{
						if (string.Compare(parentName, localName) == 0)
						{
							CreateListMember(list, item.Name, TypeIndex, string.Empty);
						}
					}
				}
			}

			if (owner != null && owner is XAMLParser parser)
			{
				var namespaces = parser.Namespaces;
				foreach (string fullName in this.nameSpaces.Keys)
				{
					// Reverse lookup takes the first prefix whose value equals fullName; when
					// there is none the key is null and the entry is skipped.
					string key = namespaces.FirstOrDefault(x => x.Value == fullName).Key;
					if (!string.IsNullOrEmpty(key))
					{
						CreateListMember(list, key, NamespaceIndex, string.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Offers qualifiers for static attributes: types that have static params and the mapped
		/// namespace prefixes, all with the namespace icon.
		/// </summary>
		private void FillParamBases(XAMLListMembers list)
		{
			foreach (string item in this.typeInfos.Keys)
			{
				if (HasStaticProperty(item))
					CreateListMember(list, item, NamespaceIndex, string.Empty);
			}

			if (owner != null && owner is XAMLParser parser)
			{
				var namespaces = parser.Namespaces;
				foreach (string fullName in this.nameSpaces.Keys)
				{
					string key = namespaces.FirstOrDefault(x => x.Value == fullName).Key;
					if (!string.IsNullOrEmpty(key))
					{
						CreateListMember(list, key, NamespaceIndex, string.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Drops every "Extension" from names ending in it, e.g. "StaticResourceExtension" shows as
		/// "StaticResource" and inserts "StaticResource" plus insertText.
		/// </summary>
		private void CreateListMember(XAMLListMembers list, string name, int imageIndex, string insertText)
		{
			var s = (name.EndsWith("Extension")) ? name.Replace("Extension", string.Empty) : name;
			list.Add(new XAMLListMember(list, false)
			{
				Name = s,
				ImageIndex = imageIndex,
				InsertText = s + insertText
			});
		}

		/// <summary>
		/// True when a source is given and either no target type is given or both names resolve and
		/// the target is assignable from the source; names that do not resolve give false.
		/// </summary>
		private bool CheckBindingType(string bindingSource, string typeName)
		{
			// check binding source
			if (!string.IsNullOrEmpty(bindingSource))
			{
				if (!string.IsNullOrEmpty(typeName))
				{
					var type = Type.GetType(typeName);
					var source = Type.GetType(bindingSource);

					if (type != null && source != null)
						return type.IsAssignableFrom(source);
				}
				else
					return true;
			}

			return false;
		}

		/// <summary>
		/// Unknown names return false without being cached; known types are scanned once and the
		/// result is stored under the type's Name.
		/// </summary>
		private bool HasStaticProperty(string name)
		{
			bool result = false;

			if (this.staticProperties.TryGetValue(name, out result))
				return result;

			if (this.typeInfos.TryGetValue(name, out var typeInfo))
			{
				foreach (var member in typeInfo.Members)
				{
					if (member.IsStaticParam)
					{
						result = true;
						break;
					}
				}

				this.staticProperties.Add(typeInfo.Name, result);

				return result;
			}

			return false;
		}

		/// <summary>
		/// Lookup order is typeInfos, then resources, then a prefixed name such as "local:Foo":
		/// "local" resolves to a namespace and "Foo" is matched by exact name. A match that is not
		/// a TypeInfo yields null, and so does a name without a prefix.
		/// </summary>
		private TypeInfo GetTypeByName(string name)
		{
			TypeInfo result = null;

			if (this.typeInfos.TryGetValue(name, out result))
				return result;

			if (this.resources.TryGetValue(name, out result))
				return result;

			var nspaceName = CheckNamespaceName(name);
			if (!string.IsNullOrEmpty(nspaceName))
			{
				var tname = name.Length > nspaceName.Length ? name.Substring(nspaceName.Length + 1) : string.Empty;
				var spaceInfo = GetNamespaceByName(nspaceName);
				if (spaceInfo != null && !string.IsNullOrEmpty(tname))
				{
					foreach (var el in spaceInfo.Elements)
					{
						if (string.Compare(el.Name, tname) == 0)
						{
							return el as TypeInfo;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Prefix to full name through the parser, then full name to stored info; null if there is
		/// no XAMLParser or either step misses.
		/// </summary>
		private NameSpaceInfo GetNamespaceByName(string name)
		{
			NameSpaceInfo nameSpaceInfo = null;

			// check namespaces
			if (owner != null && owner is XAMLParser parser)
			{
				var namespaces = parser.Namespaces;
				if (namespaces.TryGetValue(name, out var nspaceName))
				{
					nameSpaces.TryGetValue(nspaceName, out nameSpaceInfo);
				}
			}

			return nameSpaceInfo;
		}

		/// <summary>
		/// First member whose name matches paramName case-sensitively, or null.
		/// </summary>
		private TypeMemberInfo FindParam(TypeInfo typeInfo, string paramName)
		{
			foreach (var member in typeInfo.Members)
			{
				if (string.Compare(member.Name, paramName) == 0)
				{
					return member;
				}
			}

			return null;
		}

		/// <summary>
		/// Looks up the attribute's TypeName on the element's type. A binding is offered when its
		/// type list contains that name, when its only type is System.Object, or when the TypeName
		/// is empty. Accepting an item inserts caret plus "}".
		/// </summary>
		private IListMembers FillBindingMembers(ISyntaxNode node, string paramName)
		{
			var list = new XAMLListMembers();
			var typeInfo = GetTypeByName(node.Name);
			var typeName = string.Empty;

			if (typeInfo != null)
			{
				var param = FindParam(typeInfo, paramName);
				typeName = param?.TypeName;

				if (param != null)
				{
					IList<string> types;

					foreach (var item in this.bindings.Keys)
					{
						if (this.bindings.TryGetValue(item, out types))
						{
							if (string.IsNullOrEmpty(typeName) ||
								types.Contains(typeName) ||
								(types.Count == 1 && string.Compare(types[0], "System.Object") == 0))
							{
								var name = CheckNamespaceName(item);
								CreateListMember(list, name, NamespaceIndex, SyntaxConsts.DefaultCaretSymbol.ToString() + "}");
							}
						}
					}
				}
			}

			list.Images = DisplayScaledImages.Images;

			return list;
		}

		/// <summary>
		/// For "a:b" it returns "a", or "key:a" when the parser has a prefix key whose value is
		/// "b". Names without ':' are returned unchanged.
		/// </summary>
		private string CheckNamespaceName(string typeName)
		{
			var text = typeName;
			var pos = text.IndexOf(':');
			if (pos >= 0)
			{
				string prefix = text.Substring(0, pos), nspaseName = text.Substring(pos + 1);
				text = prefix;

				// check namespaces
				if (owner != null && owner is XAMLParser parser)
				{
					var namespaces = parser.Namespaces;
					var key = namespaces.FirstOrDefault(x => x.Value == nspaseName).Key;

					if (!string.IsNullOrEmpty(key))
					{
						text = string.Format("{0}:{1}", key, prefix);
					}
				}
			}

			return text;
		}

		/// <summary>
		/// Value list for an attribute: the enum-style Values of the matching member, or an empty
		/// list.
		/// </summary>
		private IListMembers FillMembers(ISyntaxNode node, string paramName)
		{
			var list = new XAMLListMembers();
			var typeInfo = GetTypeByName(node.Name);

			if (typeInfo != null)
			{
				var param = FindParam(typeInfo, paramName);
				FillParamValues(list, param);
			}

			list.Images = DisplayScaledImages.Images;

			return list;
		}

		private IListMembers FillMembers(CodeCompletionType completionType,
			ISyntaxNode node, bool completeParams, string baseName, bool isQualified, string insertText)
		{
			// stopName is the parent's text after its last '.', e.g. "RowDefinitions" for
			// "Grid.RowDefinitions". isInstanceLevel holds when the parent's name equals the part
			// of the node's name before the first '.', e.g. parent "Grid" with node "Grid.Row".
			string stopName = string.Empty;
			bool isInstanceLevel = false;
			var n1 = node.Parent;
			if (n1 != null)
			{
				int pos = n1.Name.LastIndexOf(".");
				if (pos >= 0)
					stopName = n1.Name.Substring(pos + 1);

				var a = node.Name.Split(new char[] { '.' }).First();
				isInstanceLevel = string.Compare(n1.Name, a) == 0;
			}

			var list = new XAMLListMembers();
			// A value node completes against its owning element; any other non-element kind
			// switches to element-name completion.
			switch (node.NodeType)
			{
				case (int)XmlNodeType.Element:
					break;
				case (int)XmlNodeType.AttributeValue:
					node = node.Parent;
					break;
				default:
					completeParams = false;
					break;
			}

			// Four outcomes: static params after a qualifier, instance attributes plus qualifiers,
			// qualified static members, or snippets plus types.
			if (completeParams)
			{
				if (isQualified && !string.IsNullOrEmpty(baseName))
				{
					FillStaticParams(list, baseName, insertText);
				}
				else
				{
					var typeInfo = GetTypeByName(node.Name);

					FillParams(list, typeInfo, insertText);
					FillParamBases(list);
				}
			}
			else
			{
				if (isQualified && !string.IsNullOrEmpty(baseName))
				{
					FillStaticProperties(list, baseName, insertText, isInstanceLevel);
				}
				else
				{
					FillTemplates(list);
					FillTypes(list, stopName);
				}
			}

			list.Images = DisplayScaledImages.Images;

			return list;
		}

		/// <summary>
		/// Walks up to the nearest element node; returns null if there is none.
		/// </summary>
		private ISyntaxNode FindOpenTagNode(ISyntaxNode node)
		{
			var curNode = node;

			while (curNode != null)
			{
				if (curNode.NodeType == (int)XmlNodeType.Element)
					break;

				curNode = curNode.Parent;
			}

			return curNode;
		}

		/// <summary>
		/// Decides whether to show a list. completeParams chooses attribute names (true) or element
		/// names (false), and isQualified marks completion after '.' or ':'.
		/// </summary>
		private bool NeedCodeCompletion(ISyntaxNode node, ref string word, string text, int x, bool incomplete,
			ref bool completeParams, ref bool isQualified, bool isBinding)
		{
			bool result = false;
			string line = text.Substring(0, x);

			int ch;
			int index = 0;

			// The caret is on the element name itself: attribute names are offered only when the
			// word is complete.
			if (string.Compare(word, node.Name) == 0)
			{
				completeParams = !incomplete;
				return true;
			}

			// index marks the last '>' before the caret and bounds the backward scan, so text in
			// earlier tags is ignored.
			if (line.Contains('>'))
			{
				index = line.LastIndexOf('>');
				line = line.Substring(index);
			}

			// Right after typing '"' or '=' outside a binding, no list is shown.
			if (!isBinding && !incomplete)
			{
				// typed "\""
				if (line.EndsWith("\"") || line.EndsWith("="))
					return false;
			}

			// Scans backward from the caret: '<' gives element names; '.' or ':' gives a qualified
			// list whose word before it becomes the base; '"' or '{' gives attributes; '=' gives
			// nothing; whitespace gives attributes unless in a binding.
			x = Math.Min(x, text.Length - 1);
			while (x >= Math.Max(node.Range.StartPoint.X, index))
			{
				ch = text[x];
				switch (ch)
				{
					case '<':
						completeParams = false;
						return true;
					case '.':
					case ':':
						{
							// A qualifier after the element name's end is an attached attribute,
							// e.g. Grid.Row inside a tag. One within the name, e.g.
							// "Grid.RowDefinitions", completes element members.
							int endPos = StringUtils.GetNodeNameEndPosition(node.Name, node.Position.X, text);
							completeParams = x > endPos;
							isQualified = true;
							if (GetWord(text, x - 1, out int left, out int right))
							{
								word = text.Substring(left, right - left + 1);
							}

							return true;
						}
					case '"':
					case '{':
						completeParams = true;
						return true;
					case '=':
						return false;
					default:
						if (StringUtils.IsWhitespace((char)ch))
						{
							completeParams = true;
							return !isBinding;
						}
						else
							x--;
						break;
				}
			}

			// Reached when the scan passes its lower bound without a deciding character.
			return result;
		}

		private ImageList LoadImageListFromStrip(string resourceName)
		{
			// Image strips are embedded resources under the assembly's Images folder.
			return ImageListHelper.LoadImageListFromStrip(typeof(XAMLRepository), "Veldevik.Syntax.Parsers.XAML.Images." + resourceName);
		}

		private bool GetWord(string s, int pos, out int left, out int right)
		{
			return StringUtils.GetWord(s, pos, out left, out right, owner?.Delimiters);
		}

		private bool IsDelimiter(char ch)
		{
			return StringUtils.IsDelimiter(ch, owner?.Delimiters);
		}

		/// <summary>
		/// Asks the parser for the node at the caret. For an attribute node, the caret counts as
		/// inside when it is after the attribute start and either before its end column or on an
		/// earlier line. paramName is set only when inside.
		/// </summary>
		private bool IsInsideParamValue(Point position, ref string paramName, ref Point paramPos)
		{
			var result = false;
			var node = owner.GetNodeAt(position);

			if (node.NodeType == (int)XmlNodeType.Attribute)
			{
				var param = node.FindAttribute(XmlNodeType.Attribute.ToString());
				if (param != null)
				{
					result = position.X > param.Position.X &&
						(position.X < param.Range.EndPoint.X || position.Y < param.Range.EndPoint.Y);

					paramPos = param.Position;
				}
			}

			paramName = result ? node.Name : string.Empty;

			return result;
		}
	}
}
