using System;
using System.ComponentModel;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Node types of the tree <see cref="XmlParser"/> builds. They sit here, in Veldevik.Syntax,
    /// so that callers which also import System.Xml get these.
    /// </summary>
    public static class XmlNodeType
    {
        /// <summary>The document.</summary>
        public const int Unit = 0;

        /// <summary>An element: Name is the tag name; attributes Name (the tag name) and Ltg (the closing '>').</summary>
        public const int OpenTag = 1;

        /// <summary>The closing tag of an element, a child of its OpenTag node.</summary>
        public const int CloseTag = 2;

        /// <summary>The list of an element's attributes; its children are AttributeValue nodes.</summary>
        public const int Attribute = 3;

        /// <summary>One attribute: Name is the attribute name; its AttributeValue attribute holds the value.</summary>
        public const int AttributeValue = 4;

        /// <summary>Text between tags; its Text attribute holds the text.</summary>
        public const int Text = 5;

        /// <summary>A comment.</summary>
        public const int Comment = 6;

        /// <summary>A CDATA section.</summary>
        public const int CDATA = 7;

        /// <summary>An entity reference such as &amp;amp;.</summary>
        public const int Entity = 8;

        /// <summary>A processing instruction or declaration (&lt;?xml ...?&gt;, &lt;!DOCTYPE ...&gt;).</summary>
        public const int Reserved = 9;

        /// <summary>Data of an element (text content seen as one value).</summary>
        public const int ElementData = 10;

        /// <summary>An element as a whole.</summary>
        public const int Element = 11;

        /// <summary>The end of an element.</summary>
        public const int EndElement = 12;

        /// <summary>Whitespace between tags.</summary>
        public const int IgnorableWhitespace = 13;
    }

    /// <summary>
    /// Tokens of <see cref="XmlParser"/>.
    /// </summary>
    public enum XmlLexerToken
    {
        Whitespace,
        Text,
        Entity,

        /// <summary>'&lt;' starting a tag.</summary>
        OpenTag,

        /// <summary>'&lt;/' starting a closing tag.</summary>
        CloseTag,

        /// <summary>A tag or attribute name.</summary>
        Name,

        /// <summary>'&gt;' or '/&gt;' ending a tag.</summary>
        Ltg,
        Equal,
        String,
        Comment,
        CData,
        Directive,
        Symbol,
    }

    /// <summary>
    /// Colours XML and builds its element tree (see <see cref="XmlNodeType"/>); comments, CDATA,
    /// declarations and attribute values may run over several lines. Unclosed or mismatched tags
    /// are reported as syntax errors.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class XmlParser : SyntaxParser
    {
        /// <summary>Between tags.</summary>
        protected const int StateContent = 0;

        /// <summary>Inside a tag, after its name.</summary>
        protected const int StateTag = 1;

        /// <summary>Inside a comment.</summary>
        protected const int StateComment = 2;

        /// <summary>Inside a CDATA section.</summary>
        protected const int StateCData = 3;

        /// <summary>Inside a declaration or processing instruction.</summary>
        protected const int StateDirective = 4;

        /// <summary>Inside a double-quoted attribute value.</summary>
        protected const int StateDoubleQuote = 5;

        /// <summary>Inside a single-quoted attribute value.</summary>
        protected const int StateSingleQuote = 6;

        /// <summary>Right after '&lt;' or '&lt;/': the tag name follows.</summary>
        protected const int StateTagName = 7;

        /// <summary>Whether the last Name token was a tag name (not an attribute name).</summary>
        private bool tagName;

        public XmlParser()
        {
            CodeCompletionChars = new[] { '<', '/', ' ' };
        }

        /// <inheritdoc />
        public override bool CaseSensitive => true;

        /// <inheritdoc />
        public override string GetSingleLineComment()
        {
            return null;
        }

        /// <inheritdoc />
        public override bool GetMultiLineComment(out string start, out string end)
        {
            start = "<!--";
            end = "-->";
            return true;
        }

        /// <summary>
        /// Builds the element tree of <see cref="Lexer.Lexer.Strings"/>.
        /// </summary>
        public override void ReparseText()
        {
            Reset();
            ISyntaxNode root = SyntaxTree.Root;
            root.NodeType = XmlNodeType.Unit;
            root.Name = FileName;
            root.Position = Point.Empty;
            Point last = Point.Empty;
            int token = NextToken();
            while (!Eof)
            {
                token = ParseToken(token);
                last = CurrentPosition;
            }

            // Elements still open at the end are reported and end at the end of the text.
            while (SyntaxTree.Current != root)
            {
                ISyntaxNode open = SyntaxTree.Pop();
                AddError(open.Position, open.Name, "</" + open.Name + "> " + StringConsts.ErrExpected);
                open.Range.EndPoint = last;
            }

            root.Range.EndPoint = last;
            base.ReparseText();
        }

        /// <summary>
        /// Adds the elements, comments, CDATA sections and declarations that span lines.
        /// </summary>
        public override int Outline(System.Collections.Generic.IList<IRange> ranges)
        {
            int count = ranges.Count;
            OutlineNode(SyntaxTree.Root, ranges);
            return ranges.Count - count;
        }

        private static void OutlineNode(ISyntaxNode node, System.Collections.Generic.IList<IRange> ranges)
        {
            if (!node.HasChildren)
                return;
            foreach (ISyntaxNode child in node.ChildList)
            {
                bool outlined = child.NodeType == XmlNodeType.OpenTag || child.NodeType == XmlNodeType.Comment ||
                    child.NodeType == XmlNodeType.CDATA || child.NodeType == XmlNodeType.Reserved;
                if (outlined && child.Range.EndPoint.Y > child.Range.StartPoint.Y)
                    ranges.Add(child.Range);
                if (child.NodeType == XmlNodeType.OpenTag)
                    OutlineNode(child, ranges);
            }
        }

        /// <summary>
        /// Handles the token the lexer is on and gives the next one.
        /// </summary>
        protected virtual int ParseToken(int token)
        {
            switch ((XmlLexerToken)token)
            {
                case XmlLexerToken.OpenTag:
                    return ParseOpenTag();
                case XmlLexerToken.CloseTag:
                    return ParseCloseTag();
                case XmlLexerToken.Comment:
                    return ParseMultiLine(XmlNodeType.Comment, XmlLexerToken.Comment);
                case XmlLexerToken.CData:
                    return ParseMultiLine(XmlNodeType.CDATA, XmlLexerToken.CData);
                case XmlLexerToken.Directive:
                    return ParseMultiLine(XmlNodeType.Reserved, XmlLexerToken.Directive);
                case XmlLexerToken.Entity:
                    AddNode(new SyntaxNode(TokenPosition, TokenString, XmlNodeType.Entity), CurrentPosition);
                    return NextToken();
                case XmlLexerToken.Text:
                    var text = new SyntaxNode(TokenPosition, TokenString.Trim(), XmlNodeType.Text);
                    text.AddAttribute(new SyntaxAttribute(TokenPosition, XmlNodeType.Text.ToString(), TokenString));
                    AddNode(text, CurrentPosition);
                    return NextToken();
                default:
                    return NextToken();
            }
        }

        /// <summary>
        /// Parses '&lt;name attr="value" ...&gt;' (or '/&gt;') into an OpenTag node and, unless it closes itself, opens it.
        /// </summary>
        protected virtual int ParseOpenTag()
        {
            Point start = TokenPosition;
            ISyntaxNode node = ParseTagName(out int token);
            if (node == null)
                return token;
            ISyntaxNode attributes = null;
            while (!Eof)
            {
                if (token == (int)XmlLexerToken.Name)
                {
                    if (attributes == null)
                        attributes = node.AddChild(new SyntaxNode(TokenPosition, string.Empty, XmlNodeType.Attribute));
                    var attr = attributes.AddChild(new SyntaxNode(TokenPosition, TokenString, XmlNodeType.AttributeValue));
                    attr.Range.EndPoint = CurrentPosition;
                    attributes.Range.EndPoint = CurrentPosition;
                    token = NextToken();
                    if (token == (int)XmlLexerToken.Equal)
                    {
                        token = NextToken();
                        if (token == (int)XmlLexerToken.String)
                        {
                            Point valueStart = TokenPosition;
                            string value = ReadQuotedValue();
                            attr.AddAttribute(new SyntaxAttribute(valueStart, XmlNodeType.AttributeValue.ToString(), Unquote(value))
                            {
                                Range = new Veldevik.Common.Range(valueStart, CurrentPosition),
                            });
                            attr.Range.EndPoint = CurrentPosition;
                            attributes.Range.EndPoint = CurrentPosition;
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

            // The tag was not closed with '>'.
            node.Range.EndPoint = CurrentPosition;
            AddError(start, node.Name, ">" + " " + StringConsts.ErrExpected);
            return token;
        }

        /// <summary>
        /// Reads the tag name after '&lt;' (the current token) into an OpenTag node added to the current
        /// node and steps past it; gives null, with an error, when no name follows.
        /// </summary>
        protected ISyntaxNode ParseTagName(out int token)
        {
            Point start = TokenPosition;
            token = NextToken();
            if (token != (int)XmlLexerToken.Name)
            {
                AddError(start, "<", XmlLexerToken.Name + " " + StringConsts.ErrExpected);
                return null;
            }

            var node = new SyntaxNode(start, TokenString, XmlNodeType.OpenTag);
            node.AddAttribute(new SyntaxAttribute(TokenPosition, XmlLexerToken.Name.ToString(), TokenString) { Range = new Veldevik.Common.Range(TokenPosition, CurrentPosition) });
            SyntaxTree.Current.AddChild(node);
            token = NextToken();
            return node;
        }

        /// <summary>
        /// Reads a quoted attribute value (the current String token) with the lines it continues over
        /// while the lexer stays in a quote state.
        /// </summary>
        protected string ReadQuotedValue()
        {
            string value = TokenString;
            while (State == StateDoubleQuote || State == StateSingleQuote)
            {
                if (NextToken() < 0)
                    break;
                value += "\r\n" + TokenString;
            }

            return value;
        }

        /// <summary>
        /// Ends a start tag at its '&gt;' or '/&gt;' (the current token): opens the element unless it closes itself.
        /// </summary>
        protected int EndOpenTag(ISyntaxNode node)
        {
            node.AddAttribute(new SyntaxAttribute(TokenPosition, XmlLexerToken.Ltg.ToString(), TokenString) { Range = new Veldevik.Common.Range(TokenPosition, CurrentPosition) });
            node.Range.EndPoint = CurrentPosition;
            if (TokenString != "/>")
                SyntaxTree.Push(node);
            return NextToken();
        }

        /// <summary>
        /// Parses '&lt;/name&gt;': closes the matching open element (and, with an error, the ones left open inside it).
        /// </summary>
        protected virtual int ParseCloseTag()
        {
            Point start = TokenPosition;
            int token = NextToken();
            string name = token == (int)XmlLexerToken.Name ? TokenString : string.Empty;
            if (token == (int)XmlLexerToken.Name)
                token = NextToken();
            Point end = CurrentPosition;
            if (token == (int)XmlLexerToken.Ltg)
                token = NextToken();
            else
                AddError(start, name, ">" + " " + StringConsts.ErrExpected);

            ISyntaxNode open = FindOpen(name);
            if (open == null)
            {
                AddError(start, name, "no open <" + name + "> for </" + name + ">");
                return token;
            }

            while (SyntaxTree.Current != open)
            {
                ISyntaxNode inner = SyntaxTree.Pop();
                AddError(inner.Position, inner.Name, "</" + inner.Name + "> " + StringConsts.ErrExpected);
                inner.Range.EndPoint = start;
            }

            SyntaxTree.Pop();
            open.AddChild(new SyntaxNode(start, name, XmlNodeType.CloseTag)).Range.EndPoint = end;
            open.Range.EndPoint = end;
            return token;
        }

        /// <summary>
        /// Parses a comment, CDATA section or declaration, which may run over several lines.
        /// </summary>
        protected virtual int ParseMultiLine(int nodeType, XmlLexerToken kind)
        {
            Point start = TokenPosition;
            string text = TokenString;
            int state = State;
            while (State != StateContent && !Eof)
            {
                if (NextToken() < 0)
                    break;
                text += "\r\n" + TokenString;
            }

            var node = new SyntaxNode(start, string.Empty, nodeType);
            node.AddAttribute(new SyntaxAttribute(start, kind.ToString(), text) { Range = new Veldevik.Common.Range(start, CurrentPosition) });
            AddNode(node, CurrentPosition);
            return NextToken();
        }

        /// <inheritdoc />
        protected override void InitLexer()
        {
            base.InitLexer();
            RegisterLexerProc(StateContent, LexContent);
            RegisterLexerProc(StateTagName, LexTagName);
            RegisterLexerProc(StateTag, LexTag);
            RegisterLexerProc(StateComment, () => LexUntil("-->", XmlLexerToken.Comment));
            RegisterLexerProc(StateCData, () => LexUntil("]]>", XmlLexerToken.CData));
            RegisterLexerProc(StateDirective, () => LexUntil(">", XmlLexerToken.Directive));
            RegisterLexerProc(StateDoubleQuote, () => LexUntil("\"", XmlLexerToken.String, StateTag));
            RegisterLexerProc(StateSingleQuote, () => LexUntil("'", XmlLexerToken.String, StateTag));
        }

        /// <inheritdoc />
        protected override int GetLexerStyle(int token)
        {
            switch ((XmlLexerToken)token)
            {
                case XmlLexerToken.Name:
                    return tagName ? (int)SyntaxTextStyleID.Keyword : (int)SyntaxTextStyleID.HtmlParam;
                case XmlLexerToken.String:
                    return (int)SyntaxTextStyleID.String;
                case XmlLexerToken.Comment:
                    return (int)SyntaxTextStyleID.Comment;
                case XmlLexerToken.CData:
                    return (int)SyntaxTextStyleID.String;
                case XmlLexerToken.Directive:
                    return (int)SyntaxTextStyleID.Directive;
                case XmlLexerToken.Entity:
                    return (int)SyntaxTextStyleID.Number;
                case XmlLexerToken.OpenTag:
                case XmlLexerToken.CloseTag:
                case XmlLexerToken.Ltg:
                case XmlLexerToken.Equal:
                case XmlLexerToken.Symbol:
                    return (int)SyntaxTextStyleID.Symbol;
                case XmlLexerToken.Whitespace:
                    return (int)SyntaxTextStyleID.Whitespace;
                default:
                    return (int)SyntaxTextStyleID.Idents;
            }
        }

        /// <inheritdoc />
        protected override bool IsValidToken(int tok)
        {
            return tok >= 0 && tok != (int)XmlLexerToken.Whitespace;
        }

        /// <inheritdoc />
        protected override bool IsIdentChar(char ch)
        {
            return char.IsLetterOrDigit(ch) || ch == '_' || ch == ':' || ch == '-' || ch == '.';
        }

        /// <summary>
        /// Lexes text between tags: whitespace, an entity, a text run or the start of a tag, comment, CDATA or declaration.
        /// </summary>
        protected virtual int LexContent()
        {
            char ch = source[currentPos];
            if (char.IsWhiteSpace(ch))
            {
                LexSpace();
                return (int)XmlLexerToken.Whitespace;
            }

            if (ch == '&')
            {
                int end = source.IndexOf(';', currentPos);
                currentPos = end > currentPos ? end + 1 : currentPos + 1;
                return (int)XmlLexerToken.Entity;
            }

            if (ch == '<')
            {
                if (StartsWith("<!--"))
                    return LexUntil("-->", XmlLexerToken.Comment, StateContent, StateComment, 4);
                if (StartsWith("<![CDATA["))
                    return LexUntil("]]>", XmlLexerToken.CData, StateContent, StateCData, 9);
                if (StartsWith("<?") || StartsWith("<!"))
                    return LexUntil(">", XmlLexerToken.Directive, StateContent, StateDirective, 2);
                State = StateTagName;
                if (StartsWith("</"))
                {
                    currentPos += 2;
                    return (int)XmlLexerToken.CloseTag;
                }

                currentPos++;
                return (int)XmlLexerToken.OpenTag;
            }

            while (currentPos < source.Length && source[currentPos] != '<' && source[currentPos] != '&')
                currentPos++;
            return (int)XmlLexerToken.Text;
        }

        /// <summary>
        /// Lexes the name right after '&lt;' or '&lt;/'.
        /// </summary>
        protected virtual int LexTagName()
        {
            State = StateTag;
            if (IsIdentChar(source[currentPos]))
            {
                LexIdent();
                tagName = true;
                return (int)XmlLexerToken.Name;
            }

            return LexTag();
        }

        /// <summary>
        /// Lexes inside a tag: attribute names, '=', quoted values and the closing '&gt;' or '/&gt;'.
        /// </summary>
        protected virtual int LexTag()
        {
            char ch = source[currentPos];
            if (char.IsWhiteSpace(ch))
            {
                LexSpace();
                return (int)XmlLexerToken.Whitespace;
            }

            if (IsIdentChar(ch))
            {
                LexIdent();
                tagName = false;
                return (int)XmlLexerToken.Name;
            }

            switch (ch)
            {
                case '=':
                    currentPos++;
                    return (int)XmlLexerToken.Equal;
                case '"':
                    return LexUntil("\"", XmlLexerToken.String, StateTag, StateDoubleQuote, 1);
                case '\'':
                    return LexUntil("'", XmlLexerToken.String, StateTag, StateSingleQuote, 1);
                case '>':
                    currentPos++;
                    State = StateContent;
                    return (int)XmlLexerToken.Ltg;
                case '/':
                    if (StartsWith("/>"))
                    {
                        currentPos += 2;
                        State = StateContent;
                        return (int)XmlLexerToken.Ltg;
                    }

                    break;
                case '<':
                    // A new tag starts before this one was closed.
                    State = StateContent;
                    return LexContent();
            }

            currentPos++;
            return (int)XmlLexerToken.Symbol;
        }

        private int LexUntil(string end, XmlLexerToken kind)
        {
            return LexUntil(end, kind, StateContent, State, 0);
        }

        private int LexUntil(string end, XmlLexerToken kind, int stateAfter)
        {
            return LexUntil(end, kind, stateAfter, State, 0);
        }

        /// <summary>
        /// Moves past <paramref name="skip"/> opening characters and up to and including
        /// <paramref name="end"/>; when the line ends first, the lexer stays in <paramref name="openState"/>.
        /// </summary>
        private int LexUntil(string end, XmlLexerToken kind, int stateAfter, int openState, int skip)
        {
            int found = source.IndexOf(end, Math.Min(currentPos + skip, source.Length), StringComparison.Ordinal);
            if (found < 0)
            {
                currentPos = source.Length;
                State = openState;
            }
            else
            {
                currentPos = found + end.Length;
                State = stateAfter;
            }

            return (int)kind;
        }

        private bool StartsWith(string text)
        {
            return string.CompareOrdinal(source, currentPos, text, 0, text.Length) == 0;
        }

        protected static string Unquote(string value)
        {
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            return value.Length >= 1 && (value[0] == '"' || value[0] == '\'') ? value.Substring(1) : value;
        }

        private ISyntaxNode FindOpen(string name)
        {
            for (ISyntaxNode node = SyntaxTree.Current; node != null && node != SyntaxTree.Root; node = node.Parent)
            {
                if (node.Name == name)
                    return node;
            }

            return null;
        }

        private void AddNode(ISyntaxNode node, Point end)
        {
            node.Range.EndPoint = end;
            SyntaxTree.Current.AddChild(node);
        }

        protected void AddError(Point position, string name, string description)
        {
            SyntaxTree.Current.AddError(new SyntaxError(position, name, description) { ErrorType = SyntaxErrorType.Error });
        }
    }
}
