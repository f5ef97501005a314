/*
 * Token codes that the Python tokenizer's lexer procedures return and that GetLexerStyle maps to
 * styles. The numbering is part of the contract. GetLexerStyle treats And through Yield (0 to 35)
 * as keywords and Open_brace through Op_or_assign (36 to 85) as operators and punctuation by range
 * checks alone. A new keyword or operator must therefore go inside the right range, with the later
 * values renumbered, or it will be styled as something else. Keyword values sit boxed in the
 * tokenizer's reswords table, and LexIdentifier casts them straight to int.
 */
namespace Veldevik.Syntax.Parsers.Lsp.Python
{
    /// <summary>Specifies constants defined in Lexer.</summary>
    public enum PythonLexerToken
    {
        /// <summary>Lexer state constant.</summary>
        And = 0,
        /// <summary>Lexer state constant.</summary>
        As = 1,
        /// <summary>Lexer state constant.</summary>
        Assert = 2,
        /// <summary>Lexer state constant.</summary>
        Async = 3,
        /// <summary>Lexer state constant.</summary>
        Await = 4,
        /// <summary>Lexer state constant.</summary>
        Break = 5,
        /// <summary>Lexer state constant.</summary>
        Class = 6,
        /// <summary>Lexer state constant.</summary>
        Continue = 7,
        /// <summary>Lexer state constant.</summary>
        Def = 8,
        /// <summary>Lexer state constant.</summary>
        Del = 9,
        /// <summary>Lexer state constant.</summary>
        Elif = 10,
        /// <summary>Lexer state constant.</summary>
        Else = 11,
        /// <summary>Lexer state constant.</summary>
        Except = 12,
        /// <summary>Lexer state constant.</summary>
        Exec = 13,
        /// <summary>Lexer state constant.</summary>
        False = 14,
        /// <summary>Lexer state constant.</summary>
        Finally = 15,
        /// <summary>Lexer state constant.</summary>
        For = 16,
        /// <summary>Lexer state constant.</summary>
        From = 17,
        /// <summary>Lexer state constant.</summary>
        Global = 18,
        /// <summary>Lexer state constant.</summary>
        If = 19,
        /// <summary>Lexer state constant.</summary>
        Import = 20,
        /// <summary>Lexer state constant.</summary>
        In = 21,
        /// <summary>Lexer state constant.</summary>
        Is = 22,
        /// <summary>Lexer state constant.</summary>
        Lambda = 23,
        /// <summary>Lexer state constant.</summary>
        None = 24,
        /// <summary>Lexer state constant.</summary>
        Nonlocal = 25,
        /// <summary>Lexer state constant.</summary>
        Not = 26,
        /// <summary>Lexer state constant.</summary>
        Or = 27,
        /// <summary>Lexer state constant.</summary>
        Pass = 28,
        /// <summary>Lexer state constant.</summary>
        Raise = 29,
        /// <summary>Lexer state constant.</summary>
        Return = 30,
        /// <summary>Lexer state constant.</summary>
        True = 31,
        /// <summary>Lexer state constant.</summary>
        Try = 32,
        /// <summary>Lexer state constant.</summary>
        While = 33,
        /// <summary>Lexer state constant.</summary>
        With = 34,
        /// <summary>Lexer state constant.</summary>
        Yield = 35,

        /// <summary>Lexer state constant.</summary>
        Open_brace = 36,
        /// <summary>Lexer state constant.</summary>
        Close_brace = 37,
        /// <summary>Lexer state constant.</summary>
        Open_bracket = 38,
        /// <summary>Lexer state constant.</summary>
        Close_bracket = 39,
        /// <summary>Lexer state constant.</summary>
        Open_parens = 40,
        /// <summary>Lexer state constant.</summary>
        Close_parens = 41,
        /// <summary>Lexer state constant.</summary>
        Ellipsis = 42,
        /// <summary>Lexer state constant.</summary>
        Dot = 43,
        /// <summary>Lexer state constant.</summary>
        Comma = 44,
        /// <summary>Lexer state constant.</summary>
        Colon = 45,
        /// <summary>Lexer state constant.</summary>
        Semicolon = 46,
        /// <summary>Lexer state constant.</summary>
        Tilde = 47,
        /// <summary>Lexer state constant.</summary>
        Cav = 48,
        /// <summary>Lexer state constant.</summary>
        Decorator = 49,
        /// <summary>Lexer state constant.</summary>
        Plus = 50,
        /// <summary>Lexer state constant.</summary>
        Minus = 51,
        /// <summary>Lexer state constant.</summary>
        Bang = 52,
        /// <summary>Lexer state constant.</summary>
        Assign = 53,
        /// <summary>Lexer state constant.</summary>
        Op_lt = 54,
        /// <summary>Lexer state constant.</summary>
        Op_gt = 55,
        /// <summary>Lexer state constant.</summary>
        Bitwise_and = 56,
        /// <summary>Lexer state constant.</summary>
        Bitwise_or = 57,
        /// <summary>Lexer state constant.</summary>
        Star = 58,
        /// <summary>Lexer state constant.</summary>
        DblStar = 59,
        /// <summary>Lexer state constant.</summary>
        Percent = 60,
        /// <summary>Lexer state constant.</summary>
        Div = 61,
        /// <summary>Lexer state constant.</summary>
        DblDiv = 62,
        /// <summary>Lexer state constant.</summary>
        Carret = 63,
        /// <summary>Lexer state constant.</summary>
        Dollar = 64,
        /// <summary>Lexer state constant.</summary>
        IntDiv = 65,
        /// <summary>Lexer state constant.</summary>
        Interr = 66,
        /// <summary>Lexer state constant.</summary>
        LineContinuation = 67,
        /// <summary>Lexer state constant.</summary>
        Op_shift_left = 68,
        /// <summary>Lexer state constant.</summary>
        Op_shift_right = 69,
        /// <summary>Lexer state constant.</summary>
        Op_le = 70,
        /// <summary>Lexer state constant.</summary>
        Op_ge = 71,
        /// <summary>Lexer state constant.</summary>
        Op_eq = 72,
        /// <summary>Lexer state constant.</summary>
        Op_ne = 73,
        /// <summary>Lexer state constant.</summary>
        Dbl_mult_assign = 74,
        /// <summary>Lexer state constant.</summary>
        Op_mult_assign = 75,
        /// <summary>Lexer state constant.</summary>
        Dbl_div_assign = 76,
        /// <summary>Lexer state constant.</summary>
        Op_div_assign = 77,
        /// <summary>Lexer state constant.</summary>
        Op_mod_assign = 78,
        /// <summary>Lexer state constant.</summary>
        Op_add_assign = 79,
        /// <summary>Lexer state constant.</summary>
        Op_sub_assign = 80,
        /// <summary>Lexer state constant.</summary>
        Op_shift_left_assign = 81,
        /// <summary>Lexer state constant.</summary>
        Op_shift_right_assign = 82,
        /// <summary>Lexer state constant.</summary>
        Op_and_assign = 83,
        /// <summary>Lexer state constant.</summary>
        Op_xor_assign = 84,
        /// <summary>Lexer state constant.</summary>
        Op_or_assign = 85,

        /// <summary>
        /// Produced by LexNumber for plain decimals and by the hex, octal and binary loops; 42,
        /// 1_000, 0xFF, 0o17 and 0b101 all end here, and each loop stops at the first character
        /// outside its digit set.
        /// </summary>
        Integer_Literal = 86,
        /// <summary>
        /// Set when a digit follows the dot, as in 3.14; a 3. at the end of a line stays
        /// Integer_Literal, and the dot is lexed on its own.
        /// </summary>
        Float_Literal = 87,
        /// <summary>
        /// Set when an exponent with at least one digit follows, with or without a fraction, as in
        /// 1e5 or 2.5E-3; in 1e with nothing after it, the e is left for the identifier lexer.
        /// </summary>
        Double_Literal = 88,
        /// <summary>
        /// A trailing j or J upgrades any of the three decimal forms, as in 3j or 1.5e2J, but never
        /// a hex, octal or binary literal.
        /// </summary>
        Imag_Literal = 89,
        /// <summary>
        /// Returned by LexString(char) for literals opened with a single quote while isString is
        /// true, triple-quoted ones included; GetLexerStyle colours it the same as String_Literal.
        /// </summary>
        Character_Literal = 90,
        /// <summary>
        /// Double-quoted strings, and the token for each line of a double-quoted literal that
        /// continues in StateString.
        /// </summary>
        String_Literal = 91,
        /// <summary>
        /// Returned instead of either string token when the word before the quote matched
        /// prefixesByte, as in b'x' or Rb"x".
        /// </summary>
        Byte_Literal = 92,
        /// <summary>
        /// Any word not found in reswords; the lookup is case-sensitive, so none and NONE land here
        /// while None is a keyword.
        /// </summary>
        Identifier_Literal = 93,
        /// <summary>
        /// Covers everything from # to the end of the line, since LexComment moves the position
        /// straight to the line's length.
        /// </summary>
        Comment_Literal = 94,
        /// <summary>
        /// Returned for whitespace runs, and also by LexSymbol for any character its switch does
        /// not name, so such characters get the default style in GetLexerStyle.
        /// </summary>
        Whitespace_Literal = 95,
    }
}
