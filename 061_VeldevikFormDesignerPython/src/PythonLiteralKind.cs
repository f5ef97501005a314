using Veldevik.Syntax.Parsers.Python;

namespace Veldevik.FormDesigner.Python
{
    /// <summary>
    /// The literal kinds PythonParser reads from a literal's "Type Specifier" attribute: the Python lexer's
    /// token numbers. Bool literals come as the True/False tokens, so BoolKeyword matches no token.
    /// </summary>
    internal enum SyntaxKind
    {
        NullKeyword = PythonLexerToken.None,
        TrueKeyword = PythonLexerToken.True,
        FalseKeyword = PythonLexerToken.False,
        IntKeyword = PythonLexerToken.Integer_Literal,
        FloatKeyword = PythonLexerToken.Float_Literal,
        DoubleKeyword = PythonLexerToken.Double_Literal,
        BoolKeyword = -1,
        StringKeyword = PythonLexerToken.String_Literal,
        BooleanKeyword = PythonLexerToken.Character_Literal,
    }
}
