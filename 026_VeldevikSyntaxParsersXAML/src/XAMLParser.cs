using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.XAML
{
    /// <summary>
    /// Colours XAML and builds its element tree (as <see cref="XmlParser"/>); each attribute is a
    /// Text node named as the attribute whose Text attribute holds the value and its range, so the
    /// repository can tell when the caret is inside a value. <see cref="Namespaces"/> maps the
    /// prefixes the document declares to their XML namespaces. Completion of element names,
    /// attributes, values and markup extensions comes from <see cref="XAMLRepository"/>, whose
    /// type database is the WPF one or, for a document in the MAUI namespace, the MAUI one.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class XAMLParser : XmlParser
    {
        /// <summary>The default XML namespace of .NET MAUI documents.</summary>
        public const string MauiNamespace = "http://schemas.microsoft.com/dotnet/2021/maui";

        private readonly Dictionary<string, string> namespaces = new Dictionary<string, string>();
        private bool useMaui;

        public XAMLParser()
        {
            CodeCompletionChars = new[] { '<', '.', ':', ' ', '"', '{', '>' };
        }

        /// <summary>
        /// Gets the XML namespaces the document declares, by prefix ("" for the default namespace).
        /// </summary>
        [Browsable(false)]
        public IDictionary<string, string> Namespaces => namespaces;

        /// <summary>
        /// Gets or sets whether completion uses the .NET MAUI types rather than the WPF ones; set
        /// by a parse of a document whose default namespace is <see cref="MauiNamespace"/>.
        /// </summary>
        [DefaultValue(false)]
        public bool UseMaui
        {
            get
            {
                return useMaui;
            }

            set
            {
                if (useMaui != value)
                {
                    useMaui = value;
                    if (HasCompletionRepository)
                        CompletionRepository = null;
                }
            }
        }

        /// <inheritdoc />
        public override ICodeCompletionRepository CreateRepository()
        {
            return new XAMLRepository(this, SyntaxTree, UseMaui);
        }

        /// <summary>
        /// Builds the tree and collects the xmlns declarations.
        /// </summary>
        public override void ReparseText()
        {
            namespaces.Clear();
            base.ReparseText();
            CollectNamespaces(SyntaxTree.Root);
            if (namespaces.TryGetValue(string.Empty, out string defaultNamespace))
                UseMaui = defaultNamespace == MauiNamespace;
        }

        /// <summary>
        /// '&lt;', ' ', '.', ':', '"' and '{' complete names, attributes, values and markup
        /// extensions; '&gt;' offers the closing tag.
        /// </summary>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            if (ch == '>')
                return CodeCompletionType.DelimChar;
            return CodeCompletionChars.Contains(ch) ? CodeCompletionType.Delimiters : CodeCompletionType.None;
        }

        /// <summary>
        /// Completes at the position through the repository; word completion and member lists
        /// are element, attribute or value completion here.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            text = text ?? string.Empty;
            CodeCompletionType type = e.CompletionType;
            if (type == CodeCompletionType.None || type == CodeCompletionType.Unknown)
                type = e.KeyChar != '\0' ? GetCompletionType(e.KeyChar) : CodeCompletionType.None;
            if (type == CodeCompletionType.ListMembers || type == CodeCompletionType.CompleteWord || type == CodeCompletionType.ListWords)
                type = CodeCompletionType.Delimiters;
            if (type == CodeCompletionType.None)
                return;
            e.CompletionType = type;
            if (!(CompletionRepository is IXAMLRepository repository))
                return;

            ISyntaxNode node = GetNodeAt(position);
            if (type != CodeCompletionType.DelimChar)
            {
                while (node != null && node.Parent != null && node.NodeType != XmlNodeType.OpenTag)
                    node = node.Parent;
            }
            else if (position.X > 0)
            {
                // The caret follows the '>' just typed: the element it closes.
                node = ElementEndingAt(SyntaxTree.Root, new Point(position.X - 1, position.Y)) ?? node;
            }

            string name = string.Empty;
            repository.CodeCompletion(position, e, node ?? SyntaxTree.Root, text, ref name);
            e.NeedShow = e.Provider is IListMembers list && list.Count > 0;
        }

        /// <summary>
        /// Parses an element's start tag: each attribute becomes a Text node (see the class remarks).
        /// </summary>
        protected override int ParseOpenTag()
        {
            Point start = TokenPosition;
            ISyntaxNode node = ParseTagName(out int token);
            if (node == null)
                return token;
            while (!Eof)
            {
                if (token == (int)XmlLexerToken.Name)
                {
                    var attr = node.AddChild(new SyntaxNode(TokenPosition, TokenString, XmlNodeType.Text));
                    attr.Range.EndPoint = CurrentPosition;
                    node.Range.EndPoint = CurrentPosition;
                    token = NextToken();
                    if (token == (int)XmlLexerToken.Equal)
                    {
                        token = NextToken();
                        if (token == (int)XmlLexerToken.String)
                        {
                            Point valueStart = TokenPosition;
                            string value = ReadQuotedValue();

                            // The value's range runs from its opening quote to its closing quote.
                            bool closed = value.Length > 1 && value[value.Length - 1] == value[0];
                            Point valueEnd = closed ? new Point(CurrentPosition.X - 1, CurrentPosition.Y) : CurrentPosition;
                            attr.AddAttribute(new SyntaxAttribute(valueStart, XmlNodeType.Text.ToString(), Unquote(value))
                            {
                                Range = new Veldevik.Common.Range(valueStart, valueEnd),
                            });
                            attr.Range.EndPoint = CurrentPosition;
                            node.Range.EndPoint = CurrentPosition;
                            token = NextToken();
                        }
                    }
                }
                else if (token == (int)XmlLexerToken.Ltg)
                {
                    return EndOpenTag(node);
                }
                else if (token == (int)XmlLexerToken.OpenTag || token == (int)XmlLexerToken.CloseTag)
                {
                    break;
                }
                else
                {
                    token = NextToken();
                }
            }

            // The tag was not closed with '>': it ends where the next tag starts.
            node.Range.EndPoint = Eof ? CurrentPosition : TokenPosition;
            AddError(start, node.Name, ">" + " " + StringConsts.ErrExpected);
            return token;
        }

        private void CollectNamespaces(ISyntaxNode node)
        {
            if (!node.HasChildren)
                return;
            foreach (ISyntaxNode child in node.ChildList)
            {
                if (child.NodeType == XmlNodeType.Text && child.Parent.NodeType == XmlNodeType.OpenTag &&
                    (child.Name == "xmlns" || child.Name.StartsWith("xmlns:", StringComparison.Ordinal)))
                {
                    string prefix = child.Name == "xmlns" ? string.Empty : child.Name.Substring(6);
                    if (!namespaces.ContainsKey(prefix))
                        namespaces[prefix] = child.GetAttrValue(XmlNodeType.Text.ToString()) ?? string.Empty;
                }
                else if (child.NodeType == XmlNodeType.OpenTag)
                {
                    CollectNamespaces(child);
                }
            }
        }

        private static ISyntaxNode ElementEndingAt(ISyntaxNode node, Point position)
        {
            if (!node.HasChildren)
                return null;
            foreach (ISyntaxNode child in node.ChildList)
            {
                if (child.NodeType != XmlNodeType.OpenTag)
                    continue;
                ISyntaxAttribute ltg = child.FindAttribute(XmlLexerToken.Ltg.ToString());
                if (ltg != null && ltg.Position == position)
                    return child;
                ISyntaxNode inner = ElementEndingAt(child, position);
                if (inner != null)
                    return inner;
            }

            return null;
        }
    }
}
