namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Tokens of <see cref="CssParser"/>; Open_brace to Semicolon are the punctuation (styled as symbols).
    /// </summary>
    public enum CssLexerToken
    {
        Whitespace_Literal,
        Identifier_Literal,
        Comment,
        String_Literal,
        Char_Literal,
        PropertyName,
        PropertyValue,
        Open_brace,
        Close_brace,
        Ampersand,
        AtSymbol,
        Dot,
        Comma,
        Op_ptr,
        Colon,
        Semicolon,
    }
}
