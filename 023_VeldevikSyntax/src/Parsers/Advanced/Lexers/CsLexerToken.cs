namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Tokens of <see cref="CsParser"/>: the token kinds (numbered as the default styles they take),
    /// the template tokens, and the C# keywords (their names in lower case are the keywords).
    /// </summary>
    public enum CsLexerToken
    {
        Identificator = 0,
        Number = 1,
        Resword = 2,
        Comment = 3,
        XmlComment = 4,
        Symbol = 5,
        Whitespace = 6,
        String = 7,
        Directive = 8,

        /// <summary>The first C# lexer state inside a template (the end of a code expression's markup).</summary>
        CodeExpressionEnd = 20,

        /// <summary>The opener of a template comment ("&lt;#--").</summary>
        TemplateComment = 21,

        /// <summary>The end of a template comment ("--#&gt;").</summary>
        TemplateCommentEnd = 22,

        /// <summary>The end of a code block ("#&gt;" or "%&gt;").</summary>
        CodeBlockEnd = 23,

        Abstract = 100, As, Base, Bool, Break, Byte, Case, Catch, Char, Checked, Class, Const, Continue, Decimal, Default,
        Delegate, Do, Double, Else, Enum, Event, Explicit, Extern, False, Finally, Fixed, Float, For, Foreach, Goto, If,
        Implicit, In, Int, Interface, Internal, Is, Lock, Long, Namespace, New, Null, Object, Operator, Out, Override,
        Params, Private, Protected, Public, Readonly, Ref, Return, Sbyte, Sealed, Short, Sizeof, Stackalloc, Static,
        String_, Struct, Switch, This, Throw, True, Try, Typeof, Uint, Ulong, Unchecked, Unsafe, Ushort, Using, Virtual,
        Void, Volatile, While,

        // Contextual keywords.
        Get, Set, Value, Var, Add, Remove, Partial, Yield, Async, Await, Record, Init, Nameof, Where, Dynamic,
    }
}
