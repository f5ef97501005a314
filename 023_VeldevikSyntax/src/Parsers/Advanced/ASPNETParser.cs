using System;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Represents ASPX templates parser.
    /// </summary>
    public class ASPNETParser : HtmlTemplateParser
    {
        /// <summary>
        /// Inits the scanner.
        /// </summary>
        protected override void InitLexer()
        {
            base.InitLexer();
            // '%' is handled in both open and close tag states so that "<%" and "%>" are
            // recognized wherever a tag can start.
            RegisterLexerProc((int)HtmlLexerState.OpenTag, '%', lexTagProc);
            RegisterLexerProc((int)HtmlLexerState.CloseTag, '%', lexTagProc);
        }

        /// <summary>
        /// Lexes the tag.
        /// </summary>
        /// <returns>Token symbol.</returns>
        protected override int LexTag()
        {
            int symbol = -1;
            char c = source[currentPos];
            int len = source.Length;

            // Checks currentPos < len - 1 first, so reading the character after '%' never goes
            // past the end of the source.
            if ((c == '%') && (currentPos < len - 1) &&
                (source[currentPos + 1] == '>'))
            {
                currentPos += 2;
                symbol = (int)HtmlLexerToken.CodeBlockEnd;
                // After "%>" the lexer goes back to HTML content.
                State = (int)HtmlLexerState.Content;
            }

            if (symbol == -1)
                symbol = base.LexTag();

            if (symbol == (int)HtmlLexerToken.Code)
            {
                int pos = currentPos;

                // A Code token followed by '%' is "<%" code; a trailing '%' at the very end of the
                // source is treated as an expression instead.
                if ((source.Length > pos) && (source[pos] == '%'))
                {
                    if (source.Length > (pos + 1))
                    {
                        // The text after '%' is trimmed, so "<% @" and "<%@" both count as a
                        // directive and the template is checked.
                        if (source.Substring(pos + 1).Trim().StartsWith("@"))
                            CheckTemplate();

                        currentPos++;
                        symbol = (int)HtmlLexerToken.Code;
                    }
                    else
                    {
                        currentPos++;
                        symbol = (int)HtmlLexerToken.CodeExpression;
                    }
                }
            }
            else if (symbol == (int)HtmlLexerToken.CodeBlockEnd)
            {
                // when reached end of inline code - parse remained html code
                // when script start - parse remained script code
                if (source.Contains("<script runat=\"server\">"))
                    DefineTemplateLanguage();
            }

            return symbol;
        }

        /// <summary>
        /// Determines whether current is template.
        /// </summary>
        /// <returns><c>true</c> if is template; <c>false</c> otherwise.</returns>
        protected virtual bool IsTemplate()
        {
            bool result = false;

            // check script for server-side
            if ((SyntaxTree!.Current.NodeType == XmlNodeType.OpenTag) &&
                (string.Compare(SyntaxTree.Current.Name, "script", true) == 0))
            {
                ISyntaxNode? attrNode = SyntaxTree.Current.FindNode(XmlNodeType.Attribute);

                if ((attrNode is not null) && attrNode.HasChildren)
                {
                    foreach (ISyntaxNode node in attrNode.ChildList!)
                    {
                        if ((node.NodeType == XmlNodeType.AttributeValue) &&
                            string.Compare(node.Name, "runat", true) == 0)
                        {
                            ISyntaxAttribute? valueAttr = node.FindAttribute(
                                XmlNodeType.AttributeValue.ToString());

                            if (valueAttr is not null)
                            {
                                return string.Compare(valueAttr.Value.ToString(),
                                    "\"server\"",
                                    true) == 0;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the body symbols.
        /// </summary>
        protected override bool ParseBody()
        {
            bool result = true;

            if (IsTemplate())
            {
                // The server script's content is lexed in the code states of the page's language.
                DefineTemplateLanguage();
                switch (template)
                {
                case TemplateLanguage.Vb:
                    result = ParseTemplateBody(vbParser, (int)VbLexerToken.CodeExpressionEnd,
                        (int)HtmlLexerToken.CodeExpression, "VB");
                    break;

                case TemplateLanguage.Cs:
                    // int.MaxValue stands for a token that never occurs, so C# has no separate
                    // expression-end token the way VB does.
                    result = ParseTemplateBody(csParser, (int)CsLexerToken.CodeExpressionEnd,
                        int.MaxValue, "CS");
                    break;

                default:
                    result = base.ParseBody();
                    break;
                }
            }
            else
                result = base.ParseBody();

            return result;
        }

        /// <summary>
        /// Creates the CS parser instance.
        /// </summary>
        /// <returns>CS code parser.</returns>
        protected override CsHtmlParser CreateCsParser()
        {
            return new CsASPXParser(this);
        }

        /// <summary>
        /// Creates the vb parser instance.
        /// </summary>
        /// <returns>Vb code parser.</returns>
        protected override VbHtmlParser CreateVbParser()
        {
            return new VbASPXParser(this);
        }

        /// <summary>
        /// CS code parser for ASPX.
        /// </summary>
        protected class CsASPXParser : CsHtmlParser
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CsASPXParser"/> class.
            /// </summary>
            /// <param name="owner">The owner.</param>
            public CsASPXParser(HtmlTemplateParser owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Lexes the HTML comment.
            /// </summary>
            /// <returns>Returns code type.</returns>
            protected override int LexHtmlComment()
            {
                if ((source[currentPos] == '<') && (currentPos < (source.Length - 1)) &&
                    (source[currentPos + 1] == '/'))
                {
                    // "</script>" matches case-sensitively, and it ends both the code parser and
                    // its owner, so HTML parsing resumes after the server script.
                    if (source.Substring(currentPos).StartsWith("</script>"))
                    {
                        State = StateConstants.End;
                        owner.State = StateConstants.End;
                    }

                    // Any "</" is returned as HTML, even when it is not a script end.
                    return (int)CodeType.Html;
                }

                return base.LexHtmlComment();
            }
        }

        /// <summary>
        /// VB code parser for ASPX.
        /// </summary>
        protected class VbASPXParser : VbHtmlParser
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="VbASPXParser"/> class.
            /// </summary>
            /// <param name="owner">The owner.</param>
            public VbASPXParser(HtmlTemplateParser owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Lexes the HTML comment.
            /// </summary>
            /// <returns>Returns code type.</returns>
            protected override int LexHtmlComment()
            {
                if ((source[currentPos] == '<') && (currentPos < (source.Length - 1)) &&
                    (source[currentPos + 1] == '/'))
                {
                    // Same handling as the C# parser: a case-sensitive "</script>" ends both
                    // parsers.
                    if (source.Substring(currentPos).StartsWith("</script>"))
                    {
                        State = StateConstants.End;
                        owner.State = StateConstants.End;
                    }

                    return (int)CodeType.Html;
                }

                return base.LexHtmlComment();
            }
        }
    }
}
