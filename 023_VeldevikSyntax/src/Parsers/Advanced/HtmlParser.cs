using System;
using System.ComponentModel;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Colours HTML and builds its element tree (the <see cref="XmlNodeType"/> nodes: OpenTag
    /// elements with an Attribute list of AttributeValue nodes, whose values keep their quotes,
    /// and a CloseTag child). Code blocks ("&lt;% ... %&gt;", "&lt;# ... #&gt;") are tags opened by a
    /// <see cref="HtmlLexerToken.Code"/> token; elements that are not closed, and closing tags
    /// without an open element, are reported as syntax errors.
    /// </summary>
    [ToolboxItem(false)]
    public class HtmlParser : SyntaxParser
    {
        /// <summary>The first lexer state of embedded code (see <see cref="HtmlLexerState"/>).</summary>
        public const int CodeState = 10;

        private static readonly string[] VoidElements =
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr",
        };

        /// <summary>The end of the last token <see cref="MoveNext"/> stepped over.</summary>
        protected Point prevPosition;

        protected LexerProc lexTagProc, lexStringProc, lexStringEndProc, lexCommentEndProc;

        /// <summary>Whether the next name in a tag is the tag's name.</summary>
        private bool tagNameNext;

        public HtmlParser()
        {
        }

        /// <summary>Gets or sets the technology whose assemblies the code blocks' completion reads.</summary>
        [DefaultValue(TechnologyEnvironment.System)]
        public TechnologyEnvironment TechnologyEnvironment { get; set; }

        /// <inheritdoc />
        public override bool CaseSensitive => false;

        /// <inheritdoc />
        public override bool GetMultiLineComment(out string start, out string end)
        {
            start = "<!--";
            end = "-->";
            return true;
        }

        /// <summary>
        /// Completes through the overload that takes <c>useThread</c>, which template parsers override.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            CodeCompletion(text, textData, position, false, e);
        }

        /// <summary>
        /// Completes the markup: the words of the text.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, bool useThread, CodeCompletionArgs e)
        {
            base.CodeCompletion(text, textData, position, e);
        }

        /// <summary>
        /// Goes on lexing at a position of the text in a state.
        /// </summary>
        public virtual void Reset(int line, int pos, int state)
        {
            // Only the lexer moves: the tree stays (ReparseBlock parses one node of it again).
            Stack.Clear();
            token = -1;
            eof = line < 0 || line >= Strings.Count;
            if (eof)
                return;
            lineIndex = line;
            source = Strings[line] ?? string.Empty;
            currentPos = Math.Min(pos, source.Length);
            tokenPos = currentPos;
            State = state;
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
            prevPosition = Point.Empty;
            MoveNext();
            ParseContent();

            root.Range.EndPoint = prevPosition;
            base.ReparseText();
        }

        /// <summary>
        /// Steps to the next token that is not whitespace or a markup comment, remembering in
        /// <see cref="prevPosition"/> where the current one ends.
        /// </summary>
        protected virtual void MoveNext()
        {
            prevPosition = CurrentPosition;
            do
            {
                bool markup = State < CodeState;
                NextToken();
                if (Eof || (IsValidToken(Token) && !(markup && IsComment(Token))))
                    break;
            }
            while (true);
        }

        /// <inheritdoc />
        protected override bool IsValidToken(int tok)
        {
            return tok >= 0 && TokenString.Trim().Length > 0;
        }

        private static bool IsComment(int tok)
        {
            return tok == (int)HtmlLexerToken.Comment || tok == (int)HtmlLexerToken.CommentText || tok == (int)HtmlLexerToken.CommentEnd;
        }

        /// <summary>
        /// Adds a node to the current node.
        /// </summary>
        protected void AddNode(ISyntaxNode node)
        {
            SyntaxTree.Current.AddChild(node);
        }

        /// <summary>
        /// Parses content (text, elements, code blocks) until a closing tag or the end of the text.
        /// Gives false at a closing tag that is not the current element's.
        /// </summary>
        protected bool ParseContent()
        {
            ISyntaxNode element = SyntaxTree.Current;
            while (!Eof)
            {
                switch ((HtmlLexerToken)Token)
                {
                    case HtmlLexerToken.OpenTag:
                    case HtmlLexerToken.Code:
                        ParseOpenTag();
                        break;
                    case HtmlLexerToken.CloseTag:
                        string name = PeekCloseTagName();
                        if (string.Equals(name, element.Name, StringComparison.OrdinalIgnoreCase) && element != SyntaxTree.Root)
                            return true;
                        for (ISyntaxNode open = element.Parent; open != null && open != SyntaxTree.Root; open = open.Parent)
                        {
                            // The closing tag of an element further out: this one was not closed.
                            if (string.Equals(name, open.Name, StringComparison.OrdinalIgnoreCase))
                                return false;
                        }

                        SyntaxTree.Root.AddError(new SyntaxError(TokenPosition, name, "no open <" + name + "> for </" + name + ">") { ErrorType = SyntaxErrorType.Error });
                        SkipCloseTag();
                        break;
                    case HtmlLexerToken.Directive:
                        var node = new SyntaxNode(TokenPosition, string.Empty, XmlNodeType.Reserved);
                        node.Range.EndPoint = CurrentPosition;
                        AddNode(node);
                        MoveNext();
                        break;
                    default:
                        MoveNext();
                        break;
                }
            }

            return element == SyntaxTree.Root;
        }

        /// <summary>
        /// Parses an element's content after its start tag's '&gt;' (the current token) up to its
        /// closing tag, or a code tag's code up to its end.
        /// </summary>
        protected virtual bool ParseBody()
        {
            MoveNext();
            return ParseContent();
        }

        /// <summary>
        /// Parses a start tag or code block opened by the current token.
        /// </summary>
        protected virtual bool ParseOpenTag()
        {
            ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, XmlNodeType.OpenTag);
            AddNode(node);
            node.AddAttribute(new SyntaxAttribute(TokenPosition, "Token", Token));
            return ParseTag(node);
        }

        /// <summary>
        /// Parses the tag of the node: its name, attributes, body and closing tag.
        /// </summary>
        protected virtual bool ParseTag(ISyntaxNode node)
        {
            bool ok;
            MoveNext();
            SyntaxTree.Push(node);
            try
            {
                ok = ParseTagBody();
            }
            finally
            {
                SyntaxTree.Pop();
            }

            node.Range.EndPoint = prevPosition;
            return ok;
        }

        /// <summary>
        /// Parses the current tag (<see cref="ISyntaxTree.Current"/>) from the token after its
        /// opener: name and attributes up to '&gt;', '/&gt;' or a code block's end, then the body
        /// of an element that is neither empty nor void, and its closing tag.
        /// </summary>
        protected virtual bool ParseTagBody()
        {
            ISyntaxNode node = SyntaxTree.Current;
            bool code = node.GetAttrValue("Token") == ((int)HtmlLexerToken.Code).ToString();
            // The lexer went on in a code state: the block holds code, not markup.
            if (code && State >= CodeState)
                return ParseBody();
            ISyntaxNode attributes = null;
            while (!Eof)
            {
                var token = (HtmlLexerToken)Token;
                if (token == HtmlLexerToken.TagName && node.Name.Length == 0)
                {
                    node.Name = TokenString;
                    MoveNext();
                }
                else if (token == HtmlLexerToken.TagName || token == HtmlLexerToken.AttributeName)
                {
                    if (attributes == null)
                    {
                        attributes = new SyntaxNode(TokenPosition, string.Empty, XmlNodeType.Attribute);
                        node.AddChild(attributes);
                    }

                    var attr = new SyntaxNode(TokenPosition, TokenString, XmlNodeType.AttributeValue);
                    attributes.AddChild(attr);
                    attr.Range.EndPoint = CurrentPosition;
                    MoveNext();
                    if (Token == (int)HtmlLexerToken.Equal)
                    {
                        MoveNext();
                        if (Token == (int)HtmlLexerToken.String)
                        {
                            Point start = TokenPosition;
                            string value = TokenString;
                            // A value goes on over lines while the lexer stays in the string state.
                            while (State == (int)HtmlLexerState.String && NextToken() >= 0)
                                value += "\r\n" + TokenString;
                            attr.AddAttribute(new SyntaxAttribute(start, XmlNodeType.AttributeValue.ToString(), value));
                            attr.Range.EndPoint = CurrentPosition;
                            MoveNext();
                        }
                    }

                    attributes.Range.EndPoint = prevPosition;
                }
                else if (token == HtmlLexerToken.CodeBlockEnd)
                {
                    MoveNext();
                    return true;
                }
                else if (token == HtmlLexerToken.TagEnd && !code)
                {
                    if (TokenString == "/>" || Array.IndexOf(VoidElements, node.Name.ToLowerInvariant()) >= 0 || node.Name.Length == 0)
                    {
                        MoveNext();
                        return true;
                    }

                    bool closed = ParseBody() && Token == (int)HtmlLexerToken.CloseTag;
                    if (closed)
                    {
                        ISyntaxNode close = new SyntaxNode(TokenPosition, node.Name, XmlNodeType.CloseTag);
                        SkipCloseTag();
                        close.Range.EndPoint = prevPosition;
                        node.AddChild(close);
                        return true;
                    }

                    AddError(node, "</" + node.Name + "> " + StringConsts.ErrExpected);
                    return false;
                }
                else if (token == HtmlLexerToken.OpenTag || token == HtmlLexerToken.CloseTag || (token == HtmlLexerToken.Code && !code))
                {
                    // A new tag starts before this one was closed.
                    break;
                }
                else
                {
                    MoveNext();
                }
            }

            AddError(node, (code ? "%>" : ">") + " " + StringConsts.ErrExpected);
            return false;
        }

        /// <summary>
        /// Gives the name of the closing tag the current token starts, read from the text after it.
        /// </summary>
        protected string PeekCloseTagName()
        {
            int i = Math.Min(currentPos, source.Length);
            while (i < source.Length && (source[i] == '/' || char.IsWhiteSpace(source[i])))
                i++;
            int start = i;
            while (i < source.Length && IsIdentChar(source[i]))
                i++;
            return source.Substring(start, i - start);
        }

        /// <summary>
        /// Steps over a closing tag (the current token) up to and including its '&gt;'.
        /// </summary>
        protected void SkipCloseTag()
        {
            MoveNext();
            while (!Eof && Token != (int)HtmlLexerToken.TagEnd && Token != (int)HtmlLexerToken.OpenTag &&
                Token != (int)HtmlLexerToken.CloseTag && Token != (int)HtmlLexerToken.Code)
                MoveNext();
            if (Token == (int)HtmlLexerToken.TagEnd)
                MoveNext();
        }

        private void AddError(ISyntaxNode node, string description)
        {
            node.AddAttribute(new SyntaxAttribute(node.Position, SyntaxConsts.CloseTagExpectedAttribute, null));
            node.AddError(new SyntaxError(node.Position, node.Name, description) { ErrorType = SyntaxErrorType.Error });
        }

        /// <inheritdoc />
        protected override void InitLexer()
        {
            base.InitLexer();
            lexTagProc = LexTag;
            lexStringProc = LexString;
            lexStringEndProc = () => LexStringEnd('"');
            lexCommentEndProc = LexCommentEnd;
            RegisterLexerProc((int)HtmlLexerState.Content, LexContent);
            RegisterLexerProc((int)HtmlLexerState.Content, '<', lexTagProc);
            foreach (var state in new[] { HtmlLexerState.OpenTag, HtmlLexerState.CloseTag })
            {
                RegisterLexerProc((int)state, LexInTag);
                RegisterLexerProc((int)state, "<>/=#%", lexTagProc);
                RegisterLexerProc((int)state, new[] { '"', '\'' }, lexStringProc);
            }

            RegisterLexerProc((int)HtmlLexerState.Comment, lexCommentEndProc);
            RegisterLexerProc((int)HtmlLexerState.Directive, LexDirective);
            RegisterLexerProc((int)HtmlLexerState.String, lexStringEndProc);
        }

        /// <inheritdoc />
        protected override int GetLexerStyle(int token)
        {
            switch ((HtmlLexerToken)token)
            {
                case HtmlLexerToken.Whitespace:
                    return (int)SyntaxTextStyleID.Whitespace;
                case HtmlLexerToken.TagName:
                    return (int)SyntaxTextStyleID.Keyword;
                case HtmlLexerToken.Comment:
                case HtmlLexerToken.CommentText:
                case HtmlLexerToken.CommentEnd:
                    return (int)SyntaxTextStyleID.Comment;
                case HtmlLexerToken.AttributeName:
                    return (int)SyntaxTextStyleID.HtmlParam;
                case HtmlLexerToken.String:
                    return (int)SyntaxTextStyleID.String;
                case HtmlLexerToken.Entity:
                    return (int)SyntaxTextStyleID.Number;
                case HtmlLexerToken.Directive:
                case HtmlLexerToken.Code:
                case HtmlLexerToken.CodeExpression:
                case HtmlLexerToken.CodeBlockEnd:
                    return (int)SyntaxTextStyleID.Directive;
                case HtmlLexerToken.Text:
                    return (int)SyntaxTextStyleID.Idents;
                default:
                    return (int)SyntaxTextStyleID.Symbol;
            }
        }

        /// <inheritdoc />
        protected override bool IsIdentChar(char ch)
        {
            return char.IsLetterOrDigit(ch) || ch == '_' || ch == ':' || ch == '-' || ch == '.';
        }

        /// <summary>
        /// Lexes text between tags.
        /// </summary>
        protected virtual int LexContent()
        {
            char ch = source[currentPos];
            if (char.IsWhiteSpace(ch))
            {
                LexSpace();
                return (int)HtmlLexerToken.Whitespace;
            }

            if (ch == '&')
            {
                int end = source.IndexOf(';', currentPos);
                currentPos = end > currentPos ? end + 1 : currentPos + 1;
                return (int)HtmlLexerToken.Entity;
            }

            while (currentPos < source.Length && source[currentPos] != '<' && source[currentPos] != '&')
                currentPos++;
            return (int)HtmlLexerToken.Text;
        }

        /// <summary>
        /// Lexes names, whitespace and other characters inside a tag.
        /// </summary>
        protected virtual int LexInTag()
        {
            char ch = source[currentPos];
            if (char.IsWhiteSpace(ch))
            {
                LexSpace();
                return (int)HtmlLexerToken.Whitespace;
            }

            if (IsIdentChar(ch))
            {
                LexIdent();
                bool tagName = tagNameNext;
                tagNameNext = false;
                return (int)(tagName ? HtmlLexerToken.TagName : HtmlLexerToken.AttributeName);
            }

            currentPos++;
            return (int)HtmlLexerToken.Symbol;
        }

        /// <summary>
        /// Lexes the characters that open and close tags, comments and code blocks.
        /// </summary>
        protected virtual int LexTag()
        {
            char ch = source[currentPos];
            char next = currentPos + 1 < source.Length ? source[currentPos + 1] : '\0';
            switch (ch)
            {
                case '<':
                    if (StartsWith("<!--") || StartsWith("<#--"))
                    {
                        currentPos += 3;
                        State = (int)HtmlLexerState.Comment;
                        return LexComment();
                    }

                    if (next == '!' || next == '?')
                    {
                        State = (int)HtmlLexerState.Directive;
                        return LexDirective();
                    }

                    tagNameNext = true;
                    if (next == '%' || next == '#')
                    {
                        currentPos++;
                        State = (int)HtmlLexerState.OpenTag;
                        return (int)HtmlLexerToken.Code;
                    }

                    if (next == '/')
                    {
                        currentPos += 2;
                        State = (int)HtmlLexerState.CloseTag;
                        return (int)HtmlLexerToken.CloseTag;
                    }

                    currentPos++;
                    State = (int)HtmlLexerState.OpenTag;
                    return (int)HtmlLexerToken.OpenTag;
                case '>':
                    currentPos++;
                    State = (int)HtmlLexerState.Content;
                    return (int)HtmlLexerToken.TagEnd;
                case '/':
                    if (next == '>')
                    {
                        currentPos += 2;
                        State = (int)HtmlLexerState.Content;
                        return (int)HtmlLexerToken.TagEnd;
                    }

                    break;
                case '=':
                    currentPos++;
                    return (int)HtmlLexerToken.Equal;
                case '%':
                case '#':
                    if (next == '>')
                    {
                        currentPos += 2;
                        State = (int)HtmlLexerState.Content;
                        return (int)HtmlLexerToken.CodeBlockEnd;
                    }

                    // The second character of a code block's opener, with the '=' or '+' of an
                    // expression or class block.
                    if (ch == '#' && currentPos > 0 && source[currentPos - 1] == '<')
                    {
                        currentPos++;
                        if (currentPos < source.Length && (source[currentPos] == '=' || source[currentPos] == '+'))
                            currentPos++;
                        return (int)HtmlLexerToken.Code;
                    }

                    break;
            }

            currentPos++;
            return (int)HtmlLexerToken.Symbol;
        }

        /// <summary>
        /// Lexes a quoted attribute value from its opening quote.
        /// </summary>
        protected virtual int LexString()
        {
            char quote = source[currentPos];
            currentPos++;
            return LexStringEnd(quote);
        }

        /// <summary>
        /// Lexes the rest of a quoted value up to <paramref name="endChar"/>; a double-quoted value
        /// open at the end of the line goes on in the next.
        /// </summary>
        protected virtual int LexStringEnd(char endChar)
        {
            int end = source.IndexOf(endChar, currentPos);
            if (end >= 0)
            {
                currentPos = end + 1;
                State = (int)HtmlLexerState.OpenTag;
            }
            else
            {
                currentPos = source.Length;
                State = endChar == '"' ? (int)HtmlLexerState.String : (int)HtmlLexerState.OpenTag;
            }

            return (int)HtmlLexerToken.String;
        }

        /// <summary>
        /// Lexes the last character of a comment's opener.
        /// </summary>
        protected virtual int LexComment()
        {
            currentPos++;
            return (int)HtmlLexerToken.Comment;
        }

        /// <summary>
        /// Lexes a comment's text up to "--&gt;", which is lexed alone and ends the comment.
        /// </summary>
        protected virtual int LexCommentEnd()
        {
            int end = source.IndexOf("-->", currentPos, StringComparison.Ordinal);
            if (end < 0)
            {
                currentPos = source.Length;
                return (int)HtmlLexerToken.CommentText;
            }

            if (end > currentPos)
            {
                currentPos = end;
                return (int)HtmlLexerToken.CommentText;
            }

            currentPos += 3;
            State = (int)HtmlLexerState.Content;
            return (int)HtmlLexerToken.CommentText;
        }

        /// <summary>
        /// Lexes a declaration up to its '&gt;'.
        /// </summary>
        protected virtual int LexDirective()
        {
            int end = source.IndexOf('>', currentPos);
            if (end < 0)
            {
                currentPos = source.Length;
            }
            else
            {
                currentPos = end + 1;
                State = (int)HtmlLexerState.Content;
            }

            return (int)HtmlLexerToken.Directive;
        }

        private bool StartsWith(string text)
        {
            return string.CompareOrdinal(source, currentPos, text, 0, text.Length) == 0;
        }
    }
}
