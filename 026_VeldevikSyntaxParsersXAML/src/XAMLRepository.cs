/*
 * Supplies XAML code completion for an editor by deciding, from the caret position, the line text
 * and the syntax node under the caret, which list of suggestions to show. The constructor fills
 * shared dictionaries of types, resources, namespaces and binding data through XAMLTypeLoader.
 * CodeCompletion classifies the caret context with NeedCodeCompletion, IsInsideParamValue and
 * IsPosInsideParams, and then hands off to one of the FillMembers or FillBindingMembers builders.
 * Those builders resolve names through GetTypeByName and GetNamespaceByName, which read the
 * prefix-to-URI map of the owning XAMLParser. UpdateNamespaces runs before any list is built, so
 * namespaces declared in the document are loaded first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.XAML
{
    /// <summary>
    /// Represents a XAML repository.
    /// </summary>
    public class XAMLRepository : CodeCompletion.CodeCompletionRepository, IXAMLRepository
    {
        /// <summary>
        /// Image indexes given to each list member as ImageIndex, selecting its icon from the
        /// images loaded by LoadImages.
        /// </summary>
        private const int NamespaceIndex = 2;
        private const int EnumIndex = 6;
        private const int EventIndex = 7;
        private const int TypeIndex = 8;
        private const int PropertyIndex = 11;
        private const int TemplateIndex = 44;

        /// <summary>
        /// The parser that owns this repository. It supplies the delimiter set and GetNodeAt. When
        /// it is a XAMLParser, it also supplies the Namespaces map from document prefix to
        /// namespace full name.
        /// </summary>
        private readonly ISyntaxParser owner;
        private IDisposable? internalImages;
        private IDisposable? internalImagesHighDpi;
        /// <summary>
        /// Filled by InitTemplates, listed by FillTemplates and matched by IsTemplate when an
        /// accepted popup closes.
        /// </summary>
        private IList<string> templates = new List<string>();
        /// <summary>
        /// Cache for HasStaticProperty: type name mapped to whether any member of that type has
        /// IsStaticParam set. It is cleared together with typeInfos because its flags are derived
        /// from them.
        /// </summary>
        private IDictionary<string, bool> staticProperties = new Dictionary<string, bool>();
        /// <summary>
        /// Searched by GetTypeByName after typeInfos. FillTypes lists an entry only when its
        /// comma-separated ParentName contains the current parent's local name.
        /// </summary>
        private IDictionary<string, TypeInfo> resources = new Dictionary<string, TypeInfo>();
        /// <summary>
        /// Keyed by namespace full name, which is a value in the parser's prefix map and not the
        /// prefix itself.
        /// </summary>
        private IDictionary<string, NameSpaceInfo> nameSpaces = new Dictionary<string, NameSpaceInfo>();
        private IDictionary<string, TypeInfo> typeInfos = new Dictionary<string, TypeInfo>();
        /// <summary>
        /// Binding name mapped to the type names it applies to. FillBindingMembers offers a binding
        /// name when the attribute's type is in its list, or when the list is only "System.Object".
        /// </summary>
        private IDictionary<string, IList<string>> bindings = new Dictionary<string, IList<string>>();
        /// <summary>
        /// Binding name mapped to the member names offered once that binding name has been typed.
        /// </summary>
        private IDictionary<string, IList<string>> bindingTypes = new Dictionary<string, IList<string>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XAMLRepository"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="syntaxTree">The syntax tree.</param>
        /// <param name="useMaui">.NET MAUI.</param>
        public XAMLRepository(ISyntaxParser owner, ISyntaxTree syntaxTree, bool useMaui)
            : base(true, syntaxTree)
        {
            this.owner = owner;
            // LoadImages and InitTemplates are virtual and called from the constructor, so an
            // override runs before any derived constructor body.
            LoadImages();
            // Fills the five dictionaries with the built-in type data, passing the useMaui flag
            // through to the loader.
            XAMLTypeLoader.LoadTypesFromXml(useMaui, typeInfos, bindings, bindingTypes, resources, nameSpaces);
            InitTemplates();
        }

        /// <summary>
        /// The finalizer path passes false so that only unmanaged cleanup in the base Dispose runs.
        /// </summary>
        ~XAMLRepository() => Dispose(false);

        /// <inheritdoc/>
        public override IDisposable? Images => internalImages;

        /// <inheritdoc/>
        public override IDisposable? ImagesHighDpi => internalImagesHighDpi;

        /// <inheritdoc cref="ICodeCompletionRepository.CodeCompletion(Point, CodeCompletionArgs, ISyntaxNode?, string, ref string)"/>
        public void CodeCompletion(Point position, CodeCompletionArgs e, ISyntaxNode? node, string text, ref string name)
        {
            // A completion type of None leaves the arguments untouched and shows no list.
            if (e.CompletionType != CodeCompletionType.None)
            {
                // end stays at (-1,-1) unless a partial word is found under the caret, in which
                // case it points one column past the word's last character.
                var end = new Point(-1, -1);
                var begin = position;
                string tagText = text;
                // Only these four completion types are handled; any other type returns without
                // setting a provider or positions.
                if (e.CompletionType == CodeCompletionType.Delimiters || e.CompletionType == CodeCompletionType.DelimChar ||
                    e.CompletionType == CodeCompletionType.DelimCharForward || e.CompletionType == CodeCompletionType.ActiveParamCompletion)
                {
                    ISyntaxAttribute attr;
                    // When the caret sits one column after the node's Ltg attribute and the node
                    // has no close tag yet, a one-entry list offering the close tag is returned at
                    // once. For a node named Grid the entry is "|</Grid>".
                    if (e.CompletionType == CodeCompletionType.DelimChar)
                    {
                        attr = node!.FindAttribute(XmlLexerToken.Ltg.ToString());
                        if (attr != null && new Point(attr.Position.X + 1, attr.Position.Y).Equals(position) && node.FindNode((int)XmlNodeType.CloseTag) == null)
                        {
                            var closeTagMembers = new XAMLListMembers();
                            var item = closeTagMembers.AddListMember();
                            item.Name = $"|</{node.Name}>";
                            closeTagMembers.SelIndex = 0;
                            closeTagMembers.UseHtmlFormatting = false;
                            e.Provider = closeTagMembers;
                            e.SelIndex = 0;
                            e.StartPosition = position;
                            return;
                        }
                    }

                    // cp is a column in the line text. If the caret rests on whitespace or a
                    // delimiter that follows a word character other than '}', cp moves back one so
                    // the word just typed sits under it. For "<Grid Wi>" with the caret at 8 on
                    // '>', cp becomes 7, the 'i'.
                    var cp = position.X;
                    if (cp > 0 && cp < text.Length && (StringUtils.IsWhitespace(text[cp]) || IsDelimiter(text[cp])))
                    {
                        if (!StringUtils.IsWhitespace(text[cp - 1]) && text[cp - 1] != '}')
                            cp--;
                    }

                    // incomplete means a word character lies under cp. When cp equals the text
                    // length, the last character is checked instead.
                    var incomplete = cp >= 0 && cp < text.Length ?
                        !IsDelimiter(text[cp]) :
                        (cp > 0 && cp <= text.Length ? !IsDelimiter(text[cp - 1]) : false);
                    var completeParams = true;

                    // The nearest OpenTag node at or above the node, used in place of the node
                    // when it exists.
                    var inlineParseTree = FindOpenTagNode(node!);
                    int rightPos = 0;
                    // For a partial word, the replacement range and tagText shrink to that word
                    // alone. With "<Grid Wid" and cp 9, GetWord gives left 6 and right 8, so
                    // begin.X is 6, end.X is 9 and tagText is "Wid".
                    if (incomplete && GetWord(text, cp, out int left, out rightPos))
                    {
                        begin.X = left;
                        end = new Point(rightPos + 1, position.Y);
                        tagText = tagText.Substring(left, rightPos - left + 1);
                    }

                    var paramName = string.Empty;
                    var nodeAt = owner.GetNodeAt(position);
                    // Reports whether the caret lies inside an attribute value, and if so returns
                    // that attribute's name and the range of its value.
                    var isInsideParamValue = IsInsideParamValue(nodeAt, position, out paramName, out var paramRange);
                    var isBinding = false;

                    var bindingStart = -1;
                    if (isInsideParamValue)
                    {
                        // A value whose first non-blank character is '{' is treated as a
                        // markup-extension binding.
                        var valueText = text.Substring(paramRange!.StartPoint.X + 1).Trim();
                        isBinding = (paramRange.StartPoint.X + 1) < text.Length && valueText.Trim().StartsWith("{");

                        if (isBinding)
                        {
                            // bindingStart is the first '{' after the value start and bindingEnd
                            // is the first '}' after it. A caret past a closing brace that lies
                            // within the value range is no longer treated as being in the binding.
                            bindingStart = text.IndexOf('{', paramRange.StartPoint.X + 1);
                            var bindingEnd = bindingStart > 0 ? text.IndexOf('}', bindingStart + 1) : -1;

                            if (bindingEnd > 0 && (bindingEnd <= paramRange.EndPoint.X && (position.X > bindingEnd)))
                                isBinding = false;
                        }
                    }

                    // A '.' or ':' keystroke starts as a qualified request; NeedCodeCompletion may
                    // still change this.
                    var isQualified = e.KeyChar is '.' or ':';
                    // NeedCodeCompletion can rewrite tagText, completeParams and isQualified, and
                    // moves cp back to the character that decided the case; appendEqual below
                    // reads that moved cp. A non-binding attribute value always gets a list, so
                    // that its allowed values can be offered.
                    if (NeedCodeCompletion(inlineParseTree ?? node!, ref tagText, text, ref cp, position.Y, incomplete, ref completeParams, ref isQualified, isBinding) ||
                        (isBinding == false && !string.IsNullOrEmpty(paramName)))
                    {
                        // Attribute completion is dropped when the caret is not within the
                        // element's parameter area.
                        if (completeParams && !IsPosInsideParams(nodeAt, position))
                            completeParams = false;

                        // appendEqual chooses whether element names get a leading "<". For a
                        // Delimiters request it requires a character under cp other than '<' or
                        // '.', and no attribute completion. For other requests it is true when the
                        // trimmed line does not begin with '<', or when the word is complete and
                        // cp rests on a character other than '<' or '.'.
                        var appendEqual = e.CompletionType != CodeCompletionType.Delimiters ?
                            (!text.Trim().StartsWith("<") || (!incomplete && !(cp < 0 || cp >= text.Length || text[cp] == '<' || text[cp] == '.'))) :
                            (cp >= 0 && cp < text.Length && text[cp] != '<' && text[cp] != '.' && !completeParams);
                        // Attribute names are inserted followed by ="caret". Element names get "<"
                        // instead, which CreateListMember places before the name rather than after
                        // it.
                        var insertText = completeParams && string.IsNullOrEmpty(paramName) ? string.Format("=\"{0}\"", SyntaxConsts.DefaultCaretSymbol) : string.Empty;
                        if (!completeParams && appendEqual)
                            insertText = "<";

                        // When a partial attribute name is being replaced, the characters after it
                        // are scanned. An '=' met before any other non-delimiter character means
                        // the value is already written, so nothing is appended.
                        if (incomplete && !string.IsNullOrEmpty(insertText))
                        {
                            for (int i = Math.Max(rightPos + 1, position.X); i < text.Length; i++)
                            {
                                var ch = text[i];
                                if (ch == '=')
                                    insertText = string.Empty;
                                if (!IsDelimiter(ch))
                                    break;
                            }
                        }

                        // Loads any namespace newly declared in the document before the fill
                        // methods read nameSpaces.
                        UpdateNamespaces();

                        if (isBinding)
                        {
                            // With nothing typed after the brace, the replacement starts just
                            // after the '{'.
                            if (bindingStart > 0 && bindingStart < begin.X && string.IsNullOrWhiteSpace(tagText))
                                begin.X = bindingStart + 1;

                            // Scans forward from the caret over non-alphanumeric characters.
                            // Finding '}' means the brace is already closed. Finding '=' means
                            // both the brace and the equal sign are already present. Any other
                            // non-whitespace character stops the scan with both flags still set.
                            var needInsertClosingBrace = true;
                            var needInsertEqualSign = true;
                            var i = position.X;
                            if (i >= 0 && i < text.Length)
                            {
                                while (i < text.Length && !char.IsLetterOrDigit(text[i]))
                                {
                                    var ch = text[i];
                                    if (ch == '}')
                                    {
                                        needInsertClosingBrace = false;
                                        break;
                                    }

                                    if (ch == '=')
                                    {
                                        needInsertClosingBrace = false;
                                        needInsertEqualSign = false;
                                        break;
                                    }

                                    if (!StringUtils.IsWhitespace(ch))
                                        break;

                                    i++;
                                }
                            }

                            // tagText serves as the binding name. When it is empty, binding names
                            // are listed; otherwise that binding's members are listed.
                            e.Provider = FillBindingMembers(node!, paramName, tagText, needInsertClosingBrace, needInsertEqualSign);
                        }
                        else if (!string.IsNullOrEmpty(paramName))
                        {
                            // Inside a plain attribute value, the attribute's enumerated values
                            // are listed.
                            e.Provider = FillMembers(node!, paramName);
                        }
                        else
                        {
                            // Element, attribute, template or static-member names, chosen from the
                            // flags worked out above.
                            e.Provider = FillMembers(e.CompletionType, inlineParseTree ?? node!, completeParams, tagText, isQualified, insertText);
                        }
                    }

                    // The positions are set even when no provider was chosen.
                    e.StartPosition = begin;
                    e.DisplayPosition = begin;
                    e.EndPosition = end;

                    // For a partial attribute name, the word typed so far is returned through
                    // name.
                    if (completeParams && incomplete)
                        name = tagText;
                }
            }
        }

        /// <summary>
        /// Adds the type info from associated assembly for type.
        /// </summary>
        /// <param name="types">The types.</param>
        public void AddTypeInfoFromTypes(Type[] types)
        {
            // Each type is added in order through AddTypeInfoFromType.
            foreach (var type in types)
                AddTypeInfoFromType(type);
        }

        /// <summary>
        /// Adds the type information from type.
        /// </summary>
        /// <param name="type">The type.</param>
        public void AddTypeInfoFromType(Type type)
        {
            XAMLTypeLoader.LoadTypeInfoFromType(typeInfos, type);
        }

        /// <summary>
        /// Loads code completion types from XML.
        /// </summary>
        /// <param name="path">The file path to an XML.</param>
        /// <param name="keepExisting">Specifies whether the code completion repository should keep existing types.</param>
        public void LoadTypesFromXml(string path, bool keepExisting = true)
        {
            // Unlike the string overload, loading from a file also fills the bindings and
            // bindingTypes dictionaries.
            XAMLTypeLoader.LoadTypesFromXml(typeInfos, bindings, bindingTypes, path, keepExisting);
        }

        /// <summary>
        /// Loads code completion types from XML string.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        /// <param name="keepExisting">Specifies whether the code completion repository should keep existing types.</param>
        public void LoadTypesFromXmlString(string xml, bool keepExisting = true)
        {
            XAMLTypeLoader.LoadTypesFromXmlString(typeInfos, xml, keepExisting);
        }

        /// <summary>
        /// Removes all type information from the repository.
        /// </summary>
        public void ClearTypeInfos()
        {
            // Namespaces, bindings and templates are kept. The staticProperties cache is cleared
            // because its flags are derived from the type infos.
            typeInfos.Clear();
            resources.Clear();
            staticProperties.Clear();
        }

        /// <inheritdoc cref="IDisposable.Dispose()"/>
        protected override void Dispose(bool disposing)
        {
            // Adds nothing beyond the base implementation.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the name space types from assemby.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        public void LoadNameSpaceTypesFromAssemby(string fullName)
        {
            var info = new NameSpaceInfo();
            // Only a successful load is stored; an entry already stored under the same full name
            // is replaced.
            if (XAMLTypeLoader.LoadNameSpaceTypesFromAssemby(info, fullName))
                nameSpaces[fullName] = info;
        }

        /// <summary>
        /// Inits the code templates.
        /// </summary>
        protected virtual void InitTemplates()
        {
            // Each entry here has a matching case in IsTemplate that supplies its closing text.
            templates.Add("!--");
            templates.Add("![CDATA[");
            templates.Add("#endregion");
            templates.Add("#region");
            templates.Add("?");
        }

        /// <inheritdoc/>
        protected override void LoadImages()
        {
            // Without a loader function, both image fields stay null.
            if (LoadImagesFunc == null)
                return;
            var assembly = typeof(XAMLRepository).Assembly;
            // The resource names are built from a fixed prefix plus ImagesResourceNameSuffix.
            internalImages = LoadImagesFunc(assembly, "Veldevik.Syntax.Parsers.Xaml.Images.DotNetImagesAlpha" + ImagesResourceNameSuffix + ".png");
            internalImagesHighDpi = LoadImagesFunc(assembly, "Veldevik.Syntax.Parsers.Xaml.Images.DotNetImagesAlphaHighDpi" + ImagesResourceNameSuffix + ".png");
        }

        /// <summary>
        /// Only URIs not yet present are loaded. A failed load stores nothing, so that URI is tried
        /// again on the next completion.
        /// </summary>
        private void UpdateNamespaces()
        {
            if (owner != null && owner is XAMLParser parser)
            {
                var names = parser.Namespaces;
                foreach (var uri in names.Values)
                {
                    if (!nameSpaces.ContainsKey(uri))
                    {
                        var info = new NameSpaceInfo();
                        if (XAMLTypeLoader.LoadNameSpaceTypesFromAssemby(info, uri))
                            nameSpaces.Add(uri, info);
                    }
                }
            }
        }

        /// <summary>
        /// If the name is a type, lists its static members, or every member when isInstance is
        /// true. Otherwise the name is treated as a document prefix, and the types and static
        /// members of that namespace are listed.
        /// </summary>
        private void FillStaticProperties(XAMLListMembers list, string name, string insertText, bool isInstance)
        {
            var info = GetTypeByName(name);
            if (info != null)
            {
                foreach (var member in info.Members)
                {
                    if (member.IsStatic || isInstance)
                        CreateListMember(list, member.Name, PropertyIndex, insertText);
                }
            }
            else
            {
                var ns = GetNamespaceByName(name);
                if (ns != null && ns.Elements.Count > 0)
                {
                    foreach (var baseMember in ns.Elements)
                    {
                        if (baseMember is TypeInfo || (baseMember is TypeMemberInfo baseMemberInfo && baseMemberInfo.IsStatic))
                            CreateListMember(list, baseMember.Name, baseMember is TypeInfo ? TypeIndex : PropertyIndex, insertText);
                    }
                }
            }
        }

        /// <summary>
        /// Lists members marked IsStaticParam. For a namespace prefix, it lists the types that have
        /// at least one such member, plus the namespace's own static-param members.
        /// </summary>
        private void FillStaticParams(XAMLListMembers list, string name, string insertText)
        {
            var info = GetTypeByName(name);
            if (info != null)
            {
                foreach (var member in info.Members)
                {
                    if (member.IsStaticParam)
                        CreateListMember(list, member.Name, PropertyIndex, insertText);
                }
            }
            else
            {
                var ns = GetNamespaceByName(name);
                if (ns != null && ns.Elements.Count > 0)
                {
                    foreach (var baseMember in ns.Elements)
                    {
                        if (baseMember is TypeInfo ? HasStaticProperty(baseMember.Name) : (baseMember is TypeMemberInfo baseMemberInfo && baseMemberInfo.IsStaticParam))
                            CreateListMember(list, baseMember.Name, baseMember is TypeInfo ? TypeIndex : PropertyIndex, insertText);
                    }
                }
            }
        }

        /// <summary>
        /// Values is comma-separated and empty entries are dropped, so "A,,B" yields the two
        /// entries A and B, each with the enum icon and no extra insert text.
        /// </summary>
        private void FillParamValues(XAMLListMembers list, TypeMemberInfo? member)
        {
            if (member != null && !string.IsNullOrEmpty(member.Values))
            {
                var values = member.Values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var val in values)
                    CreateListMember(list, val, EnumIndex, string.Empty);
            }
        }

        /// <summary>
        /// A null type gives an empty contribution; only members marked IsInstanceParam are listed.
        /// </summary>
        private void FillParams(XAMLListMembers list, TypeInfo? typeInfo, string insertText)
        {
            if (typeInfo != null)
            {
                foreach (var member in typeInfo.Members)
                {
                    if (member.IsInstanceParam)
                        CreateListMember(list, member.Name, PropertyIndex, insertText);
                }
            }
        }

        /// <summary>
        /// Template entries carry no insert text. Their closing part is added by DoClosePopup,
        /// which is attached to this list here.
        /// </summary>
        private void FillTemplates(XAMLListMembers list)
        {
            foreach (var item in templates)
            {
                var mbr = new XAMLListMember(list)
                {
                    Name = item,
                    ImageIndex = TemplateIndex,
                    InsertText = string.Empty,
                };
                list.Add(mbr);
            }

            list.ClosePopup += DoClosePopup;
        }

        /// <summary>
        /// An accepted template is expanded in place. For example, "!--" becomes "!--", then the
        /// caret symbol, then "--&gt;".
        /// </summary>
        private void DoClosePopup(object sender, ClosingEventArgs e)
        {
            if (e.Accepted)
            {
                string text = e.Text;
                if (IsTemplate(ref text, out string suffix))
                    e.Text = $"{text}{SyntaxConsts.DefaultCaretSymbol}{suffix}";
            }
        }

        /// <summary>
        /// The return value comes from membership in templates, while the switch supplies the
        /// closing text. The region entries are also wrapped in a comment, so "#region" becomes
        /// "!--#region" with suffix "--&gt;".
        /// </summary>
        private bool IsTemplate(ref string text, out string suffix)
        {
            suffix = string.Empty;
            var result = templates.Contains(text);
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
        /// Lists every known type, then the resources whose ParentName list contains localName
        /// (compared case-sensitively), then the document prefix of each loaded namespace.
        /// </summary>
        private void FillTypes(XAMLListMembers list, string localName, string insertText)
        {
            foreach (var info in typeInfos.Values)
                CreateListMember(list, info.Name, TypeIndex, insertText);

            foreach (var info in resources.Values)
            {
                if (!string.IsNullOrEmpty(info.ParentName))
                {
                    // An empty localName never matches, because empty entries are removed by the
                    // split.
                    var parents = info.ParentName.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in parents)
                    {
                        if (string.Compare(item, localName) == 0)
                            CreateListMember(list, info.Name, TypeIndex, insertText);
                    }
                }
            }

            if (owner != null && owner is XAMLParser parser)
            {
                var names = parser.Namespaces;
                foreach (var fullName in nameSpaces.Keys)
                {
                    // FirstOrDefault yields a default pair with a null key when no prefix maps to
                    // this full name, so only declared namespaces are listed.
                    var name = names.FirstOrDefault(x => x.Value == fullName).Key;
                    if (!string.IsNullOrEmpty(name))
                        CreateListMember(list, name, NamespaceIndex, insertText);
                }
            }
        }

        /// <summary>
        /// Offers the types usable as qualifiers for attached-style attributes, shown with the
        /// namespace icon, followed by the declared namespace prefixes.
        /// </summary>
        private void FillParamBases(XAMLListMembers list)
        {
            foreach (var typeName in typeInfos.Keys)
            {
                if (HasStaticProperty(typeName))
                    CreateListMember(list, typeName, NamespaceIndex, string.Empty);
            }

            if (owner != null && owner is XAMLParser parser)
            {
                var names = parser.Namespaces;
                foreach (var fullName in nameSpaces.Keys)
                {
                    var name = names.FirstOrDefault(x => x.Value == fullName).Key;
                    if (!string.IsNullOrEmpty(name))
                        CreateListMember(list, name, NamespaceIndex, string.Empty);
                }
            }
        }

        /// <summary>
        /// Every "Extension" in the name is removed, so "StaticExtension" shows as "Static". An
        /// insertText of "&lt;" is placed before the name, giving "&lt;Grid"; any other insertText
        /// is placed after it.
        /// </summary>
        private void CreateListMember(XAMLListMembers list, string name, int imageIndex, string insertText)
        {
            var shrinkName = name.EndsWith("Extension") ? name.Replace("Extension", string.Empty) : name;
            list.Add(new XAMLListMember(list)
            {
                Name = shrinkName,
                ImageIndex = imageIndex,
                InsertText = insertText == "<" ? insertText + shrinkName : shrinkName + insertText,
            });
        }

        /// <summary>
        /// Returns true when there is a source and no type name. When both are given, it returns
        /// true only if Type.GetType resolves both and the named type is assignable from the source
        /// type. Every other case returns false.
        /// </summary>
        private bool CheckBindingType(string? bindingSource, string? typeName)
        {
            if (!string.IsNullOrEmpty(bindingSource))
            {
                Type type;
                if (!string.IsNullOrEmpty(typeName))
                {
                    type = Type.GetType(typeName);
                    var sourceType = Type.GetType(bindingSource);
                    if (type != null && sourceType != null)
                        return type.IsAssignableFrom(sourceType);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The result is cached under the type's Name the first time it is computed. Names not
        /// found in typeInfos return false and are not cached.
        /// </summary>
        private bool HasStaticProperty(string name)
        {
            bool val = false;
            if (staticProperties.TryGetValue(name, out val))
                return val;
            if (typeInfos.TryGetValue(name, out TypeInfo? info))
            {
                foreach (var mbi in info.Members)
                {
                    if (mbi.IsStaticParam)
                    {
                        val = true;
                        break;
                    }
                }

                staticProperties.Add(info.Name, val);
                return val;
            }

            return false;
        }

        /// <summary>
        /// The lookup order is known types, then resources, then a "prefix:Type" form. For
        /// "local:MyControl", CheckNamespaceName returns "local" when no prefix maps to
        /// "MyControl". The text after "local:" is then searched by name among that namespace's
        /// elements. A name without ':' comes back unchanged, so its type part is empty and the
        /// result is null.
        /// </summary>
        private TypeInfo? GetTypeByName(string name)
        {
            TypeInfo? info = null;
            if (typeInfos.TryGetValue(name, out info))
                return info;
            if (resources.TryGetValue(name, out info))
                return info;

            var shrinkName = CheckNamespaceName(name);
            if (!string.IsNullOrEmpty(shrinkName))
            {
                var type = name.Length > shrinkName.Length ? name.Substring(shrinkName.Length + 1) : string.Empty;
                var ns = GetNamespaceByName(shrinkName);
                if (ns != null && !string.IsNullOrEmpty(type))
                {
                    foreach (var mbr in ns.Elements)
                    {
                        if (string.Compare(mbr.Name, type) == 0)
                            return mbr as TypeInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Two-step lookup: document prefix to full name through the parser, then full name to
        /// loaded NameSpaceInfo. Null is returned if either step fails or if the owner is not a
        /// XAMLParser.
        /// </summary>
        private NameSpaceInfo? GetNamespaceByName(string name)
        {
            NameSpaceInfo? namespaceInfo = null;
            if (owner != null && owner is XAMLParser parser)
            {
                if (parser.Namespaces.TryGetValue(name, out string? fullName))
                    nameSpaces.TryGetValue(fullName, out namespaceInfo);
            }

            return namespaceInfo;
        }

        /// <summary>
        /// The first member with a case-sensitive match on the name wins.
        /// </summary>
        private TypeMemberInfo? FindParam(TypeInfo typeInfo, string paramName)
        {
            foreach (var member in typeInfo.Members)
            {
                if (string.Compare(member.Name, paramName) == 0)
                    return member;
            }

            return null;
        }

        /// <summary>
        /// Builds the binding list for the attribute paramName of the node's type. Nothing is
        /// listed when either the type or the attribute is unknown. insertName appends the caret
        /// symbol and "}", and insertValue appends "=".
        /// </summary>
        private IListMembers FillBindingMembers(ISyntaxNode node, string paramName, string bindingName, bool insertName, bool insertValue)
        {
            var list = new XAMLListMembers();
            var info = GetTypeByName(node.Name);
            var typeName = string.Empty;
            if (info != null)
            {
                var param = FindParam(info, paramName);
                typeName = param?.TypeName;
                if (param != null)
                {
                    if (string.IsNullOrEmpty(bindingName))
                    {
                        IList<string>? nodes;
                        foreach (var item in bindings.Keys)
                        {
                            if (bindings.TryGetValue(item, out nodes))
                            {
                                // A binding applies when the attribute has no type name, when the
                                // binding lists that type, or when the binding's only listed type
                                // is System.Object.
                                if (string.IsNullOrEmpty(typeName) || nodes.Contains(typeName) || (nodes.Count == 1 && string.Compare(nodes[0], "System.Object") == 0))
                                {
                                    // Rewrites a "name:full name" key into the prefix form used by
                                    // this document.
                                    var name = CheckNamespaceName(item);
                                    CreateListMember(list, name, NamespaceIndex, insertName ? SyntaxConsts.DefaultCaretSymbol + "}" : string.Empty);
                                }
                            }
                        }
                    }
                    else
                    {
                        IList<string>? nodes;
                        if (bindingTypes.TryGetValue(bindingName, out nodes))
                        {
                            foreach (var item in nodes)
                                CreateListMember(list, item, PropertyIndex, insertValue ? "=" : string.Empty);
                        }
                    }
                }
            }

            list.Images = ScaledImages;
            return list;
        }

        /// <summary>
        /// Splits "name:uri" at the first ':' and looks for a document prefix bound to that URI.
        /// For "Binding:U", where prefix b maps to U, the result is "b:Binding"; if no prefix maps
        /// to U, the result is "Binding". Text without ':' is returned unchanged.
        /// </summary>
        private string CheckNamespaceName(string typeName)
        {
            string result = typeName;
            var index = result.IndexOf(':');
            if (index >= 0)
            {
                var name = result.Substring(0, index);
                var namespaceUri = result.Substring(index + 1);
                result = name;
                if (owner != null && owner is XAMLParser parser)
                {
                    var names = parser.Namespaces;
                    var prefix = names.FirstOrDefault(x => x.Value == namespaceUri).Key;
                    if (!string.IsNullOrEmpty(prefix))
                        result = string.Format("{0}:{1}", prefix, name);
                }
            }

            return result;
        }

        /// <summary>
        /// Lists the enumerated values of attribute paramName on the node's type. The list is empty
        /// if either the type or the attribute is unknown.
        /// </summary>
        private IListMembers FillMembers(ISyntaxNode? node, string paramName)
        {
            var list = new XAMLListMembers();
            var info = GetTypeByName(node!.Name);
            if (info != null)
            {
                var param = FindParam(info, paramName);
                FillParamValues(list, param);
            }

            list.Images = ScaledImages;
            return list;
        }

        /// <summary>
        /// Chooses between four lists. In attribute context it gives either qualified static params
        /// or instance attributes plus qualifiers. In element context it gives either qualified
        /// static members or templates plus types.
        /// </summary>
        private IListMembers FillMembers(CodeCompletionType completionType, ISyntaxNode node, bool completeParams, string baseName, bool isQualified, string insertText)
        {
            var parentName = string.Empty;
            var isDeclared = false;
            var parent = node.Parent;
            if (parent != null)
            {
                // parentName is the part after the last '.', so "Grid.RowDefinitions" gives
                // "RowDefinitions". A parent name without a dot leaves parentName empty, so no
                // resources match in FillTypes.
                int nameIndex = parent.Name.LastIndexOf(".");
                if (nameIndex >= 0)
                    parentName = parent!.Name.Substring(nameIndex + 1);
                // isDeclared is true for property-element syntax, where the part before the first
                // '.' equals the parent's name. It lets non-static members be listed too.
                var name = node.Name.Split('.').First();
                isDeclared = string.Compare(parent.Name, name) == 0;
            }

            var list = new XAMLListMembers();
            // An Entity node completes for its parent, an OpenTag node keeps the requested mode,
            // and any other node type falls back to element completion.
            switch (node.NodeType)
            {
                case (int)XmlNodeType.Entity:
                    node = node.Parent;
                    break;

                case (int)XmlNodeType.OpenTag:
                    break;

                default:
                    completeParams = false;
                    break;
            }

            if (completeParams)
            {
                if (isQualified && !string.IsNullOrEmpty(baseName))
                {
                    FillStaticParams(list, baseName, insertText);
                }
                else
                {
                    var info = GetTypeByName(node!.Name);
                    FillParams(list, info, insertText);
                    // FillParamBases adds qualifiers after the instance attributes of the same
                    // list.
                    FillParamBases(list);
                }
            }
            else
            {
                if (isQualified && !string.IsNullOrEmpty(baseName))
                {
                    FillStaticProperties(list, baseName, insertText, isDeclared);
                }
                else
                {
                    FillTemplates(list);
                    FillTypes(list, parentName, insertText);
                }
            }

            list.Images = ScaledImages;
            return list;
        }

        /// <summary>
        /// Walks up from the node itself and returns null when no OpenTag ancestor exists.
        /// </summary>
        private ISyntaxNode? FindOpenTagNode(ISyntaxNode node)
        {
            var openNode = node;
            while (openNode != null)
            {
                if (openNode.NodeType == (int)XmlNodeType.OpenTag)
                    break;
                openNode = openNode.Parent;
            }

            return openNode;
        }

        /// <summary>
        /// Scans backward from x to find the character that decides what is being completed. If the
        /// word equals the node's own name, this is element-name completion while typing, or
        /// attribute completion once the name is complete. Only text after the last '&gt;' before x
        /// is considered.
        /// </summary>
        private bool NeedCodeCompletion(ISyntaxNode node, ref string word, string text, ref int x, int y, bool incomplete, ref bool completeParams, ref bool isQualified, bool isBinding)
        {
            bool result = false;
            var sub = text.Substring(0, x);
            var startPos = 0;
            if (string.Compare(word, node.Name) == 0)
            {
                completeParams = !incomplete;
                return true;
            }

            if (sub.Contains('>'))
            {
                startPos = sub.LastIndexOf('>');
                sub = sub.Substring(startPos);
            }

            // Outside a binding, a complete word right after a quote or '=' gets no list.
            if (!isBinding && !incomplete)
            {
                if (sub.EndsWith("\"") || sub.EndsWith("="))
                    return false;
            }

            // x is clamped to the last index so that text[x] is valid when the caret is at the end
            // of the line.
            x = Math.Min(x, text.Length - 1);

            // If the node starts on an earlier line, the scan may reach back to column 0 or to the
            // last '>'. Otherwise it stops at the node's start column.
            startPos = node.Range.StartPoint.Y < y ? startPos :
                Math.Max(node.Range.StartPoint.X, startPos);

            while (x >= startPos)
            {
                var chr = text[x];
                int left, right;

                switch (chr)
                {
                    // A '<' means an element name is being typed.
                    case '<':
                        completeParams = false;
                        return true;

                    case '.':
                    case ':':
                        // Attribute completion applies only if the separator lies past the end of
                        // the node's name. For "<Button Grid." with the node at position 0, sepPos
                        // is 1 + 6 = 7, so the '.' at 12 gives qualified attribute completion. If
                        // the node name is Grid, "<Grid." puts the '.' at 5, which equals sepPos,
                        // so static members are listed instead.
                        var sepPos = StringUtils.GetNodeNameEndPosition(node.Name, node.Position.X, text);
                        completeParams = x > sepPos;
                        isQualified = true;
                        if (GetWord(text, x - 1, out left, out right))
                            word = text.Substring(left, right - left + 1);
                        return true;

                    // In a binding, the word before the quote, with any blanks skipped, becomes
                    // the qualifier for member completion. Outside a binding, a quote means
                    // attributes are listed.
                    case '\"':
                        if (isBinding)
                        {
                            word = string.Empty;
                            while (x > 0 && StringUtils.IsWhitespace(text[x - 1]))
                                x--;
                            completeParams = false;
                            isQualified = true;
                            if (GetWord(text, x - 1, out left, out right))
                                word = text.Substring(left, right - left + 1);
                        }
                        else
                        {
                            completeParams = true;
                        }

                        return true;

                    // Inside a binding, an empty word after '{' leads the caller to list binding
                    // names.
                    case '{':
                        if (isBinding)
                            word = string.Empty;
                        completeParams = true;
                        return true;

                    case '=':
                        return false;
                }

                // Inside a binding, whitespace ends a binding name, and the word before it is used
                // to list that binding's members. Outside a binding, whitespace means an attribute
                // name is being started.
                if (StringUtils.IsWhitespace(chr))
                {
                    if (isBinding)
                    {
                        while (x > 0 && StringUtils.IsWhitespace(text[x - 1]))
                            x--;
                        completeParams = false;
                        isQualified = true;
                        if (GetWord(text, x - 1, out left, out right))
                            word = text.Substring(left, right - left + 1);
                    }
                    else
                    {
                        completeParams = true;
                    }

                    return true;
                }
                else
                {
                    x--;
                }
            }

            return result;
        }

        /// <summary>
        /// Both helpers use the owner's delimiter set, or only control characters and space when
        /// there is no owner.
        /// </summary>
        private bool GetWord(string s, int pos, out int left, out int right) => StringUtils.GetWord(s, pos, out left, out right, owner?.Delimiters);

        private bool IsDelimiter(char ch) => StringUtils.IsDelimiter(ch, owner?.Delimiters);

        /// <summary>
        /// Text and Entity nodes count as inside parameters, while Comment and CDATA nodes do not.
        /// For an open tag, the caret must be on a later line than the Name attribute, or past the
        /// name on the same line. For a name attribute at X 1 and the name "Grid", that means X
        /// greater than 5.
        /// </summary>
        private bool IsPosInsideParams(ISyntaxNode? node, Point position)
        {
            if (node == null)
                return false;
            switch (node.NodeType)
            {
                case (int)XmlNodeType.Text:
                case (int)XmlNodeType.Entity:
                    return true;
                case (int)XmlNodeType.Comment:
                case (int)XmlNodeType.CDATA:
                    return false;
                case (int)XmlNodeType.OpenTag:
                    var attr = node.FindAttribute(XmlLexerToken.Name.ToString());
                    if (attr != null)
                    {
                        if (position.Y > attr.Position.Y)
                            return true;
                        return position.Y == attr.Position.Y ? position.X > attr.Position.X + node.Name.Length : false;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Only Text nodes that have a Text attribute qualify. The caret must be past the value's
        /// start column, and either not past its end column or on an earlier line than the end. The
        /// node's name is reported as the attribute name.
        /// </summary>
        private bool IsInsideParamValue(ISyntaxNode? node, Point position, out string paramName, out IRange? paramRange)
        {
            bool result = false;
            paramRange = null;
            if (node!.NodeType == (int)XmlNodeType.Text)
            {
                var tagAttr = node.FindAttribute(XmlNodeType.Text.ToString());
                if (tagAttr != null)
                {
                    paramRange = tagAttr.Range;
                    result = position.X > tagAttr.Position.X && (position.X <= paramRange.EndPoint.X || position.Y < paramRange.EndPoint.Y);
                }
            }

            paramName = result ? node!.Name : string.Empty;
            return result;
        }

        /// <summary>
        /// Elements mixes TypeInfo and TypeMemberInfo entries, and the fill methods tell them apart
        /// by type tests.
        /// </summary>
        internal class NameSpaceInfo
        {
            public string Name { get; set; } = string.Empty;

            public IList<BaseMemberInfo> Elements { get; set; } = new List<BaseMemberInfo>();
        }

        internal class BaseMemberInfo
        {
            public string Name { get; set; } = default!;
        }

        /// <summary>
        /// ParentName is a comma-separated list of parent local names; it is used only for resource
        /// filtering in FillTypes.
        /// </summary>
        internal class TypeInfo : BaseMemberInfo
        {
            public string? ParentName { get; set; } = string.Empty;

            public IList<TypeMemberInfo> Members { get; set; } = new List<TypeMemberInfo>();
        }

        /// <summary>
        /// IsStatic members appear after a qualifier in element context, IsInstanceParam members
        /// appear as plain attributes, and IsStaticParam members appear after a qualifier in
        /// attribute context. Values is the comma-separated value list.
        /// </summary>
        internal class TypeMemberInfo : BaseMemberInfo
        {
            public string? TypeName { get; set; }

            public bool IsStatic { get; set; }

            public bool IsInstanceParam { get; set; }

            public bool IsStaticParam { get; set; }

            public string Values { get; set; } = string.Empty;
        }

        internal class StringUtils
        {
            /// <summary>
            /// Returns the end of the first occurrence of name at or after pos. If none is found,
            /// FirstOrDefault yields 0 and the result is just name.Length. For "&lt;Button" with
            /// pos 0, the result is 1 + 6 = 7.
            /// </summary>
            public static int GetNodeNameEndPosition(string name, int pos, string text)
            {
                return GetAllIndexes(text, name).ToList().Where(x => x >= pos).FirstOrDefault() + name.Length;
            }

            public static bool IsWhitespace(char ch)
            {
                // Accepts space, tab and the full-width space only; line breaks are not counted.
                return ch == ' ' || ch == '\t' || ch == '　';
            }

            public static bool IsWhitespace(string s, int pos)
            {
                return IsWhitespace(s[pos]);
            }

            public static bool IsDelimiter(char ch, char[]? delimiters)
            {
                // Every control character and the space count as delimiters, in addition to the
                // supplied set.
                return ch <= ' ' ||
                    (delimiters != null && delimiters.Contains(ch));
            }

            /// <summary>
            /// Finds the run of similar characters around pos and returns false for an empty
            /// string, for pos past the end, or when stepping back goes below 0. A caret on a
            /// delimiter or blank first moves back one. For "ab  cd", pos 2 selects "ab" (0..1),
            /// while pos 3 lands on the space at 2 and selects the blank run 2..3.
            /// </summary>
            public static bool GetWord(string s, int pos, out int left, out int right, char[]? delimiters)
            {
                int len = s.Length;
                left = 0;
                right = 0;
                if (s != string.Empty && pos <= len)
                {
                    if (pos == len)
                        pos--;

                    if (IsDelimiter(s[pos], delimiters) || IsWhitespace(s, pos))
                        pos--;

                    if (pos < 0)
                        return false;

                    if (IsWhitespace(s, pos))
                    {
                        left = pos;
                        while (left > 0 && IsWhitespace(s, left - 1))
                            left--;
                        right = pos;
                        while (right < len - 1 && IsWhitespace(s, right + 1))
                            right++;
                    }
                    else if (IsDelimiter(s[pos], delimiters))
                    {
                        left = pos;
                        while (left > 0 && IsDelimiter(s[left - 1], delimiters) && !IsWhitespace(s, left - 1))
                            left--;
                        right = pos;
                        while (right < len - 1 && IsDelimiter(s[right + 1], delimiters) && !IsWhitespace(s, right + 1))
                            right++;
                    }
                    else
                    {
                        left = pos;
                        while (left > 0 && !IsDelimiter(s[left - 1], delimiters))
                            left--;
                        right = pos;
                        while (right < len - 1 && !IsDelimiter(s[right + 1], delimiters))
                            right++;
                    }

                    return true;
                }

                return false;
            }

            private static IEnumerable<int> GetAllIndexes(string source, string matchString)
            {
                // The name is escaped so it matches literally; a '.' in a name such as "Grid.Row"
                // is not treated as a wildcard.
                matchString = Regex.Escape(matchString);
                foreach (Match match in Regex.Matches(source, matchString))
                {
                    yield return match.Index;
                }
            }
        }
    }
}
