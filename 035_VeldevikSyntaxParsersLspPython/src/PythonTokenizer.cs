/*
 * Line-by-line Python lexer that PythonParser uses for colouring. InitLexer builds the keyword
 * table, the string prefixes and the extra identifier character sets, then registers procedures
 * for two states. In StateNormal, procedures are chosen by starting character and handle
 * whitespace, symbols, identifiers, numbers, strings and comments. In StateString, LexStringEnd
 * continues an open triple-quoted literal on the next line. Each procedure advances currentPos
 * over one token and returns a PythonLexerToken code, which GetLexerStyle maps to a style index.
 * String lexing shares three fields between calls: charCount holds how many quotes close the current
 * literal, quoteChar which quote, and isString is set by LexIdentifier from the prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Lsp.Python
{
    /// <summary>
    /// Implements Python tokenizer.
    /// </summary>
    [ToolboxItem(false)]
    internal class PythonTokenizer : SyntaxParser
    {
        /// <summary>
        /// Maps keyword text to boxed PythonLexerToken values; LexIdentifier returns the value as
        /// the token, so every entry must lie in the And..Yield range that IsKeywordToken checks.
        /// </summary>
        protected Hashtable reswords;
        /// <summary>
        /// LexIdentifier lower-cases the word before looking it up, so R, F and Rb match as well.
        /// </summary>
        protected IList<string> prefixesStr;
        protected IList<string> prefixesByte;
        /// <summary>
        /// Delegates that InitLexer creates once and hands to RegisterLexerProc.
        /// </summary>
        protected LexerProc lexSymbolProc;
        protected LexerProc lexWhitespaceProc;
        protected LexerProc lexIdentifierProc;
        protected LexerProc lexNumberProc;
        protected LexerProc lexStringProc;
        protected LexerProc lexStringEndProc;
        protected LexerProc lexCommentProc;

        /// <summary>
        /// Style index returned for Byte_Literal; the other style indexes in GetLexerStyle are
        /// written as literals.
        /// </summary>
        private const int LexTokenByte = 10;
        /// <summary>
        /// StateNormal covers text outside any string; StateString is set when LexStringEnd reaches
        /// the end of a line without finding the closing quotes.
        /// </summary>
        private const int StateNormal = 0;
        private const int StateString = 1;
        /// <summary>
        /// Number of quotes that close the current literal, 1 or 3, set by SkipCharNumber when the
        /// literal opens; LexStringEnd reads it on a continued line as the opening line left it.
        /// </summary>
        private int charCount;
        /// <summary>
        /// The quote that opened the current literal; LexStringEnd closes the literal on it.
        /// </summary>
        private char quoteChar = '"';
        /// <summary>
        /// True for text strings and false for byte strings; LexIdentifier sets it when it
        /// recognises a prefix, an unprefixed quote sets it to true, and both string lexers read
        /// it to choose the token.
        /// </summary>
        private bool isString = true;

        /// <summary>
        /// The value repeats the key; only ContainsKey and Keys are used.
        /// </summary>
        private IDictionary<char, char> xidStart = new Dictionary<char, char>();
        private IDictionary<char, char> xidContinue = new Dictionary<char, char>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonTokenizer"/> class.
        /// </summary>
        public PythonTokenizer()
        {
        }

        /// <inheritdoc/>
        public override bool CaseSensitive => true;

        /// <inheritdoc/>
        protected override void InitStyles()
        {
            // Only the default styles are built, with the bytes style added on top.
            InitDefaultStyles();
        }

        /// <inheritdoc/>
        protected override void InitDefaultStyles()
        {
            base.InitDefaultStyles();
            AddStyle("bytes", Color.Red);
        }

        protected virtual void InitReswords()
        {
            // Keys are case-exact, with True, False and None capitalised; Hashtable.Add throws on
            // a repeated key, so each word may appear only once.
            reswords = new Hashtable();

            reswords.Add("and", PythonLexerToken.And);
            reswords.Add("as", PythonLexerToken.As);
            reswords.Add("assert", PythonLexerToken.Assert);
            reswords.Add("async", PythonLexerToken.Async);
            reswords.Add("await", PythonLexerToken.Await);
            reswords.Add("break", PythonLexerToken.Break);
            reswords.Add("class", PythonLexerToken.Class);
            reswords.Add("continue", PythonLexerToken.Continue);
            reswords.Add("def", PythonLexerToken.Def);
            reswords.Add("del", PythonLexerToken.Del);
            reswords.Add("elif", PythonLexerToken.Elif);
            reswords.Add("else", PythonLexerToken.Else);
            reswords.Add("except", PythonLexerToken.Except);
            reswords.Add("exec", PythonLexerToken.Exec);
            reswords.Add("False", PythonLexerToken.False);
            reswords.Add("finally", PythonLexerToken.Finally);
            reswords.Add("for", PythonLexerToken.For);
            reswords.Add("from", PythonLexerToken.From);
            reswords.Add("global", PythonLexerToken.Global);
            reswords.Add("if", PythonLexerToken.If);
            reswords.Add("import", PythonLexerToken.Import);
            reswords.Add("in", PythonLexerToken.In);
            reswords.Add("is", PythonLexerToken.Is);
            reswords.Add("lambda", PythonLexerToken.Lambda);
            reswords.Add("None", PythonLexerToken.None);
            reswords.Add("nonlocal", PythonLexerToken.Nonlocal);
            reswords.Add("not", PythonLexerToken.Not);
            reswords.Add("or", PythonLexerToken.Or);
            reswords.Add("pass", PythonLexerToken.Pass);
            reswords.Add("raise", PythonLexerToken.Raise);
            reswords.Add("return", PythonLexerToken.Return);
            reswords.Add("True", PythonLexerToken.True);
            reswords.Add("try", PythonLexerToken.Try);
            reswords.Add("while", PythonLexerToken.While);
            reswords.Add("with", PythonLexerToken.With);
            reswords.Add("yield", PythonLexerToken.Yield);
        }

        /// <summary>
        /// Only these exact combinations are recognised; a word such as ur or bf before a quote
        /// lexes as an identifier followed by a separate string.
        /// </summary>
        protected virtual void InitPrefixes()
        {
            prefixesStr = new List<string>();
            prefixesStr.Add("r");
            prefixesStr.Add("u");
            prefixesStr.Add("f");
            prefixesStr.Add("fr");
            prefixesStr.Add("rf");

            prefixesByte = new List<string>();
            prefixesByte.Add("b");
            prefixesByte.Add("br");
            prefixesByte.Add("rb");
        }

        /// <summary>
        /// Consumes one character, then uses CurChar lookahead to take the longest operator it
        /// knows; for example ** followed by = gives Dbl_mult_assign after three characters, and **
        /// alone gives DblStar after two.
        /// </summary>
        protected virtual int LexSymbol()
        {
            // The default token for characters that the switch does not name, including those in
            // the final case group, which fall through.
            PythonLexerToken retVal = PythonLexerToken.Whitespace_Literal;
            // Post-increment: c is the first character, and currentPos already points past it for
            // the lookahead below.
            char c = source[currentPos++];

            switch (c)
            {
                case '{':
                    retVal = PythonLexerToken.Open_brace;
                    break;

                case '}':
                    retVal = PythonLexerToken.Close_brace;
                    break;

                case '[':
                    retVal = PythonLexerToken.Open_bracket;
                    break;

                case ']':
                    retVal = PythonLexerToken.Close_bracket;
                    break;

                case '(':
                    retVal = PythonLexerToken.Open_parens;
                    break;

                case ')':
                    retVal = PythonLexerToken.Close_parens;
                    break;

                case '.':
                    // The ellipsis needs two more dots on the line: with "..." currentPos is 1 and
                    // the length 3, so 1 < 2 holds and currentPos moves to 3; ".." at the end of a
                    // line gives two Dot tokens.
                    if (currentPos < source.Length - 1 && source[currentPos] == '.' &&
                        source[currentPos + 1] == '.')
                    {
                        currentPos += 2;
                        retVal = PythonLexerToken.Ellipsis;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Dot;
                    }

                    break;

                case ',':
                    retVal = PythonLexerToken.Comma;
                    break;

                case ':':
                    retVal = PythonLexerToken.Colon;
                    break;

                case ';':
                    retVal = PythonLexerToken.Semicolon;
                    break;

                case '~':
                    retVal = PythonLexerToken.Tilde;
                    break;

                case '`':
                    retVal = PythonLexerToken.Cav;
                    break;

                case '$':
                    retVal = PythonLexerToken.Dollar;
                    break;

                case '?':
                    retVal = PythonLexerToken.Interr;
                    break;

                case '\\':
                    // TrimEnd lets trailing whitespace follow the backslash: for "a \ " the
                    // trimmed length is 3 and currentPos is 3 after the backslash, so
                    // LineContinuation is returned.
                    if (currentPos >= source.TrimEnd().Length)
                        retVal = PythonLexerToken.LineContinuation;
                    else
                        retVal = PythonLexerToken.IntDiv;
                    break;

                case '+':
                    var c2_op_add = CurChar();
                    if (c2_op_add == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_add_assign;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Plus;
                    }

                    break;

                case '-':
                    var c2_op_remove = CurChar();
                    if (c2_op_remove == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_sub_assign;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Minus;
                    }

                    break;

                case '<':
                    var c2_shift_left = CurChar();
                    switch (c2_shift_left)
                    {
                        // << is followed by an optional =, so <<= takes three characters.
                        case '<':
                            currentPos++;
                            if (CurChar() == '=')
                            {
                                currentPos++;
                                retVal = PythonLexerToken.Op_shift_left_assign;
                            }
                            else
                            {
                                retVal = PythonLexerToken.Op_shift_left;
                            }

                            break;

                        // <> gives the same token as !=.
                        case '>':
                            currentPos++;
                            retVal = PythonLexerToken.Op_ne;
                            break;

                        case '=':
                            currentPos++;
                            retVal = PythonLexerToken.Op_le;
                            break;

                        default:
                            retVal = PythonLexerToken.Op_lt;
                            break;
                    }

                    break;

                case '>':
                    var c2_shift_right = CurChar();
                    switch (c2_shift_right)
                    {
                        case '=':
                            currentPos++;
                            retVal = PythonLexerToken.Op_ge;
                            break;

                        case '>':
                            currentPos++;
                            if (CurChar() == '=')
                            {
                                currentPos++;
                                retVal = PythonLexerToken.Op_shift_right_assign;
                            }
                            else
                            {
                                retVal = PythonLexerToken.Op_shift_right;
                            }

                            break;

                        default:
                            retVal = PythonLexerToken.Op_gt;
                            break;
                    }

                    break;

                case '=':
                    var c2_eq = CurChar();
                    if (c2_eq == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_eq;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Assign;
                    }

                    break;

                case '!':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_ne;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Bang;
                    }

                    break;

                case '&':
                    var c2_and = CurChar();
                    if (c2_and == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_and_assign;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Bitwise_and;
                    }

                    break;

                case '|':
                    var c2_or = CurChar();
                    if (c2_or == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_or_assign;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Bitwise_or;
                    }

                    break;

                case '*':
                    var c2_mul = CurChar();
                    switch (c2_mul)
                    {
                        case '*':
                            currentPos++;
                            if (CurChar() == '=')
                            {
                                currentPos++;
                                retVal = PythonLexerToken.Dbl_mult_assign;
                            }
                            else
                            {
                                retVal = PythonLexerToken.DblStar;
                            }

                            break;

                        case '=':
                            currentPos++;
                            retVal = PythonLexerToken.Op_mult_assign;
                            break;

                        default:
                            retVal = PythonLexerToken.Star;
                            break;
                    }

                    break;

                case '/':
                    var c2_div = CurChar();
                    switch (c2_div)
                    {
                        case '/':
                            currentPos++;
                            if (CurChar() == '=')
                            {
                                currentPos++;
                                retVal = PythonLexerToken.Dbl_div_assign;
                            }
                            else
                            {
                                retVal = PythonLexerToken.DblDiv;
                            }

                            break;

                        case '=':
                            currentPos++;
                            retVal = PythonLexerToken.Op_div_assign;
                            break;

                        default:
                            retVal = PythonLexerToken.Div;
                            break;
                    }

                    break;

                case '%':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_mod_assign;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Percent;
                    }

                    break;

                case '@':
                    retVal = PythonLexerToken.Decorator;
                    break;

                case '^':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        retVal = PythonLexerToken.Op_xor_assign;
                    }
                    else
                    {
                        retVal = PythonLexerToken.Carret;
                    }

                    break;

                // These characters are also registered to their own procedures in InitLexer; if
                // one of them reaches LexSymbol, it is consumed and returns the default token.
                case '"':
                case '#':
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
                case '_':
                    break;
            }

            return (int)retVal;
        }

        /// <summary>
        /// Called with currentPos just past the 0b prefix; it takes 0, 1 and underscores, so 0b102
        /// ends before the 2, which then starts a new number token.
        /// </summary>
        protected virtual int LexBinNumber()
        {
            var sSourceLen = source.Length;
            while (currentPos < sSourceLen)
            {
                var c = source[currentPos];
                if ((c < '0' || c > '1') && c != '_')
                    break;
                currentPos++;
            }

            return (int)PythonLexerToken.Integer_Literal;
        }

        /// <summary>
        /// The same loop for digits 0 to 7, so 0o78 stops before the 8.
        /// </summary>
        protected virtual int LexOctNumber()
        {
            var sSourceLen = source.Length;
            while (currentPos < sSourceLen)
            {
                var c = source[currentPos];
                if ((c < '0' || c > '7') && c != '_')
                    break;
                currentPos++;
            }

            return (int)PythonLexerToken.Integer_Literal;
        }

        /// <summary>
        /// Accepts both letter cases; the hex path returns before the fraction, exponent and j
        /// checks in LexNumber, so it always yields Integer_Literal.
        /// </summary>
        protected virtual int LexHexNumber()
        {
            var sSourceLen = source.Length;
            while (currentPos < sSourceLen)
            {
                var c = source[currentPos];
                if ((c < '0' || c > '9') && (c < 'a' || c > 'f') && (c < 'A' || c > 'F')
                     && c != '_')
                    break;
                currentPos++;
            }

            return (int)PythonLexerToken.Integer_Literal;
        }

        /// <summary>
        /// Skips the current character without checking it, then any decimal digits and
        /// underscores; each caller points currentPos at a known digit or sign first.
        /// </summary>
        protected override void LexNum()
        {
            currentPos++;
            var sSourceLen = source.Length;
            while (currentPos < sSourceLen)
            {
                var c = source[currentPos];
                if ((c < '0' || c > '9') && c != '_')
                    break;
                currentPos++;
            }
        }

        /// <summary>
        /// Lexes a number in stages, each of which can upgrade the token: radix prefix, integer
        /// digits, fraction, exponent, j suffix. Example: 6.02e23j takes the digit 6, then .02
        /// because a digit follows the dot (Float), then e23 (Double), then j (Imag), eight
        /// characters in all.
        /// </summary>
        protected virtual int LexNumber()
        {
            char c;
            var sSourceLen = source.Length;
            int i;

            var result = (int)PythonLexerToken.Integer_Literal;

            c = source[currentPos];
            // A sign is kept only when a digit follows it; otherwise LexSymbol takes over, so +
            // followed by = gives Op_add_assign.
            if (c == '+' || c == '-')
            {
                i = currentPos + 1;
                if (i >= sSourceLen || source[i] < '0' || source[i] > '9')
                    return LexSymbol();
            }

            // Only a leading 0 can start a radix prefix, and currentPos moves past the letter
            // before the digit loop; for example 0x1F passes to LexHexNumber at the 1, four
            // characters in all.
            if (c == '0')
            {
                i = currentPos + 1;
                if (i < sSourceLen)
                {
                    if (source[i] == 'x' || source[i] == 'X')
                    {
                        currentPos = i + 1;
                        return LexHexNumber();
                    }
                }

                if (i < sSourceLen)
                {
                    if (source[i] == 'o' || source[i] == 'O')
                    {
                        currentPos = i + 1;
                        return LexOctNumber();
                    }
                }

                if (i < sSourceLen)
                {
                    if (source[i] == 'b' || source[i] == 'B')
                    {
                        currentPos = i + 1;
                        return LexBinNumber();
                    }
                }
            }

            LexNum();

            if (currentPos < sSourceLen)
            {
                c = source[currentPos];
                // The dot joins the number only when a digit follows it, so 1. at the end of a
                // line stays Integer_Literal and the dot is lexed separately.
                if (c == '.' && currentPos < sSourceLen - 1)
                {
                    c = source[currentPos + 1];
                    if (c >= '0' && c <= '9')
                    {
                        currentPos++;
                        LexNum();
                        result = (int)PythonLexerToken.Float_Literal;
                    }
                }
            }

            if (currentPos < sSourceLen)
            {
                c = source[currentPos];
                if (c == 'E' || c == 'e')
                {
                    // The optional sign is stepped over with i alone, and currentPos moves only
                    // when a digit follows; in 1e+ the e is left for the identifier lexer.
                    i = currentPos + 1;
                    if (i < sSourceLen)
                    {
                        c = source[i];
                        if (c == '+' || c == '-')
                        {
                            i++;
                        }
                    }

                    if (i < sSourceLen)
                    {
                        c = source[i];
                        if (c >= '0' && c <= '9')
                        {
                            currentPos = i;
                            LexNum();
                            result = (int)PythonLexerToken.Double_Literal;
                        }
                    }
                }
            }

            if (currentPos < sSourceLen)
            {
                var ch = source[currentPos];
                // The suffix applies to every decimal form, for example 2j or 1e3J.
                if (ch == 'J' || ch == 'j')
                {
                    currentPos++;
                    result = (int)PythonLexerToken.Imag_Literal;
                }
            }

            return result;
        }

        /// <summary>
        /// Consumes the rest of the line, so nothing after # is lexed; State is not touched here.
        /// </summary>
        protected virtual int LexComment()
        {
            int sSourceLen = source.Length;

            currentPos = sSourceLen;

            return (int)PythonLexerToken.Comment_Literal;
        }

        /// <summary>
        /// Counts consecutive unescaped closing quotes until charCount of them have been seen. A
        /// backslash flips isEscape, so a doubled backslash cancels itself. Example with charCount
        /// 1 on a\'b': the escaped quote only resets the count, and the final quote ends the token.
        /// </summary>
        protected virtual int LexString(char startChar)
        {
            var sSourceLen = source.Length;
            var isEscape = false;
            char c;
            int count = 0;

            while (currentPos < sSourceLen)
            {
                c = source[currentPos];
                if (c == startChar && !isEscape)
                {
                    currentPos++;

                    count++;
                    if (count == charCount) break;
                }
                else
                {
                    currentPos++;
                    count = 0;
                }

                if (c == '\\')
                    isEscape = !isEscape;
                else
                    isEscape = false;
            }

            // An unterminated literal ends at the line's end and still returns its string token;
            // State is not changed here.
            if (isString)
            {
                // With isString true, a single quote gives Character_Literal and a double quote
                // gives String_Literal; with a byte prefix either quote gives Byte_Literal.
                if (startChar != '\'')
                    return (int)PythonLexerToken.String_Literal;
                else
                    return (int)PythonLexerToken.Character_Literal;
            }
            else
            {
                return (int)PythonLexerToken.Byte_Literal;
            }
        }

        /// <summary>
        /// Entry point for every quote. It consumes the quote and lets SkipCharNumber choose
        /// between a one-quote and a three-quote literal. Double quotes and triple single quotes
        /// then go to LexStringEnd, which can span lines, and single quotes to LexString(char).
        /// </summary>
        protected virtual int LexString()
        {
            char startChar = source[currentPos];
            currentPos++;

            // When the opening is triple, this also moves currentPos past the second and third
            // quotes.
            charCount = SkipCharNumber(startChar);
            quoteChar = startChar;
            if (startChar == '"' || charCount == 3)
            {
                var sSourceLen = source.Length;
                // When nothing follows the opening quotes, the token ends here without a call to
                // LexStringEnd, so a triple opening sets StateString here.
                if (currentPos < sSourceLen)
                {
                    return LexStringEnd();
                }
                else
                {
                    if (charCount == 3)
                        State = StateString;
                    return (int)PythonLexerToken.String_Literal;
                }
            }
            else
            {
                return LexString(startChar);
            }
        }

        /// <summary>
        /// Registered for StateString: a continued line is scanned from its start with the existing
        /// charCount, and the state returns to StateNormal once the closing quotes are found.
        /// </summary>
        protected virtual int LexStringEnd()
        {
            return LexStringEnd(StateNormal);
        }

        /// <summary>
        /// Counts consecutive quotes like the opening one (quoteChar), and any other character
        /// resets the count. Example with charCount 3 on ab""" + x: the third quote sets State to
        /// the given state and returns, so " + x" is lexed normally. By contrast, ""x" never closes
        /// a triple literal.
        /// </summary>
        protected virtual int LexStringEnd(int state)
        {
            int sSourceLen = source.Length;
            char c;
            int count = 0;
            var isEscape = false;

            while (currentPos < sSourceLen)
            {
                c = source[currentPos];
                if (c == quoteChar && !isEscape)
                {
                    currentPos++;
                    count++;
                    if (count == charCount)
                    {
                        State = state;
                        if (isString)
                        {
                            return (int)PythonLexerToken.String_Literal;
                        }
                        else
                        {
                            return (int)PythonLexerToken.Byte_Literal;
                        }
                    }
                }
                else
                {
                    currentPos++;
                    count = 0;
                }

                isEscape = c == '\\' && !isEscape;
            }

            // The line ended first, so the literal stays open and the next line starts in
            // StateString.
            State = StateString;

            if (isString)
            {
                return (int)PythonLexerToken.String_Literal;
            }
            else
            {
                return (int)PythonLexerToken.Byte_Literal;
            }
        }

        /// <summary>
        /// Every whitespace run gives Whitespace_Literal, which GetLexerStyle handles in its
        /// default branch.
        /// </summary>
        protected virtual int LexWhitespace()
        {
            LexSpace();
            return (int)PythonLexerToken.Whitespace_Literal;
        }

        protected virtual int LexIdentifier()
        {
            LexIdent();
            // A prefix counts only when the quote follows the word directly; f "x" lexes as an
            // identifier and then a string.
            if (currentPos < source.Length)
            {
                if (source[currentPos] == '"' || source[currentPos] == '\'')
                {
                    // Example: in rb"x" the lower-cased rb is in prefixesByte, so isString becomes
                    // false and LexString returns Byte_Literal covering all five characters.
                    if (prefixesStr.IndexOf(TokenString.ToLower()) >= 0)
                    {
                        isString = true;
                        return LexString();
                    }
                    else
                    if (prefixesByte.IndexOf(TokenString.ToLower()) >= 0)
                    {
                        isString = false;
                        return LexString();
                    }
                }
            }

            // Case-sensitive lookup: a miss returns null, so the word is a plain identifier, as is
            // fr with no quote after it.
            var obj = reswords[TokenString];

            if (obj == null)
            {
                return (int)PythonLexerToken.Identifier_Literal;
            }

            return (int)obj;
        }

        protected override bool IsIdentChar(char ch)
        {
            // Characters in the xid sets count as identifier characters in addition to the base
            // ones, so LexIdent continues through the ranges added in InitXidStart and
            // InitXidContinue.
            return base.IsIdentChar(ch) || IsXidFirstChar(ch) || IsXidContinueChar(ch);
        }

        protected virtual bool IsXidContinueChar(char ch)
        {
            return xidContinue.ContainsKey(ch);
        }

        protected virtual bool IsXidFirstChar(char ch)
        {
            return xidStart.ContainsKey(ch);
        }

        protected override void InitLanguage()
        {
            Scheme.FileType = "Python";
        }

        protected virtual void InitXid()
        {
            InitXidStart();
            InitXidContinue();
        }

        protected virtual void AddXidStart(char start, char end)
        {
            for (char ch = start; ch <= end; ch++)
            {
                if (!xidStart.ContainsKey(ch))
                    xidStart.Add(ch, ch);
            }
        }

        protected virtual void AddXidContinue(char start, char end)
        {
            for (char ch = start; ch <= end; ch++)
            {
                if (!xidContinue.ContainsKey(ch))
                    xidContinue.Add(ch, ch);
            }
        }

        protected virtual void InitXidStart()
        {
            // Both sets receive the same ranges, so IsXidFirstChar and IsXidContinueChar agree on
            // every character.
            AddXidStart('\u00C0', '\u024E');
            AddXidStart('\u00DF', '\u02AF');
        }

        protected virtual void InitXidContinue()
        {
            AddXidContinue('\u00C0', '\u024E');
            AddXidContinue('\u00DF', '\u02AF');
        }

        /// <summary>
        /// The tables must be filled before the registrations, because xidStart.Keys is copied into
        /// an array when it is registered; characters added to xidStart later would not start
        /// identifiers.
        /// </summary>
        protected override void InitLexer()
        {
            base.InitLexer();

            InitReswords();
            InitPrefixes();

            InitXid();

            lexWhitespaceProc = new LexerProc(LexWhitespace);
            lexSymbolProc = new LexerProc(LexSymbol);
            lexIdentifierProc = new LexerProc(LexIdentifier);
            lexNumberProc = new LexerProc(LexNumber);
            lexStringProc = new LexerProc(() => { isString = true; return LexString(); });
            lexStringEndProc = new LexerProc(LexStringEnd);
            lexCommentProc = new LexerProc(LexComment);

            RegisterLexerProc(StateNormal, lexWhitespaceProc);
            // The + and - characters go to LexSymbol through both this range and the explicit
            // registration below, so -5 lexes as Minus followed by Integer_Literal.
            RegisterLexerProc(StateNormal, '!', '\u00ff', lexSymbolProc);
            RegisterLexerProc(StateNormal, 'a', 'z', lexIdentifierProc);
            RegisterLexerProc(StateNormal, 'A', 'Z', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '_', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '\u00C0', '\u024E', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '\u00DF', '\u02AF', lexIdentifierProc);
            // Registers the same characters that the two ranges above already cover.
            RegisterLexerProc(StateNormal, xidStart.Keys.ToArray(), lexIdentifierProc);
            RegisterLexerProc(StateNormal, '0', '9', lexNumberProc);
            RegisterLexerProc(StateNormal, new char[] { '+', '-' }, lexSymbolProc);
            RegisterLexerProc(StateNormal, new char[] { '"', '\'' }, lexStringProc);
            RegisterLexerProc(StateNormal, '#', lexCommentProc);

            // The only procedure registered for StateString, so LexStringEnd handles all text in
            // that state.
            RegisterLexerProc(StateString, lexStringEndProc);
        }

        /// <summary>
        /// Depends on And through Yield being contiguous in PythonLexerToken.
        /// </summary>
        protected virtual bool IsKeywordToken(int token)
        {
            return token >= (int)PythonLexerToken.And &&
                token <= (int)PythonLexerToken.Yield;
        }

        /// <summary>
        /// Range checks run before the switch. Example: Op_ne (73) falls in 36..85 and gets 5
        /// before the switch is reached, while Whitespace_Literal (95) reaches the default branch
        /// and gets 6.
        /// </summary>
        protected override int GetLexerStyle(int token)
        {
            if (IsKeywordToken(token))
                return 2;
            if (token >= (int)PythonLexerToken.Open_brace &&
                token <= (int)PythonLexerToken.Op_or_assign)
                return 5;

            switch (token)
            {
                case (int)PythonLexerToken.Integer_Literal:
                case (int)PythonLexerToken.Float_Literal:
                case (int)PythonLexerToken.Double_Literal:
                case (int)PythonLexerToken.Imag_Literal:
                    return 1;

                case (int)PythonLexerToken.Character_Literal:
                case (int)PythonLexerToken.String_Literal:
                    return 7;

                case (int)PythonLexerToken.Byte_Literal:
                    return LexTokenByte;

                case (int)PythonLexerToken.Identifier_Literal:
                    return 0;

                case (int)PythonLexerToken.Comment_Literal:
                    return 3;
                default:
                    return 6;
            }
        }

        /// <summary>
        /// Counts the opening quote, which is already consumed, plus up to two more of the same
        /// quote, and returns 1 or 3. Two quotes in a row form an empty literal, so the position is
        /// rewound and the second quote closes it. Examples: """doc returns 3 with currentPos after
        /// the third quote, "" returns 1 with currentPos on the second quote, and "x returns 1
        /// without moving.
        /// </summary>
        private int SkipCharNumber(char startChar)
        {
            int sSourceLen = source.Length;
            int number = 1;
            int posStart = currentPos;
            while (currentPos < sSourceLen && source[currentPos] == startChar)
            {
                number++;
                currentPos++;
                if (number == 3) break;
            }

            if (number == 2)
            {
                number = 1;
                currentPos = posStart;
            }

            return number;
        }
    }
}
