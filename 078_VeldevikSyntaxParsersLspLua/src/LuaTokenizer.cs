/*
 * Splits Lua source into tokens one line at a time. InitLexer registers a procedure for each
 * character range in each lexer state. Each procedure advances currentPos through source and
 * returns a LuaLexerToken value. GetLexerStyle then maps those values to colour styles using
 * contiguous ranges of the enum, so the order of the enum members matters. Only block comments and
 * double-quoted strings that are still open at the end of a line change State, which makes the
 * next line resume in LexCommentEnd or LexStringEnd. Every other token finishes on its own line.
 * Each lexed identifier is looked up in reswords to tell keywords apart.
 */
using Veldevik.Syntax.Lexer;
using System.Collections;

namespace Veldevik.Syntax.Parsers.Lsp.Lua
{
    internal class LuaTokenizer : SyntaxParser
    {
        /// <summary>
        /// Hash of keywords.
        /// </summary>
        protected Hashtable reswords;

        /// <summary>
        /// Lexer procedure for symbols.
        /// </summary>
        protected LexerProc lexSymbolProc;

        // Lexer procedure for whitespace.
        protected LexerProc lexWhitespaceProc;

        // Lexer procedure for identifier.
        protected LexerProc lexIdentifierProc;

        // Lexer procedure for numbers.
        protected LexerProc lexNumberProc;

        // Lexer procedure for strings.
        protected LexerProc lexStringProc;

        // Lexer procedure for end of strings.
        protected LexerProc lexStringEndProc;

        // Lexer procedure for comments.
        protected LexerProc lexCommentProc;

        // Lexer procedure for end of comments.
        protected LexerProc lexCommentEndProc;

        const int LexTokenByte = 10;

        /*
         * States which lexer can exist in when it stops in the middle of line.
         * The lexer analyzes one line at a time and records what it was in when line ended.
         * When the analysis of the next line starts it knows where to get off.
         * The usual states are: normal, inString and inComment.
         * The processing procedures are changed depending on the state (just like the table is changed when we
         * go into string and others).
         * These constants basically serve as table index.
         */
        const int StateNormal = 0;   // Lexer is in normal state.
        const int StateString = 1;   // Lexer is in the middle of string.
        const int StateComment = 2;  // Lexer is in the middle of comment.

        /// <summary>
        /// Initializes a new instance of the <see cref="LuaTokenizer"/> class.
        /// </summary>
        public LuaTokenizer()
        {
        }

        /// <inheritdoc />
        public override bool CaseSensitive => true;

        /// <inheritdoc />
        protected override void InitStyles()
        {
            // Only the default styles are set up; the mapping from tokens to those styles is done
            // in GetLexerStyle.
            InitDefaultStyles();
        }

        /// <summary>
        /// Fills the hash table with keywords and predefined identifiers.
        /// </summary>
        protected virtual void InitReswords()
        {
            // The default Hashtable compares string keys exactly, so lookups are case-sensitive,
            // matching CaseSensitive; "End" is an identifier while "end" is a keyword. Add throws
            // on a duplicate key, and every value must lie in the And..While range for
            // IsKeywordToken to style it as a keyword.
            reswords = new Hashtable();

            // Keywords
            reswords.Add("and", LuaLexerToken.And);
            reswords.Add("break", LuaLexerToken.Break);
            reswords.Add("do", LuaLexerToken.Do);
            reswords.Add("else", LuaLexerToken.Else);
            reswords.Add("elseif", LuaLexerToken.ElseIf);
            reswords.Add("end", LuaLexerToken.End);
            reswords.Add("false", LuaLexerToken.False);
            reswords.Add("for", LuaLexerToken.For);
            reswords.Add("function", LuaLexerToken.Function);
            reswords.Add("if", LuaLexerToken.If);
            reswords.Add("in", LuaLexerToken.In);
            reswords.Add("local", LuaLexerToken.Local);
            reswords.Add("nil", LuaLexerToken.Nil);
            reswords.Add("not", LuaLexerToken.Not);
            reswords.Add("or", LuaLexerToken.Or);
            reswords.Add("repeat", LuaLexerToken.Repeat);
            reswords.Add("return", LuaLexerToken.Return);
            reswords.Add("then", LuaLexerToken.Then);
            reswords.Add("true", LuaLexerToken.True);
            reswords.Add("until", LuaLexerToken.Until);
            reswords.Add("while", LuaLexerToken.While);
        }

        /// <summary>
        /// Lexes Lua symbol.
        /// </summary>
        /// <returns>Token identifier.</returns>
        protected virtual int LexSymbol()
        {
            // This default is returned for any character without a case below, such as '#' or '&',
            // and it maps to whitespace style. Because the character is consumed unconditionally
            // on the next lines, every call advances by at least one character.
            LuaLexerToken token = LuaLexerToken.Whitespace_Literal;
            var ch = source[currentPos];
            currentPos++;

            switch (ch)
            {
                case '{':
                    token = LuaLexerToken.Open_brace;
                    break;
                case '}':
                    token = LuaLexerToken.Close_brace;
                    break;
                case '[':
                    token = LuaLexerToken.Open_bracket;
                    break;
                case ']':
                    token = LuaLexerToken.Close_bracket;
                    break;
                case '(':
                    token = LuaLexerToken.Open_parens;
                    break;
                case ')':
                    token = LuaLexerToken.Close_parens;
                    break;
                case '.':
                    // The bounds check guarantees that both currentPos and currentPos + 1 are
                    // valid indexes. Only three dots make an Ellipsis; ".." comes out as two Dot
                    // tokens.
                    if (currentPos < source.Length-1 && source[currentPos] == '.' && source[currentPos + 1] == '.')
                    {
                        currentPos += 2;
                        token = LuaLexerToken.Ellipsis;
                    } else {
                        token = LuaLexerToken.Dot;
                    }
                    break;
                case ',':
                    token = LuaLexerToken.Comma;
                    break;
                case ':':
                    token = LuaLexerToken.Colon;
                    break;
                case ';':
                    token = LuaLexerToken.Semicolon;
                    break;
                case '~':
                    // CurChar is read after currentPos has already moved past '~', so it looks at
                    // the next character; "~=" consumes both characters as Op_ne.
                    if (CurChar() == '=') {
                        currentPos++;
                        token = LuaLexerToken.Op_ne;
                    } else {
                        token = LuaLexerToken.Tilde;
                    }
                    break;
                // ?
                case '?':
                    token = LuaLexerToken.Interr;
                    break;
                // \ :\ at the end is line continuation otherwise it is op symbol
                case '\\':
                    // The backslash is a line continuation only when nothing but trailing
                    // whitespace follows it. For "a \  ", the trimmed length is 3, and currentPos
                    // after the backslash at index 2 is 3, so the token is LineContinuation;
                    // anywhere earlier it is IntDiv.
                    if (currentPos >= source.TrimEnd().Length)
                    {
                        token = LuaLexerToken.LineContinuation;
                    } else {
                        token = LuaLexerToken.IntDiv;
                    }
                    break;
                // + symbol
                case '+':
                    token = LuaLexerToken.Plus;
                    break;
                // - symbol
                case '-':
                    token = LuaLexerToken.Minus;
                    break;
                // relational symbols
                // <, <=
                case '<':
                    // The same one-character lookahead is used for '<', '>' and '=': a following
                    // '=' is consumed as well, so "<=" is one Op_le token and "< =" is Op_lt
                    // followed by Assign.
                    var lessSymbol = CurChar();
                    if (lessSymbol == '=')
                    {
                        currentPos++;
                        token = LuaLexerToken.Op_le;
                    }
                    else
                    {
                        token = LuaLexerToken.Op_lt;
                    }
                    break;
                // >, >=
                case '>':
                    var bigSymbol = CurChar();
                    if (bigSymbol == '=')
                    {
                        currentPos++;
                        token = LuaLexerToken.Op_ge;
                    }
                    else
                    {
                        token = LuaLexerToken.Op_gt;
                    }
                    break;
                // assignment symbols
                // = or ==
                case '=':
                    var eqSymbol = CurChar();
                    if (eqSymbol == '=')
                    {
                        currentPos++;
                        token = LuaLexerToken.Op_eq;
                    }
                    else
                    {
                        token = LuaLexerToken.Assign;
                    }
                    break;
                // * symbol
                case '*':
                    token = LuaLexerToken.Star;
                    break;
                // / symbol
                case '/':
                    token = LuaLexerToken.Div;
                    break;
                // % symbol
                case '%':
                    token = LuaLexerToken.Percent;
                    break;
                // ^ symbol
                case '^':
                    token = LuaLexerToken.Carret;
                    break;
                // & symbol
                case '&':
                    break;
                // ' symbol
                case '\'':
                    break;
                // 0-9 symbol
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
                    break;
                // | symbol
                case '|':
                    break;
            }

            return (int)token;
        }

        /// <summary>
        /// Lexes a hex number.
        /// </summary>
        protected virtual int LexHexNumber()
        {
            // Entered with currentPos just past the 'x'. It consumes hex digits and underscores,
            // and always returns Integer_Literal, even for a bare "0x". For "0x1F)", it stops at
            // ')'.
            var end = source.Length;

            while (currentPos < end)
            {
                var ch = source[currentPos];
                if (!((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F')
                    || ch == '_'))
                {
                    break;
                }

                currentPos++;
            }

            return (int)LuaLexerToken.Integer_Literal;
        }

        /// <inheritdoc />
        protected override void LexNum()
        {
            // The first character is passed over without being checked, so callers must place
            // currentPos on a character that belongs to the number. After that, only decimal
            // digits and underscores are taken.
            currentPos++; // Pass first digit or dot.

            var end = source.Length;

            while (currentPos < end)
            {
                var ch = source[currentPos];
                if (!((ch >= '0' && ch <= '9') || ch == '_'))
                {
                    break;
                }

                currentPos++;
            }
        }

        /// <summary>
        /// Lexes numeric constant.
        /// </summary>
        /// <returns></returns>
        protected virtual int LexNumber()
        {
            // The hex prefix is checked first, then the integer part, an optional fraction and an
            // optional exponent. Each later part is consumed only when a digit follows its marker,
            // so that a bare '.' or 'e' is left for the next token.
            char ch = source[currentPos];

            int end = source.Length, pos;
            int token = (int)LuaLexerToken.Integer_Literal;
            
            // A sign counts as part of the number only when a digit follows it; otherwise the
            // character is lexed as a symbol instead.
            if (ch == '+' || ch == '-')
            {
                pos = currentPos + 1;
                if (pos >= end || source[pos] < '0' || source[pos] > '9')
                {
                    return LexSymbol();
                }
            }

            if (ch == '0')
            {
                pos = currentPos + 1;
                if (pos < end)
                {
                    // "0x" and "0X" switch to hex lexing, which returns Integer_Literal straight
                    // away, so hex numbers never get a fraction or an exponent.
                    if (source[pos] == 'x' || source[pos] == 'X')
                    {
                        currentPos = pos + 1;
                        return LexHexNumber();
                    }
                }
            }

            LexNum(); // Lex integer part.

            if (currentPos < end)
            {
                ch = source[currentPos];
                // A dot starts a fraction only if a digit follows it. "1.5" becomes Float_Literal,
                // while in "1..2" only "1" is taken, as Integer_Literal, leaving the dots for
                // LexSymbol.
                if (ch == '.' && currentPos < end - 1) // A float detected.
                {
                    ch = source[currentPos + 1];
                    if (ch >= '0' && ch <= '9')
                    {
                        currentPos++;
                        LexNum(); // Lex fraction part.
                        token = (int)LuaLexerToken.Float_Literal;
                    }
                }
            }

            if (currentPos < end)
            {
                ch = source[currentPos];
                // An exponent may have one sign, but it needs at least one digit. "1.5e-3" is
                // traced as: integer part "1", fraction "5", then pos skips '-', finds '3', and
                // the whole text becomes Double_Literal. In "2e" or "2e+", the 'e' is left
                // unconsumed and the token stays Integer_Literal.
                if (ch == 'E' || ch == 'e') // Scientific notation detected.
                {
                    pos = currentPos + 1;

                    if (pos < end)
                    {
                        ch = source[pos];
                        if (ch == '+' || ch == '-')
                            pos++;
                    }

                    if (pos < end)
                    {
                        ch = source[pos];
                        if (ch >= '0' && ch <= '9')
                        {
                            currentPos = pos;
                            LexNum();

                            token = (int)LuaLexerToken.Double_Literal;
                        }
                    }
                }
            }

            return token;
        }

        /// <summary>
        /// Lexes comment.
        /// </summary>
        /// <returns></returns>
        protected virtual int LexComment()
        {
            // Entered with currentPos on a '-'. The first step moves past it to see whether a
            // second '-' makes this a comment.
            int pos, end;

            currentPos++;
            end = source.Length;

            // '-' '-'
            if (currentPos < end)
            {
                var ch = source[currentPos];
                //comment start
                if (ch == '-')
                {
                    // currentPos is on the second '-', so pos - 1 and pos are the two characters
                    // right after "--". Both must be '[' for a block comment to start.
                    pos = currentPos + 2;
                    // '[' '['
                    if (pos < end && source[pos - 1] == '[' && source[pos] == '[')
                    {
                        currentPos = pos + 1;
                        // A block comment is scanned by the same procedure that resumes a comment
                        // on later lines.
                        return LexCommentEnd();
                    }
                    else
                    {
                        //line comment (just get to the end of the line)
                        currentPos = end;
                        // A line comment takes the rest of the line and leaves State unchanged, so
                        // the next line starts in the normal state.
                        return (int)LuaLexerToken.Comment_Literal;
                    }
                }
            }

            // The position is stepped back so that LexSymbol reads the same '-' again and returns
            // Minus.
            currentPos--;
            return LexSymbol();
        }

        /// <summary>
        /// Lexes the end of comment.
        /// </summary>
        protected virtual int LexCommentEnd()
        {
            // Used both for a block comment begun on this line and, as the StateComment procedure,
            // for lines that begin inside one. The comment ends after "--]]", and State returns to
            // normal so the rest of the line is lexed as code.
            var end = source.Length;
            while (currentPos < end)
            {
                var ch = source[currentPos];
                if (ch == '-') // Can be start of the comment end.
                {
                    // The position steps past the '-' before checking the next three characters,
                    // so each '-' is tried in turn. In "---]]", the check fails at the first '-'
                    // and succeeds at the second.
                    currentPos++;

                    // '-' '-' ']' ']'
                    if (currentPos + 2 < end && source[currentPos] == '-' && source[currentPos + 1] == ']' && source[currentPos + 2] == ']')
                    {
                        this.State = StateNormal;
                        currentPos += 3;
                        return (int)LuaLexerToken.Comment_Literal;
                    }
                }
                else
                {
                    currentPos++;
                }
            }

            // Reached end of source and so
            // the line ends in the middle of a comment.
            this.State = StateComment;
            // With no closing "--]]" on this line, State stays as StateComment, so the next line
            // is handed to this method again.
            return (int)LuaLexerToken.Comment_Literal;
        }

        /// <summary>
        /// A backslash escapes the quote that follows it, and a pair of backslashes cancels out. In
        /// 'a\'b' the inner quote does not close the string, but in 'a\\' the last quote does.
        /// State is never changed here, so an unclosed single-quoted string simply ends at the end
        /// of the line.
        /// </summary>
        protected virtual int LexString(char startChar)
        {
            int end = source.Length;
            bool isBackSlashFound = false;

            while (currentPos < end)
            {
                var ch = source[currentPos];
                if (ch == startChar && !isBackSlashFound)
                {
                    currentPos++;
                    break;
                }
                if (ch == '\\')
                {
                    isBackSlashFound = !isBackSlashFound;
                }
                else
                {
                    isBackSlashFound = false;
                }
                currentPos++; // Add symbol to string.
            }
            // Single-quoted text is reported as Character_Literal and all other text as
            // String_Literal; GetLexerStyle gives both the string style.
            return startChar == '\'' ? (int)LuaLexerToken.Character_Literal : (int)LuaLexerToken.String_Literal;
        }
        
        /// <summary>
        /// Lexes string constant.
        /// </summary>
        /// <returns></returns>
        protected virtual int LexString()
        {
	        // The opening quote is consumed here, so both paths start scanning at the first
	        // character inside the string.
	        var c = source[currentPos];
	        currentPos++;

            if (c == '"')
            {
                // Double-quoted strings go to LexStringEnd, which is the path that can carry a
                // string over to the next line.
                return this.LexStringEnd();
            }

            // lex until the next unescaped matching quote
            return this.LexString(c);
        }

        /// <summary>
        /// Lexes the end of string.
        /// </summary>
        /// <returns></returns>
        protected virtual int LexStringEnd()
        {
            // State 0 is StateNormal, so a closing quote found here always returns the lexer to
            // the normal state. This covers both a string started on this line and one resumed as
            // the StateString procedure.
            return LexStringEnd(0);
        }

        /// <summary>
        /// Lexes the end of string.
        /// </summary>
        /// <returns></returns>
        protected virtual int LexStringEnd(int state)
        {
            int end = source.Length;

            while (currentPos < end)
            {
                var ch = source[currentPos];

                // a doubled quote continues the string, a single one closes it
                if (ch == '\\')
                {
                    // A backslash escapes the character that follows it.
                    currentPos++;
                    if (currentPos < end)
                        currentPos++;
                }
                else if (ch == '"')
                {
                    // A doubled quote stays inside the string, so "say ""hi""" is one literal. A
                    // backslash escapes the next character on this path.
                    currentPos++;
                    if (currentPos < end && source[currentPos] == '"')
                    {
                        currentPos++;
                    }
                    else
                    {
                        this.State = state;
                        return (int)LuaLexerToken.String_Literal; // End of string.
                    }
                }
                else
                {
                    currentPos++; // Add symbol to string.
                }
            }

            // Reached end of source and so
            // the line ends in the middle of a string.
            this.State = StateString;
            // The string is still open when the line ends, so StateString makes the next line
            // begin in LexStringEnd.
            return (int)LuaLexerToken.String_Literal;
        }

        /// <summary>
        /// Lexes whitespace.
        /// </summary>
        /// <returns></returns>
        protected virtual int LexWhitespace()
        {
            // LexSpace consumes the run of whitespace; all of it becomes a single token.
            LexSpace();
            return (int)LuaLexerToken.Whitespace_Literal;
        }

        /// <summary>
        /// Lexes an identifier.
        /// </summary>
        /// <returns></returns>
        protected virtual int LexIdentifier()
        {
            // Lex fixed part of identifier.
            LexIdent();

            // Hash table of keywords.
            var ft = reswords[this.TokenString];
            // The Hashtable indexer returns null for a missing key, so any word that is not in
            // reswords, such as "locals", is an identifier.
            if (ft == null)
            {
                return (int)LuaLexerToken.Identifier_Literal;
            }

            // The stored keyword value is returned as its int token number, for example
            // LuaLexerToken.Local for "local".
            return (int)ft;
        }

        /// <inheritdoc />
        protected override bool IsIdentChar(char ch)
        {
            return base.IsIdentChar(ch);
        }

        /// <inheritdoc />
        protected override void InitLanguage()
        {
            ((Lexer.Lexer)this).Scheme.FileType = "Lua";
        }
        
        /// <inheritdoc />
        protected override void InitLexer()
        {
            // reswords must be filled before lexing starts, because LexIdentifier looks up every
            // identifier in it.
            base.InitLexer();

            InitReswords();

            // Create lexer procedures for different tokens.
            lexWhitespaceProc = LexWhitespace;
            lexSymbolProc = LexSymbol;
            lexIdentifierProc = LexIdentifier;
            lexNumberProc = LexNumber;
            lexStringProc = LexString;
            lexStringEndProc = LexStringEnd;
            lexCommentProc = LexComment;
            lexCommentEndProc = LexCommentEnd;

            // Register lexer procedures.
            this.RegisterLexerProc(StateNormal, lexWhitespaceProc);
            // The broad '!'..'\xff' symbol range is registered first. The narrower letter,
            // underscore, digit, quote and '-' registrations come after it, in the same state.
            this.RegisterLexerProc(StateNormal, '!', '\xff', lexSymbolProc);
            this.RegisterLexerProc(StateNormal, 'a', 'z', lexIdentifierProc);
            this.RegisterLexerProc(StateNormal, 'A', 'Z', lexIdentifierProc);
            this.RegisterLexerProc(StateNormal, '_', lexIdentifierProc);
            this.RegisterLexerProc(StateNormal, '0', '9', lexNumberProc);
            this.RegisterLexerProc(StateNormal, new[] { '+', '-' }, lexSymbolProc);
            this.RegisterLexerProc(StateNormal, new[] { '"', '\'' }, lexStringProc);
            // '-' was registered for symbols on the line above, and is registered again here for
            // LexComment. LexComment falls back to LexSymbol when no second '-' follows.
            this.RegisterLexerProc(StateNormal, '-', lexCommentProc);

            // One procedure is registered for each whole continuation state, so a line that starts
            // inside a string or comment always resumes in LexStringEnd or LexCommentEnd.
            this.RegisterLexerProc(StateString, lexStringEndProc);
            this.RegisterLexerProc(StateComment, lexCommentEndProc);
        }

        protected virtual bool IsKeywordToken(int token)
        {
            // This depends on And being the first keyword in the enum and While the last; a
            // keyword added outside that span would not be styled as one.
            return token >= (int)LuaLexerToken.And && token <= (int)LuaLexerToken.While;
        }

        /// <summary>
        /// Map LuaParser token to lexer style.
        /// </summary>
        /// <param name="token">Token that needs to be mapped to lexer style.</param>
        /// <returns></returns>
        protected override int GetLexerStyle(int token)
        {
            // Keywords
            if (IsKeywordToken(token))
            {
                return (int)SyntaxTextStyleID.Keyword;
            }

            // Symbols
            if (token >= (int)LuaLexerToken.Open_brace && token <= (int)LuaLexerToken.Op_ne)
            {
                // This covers every member declared from Open_brace through Op_ne, including
                // Ellipsis and LineContinuation, so a new symbol must be declared inside this
                // span.
                return (int)SyntaxTextStyleID.Symbol;
            }

            // Numbers
            if (token >= (int)LuaLexerToken.Integer_Literal && token <= (int)LuaLexerToken.Double_Literal)
            {
                // The range Integer_Literal..Double_Literal depends on the three number members
                // staying next to each other in the enum.
                return (int)SyntaxTextStyleID.Number;
            }

            // String
            if (token == (int)LuaLexerToken.Character_Literal ||
                token == (int)LuaLexerToken.String_Literal)
            {
                return (int)SyntaxTextStyleID.String;
            }

            // Identifier
            if (token == (int)LuaLexerToken.Identifier_Literal)
            {
                return (int)SyntaxTextStyleID.Idents;
            }

            // Comment
            if (token == (int)LuaLexerToken.Comment_Literal)
            {
                return (int)SyntaxTextStyleID.Comment;
            }

            // Whitespace_Literal, and the default token LexSymbol returns for unmatched
            // characters, both end up here.
            return (int)SyntaxTextStyleID.Whitespace;
        }

        /// <summary>
        /// Counts a run of startChar as if one such character has already been consumed, and stops
        /// at three. The result is only ever 1 or 3. For example, with one more quote ahead it
        /// counts 2, then rewinds and returns 1; with two more it returns 3 and leaves currentPos
        /// past them.
        /// </summary>
        int SkipCharNumber(char startChar)
        {
            int end = source.Length, count = 1, pos0 = currentPos;
            while (currentPos < end && source[currentPos] == startChar)
            {
                count++;
                currentPos++;
                if (count == 3)
                    break;
            }

            // A run of exactly two is not consumed: the position is put back and the count
            // reported as 1.
            if (count == 2)
            {
                count = 1;
                currentPos = pos0;
            }

            return count;
        }
    }

    /// <summary>
    /// Represents Lua enumeration of tokens.
    /// </summary>
    public enum LuaLexerToken
    {
        /// <summary>
        /// The members use implicit values starting at 0, and IsKeywordToken and GetLexerStyle
        /// depend on their declaration order. Inserting a member into the middle of a group shifts
        /// the ranges they test.
        /// </summary>
        And, /* keyword */
        Break, /* keyword */
        Do, /* keyword */
        Else, /* keyword */
        ElseIf, /* keyword */
        End, /* keyword */
        False, /* keyword */
        For, /* keyword */
        Function, /* keyword */
        If, /* keyword */
        In, /* keyword */
        Local, /* keyword */
        Nil, /* keyword */
        Not, /* keyword */
        Or, /* keyword */
        Repeat, /* keyword */
        Return, /* keyword */
        Then, /* keyword */
        True, /* keyword */
        Until, /* keyword */
        While, /* keyword */

        Open_brace, /* symbol */
        Close_brace, /* symbol */
        Open_bracket, /* symbol */
        Close_bracket, /* symbol */
        Open_parens, /* symbol */
        Close_parens, /* symbol */
        Ellipsis, /* symbol */
        Dot, /* symbol */
        Comma, /* symbol */
        Colon, /* symbol */
        Semicolon, /* symbol */
        Tilde, /* symbol */
        Plus, /* symbol */
        Minus, /* symbol */
        Assign, /* symbol */
        Op_lt, /* symbol */
        Op_gt, /* symbol */
        Star, /* symbol */
        Percent, /* symbol */
        Div, /* symbol */
        Carret, /* symbol */
        IntDiv, /* symbol */
        Interr, /* symbol */
        LineContinuation, /* symbol */
        Op_le, /* symbol */
        Op_ge, /* symbol */
        Op_eq, /* symbol */
        Op_ne, /* symbol */

        /// <summary>
        /// These three must stay contiguous for the number range in GetLexerStyle.
        /// </summary>
        Integer_Literal, /* number */
        Float_Literal, /* number */
        Double_Literal, /* number */

        Character_Literal, /* string */
        String_Literal, /* string */

        Identifier_Literal, /* identifier */

        Comment_Literal, /* comment */

        /// <summary>
        /// Last member; it is also the default token of LexSymbol.
        /// </summary>
        Whitespace_Literal /* whitespace */
    }
}
