/*
 * Parses Visual Basic source case-insensitively and supplies the editor's code completion parts
 * for it. CreateRepository builds a VbRepository over the parser's syntax tree. Only when the
 * CodeCompletion option is on does it fill the repository through RegisterDefaultItems, which
 * registers the VB type names first, with the Microsoft.VisualBasic Strings module added through
 * InitGlobalModules, and then the type-name and keyword snippets. Each of these steps is virtual,
 * so a subclass can replace any of them. SmartCapitalize reads the reswords table, keyed by
 * lower-case words, and queues undoable replacements that give identifier runs the stored spelling
 * of a reserved word. The two GetIncompleteNode overloads walk up the syntax tree looking for a
 * node that carries the DefinitionScopeEndExpected attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>The visual basic language parser.</summary>
    [ToolboxItem(false)]
    [DesignerCategory("Code")]
    public partial class VbParser : NetSyntaxParser
    {
        /// <summary>Used to recognize the reserved words.</summary>
        protected Hashtable reswords;

        /// <summary>Indicates that parser is not case sensitive.</summary>
        public override bool CaseSensitive => false;

        /// <summary>
        /// Default create repository method.
        /// </summary>
        /// <remarks>
        /// <para>Override and return specific implementation if needed.</para>
        /// </remarks>
        public override ICodeCompletionRepository CreateRepository()
        {
            // The repository gets this parser's CaseSensitive value, which is false here, together
            // with the current syntax tree, so both share one case rule and one tree.
            var repository = new VbRepository(this.CaseSensitive, this.SyntaxTree);

            // Without the CodeCompletion flag in Options, none of the default assemblies, types or
            // snippets are registered, and the repository is returned as VbRepository constructs
            // it.
            if ((Options & SyntaxOptions.CodeCompletion) != 0)
            {
                // Default assemblies are registered before the VB-specific items, and this call
                // receives the default value of TechnologyEnvironment.
                repository.RegisterDefaultAssemblies(default(TechnologyEnvironment));
                // This call is virtual, so an override can change the set of default types and
                // snippets without touching the rest of repository creation.
                RegisterDefaultItems(repository);
            }

            return repository;
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        /// <remarks>
        /// <para>Override and return specific implementation if needed.</para>
        /// </remarks>
        public virtual void RegisterDefaultItems(IReflectionRepository repository)
        {
            // Types are registered before snippets. The type step also reaches InitGlobalModules,
            // so an override that skips base.RegisterDefaultTypes loses the Microsoft.VisualBasic
            // registration too.
            RegisterDefaultTypes(repository);
            RegisterDefaultSnippets(repository);
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        /// <remarks>
        /// <para>Override and return specific implementation if needed.</para>
        /// </remarks>
        public virtual void RegisterDefaultTypes(IReflectionRepository repository)
        {
            // Each VB keyword type name is mapped to its CLR type. For example, "Integer" resolves
            // to System.Int32 and "Date" to System.DateTime, so member lookup on these names works
            // against the real .NET types.
            repository.RegisterType("Boolean", typeof(Boolean));
            repository.RegisterType("Byte", typeof(Byte));
            repository.RegisterType("Char", typeof(Char));
            repository.RegisterType("Date", typeof(DateTime));
            repository.RegisterType("Decimal", typeof(Decimal));
            repository.RegisterType("Double", typeof(Double));
            repository.RegisterType("Single", typeof(Single));
            repository.RegisterType("Integer", typeof(Int32));
            repository.RegisterType("Long", typeof(Int64));
            repository.RegisterType("Object", typeof(Object));
            repository.RegisterType("Short", typeof(Int16));
            repository.RegisterType("String", typeof(String));
            repository.RegisterType("__enum", typeof(System.Enum));

            // Global modules are registered last, after every built-in type name above.
            InitGlobalModules(repository);
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        /// <remarks>
        /// <para>Override and return specific implementation if needed.</para>
        /// </remarks>
        public virtual void RegisterDefaultSnippets(IReflectionRepository repository)
        {
            // data types
            repository.RegisterSnippet("Int16", false);
            // Every entry in this group of type names passes false as the second argument, while
            // every keyword entry below passes true. This flag is the only thing that differs
            // between the two groups.
            repository.RegisterSnippet("Int32", false);
            repository.RegisterSnippet("Int64", false);
            repository.RegisterSnippet("SByte", false);
            repository.RegisterSnippet("Single", false);
            repository.RegisterSnippet("UInt16", false);
            repository.RegisterSnippet("UInt32", false);
            repository.RegisterSnippet("UInt64", false);
            repository.RegisterSnippet("UInteger", false);
            repository.RegisterSnippet("ULong", false);
            repository.RegisterSnippet("UShort", false);

            // code keywords
            repository.RegisterSnippet("#Const", true);
            // Multi-word constructs such as "#End If", "End Sub" and "Protected Friend" are
            // registered as single snippets. Their spacing and casing are exactly what completion
            // will offer.
            repository.RegisterSnippet("#Else", true);
            repository.RegisterSnippet("#ElseIf", true);
            repository.RegisterSnippet("#End If", true);
            repository.RegisterSnippet("#End Region", true);
            repository.RegisterSnippet("#If", true);
            repository.RegisterSnippet("#Region", true);
            repository.RegisterSnippet("AddHandler", true);
            repository.RegisterSnippet("AddressOf", true);
            repository.RegisterSnippet("Alias", true);
            repository.RegisterSnippet("And", true);
            repository.RegisterSnippet("AndAlso", true);
            repository.RegisterSnippet("As", true);
            repository.RegisterSnippet("ByRef", true);
            repository.RegisterSnippet("ByVal", true);
            repository.RegisterSnippet("Class", true);
            repository.RegisterSnippet("Const", true);
            repository.RegisterSnippet("Declare", true);
            repository.RegisterSnippet("Default", true);
            repository.RegisterSnippet("Delegate", true);
            repository.RegisterSnippet("Dim", true);
            repository.RegisterSnippet("End", true);
            repository.RegisterSnippet("End AddHandler", true);
            repository.RegisterSnippet("End Class", true);
            repository.RegisterSnippet("End Enum", true);
            repository.RegisterSnippet("End Event", true);
            repository.RegisterSnippet("End Function", true);
            repository.RegisterSnippet("End Get", true);
            repository.RegisterSnippet("End Interface", true);
            repository.RegisterSnippet("End Module", true);
            repository.RegisterSnippet("End Namespace", true);
            repository.RegisterSnippet("End Operator", true);
            repository.RegisterSnippet("End Property", true);
            repository.RegisterSnippet("End RaiseEvent", true);
            repository.RegisterSnippet("End RemoveHandler", true);
            repository.RegisterSnippet("End Set", true);
            repository.RegisterSnippet("End Structure", true);
            repository.RegisterSnippet("End Sub", true);
            repository.RegisterSnippet("Enum", true);
            repository.RegisterSnippet("Event", true);
            repository.RegisterSnippet("Friend", true);
            repository.RegisterSnippet("Function", true);
            repository.RegisterSnippet("Get", true);
            repository.RegisterSnippet("GetType", true);
            repository.RegisterSnippet("Handles", true);
            repository.RegisterSnippet("Implements", true);
            repository.RegisterSnippet("Imports", true);
            repository.RegisterSnippet("In", true);
            repository.RegisterSnippet("Inherits", true);
            repository.RegisterSnippet("Interface", true);
            repository.RegisterSnippet("Is", true);
            repository.RegisterSnippet("IsNot", true);
            repository.RegisterSnippet("Let", true);
            repository.RegisterSnippet("Lib", true);
            repository.RegisterSnippet("Like", true);
            repository.RegisterSnippet("Mid", true);
            repository.RegisterSnippet("Mod", true);
            repository.RegisterSnippet("Module", true);
            repository.RegisterSnippet("MustInherit", true);
            repository.RegisterSnippet("MustOverride", true);
            repository.RegisterSnippet("Namespace", true);
            repository.RegisterSnippet("New", true);
            repository.RegisterSnippet("Not", true);
            repository.RegisterSnippet("Nothing", true);
            repository.RegisterSnippet("NotInheritable", true);
            repository.RegisterSnippet("NotOverridable", true);
            repository.RegisterSnippet("On", true);
            repository.RegisterSnippet("Of", true);
            repository.RegisterSnippet("Operator", true);
            repository.RegisterSnippet("Option", true);
            repository.RegisterSnippet("Optional", true);
            repository.RegisterSnippet("Or", true);
            repository.RegisterSnippet("OrElse", true);
            repository.RegisterSnippet("Overrides", true);
            repository.RegisterSnippet("Overridable", true);
            repository.RegisterSnippet("ParamArray", true);
            repository.RegisterSnippet("Partial", true);
            repository.RegisterSnippet("Private", true);
            repository.RegisterSnippet("Property", true);
            repository.RegisterSnippet("Protected", true);
            repository.RegisterSnippet("Protected Friend", true);
            repository.RegisterSnippet("Public", true);
            repository.RegisterSnippet("RaiseEvent", true);
            repository.RegisterSnippet("ReadOnly", true);
            repository.RegisterSnippet("RemoveHandler", true);
            repository.RegisterSnippet("Select", true);
            repository.RegisterSnippet("Set", true);
            repository.RegisterSnippet("Shadows", true);
            repository.RegisterSnippet("Shared", true);
            repository.RegisterSnippet("Static", true);
            repository.RegisterSnippet("Structure", true);
            repository.RegisterSnippet("Sub", true);
            repository.RegisterSnippet("TypeOf", true);
            repository.RegisterSnippet("With", true);
            repository.RegisterSnippet("WithEvents", true);
            repository.RegisterSnippet("WriteOnly", true);
            repository.RegisterSnippet("Xor", true);
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        /// <remarks>
        /// <para>Override and return specific implementation if needed.</para>
        /// </remarks>
        protected virtual void InitGlobalModules(IReflectionRepository repository)
        {
            // The namespace is registered before the Strings type that belongs to it.
            repository.RegisterNamespace("Microsoft.VisualBasic");
            // Unlike the built-in type names above, Strings is registered with an extra true
            // argument.
            repository.RegisterType(
                "Strings", typeof(Microsoft.VisualBasic.Strings), true);
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        protected override IListMembers CreateListMembers()
        {
            // This factory hook hands the base parser a VB-specific member list.
            // CreateParameterInfo below does the same for parameter info.
            return new VbListMembers();
        }

        /// <summary>
        /// Default implementation.
        /// </summary>
        protected override IParameterInfo CreateParameterInfo()
        {
            return new VbParameterInfo();
        }

        // Makes smart capitalization of language constructions.
        // For each language construstion if the source text
        // contains this construstion but in any case,
        // the source text is modified.
        //
        // s: Source text.
        //
        // colorData: Language constructions.
        //
        // operations: List of text undo operations.
        protected virtual void SmartCapitalize(string s,
            StringItemInfo[] colorData, ITextUndoList operations)
        {
            // The scan runs one character at a time, and colorData is indexed by character
            // position. colorData must therefore hold at least s.Length entries, and an empty s
            // queues nothing.
            for (int i = 0, count = s.Length; i < count; ++i)
            {
                if (colorData[i].Data == (int)VbLexerToken.Identificator)
                {
                    // j advances to the last character of the contiguous run tagged Identificator.
                    // For "dim x = 1" with characters 0 to 2 tagged, j stops at 2 because
                    // character 3 is not an identifier.
                    int j = i;
                    for (; j < count - 1; ++j)
                    {
                        // j stops at count - 1, so this check never reads past the end of the
                        // text.
                        if (colorData[j + 1].Data !=
                            (int)VbLexerToken.Identificator)
                            break;
                    }

                    // The word spans positions i through j inclusive, so its length is j - i + 1.
                    // In the example above the word is "dim".
                    string word = s.Substring(i, j - i + 1);
                    // The lookup key is lower-cased, so reswords must be keyed in lower case. A
                    // word that is not reserved gives null and is left unchanged.
                    object entry = reswords[word.ToLower()];
                    if (entry != null)
                    {
                        // The entry's text is taken as the canonical spelling of the word.
                        string stored = entry.ToString();
                        // An entry whose text equals the EndIf token name is never written as
                        // stored. It is replaced by the End and If token names joined with a
                        // space, so it becomes "End If" and its length can differ from the
                        // original run.
                        if (stored == VbLexerToken.EndIf.ToString())
                            operations.Add(new TextUndo(i, j - i + 1,
                                VbLexerToken.End.ToString() + " " +
                                VbLexerToken.If.ToString(), null));
                        else
                            if (stored != word)
                                operations.Add(new TextUndo(i, j - i + 1,
                                stored, null));
                    }

                    // Setting i to the end of the run, followed by the loop's ++i, moves the scan
                    // to the first character after the word, so no word is examined twice.
                    i = j;
                }
            }
        }

        // Returns an incomplete node among the specified node and its parents
        // of the same type.
        //
        // node: Node to search.
        //
        // nodeType: Node type.
        protected virtual ISyntaxNode GetIncompleteNode(ISyntaxNode node,
            int nodeType)
        {
            // The walk climbs only through a chain of ancestors that share nodeType and returns
            // the first one still carrying DefinitionScopeEndExpected.
            while (node != null)
            {
                // The first ancestor of another type ends the search, so an incomplete node above
                // it is never found this way.
                if (node.NodeType != nodeType) break;
                if (node.FindAttribute(SyntaxConsts.DefinitionScopeEndExpected) != null)
                    return node;

                node = node.Parent;
            }

            // The result is null when the chain ends without an incomplete node, or when node was
            // null from the start.
            return null;
        }

        // Returns an incomplete node among the specified node and its parents.
        //
        // node: Node to search.
        //
        // position: Node position.
        protected virtual ISyntaxNode GetIncompleteNode(ISyntaxNode node,
            ref Point position)
        {
            while (node != null)
            {
                // The numeric node type is read as a NetNodeType so that the block kinds can be
                // matched by name.
                NetNodeType id = (NetNodeType)node.NodeType;
                switch (id)
                {
                    // For block-like nodes, the node itself is returned if it is incomplete, and
                    // position is left untouched. Otherwise the same-type chain above it is
                    // searched.
                    case NetNodeType.Class:
                    case NetNodeType.Struct:
                    case NetNodeType.Property:
                    case NetNodeType.XmlComment:
                    case NetNodeType.IfStatement:
                    case NetNodeType.WhileStatement:
                    case NetNodeType.DoStatement:
                    case NetNodeType.ForStatement:
                    case NetNodeType.ForEachStatement:
                    case NetNodeType.TryStatement:
                    case NetNodeType.UsingStatement:
                    case NetNodeType.BlockStatement:
                    case NetNodeType.ElseIfStatement:
                    case NetNodeType.SelectStatement:
                    case NetNodeType.WithStatement:
                        {
                            if (node.FindAttribute(SyntaxConsts.DefinitionScopeEndExpected) != null)
                                return node;

                            // Searching starts at the parent, because the node itself was already
                            // checked. An If nested inside an unclosed If finds the outer If here.
                            var n = GetIncompleteNode(node.Parent, node.NodeType);
                            if (n != null)
                            {
                                // Only a match found among the ancestors updates position, which
                                // then becomes that ancestor's position.
                                position = n.Position; return n;
                            }

                            // A block-like node always ends the walk, even when nothing was found.
                            // Ancestors of other kinds above it are never examined.
                            return null;
                        }

                    // For a parameter list, the walk looks among its siblings for an
                    // IdentificatorParameterList that starts exactly where this list ends.
                    case NetNodeType.ParameterList:
                        {
                            if (node.Parent != null)
                                foreach (var s in node.Parent.ChildList)
                                    if (s.NodeType == (int)NetNodeType.IdentificatorParameterList &&
                                        node.Range.EndPoint == s.Range.StartPoint)
                                    {
                                        // The first such sibling decides the result: it is
                                        // returned if it carries DefinitionScopeEndExpected, and
                                        // null is returned otherwise.
                                        node = s;
                                        if (node.FindAttribute(SyntaxConsts.DefinitionScopeEndExpected) != null)
                                            return node;

                                        return null;
                                    }

                            // When no adjacent sibling exists, or the node has no parent, the walk
                            // continues upward like any other node type.
                            break;
                        }
                }

                // Node types not listed above are passed over, and the search moves to the parent.
                node = node.Parent;
            }

            // Reaching the root without a match gives null, and position keeps its incoming value.
            return null;
        }
    }
}
