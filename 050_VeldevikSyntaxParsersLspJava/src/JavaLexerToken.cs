/*
 * Token numbers the Java tokenizer's lexing procedures return. The numbering follows the ranges
 * JavaTokenizer tests in GetLexerStyle and IsKeywordToken: keywords from 1 (up to 107), symbols
 * 108 to 155, literals, comments and other tokens 156 to 168, and the extra keyword range from 169
 * (up to 182), which holds the annotation marker '@' (Op_xor, as LexString returns it). The
 * single '>' and '>=' come after these ranges.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Java
{
    /// <summary>Specifies the tokens of the Java tokenizer.</summary>
    public enum JavaLexerToken
    {
        /// <summary>No token.</summary>
        None = 0,
        /// <summary>Keyword.</summary>
        Abstract = 1,
        /// <summary>Keyword.</summary>
        Assert = 2,
        /// <summary>Keyword.</summary>
        Boolean = 3,
        /// <summary>Keyword.</summary>
        Break = 4,
        /// <summary>Keyword.</summary>
        Byte = 5,
        /// <summary>Keyword.</summary>
        Case = 6,
        /// <summary>Keyword.</summary>
        Catch = 7,
        /// <summary>Keyword.</summary>
        Char = 8,
        /// <summary>Keyword.</summary>
        Class = 9,
        /// <summary>Keyword.</summary>
        Consts = 10,
        /// <summary>Keyword.</summary>
        Continue = 11,
        /// <summary>Keyword.</summary>
        Default = 12,
        /// <summary>Keyword.</summary>
        Do = 13,
        /// <summary>Keyword.</summary>
        Double = 14,
        /// <summary>Keyword.</summary>
        Else = 15,
        /// <summary>Keyword.</summary>
        Enum = 16,
        /// <summary>Keyword.</summary>
        Extends = 17,
        /// <summary>Keyword.</summary>
        False = 18,
        /// <summary>Keyword.</summary>
        Final = 19,
        /// <summary>Keyword.</summary>
        Finally = 20,
        /// <summary>Keyword.</summary>
        Float = 21,
        /// <summary>Keyword.</summary>
        For = 22,
        /// <summary>Keyword.</summary>
        Goto = 23,
        /// <summary>Keyword.</summary>
        If = 24,
        /// <summary>Keyword.</summary>
        Implements = 25,
        /// <summary>Keyword.</summary>
        Import = 26,
        /// <summary>Keyword.</summary>
        Instanceof = 27,
        /// <summary>Keyword.</summary>
        Int = 28,
        /// <summary>Keyword.</summary>
        Interface = 29,
        /// <summary>Keyword.</summary>
        Long = 30,
        /// <summary>Keyword.</summary>
        Native = 31,
        /// <summary>Keyword.</summary>
        New = 32,
        /// <summary>Keyword.</summary>
        Null = 33,
        /// <summary>Keyword.</summary>
        Package = 34,
        /// <summary>Keyword.</summary>
        Private = 35,
        /// <summary>Keyword.</summary>
        Protected = 36,
        /// <summary>Keyword.</summary>
        Public = 37,
        /// <summary>Keyword.</summary>
        Return = 38,
        /// <summary>Keyword.</summary>
        Short = 39,
        /// <summary>Keyword.</summary>
        Static = 40,
        /// <summary>Keyword.</summary>
        Strictfp = 41,
        /// <summary>Keyword.</summary>
        Super = 42,
        /// <summary>Keyword.</summary>
        Switch = 43,
        /// <summary>Keyword.</summary>
        Synchronized = 44,
        /// <summary>Keyword.</summary>
        This = 45,
        /// <summary>Keyword.</summary>
        Throw = 46,
        /// <summary>Keyword.</summary>
        Throws = 47,
        /// <summary>Keyword.</summary>
        Transient = 48,
        /// <summary>Keyword.</summary>
        True = 49,
        /// <summary>Keyword.</summary>
        Try = 50,
        /// <summary>Keyword.</summary>
        Void = 51,
        /// <summary>Keyword.</summary>
        Volatile = 52,
        /// <summary>Keyword.</summary>
        While = 53,
        /// <summary>Keyword.</summary>
        Delegate = 54,
        /// <summary>Symbol.</summary>
        Open_brace = 108,
        /// <summary>Symbol.</summary>
        Close_brace = 109,
        /// <summary>Symbol.</summary>
        Open_bracket = 110,
        /// <summary>Symbol.</summary>
        Close_bracket = 111,
        /// <summary>Symbol.</summary>
        Open_parens = 112,
        /// <summary>Symbol.</summary>
        Close_parens = 113,
        /// <summary>Symbol.</summary>
        Dot = 114,
        /// <summary>Symbol.</summary>
        Comma = 115,
        /// <summary>Symbol.</summary>
        DblColon = 116,
        /// <summary>Symbol.</summary>
        Colon = 117,
        /// <summary>Symbol.</summary>
        Semicolon = 118,
        /// <summary>Symbol.</summary>
        Tilde = 119,
        /// <summary>Symbol.</summary>
        DblInterr = 120,
        /// <summary>Symbol.</summary>
        Interr = 121,
        /// <summary>Symbol.</summary>
        Op_inc = 122,
        /// <summary>Symbol.</summary>
        Op_add_assign = 123,
        /// <summary>Symbol.</summary>
        Plus = 124,
        /// <summary>Symbol.</summary>
        Op_dec = 125,
        /// <summary>Symbol.</summary>
        Op_sub_assign = 126,
        /// <summary>Symbol.</summary>
        Op_ptr = 127,
        /// <summary>Symbol.</summary>
        Minus = 128,
        /// <summary>Symbol.</summary>
        Op_shift_left_assign = 129,
        /// <summary>Symbol.</summary>
        Op_shift_left = 130,
        /// <summary>Symbol.</summary>
        Op_le = 131,
        /// <summary>Symbol.</summary>
        Op_lt = 132,
        /// <summary>Symbol.</summary>
        Op_shift_right_assign = 133,
        /// <summary>Symbol.</summary>
        Op_shift_right_arith_assign = 134,
        /// <summary>Symbol.</summary>
        Op_shift_right_arith = 135,
        /// <summary>Symbol.</summary>
        Op_shift_right = 136,
        /// <summary>Symbol.</summary>
        Op_eq = 137,
        /// <summary>Symbol.</summary>
        Lambda = 138,
        /// <summary>Symbol.</summary>
        Assign = 139,
        /// <summary>Symbol.</summary>
        Op_ne = 140,
        /// <summary>Symbol.</summary>
        Bang = 141,
        /// <summary>Symbol.</summary>
        Op_and = 142,
        /// <summary>Symbol.</summary>
        Op_and_assign = 143,
        /// <summary>Symbol.</summary>
        Bitwise_and = 144,
        /// <summary>Symbol.</summary>
        Op_or_assign = 145,
        /// <summary>Symbol.</summary>
        Op_or = 146,
        /// <summary>Symbol.</summary>
        Bitwise_or = 147,
        /// <summary>Symbol.</summary>
        Op_mult_assign = 148,
        /// <summary>Symbol.</summary>
        Star = 149,
        /// <summary>Symbol.</summary>
        Op_div_assign = 150,
        /// <summary>Symbol.</summary>
        Div = 151,
        /// <summary>Symbol.</summary>
        Op_mod_assign = 152,
        /// <summary>Symbol.</summary>
        Percent = 153,
        /// <summary>Symbol.</summary>
        Op_xor_assign = 154,
        /// <summary>Symbol.</summary>
        Carret = 155,
        /// <summary>Literal, comment or other token.</summary>
        Identifier = 156,
        /// <summary>Literal, comment or other token.</summary>
        Lit_integer = 157,
        /// <summary>Literal, comment or other token.</summary>
        Lit_double = 158,
        /// <summary>Literal, comment or other token.</summary>
        Lit_float = 159,
        /// <summary>Literal, comment or other token.</summary>
        Lit_long = 160,
        /// <summary>Literal, comment or other token.</summary>
        Lit_decimal = 161,
        /// <summary>Literal, comment or other token.</summary>
        Lit_char = 162,
        /// <summary>Literal, comment or other token.</summary>
        String_Literal = 163,
        /// <summary>Literal, comment or other token.</summary>
        Commentary_Literal = 164,
        /// <summary>Literal, comment or other token.</summary>
        Whitespace_Literal = 165,
        /// <summary>Literal, comment or other token.</summary>
        Attr_Literal = 166,
        /// <summary>Literal, comment or other token.</summary>
        Tag_Literal = 167,
        /// <summary>Literal, comment or other token.</summary>
        Preprocessor = 168,
        /// <summary>Annotation marker '@'.</summary>
        Op_xor = 169,
        /// <summary>Symbol, numbered after the extra keyword range and styled by GetLexerStyle's switch.</summary>
        Op_ge = 183,
        /// <summary>Symbol, numbered after the extra keyword range and styled by GetLexerStyle's switch.</summary>
        Op_gt = 184,
    }
}
