using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Schema;
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Xml code completion provider.
    /// </summary>
    public class XmlRepository : CodeCompletionRepository, IXmlRepository
    {
        /// <summary>
        /// Created on first request in GetCodeSnippets and then reused for every language, so the
        /// language of the first call decides which snippets are loaded.
        /// </summary>
        private ICodeSnippetsProvider? codeSnippets;
        private XmlSchema? schema;
        private IDisposable? internalImages;
        private IDisposable? internalImagesHighDpi;
        private readonly List<string> templates = new();
        private readonly Dictionary<string, XmlSchemaType> schemaTypes = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRepository"/> class.
        /// The instance of the <see cref="XmlRepository"/> using specified
        /// html tags case sensitivity.
        /// </summary>
        /// <param name="caseSensitive">Determines should be case sensitive
        /// for matched tags.</param>
        public XmlRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            // Templates are filled before any schema is set, so the comment and CDATA entries are
            // offered even when no schema is loaded.
            InitTemplates();
            // LoadImages returns early while LoadImagesFunc is null, so both image properties can
            // stay null after construction.
            LoadImages();
        }

        /// <inheritdoc/>
        public override IDisposable? Images => this.internalImages;

        /// <inheritdoc/>
        public override IDisposable? ImagesHighDpi => this.internalImagesHighDpi;

        /// <inheritdoc/>
        public virtual XmlSchema? Schema
        {
            get => schema;

            set
            {
                // Assigning the same schema again does nothing, so SchemaTypes is rebuilt only
                // when a different schema instance is set.
                if (schema != value)
                {
                    schema = value;
                    // Reassigning null clears SchemaTypes, which makes GetSchemaType return null
                    // for every path.
                    UpdateSchemaTypes();
                }
            }
        }

        /// <inheritdoc/>
        public virtual IList<string> Templates => this.templates;

        /// <summary>
        /// Gets list of schema types.
        /// </summary>
        protected IDictionary<string, XmlSchemaType> SchemaTypes => this.schemaTypes;

        /// <inheritdoc/>
        public override ICodeSnippetsProvider? GetCodeSnippets(string language)
        {
            // Cached after the first call, so the language argument is ignored on every later
            // call.
            if (codeSnippets != null)
                return codeSnippets;

            codeSnippets = new CodeSnippets();

            var manager = new ResourceManager(typeof(XmlParserWithSchema));
            // The resource name is "CodeSnippets." plus the language argument; when no such
            // resource exists the provider stays empty rather than null.
            var txt = manager.GetObject("CodeSnippets." + language);

            if (txt != null)
            {
                var str = (string)txt;
                // The match ignores case, and any occurrence that already reads "&lt;" is matched
                // too, which turns it into "&&lt;".
                var s = str.Replace("lt;", "&lt;", StringComparison.OrdinalIgnoreCase);
                codeSnippets.LoadStream(new System.IO.StringReader(s));
            }

            return codeSnippets;
        }

        /// <inheritdoc/>
        public virtual void CodeCompletion(string text, Point position, CodeCompletionArgs e, ISyntaxNode? node)
        {
            // Without a syntax node nothing is set on the completion args, so no list is shown.
            if (node == null)
                return;

            // the nearest open tag node
            ISyntaxNode? parent = FindOpenTagNode(node);

            // if this is open tag node or open tag unexpected)
            // or close tag is unexpected - use current node name
            string path = parent is not null ? GetNodePath(parent) : node.Name;
            // Kept separately from path, because the end position of the replaced text is based on
            // the length of the node's own name, not the full path.
            string name = node.Name;

            // The return value means the caret is on an attribute name or value, hasValue means a
            // value token exists, and insideValue means the caret is past the value's start
            // position.
            bool hasValunode = PosInsideParameter(position, node, out bool hasValue,
                out bool insideValue, out ISyntaxAttribute? valueAttr);

            // True only when the character just before the caret on the given line is '<'. Column
            // 0 gives false, so the index never goes below zero.
            bool hasOpenTag = position.X > 0 && position.X - 1 < text.Length
                && text[position.X - 1] == '<';

            Point startPos = position;
            // (-1, -1) means "not set"; EndPosition is then derived from startPos and the name
            // length.
            Point endPos = new(-1, -1);

            IListMembers? members = null;

            // The lookup uses the backslash-joined tag names produced by GetNodePath, which must
            // match the keys built by LoadSchemaTypes, e.g. "root\\child".
            XmlSchemaType? schemaType = GetSchemaType(path);

            switch (node.NodeType)
            {
            case XmlNodeType.ElementData:
                // if caret inside element data, do not display list
                if (!position.Equals(node.Position))
                    return;
                break;

            case XmlNodeType.AttributeValue:
                // use the node position
                // because caret can be at the middle of name
                startPos = node.Position;
                break;

            case XmlNodeType.Reserved:
                // for reserved node skip the leading white spaces
                var nodeName = node.Name.TrimStart(Array.Empty<char>());

                // Moves the start right by the number of leading characters removed. For example,
                // a name "  ab" at X=4 starts the list at X=6.
                if (!string.IsNullOrEmpty(nodeName))
                    startPos = new(node.Position.X + node.Name.Length - nodeName.Length,
                        node.Position.Y);

                break;
            }

            switch (e.CompletionType)
            {
            case CodeCompletionType.DefaultPopupList:
                // if CompletionType is DefaultPopupList, and
                // node position is attribute name - do not show list
                // otherwise, will disable list for example in value of body onclick
                if (hasValunode)
                    return;

                break;

            case CodeCompletionType.ParameterInfo:
                // for shift-space parameter info do not display auto lists
                if (!hasValunode || (e.KeyChar == ' ' && insideValue))
                    return;

                break;
            }

            if (hasValunode)
            {
                if (insideValue)
                {
                    // if we inside value - enum type values only
                    if (GetAttributeType(schemaType, node.Name) is XmlSchemaSimpleType simpleType)
                    {
                        members = CreateListMembers();
                        FillRestrictions(members, simpleType, node);

                        // calculate value boundaries
                        if (valueAttr is not null)
                        {
                            startPos = valueAttr.Position;

                            var valueStr = valueAttr.Value.ToString();

                            // Only a value starting with a double quote gets this treatment; an
                            // unquoted or single-quoted value replaces from its own start with no
                            // computed end.
                            if (valueStr!.StartsWith("\""))
                            {
                                // Moves the start past the opening quote, so the inserted value
                                // lands inside the quotes.
                                startPos.X++;

                                // for quotes - check the end position also
                                // and replace it to insert string
                                int i = 0;
                                // Counts the identifier characters after the quote. For "\"abc\""
                                // the loop stops at the closing quote with i=3, so the range
                                // covers abc.
                                for (; i < valueStr.Length - 1; i++)
                                {
                                    if (!IsIdentifierChar(valueStr[i + 1]))
                                        break;
                                }

                                // An empty value ("\"\"") gives i=0, so nothing is replaced and
                                // EndPosition falls back to the name-length rule.
                                if (i > 0)
                                    endPos = new(startPos.X + i, startPos.Y);
                            }
                        }
                   }
                }
                else if (schemaType != null && parent != null)
                {
                    members = CreateListMembers();
                    // The parent open tag is passed so that attributes already written on it are
                    // left out of the list.
                    FillAttributes(members, schemaType, parent, hasValue);
                }
            }
            else if (schemaType is XmlSchemaSimpleType)
            {
                // for enum-types use only enum values
                members = CreateListMembers();
                FillElements(members, schemaType, node, position, hasOpenTag);
            }
            else
            {
                members = CreateListMembers();

                // if no values - element is not closed or not declared
                // then load all root elements
                if (schemaType == null && node?.Parent == null)
                    FillSchemaElements(members, schema, hasOpenTag);
                else
                    FillElements(members, schemaType, parent, position, hasOpenTag);

                // Templates are offered in every element context, even when no schema element
                // matched.
                FillTemplates(members, hasOpenTag);
            }

            if (members != null)
            {
                e.StartPosition = startPos;
                e.DisplayPosition = startPos; // for quotes - display at the quote also

                // An end computed from a quoted value takes priority over the name-based end.
                if (endPos.X >= 0 && endPos.Y >= 0)
                    e.EndPosition = endPos;
                else if (startPos.Equals(position))
                    e.EndPosition = new(startPos.X + ((e.SelIndex >= 0) ? name.Length : 0), startPos.Y);
                else
                    e.EndPosition = new(startPos.X + name.Length, startPos.Y);

                members.Images = ScaledImages;
                // Clears any selection so the list opens with nothing chosen.
                members.SelIndex = -1;
                // Subscribed every time a list is produced; CreateListMembers returns a new
                // instance each call by default, so earlier lists are not subscribed twice.
                members.ClosePopup += Members_ClosePopup;
                e.Provider = members;
                // When the list is empty it is still assigned as the provider but is not
                // displayed.
                e.NeedShow = (members != null) && (members.Count > 0);
            }
        }

        /// <summary>
        /// Closes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="ClosingEventArgs"/> instance
        /// containing the event data.</param>
        protected void Members_ClosePopup(object sender, ClosingEventArgs e)
        {
            // When '>' both closes the popup and the inserted text already has a '>', the typed
            // key is skipped so the tag does not end with two '>' characters.
            if ((e.InsertText is not null) && e.InsertText.Contains(">")
                && (e.KeyChar == '>'))
            {
                e.SkipKeyChar = true;
            }
        }

        /// <summary>
        /// Creates the list members that implements <see cref="IListMembers"/> interface.
        /// </summary>
        protected virtual IListMembers CreateListMembers()
        {
            return new XmlListMembers();
        }

        /// <summary>
        /// Determines whether character identifier character or not.
        /// </summary>
        protected virtual bool IsIdentifierChar(char ch)
        {
            // Used only to find where a quoted attribute value ends; '-', '.' and ':' count as
            // terminators.
            return ch == '_' || char.IsLetterOrDigit(ch);
        }

        /// <summary>
        /// Updates the <see cref="SchemaTypes"/> from the
        /// <see cref="Schema"/>.
        /// </summary>
        protected virtual void UpdateSchemaTypes()
        {
            // The table is rebuilt from scratch, so entries from a previous schema never remain.
            schemaTypes.Clear();

            if (schema != null)
                LoadRootSchemaTypes(schema.Items);
        }

        /// <summary>
        /// Fills the templates from <see cref="Templates"/> collection.
        /// </summary>
        /// <param name="members">The list of the members.</param>
        /// <param name="hasOpenTag">if set to <c>true</c>
        /// has an open tag.</param>
        protected virtual void FillTemplates(IListMembers members, bool hasOpenTag)
        {
            foreach (var template in templates)
            {
                IListMember listMember = members.CreateListMember();

                var insertText = template;

                listMember.Name = members.UseHtmlFormatting ? template.ToHtml() : template;

                // When '<' is already typed, the leading '<' of the template is dropped. For
                // example, "<!--" inserts "!--".
                if (hasOpenTag && !string.IsNullOrEmpty(insertText) && insertText[0] == '<')
                    insertText = insertText.Substring(1);

                listMember.InsertText = insertText;
                // The value is an index into the image strip loaded by LoadImages.
                listMember.ImageIndex = 43;

                members.Add(listMember);
            }
        }

        /// <summary>
        /// Fills the schema root elements.
        /// </summary>
        /// <param name="members">The list of members.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="hasOpenTag">if set to <c>true</c> has an open tag '&lt;'.</param>
        protected virtual void FillSchemaElements(IListMembers members,
            XmlSchema? schema, bool hasOpenTag)
        {
            if (schema is null)
                return;

            // Only top-level XmlSchemaElement items produce entries; types, groups and attributes
            // at the root are skipped.
            foreach (XmlSchemaObject item in schema.Items)
                FillSchemaElement(members, item, hasOpenTag);
        }

        /// <summary>
        /// Fills the elements.
        /// </summary>
        protected virtual void FillElements(IListMembers members,
            XmlSchemaType? schemaType, ISyntaxNode? node, Point position, bool hasOpenTag)
        {
            if (schemaType is XmlSchemaSimpleType simpleType)
            {
                // A null group means CanOccurHere applies no occurrence limits.
                FillElement(members, null, simpleType, node, position, hasOpenTag);
                return;
            }

            if (schemaType is not XmlSchemaComplexType complexType)
                return;

            // got group base
            if (complexType.Particle is not XmlSchemaGroupBase groupBase)
                groupBase = complexType.ContentTypeParticle as XmlSchemaGroupBase;

            if (groupBase is null)
                return;

            foreach (XmlSchemaObject obj in groupBase.Items)
                FillElement(members, groupBase, obj, node, position, hasOpenTag);
        }

        /// <summary>
        /// Fills the list restrictions.
        /// </summary>
        protected virtual void FillRestrictions(IListMembers members,
            XmlSchemaSimpleType simpleType, ISyntaxNode node)
        {
            if (simpleType.Content is XmlSchemaSimpleTypeRestriction restriction
                    && restriction.Facets is not null)
            {
                foreach (XmlSchemaObject item in restriction.Facets)
                {
                    // The cast throws if a facet is not an XmlSchemaFacet, so a schema holding
                    // other object kinds in Facets would fail here.
                    XmlSchemaFacet facet = (XmlSchemaFacet)item;

                    // Only enumeration facets become list items; pattern, length and range facets
                    // are ignored.
                    if (facet is XmlSchemaEnumerationFacet)
                        FillFacetElement(members, facet, node);
                }
            }
        }

        /// <summary>
        /// Fills the group elements.
        /// </summary>
        protected virtual void FillGroupElements(IListMembers members,
            XmlSchemaGroupBase groupBase, ISyntaxNode node, Point position, bool hasOpenTag)
        {
            if (groupBase is null)
                return;

            foreach (XmlSchemaObject item in groupBase.Items)
            {
                FillElement(members, groupBase, item, node, position, hasOpenTag);
            }
        }

        /// <summary>
        /// Fills the attributes.
        /// </summary>
        /// <param name="members">The list of the members.</param>
        /// <param name="schemaType">Type of the schema.</param>
        /// <param name="node">The node.</param>
        /// <param name="hasValue">if set to <c>true</c> has a value.</param>
        protected virtual void FillAttributes(IListMembers members,
            XmlSchemaType? schemaType, ISyntaxNode node, bool hasValue)
        {
            // collect attributes from the current type
            if (schemaType is not XmlSchemaComplexType complexType)
                return;

            // AttributeUses is filled only after the schema set is compiled; for an uncompiled
            // schema no attributes are listed.
            foreach (object attObject in complexType.AttributeUses.Values)
                FillAttribute(members, attObject as XmlSchemaAttribute, node, hasValue);

            // Sorted after all attributes are added, so the list order does not follow schema
            // declaration order.
            members.Sort();
        }

        /// <summary>
        /// Fills the element.
        /// </summary>
        /// <param name="members">The members.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="schemaObject">The schema object.</param>
        /// <param name="node">The node.</param>
        /// <param name="position">The position.</param>
        /// <param name="hasOpenTag">if set to <c>true</c> [has open tag].</param>
        protected virtual void FillElement(IListMembers members, XmlSchemaGroupBase? parent,
            XmlSchemaObject? schemaObject, ISyntaxNode? node, Point position, bool hasOpenTag)
        {
            // for simple types - fill restrictions
            if (schemaObject is XmlSchemaSimpleType simpleType)
            {
                FillRestrictions(members, simpleType, node);
                return;
            }

            // for group - recursive fill for sublists
            if (schemaObject is XmlSchemaGroupBase schemaGroup)
            {
                // Nested sequences and choices are flattened into the same list, and the nested
                // group then becomes the parent for occurrence checks.
                FillGroupElements(members, schemaGroup, node, position, hasOpenTag);
                return;
            }

            // for group reference - fill with items of the particle
            if (schemaObject is XmlSchemaGroupRef groupRef)
            {
                // Particle on a group reference is filled only after compilation; it is null
                // otherwise, and the FillGroupElements null check then adds nothing.
                FillGroupElements(members, groupRef.Particle, node, position, hasOpenTag);
                return;
            }

            // fill the element
            if (schemaObject is not XmlSchemaElement schemaElement)
                return;

            string name = GetElementName(schemaElement);

            if (string.IsNullOrEmpty(name))
                return;

            // Elements that the occurrence or sequence rules reject for the caret position are
            // left out.
            if (!CanOccurHere(node, position, parent, schemaElement))
                return;

            IListMember listMember = members.CreateListMember();
            listMember.Name = name;

            // The caret marker is placed between the open and close tags. For example, element
            // "item" with no '<' typed becomes "<item>" + marker + "</item>".
            listMember.InsertText = string.Format(
                hasOpenTag
                    ? "{0}>{1}</{0}>"
                    : "<{0}>{1}</{0}>",
                name,
                SyntaxConsts.DefaultCaretSymbol);

            listMember.ImageIndex = 11;
            members.Add(listMember);
        }

        /// <summary>
        /// Fill the element based on the schema.
        /// </summary>
        /// <param name="members">The completion members.</param>
        /// <param name="schemaObject">The schema item.</param>
        /// <param name="hasOpenTag">Determines whether element has an
        /// openning tag.</param>
        protected virtual void FillSchemaElement(IListMembers members,
            XmlSchemaObject? schemaObject, bool hasOpenTag)
        {
            if (schemaObject is not XmlSchemaElement schemaElement)
                return;

            string name = GetElementName(schemaElement);

            if (string.IsNullOrEmpty(name))
                return;

            IListMember listMember = members.CreateListMember();
            listMember.Name = name;

            // Root elements skip the occurrence checks, because there is no parent group.
            listMember.InsertText = string.Format(
                hasOpenTag
                    ? "{0}>{1}</{0}>"
                    : "<{0}>{1}</{0}>",
                name,
                SyntaxConsts.DefaultCaretSymbol);

            listMember.ImageIndex = 11;
            members.Add(listMember);
        }

        /// <summary>
        /// Fills the facet element.
        /// </summary>
        /// <param name="members">The members.</param>
        /// <param name="facet">The facet.</param>
        /// <param name="node">The node.</param>
        protected virtual void FillFacetElement(IListMembers members,
            XmlSchemaFacet facet, ISyntaxNode node)
        {
            IListMember listMember = members.CreateListMember();
            // No InsertText is set here, so only the enumerated value itself is shown in the list.
            listMember.Name = facet.Value;

            listMember.ImageIndex = 8;

            members.Add(listMember);
        }

        /// <summary>
        /// Fills the attribute.
        /// </summary>
        /// <param name="members">The members.</param>
        /// <param name="attribute">The attribute.</param>
        /// <param name="node">The node.</param>
        /// <param name="hasValue">if set to <c>true</c> has value.</param>
        protected virtual void FillAttribute(IListMembers members,
            XmlSchemaAttribute? attribute, ISyntaxNode? node, bool hasValue)
        {
            if (attribute is null)
                return;

            // The node cannot be null here, because CodeCompletion only calls FillAttributes when
            // parent is not null.
            if (AttributeAlreadyDefined(node!, attribute))
                return;

            IListMember listMember = members.CreateListMember();
            listMember.Name = attribute.Name;

            // When a value already exists only the name is replaced, so the value is not written
            // twice.
            if (!hasValue)
            {
                listMember.InsertText = string.Format(
                    "{0}=\"{1}\"",
                    attribute.Name,
                    SyntaxConsts.DefaultCaretSymbol);
            }

            listMember.ImageIndex = 12;
            members.Add(listMember);
        }

        /// <summary>
        /// Gets the name of the element or the qualified element name.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Element name.</returns>
        protected string GetElementName(XmlSchemaElement? element)
        {
            // A reference element (ref=) has no Name, so the name of its QualifiedName is used
            // instead; both can be empty, and callers skip that case.
            string name = element?.Name!;

            if (string.IsNullOrEmpty(name))
                name = element?.QualifiedName?.Name!;

            return name;
        }

        /// <summary>
        /// Gets the type of the schema for the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Schema type or null.</returns>
        protected XmlSchemaType? GetSchemaType(string path)
        {
            if (schemaTypes.TryGetValue(path, out XmlSchemaType? type))
                return type;

            return null;
        }

        /// <summary>
        /// Gets the type of the attribute from
        /// the specified schema type with the specified name.
        /// </summary>
        /// <param name="schemaType">Type of the schema.</param>
        /// <param name="name">The name.</param>
        /// <returns>Schema type.</returns>
        protected XmlSchemaType? GetAttributeType(XmlSchemaType? schemaType, string name)
        {
            if (schemaType is not XmlSchemaComplexType complexType)
                return null;

            // Local and referenced attribute types are both resolved; a named type missing from
            // the schema's own SchemaTypes gives null.
            foreach (XmlSchemaAttribute? attr in complexType.AttributeUses.Values)
            {
                if (attr?.Name == name)
                {
                    if (attr.SchemaType != null)
                        return attr.SchemaType;
                    else if ((attr.SchemaTypeName != null)
                        && schema!.SchemaTypes.Contains(attr.SchemaTypeName))
                    {
                        return schema.SchemaTypes[attr.SchemaTypeName] as XmlSchemaType;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the schema type for the specified schema item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="name">The node name.</param>
        /// <returns>Schema type.</returns>
        protected XmlSchemaType? GetSchemaType(XmlSchemaObject item, out string name)
        {
            name = string.Empty;

            if (item is XmlSchemaElement element)
            {
                name = element?.Name!;
                // ElementSchemaType is filled by compilation, and the fallback covers named types
                // in an uncompiled schema.
                var type = element!.SchemaType ?? element.ElementSchemaType;

                if (type == null && (element.SchemaTypeName != null) &&
                    schema!.SchemaTypes.Contains(element.SchemaTypeName))
                {
                    type = schema.SchemaTypes[element.SchemaTypeName] as XmlSchemaType;
                }

                return type;
            }
            else if (item is XmlSchemaType schemaType)
            {
                name = schemaType.Name!;
                return schemaType;
            }

            return null;
        }

        /// <summary>
        /// Loads the root schema types from the specified schema
        /// objects collection.
        /// </summary>
        /// <param name="schemaObjects">The schema objects.</param>
        protected virtual void LoadRootSchemaTypes(XmlSchemaObjectCollection schemaObjects)
        {
            // Only root-level elements start the paths; named top-level types are not entered as
            // roots.
            XmlSchemaObjectCollection elements = new();

            foreach (XmlSchemaObject item in schemaObjects)
            {
                if (item is XmlSchemaElement ele)
                    elements.Add(ele);
            }

            LoadSchemaTypes(string.Empty, elements, null);
        }

        /// <summary>
        /// Loads the schema types.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="schemaObjects">The schema objects.</param>
        protected virtual void LoadSchemaTypes(string? path,
            XmlSchemaObjectCollection schemaObjects, HashSet<XmlSchemaType>? list = null, int level = 0)
        {
            foreach (XmlSchemaObject item in schemaObjects)
            {
                var type = GetSchemaType(item, out string name);

                // Paths use a backslash separator with no leading one, the same form GetNodePath
                // produces. For example, "root" then "root\\child".
                var newPath = !string.IsNullOrEmpty(path) ? path + "\\" + name : name;

                // Later duplicates overwrite earlier ones, so two child declarations with the same
                // name under one path share the last type.
                if (type is not null)
                    schemaTypes[newPath] = type;

                if (type is not XmlSchemaComplexType complexType)
                    continue;

                // got group base
                XmlSchemaGroupBase groupBase;

                if (complexType.Particle is not XmlSchemaGroupBase gb)
                    groupBase = complexType.ContentTypeParticle as XmlSchemaGroupBase;
                else
                    groupBase = gb;

                if (groupBase is null)
                    continue;

                if (list is null)
                    list = new HashSet<XmlSchemaType>();

                // The set holds the types on the current branch; entering a type already on the
                // branch is limited to MaxRecursionLevel extra levels, which stops recursive
                // schemas from looping forever.
                if (!list.Contains(type))
                {
                    list.Add(type);

                    try
                    {
                        LoadSchemaTypes(newPath, groupBase.Items, list, level + 1);
                    }
                    finally
                    {
                        // Removed again in finally so sibling branches may reuse the type; the set
                        // tracks ancestors only, not every type visited.
                        list.Remove(type);
                    }
                }
                else if (level < SyntaxParserConsts.MaxRecursionLevel)
                {
                    LoadSchemaTypes(newPath, groupBase.Items, list, level + 1);
                }
            }
        }

        /// <summary>
        /// Inits the templates.
        /// </summary>
        protected virtual void InitTemplates()
        {
            // Both start with '<' so that FillTemplates can drop it when '<' has already been
            // typed.
            templates.Add("<!--");
            templates.Add("<![CDATA[");
        }

        /// <summary>
        /// Gets the path from the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Node path.</returns>
        protected virtual string GetNodePath(ISyntaxNode? node)
        {
            if (node is null)
                return string.Empty;

            string path = string.Empty;

            while (node != null)
            {
                if (!string.IsNullOrEmpty(node.Name))
                {
                    // Nodes with empty names are skipped, so unnamed wrapper nodes do not add
                    // empty path parts.
                    path = string.IsNullOrEmpty(path)
                        ? node.Name
                        : string.Format("{0}\\{1}", node.Name, path);
                }

                node = node.Parent;
            }

            return path;
        }

        /// <inheritdoc/>
        protected override void LoadImages()
        {
            if (LoadImagesFunc is null)
                return; // not inited yet

            var assm = typeof(XmlRepository).Assembly;
            var s = "Veldevik.Syntax.Parsers.Advanced.Images.DotNetImagesAlpha" + ImagesResourceNameSuffix + ".png";
            // The resource name depends on ImagesResourceNameSuffix, so both names must match
            // resources embedded in this assembly.
            internalImages = LoadImagesFunc(assm, s);
            s = "Veldevik.Syntax.Parsers.Advanced.Images.DotNetImagesAlphaHighDpi" + ImagesResourceNameSuffix + ".png";
            internalImagesHighDpi = LoadImagesFunc(assm, s);
        }

        /// <summary>
        /// Determines whether attribute already defined.
        /// </summary>
        /// <param name="node">The tag node.</param>
        /// <param name="attribute">The attribute to be validated.</param>
        /// <returns>True if attribute already defined.</returns>
        private bool AttributeAlreadyDefined(ISyntaxNode node, XmlSchemaAttribute attribute)
        {
            // Matches names exactly and case-sensitively, whatever case sensitivity the repository
            // was built with.
            return node.FindNode(XmlNodeType.Attribute)?.ChildList?.
                FirstOrDefault(x => x.Name == attribute.Name) != null;
        }

        /// <summary>
        /// Decides whether the element may be offered in the parent group at the caret, counting
        /// the child open tags of the node.
        /// </summary>
        private bool CanOccurHere(ISyntaxNode? node, Point position,
            XmlSchemaGroupBase? parent, XmlSchemaElement element)
        {
            if (parent is null)
                return true;

            int total = 0;
            int total2 = 0;

            bool hasChoice = parent is XmlSchemaChoice;
            bool hasSeq = parent is XmlSchemaSequence;

            // for group counter
            HashSet<string> hash = new();

            if ((node?.NodeType == XmlNodeType.OpenTag) && node.HasChildren)
            {
                foreach (ISyntaxNode child in node.ChildList!)
                {
                    if (child.NodeType == XmlNodeType.OpenTag)
                    {
                        // For a choice, total2 counts all child open tags, total counts the ones
                        // matching this element, and hash holds the tag names that start before
                        // the caret.
                        if (hasChoice)
                            total2++;

                        // for choice - calc total open tags
                        if (string.Compare(GetElementName(element), child.Name,
                            true) == 0)
                        {
                            total++;
                        }

                        // Before the caret means an earlier line, or the same line at a smaller
                        // column.
                        if ((child.Position.Y < position.Y) ||
                            (child.Position.Y == position.Y) && (child.Position.X < position.X))
                        {
                            if (!hash.Contains(child.Name))
                                hash.Add(child.Name);
                        }
                    }
                }
            }

            decimal max = element.MaxOccurs;

            if (!hasSeq)
            {
                if (hasChoice)
                {
                    // for choice - maximum sum of open tags
                    if (total2 < parent.MaxOccurs)
                        return true;
                    else if (element.MaxOccurs > 1 && total < element.MaxOccurs
                        && total == total2)
                    {
                        return true;
                    }
                    else
                        return false;
                }

                // An "all" group or other non-sequence group only checks this element's own
                // MaxOccurs.
                return total < max;
            }

            // check required elements before the current
            foreach (XmlSchemaObject item in parent.Items)
            {
                if (item is XmlSchemaElement el)
                {
                    if (el == element)
                        break;

                    // An element is hidden while any required element declared before it has not
                    // yet appeared before the caret.
                    if (el.MinOccurs > 0)
                    {
                        if (!hash.Contains(GetElementName(el)))
                            return false;
                    }
                }
            }

            // for sequence - check closed tags after the current
            // do not allow to insert
            for (int i = parent.Items.Count - 1; i >= 0; i--)
            {
                var item = parent.Items[i];

                if (item is XmlSchemaElement el)
                {
                    if (el == element)
                        break;

                    if (hash.Contains(GetElementName(el)))
                        return false;
                }
            }

            // The occurrence limit still applies after the order checks; "unbounded" is
            // decimal.MaxValue, so it never limits.
            return total < max;
        }

        /// <summary>
        /// Finds the parenet open tag node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Open tag node or null.</returns>
        private ISyntaxNode? FindOpenTagNode(ISyntaxNode? node)
        {
            ISyntaxNode? parent = node;

            while (parent is not null)
            {
                if (parent.NodeType == XmlNodeType.OpenTag)
                    break;

                parent = parent.Parent;
            }

            return parent;
        }

        /// <summary>
        /// Determines whether position is inside parameter.
        /// </summary>
        /// <param name="position">Cursor position.</param>
        /// <param name="node">The node.</param>
        /// <param name="hasValue">if set to <c>true</c> has value.</param>
        /// <param name="insideValue">if set to <c>true</c> inside value.</param>
        /// <param name="valueAttr">The value attribute.</param>
        /// <returns>True, if cursor inside parameter.</returns>
        private bool PosInsideParameter(Point position, ISyntaxNode node,
            out bool hasValue, out bool insideValue, out ISyntaxAttribute? valueAttr)
        {
            hasValue = false;
            insideValue = false;
            valueAttr = null;

            switch (node.NodeType)
            {
            case XmlNodeType.Attribute:

                // if attribute name node - it is inside parameter
                return true;

            case XmlNodeType.AttributeValue:
                // if attribute node - check value existence and
                // position inside
                valueAttr = node.FindAttribute(XmlNodeType.AttributeValue.ToString());
                hasValue = valueAttr != null;

                if (valueAttr != null)
                {
                    // Inside means strictly after the value start and either before its end column
                    // or on an earlier line than the end, so a multi-line value counts as inside.
                    insideValue = position.X > valueAttr!.Position.X &&
                        ((position.X < valueAttr.Range!.EndPoint.X) ||
                        (position.Y < valueAttr.Range!.EndPoint.Y));
                }

                return true;

            case XmlNodeType.OpenTag:

                // if open tag - check comment or directive
                var el = node.FindAttribute(XmlLexerToken.Comment.ToString());

                if (el != null)
                {
                    // With a comment or directive on the tag, only a caret at or before its start
                    // on the same line counts; any other line gives false.
                    if (position.Y == el.Range!.StartPoint.Y)
                        return position.X <= el.Range!.StartPoint.X;
                    else
                        return false;
                }

                el = node.FindAttribute(XmlLexerToken.Directive.ToString());

                if (el != null)
                {
                    if (position.Y == el.Range!.StartPoint.Y)
                        return position.X <= el.Range!.StartPoint.X;
                    else
                        return false;
                }

                el = node.FindAttribute(SyntaxConsts.CloseTagExpectedAttribute);

                // A tag with an expected close counts as a parameter when the caret is at or
                // before that marker.
                if (el != null)
                    return (position.Y < el.Range!.StartPoint.Y)
                        || ((position.Y == el.Range!.StartPoint.Y) && (position.X <= el.Range!.StartPoint.X));

                break;
            }

            return false;
        }
    }
}
