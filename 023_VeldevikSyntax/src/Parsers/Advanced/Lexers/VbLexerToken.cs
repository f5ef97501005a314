namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Tokens of <see cref="VbParser"/>: the token kinds (numbered as the default styles they take),
    /// the template tokens, and the Visual Basic keywords (spelled as the language writes them).
    /// </summary>
    public enum VbLexerToken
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

        /// <summary>The first Visual Basic lexer state inside a template (the end of a code expression's markup).</summary>
        CodeExpressionEnd = 10,

        /// <summary>The opener of a template comment ("&lt;#--").</summary>
        TemplateComment = 21,

        /// <summary>The end of a template comment ("--#&gt;").</summary>
        TemplateCommentEnd = 22,

        /// <summary>The end of a code block ("#&gt;" or "%&gt;").</summary>
        CodeBlockEnd = 23,

        AddHandler = 100, AddressOf, Alias, And, AndAlso, As, Boolean, ByRef, Byte, ByVal, Call, Case, Catch, CBool, CByte,
        CChar, CDate, CDbl, CDec, Char, CInt, Class, CLng, CObj, Const, Continue, CShort, CSng, CStr, CType, Date, Decimal,
        Declare, Default, Delegate, Dim, DirectCast, Do, Double, Each, Else, ElseIf, End, EndIf, Enum, Erase, Error, Event,
        Exit, False, Finally, For, Friend, Function, Get, GetType, Global, GoTo, Handles, If, Implements, Imports, In,
        Inherits, Integer, Interface, Is, IsNot, Let, Lib, Like, Long, Loop, Me, Mod, Module, MustInherit, MustOverride,
        MyBase, MyClass, Namespace, Narrowing, New, Next, Not, Nothing, NotInheritable, NotOverridable, Object, Of, On,
        Operator, Option, Optional, Or, OrElse, Overloads, Overridable, Overrides, ParamArray, Partial, Private, Property,
        Protected, Public, RaiseEvent, ReadOnly, ReDim, RemoveHandler, Resume, Return, SByte, Select, Set, Shadows,
        Shared, Short, Single, Static, Step, Stop, String_, Structure, Sub, SyncLock, Then, Throw, To, True, Try, TryCast,
        TypeOf, UInteger, ULong, UShort, Using, Wend, When, While, Widening, With, WithEvents, WriteOnly, Xor,
    }
}
