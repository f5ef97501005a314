namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Tokens of <see cref="HtmlParser"/>. Tokens 17 to 23 are the delimiters of embedded code
    /// blocks ("&lt;%", "&lt;#", "%&gt;", "#&gt;"); the code between them is lexed by the code
    /// parsers of <see cref="HtmlTemplateParser"/>.
    /// </summary>
    public enum HtmlLexerToken
    {
        Whitespace = 0,
        Text = 1,

        /// <summary>The name after '&lt;' or '&lt;/'.</summary>
        TagName = 2,

        /// <summary>The start of a comment ("&lt;!--").</summary>
        Comment = 3,
        AttributeName = 4,
        Symbol = 5,

        /// <summary>'&lt;' starting a tag.</summary>
        OpenTag = 6,

        /// <summary>'&lt;/' starting a closing tag.</summary>
        CloseTag = 7,

        /// <summary>'&gt;' or '/&gt;' ending a tag.</summary>
        TagEnd = 8,
        Equal = 9,
        String = 10,

        /// <summary>The text of a comment and its end.</summary>
        CommentText = 11,
        Entity = 12,

        /// <summary>A declaration or processing instruction (&lt;!DOCTYPE ...&gt;, &lt;?xml ...?&gt;).</summary>
        Directive = 13,

        /// <summary>The opener of a code block ("&lt;" before '%' or '#', then "#", "#=" or "#+").</summary>
        Code = 17,

        /// <summary>An expression block ("&lt;%=").</summary>
        CodeExpression = 20,

        /// <summary>The end of a template comment ("--#&gt;").</summary>
        CommentEnd = 22,

        /// <summary>The end of a code block ("%&gt;" or "#&gt;").</summary>
        CodeBlockEnd = 23,
    }

    /// <summary>
    /// States of <see cref="HtmlParser"/>'s lexer; states from <see cref="HtmlParser.CodeState"/>
    /// up belong to the code parsers of a template (Visual Basic 10-19, C# from 20).
    /// </summary>
    public enum HtmlLexerState
    {
        /// <summary>Between tags.</summary>
        Content = 0,

        /// <summary>Inside a start tag or a code block's markup ("&lt;%@ Page ... %&gt;").</summary>
        OpenTag = 1,

        /// <summary>Inside a closing tag.</summary>
        CloseTag = 2,

        /// <summary>Inside a comment.</summary>
        Comment = 3,

        /// <summary>Inside a declaration.</summary>
        Directive = 4,

        /// <summary>Inside a double-quoted attribute value that goes on to the next line.</summary>
        String = 5,
    }

    /// <summary>
    /// What a code lexer of a template found: the token it gives back when the code ends at markup.
    /// </summary>
    public enum CodeType
    {
        /// <summary>The code ends at a closing tag ("&lt;/script&gt;"): the markup lexer goes on in it.</summary>
        Html = HtmlLexerToken.CloseTag,
    }

    /// <summary>
    /// Lexer states the code lexers of a template hand back to the markup lexer.
    /// </summary>
    public static class StateConstants
    {
        /// <summary>The end of a server script: the markup lexer goes on in its closing tag.</summary>
        public const int End = (int)HtmlLexerState.CloseTag;
    }

    /// <summary>
    /// The language of a template's code blocks (its template or Page directive's language).
    /// </summary>
    public enum TemplateLanguage
    {
        None,
        Cs,
        Vb,
    }

    /// <summary>
    /// Node types <see cref="HtmlTemplateParser"/> adds to the markup tree, numbered after
    /// <see cref="XmlNodeType"/>'s (whose OpenTag, Attribute and AttributeValue nodes the markup
    /// tree is made of).
    /// </summary>
    public static class HtmlNodeType
    {
        /// <summary>A code block: the code parser's nodes, moved to the template's positions.</summary>
        public const int CodeBlock = 14;

        /// <summary>The namespaces the template imports (a child of the root, and a copy in each code block).</summary>
        public const int UsingList = 15;

        /// <summary>One imported namespace.</summary>
        public const int Using = 16;
    }
}
