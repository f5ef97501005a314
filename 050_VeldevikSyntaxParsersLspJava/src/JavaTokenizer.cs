/*
 * Hand-written line tokenizer that colours Java source. InitLexer registers lexing procedures per
 * lexer state and starting character. Each procedure advances currentPos over one token and
 * returns a JavaLexerToken number, which GetLexerStyle maps to a style index. Block comments,
 * strings opened with '$' or '@' before a double quote, and '#' directive lines can run past the
 * end of a line, so their procedures set State and the next line resumes in that state. Keywords
 * are recognised after a whole identifier has been read, through the reswords table.
 */
using System;
using System.Collections;
using System.Drawing;

using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Lsp.Java
{
    internal class JavaTokenizer : SyntaxParser
    {
        /// <summary>
        /// Lexer states carried between lines. A procedure that leaves a construct open sets State
        /// to one of these so that the next line starts inside it.
        /// </summary>
        const int StateNormal = 0;
        const int StateComment = 1;
        const int StateXmlComment = 2;
        const int StateDefine = 3;
        const int StateString = 4;

        /// <summary>
        /// Token-number ranges tested by GetLexerStyle and IsKeywordToken. They must agree with the
        /// numbering of JavaLexerToken, so renumbering that enum changes the colouring.
        /// </summary>
        const int FirstKeywordToken = 1;
        const int LastKeywordToken = 107;
        const int FirstSymbolToken = 108;
        const int LastSymbolToken = 155;
        const int FirstExtraKeywordToken = 169;
        const int LastExtraKeywordToken = 182;

        /// <summary>
        /// Style indices returned by GetLexerStyle; every token gets exactly one of these.
        /// </summary>
        const int IdentifierStyle = 0;
        const int NumberStyle = 1;
        const int ReswordStyle = 2;
        const int CommentStyle = 3;
        const int XmlCommentStyle = 4;
        const int SymbolStyle = 5;
        const int WhitespaceStyle = 6;
        const int StringStyle = 7;
        const int DirectiveStyle = 8;

        /// <summary>
        /// Maps keyword text to JavaLexerToken. It is filled by InitReswords and read by
        /// LexIdentifier using the exact token text.
        /// </summary>
        protected Hashtable reswords;
        /// <summary>
        /// Delegates are kept in fields so each procedure is wrapped once in InitLexer and the same
        /// instance can be registered for several states and characters.
        /// </summary>
        protected LexerProc lexSymbolProc;
        protected LexerProc lexWhitespaceProc;
        protected LexerProc lexIdentifierProc;
        protected LexerProc lexNumberProc;
        protected LexerProc lexStringProc;
        protected LexerProc lexStringEndProc;
        protected LexerProc lexCommentProc;
        protected LexerProc lexCommentEndProc;
        protected LexerProc lexDefineProc;
        protected LexerProc lexDefineStringProc;
        protected LexerProc lexDefineIdentifierProc;
        protected LexerProc lexXmlCommentProc;
        protected LexerProc lexXmlCommentTagProc;

        public JavaTokenizer()
        {
        }

        /// <summary>
        /// Identifiers and keywords are matched exactly, so 'Class' is an identifier while 'class'
        /// is a keyword.
        /// </summary>
        public override bool CaseSensitive => true;

        protected override void InitStyles()
        {
            InitDefaultStyles();
        }

        protected override void InitDefaultStyles()
        {
            base.InitDefaultStyles();
            AddStyle("bytes", Color.Red);
        }

        protected virtual void InitReswords()
        {
            // A fresh table is built on each call, so calling InitReswords again replaces the set
            // instead of failing on a duplicate Add. Add itself throws if the same word appears
            // twice in this list.
            reswords = new Hashtable();

            // Java keywords
            reswords.Add("abstract",            JavaLexerToken.Abstract);
            reswords.Add("assert",              JavaLexerToken.Assert);
            reswords.Add("boolean",             JavaLexerToken.Boolean);
            reswords.Add("break",               JavaLexerToken.Break);
            reswords.Add("byte",                JavaLexerToken.Byte);
            reswords.Add("case",                JavaLexerToken.Case);
            reswords.Add("catch",               JavaLexerToken.Catch);
            reswords.Add("char",                JavaLexerToken.Char);
            reswords.Add("class",               JavaLexerToken.Class);
            reswords.Add("const",               JavaLexerToken.Consts);
            reswords.Add("continue",            JavaLexerToken.Continue);
            reswords.Add("default",             JavaLexerToken.Default);
            reswords.Add("do",                  JavaLexerToken.Do);
            reswords.Add("double",              JavaLexerToken.Double);
            reswords.Add("else",                JavaLexerToken.Else);
            reswords.Add("enum",                JavaLexerToken.Enum);
            reswords.Add("extends",             JavaLexerToken.Extends);
            reswords.Add("false",               JavaLexerToken.False);
            reswords.Add("final",               JavaLexerToken.Final);
            reswords.Add("finally",             JavaLexerToken.Finally);
            reswords.Add("float",               JavaLexerToken.Float);
            reswords.Add("for",                 JavaLexerToken.For);
            reswords.Add("goto",                JavaLexerToken.Goto);
            reswords.Add("if",                  JavaLexerToken.If);
            reswords.Add("implements",          JavaLexerToken.Implements);
            reswords.Add("import",              JavaLexerToken.Import);
            reswords.Add("instanceof",          JavaLexerToken.Instanceof);
            reswords.Add("int",                 JavaLexerToken.Int);
            reswords.Add("interface",           JavaLexerToken.Interface);
            reswords.Add("long",                JavaLexerToken.Long);
            reswords.Add("native",              JavaLexerToken.Native);
            reswords.Add("new",                 JavaLexerToken.New);
            reswords.Add("null",                JavaLexerToken.Null);
            reswords.Add("package",             JavaLexerToken.Package);
            reswords.Add("private",             JavaLexerToken.Private);
            reswords.Add("protected",           JavaLexerToken.Protected);
            reswords.Add("public",              JavaLexerToken.Public);
            reswords.Add("return",              JavaLexerToken.Return);
            reswords.Add("short",               JavaLexerToken.Short);
            reswords.Add("static",              JavaLexerToken.Static);
            reswords.Add("strictfp",            JavaLexerToken.Strictfp);
            reswords.Add("super",               JavaLexerToken.Super);
            reswords.Add("switch",              JavaLexerToken.Switch);
            reswords.Add("synchronized",        JavaLexerToken.Synchronized);
            reswords.Add("this",                JavaLexerToken.This);
            reswords.Add("throw",               JavaLexerToken.Throw);
            reswords.Add("throws",              JavaLexerToken.Throws);
            reswords.Add("transient",           JavaLexerToken.Transient);
            reswords.Add("true",                JavaLexerToken.True);
            reswords.Add("try",                 JavaLexerToken.Try);
            reswords.Add("void",                JavaLexerToken.Void);
            reswords.Add("volatile",            JavaLexerToken.Volatile);
            reswords.Add("while",               JavaLexerToken.While);
            reswords.Add("delegate",            JavaLexerToken.Delegate);
        }

        /// <summary>
        /// Called with currentPos just after the 0x prefix; it consumes hex digits of either case.
        /// For example, in '0x1Fz' it stops at 'z'. With no digits at all, the bare '0x' still
        /// yields Lit_integer.
        /// </summary>
        protected virtual int LexHexNumber()
        {
            int len = source.Length;

            while (currentPos < len)
            {
                char c = source[currentPos];

                if ((c < '0' || c > '9') && (c < 'a' || c > 'f') && (c < 'A' || c > 'F'))
                    break;

                currentPos++;
            }

            return (int)JavaLexerToken.Lit_integer;
        }

        /// <summary>
        /// Reads an integer part, then an optional one-letter suffix or fraction, then an optional
        /// exponent. It returns the most specific literal kind it found.
        /// </summary>
        protected virtual int LexNumber()
        {
            char c = source[currentPos];
            int len = source.Length;
            int peek;
            int result = (int)JavaLexerToken.Lit_integer;

            // A sign counts only when a digit follows it; '-x' goes to LexSymbol instead.
            if (c == '+' || c == '-')
            {
                peek = currentPos + 1;

                if (peek >= len || source[peek] < '0' || source[peek] > '9')
                    return LexSymbol();
            }

            // '0x' or '0X' switches to hexadecimal; a plain leading zero is read as an ordinary
            // number.
            if (c == '0')
            {
                peek = currentPos + 1;

                if (peek < len)
                {
                    if (source[peek] == 'x' || source[peek] == 'X')
                    {
                        currentPos = peek + 1;
                        return LexHexNumber();
                    }
                }
            }

            LexNum();

            // A d, f or l suffix ends the literal at once, so no exponent is looked for after it.
            // For example, '10L' gives Lit_long and '2f' gives Lit_float.
            if (currentPos < len)
            {
                c = source[currentPos];

                switch (c)
                {
                    case 'D':
                    case 'd':
                        currentPos++;
                        return (int)JavaLexerToken.Lit_double;

                    case 'F':
                    case 'f':
                        currentPos++;
                        return (int)JavaLexerToken.Lit_float;

                    case 'L':
                    case 'l':
                        currentPos++;
                        return (int)JavaLexerToken.Lit_long;

                    // The dot belongs to the number only when a digit follows it. '1.5' becomes
                    // Lit_float. In '3.' at the end of a line, the literal ends at '3' and the dot
                    // is left as a separate token.
                    case '.':
                        if (currentPos < len - 1)
                        {
                            c = source[currentPos + 1];

                            if (c >= '0' && c <= '9')
                            {
                                currentPos++;
                                LexNum();
                                result = (int)JavaLexerToken.Lit_float;
                            }
                        }
                        break;
                }
            }

            // An exponent needs an e or E, an optional sign, then a digit; otherwise the e is left
            // unread. For '1.5e-3', after '1.5' the sign is skipped, '3' is a digit, currentPos
            // moves to it and the result becomes Lit_double. In '2e' or '2e+' nothing more is
            // consumed and the token stays Lit_integer.
            if (currentPos < len)
            {
                c = source[currentPos];
                if (c == 'E' || c == 'e')
                {
                    peek = currentPos + 1;

                    if (peek < len)
                    {
                        c = source[peek];
                        if (c == '+' || c == '-')
                            peek++;
                    }

                    if (peek < len)
                    {
                        c = source[peek];
                        if (c >= '0' && c <= '9')
                        {
                            currentPos = peek;
                            LexNum();
                            result = (int)JavaLexerToken.Lit_double;
                        }
                    }
                }
            }

            return result;
        }

        protected virtual int LexCommentEnd()
        {
            int len = source.Length;
            char c;

            while (currentPos < len)
            {
                c = source[currentPos];

                if (c == '*')
                {
                    currentPos++;
                    if (currentPos < len && source[currentPos] == '/')
                    {
                        State = StateNormal;
                        currentPos++;
                        return (int)JavaLexerToken.Commentary_Literal;
                    }
                }
                else
                {
                    currentPos++;
                }
            }

            State = StateComment;
            return (int)JavaLexerToken.Commentary_Literal;
        }

        /// <summary>
        /// Entered on a slash. Slash-star opens a block comment handed to LexCommentEnd, and a
        /// double slash takes the rest of the line. Anything else, including '/=' or a slash at
        /// line end, steps back one position so LexSymbol reads the slash itself.
        /// </summary>
        protected virtual int LexComment()
        {
            currentPos++;
            int len = source.Length;

            if (currentPos < len)
            {
                char c = source[currentPos];

                if (c == '*')
                {
                    currentPos++;
                    return LexCommentEnd();
                }

                if (c == '/')
                {
                    // Line comments never set State, so they end with the line.
                    currentPos = len;
                    return (int)JavaLexerToken.Commentary_Literal;
                }
            }

            currentPos--;
            return LexSymbol();
        }

        /// <summary>
        /// Consumes one character and extends it greedily with the characters that may follow it,
        /// longest form first. For example, with '&gt;&gt;&gt;=' the first '&gt;' is consumed, then
        /// a second and a third, then '=', and Op_shift_right_arith_assign is returned. Characters
        /// without a case keep the starting Whitespace_Literal value after one character is
        /// consumed.
        /// </summary>
        protected virtual int LexSymbol()
        {
            JavaLexerToken result = JavaLexerToken.Whitespace_Literal;
            char c = source[currentPos];
            currentPos++;

            switch (c)
            {
                case '{':
                    result = JavaLexerToken.Open_brace;
                    break;
                case '}':
                    result = JavaLexerToken.Close_brace;
                    break;
                case '[':
                    result = JavaLexerToken.Open_bracket;
                    break;
                case ']':
                    result = JavaLexerToken.Close_bracket;
                    break;
                case '(':
                    result = JavaLexerToken.Open_parens;
                    break;
                case ')':
                    result = JavaLexerToken.Close_parens;
                    break;
                case '.':
                    result = JavaLexerToken.Dot;
                    break;
                case ',':
                    result = JavaLexerToken.Comma;
                    break;
                case ':':
                    if (CurChar() == ':')
                    {
                        currentPos++;
                        result = JavaLexerToken.DblColon;
                    }
                    else
                    {
                        result = JavaLexerToken.Colon;
                    }
                    break;
                case ';':
                    result = JavaLexerToken.Semicolon;
                    break;
                case '~':
                    result = JavaLexerToken.Tilde;
                    break;
                case '?':
                    if (CurChar() == '?')
                    {
                        currentPos++;
                        result = JavaLexerToken.DblInterr;
                    }
                    else
                    {
                        result = JavaLexerToken.Interr;
                    }
                    break;
                case '+':
                    {
                        var cc = CurChar();
                        switch (cc)
                        {
                            case '+':
                                currentPos++;
                                result = JavaLexerToken.Op_inc;
                                break;
                            case '=':
                                currentPos++;
                                result = JavaLexerToken.Op_add_assign;
                                break;
                            default:
                                result = JavaLexerToken.Plus;
                                break;
                        }
                        break;
                    }
                case '-':
                    {
                        var cc = CurChar();
                        switch (cc)
                        {
                            case '-':
                                currentPos++;
                                result = JavaLexerToken.Op_dec;
                                break;
                            case '=':
                                currentPos++;
                                result = JavaLexerToken.Op_sub_assign;
                                break;
                            case '>':
                                currentPos++;
                                result = JavaLexerToken.Op_ptr;
                                break;
                            default:
                                result = JavaLexerToken.Minus;
                                break;
                        }
                        break;
                    }
                case '<':
                    {
                        var cc = CurChar();
                        switch (cc)
                        {
                            case '<':
                                currentPos++;
                                if (CurChar() == '=')
                                {
                                    currentPos++;
                                    result = JavaLexerToken.Op_shift_left_assign;
                                }
                                else
                                {
                                    result = JavaLexerToken.Op_shift_left;
                                }
                                break;
                            case '=':
                                currentPos++;
                                result = JavaLexerToken.Op_le;
                                break;
                            default:
                                result = JavaLexerToken.Op_lt;
                                break;
                        }
                    }
                    break;
                // '>>' and its longer forms return directly from inside the inner switch instead
                // of setting result.
                case '>':
                    if (CurChar() == '>')
                    {
                        currentPos++;
                        var cc = CurChar();
                        switch (cc)
                        {
                            case '=':
                                currentPos++;
                                return (int)JavaLexerToken.Op_shift_right_assign;
                            case '>':
                                currentPos++;
                                if (CurChar() == '=')
                                {
                                    currentPos++;
                                    return (int)JavaLexerToken.Op_shift_right_arith_assign;
                                }
                                return (int)JavaLexerToken.Op_shift_right_arith;
                        }
                        return (int)JavaLexerToken.Op_shift_right;
                    }
                    else if (CurChar() == '=')
                    {
                        currentPos++;
                        result = JavaLexerToken.Op_ge;
                    }
                    else
                    {
                        result = JavaLexerToken.Op_gt;
                    }
                    break;
                case '=':
                    {
                        var cc = CurChar();
                        switch (cc)
                        {
                            case '=':
                                currentPos++;
                                result = JavaLexerToken.Op_eq;
                                break;
                            case '>':
                                currentPos++;
                                result = JavaLexerToken.Lambda;
                                break;
                            default:
                                result = JavaLexerToken.Assign;
                                break;
                        }
                        break;
                    }
                case '!':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        result = JavaLexerToken.Op_ne;
                    }
                    else
                    {
                        result = JavaLexerToken.Bang;
                    }
                    break;
                case '&':
                    {
                        var cc = CurChar();
                        switch (cc)
                        {
                            case '&':
                                currentPos++;
                                result = JavaLexerToken.Op_and;
                                break;
                            case '=':
                                currentPos++;
                                result = JavaLexerToken.Op_and_assign;
                                break;
                            default:
                                result = JavaLexerToken.Bitwise_and;
                                break;
                        }
                        break;
                    }
                case '|':
                    {
                        var cc = CurChar();
                        switch (cc)
                        {
                            case '=':
                                currentPos++;
                                result = JavaLexerToken.Op_or_assign;
                                break;
                            case '|':
                                currentPos++;
                                result = JavaLexerToken.Op_or;
                                break;
                            default:
                                result = JavaLexerToken.Bitwise_or;
                                break;
                        }
                        break;
                    }
                case '*':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        result = JavaLexerToken.Op_mult_assign;
                    }
                    else
                    {
                        result = JavaLexerToken.Star;
                    }
                    break;
                case '/':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        result = JavaLexerToken.Op_div_assign;
                    }
                    else
                    {
                        result = JavaLexerToken.Div;
                    }
                    break;
                case '%':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        result = JavaLexerToken.Op_mod_assign;
                    }
                    else
                    {
                        result = JavaLexerToken.Percent;
                    }
                    break;
                case '^':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        result = JavaLexerToken.Op_xor_assign;
                    }
                    else
                    {
                        result = JavaLexerToken.Carret;
                    }
                    break;
                case '"':
                case '#':
                case '$':
                case '\'':
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case '\\':
                    // Unexpected.
                    break;
            }

            return (int)result;
        }

        /// <summary>
        /// Reads the whole identifier first, then looks up its exact text in reswords. A miss gives
        /// Identifier, so 'classes' stays an identifier even though it begins with 'class'.
        /// </summary>
        protected virtual int LexIdentifier()
        {
            LexIdent();
            object o = reswords[this.TokenString];

            if (o == null)
                return (int)JavaLexerToken.Identifier;

            return (int)o;
        }

        /// <summary>
        /// Consumes text up to, but not including, the next '&lt;', which LexXmlCommentTag then
        /// reads in the same state. Reaching the end of the line returns to StateNormal.
        /// </summary>
        protected virtual int LexXmlComment()
        {
            int len = source.Length;

            currentPos++;

            while (currentPos < len)
            {
                if (source[currentPos] == '<')
                    break;

                currentPos++;
            }

            if (currentPos == len)
                State = StateNormal;

            return (int)JavaLexerToken.Attr_Literal;
        }

        /// <summary>
        /// Consumes a tag through its closing '&gt;'. A tag still open at line end also returns to
        /// StateNormal, so neither part spans lines.
        /// </summary>
        protected virtual int LexXmlCommentTag()
        {
            currentPos++;
            int len = source.Length;

            while (currentPos < len)
            {
                if (source[currentPos] == '>')
                {
                    currentPos++;
                    break;
                }

                currentPos++;
            }

            if (currentPos == len)
                State = StateNormal;

            return (int)JavaLexerToken.Tag_Literal;
        }

        /// <summary>
        /// Handles a string start inside a directive line. A double quote continues in LexStringEnd
        /// with StateDefine as the state to return to, and a single quote is read by LexString. A
        /// lone quote at line end becomes a one-character Lit_char.
        /// </summary>
        protected virtual int LexDefineString()
        {
            char startChar = source[currentPos];
            currentPos++;
            int len = source.Length;

            if (startChar == '"')
                return LexDefineStringEnd();

            if (currentPos < len)
                return LexString(startChar);

            return (int)JavaLexerToken.Lit_char;
        }

        protected virtual int LexDefineStringEnd()
        {
            return LexStringEnd(StateDefine);
        }

        /// <summary>
        /// Identifiers on a directive line are never checked against reswords, so keywords there
        /// keep identifier colouring.
        /// </summary>
        protected virtual int LexDefineIdentifier()
        {
            LexIdent();
            return (int)JavaLexerToken.Identifier;
        }

        /// <summary>
        /// Entered on '#'. It skips spaces and tabs and, if a letter or underscore follows,
        /// includes the directive word in the same token. For '#if X', the token covers '#if'; the
        /// line has not ended, so State becomes StateDefine and ' X' is read by the define
        /// procedures. When nothing follows, or only blanks with no word, currentPos stays just
        /// after '#'.
        /// </summary>
        protected virtual int LexDefine()
        {
            int len = source.Length;

            currentPos++;

            if (currentPos < source.Length)
            {
                char c = source[currentPos];

                int save = currentPos;

                if (c == ' ' || c == '\t')
                {
                    save++;

                    for (; save < len; save++)
                        if (source[save] != ' ' && source[save] != '\t')
                            break;

                    if (save < len)
                        c = source[save];
                }

                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_')
                {
                    currentPos = save;
                    LexIdent();
                }
            }

            State = (currentPos == len) ? StateNormal : StateDefine;

            return (int)JavaLexerToken.Preprocessor;
        }

        /// <summary>
        /// Scans to the first closing delimiter not escaped by a backslash. slashed toggles, so two
        /// backslashes cancel each other and the quote after them closes the string. If the closing
        /// delimiter is missing, scanning stops at line end without changing State, so these
        /// strings never continue onto the next line.
        /// </summary>
        protected virtual int LexString(char startChar)
        {
            int len = source.Length;
            bool slashed = false;

            while (currentPos < len)
            {
                char c = source[currentPos];

                if (c == startChar && !slashed)
                {
                    currentPos++;
                    break;
                }

                slashed = (c == '\\') ? !slashed : false;
                currentPos++;
            }

            // The delimiter decides the kind: single quotes give Lit_char whatever the length
            // between them.
            return (startChar == '\'') ? (int)JavaLexerToken.Lit_char : (int)JavaLexerToken.String_Literal;
        }

        protected virtual int LexStringEnd()
        {
            return LexStringEnd(StateNormal);
        }

        /// <summary>
        /// Reads the body of a double-quoted string opened by '$' or '@' before a quote, or by a
        /// double quote on a directive line. Two quotes in a row are taken as part of the text. A
        /// single quote closes the string and sets State to the caller's state. An unclosed string
        /// sets StateString so the next line resumes here.
        /// </summary>
        protected virtual int LexStringEnd(int state)
        {
            int len = source.Length;

            while (currentPos < len)
            {
                char c = source[currentPos];

                // (char)34 is the double quote character.
                if (c == (char)34)
                {
                    currentPos++;
                    if (currentPos < len && source[currentPos] == (char)34)
                    {
                        currentPos++;
                    }
                    else
                    {
                        State = state;
                        return (int)JavaLexerToken.String_Literal;
                    }
                }
                else
                {
                    currentPos++;
                }
            }

            State = StateString;
            return (int)JavaLexerToken.String_Literal;
        }

        /// <summary>
        /// Entry point for '$', '@', double quote and single quote. '$' or '@' directly before a
        /// double quote starts a string read by LexStringEnd. '@' before an identifier character is
        /// passed to LexIdentifier. A plain double or single quote goes to LexString, which stays
        /// on one line.
        /// </summary>
        protected virtual int LexString()
        {
            char startChar = source[currentPos];

            if (startChar == '@')
            {
                if (!(currentPos + 1 < source.Length && source[currentPos + 1] == '"'))
                {
                    currentPos++;
                    return (int)JavaLexerToken.Op_xor;
                }
            }

            currentPos++;

            if (startChar == '@' || startChar == '$')
            {
                bool isverbatim = startChar == '@';
                int len = source.Length;

                if (currentPos < len)
                {
                    startChar = source[currentPos];

                    if (startChar == '"')
                    {
                        currentPos++;
                        return LexStringEnd();
                    }

                    if (isverbatim && IsIdentChar(startChar))
                        return LexIdentifier();
                }

                return 5;
            }

            return LexString(startChar);
        }

        /// <summary>
        /// The range tests run before the switch, so a token number inside the keyword or symbol
        /// ranges is coloured by its range alone. Anything not matched by the ranges or the cases
        /// falls to WhitespaceStyle.
        /// </summary>
        protected override int GetLexerStyle(int token)
        {
            if (IsKeywordToken(token))
                return ReswordStyle;

            if (token >= FirstSymbolToken && token <= LastSymbolToken)
                return SymbolStyle;

            switch (token)
            {
                case (int)JavaLexerToken.Lit_integer:
                case (int)JavaLexerToken.Lit_float:
                case (int)JavaLexerToken.Lit_double:
                case (int)JavaLexerToken.Lit_decimal:
                case (int)JavaLexerToken.Lit_long:
                    return NumberStyle;

                case (int)JavaLexerToken.Lit_char:
                case (int)JavaLexerToken.String_Literal:
                    return StringStyle;

                case (int)JavaLexerToken.Identifier:
                    return IdentifierStyle;

                case (int)JavaLexerToken.Op_ge:
                case (int)JavaLexerToken.Op_gt:
                    return SymbolStyle;

                // Attr_Literal, the text between tags, shares the comment colour, while the tags
                // themselves use XmlCommentStyle.
                case (int)JavaLexerToken.Commentary_Literal:
                case (int)JavaLexerToken.Attr_Literal:
                    return CommentStyle;

                case (int)JavaLexerToken.Tag_Literal:
                    return XmlCommentStyle;

                case (int)JavaLexerToken.Preprocessor:
                    return DirectiveStyle;

                default:
                    return WhitespaceStyle;
            }
        }

        protected virtual int LexWhitespace()
        {
            LexSpace();
            return (int)JavaLexerToken.Whitespace_Literal;
        }

        protected override void InitLanguage()
        {
            Scheme.FileType = "j#";
        }

        /// <summary>
        /// base.InitLexer runs first, and reswords is filled before any procedure that could call
        /// LexIdentifier is registered. In each state, the catch-all range from '!' to 255 for
        /// LexSymbol is registered before the narrower ranges for letters, digits, quotes, slash
        /// and '#'.
        /// </summary>
        protected override void InitLexer()
        {
            base.InitLexer();

            InitReswords();

            lexWhitespaceProc = new LexerProc(LexWhitespace);
            lexSymbolProc = new LexerProc(LexSymbol);
            lexIdentifierProc = new LexerProc(LexIdentifier);
            lexNumberProc = new LexerProc(LexNumber);
            lexStringProc = new LexerProc(LexString);
            lexStringEndProc = new LexerProc(LexStringEnd);
            lexCommentProc = new LexerProc(LexComment);
            lexCommentEndProc = new LexerProc(LexCommentEnd);
            lexDefineProc = new LexerProc(LexDefine);
            lexDefineStringProc = new LexerProc(LexDefineString);
            lexDefineIdentifierProc = new LexerProc(LexDefineIdentifier);
            lexXmlCommentProc = new LexerProc(LexXmlComment);
            lexXmlCommentTagProc = new LexerProc(LexXmlCommentTag);

            RegisterLexerProc(StateNormal, lexWhitespaceProc);
            RegisterLexerProc(StateNormal, '!', (char)255, lexSymbolProc);
            RegisterLexerProc(StateNormal, 'a', 'z', lexIdentifierProc);
            RegisterLexerProc(StateNormal, 'A', 'Z', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '_', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '0', '9', lexNumberProc);
            // '+' and '-' are sent to LexSymbol, not LexNumber, so '-5' is read as a Minus token
            // followed by the number 5.
            RegisterLexerProc(StateNormal, new char[] { '+', '-' }, lexSymbolProc);
            RegisterLexerProc(StateNormal, new char[] { '$', '@', '"', '\'' }, lexStringProc);
            RegisterLexerProc(StateNormal, '/', lexCommentProc);
            RegisterLexerProc(StateNormal, '#', lexDefineProc);

            // The continuation states each register a single procedure, so a line that starts
            // inside a string or block comment goes straight back to scanning for its end.
            RegisterLexerProc(StateString, lexStringEndProc);
            RegisterLexerProc(StateComment, lexCommentEndProc);

            RegisterLexerProc(StateXmlComment, lexXmlCommentProc);
            RegisterLexerProc(StateXmlComment, '<', lexXmlCommentTagProc);

            // Directive lines reuse the normal whitespace, symbol and number procedures but have
            // their own identifier and string procedures. The backslash is registered as an
            // identifier start here.
            RegisterLexerProc(StateDefine, lexWhitespaceProc);
            RegisterLexerProc(StateDefine, '!', (char)255, lexSymbolProc);
            RegisterLexerProc(StateDefine, 'a', 'z', lexDefineIdentifierProc);
            RegisterLexerProc(StateDefine, 'A', 'Z', lexDefineIdentifierProc);
            RegisterLexerProc(StateDefine, new char[] { '_', '\\' }, lexDefineIdentifierProc);
            RegisterLexerProc(StateDefine, '0', '9', lexNumberProc);
            RegisterLexerProc(StateDefine, new char[] { '+', '-' }, lexSymbolProc);
            RegisterLexerProc(StateDefine, new char[] { '"', '\'' }, lexDefineStringProc);
        }

        /// <inheritdoc/>
        protected virtual bool IsKeywordToken(int token)
        {
            // There are two separate keyword ranges. Numbers 108 to 155 are symbols, and 156 to
            // 168 are neither keywords nor symbols, so their style comes from the switch in
            // GetLexerStyle.
            return (token >= FirstKeywordToken && token <= LastKeywordToken) ||
                (token >= FirstExtraKeywordToken && token <= LastExtraKeywordToken);
        }
    }
}
