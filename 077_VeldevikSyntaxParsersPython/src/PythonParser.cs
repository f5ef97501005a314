/*
 * Turns Python source into coloured tokens, a syntax tree and a semantic model, and answers editor
 * queries from them. InitLexer registers lexer procedures per state and first character, and
 * lexing runs one line at a time; the StateString state carries an open triple-quoted string over
 * to the next line. ReparseText calls ParseSyntax, whose recursive-descent methods advance through
 * MoveNext and attach nodes to SyntaxTree.Current, so every Push is matched by a Pop in a finally
 * block. The speculative Try... methods bracket their work with SaveState and RestoreState.
 * ParseSemantic then builds the model and classifier, which code completion, quick info, parameter
 * hints, go-to-declaration and find-references query through the completion repository.
 */
using Veldevik.Common;
using Veldevik.Common.Python;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Python.CodeCompletion;
using Veldevik.Syntax.Parsers.Python.SemanticModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Veldevik.Syntax.Parsers.Python
{
    /// <summary>
    /// Can parse files with Python code.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(PythonParser), "Images.PythonParser.Icon.bmp")]
    [DesignerCategory("Code")]
    public class PythonParser : SyntaxParser
    {
        /// <summary>
        /// List of all keywords in Python. This is the HashTable that will be passed to the 
        /// Lexer because it is responsible for the reserved words. 
        /// </summary>
        protected Hashtable reswords;

        /// <summary>
        /// List of available string prefixes.
        /// </summary>
        protected IList<string> prefixesStr;

        /// <summary>
        /// List of available bytes prefixes.
        /// </summary>
        protected IList<string> prefixesByte;

        /// <summary>
        /// This information is used by the lexer to recognize language symbolic. 
        /// </summary>
        protected Lexer.LexerProc lexSymbolProc;

        /// <summary>
        /// The lexer to proceed whitespaces.
        /// </summary>
        protected Lexer.LexerProc lexWhitespaceProc;

        /// <summary>
        /// The lexer to proceed identifiers.
        /// </summary>
        protected Lexer.LexerProc lexIdentifierProc;

        /// <summary>
        /// The lexer to proceed numbers.
        /// </summary>
        protected Lexer.LexerProc lexNumberProc;

        /// <summary>
        /// The lexer to proceed text strings.
        /// </summary>
        protected Lexer.LexerProc lexStringProc;

        /// <summary>
        /// The lexer to proceed text strings inside text strings.
        /// </summary>
        protected Lexer.LexerProc lexStringEndProc;

        /// <summary>
        /// The lexer to proceed comments.
        /// </summary>
        protected Lexer.LexerProc lexCommentProc;

        /// <summary>
        /// The line index of the previous token.
        /// </summary>
        protected Point prevPosition;

        /// <summary>
        /// Style index that GetLexerStyle returns for Byte_Literal tokens, in place of a
        /// SyntaxTextStyleID value.
        /// </summary>
        private const int LexTokenByte = 10;

        /// <summary>
        /// Lexer state for ordinary code. Every lexer procedure except the string continuation is
        /// registered under it in InitLexer, and LexStringEnd() restores it when a triple-quoted
        /// string closes.
        /// </summary>
        private const int StateNormal = 0;

        /// <summary>
        /// Lexer state meaning a triple-quoted string is still open at the end of a line.
        /// LexStringEnd sets it when the line runs out before the closing quotes, InitLexer
        /// registers only LexStringEnd for it, and MoveNext reads it to keep gathering the string's
        /// lines into one doc comment.
        /// </summary>
        private const int StateString = 1;

        /// <summary>
        /// Highest token value that GetLexerStyle still styles as a symbol: token values from
        /// Open_brace up to and including this one get the Symbol style.
        /// </summary>
        private const int LastSymbolToken = 85;

        /// <summary>
        /// Semantic model rebuilt by ParseSemantic from this parser and queried by completion and
        /// reference lookups. FinishParsing replaces it with the instance another parser built.
        /// </summary>
        private IPythonSemanticModel model;

        /// <summary>
        /// Classifier that LexIdentifier consults to decide whether an identifier is reported as a
        /// plain identifier, a method or a type. ParseSemantic rebuilds it after the model, and
        /// FinishParsing swaps it together with the model.
        /// </summary>
        private IPythonClassifier classifier;

        /// <summary>
        /// Backing field for CodeEnvironment; AssignParser copies it to the other parser instance.
        /// </summary>
        private ICodeEnvironment codeEnvironment;

        /// <summary>
        /// Last token the parser moved off that was either meaningful or a Line_Continuation,
        /// recorded by NextToken before each advance, and -1 until the first advance. The
        /// binary-operator levels read it to tell whether a line break before the current token was
        /// bridged by a continuation.
        /// </summary>
        private int prevValidToken = -1;

        /// <summary>
        /// Extra characters allowed to start an identifier, beyond the base rules. Each key and its
        /// value are the same character, so the dictionary serves as a set, filled by AddXidStart.
        /// </summary>
        private IDictionary<char, char> xidStart = new Dictionary<char, char>();

        /// <summary>
        /// Extra characters allowed inside an identifier, filled by AddXidContinue. IsIdentChar
        /// consults this set and xidStart for every position.
        /// </summary>
        private IDictionary<char, char> xidContinue = new Dictionary<char, char>();

        /// <summary>
        /// Tokens that count as an identifier for IdentifierExpected. The classifier may report a
        /// name as Type_Literal or Method_Literal instead of Identifier_Literal, so all three are
        /// accepted. Expected names only the first entry in its error message.
        /// </summary>
        private PythonLexerToken[] identTokens = new[]
        {
            PythonLexerToken.Identifier_Literal,
            PythonLexerToken.Type_Literal,
            PythonLexerToken.Method_Literal,
        };

        /// <summary>
        /// Chooses between string and bytes token kinds in LexString(char) and LexStringEnd(int).
        /// LexIdentifier sets it when it finds a known prefix directly before a quote: true for
        /// string prefixes, false for bytes prefixes; a quote without a prefix sets it to true.
        /// </summary>
        private bool isString = true;

        /// <summary>
        /// The quote that opened the current triple-quoted string; LexStringEnd(int) closes the
        /// string at three of them.
        /// </summary>
        private char quoteChar = '"';

        /// <summary>
        /// Style indices that GetLexerStyle returns for Method_Literal and Type_Literal, in place
        /// of SyntaxTextStyleID values.
        /// </summary>
        private enum PythonLexToken
        {
            MethodName = 13,
            TypeName = 14,
        }

        /// <summary>
        /// Column at which the current string token began, or -1 when the current token is not a
        /// string. IsBlockEnd measures indentation against it instead of the token's own column, so
        /// continuation lines of a multi-line string do not end the enclosing block.
        /// </summary>
        private int stringPos = -1;

        /// <summary>
        /// Node option flags the semantic model and the classifier test.
        /// </summary>
        public static class PythonNodeOptions
        {
            /// <summary>
            /// Set on nodes that name something (identifiers, member names, declarations): the
            /// parser marks them IsStatic.
            /// </summary>
            public const SyntaxNodeOptions ReferenceFlag = SyntaxNodeOptions.IsStatic;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonParser"/> class.
        /// </summary>
        public PythonParser()
        {
            // Both objects come from virtual factory methods called in the constructor. An
            // override therefore runs before a derived class's constructor body and must not rely
            // on fields that body sets.
            model = CreateSemanticModel();
            classifier = CreateClassifier();
        }

        /// <summary>
        /// Gets or sets the code environment.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICodeEnvironment CodeEnvironment
        {
            get
            {
                return codeEnvironment;
            }

            set
            {
                codeEnvironment = value;
            }
        }

        /// <summary>
        /// Gets whether the language is case sensitive.
        /// </summary>
        public override bool CaseSensitive => true;

        /// <summary>
        /// Gets the semantic model.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IPythonSemanticModel Model
        {
            get
            {
                return model;
            }

            set
            {
                model = value;
            }
        }

        /// <summary>
        /// Gets the classifier.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IPythonClassifier Classifier
        {
            get
            {
                return classifier;
            }

            set
            {
                classifier = value;
            }
        }

        /// <inheritdoc />
        protected override void InitStyles()
        {
            // Both style entry points register the same list, because this one only delegates to
            // InitDefaultStyles.
            InitDefaultStyles();
        }

        /// <inheritdoc />
        protected override void InitDefaultStyles()
        {
            // The base styles are registered first. The bytes, method and type styles that this
            // language adds come after them.
            base.InitDefaultStyles();
            AddStyle(SyntaxParserConsts.BytesInternalName, SyntaxParserConsts.DefaultByteForeColor);
            AddStyle(SyntaxParserConsts.MethodsInternalName, SyntaxParserConsts.DefaultMethodForeColor);
            AddStyle(SyntaxParserConsts.TypesInternalName, SyntaxParserConsts.DefaultTypeForeColor);
        }

        /// <summary>
        /// Initializes the keywords used by the Lexer. This is a template method and 
        /// should be overriden by descendants.
        /// </summary>
        protected virtual void InitReswords()
        {
            // LexIdentifier looks up keys with the exact case of the identifier text. So 'True',
            // 'False' and 'None' are keywords, while 'true' or 'none' fall through to the
            // classifier. Each value is the token number that LexIdentifier casts back to int and
            // returns.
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
        /// Initializes the prefixes to be used by the Lexer.
        /// </summary>
        protected virtual void InitPrefixes()
        {
            // These are prefixes that may stand directly before a quote. LexIdentifier lowercases
            // the identifier before the lookup, so 'R', 'Rf' and 'FR' match too. Only the listed
            // prefixes join the following quote into the same token; any other identifier before a
            // quote stays a separate token.
            prefixesStr = new List<string>();

            prefixesStr.Add("r");
            prefixesStr.Add("u");
            prefixesStr.Add("f");
            prefixesStr.Add("fr");
            prefixesStr.Add("rf");

            // A bytes prefix makes LexIdentifier clear isString, so LexString(char) reports the
            // literal as Byte_Literal, which GetLexerStyle styles through LexTokenByte.
            prefixesByte = new List<string>();

            prefixesByte.Add("b");
            prefixesByte.Add("br");
            prefixesByte.Add("rb");
        }

        /// <summary>
        /// Determines token type and sets new position of pointer.
        /// </summary>
        protected virtual int LexSymbol()
        {
            // The token starts as Whitespace_Literal, so any character not matched below produces
            // a token that IsValidToken rejects and MoveNext skips.
            PythonLexerToken token = PythonLexerToken.Whitespace_Literal;
            char ch = source[currentPos];
            // The first character is consumed before the switch. Each two- or three-character
            // operator consumes its further characters itself by advancing currentPos again.
            currentPos++;
            switch (ch)
            {
                // Brackets and single punctuation characters map one to one onto tokens; the
                // parser relies on Open_parens, Open_bracket and Open_brace to choose tuple, call,
                // subscript and display forms.
                case '{':
                    token = PythonLexerToken.Open_brace;
                    break;

                case '}':
                    token = PythonLexerToken.Close_brace;
                    break;

                case '[':
                    token = PythonLexerToken.Open_bracket;
                    break;

                case ']':
                    token = PythonLexerToken.Close_bracket;
                    break;

                case '(':
                    token = PythonLexerToken.Open_parens;
                    break;

                case ')':
                    token = PythonLexerToken.Close_parens;
                    break;

                case '.':
                    // Three dots make one Ellipsis token. The bound check keeps both look-ahead
                    // reads inside the line: for '...' alone, currentPos is 1 after the first dot
                    // and the length is 3, so 1 < 2 allows reading indexes 1 and 2.
                    if (currentPos < source.Length - 1 && source[currentPos] == '.' && source[currentPos + 1] == '.')
                    {
                        currentPos = currentPos + 2;
                        token = PythonLexerToken.Ellipsis;
                    }
                    else
                        token = PythonLexerToken.Dot;
                    break;

                case ',':
                    token = PythonLexerToken.Comma;
                    break;

                case ':':
                    token = PythonLexerToken.Colon;
                    break;

                case ';':
                    token = PythonLexerToken.Semicolon;
                    break;

                case '~':
                    token = PythonLexerToken.Tilde;
                    break;

                case '`':
                    token = PythonLexerToken.Cav;
                    break;

                case '$':
                    token = PythonLexerToken.Dollar;
                    break;

                case '?':
                    token = PythonLexerToken.Interr;
                    break;

                case '\\':
                    // The decision uses the trimmed line length, so trailing spaces after the
                    // backslash are ignored when testing whether the backslash is the last visible
                    // character.
                    if (currentPos >= source.TrimEnd().Length)
                        token = PythonLexerToken.LineContinuation;
                    else
                        token = PythonLexerToken.IntDiv;
                    break;

                case '+':
                    // curChar is declared in this case and reused by later cases, which C# allows
                    // because all switch sections share one scope for local variables.
                    char curChar = CurChar();
                    if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_add_assign;
                    }
                    else
                        token = PythonLexerToken.Plus;
                    break;

                case '-':
                    curChar = CurChar();
                    if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_sub_assign;
                    }
                    else
                        token = PythonLexerToken.Minus;
                    break;

                case '<':
                    curChar = CurChar();
                    // '<' starts five tokens: '<<=' and '<<' through a second '<', '<>' as Op_ne,
                    // '<=' and plain '<'. The '=' of '<<=' is tested only after the second '<' has
                    // been consumed.
                    if (curChar == '<')
                    {
                        currentPos++;
                        if (CurChar() == '=')
                        {
                            currentPos++;
                            token = PythonLexerToken.Op_shift_left_assign;
                        }
                        else
                            token = PythonLexerToken.Op_shift_left;
                    }
                    else if (curChar == '>')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_ne;
                    }
                    else if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_le;
                    }
                    else
                        token = PythonLexerToken.Op_lt;
                    break;

                case '>':
                    // Same nesting as '<' without the '<>' form: '>=', then '>>=' or '>>', then
                    // plain '>'.
                    curChar = CurChar();
                    if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_ge;
                    }
                    else if (curChar == '>')
                    {
                        currentPos++;
                        if (CurChar() == '=')
                        {
                            currentPos++;
                            token = PythonLexerToken.Op_shift_right_assign;
                        }
                        else
                            token = PythonLexerToken.Op_shift_right;
                    }
                    else
                        token = PythonLexerToken.Op_gt;
                    break;

                case '=':
                    // '==' is a comparison; a lone '=' is the Assign token that
                    // TryParseAssignmentStatement, parameter defaults and keyword arguments look
                    // for.
                    curChar = CurChar();
                    if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_eq;
                    }
                    else
                        token = PythonLexerToken.Assign;
                    break;

                case '!':
                    // '!=' gives the same Op_ne token as '<>', so the parser treats both spellings
                    // alike; a lone '!' becomes Bang.
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_ne;
                    }
                    else
                        token = PythonLexerToken.Bang;
                    break;

                case '&':
                    curChar = CurChar();
                    if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_and_assign;
                    }
                    else
                        token = PythonLexerToken.Bitwise_and;
                    break;

                case '|':
                    curChar = CurChar();
                    if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_or_assign;
                    }
                    else
                        token = PythonLexerToken.Bitwise_or;
                    break;

                case '*':
                    curChar = CurChar();
                    // '**=' is tested inside the '**' branch, then '*=' and plain '*'. Star is
                    // also what parameter, argument, tuple-member and import parsing treat as an
                    // unpacking or wildcard marker.
                    if (curChar == '*')
                    {
                        currentPos++;
                        if (CurChar() == '=')
                        {
                            currentPos++;
                            token = PythonLexerToken.Dbl_mult_assign;
                        }
                        else
                            token = PythonLexerToken.DblStar;
                    }
                    else if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_mult_assign;
                    }
                    else
                        token = PythonLexerToken.Star;
                    break;

                case '/':
                    curChar = CurChar();
                    // '//=', '//', '/=' and '/' are tested in the same nested order as the star
                    // operators.
                    if (curChar == '/')
                    {
                        currentPos++;
                        if (CurChar() == '=')
                        {
                            currentPos++;
                            token = PythonLexerToken.Dbl_div_assign;
                        }
                        else
                            token = PythonLexerToken.DblDiv;
                    }
                    else if (curChar == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_div_assign;
                    }
                    else
                        token = PythonLexerToken.Div;
                    break;

                case '%':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_mod_assign;
                    }
                    else
                        token = PythonLexerToken.Percent;
                    break;

                case '@':
                    // '@' always yields Decorator, which ParseClassBody sends to ParseDecorator.
                    token = PythonLexerToken.Decorator;
                    break;

                case '^':
                    if (CurChar() == '=')
                    {
                        currentPos++;
                        token = PythonLexerToken.Op_xor_assign;
                    }
                    else
                        token = PythonLexerToken.Carret;
                    break;

                case '"':
                    break;

                case '#':
                    break;

                case '\'':
                    break;

                case '0':
                    break;
                case '1':
                    break;
                case '2':
                    break;
                case '3':
                    break;
                case '4':
                    break;
                case '5':
                    break;
                case '6':
                    break;
                case '7':
                    break;
                case '8':
                    break;
                case '9':
                    break;

                case '_':
                    break;
            }
            // The enum value is returned as an int because lexer procedures hand back plain token
            // numbers.
            return (int)token;
        }

        /// <summary>
        /// Parses binary numbers.
        /// </summary>
        protected virtual int LexBinNumber()
        {
            // Entered with currentPos just after the '0b' prefix. Only 0, 1 and underscores are
            // consumed, so '0b102' lexes as the integer '0b10' followed by a new token at '2';
            // '0b' with no digits still returns Integer_Literal.
            int sourceLen = source.Length;
            while (currentPos < sourceLen)
            {
                char ch = source[currentPos];
                if ((ch < '0' || ch > '1') && (ch != '_'))
                    break;
                currentPos++;
            }
            return (int)PythonLexerToken.Integer_Literal;
        }

        /// <summary>
        /// Parses octal numbers.
        /// </summary>
        protected virtual int LexOctNumber()
        {
            // Same loop as LexBinNumber with digits 0 to 7. '0o' with no digits still yields an
            // Integer_Literal that covers just the prefix.
            int sourceLen = source.Length;
            while (currentPos < sourceLen)
            {
                char ch = source[currentPos];
                if ((ch < '0' || ch > '7') && (ch != '_'))
                    break;
                currentPos++;
            }
            return (int)PythonLexerToken.Integer_Literal;
        }

        /// <summary>
        /// Parses hexadecimal numbers.
        /// </summary>
        protected virtual int LexHexNumber()
        {
            // Accepts both letter cases and underscores, so '0xFF_ff' is consumed as one integer.
            int sourceLen = source.Length;
            while (currentPos < sourceLen)
            {
                char ch = source[currentPos];
                if ((ch < '0' || ch > '9') && (ch < 'a' || ch > 'f') && (ch < 'A' || ch > 'F') && (ch != '_'))
                    break;
                currentPos++;
            }
            return (int)PythonLexerToken.Integer_Literal;
        }

        /// <inheritdoc />
        protected override void LexNum()
        {
            // The first character is skipped without a check, so callers must call this only when
            // currentPos is on a character already known to belong to the number: the first digit,
            // a sign, or the digit after '.' or the exponent. It then consumes digits and
            // underscores, e.g. all of '1_000'.
            currentPos++;
            int sourceLen = source.Length;
            while (currentPos < sourceLen)
            {
                char ch = source[currentPos];
                if ((ch < '0' || ch > '9') && (ch != '_'))
                    break;
                currentPos++;
            }
        }

        /// <summary>
        /// Determines token type and sets new position of pointer.
        /// </summary>
        protected virtual int LexNumber()
        {
            // Reads the longest numeric literal at currentPos and grades it: Integer_Literal by
            // default, Float_Literal when a fraction follows, Double_Literal when an exponent
            // follows, Imag_Literal for a trailing 'j'. Traced on '1_000.5e-3j': LexNum takes
            // '1_000'; the '.' is followed by '5', so the fraction makes it Float; 'e-3' makes it
            // Double; and 'j' makes it Imag.
            char ch = source[currentPos];
            int sourceLen = source.Length;
            int nextPos;
            int token = (int)PythonLexerToken.Integer_Literal;
            
            // A sign not followed by a digit is an operator and goes to LexSymbol. With a digit
            // after it, the sign is left for LexNum to consume as the number's first character.
            if (ch == '+' || ch == '-')
            {
                nextPos = currentPos + 1;
                if (nextPos >= sourceLen || source[nextPos] < '0' || source[nextPos] > '9')
                    return LexSymbol();
            }

            // A leading '0' followed by x, o or b in either case skips the two-character prefix
            // and hands the digits to the base-specific readers. A '0' followed by anything else
            // is read as a decimal.
            if (ch == '0')
            {
                nextPos = currentPos + 1;
                if (nextPos < sourceLen && (source[nextPos] == 'x' || source[nextPos] == 'X'))
                {
                    currentPos = nextPos + 1;
                    return LexHexNumber();
                }
                if (nextPos < sourceLen && (source[nextPos] == 'o' || source[nextPos] == 'O'))
                {
                    currentPos = nextPos + 1;
                    return LexOctNumber();
                }
                if (nextPos < sourceLen && (source[nextPos] == 'b' || source[nextPos] == 'B'))
                {
                    currentPos = nextPos + 1;
                    return LexBinNumber();
                }
            }

            LexNum();

            if (currentPos < sourceLen)
            {
                ch = source[currentPos];
                // The dot belongs to the number only when a digit follows it. So '1.' and '1.real'
                // keep '1' as an Integer_Literal and leave the dot for LexSymbol. The bound check
                // keeps the digit read inside the line.
                if (ch == '.' && currentPos < sourceLen - 1)
                {
                    ch = source[currentPos + 1];
                    if (ch >= '0' && ch <= '9')
                    {
                        currentPos++;
                        LexNum();
                        token = (int)PythonLexerToken.Float_Literal;
                    }
                }
            }

            if (currentPos < sourceLen)
            {
                ch = source[currentPos];
                // An exponent needs a digit after 'e' or 'E', optionally after one sign. When none
                // follows, nothing is consumed and the 'e' starts the next token, so '2e' lexes as
                // '2' followed by another token.
                if (ch == 'E' || ch == 'e')
                {
                    nextPos = currentPos + 1;
                    if (nextPos < sourceLen)
                    {
                        ch = source[nextPos];
                        if (ch == '+' || ch == '-')
                            nextPos++;
                    }
                    if (nextPos < sourceLen)
                    {
                        ch = source[nextPos];
                        if (ch >= '0' && ch <= '9')
                        {
                            currentPos = nextPos;
                            LexNum();
                            token = (int)PythonLexerToken.Double_Literal;
                        }
                    }
                }
            }

            if (currentPos < sourceLen)
            {
                ch = source[currentPos];
                // A trailing 'j' or 'J' turns any of the previous forms into an imaginary literal,
                // e.g. '3j' or '1.5e2J'.
                if (ch == 'J' || ch == 'j')
                {
                    currentPos++;
                    token = (int)PythonLexerToken.Imag_Literal;
                }
            }

            return token;
        }

        /// <summary>
        /// Parses comments. Moves currentPos to the end of the line.
        /// </summary>
        protected virtual int LexComment()
        {
            int sourceLen = source.Length;
            // Nothing after '#' is inspected: the whole remainder becomes one Comment_Literal.
            // IsValidToken rejects that token, so the parser never sees comments.
            currentPos = sourceLen;
            return (int)PythonLexerToken.Comment_Literal;
        }

        /// <summary>
        /// Parses text strings.
        /// </summary>
        /// <param name="startChar">Start/end character of string.</param>
        protected virtual int LexString(char startChar)
        {
            // Consumes up to and including the closing quote that matches startChar. isScr is true
            // right after an unpaired backslash: two backslashes in a row cancel, so a quote after
            // them closes the string, while a quote after a single backslash is skipped. If the
            // line ends first the token ends there and no state is set, so a single-quoted string
            // never continues to the next line.
            int sourceLen = source.Length;
            bool isScr = false;
            
            while (currentPos < sourceLen)
            {
                char ch = source[currentPos];

                if (ch == startChar && !isScr)
                {
                    currentPos++;
                    break;
                }

                currentPos++;

                if (ch == '\\')
                    isScr = !isScr;
                else
                    isScr = false;
            }

            // Single-quoted literals are reported as Character_Literal and double-quoted ones as
            // String_Literal, and GetLexerStyle gives both the String style. With isString cleared
            // by a bytes prefix, either quote gives Byte_Literal.
            if (isString)
            {
                if (startChar == '\'')
                    return (int)PythonLexerToken.Character_Literal;
                else
                    return (int)PythonLexerToken.String_Literal;
            }
            else
                return (int)PythonLexerToken.Byte_Literal;
        }

        /// <summary>
        /// Parses begin part of text strings.
        /// </summary>
        protected virtual int LexString()
        {
            // Entered with currentPos on the opening quote, either straight from the lexer table
            // or from LexIdentifier after a prefix. SkipCharNumber counts the opening quotes:
            // three hand over to LexStringEnd, which may leave the string open across lines, and
            // one uses the single-line reader.
            char ch = source[currentPos];
            currentPos++;

            int charNumber = SkipCharNumber(ch);

            if (charNumber == 3)
            {
                quoteChar = ch;
                return LexStringEnd();
            }

            return LexString(ch);
        }

        /// <summary>
        /// Parses end part of text strings.
        /// </summary>
        protected virtual int LexStringEnd()
        {
            return LexStringEnd(StateNormal);
        }

        /// <summary>
        /// Parses end part of text strings.
        /// </summary>
        protected virtual int LexStringEnd(int state)
        {
            // Scans for the closing quotes of a triple-quoted string, both on its first line and
            // on continuation lines, which InitLexer routes here in StateString. Three unescaped
            // quotes like the opening ones (quoteChar) close the token and restore state; any
            // other quote is part of the string. Traced on 'it's"""': the single quote stays in
            // the string, and the three double quotes close it.
            int sourceLen = source.Length;
            bool isScr = false;
            string closing = new string(quoteChar, 3);

            while (currentPos < sourceLen)
            {
                char ch = source[currentPos];

                if (!isScr && string.CompareOrdinal(source, currentPos, closing, 0, 3) == 0)
                {
                    currentPos += 3;
                    State = state;
                    return (int)(isString ? PythonLexerToken.String_Literal : PythonLexerToken.Byte_Literal);
                }
                else
                    currentPos++;

                if (ch == '\\')
                    isScr = !isScr;
                else
                    isScr = false;
            }
            
            // Reaching the line end without a close leaves the lexer in StateString, so the next
            // line starts in LexStringEnd and continues the same string.
            State = StateString;

            if (!isString)
                return (int)PythonLexerToken.Byte_Literal;
            
            return (int)PythonLexerToken.String_Literal;
        }

        /// <summary>
        /// Parses whitespace.
        /// </summary>
        protected virtual int LexWhitespace()
        {
            // LexSpace comes from the base lexer; the resulting Whitespace_Literal is skipped by
            // MoveNext.
            LexSpace();
            return (int)PythonLexerToken.Whitespace_Literal;
        }

        /// <summary>
        /// Parses identifient.
        /// </summary>
        protected virtual int LexIdentifier()
        {
            // Reads the identifier with the base LexIdent, then picks one of three outcomes. It
            // becomes a string or bytes literal when the text is a known prefix directly followed
            // by a quote, a keyword when it is in reswords, and otherwise whatever the classifier
            // returns. For 'rb"x"' the text 'rb' is a bytes prefix, so the whole 'rb"x"' becomes
            // one Byte_Literal token.
            int startPos = currentPos;
            LexIdent();

            if (currentPos < source.Length)
            {
                if (source[currentPos] == '\"' || source[currentPos] == '\'')
                {
                    if (prefixesStr.IndexOf(TokenString.ToLower()) >= 0)
                    {
                        isString = true;
                        return LexString();
                    }

                    if (prefixesByte.IndexOf(TokenString.ToLower()) >= 0)
                    {
                        isString = false;
                        return LexString();
                    }
                }
            }

            // The keyword lookup runs only after the prefix check. The quote must be the very next
            // character, so 'f' followed by a space and a quote stays an identifier.
            object p = reswords[TokenString];
            if (p != null)
                return (int)p;

            Point position = TokenPosition;

            // The classifier is given the token's column and line as well as its text, so its
            // answer can depend on where the name appears.
            return classifier.ClassifyIdentifier(position.X, position.Y, TokenString);
        }

        /// <summary>
        /// Checks that character is suitable for using in identifier. 
        /// Differs from similar ancestor's method by additional checks for extended identifiers.
        /// </summary>
        protected override bool IsIdentChar(char ch)
        {
            // A character counts as part of an identifier if the base rules accept it or it is in
            // either XID set. Both sets are consulted for every position, including the first.
            return base.IsIdentChar(ch) || IsXidFirstChar(ch) || IsXidContinueChar(ch);
        }

        /// <summary>
        /// Check that character is suitable for not first character in extended identifier.
        /// </summary>
        protected virtual bool IsXidContinueChar(char ch)
        {
            return xidContinue.ContainsKey(ch);
        }

        /// <summary>
        /// Check that character is suitable for first character in extended identifier.
        /// </summary>
        protected virtual bool IsXidFirstChar(char ch)
        {
            return xidStart.ContainsKey(ch);
        }

        /// <summary>
        /// Initializes language-related parameters, such as symbol tables, etc.
        /// </summary>
        protected override void InitLanguage()
        {
            Scheme.FileType = "Python";
        }

        /// <summary>
        /// Creates associative array with XID-symbols.
        /// </summary>
        protected virtual void InitXid()
        {
            InitXidStart();
            InitXidContinue();
        }

        /// <summary>
        /// Adds range of symbols to first XID-symbols collection.
        /// </summary>
        protected virtual void AddXidStart(char start, char end)
        {
            // Fills an inclusive range and skips characters already present, so overlapping ranges
            // add each character once. The loop variable is a char, so end must be below
            // char.MaxValue; otherwise ch++ would wrap around and the loop would not finish.
            for (char ch = start; ch <= end; ch++)
            {
                if (!xidStart.ContainsKey(ch))
                    xidStart.Add(ch, ch);
            }
        }

        /// <summary>
        /// Adds range of symbols to second XID-symbols collection.
        /// </summary>
        protected virtual void AddXidContinue(char start, char end)
        {
            for (char ch = start; ch <= end; ch++)
            {
                if (!xidContinue.ContainsKey(ch))
                    xidContinue.Add(ch, ch);
            }
        }

        /// <summary>
        /// Creates associative array with first XID-symbols.
        /// </summary>
        protected virtual void InitXidStart()
        {
            // The two ranges overlap, which AddXidStart tolerates by skipping duplicates.
            AddXidStart('\u00C0', '\u024E');
            AddXidStart('\u00DF', '\u02AF');
        }

        /// <summary>
        /// Creates associative array with second XID-symbols.
        /// </summary>
        protected virtual void InitXidContinue()
        {
            // Continuation characters use the same ranges as start characters, so both sets end up
            // with the same contents.
            AddXidContinue('\u00C0', '\u024E');
            AddXidContinue('\u00DF', '\u02AF');
        }

        /// <summary>
        /// Initializes procedures that perform parsing and create lexems.
        /// </summary>
        protected override void InitLexer()
        {
            // The base lexer is initialised first, then the tables the lexer procedures read:
            // keywords, prefixes and XID sets. They must be ready before registration, because the
            // xidStart keys are passed to RegisterLexerProc further down.
            base.InitLexer();

            InitReswords();
            InitPrefixes();
            InitXid();

            // Each procedure is wrapped in a delegate once and kept in a field, so the same
            // instance is registered for every range that uses it.
            lexWhitespaceProc = new Lexer.LexerProc(LexWhitespace);
            lexSymbolProc = new Lexer.LexerProc(LexSymbol);
            lexIdentifierProc = new Lexer.LexerProc(LexIdentifier);
            lexNumberProc = new Lexer.LexerProc(LexNumber);
            lexStringProc = new Lexer.LexerProc(() => { isString = true; return LexString(); });
            lexStringEndProc = new Lexer.LexerProc(LexStringEnd);
            lexCommentProc = new Lexer.LexerProc(LexComment);

            // The overload without characters is used here for whitespace in the normal state and,
            // at the end, for the whole string-continuation state.
            RegisterLexerProc(StateNormal, lexWhitespaceProc);

            RegisterLexerProc(StateNormal, '!', '\u00FF', lexSymbolProc);

            RegisterLexerProc(StateNormal, 'a', 'z', lexIdentifierProc);
            RegisterLexerProc(StateNormal, 'A', 'Z', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '_', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '\u00C0', '\u024E', lexIdentifierProc);
            RegisterLexerProc(StateNormal, '\u00DF', '\u02AF', lexIdentifierProc);
            // The characters collected by InitXid are registered as identifier starts in addition
            // to the literal ranges above.
            RegisterLexerProc(StateNormal, xidStart.Keys.ToArray(), lexIdentifierProc);

            RegisterLexerProc(StateNormal, '0', '9', lexNumberProc);
            // '+' and '-' go to LexSymbol, so a sign before a digit is lexed as its own operator
            // token and a negative number is built by ParsePrefixedUnaryExpression.
            RegisterLexerProc(StateNormal, new char[] { '+', '-' }, lexSymbolProc);

            RegisterLexerProc(StateNormal, new char[] { '\"', '\'' }, lexStringProc);

            RegisterLexerProc(StateNormal, '#', lexCommentProc);

            // StateString has only LexStringEnd registered, so every line inside an open
            // triple-quoted string is scanned for its closing quotes.
            RegisterLexerProc(StateString, lexStringEndProc);
        }

        /// <summary>
        /// Determines the styles for the the token.
        /// </summary>
        /// <param name="token">A Lexer Token.</param>
        /// <returns></returns>
        protected virtual bool IsKeywordToken(int token)
        {
            // Token numbers 0 to Yield (35) inclusive are treated as keywords, which relies on the order
            // of PythonLexerToken. SkipTo also uses this test to stop at the next statement
            // keyword.
            return token >= 0 && token <= (int)PythonLexerToken.Yield;
        }

        /// <inheritdoc />
        protected override int GetLexerStyle(int token)
        {
            // The tests run in order, so a token in the keyword range is never checked against the
            // symbol range. Tokens not listed, such as Whitespace_Literal, get the Whitespace
            // style.
            if (IsKeywordToken(token))
                return (int)SyntaxTextStyleID.Keyword;

            // Symbols and operators
            if (token >= (int)PythonLexerToken.Open_brace && token <= LastSymbolToken)
                return (int)SyntaxTextStyleID.Symbol;

            switch (token)
            {
                case (int)PythonLexerToken.Integer_Literal:
                case (int)PythonLexerToken.Float_Literal:
                case (int)PythonLexerToken.Double_Literal:
                case (int)PythonLexerToken.Imag_Literal:
                    return (int)SyntaxTextStyleID.Number;

                case (int)PythonLexerToken.Character_Literal:
                case (int)PythonLexerToken.String_Literal:
                    return (int)SyntaxTextStyleID.String;

                case (int)PythonLexerToken.Byte_Literal:
                    return LexTokenByte;

                case (int)PythonLexerToken.Comment_Literal:
                    return (int)SyntaxTextStyleID.Comment;

                // Plain identifiers keep the default style; only tokens the classifier marked as
                // methods or types get their own colours.
                case (int)PythonLexerToken.Identifier_Literal:
                    return (int)SyntaxTextStyleID.Default;

                case (int)PythonLexerToken.Method_Literal:
                    return (int)PythonLexToken.MethodName;

                case (int)PythonLexerToken.Type_Literal:
                    return (int)PythonLexToken.TypeName;

                default:
                    return (int)SyntaxTextStyleID.Whitespace;
            }
        }

        /// <summary>
        /// Parses string start.
        /// </summary>
        private int SkipCharNumber(char startChar)
        {
            // Counts the opening quotes, the first of which LexString has already consumed, and
            // stops at three. Two quotes make an empty string, not an opening: the position is
            // rewound to the second quote and 1 is returned, so LexString(char) meets that quote
            // and closes at once. Traced: '"""x' gives 3 with currentPos on 'x'; '""x' gives 1
            // with currentPos on the second quote.
            int sourceLen = source.Length;
            int charNumber = 1;
            int pos = currentPos;
            
            while (currentPos < sourceLen && source[currentPos] == startChar)
            {
                charNumber++;
                currentPos++;
                if (charNumber == 3)
                    break;
            }

            if (charNumber == 2)
            {
                charNumber = 1;
                currentPos = pos;
            }

            return charNumber;
        }

        /// <summary>
        /// Adds a syntax node.
        /// </summary>
        protected virtual void AddNode(ISyntaxNode node)
        {
            // Appends to whichever node is on top of SyntaxTree's stack, so the parse methods
            // choose a node's parent by what they have pushed.
            SyntaxTree.Current.AddChild(node);
        }

        /// <summary>
        /// Adds a syntax attribute.
        /// </summary>
        protected virtual void AddAttribute(ISyntaxAttribute attr)
        {
            // The attribute goes to the node on top of the stack, which ParseBlock relies on to
            // mark scopes on the node currently being parsed.
            SyntaxTree.Current.AddAttribute(attr);
        }

        /// <summary>
        /// Adds a syntax node and its attribute.
        /// </summary>
        /// <param name="node">The syntax node.</param>
        /// <param name="position">The position in the source code.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="identNode">The node in the abstract syntax tree.</param>
        protected virtual void AddNameDeclaration(ISyntaxNode node, Point position, string identifier, ISyntaxNode identNode)
        {
            // An empty identifier adds no Name attribute and a null identNode adds no
            // qualified-identifier attribute, so callers can pass either part alone.
            if (identifier != string.Empty)
                node.AddAttribute(new SyntaxAttribute(position, PythonNodeType.Name.ToString(), identifier));

            if (identNode != null)
                node.AddAttribute(new SyntaxAttribute(position, "Qualified Identifier", identNode));
        }

        /// <summary>
        /// Adds a syntax node and its attribute.
        /// </summary>
        /// <param name="node">The syntax node to add.</param>
        /// <param name="typePos">The position in the source code.</param>
        /// <param name="type">The type name.</param>
        /// <param name="typeNode">The AST node object.</param>
        protected virtual void AddTypeDeclaration(ISyntaxNode node, Point typePos, string type, ISyntaxNode typeNode)
        {
            // Same pattern for types. ParseBaseSpecifier and ParseInvocationExpression pass an
            // empty type, so only the node attribute is added.
            if (type != string.Empty)
                node.AddAttribute(new SyntaxAttribute(typePos, PythonNodeType.Type.ToString(), type));

            if (typeNode != null)
                node.AddAttribute(new SyntaxAttribute(typePos, "Type Declaration", typeNode));
        }

        /// <summary>
        /// Indicates whether the specified token is a comment.
        /// </summary>
        protected virtual bool IsComment(int tok)
        {
            return tok == (int)PythonLexerToken.Comment_Literal;
        }

        /// <summary>
        /// Restores parser internal state from backup state (see SaveState() method).
        /// </summary>
        /// <param name="restore"><b>true</b> if the operation should be restored and
        /// infinite recursion should be stopped; otherwise, <b>false</b>.</param>
        public override void RestoreState(bool restore)
        {
            base.RestoreState(restore);
        }
        
        /// <inheritdoc />
        public override int NextToken()
        {
            // Token is still the token being left when this runs, so prevValidToken ends up as the
            // last meaningful or Line_Continuation token before the one the base lexer produces
            // next.
            int token = Token;
            if (IsValidToken(token) || token == (int)PythonLexerToken.LineContinuation)
                prevValidToken = token;
            return base.NextToken();
        }

        /// <inheritdoc />
        protected override bool IsValidToken(int tok)
        {
            // Whitespace, comments and Line_Continuation are invisible to the parser; MoveNext
            // keeps calling NextToken past them.
            return tok != (int)PythonLexerToken.Whitespace_Literal && !IsComment(tok) &&
                (tok != (int)PythonLexerToken.LineContinuation);
        }

        /// <summary>
        /// Called when a syntax error occured in the <paramref name="token"/>.
        /// </summary>
        protected virtual void SyntaxError(int token)
        {
            // Errors are recorded only while Stack is empty, the same check all three overloads
            // make. The message names the expected token.
            if (Stack.Count == 0)
            {
                ISyntaxError error = new SyntaxError(TokenPosition, TokenString, ((PythonLexerToken)token).ToString() + " " + Common.StringConsts.ErrExpected);
                error.ErrorType = SyntaxErrorType.Expected;

                // When the offending token is on a later line than the previous one, the error is
                // moved back to prevPosition with a one-character range. So a missing ':' after
                // 'if x' is marked at the end of that line rather than at the start of the next.
                if (prevPosition.Y != TokenPosition.Y)
                {
                    error.Position = prevPosition;
                    error.Range.EndPoint = new Point(prevPosition.X + 1, prevPosition.Y);
                }
                
                SyntaxTree.Current.AddError(error);
            }
        }

        /// <summary>
        /// Called when a syntax error occured.
        /// </summary>
        protected virtual void SyntaxError()
        {
            // Generic form for when no particular token was expected, e.g. from
            // ParseSimpleExpression on an unexpected token.
            if (Stack.Count == 0)
                SyntaxError(Common.StringConsts.ErrSyntax);
        }

        /// <summary>
        /// Called when a syntax <paramref name="error"/> occured in the current token.
        /// </summary>
        protected virtual void SyntaxError(string error)
        {
            // Reported at the current token, without the line adjustment the token overload makes.
            if (Stack.Count == 0)
                SyntaxTree.Current.AddError(new SyntaxError(TokenPosition, TokenString, error));
        }

        /// <summary>
        /// Advances the lexer until one of the two specified tokens is encountered.
        /// </summary>
        protected virtual bool SkipTo(int token1, int token2)
        {
            // Advances until the current token is one of the two wanted, Eof is reached, or a move
            // lands on a keyword. The keyword test comes after MoveNext, so a keyword already
            // current at entry does not stop it. The result says whether a wanted token was found;
            // that token is left current, not consumed.
            while (!Eof && Token != token1 && Token != token2)
            {
                MoveNext();

                if (IsKeywordToken(Token))
                    break;
            }

            return Token == token1 || Token == token2;
        }

        /// <summary>
        /// Advances the lexer until the specified token is not encountered.
        /// </summary>
        protected virtual bool SkipTo(int token)
        {
            // Passing the same token twice reuses the two-token loop for a single target.
            return SkipTo(token, token);
        }

        /// <summary>
        /// Indicates whether the specified token appears to be an identifier.
        /// </summary>
        protected bool IsIdentifierToken(int token)
        {
            // Same three tokens as identTokens, but this test neither reports an error nor
            // advances.
            return token == (int)PythonLexerToken.Identifier_Literal ||
                token == (int)PythonLexerToken.Type_Literal ||
                token == (int)PythonLexerToken.Method_Literal;
        }

        /// <summary>
        /// Advances the lexer to the next token.
        /// </summary>
        protected virtual int MoveNext()
        {
            // prevPosition is captured before advancing, so once a parse method has consumed its
            // last token, prevPosition marks where that construct ends. Nearly every method sets
            // its node's Range.EndPoint from it.
            prevPosition = CurrentPosition;
            int token = NextToken();
            // Skips tokens that IsValidToken rejects, so callers only ever see meaningful tokens;
            // Eof also ends the loop.
            while (!Eof && !IsValidToken(token))
                token = NextToken();

            // A string still open at the line end, or a string token starting with triple quotes,
            // triggers doc-comment collection. The text is attached to SyntaxTree.Current, the
            // node being parsed when the string is met.
            if (State == StateString || IsDocComment())
            {
                // Doc comment state
                Point position = TokenPosition;
                ISyntaxNode node = SyntaxTree.Current;
                string text = TokenString;

                while (!Eof && State == StateString)
                {
                    // stringPos keeps tokenPos from the line on which the string opened, so
                    // IsBlockEnd later measures indentation against where the string began.
                    if (stringPos < 0)
                        stringPos = tokenPos;

                    token = NextToken();
                    // Continuation pieces are joined with CRLF. The loop runs while the lexer
                    // stays in StateString, so it stops after the line that closes the string.
                    text += !string.IsNullOrEmpty(text) ? "\r\n" + TokenString : TokenString;
                }

                // TrimDocComment strips the triple quotes, so a docstring holding only quotes and
                // whitespace trims to nothing and no attribute is added.
                text = TrimDocComment(text);
                if (node != null && !string.IsNullOrEmpty(text))
                    node.AddAttribute(new SyntaxAttribute(position, "Doc Comment", text));
            }

            return token;
        }

        /// <summary>
        /// Parses a compilation unit.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseUnit()
        {
            // Turns SyntaxTree.Root into the compilation unit, with a block scope and the file
            // name as attributes at the first token, then parses the whole token stream as an
            // unindented body.
            bool success = true;

            ISyntaxNode node = SyntaxTree.Root;
            node.NodeType = (int)PythonNodeType.CompilationUnit;
            // Point.Empty puts the root at the document start, whatever leading whitespace or
            // comments precede the first token.
            node.Position = Point.Empty;
            node.AddAttribute(new SyntaxAttribute(TokenPosition, SyntaxConsts.BlockScope, null));
            node.AddAttribute(new SyntaxAttribute(TokenPosition, "File Specifier", FileName));
            success = ParseUnitBody();
            // After the body, prevPosition is the end of the last consumed token, and it becomes
            // the end of the root's range.
            SyntaxTree.Root.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Called before parsing the declaration body.
        /// </summary>
        protected virtual bool BeforeDeclaration(ISyntaxNode node)
        {
            // Hook for descendants; this version accepts every declaration. ParseDeclaration and
            // ParseMethodDeclaration call it once the node has its name.
            bool success = true;

            return success;
        }

        /// <summary>
        /// Called after parsing the declaration body.
        /// </summary>
        protected virtual bool AfterDeclaration(ISyntaxNode node)
        {
            // Counterpart hook called after the declaration's body has been parsed; this version
            // accepts everything.
            bool success = true;

            return success;
        }

        /// <summary>
        /// Determines whether the syntax is valid.
        /// </summary>
        protected bool IdentifierExpected()
        {
            // Accepts any of identTokens and advances past it; on a mismatch the error names
            // Identifier_Literal.
            return Expected(identTokens);
        }

        /// <summary>
        /// Verifies that the current token is <paramref name="token"/> and then advances the lexer. 
        /// </summary>
        protected bool Expected(int token)
        {
            // Casts to the enum overload, for callers such as ParseParameterListDeclaration that
            // hold token numbers as int.
            return Expected((PythonLexerToken)token);
        }

        /// <summary>
        /// Verifies that the current token is one of <paramref name="tokens"/> and then advances the lexer. 
        /// </summary>
        protected bool Expected(PythonLexerToken[] tokens)
        {
            // Succeeds on the first matching token and then consumes it. On a mismatch only
            // tokens[0] is named in the error and nothing is consumed, so the caller stays on the
            // unexpected token.
            bool success = false;

            foreach (PythonLexerToken item in tokens)
            {
                success = Token == (int)item;

                if (success)
                    break;
            }

            if (!success)
                SyntaxError((int)tokens[0]);

            if (success)
                MoveNext();
            
            return success;
        }

        /// <summary>
        /// Verifies that the current token is <paramref name="token"/> and then advances the lexer. 
        /// </summary>
        protected bool Expected(PythonLexerToken token)
        {
            // On a mismatch the token is not consumed, so a missing ')' or ':' leaves the current
            // token for the enclosing parser to deal with.
            bool success = Token == (int)token;

            if (!success)
                SyntaxError((int)token);

            if (success)
                MoveNext();

            return success;
        }

        /// <summary>
        /// Parses a data type.
        /// </summary>
        /// <param name="type">The type name.</param>
        /// <param name="node">The AST node.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseType(out string type, out ISyntaxNode node)
        {
            bool success = true;

            success = ParseTypeName(out type, out node);

            return success;
        }

        /// <summary>
        /// Trying to parse tuple expression.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool TryParseTupleExpression(ref ISyntaxNode node, SyntaxNodeOptions options)
        {
            // Speculatively parses a parenthesized tuple. It succeeds only when at least one comma
            // was seen and ')' follows: '(a)' and '()' are rejected and rewound so the caller can
            // try another form, while '(a,)' and '(a, *b)' are tuples. On failure node still
            // refers to the discarded TupleExpression, which ParsePrimaryExpression then
            // overwrites.
            if (Token != (int)PythonLexerToken.Open_parens)
                return false;
            
            bool success = true;
            string memberName = string.Empty;
            SaveState();

            try
            {
                node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.TupleExpression);
                MoveNext();

                bool needItem = false;
                SyntaxTree.Push(node);

                try
                {
                    success = true;

                    while (!Eof && Token != (int)PythonLexerToken.Close_parens)
                    {
                        if (!ParseTupleFieldDeclaration(TokenPosition, PythonNodeType.TupleMember, options))
                        {
                            success = false;
                            break;
                        }

                        if (Token != (int)PythonLexerToken.Comma)
                            break;

                        needItem = true;
                        MoveNext();
                    }

                    // needItem becomes true only after a comma, which is what separates a tuple
                    // from a parenthesized expression.
                    success = needItem && Expected(PythonLexerToken.Close_parens);
                }
                finally
                {
                    SyntaxTree.Pop();
                }
            }
            finally
            {
                // A failed attempt rewinds to the saved '(' position; a successful one keeps the
                // parsed state.
                RestoreState(!success);
            }
            
            node.Range.EndPoint = prevPosition;
            
            return success;
        }

        /// <summary>
        /// Parses a tuple expression.
        /// </summary>
        /// <param name="position">The position in the source code.</param>
        /// <param name="nodeType">The node type.</param>
        protected virtual bool ParseTupleFieldDeclaration(Point position, PythonNodeType nodeType, SyntaxNodeOptions options)
        {
            // A leading '*' is skipped, so '*rest' is parsed as the expression 'rest'. The member
            // node gets IsLocal on top of the caller's options and is added under the tuple node
            // the caller pushed; a failed expression adds no member.
            ISyntaxNode expNode = null;

            if (Token == (int)PythonLexerToken.Star)
                MoveNext();
            
            bool success = ParseExpression(ref expNode);

            if (success)
            {
                options |= SyntaxNodeOptions.IsLocal;

                ISyntaxNode node = new SyntaxNode(position, string.Empty, (int)nodeType, options);

                node.AddChild(expNode);
                AddNode(node);
                node.Range.EndPoint = prevPosition;
            }

            return success;
        }

        /// <summary>
        /// Parses a data type name.
        /// </summary>
        /// <param name="type">The type name.</param>
        /// <param name="node">The AST node.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseTypeName(out string type, out ISyntaxNode node)
        {
            bool success = true;

            success = ParseQualifiedIdentifier(out type, out node);

            return success;
        }

        /// <summary>
        /// Determines whether the syntax is valid when parsing a member name or an identifier.
        /// </summary>
        /// <param name="identifier">The parsed identifier.</param>
        /// <param name="node">The root node.</param>
        /// <returns>true if the identifier is valid; otherwise, false.</returns>
        protected virtual bool ParseQualifiedIdentifier(out string identifier, out ISyntaxNode node)
        {
            // Parses 'a.b.c' into a chain where each later part is the child of the one before (a,
            // then b under a, then c under b), and returns the full dotted text as identifier. If
            // a part after a dot fails, identifier keeps the text so far including the dot, e.g.
            // 'os.' while typing; success is false, but node still holds the chain built up to
            // that point.
            Point position = TokenPosition;
            node = null;

            bool success = ParseIdentifier(out identifier);

            if (success)
            {
                node = new SyntaxNode(position, identifier, (int)PythonNodeType.ExpressionChild);

                ISyntaxNode curNode = node;
                while (Token == (int)PythonLexerToken.Dot)
                {
                    // The dot is appended before the next part is parsed, which is why an
                    // unfinished name ends in a dot.
                    identifier += TokenString;

                    MoveNext();
                    position = TokenPosition;

                    string name;
                    if (ParseIdentifier(out name))
                    {
                        ISyntaxNode partNode = new SyntaxNode(position, name, (int)PythonNodeType.ExpressionChild);
                        identifier += name;
                        curNode.AddChild(partNode);
                        curNode = partNode;
                    }
                    else
                        success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the string that starts a single line comment.
        /// </summary>
        public override string GetSingleLineComment()
        {
            // Python's single-line comment marker, the same character LexComment is registered
            // for.
            return "#";
        }

        /// <summary>
        /// Sets the <see cref="SyntaxParser.Options">Options</see> property to its default value.
        /// </summary>
        public override void ResetOptions()
        {
            // Pairs with ShouldSerializeOptions: the Windows Forms designer persists Options only
            // when it differs from this default.
            Options = SyntaxParserConsts.DefaultPythonSyntaxOptions;
        }

        /// <summary>
        /// Performs when a component must be reparsed because its source has been modified.
        /// </summary>
        public override void ReparseText()
        {
            // Order matters: the semantic pass reads the tree the syntax pass has just built, and
            // the base call follows both. The change event covers the range 0 to int.MaxValue and
            // is suppressed by NoReparseEvents.
            ParseSyntax();
            ParseSemantic();
            base.ReparseText();

            if ((Options & SyntaxOptions.NoReparseEvents) == 0)
            {
                Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
            }
        }

        /// <summary>
        /// Called when the source code block need to be reparsed.
        /// </summary>
        /// <param name="position">The start position in the code to parse.</param>
        /// <returns>true if the operation is successfull; otherwise, false.</returns>
        public override bool ReparseBlock(Point position)
        {
            // The position is ignored: every block reparse becomes a full reparse, so the tree is
            // always complete afterwards.
            ReparseText();
            return true;
        }

        /// <summary>
        /// Returns whether the <see cref="SyntaxParser.Options">Options</see> property should be persisted.
        /// </summary>
        /// <returns>true if the <see cref="SyntaxParser.Options">Options</see> property
        /// should be persisted; otherwise, false.</returns>
        public override bool ShouldSerializeOptions()
        {
            // Returns true only when Options differs from the value ResetOptions sets.
            return Options != SyntaxParserConsts.DefaultPythonSyntaxOptions;
        }

        /// <summary>
        /// Sets the <see cref="SyntaxParser.CodeCompletionChars"/> property to its default value.
        /// </summary>
        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = SyntaxParserConsts.DefaultPythonCodeCompletionChars.ToCharArray();
        }

        /// <summary>
        /// Returns whether the <see cref="SyntaxParser.CodeCompletionChars"/> property should be persisted.
        /// </summary>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(CodeCompletionChars) != SyntaxParserConsts.DefaultPythonCodeCompletionChars;
        }

        /// <summary>
        /// Parses syntax.
        /// </summary>
        protected virtual void ParseSyntax()
        {
            // Reset must come first, then one MoveNext makes the first meaningful token current,
            // because ParseUnit reads Token and TokenPosition immediately.
            Reset();
            MoveNext();
            ParseUnit();
        }

        /// <summary>
        /// Parses semantic.
        /// </summary>
        protected void ParseSemantic()
        {
            // The model is built from this parser, and the classifier is built from the finished
            // model, so the two calls cannot swap. LexIdentifier consults the classifier while
            // ParseSyntax runs, so identifiers are classified with the results of the previous
            // build.
            model.Build(this);
            classifier.Build(SyntaxTree.Root, model);
        }
       
        /// <inheritdoc/>
        protected override void AssignParser(ISyntaxParser parser)
        {
            // Besides what the base copies, the code environment is passed on, so the other
            // PythonParser works with the same environment.
            base.AssignParser(parser);
            PythonParser p = parser as PythonParser;
            p.CodeEnvironment = CodeEnvironment;
        }

        /// <inheritdoc/>
        protected override void FinishParsing(ISyntaxParser parser)
        {
            // Adopts the model and classifier the other parser built and gives that parser fresh
            // ones. The two parsers therefore never share an instance, and the other parser's next
            // run cannot change what this one now serves. A whole-range change event follows the
            // base call.
            PythonParser p = parser as PythonParser;
            model = p.Model;
            classifier = p.Classifier;
            p.Model = CreateSemanticModel();
            p.Classifier = CreateClassifier();
            base.FinishParsing(parser);
            Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
        }

        private string TrimDocComment(string text)
        {
            // Text shorter than six characters cannot hold both an opening and a closing triple
            // quote, so it is returned untouched. Traced on '"""Sum."""': both ends are removed
            // and Trim gives 'Sum.'. Opening and closing are tested separately, so either quote
            // style is stripped at each end.
            if (string.IsNullOrEmpty(text) || text.Length < 6)
                return text;

            if (text.StartsWith("\"\"\"") || text.StartsWith("\'\'\'"))
                text = text.Substring(3);

            if (text.EndsWith("\"\"\"") || text.EndsWith("\'\'\'"))
                text = text.Substring(0, text.Length - 3);

            return text.Trim();
        }

        private bool IsDocComment()
        {
            // Only String_Literal tokens that start with three quotes count. A prefixed string
            // such as r'''x''' starts with its prefix and does not.
            return Token == (int)PythonLexerToken.String_Literal &&
                (TokenString.StartsWith("\"\"\"") || TokenString.StartsWith("\'\'\'"));
        }

        private bool IsBlockEnd(ISyntaxNode node)
        {
            // A block ends when the current token does not start to the right of the block owner:
            // with a 'def' at column 4, a token at column 4 or less ends its body and a token at
            // column 8 continues it. For string tokens the column where the string began is used
            // instead. Calling this also resets stringPos for any non-string token, so each call
            // has a side effect.
            if (Token == (int)PythonLexerToken.String_Literal || Token == (int)PythonLexerToken.Byte_Literal)
                stringPos = stringPos < 0 ? TokenPosition.X : stringPos;
            else
                stringPos = -1;

            int x = stringPos >= 0 ? stringPos : TokenPosition.X;

            return node.Position.X >= x;
        }

        /// <summary>
        /// Determines whether the syntax is valid when parsing a member name or an identifier.
        /// </summary>
        /// <param name="identifier">The parsed identifier.</param>
        /// <returns>true if the identifier is valid; otherwise, false.</returns>
        protected virtual bool ParseIdentifier(out string identifier)
        {
            // identifier receives the current token's text before the check, so on failure it
            // holds the unexpected token's text and nothing has been consumed. Callers that test
            // the name for emptiness rely on this.
            identifier = TokenString;
            return IdentifierExpected();
        }

        /// <summary>
        /// Indicates it is base list.
        /// </summary>
        protected virtual bool IsBaseList(int token)
        {
            // A '(' right after a class name starts the base list.
            return token == (int)PythonLexerToken.Open_parens;
        }

        /// <summary>
        /// Skips all tokens to token, which indicates beginning of member. 
        /// </summary>
        protected virtual bool SkipToDeclarationStart()
        {
            // We will search till keyword, colon (or other token in overriden methods)
            return SkipTo((int)PythonLexerToken.Colon);
        }

        /// <summary>
        /// Parses a base class/interface list.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseBaseList()
        {
            // Consumes the '(' that IsBaseList saw, parses the specifiers and then requires ')'; a
            // failure inside the list still goes on to check ')'.
            MoveNext();

            bool success = true;

            if (!ParseBaseSpecifierList())
                success = false;

            if (!Expected(PythonLexerToken.Close_parens))
                success = false;

            return success;
        }

        /// <summary>
        /// Parses a base class/interface list.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseBaseSpecifierList()
        {
            bool success = true;
            // The BaseList node is added and pushed so every specifier lands under it; the Pop in
            // finally keeps the tree stack balanced even if parsing throws.
            ISyntaxNode parentNode = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.BaseList);
            AddNode(parentNode);
            SyntaxTree.Push(parentNode);

            try
            {
                if (ParseBaseSpecifier())
                {
                    // Further specifiers are parsed only if the first one succeeded; after that,
                    // each comma-separated specifier is tried even when an earlier one fails.
                    while (Token == (int)PythonLexerToken.Comma)
                    {
                        MoveNext();

                        if (!ParseBaseSpecifier())
                            success = false;
                    }
                }
                else
                    success = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            parentNode.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Parses a base class/interface declaration.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseBaseSpecifier()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.BaseSpecifier);
            AddNode(node);

            string type = string.Empty;
            ISyntaxNode typeNode;
            
            // The specifier node is named by the dotted type text and carries the name chain as a
            // 'Type Declaration' attribute. IsStatic is set whenever the type text is non-empty,
            // which includes a failed parse, because ParseIdentifier fills the text before
            // checking.
            if (ParseType(out type, out typeNode))
            {
                node.Name = type;
                AddTypeDeclaration(node, node.Position, string.Empty, typeNode);
            }
            else
                success = false;

            if (type != string.Empty)
                node.Options |= SyntaxNodeOptions.IsStatic;
            
            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Parses members of the struct or class.
        /// </summary>
        /// <param name="node">The AST node object.</param>
        /// <param name="nodeType">The member type.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseDeclarationBody(ISyntaxNode node, int nodeType)
        {
            // Skips to the ':' that opens the body, marks the node as a declaration scope,
            // consumes the colon and parses a class body under the pushed node. Only class-like
            // node types get a body; any other type returns false. If no colon is found, the body
            // is not parsed.
            bool success = true;
            Point position = TokenPosition;
            SyntaxTree.Push(node);
            bool result = true;

            try
            {
                result = SkipToDeclarationStart();
                if (result)
                {
                    node.AddAttribute(new SyntaxAttribute(position, SyntaxConsts.DefinitionScope, null));
                    node.Options |= SyntaxNodeOptions.IsDeclaration | SyntaxNodeOptions.IsLocal | SyntaxNodeOptions.IsStatic;
                    MoveNext();

                    switch (node.NodeType)
                    {
                        case (int)PythonNodeType.Class:
                        case (int)PythonNodeType.Metaclass:
                        case (int)PythonNodeType.Exeption:
                        case (int)PythonNodeType.ScriptFile:

                            // Parse a class body
                            if (!ParseClassBody())
                                success = false;

                            break;

                        default:
                            success = false;
                            break;
                    }
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }

            return success;
        }

        /// <summary>
        /// Parses a compilation unit body.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseUnitBody()
        {
            // The top level is parsed like a class body. Because SyntaxTree.Current is the root at
            // that point, ParseClassBody does not look for a block end and runs to Eof.
            return ParseClassBody();
        }

        /// <summary>
        /// Parses a class or an interface body.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseClassBody()
        {
            bool success = true;
            // isBlock is false at the root, because top-level code has no indentation that could
            // end it.
            bool isBlock = SyntaxTree.Current != SyntaxTree.Root;

            ISyntaxAttributes attrs = null;

            while (!Eof)
            {
                // Indentation is measured against SyntaxTree.Current, the class node pushed by
                // ParseDeclarationBody, so the body ends at the first token not indented past
                // 'class'.
                if (isBlock && IsBlockEnd(SyntaxTree.Current))
                    break;

                // 'class', 'def' and '@' start declarations; every other token starts a statement.
                switch ((PythonLexerToken)Token)
                {
                    case PythonLexerToken.Class:
                    case PythonLexerToken.Def:
                    case PythonLexerToken.Decorator:
                        if (!ParseKnownMemberDeclaration(attrs))
                            success = false;
                        break;

                    default:
                        if (!ParseStatement())
                            success = false;
                        break;
                }

                attrs = null;
            }

            return success;
        }

        /// <summary>
        /// Parses declaration of the known struct or class member.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseKnownMemberDeclaration(ISyntaxAttributes attrs)
        {
            bool success = true;

            // Reached only for the three tokens ParseClassBody sends here. A decorator is parsed
            // as its own node, and the 'def' or 'class' after it is handled on the next turn of
            // the caller's loop.
            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Class:
                    if (!ParseDeclaration(attrs, (int)PythonNodeType.Class))
                        success = false;
                    break;

                case PythonLexerToken.Decorator:
                    if (!ParseDecorator(attrs))
                        success = false;
                    break;

                case PythonLexerToken.Def:
                    if (!ParseMethodDeclaration(attrs))
                        success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// A dummy method. Unused in descendants of the class.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseUnknownMemberDeclaration(ISyntaxAttributes attrs)
        {
            // If the type parse fails without consuming anything, the current token is skipped, so
            // a caller looping over members still advances.
            Point position = TokenPosition;

            string declType;
            ISyntaxNode node;
            
            bool success = ParseType(out declType, out node);
            if (!success)
            {
                if (TokenPosition.Equals(position))
                    MoveNext();
            }
            return success;
        }

        /// <summary>
        /// Parses a formal parameter list.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseParameterListDeclaration()
        {
            // Method parameter lists are bracketed by '(' and ')'.
            return ParseParameterListDeclaration((int)PythonLexerToken.Open_parens, (int)PythonLexerToken.Close_parens);
        }

        /// <summary>
        /// Parses a formal parameter list.
        /// </summary>
        /// <param name="startToken">The opening brace type.</param>
        /// <param name="endToken">The closing brace type.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseParameterListDeclaration(int startToken, int endToken)
        {
            bool success = true;

            // The ParameterList node is created only when the opening token is present. Otherwise
            // an error names the expected opening token and nothing is consumed.
            if (Token == startToken)
            {
                ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.ParameterList);
                AddNode(node);
                SyntaxTree.Push(node);

                try
                {
                    MoveNext();

                    // Parameters are parsed until the closing token or a missing comma. A trailing
                    // comma, as in 'def f(a, b,)', ends the loop on ')' and is accepted.
                    while (!Eof && Token != endToken)
                    {
                        if (!ParseParameterDeclaration((int)PythonNodeType.Parameter))
                            success = false;

                        if (Token != (int)PythonLexerToken.Comma)
                            break;

                        MoveNext();
                    }
                }
                finally
                {
                    SyntaxTree.Pop();
                }

                // The closing token is checked after the Pop, so the ')' is outside the list
                // node's children but inside its range, which comes from prevPosition after the
                // ')' is consumed.
                if (!Expected(endToken))
                    success = false;

                node.Range.EndPoint = prevPosition;
            }
            else
            {
                SyntaxError(startToken);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Parses a formal parameter declaration.
        /// </summary>
        /// <param name="nodeType">A type of the node.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseParameterDeclaration(int nodeType)
        {
            bool success = true;

            // One parameter: an optional single-star prefix kept in the name, the identifier, and
            // an optional default value. '*args' is named '*args', and in 'x=1' the expression
            // node for 1 becomes a child. The node is added only when the identifier parses, so a
            // failed parameter leaves no node.
            ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, nodeType, 
                SyntaxNodeOptions.IsAttribute | SyntaxNodeOptions.IsStatic);
            
            string name;
            string mod = string.Empty;

            if (Token == (int)PythonLexerToken.Star)
            {
                mod = TokenString;
                MoveNext();
            }

            if (ParseIdentifier(out name))
            {

                node.Name = mod + name;

                if (Token == (int)PythonLexerToken.Assign)
                {
                    MoveNext();

                    // Parse an argument expression
                    ISyntaxNode child = null;
                    success = ParseExpression(ref child);
                    if (child != null)
                        node.AddChild(child);
                }
                AddNode(node);
            }
            else
                success = false;

            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Parses a decorator.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseDecorator(ISyntaxAttributes attrs)
        {
            // Consumes '@' and reads a single identifier as the name, then an optional argument
            // list. The decorator becomes its own node placed before the function, not an
            // attribute of it. Its position comes from the first attribute when attrs is
            // non-empty.
            bool success = true;
            Point position = TokenPosition;

            MoveNext();

            ISyntaxNode node = new SyntaxNode(attrs != null && attrs.Count > 0 ?
                attrs[0].Position : position, string.Empty, (int)PythonNodeType.Decorator, 
                SyntaxNodeOptions.IsAttribute);

            if (attrs != null)
                node.AddAttributes(attrs);

            string name;
            if (ParseIdentifier(out name))
            {
                node.Name = name;
                
                AddNode(node);
                SyntaxTree.Push(node);

                try
                {
                    // Parse argument list
                    if (Token == (int)PythonLexerToken.Open_parens)
                    {
                        ISyntaxNode argumentsNode = null;
                        // The argument list is built detached and then added under the pushed
                        // decorator node.
                        if (!ParseArgumentList(ref argumentsNode))
                            success = false;
                        if (argumentsNode != null)
                            AddNode(argumentsNode);
                    }
                }
                finally
                {
                    SyntaxTree.Pop();
                }
            }
            else
                success = false;

            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Parses a method declaration.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseMethodDeclaration(ISyntaxAttributes attrs)
        {
            // Consumes 'def', names the node by the following identifier and adds a Name attribute
            // at that identifier's position, then continues with parameters and body. If the name
            // fails, the node is never added and nothing more of the definition is parsed here;
            // the remaining tokens are left to the caller's loop.
            Point position = TokenPosition;
            MoveNext();

            ISyntaxNode node = new SyntaxNode(attrs != null && attrs.Count > 0 ? 
                attrs[0].Position : position, string.Empty, (int)PythonNodeType.Method, 
                SyntaxNodeOptions.IsAttribute | SyntaxNodeOptions.IsDeclaration | SyntaxNodeOptions.IsStatic);
            if (attrs != null)
                node.AddAttributes(attrs);

            string name;
            Point identPos = TokenPosition;
            if (ParseIdentifier(out name))
            {
                node.Name = name;
                AddNode(node);
                AddNameDeclaration(node, identPos, name, null);
                return ParseMethodDeclaration(node, true);
            }
            else
                return false;
        }

        /// <summary>
        /// Parses a method declaration.
        /// </summary>
        /// <param name="node">The method node.</param>
        /// <param name="block">Indicates whether the method has a body block.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseMethodDeclaration(ISyntaxNode node, bool block)
        {
            // Parses parameters when '(' follows, skips anything up to ':', records the
            // declaration scope and parses the indented body, all under the pushed method node.
            // For 'def f(a) -> int:' SkipToDeclarationStart passes over '-', '>' and 'int' and
            // stops on the colon, which ParseBlock then expects.
            bool success = true;

            if (!BeforeDeclaration(node))
                success = false;

            SyntaxTree.Push(node);

            try
            {
                if (Token == (int)PythonLexerToken.Open_parens && !ParseParameterListDeclaration())
                    success = false;

                // Eat the return type
                SkipToDeclarationStart();
                // prevPosition here is the end of the last token before the colon, so the
                // declaration scope starts just before the body.
                node.AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.DeclarationScope, null));

                if (!ParseMethodBody())
                    success = false;

            }
            finally
            {
                SyntaxTree.Pop();
            }

            // After the Pop, prevPosition is the end of the body's last token, which closes the
            // method's range.
            node.Range.EndPoint = prevPosition;

            if (!AfterDeclaration(node))
                success = false;

            return success;
        }

        /// <summary>
        /// Parses an expression block attached to a method.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseMethodBody()
        {
            // Marks the method as a local scope and a declaration before its block is parsed, then
            // delegates to ParseBlockStatement, which ends the body by indentation relative to the
            // method node.
            bool success = true;

            ISyntaxNode node = SyntaxTree.Current;
            node.Options |= SyntaxNodeOptions.IsLocal | SyntaxNodeOptions.IsDeclaration;

            if (!ParseBlockStatement())
                success = false;
            return success;
        }

        /// <summary>
        /// Parses a struct, class, constructor or enum declaration.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <param name="nodeType">The declaration type.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseDeclaration(ISyntaxAttributes attrs, int nodeType)
        {
            // Passing null makes ParseDeclaration create the node and add it to the tree itself.
            return ParseDeclaration(attrs, null, nodeType);
        }

        /// <summary>
        /// Parses a struct, class, constructor or enum declaration.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <param name="node">The declaration node, if any then it must be added to the tree,
        /// otherwise it must be created.</param>
        /// <param name="nodeType">The declaration type.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseDeclaration(ISyntaxAttributes attrs, ISyntaxNode node, int nodeType)
        {
            // With no node given, one is created at the keyword, or at the first attribute, and
            // named by the keyword text until the identifier replaces that name; it is added to
            // the tree only after the name parses. The base list is parsed with the node pushed so
            // BaseList lands inside the class; Enum skips it. Traced on 'class A(B):': 'class' is
            // consumed, the node is named A, '(B)' becomes a BaseList with specifier B, and the
            // body follows the ':'.
            bool success = true;
            bool addNode = node == null;
            
            if (addNode)
                node = new SyntaxNode(attrs != null && attrs.Count > 0 ?
                    attrs[0].Position : TokenPosition, TokenString, nodeType);

            if (attrs != null)
                node.AddAttributes(attrs);

            MoveNext();

            string name;
            Point identPos = TokenPosition;
            if (ParseIdentifier(out name))
            {
                node.Name = name;
                AddNameDeclaration(node, identPos, name, null);

                node.Options |= SyntaxNodeOptions.IsAttribute;

                if (addNode)
                    AddNode(node);

                if (!BeforeDeclaration(node))
                    success = false;

                if (nodeType != (int)PythonNodeType.Enum)
                {
                    SyntaxTree.Push(node);
                    try
                    {
                        if (IsBaseList(Token) && !ParseBaseList())
                            success = false;
                    }
                    finally
                    {
                        SyntaxTree.Pop();
                    }
                }

                // The declaration scope starts at the end of the name or base list, just before
                // the colon that ParseDeclarationBody looks for.
                node.AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.DeclarationScope, null));

                if (!ParseDeclarationBody(node, nodeType))
                    success = false;
            }

            // AfterDeclaration runs even when the name failed, with a node that was never added.
            if (!AfterDeclaration(node))
                success = false;

            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Creates an expression node.
        /// </summary>
        /// <param name="position">The node position.</param>
        /// <param name="name">The node name.</param>
        /// <param name="nodeType">The node type.</param>
        /// <param name="refNode">The referenced node, usually used to add in the node.</param>
        /// <param name="addAttrbute">Indicates whether the referenced node should be added
        /// as attribute of the created node.</param>
        /// <returns>The newly created node.</returns>
        protected virtual ISyntaxNode CreateExpressionNode(Point position, string name, int nodeType, 
            ISyntaxNode refNode, bool addAttrbute)
        {
            // Wraps refNode, the expression parsed so far, as the first child of a new operator
            // node and stretches the new node's range back to refNode's start. This is how every
            // binary level turns 'a + b' into an Additive node named '+' with children a and b.
            // With addAttrbute the operator text is also stored as an Expression attribute; a null
            // refNode gives a bare node at position.
            ISyntaxNode node = new SyntaxNode(position, name, nodeType);
            
            if (refNode != null)
            {
                if (addAttrbute)
                    node.AddAttribute(new SyntaxAttribute(position, PythonNodeType.Expression.ToString(), name));

                node.Range.StartPoint = refNode.Position;
                node.AddChild(refNode);
            }

            return node;
        }

        /// <summary>
        /// Parses an expression.
        /// </summary>
        /// <param name="node">The node that represents the expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseExpression(ref ISyntaxNode node)
        {
            // Top of the expression grammar. An optional 'await' becomes a Modifier attribute on
            // the result and moves its start back to the keyword. Then comes either a lambda or
            // the conditional-or chain, which descends through and, equality, relational, bitwise,
            // shift, additive, multiplicative and unary levels down to primaries. node may already
            // hold an operand, as when TryParsePostPrimaryExpression continues with 'in' or 'not'.
            bool success = true;
            ISyntaxAttribute attr = null;

            if (Token == (int)PythonLexerToken.Await)
            {
                attr = new SyntaxAttribute(TokenPosition, PythonNodeType.Modifier.ToString(), TokenString);
                MoveNext();
            }

            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Lambda:
                    if (!ParseLambdaExpression(ref node))
                        success = false;
                    break;

                default:
                    if (!ParseConditionalOrExpression(ref node))
                        success = false;
                    break;
            }

            if (node != null && attr != null)
            {
                node.AddAttribute(attr);
                node.Range.StartPoint = attr.Position;
            }

            return success;
        }

        /// <summary>
        /// Makes all identifiers in the expression as local variable declarators.
        /// </summary>
        /// <param name="node">Root node.</param>
        protected virtual void MakePrimaryExpressionListAsLocalVar(ISyntaxNode node)
        {
            // Only direct LiteralExpression children become variable declarators. In 'a, b = f()'
            // both names become declarators, while in 'self.x = 1' or 'a[0] = 1' the property or
            // subscript node stays unchanged.
            if (node != null && node.HasChildren)
            {
                foreach (ISyntaxNode child in node.ChildList)
                {
                    int curNodeType = child.NodeType;
                    if (curNodeType == (int)PythonNodeType.LiteralExpression)
                    {
                        child.NodeType = (int)PythonNodeType.VariableDeclarator;
                        child.Options |= SyntaxNodeOptions.IsAttribute;
                    }
                }
            }
        }

        /// <summary>
        /// Tries to parse the syntax string as an assignment statement.
        /// </summary>
        /// <param name="node">The node that represents the expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool TryParseAssignmentStatement(ref ISyntaxNode node)
        {
            // Speculative: if no assignment operator follows the targets, success is false and
            // RestoreState rewinds, so ParseEmbeddedStatement can parse the same tokens as an
            // expression statement. Targets are a parenthesized tuple or a comma-separated list.
            // Each '=' or augmented operator names the node, adds an Assignment attribute and
            // parses a right side.
            bool success = true;
            SaveState();

            try
            {
                node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.AssignmentNode);
                SyntaxTree.Push(node);

                try
                {
                    success = true;

                    ISyntaxNode primaryExp = null;
                    ISyntaxNode tupleExp = null;

                    // Try to parse a tuple expression.
                    bool isTuple = TryParseTupleExpression(ref tupleExp, SyntaxNodeOptions.IsAttribute);

                    if (isTuple)
                        node.AddChild(tupleExp);
                    else if (!ParseTargetList(out primaryExp))
                        success = false;
                    
                    if (success)
                    {
                        // Chaining is allowed only when the first operator is a plain '='. For 'a
                        // = b = 1' the loop runs twice, and b, being followed by '=', is marked as
                        // a declarator too; for 'x += 1' the loop ends after one right side.
                        bool allowChainedAssignment = Token == (int)PythonLexerToken.Assign;

                        while (!Eof)
                        {
                            bool skipAssignments = false;
                            switch ((PythonLexerToken)Token)
                            {
                                case PythonLexerToken.Assign:
                                case PythonLexerToken.Op_mult_assign:
                                case PythonLexerToken.Op_add_assign:
                                case PythonLexerToken.Op_and_assign:
                                case PythonLexerToken.Op_mod_assign:
                                case PythonLexerToken.Op_or_assign:
                                case PythonLexerToken.Op_shift_left_assign:
                                case PythonLexerToken.Op_shift_right_assign:
                                case PythonLexerToken.Op_sub_assign:
                                case PythonLexerToken.Op_div_assign:
                                case PythonLexerToken.Op_xor_assign:
                                    node.Name = TokenString;
                                    node.AddAttribute(new SyntaxAttribute(TokenPosition, PythonNodeType.Assignment.ToString(), null));
                                    MoveNext();

                                    // Targets written as a parenthesized tuple are not converted
                                    // to declarators; only the ParseTargetList form is.
                                    if (!isTuple)
                                        MakePrimaryExpressionListAsLocalVar(primaryExp);

                                    ISyntaxNode secondaryExp = null;

                                    // A right side starting with 'yield' is parsed as a
                                    // YieldExpression instead of an expression list.
                                    if (Token == (int)PythonLexerToken.Yield)
                                    {
                                        secondaryExp = new SyntaxNode(TokenPosition, TokenString, (int)PythonNodeType.YieldExpression);
                                        success = ParseYieldExpression(secondaryExp);
                                    }
                                    else
                                    {
                                        if (!ParseExpressionList(ref secondaryExp))
                                            success = false;

                                        if (secondaryExp != null)
                                        {
                                            node.AddChild(secondaryExp);

                                            if (allowChainedAssignment && Token == (int)PythonLexerToken.Assign)
                                                MakePrimaryExpressionListAsLocalVar(secondaryExp);
                                        }
                                    }
                                    break;

                                default:
                                    // A token that is not an assignment operator makes the whole
                                    // attempt fail. This is the usual outcome for an expression
                                    // statement such as 'f(x)'.
                                    success = false;
                                    break;
                            }

                            if (!allowChainedAssignment)
                                break;

                            if (Token != (int)PythonLexerToken.Assign)
                                skipAssignments = true;
                            
                            if (skipAssignments)
                                break;
                        }
                    }
                }
                finally
                {
                    SyntaxTree.Pop();
                }

                // The range is set even on failure; in that case the caller does not add the node.
                node.Range.EndPoint = prevPosition;
            }
            finally
            {
                RestoreState(!success);
            }

            return success;
        }

        /// <summary>
        /// Search child nodes with attribute NodeType in the parent node.
        /// </summary>
        /// <param name="node">The parent node.</param>
        /// <param name="nodeType">The type of searched node.</param>
        /// <returns>Childnode when node is found; otherwise, null.</returns>
        protected virtual ISyntaxNode FindChildNode(ISyntaxNode node, int nodeType)
        {
            // Looks first with node.FindNode, then with each direct child's FindNode, and returns
            // the first hit or null.
            ISyntaxNode childNode = node.FindNode(nodeType);

            if (childNode != null)
                return childNode;

            if (node.HasChildren)
            {
                foreach (ISyntaxNode child in node.ChildList)
                {
                    childNode = child.FindNode(nodeType);
                    if (childNode != null)
                        return childNode;
                }
            }

            return childNode;
        }

        /// <summary>
        /// Parses lambda expression.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseLambdaExpression(ref ISyntaxNode node)
        {
            bool success = true;
            // For 'lambda x, y: x + y' the node is named 'lambda', the parameters up to ':' are
            // parsed speculatively into a LambdaParameterList child, and the body follows as
            // another child. If the parameter attempt fails it is rewound, and the body is parsed
            // from just after 'lambda'.
            node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.LambdaExpression, node, true);

            SyntaxTree.Push(node);
            try
            {
                // Eat identifier
                MoveNext();

                ISyntaxNode child = null;
                if (TryParseLambdaParameterOrExpression(ref child))
                {
                    if (child != null)
                        node.AddChild(child);
                }

                if (!ParseExpression(ref child))
                    success = false;

                if (child != null)
                    node.AddChild(child);
            }
            finally
            {
                SyntaxTree.Pop();
            }

            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Tries to parse parameters of lambda expression.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool TryParseLambdaParameterOrExpression(ref ISyntaxNode node)
        {
            bool success = true;
            SaveState();

            try
            {
                // Parameters are parsed as ParameterListMember nodes until a non-comma. The
                // outcome is then decided by the ':' alone, so 'lambda: 0' succeeds with an empty
                // list even though its first parameter parse failed.
                node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.LambdaParameterList);
                SyntaxTree.Push(node);    

                try
                {
                    success = true;

                    while (!Eof && Token != (int)PythonLexerToken.Close_parens)
                    {
                        if (!ParseParameterDeclaration((int)PythonNodeType.ParameterListMember))
                        {
                            success = false;
                            break;
                        }

                        if (Token != (int)PythonLexerToken.Comma)
                            break;

                        MoveNext();
                    }

                    success = Expected(PythonLexerToken.Colon);
                }
                finally
                {
                    SyntaxTree.Pop();
                }
            }
            finally
            {
                RestoreState(!success);
            }

            return success;
        }

        /// <summary>
        /// Parses conditional OR expression.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseConditionalOrExpression(ref ISyntaxNode node)
        {
            // Every binary level follows this pattern. It parses the left operand one level down;
            // if this level's operator follows, it wraps the left operand with
            // CreateExpressionNode, consumes the operator and parses the right side by recursing
            // into the same level. The recursion makes chains right-nested: 'a or b or c' becomes
            // or(a, or(b, c)).
            bool success = ParseConditionalAndExpression(ref node);
            if (Token == (int)PythonLexerToken.Or)
            {
                node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.AndOrExpression, node, true);

                MoveNext();
                
                ISyntaxNode child = null;

                if (!ParseConditionalOrExpression(ref child))
                    success = false;

                if (child != null)
                {
                    node.AddChild(child);
                }

                node.Range.EndPoint = prevPosition;
            }

            return success;
        }


        /// <summary>
        /// Parses conditional AND expression.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseConditionalAndExpression(ref ISyntaxNode node)
        {
            // Same pattern one level down, for the 'and' keyword.
            bool success = ParseEqualityExpression(ref node);

            if (Token == (int)PythonLexerToken.And)
            {
                node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.AndExpression, node, true);

                MoveNext();

                ISyntaxNode child = null;

                if (!ParseConditionalAndExpression(ref child))
                    success = false;

                if (child != null)
                    node.AddChild(child);

                node.Range.EndPoint = prevPosition;
            }

            return success;
        }

        /// <summary>
        /// Parses expression that uses ==,!= operators like "a != 'text'"
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseEqualityExpression(ref ISyntaxNode node)
        {
            // '==' and '!=' (or '<>') are handled here, above the relational level, so 'a < b ==
            // c' groups as (a < b) == c.
            bool success = ParseRelationalExpression(ref node);

            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Op_eq:
                case PythonLexerToken.Op_ne:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.EqualityExpression, node, true);

                    MoveNext();

                    ISyntaxNode child = null;

                    if (!ParseEqualityExpression(ref child))
                        success = false;

                    if (child != null)
                        node.AddChild(child);

                    node.Range.EndPoint = prevPosition;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Parses relational expression i.e comparison expression using '<', '>','>=','<=','is','in'.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseRelationalExpression(ref ISyntaxNode node)
        {
            // '<', '>', '<=' and '>=' recurse at this level. 'is' also absorbs a following 'not'
            // into the node name, and 'in' builds an InExpression. The right sides of 'is' and
            // 'in' are parsed at the relational level as well.
            bool success = ParseInclusiveOrExpression(ref node);

            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Op_lt:
                case PythonLexerToken.Op_gt:
                case PythonLexerToken.Op_le:
                case PythonLexerToken.Op_ge:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.RelationalExpression, node, true);
                    
                    MoveNext();

                    ISyntaxNode child = null;

                    if (!ParseRelationalExpression(ref child))
                        success = false;

                    if (child != null)
                        node.AddChild(child);

                    node.Range.EndPoint = prevPosition;
                    break;

                case PythonLexerToken.Is:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.IsOpExpression, node, true);
                    MoveNext();

                    if (Token == (int)PythonLexerToken.Not)
                    {
                        // The node name becomes 'is not', as in 'x is not None'.
                        node.Name = string.Format("{0} {1}", node.Name, TokenString);
                        MoveNext();
                    }

                    ISyntaxNode child2 = null;

                    if (!ParseRelationalExpression(ref child2))
                        success = false;

                    if (child2 != null)
                        node.AddChild(child2);

                    node.Range.EndPoint = prevPosition;
                    break;

                case PythonLexerToken.In:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.InExpression, node, true);
                    MoveNext();

                    ISyntaxNode child3 = null;

                    if (!ParseRelationalExpression(ref child3))
                        success = false;

                    if (child3 != null)
                        node.AddChild(child3);

                    node.Range.EndPoint = prevPosition;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Parses inclusive OR expression i.e expression using bitwise OR.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseInclusiveOrExpression(ref ISyntaxNode node)
        {
            // If the current token is on a different line from where the operand started, and the
            // token before it was not Line_Continuation, the operand is returned unchanged, so an
            // operator at the start of the next line is not joined to it. The same guard repeats
            // at every level down to multiplicative.
            int curLine = lineIndex;
            bool success = ParseExclusiveOrExpression(ref node);

            if (curLine != lineIndex && prevValidToken != (int)PythonLexerToken.LineContinuation)
                return success;
            
            if (Token == (int)PythonLexerToken.Bitwise_or)
            {
                node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.BitwiseOrAndExpression, node, true);
                
                MoveNext();

                ISyntaxNode child = null;

                if (!ParseInclusiveOrExpression(ref child))
                    success = false;

                if (child != null)
                    node.AddChild(child);

                node.Range.EndPoint = prevPosition;
            }

            return success;
        }

        /// <summary>
        /// Parses exclusive OR expression i.e expression using bitwise XOR.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseExclusiveOrExpression(ref ISyntaxNode node)
        {
            // Same line-break guard and right-nested recursion, for '^'.
            int curLine = lineIndex;
            bool success = ParseAndExpression(ref node);

            if (curLine != lineIndex && prevValidToken != (int)PythonLexerToken.LineContinuation)
                return success;
            
            if (Token == (int)PythonLexerToken.Carret)
            {
                node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.CaretAndExpression, node, true);
                
                MoveNext();

                ISyntaxNode child = null;

                if (!ParseExclusiveOrExpression(ref child))
                    success = false;

                if (child != null)
                    node.AddChild(child);

                node.Range.EndPoint = prevPosition;
            }

            return success;
        }

        /// <summary>
        /// Parses and expression.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseAndExpression(ref ISyntaxNode node)
        {
            // Bitwise '&', with the same guard; the logical 'and' keyword is handled at
            // ParseConditionalAndExpression.
            int curLine = lineIndex;
            bool success = ParseShiftExpression(ref node);

            if (curLine != lineIndex && prevValidToken != (int)PythonLexerToken.LineContinuation)
                return success;

            if (Token == (int)PythonLexerToken.Bitwise_and)
            {
                node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.BitwiseAndExpression, node, true);
                
                MoveNext();

                ISyntaxNode child = null;

                if (!ParseAndExpression(ref child))
                    success = false;

                if (child != null)
                    node.AddChild(child);

                node.Range.EndPoint = prevPosition;
            }

            return success;
        }

        /// <summary>
        /// Parses shift expression (uses «, ») here as ancestor of additive operations.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseShiftExpression(ref ISyntaxNode node)
        {
            // '<<' and '>>' are right-nested like the other levels: 'a << b << c' becomes <<(a,
            // <<(b, c)).
            int curLine = lineIndex;
            bool success = ParseAdditiveExpression(ref node);

            if (curLine != lineIndex && prevValidToken != (int)PythonLexerToken.LineContinuation)
                return success;

            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Op_shift_left:
                case PythonLexerToken.Op_shift_right:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.ShiftExpression, node, true);
                    
                    MoveNext();

                    ISyntaxNode child = null;

                    if (!ParseShiftExpression(ref child))
                        success = false;

                    if (child != null)
                        node.AddChild(child);

                    node.Range.EndPoint = prevPosition;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Parses additive expression - '+','-' operators.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseAdditiveExpression(ref ISyntaxNode node)
        {
            // The line guard matters most here: for 'x = a' followed by a line '-1', the '-' is
            // not read as a subtraction, so the second line starts its own statement.
            int curLine = lineIndex;
            bool success = ParseMultiplicativeExpression(ref node);

            if (curLine != lineIndex && prevValidToken != (int)PythonLexerToken.LineContinuation)
                return success;

            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Plus:
                case PythonLexerToken.Minus:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.AdditiveExpression, node, true);
                    
                    MoveNext();

                    ISyntaxNode child = null;

                    if (!ParseAdditiveExpression(ref child))
                        success = false;

                    if (child != null)
                        node.AddChild(child);

                    node.Range.EndPoint = prevPosition;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Parses multiplicative expression - '/','*','%' operators.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseMultiplicativeExpression(ref ISyntaxNode node)
        {
            // Star, Div, DblDiv, Percent, DblStar and Dbl_div_assign all count as operators of
            // this one level.
            int curLine = lineIndex;
            bool success = ParsePrefixedUnaryExpression(ref node);

            if (curLine != lineIndex && prevValidToken != (int)PythonLexerToken.LineContinuation)
                return success;

            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Star:
                case PythonLexerToken.Div:
                case PythonLexerToken.DblDiv:
                case PythonLexerToken.Percent:
                case PythonLexerToken.DblStar:
                case PythonLexerToken.Dbl_div_assign:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.MultiplicativeExpression, node, true);
                    
                    MoveNext();

                    ISyntaxNode child = null;

                    if (!ParseMultiplicativeExpression(ref child))
                        success = false;

                    if (child != null)
                        node.AddChild(child);

                    node.Range.EndPoint = prevPosition;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Parses prefixed unary expression - 'not','~','+','-' operators.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParsePrefixedUnaryExpression(ref ISyntaxNode node)
        {
            // 'not', '~', '+' and '-' build a PrefixedUnaryExpression whose operand is parsed at
            // this same level, so '- - x' nests twice. The node has no Expression attribute. When
            // an earlier operand is passed in through node, as from TryParsePostPrimaryExpression,
            // it becomes the first child.
            bool success = true;

            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.Not:
                case PythonLexerToken.Tilde:
                case PythonLexerToken.Plus:
                case PythonLexerToken.Minus:
                    node = CreateExpressionNode(TokenPosition, TokenString, 
                        (int)PythonNodeType.PrefixedUnaryExpression, node, false);
                    MoveNext();

                    ISyntaxNode child = null;

                    if (!ParsePrefixedUnaryExpression(ref child))
                        success = false;

                    if (child != null)
                        node.AddChild(child);

                    node.Range.EndPoint = prevPosition;
                    break;

                // For 'x not in y', the 'not' branch above recurses to this level on 'in', so the
                // result is a 'not' node with children x and in(y).
                case PythonLexerToken.In:
                    node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.InExpression, node, true);
                    MoveNext();

                    ISyntaxNode child3 = null;

                    if (!ParseRelationalExpression(ref child3))
                        success = false;

                    if (child3 != null)
                        node.AddChild(child3);

                    node.Range.EndPoint = prevPosition;
                    break;                

                default:
                    success = ParsePrimaryExpression(ref node);
                    break;
            }

            return success;
        }

        /// <summary>
        /// Parsing primary expression.
        /// </summary>
        /// <param name="node">The node that represents this method.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParsePrimaryExpression(ref ISyntaxNode node)
        {
            // A tuple is tried first because it needs a rewind on failure. Otherwise a simple
            // expression is parsed, and any trailing '.name', '[...]' or '(...)' is attached by
            // TryParsePostPrimaryExpression.
            bool success = TryParseTupleExpression(ref node, SyntaxNodeOptions.None);

            if (success)
                return success;

            success = ParseSimpleExpression(ref node);

            if (node != null)
            {
                if (!TryParsePostPrimaryExpression(ref node))
                    success = false;
            }

            return success;
        }

        /// <summary>
        /// Checks whether the current token can indicate the beginning of additional expression,
        /// parses it if so. Tuits recursively for the potential expressions.
        /// potential expressions are: member access, slicing and invocation.
        /// </summary>
        protected virtual bool TryParsePostPrimaryExpression(ref ISyntaxNode node)
        {
            bool success = true;

            while (!Eof)
            {
                // A '.', '[' or '(' continues the primary only when it is on the line where the
                // expression so far ends, so such a token at the start of the next line begins a
                // new statement. Each step replaces node with the wrapping node, so 'a.b(c)[0]'
                // nests as slicing over invocation over property over a. 'in' and 'not' hand the
                // current node to ParseExpression as its left operand.
                bool sameLine = node.Range.EndPoint.Y == TokenPosition.Y;
                switch ((PythonLexerToken)Token)
                {
                    case PythonLexerToken.Dot:
                        if (!sameLine)
                            return true;

                        if (!ParseMemberAccess(ref node))
                            success = false;
                        break;

                    case PythonLexerToken.Open_bracket:
                        if (!sameLine)
                            return true;
                        
                        if (!TryParseSlicing(ref node))
                            success = false;
                        break;

                    case PythonLexerToken.Open_parens:
                        if (!sameLine)
                            return true;
                        
                        if (!ParseInvocationExpression(ref node))
                            success = false;
                        break;

                    case PythonLexerToken.In:
                    case PythonLexerToken.Not:
                        if (!ParseExpression(ref node))
                            success = false;
                        break;

                    default:
                        return success;
                }
            }

            return success;
        }

        /// <summary>
        /// Parses invocation expression.
        /// </summary>
        /// <param name="node">The expression node (usually property expression) that represents the callee, also will be the
        /// top node in the result sub-tree.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseInvocationExpression(ref ISyntaxNode node)
        {
            bool success = true;
            ISyntaxNode oldNode = node;

            // Keep the callee's node as the root of the sub-tree.
            // This thing is quite complicated so we check example:
            // pr.g.AppendText(message);
            node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.InvocationExpression, node, false);
            // The callee node is both the first child, through CreateExpressionNode, and the
            // target of the 'Type Declaration' attribute added next; the invocation node itself is
            // named by the '(' text.
            node.Options |= SyntaxNodeOptions.IsStatic;

            AddTypeDeclaration(node, oldNode.Position, string.Empty, oldNode);

            ISyntaxNode child = null;
            success = ParseArgumentList(ref child);
                       
            if (child != null)
                node.AddChild(child);

            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Parses argument list.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseArgumentList(ref ISyntaxNode node)
        {
            bool success = true;

            // The node is created before the '(' check, so a caller always gets a node back, named
            // by the current token's text. Arguments run until ')' or a missing comma; 'f(a,)' is
            // accepted because the comma is consumed and the loop then stops on ')'.
            node = new SyntaxNode(TokenPosition, TokenString, (int)PythonNodeType.ArgumentList);

            if (Token == (int)PythonLexerToken.Open_parens)
            {
                MoveNext();

                while (!Eof && Token != (int)PythonLexerToken.Close_parens)
                {
                    ISyntaxNode child = null;
                    if (!ParseArgument(ref child))
                        success = false;

                    if (child != null)
                        node.AddChild(child);

                    if (Token != (int)PythonLexerToken.Comma)
                        break;

                    MoveNext();
                }

                if (!Expected(PythonLexerToken.Close_parens))
                    success = false;

                node.Range.EndPoint = prevPosition;
            }
            else
            {
                SyntaxError((int)PythonLexerToken.Open_parens);
                success = false;
            }

            return success;
        }


        /// <summary>
        /// Parses single argument(parameter) at invocation expression.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseArgument(ref ISyntaxNode node)
        {
            bool success = true;
            node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.Argument);
            
            bool hasName = false;
            ISyntaxNode expNode = null;

            // '*' or '**' before an argument is skipped, so '*args' and '**kw' are parsed as the
            // plain expressions after them.
            if (Token == (int)PythonLexerToken.Star || Token == (int)PythonLexerToken.DblStar)
                MoveNext();

            // An identifier followed by '=' makes a keyword argument. Otherwise the state is
            // rewound and the same tokens are parsed again as an expression. For 'f(x=1, y)' the
            // first argument is named x with child 1, and the second is the unnamed expression y.
            if (IsIdentifierToken(Token))
            {
                // Look forward to find the argument name
                SaveState();

                try
                {
                    string id;
                    if (ParseIdentifier(out id))
                    {
                        if (Token == (int)PythonLexerToken.Assign)
                        {
                            hasName = true;
                            node.Name = id;

                            // Parse an argument expression
                            MoveNext();

                            success = ParseExpression(ref expNode);
                        }
                    }
                }
                finally
                {
                    RestoreState(!hasName);
                }
            }

            if (!hasName)
            {
                expNode = null;
                success = ParseExpression(ref expNode);
                // On failure the argument's end is moved to the current token, so its range still
                // reaches the point where parsing stopped; GetInvocationNode counts arguments by
                // their end points.
                if (!success)
                    prevPosition = TokenPosition;
            }

            if (expNode != null)
            {
                // Note: If the operation is unsuccessful then we skip the
                // argument expression. We can not add the node to the tree in this case
                // because it will skip all arguments.
                node.AddChild(expNode);
            }

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parsing member access expression.
        /// </summary>
        /// <param name="node">The root node of this expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseMemberAccess(ref ISyntaxNode node)
        {
            bool success = true;
            // The left operand becomes the child of a PropertyExpression, named first by the '.'
            // text and then by the member name. When no identifier follows, as in 'obj.' while
            // typing, the node keeps '.' as its name and still gets the Name attribute, so the
            // tree has a node for the unfinished access.
            node = CreateExpressionNode(TokenPosition, TokenString, (int)PythonNodeType.PropertyExpression, node, true);
            node.Options |= SyntaxNodeOptions.IsStatic;

            // The position is taken before the dot is consumed; the Name attribute is placed
            // there.
            Point position = CurrentPosition;
            // Parse identifier
            MoveNext();

            string identifier;
            if (ParseIdentifier(out identifier))
                node.Name = identifier;
            else
                success = false;
            
            node.AddAttribute(new SyntaxAttribute(position, PythonNodeType.Name.ToString(), node.Name));
            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Indicates whether the slicing has been parsed.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected virtual bool TryParseSlicing(ref ISyntaxNode node)
        {
            bool success = true;
            // The subscript node starts as SlicingExpression and becomes ElementIndex when no
            // slice syntax appears: 'a[1]' is an element index, while 'a[1:2]' and 'a[...]' are
            // slicings.
            int index = lineIndex;

            node = CreateExpressionNode(TokenPosition, TokenString,
                (int)PythonNodeType.SlicingExpression, node, true);
            node.Options |= SyntaxNodeOptions.IsStatic;

            if (Token == (int)PythonLexerToken.Open_bracket)
            {
                MoveNext();

                ISyntaxNode slicing = null;
                bool isSlicing = true;

                success = ParseSliceList(ref slicing, ref isSlicing);
                if (slicing != null)
                    node.AddChild(slicing);

                if (!isSlicing)
                    node.NodeType = (int)PythonNodeType.ElementIndex;

                if (!Expected(PythonLexerToken.Close_bracket))
                    success = false;

                node.Range.EndPoint = prevPosition;
            }
            else
            {
                SyntaxError((int)PythonLexerToken.Open_bracket);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Parses slicing list.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <param name="isSlicing">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseSliceList(ref ISyntaxNode node, ref bool isSlicing)
        {
            // success is shared by reference across all comma-separated items and never reset, so
            // one slice among them, as in 'a[1, 2:3]', makes the whole list a slice list; with
            // none it becomes an ExpressionList. The return value is the parse result, not the
            // slicing flag.
            node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.SliceList);

            bool success = false;

            bool result = ParseChildSlice(node, ref success);

            while (!Eof && Token == (int)PythonLexerToken.Comma)
            {
                MoveNext();
                if (!ParseChildSlice(node, ref success))
                    result = false;
            }

            isSlicing = success;

            if (!isSlicing)
                node.NodeType = (int)PythonNodeType.ExpressionList;

            node.Range.EndPoint = prevPosition;
            return result;
        }

        /// <summary>
        /// Parses slice child expression.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <param name="useSlicing">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseChildSlice(ISyntaxNode node, ref bool useSlicing)
        {
            ISyntaxNode child = null;
            bool success = ParseSliceExpression(ref child, ref useSlicing);
            if (child != null)
                node.AddChild(child);
            return success;
        }

        /// <summary>
        /// Parses slice parameters.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <param name="useSlicing">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseSliceExpression(ref ISyntaxNode node, ref bool useSlicing)
        {
            // Handles '...', 'lower', 'lower:', 'lower:upper', ':upper' and 'lower:upper:step',
            // adding each part that is present as a child in order. Any colon or an ellipsis sets
            // useSlicing. The upper part is skipped when ']' follows the colon, so 'a[1:]' ends
            // there.
            node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.SliceExpression);
            
            bool success = true;

            if (Token == (int)PythonLexerToken.Ellipsis)
            {
                ISyntaxNode child = null;

                child = new SyntaxNode(TokenPosition, TokenString, (int)PythonNodeType.LiteralExpression);
                MoveNext();

                node.AddChild(child);
                useSlicing = true;
            }
            else
            {
                if (Token != (int)PythonLexerToken.Colon)
                {
                    ParseChildExpression(node);
                }

                if (Token == (int)PythonLexerToken.Colon)
                {
                    useSlicing = true;
                    MoveNext();
                    if (Token != (int)PythonLexerToken.Close_bracket)
                    {
                        if (!ParseChildExpression(node))
                            success = false;

                        if (Token == (int)PythonLexerToken.Colon)
                        {
                            MoveNext();
                            if (!ParseChildExpression(node))
                                success = false;
                        }
                    }
                }
            }

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parse simple expression such as literal, identifiers, lambda.
        /// </summary>
        /// <param name="node">The root node of this expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseSimpleExpression(ref ISyntaxNode node)
        {
            bool success = true;

            // Literals, the keywords True, False and None, and identifiers become
            // LiteralExpression leaves. Identifiers are marked IsStatic, while other literals
            // carry a 'Type Specifier' attribute holding the token number.
            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.False:
                case PythonLexerToken.None:
                case PythonLexerToken.True:
                case PythonLexerToken.Integer_Literal:
                case PythonLexerToken.Float_Literal:
                case PythonLexerToken.Double_Literal:
                case PythonLexerToken.Imag_Literal:
                case PythonLexerToken.Character_Literal:
                case PythonLexerToken.String_Literal:
                case PythonLexerToken.Byte_Literal:
                case PythonLexerToken.Identifier_Literal:
                case PythonLexerToken.Method_Literal:
                case PythonLexerToken.Type_Literal:
                    node = new SyntaxNode(TokenPosition, TokenString,
                        (int)PythonNodeType.LiteralExpression, IsIdentifierToken(Token) ? 
                        SyntaxNodeOptions.IsStatic : SyntaxNodeOptions.None);

                    if (!IsIdentifierToken(Token))
                        node.AddAttribute(new SyntaxAttribute(TokenPosition,
                            "Type Specifier", Token));

                    MoveNext();
                    node.Range.EndPoint = prevPosition;
                    break;

                // Each bracket type selects its display form. A '(' reaching this point is not a
                // tuple, because ParsePrimaryExpression has already tried that.
                case PythonLexerToken.Open_parens:
                    success = ParseParenthesizedExpression(ref node);
                    break;

                case PythonLexerToken.Open_bracket:
                    success = ParseListDisplayExpression(ref node);
                    break;

                case PythonLexerToken.Open_brace:
                    success = ParseDictDisplayExpression(ref node);
                    break;

                case PythonLexerToken.Cav:
                    success = ParseStringConversionExpression(ref node);
                    break;

                default:
                    if (IsIdentifierToken(Token))
                    {
                        node = new SyntaxNode(TokenPosition, TokenString,
                            (int)PythonNodeType.LiteralExpression, SyntaxNodeOptions.IsStatic);
                        MoveNext();
                        node.Range.EndPoint = prevPosition;
                    }
                    else
                    {
                        // An unexpected token is reported and then consumed, which keeps the parse
                        // moving: loops such as ParseClassBody and ParseStatementList would
                        // otherwise call ParseStatement on the same token again and again.
                        success = false;
                        SyntaxError();
                        MoveNext();
                    }
                    break;
            }
            return success;
        }

        /// <summary>
        /// Parses parenthesized expression.
        /// </summary>
        /// <param name="node">The root node of this expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseParenthesizedExpression(ref ISyntaxNode node)
        {
            // '(yield x)' turns the node into a YieldExpression; anything else becomes an
            // expression-list child. The ')' is required either way, and a missing one is reported
            // without consuming the current token.
            bool success = true;
            if (Token == (int)PythonLexerToken.Open_parens)
            {
                node = new SyntaxNode(TokenPosition, TokenString, (int)PythonNodeType.ParenthesizedExpression);
                MoveNext();
                if (Token == (int)PythonLexerToken.Yield)
                {
                    node.NodeType = (int)PythonNodeType.YieldExpression;
                    success = ParseYieldExpression(node);
                }
                // '()' is an empty tuple: nothing to parse before the closing parenthesis.
                else if (Token != (int)PythonLexerToken.Close_parens)
                {
                    ISyntaxNode child = null;
                    success = ParseExpressionList(ref child);

                    if (child != null)
                    {
                        node.Options |= SyntaxNodeOptions.IsStatic;
                        node.AddChild(child);
                    }
                }

                if (!Expected(PythonLexerToken.Close_parens))
                    success = false;

                node.Range.EndPoint = prevPosition;
            }
            else
            {
                SyntaxError((int)PythonLexerToken.Open_parens);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Parses yield expression.
        /// </summary>
        /// <param name="node">The root node of this expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseYieldExpression(ISyntaxNode node)
        {
            // Consumes 'yield' and parses the yielded values as one expression-list child.
            bool success = true;
            MoveNext();
            ISyntaxNode childNode = null;
            success = ParseExpressionList(ref childNode);

            if (childNode != null)
                node.AddChild(childNode);

            return success;
        }

        /// <summary>
        /// Parses list display expression.
        /// </summary>
        /// <param name="node">The root node of this expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseListDisplayExpression(ref ISyntaxNode node)
        {
            // '[]' has no child. Otherwise the elements are parsed as an expression list, and a
            // following 'for' makes it a comprehension: ParseForStatement(true) runs with the list
            // node pushed, so the For node, its target and any 'if' filter land under the list.
            // Traced on '[x*2 for x in xs if x]': an ExpressionList holding x*2, then a For with
            // initializer x, iterable xs and an IfStatement holding x.
            bool success = true;
            if (Token == (int)PythonLexerToken.Open_bracket)
            {
                node = new SyntaxNode(TokenPosition, TokenString, (int)PythonNodeType.ListDisplayExpression);
                MoveNext();
                if (Token != (int)PythonLexerToken.Close_bracket)
                {
                    ISyntaxNode child = null;
                    success = ParseExpressionList(ref child);
                    if (child != null)
                        node.AddChild(child);

                    if (Token == (int)PythonLexerToken.For)
                    {
                        SyntaxTree.Push(node);
                        try
                        {
                            ParseForStatement(true);
                        }
                        finally
                        {
                            SyntaxTree.Pop();
                        }
                    }
                }
                if (!Expected(PythonLexerToken.Close_bracket))
                    success = false;

                node.Range.EndPoint = prevPosition;
            }
            else
            {
                SyntaxError((int)PythonLexerToken.Open_bracket);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Parses dict display expression.
        /// </summary>
        /// <param name="node">The root node of this expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseDictDisplayExpression(ref ISyntaxNode node)
        {
            bool success = true;
            if (Token == (int)PythonLexerToken.Open_brace)
            {
                // TryParseKeyDatumList decides between key-value pairs and plain elements and
                // returns the matching list node as the only child; the brace node's type is
                // chosen from its flag.
                node = new SyntaxNode(TokenPosition, TokenString, (int)PythonNodeType.DictDisplayExpression);
                MoveNext();

                // '{}' is an empty dict: nothing to parse before the closing brace.
                if (Token != (int)PythonLexerToken.Close_brace)
                {
                    ISyntaxNode child = null;
                    bool isKeyDatum;
                    success = TryParseKeyDatumList(ref child, out isKeyDatum);
                    if (!isKeyDatum)
                        node.NodeType = (int)PythonNodeType.SetDisplayExpression;

                    if (child != null)
                        node.AddChild(child);
                }

                if (!Expected(PythonLexerToken.Close_brace))
                    success = false;
                node.Range.EndPoint = prevPosition;
            }
            else
            {
                SyntaxError((int)PythonLexerToken.Open_brace);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Parses string conversion expression.
        /// </summary>
        /// <param name="node">The root node of this expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseStringConversionExpression(ref ISyntaxNode node)
        {
            bool success = true;
            if (Token == (int)PythonLexerToken.Cav)
            {
                // For '`x`', x is parsed as an expression list between the two backtick tokens.
                node = new SyntaxNode(TokenPosition, TokenString, (int)PythonNodeType.StringConversionExpression);
                MoveNext();

                ISyntaxNode child = null;
                success = ParseExpressionList(ref child);
                if (child != null)
                    node.AddChild(child);

                if (!Expected(PythonLexerToken.Cav))
                    success = false;
                node.Range.EndPoint = prevPosition;
            }
            else
            {
                SyntaxError((int)PythonLexerToken.Cav);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Parses statement list.
        /// </summary>
        /// <param name="parentNode">The parent of node with this statements.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseStatementList(ISyntaxNode parentNode)
        {
            bool success = true;
			// Statements continue until Eof or until IsBlockEnd finds a token not indented past
			// parentNode.
			while (!Eof && !IsBlockEnd(parentNode))
			{
                if (!ParseStatement())
                    success = false;
			}

            return success;
        }

        /// <summary>
        /// Parses syntax statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseStatement()
        {
            bool success = true;

            success = ParseEmbeddedStatement();

            // A statement may be followed by ';', which is consumed, so 'a = 1; b = 2' parses as
            // two statements.
            if (Token == (int)PythonLexerToken.Semicolon)
                MoveNext();

            return success;
        }

        /// <summary>
        /// Parses syntax embedded statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseEmbeddedStatement()
        {
            // Dispatches on the statement keyword. Anything else is first tried as an assignment
            // and, if that rewinds, parsed as an expression statement.
            switch ((PythonLexerToken)Token)
            {
                case PythonLexerToken.If:
                    return ParseIfStatement();

                case PythonLexerToken.While:
                    return ParseWhileStatement();

                case PythonLexerToken.For:
                    return ParseForStatement();

                case PythonLexerToken.Try:
                    return ParseTryStatement();
                
                case PythonLexerToken.With:
                    return ParseWithStatement();

                case PythonLexerToken.Assert:
                    return ParseAssertStatement();

                case PythonLexerToken.Pass:
                    return ParsePassStatement();
                
                case PythonLexerToken.Del:
                    return ParseDelStatement();

                case PythonLexerToken.Return:
                    return ParseReturnStatement();
                
                case PythonLexerToken.Yield:
                    return ParseYieldStatement();
                
                case PythonLexerToken.Raise:
                    return ParseRaiseStatement();

                case PythonLexerToken.Break:
                    return ParseBreakStatement();
                
                case PythonLexerToken.Continue:
                    return ParseContinueStatement();
                
                case PythonLexerToken.Import:
                    return ParseImportsStatement();

                case PythonLexerToken.From:
                    // 'from' is tried as 'from module import names'. If it is not that form, the
                    // attempt has been rewound, so the 'from' token is consumed here to keep the
                    // caller's loop moving, and the statement counts as failed.
                    bool isImport = false;
                    bool success = TryParseImportsStatement(out isImport);
                    if (!isImport)
                    {
                        success = false;
                        MoveNext();
                    }

                    return success;
                    
                case PythonLexerToken.Global:
                    return ParseGlobalStatement();
                
                case PythonLexerToken.Exec:
                    return ParseExecStatement();
                
                default:
                    ISyntaxNode node = null;
                    // The assignment node is added only on success; on failure
                    // TryParseAssignmentStatement has already rewound.
                    if (TryParseAssignmentStatement(ref node))
                    {
                        AddNode(node);
                        return true;
                    }

                    return ParseExpressionStatement();
            }
        }

        /// <summary>
        /// Parses syntax expression statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseExpressionStatement()
        {
            bool success = true;
            // The ExpressionNode wrapper is added before parsing, so it stays in the tree even
            // when the expression fails.
            ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty,
                (int)PythonNodeType.ExpressionNode, SyntaxNodeOptions.IsLocal);

            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                success = ParseStatementExpression();
            }
            finally
            {
                SyntaxTree.Pop();
            }

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses if statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseIfStatement(bool inComprehension = false)
        {
            bool success = true;
            // An 'if' directly under an else node also gets IsDeclaration and DesignTimeVisible.
            // The condition is the first child. With inComprehension only the condition is parsed,
            // as the filter of a list comprehension.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString, 
                (int)PythonNodeType.IfStatement,
                SyntaxTree.Current.NodeType != (int)PythonNodeType.ElseStatement ? 
                SyntaxNodeOptions.IsLocal :
                SyntaxNodeOptions.IsDeclaration | SyntaxNodeOptions.DesignTimeVisible | SyntaxNodeOptions.IsLocal);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                ISyntaxNode expNode = null;
                if (!ParseExpression(ref expNode))
                    success = false;
                if (expNode != null)
                    node.AddChild(expNode);

                if (!inComprehension)
                {
                    // An 'elif' or 'else' right after the condition on the same line marks the
                    // single-line form: no block is parsed for the if itself, and the branches
                    // parse plain statement lists instead of colon blocks.
                    bool isSingleLine = IsSigneLineIfStatementNext(node);

                    if (!isSingleLine && !ParseBlock(node))
                        success = false;

                    while (!Eof && (Token == (int)PythonLexerToken.Elif || Token == (int)PythonLexerToken.Else))
                    {
                        if (Token == (int)PythonLexerToken.Elif)
                        {
                            if (!ParseElseIfStatement(isSingleLine))
                                success = false;
                        }
                        else
                        {
                            if (!ParseElseStatement(isSingleLine))
                                success = false;

                            // There can be only one else
                            break;
                        }
                    }
                }

                // ParseBlock placed a DefinitionScopeEnd on this node at the end of the if body.
                // It is moved to the end of the last elif or else, so the scope covers the whole
                // chain.
                ISyntaxAttribute attr = node.FindAttribute(SyntaxConsts.DefinitionScopeEnd);
                if (attr != null)
                    attr.Position = prevPosition;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses else if statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseElseIfStatement(bool singleLine = false)
        {
            bool success = true;
            // The elif node is added under the pushed if node, with a SuppressReparsingScope
            // attribute at the keyword.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString, 
                (int)PythonNodeType.ElifStatement, SyntaxNodeOptions.DesignTimeVisible);
            node.AddAttribute(new SyntaxAttribute(TokenPosition, SyntaxConsts.SuppressReparsingScope, null));
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                ISyntaxNode expNode = null;
                if (!ParseExpression(ref expNode))
                    success = false;
                if (expNode != null)
                    node.AddChild(expNode);

                if (singleLine)
                {
                    if (!ParseStatementList(node))
                        success = false;
                }
                else
                {
                    if (!ParseBlock(node))
                        success = false;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses else statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseElseStatement(bool singleLine = false)
        {
            bool success = true;
            // DesignTimeVisible only when the else belongs directly to an if; else branches of
            // while, for and try get no options.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.ElseStatement, SyntaxTree.Current.NodeType == (int)PythonNodeType.IfStatement ?
                SyntaxNodeOptions.DesignTimeVisible : SyntaxNodeOptions.None);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                if (singleLine)
                {
                    if (!ParseStatementList(node))
                        success = false;
                }
                else
                {
                    if (!ParseBlock(node))
                        success = false;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses while statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseWhileStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString, 
                (int)PythonNodeType.WhileStatement, SyntaxNodeOptions.IsDeclaration | SyntaxNodeOptions.IsLocal);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                ISyntaxNode expNode = null;
                if (!ParseExpression(ref expNode))
                    success = false;
                if (expNode != null)
                    node.AddChild(expNode);

                if (!ParseBlock(node))
                    success = false;

                // The loop's else clause is considered only when the body parsed successfully. The
                // scope end is then moved past it, as in the if chain.
                if (success)
                {
                    if (Token == (int)PythonLexerToken.Else && !ParseElseStatement())
                        success = false;
                }

                ISyntaxAttribute attr = node.FindAttribute(SyntaxConsts.DefinitionScopeEnd);
                if (attr != null)
                    attr.Position = prevPosition;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses for statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseForStatement(bool inComprehension = false)
        {
            bool success = true;
            // 'for target in iterable:' is followed by a block, or, in a comprehension, by an
            // optional 'if' filter instead. All parts become children of the pushed ForStatement.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.ForStatement, SyntaxNodeOptions.IsLocal);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                if (!ParseForInitializer())
                    success = false;

                if (Expected(PythonLexerToken.In))
                {
                    if (!ParseStatementExpressionList())
                        success = false;

                    Point position = TokenPosition;

                    if (inComprehension)
                    {
                        if (Token == (int)PythonLexerToken.If)
                        {
                            if (!ParseIfStatement(true))
                                success = false;
                        }
                    }
                    else
                    {
                        if (!ParseBlock(node))
                            success = false;
                    }
                }
                else
                    success = false;

                if (success)
                {
                    if (Token == (int)PythonLexerToken.Else && !ParseElseStatement())
                        success = false;
                }

                ISyntaxAttribute attr = node.FindAttribute(SyntaxConsts.DefinitionScopeEnd);
                if (attr != null)
                    attr.Position = prevPosition;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses for initializer expression.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseForInitializer()
        {
            bool success = true;
            // Targets are first tried as plain comma-separated names, each becoming a
            // VariableDeclarator. If that fails, as for '(a, b)', the state is rewound and the
            // targets are parsed as an expression list instead.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString, 
                (int)PythonNodeType.ForInitializer);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                SaveState();

                try
                {
                    success = ParseVariableDeclaration(null, (int)PythonNodeType.VariableDeclarator);
                }
                finally
                {
                    RestoreState(!success);
                }
                
                if (!success)
                    success = ParseStatementExpressionList();
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
            
        }

        /// <summary>
        /// Parses a variable declaration. Returns true if at least one declarator is parsed.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <param name="nodeType">The node type.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseVariableDeclaration(ISyntaxAttributes attrs, int nodeType)
        {
            // The last parsed declarator is discarded here; callers that need it use the ref
            // overload.
            ISyntaxNode child = null;
            return ParseVariableDeclaration(attrs, nodeType, ref child);
        }


        /// <summary>
        /// Parses a variable declaration. Returns true if at least one declarator is parsed.
        /// </summary>
        /// <param name="node">The node with variable declaration.</param>
        /// <param name="nodeType">The node type.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool TryParseVariableDeclaration(ref ISyntaxNode node, int nodeType)
        {
            // Same as the ref overload, but the state is rewound when any name fails.
            bool success = true;

            SaveState();
            try
            {
                success = ParseVariableDeclaration(null, nodeType, ref node);
            }
            finally
            {
                RestoreState(!success);
            }

            return success;
        }

        /// <summary>
        /// Parses a variable declarator.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseVariableDeclarator()
        {
            bool success = true;
            // Only '=' starts an initializer. The VariableInitializer node is pushed, so the value
            // expression added by ParseVariableInitializer lands under it. Without '=' nothing is
            // consumed and false is returned.
            if (Token == (int)PythonLexerToken.Assign)
            {
                ISyntaxNode expNode = null;
                ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString, 
                    (int)PythonNodeType.VariableInitializer);

                int op = 0;
                AddNode(node);
                SyntaxTree.Push(node);
                try
                {
                    MoveNext();

                    op = Token;
                    if (!ParseVariableInitializer(ref expNode))
                        success = false;
                }
                finally
                {
                    SyntaxTree.Pop();
                }
                node.Range.EndPoint = prevPosition;
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Parses a variable initializer.
        /// </summary>
        /// <param name="child">The current node.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseVariableInitializer(ref ISyntaxNode child)
        {
            bool success = true;

            // The expression node is both returned through child and added under
            // SyntaxTree.Current.
            success = ParseExpression(ref child);

            if (child != null)
                AddNode(child);

            return success;
        }

        /// <summary>
        /// Parses a variable declaration.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <param name="node">The current node.</param>
        /// <param name="nodeType">The node type.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseVariableDeclaration(ISyntaxAttributes attrs, 
            int nodeType, ref ISyntaxNode node)
        {
            // Parses 'a, b, c' into one declarator per name, added under the current node; node
            // ends up as the last one. success turns false when any item is not an identifier,
            // even if earlier ones parsed, and the loop still moves on while a comma follows.
            bool success = true;

            do
            {
                string identifier;

                Point identPos = TokenPosition;

                if (ParseIdentifier(out identifier))
                {
                    node = new SyntaxNode(identPos, identifier, nodeType, SyntaxNodeOptions.IsAttribute |
                        SyntaxNodeOptions.IsStatic | SyntaxNodeOptions.IsLocal);

                    AddNode(node);

                    if (attrs != null)
                        node.AddAttributes(attrs);

                    node.Range.EndPoint = prevPosition;
                }
                else
                    success = false;

                if (Token != (int)PythonLexerToken.Comma)
                    break;

                MoveNext();
            }
            while (!Eof);

            return success;
        }

        /// <summary>
        /// Parses statement expression.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseStatementExpression()
        {
            // The expression is added to the current node only when a node was produced.
            ISyntaxNode child = null;
            bool success = ParseExpression(ref child);
            if (child != null)
                AddNode(child);
            return success;
        }

        /// <summary>
        /// Parses statement expression list.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseStatementExpressionList()
        {
            bool success = true;
            // A comma at the end of a line ends the list, because the line is compared after the
            // comma is consumed. For 'return a,' followed by 'b' on the next line, b is not part
            // of the list.
            int index = lineIndex;

            ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, 
                (int)PythonNodeType.ExpressionList);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                success = ParseStatementExpression();

                while (Token == (int)PythonLexerToken.Comma)
                {
                    MoveNext();

                    if (index != lineIndex)
                        break;
                    
                    if (!ParseStatementExpression())
                    success = false;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses child slice expression.
        /// </summary>
        /// <param name="node">Node to add parsed child expression.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseChildExpression(ISyntaxNode node)
        {
            ISyntaxNode child = null;
            bool success = ParseExpression(ref child);
            if (child != null)
                node.AddChild(child);
            return success;
        }

        /// <summary>
        /// Parses expression list.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseExpressionList(ref ISyntaxNode node)
        {
            // Builds a detached ExpressionList for the caller to add. A comma followed by ')' ends
            // the list, so '(a, b,)' keeps two items; unlike ParseStatementExpressionList, no line
            // check is made.
            node = new SyntaxNode(TokenPosition, string.Empty, 
                (int)PythonNodeType.ExpressionList);

            bool success = ParseChildExpression(node);
            while (!Eof && (Token == (int)PythonLexerToken.Comma))
            {
                MoveNext();
                if (Token == (int)PythonLexerToken.Close_parens)
                    break;
                if (!ParseChildExpression(node))
                    success = false;
            }

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses expression list.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseTargetList(out ISyntaxNode node)
        {
            bool success = true;

            // Targets are added and pushed under the current node, which in
            // TryParseAssignmentStatement is the assignment node, so every target expression lands
            // in this list.
            node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.ExpressionList);
            AddNode(node);
            SyntaxTree.Push(node);

            try
            {
                success = ParseChildExpression(node);

                while (!Eof && (Token == (int)PythonLexerToken.Comma))
                {
                    MoveNext();
                    if (!ParseChildExpression(node))
                        success = false;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses key datum.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseKeyDatum(ref ISyntaxNode node)
        {
            // Key, ':' and value become two children of one KeyDatum node. A missing colon is
            // reported, and the value is still parsed from the current token.
            node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.KeyDatum);

            bool success = ParseChildExpression(node);

            if (!Expected(PythonLexerToken.Colon))
                success = false;

            if (!ParseChildExpression(node))
                success = false;

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses expression list.
        /// </summary>
        /// <param name="node">Node to fill.</param>
        /// <param name="isKeyDatum">Notes that node is key datum.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool TryParseKeyDatumList(ref ISyntaxNode node, out bool isKeyDatum)
        {
            // The first element is parsed speculatively to see whether ':' follows. The restore
            // flag is the reverse of the other Try methods: the state is rewound for a key-value
            // list, so ParseKeyDatum can start again from the key, and kept otherwise, so the
            // parsed element is reused as the first item. '{"a": 1, "b": 2}' yields KeyDatum
            // children; '{1, 2}' yields an ExpressionList.
            bool success = true;
            int index = lineIndex;

            node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.KeyDatumList);
            ISyntaxNode child = null;
            SaveState();
            isKeyDatum = false;

            try
            {
                success = ParseExpression(ref child);
                isKeyDatum = Token == (int)PythonLexerToken.Colon;
            }
            finally
            {
                RestoreState(isKeyDatum);
            }

            if (isKeyDatum)
            {
                child = null;
                ParseKeyDatum(ref child);
                if (child != null)
                    node.AddChild(child);

                while (!Eof && Token == (int)PythonLexerToken.Comma)
                {
                    MoveNext();
                    child = null;
                    if (!ParseKeyDatum(ref child))
                        success = false;
                    if (child != null)
                        node.AddChild(child);
                }
            }
            else
            {
                if (child != null)
                    node.AddChild(child);

                node.NodeType = (int)PythonNodeType.ExpressionList;

                while (!Eof && Token == (int)PythonLexerToken.Comma)
                {
                    MoveNext();
                    if (!ParseChildExpression(node))
                        success = false;
                }
            }

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses try statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseTryStatement()
        {
            // After the try block an 'except' or 'finally' must follow, and a try with neither
            // counts as failed. The except path also takes care of the optional else and finally.
            bool success = true;

            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString, 
                (int)PythonNodeType.TryStatement, SyntaxNodeOptions.IsDeclaration | SyntaxNodeOptions.IsLocal);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                if (!ParseBlock(node))
                    success = false;

                // Look for except and finally sections.
                switch ((PythonLexerToken)Token)
                {
                    case PythonLexerToken.Except:
                        if (!ParseExceptStatements())
                        {
                            success = false;
                            break;
                        }
                        break;

                    case PythonLexerToken.Finally:
                        if (!ParseFinallyStatement())
                        {
                            success = false;
                            break;
                        }
                        break;

                    default:
                        success = false;
                        break;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses except statements.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseExceptStatements()
        {
            bool success = true;

            // All consecutive 'except' clauses are parsed before the optional 'else' and 'finally'
            // are looked for.
            while (Token == (int)PythonLexerToken.Except)
                success = ParseExceptStatement();

            // Parse else
            if (Token == (int)PythonLexerToken.Else && !ParseElseStatement())
                success = false;

            // Parse final statement
            if (Token == (int)PythonLexerToken.Finally && !ParseFinallyStatement())
                success = false;

            return success;
        }

        /// <summary>
        /// Parses except statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseExceptStatement()
        {
            bool success = true;

            // Directly under a try the node is DesignTimeVisible, elsewhere IsLocal. A bare
            // 'except:' goes straight to the block.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.ExceptStatement,
                SyntaxTree.Current.NodeType != (int)PythonNodeType.TryStatement ?
                SyntaxNodeOptions.IsLocal : SyntaxNodeOptions.DesignTimeVisible);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                if (Token != (int)PythonLexerToken.Colon)
                {
                    string qualifier;
                    Point identPos = TokenPosition;
                    ISyntaxNode typeQualNode = null;
                    ISyntaxNode identNode = null;

                    // The exception type after 'except' becomes a VariableDeclarator child named
                    // by its dotted text, with Name and qualified-identifier attributes. A partly
                    // parsed name such as 'os.' still produces the node, because its text is
                    // non-empty.
                    if (ParseQualifiedIdentifier(out qualifier, out typeQualNode) || qualifier != string.Empty)
                    {
                        identNode = new SyntaxNode(identPos, qualifier, (int)PythonNodeType.VariableDeclarator,
                            SyntaxNodeOptions.IsAttribute | SyntaxNodeOptions.IsStatic);
                        identNode.AddAttribute(new SyntaxAttribute(identPos,
                            PythonNodeType.Name.ToString(), qualifier));

                        AddNameDeclaration(identNode, identPos, qualifier, typeQualNode);
                        node.AddChild(identNode);
                    }

                    if (Token == (int)PythonLexerToken.As)
                    {
                        MoveNext();

                        string name;
                        ISyntaxNode varTypeNode;
                        if (!ParseType(out name, out varTypeNode))
                            success = false;

                        if (name != string.Empty && identNode != null)
                            AddTypeDeclaration(identNode, identPos, name, varTypeNode);
                    }
                }

                success = ParseBlock(node);
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses finally statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseFinallyStatement()
        {
            bool success = true;

            // As with except, the node is DesignTimeVisible under a try and IsLocal elsewhere; the
            // body is a normal colon block.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.FinallyStatement,
                SyntaxTree.Current.NodeType != (int)PythonNodeType.TryStatement ?
                SyntaxNodeOptions.IsLocal : SyntaxNodeOptions.DesignTimeVisible);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                success = ParseBlock(node);
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses with statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseWithStatement()
        {
            bool success = true;
            // 'with a as b, c:' parses each item as its own WithItem node, then a single block for
            // the whole statement.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.WithStatement, SyntaxNodeOptions.IsLocal);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                while (!Eof)
                {
                    if (!ParseWithItem())
                        success = false;
                    if (Token != (int)PythonLexerToken.Comma)
                        break;
                    MoveNext();
                }

                if (!ParseBlock(node))
                    success = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses with statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseWithItem()
        {
            bool success = true;
            // The context expression and, after 'as', the target are both added as expression
            // children of the item.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.WithItem);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                if (!ParseStatementExpression())
                    success = false;
                if (Token == (int)PythonLexerToken.As)
                {
                    MoveNext();
                    if (!ParseStatementExpression())
                        success = false;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses assert statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseAssertStatement()
        {
            bool success = true;
            // The node type is ThrowStatement. The condition and the optional message are parsed
            // as comma-separated expressions under it, so 'assert x, "msg"' gives two children.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.ThrowStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                while (!Eof)
                {
                    if (!ParseStatementExpression())
                        success = false;

                    if (Token != (int)PythonLexerToken.Comma)
                        break;

                    MoveNext();
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses pass statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParsePassStatement()
        {
            bool success = true;
            // A leaf node covering only the keyword.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.PassStatement);
            AddNode(node);
            MoveNext();
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses del statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseDelStatement()
        {
            bool success = true;
            // The deleted targets form one expression list, e.g. 'del a, b[0]'.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.DelStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                if (!ParseStatementExpressionList())
                    success = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses print statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParsePrintStatement()
        {
            bool success = true;
            // Requires the parenthesized form 'print(...)'. Without '(' the error names
            // Open_parens and nothing after 'print' is consumed.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.PrintStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                MoveNext();

                if (Token == (int)PythonLexerToken.Open_parens)
                {
                    MoveNext();

                    if (!ParseStatementExpressionList())
                        success = false;

                    if (!Expected(PythonLexerToken.Close_parens))
                        success = false;
                }
                else
                {
                    SyntaxError((int)PythonLexerToken.Open_parens);
                    success = false;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses return statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseReturnStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.ReturnStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                // The value is parsed only when the next token is on the same line as 'return', so
                // a bare 'return' at the end of a line does not take the next statement as its
                // value.
                int index = lineIndex;
                MoveNext();

                if (index == lineIndex && !ParseStatementExpressionList())
                    success = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses yield statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseYieldStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.YieldStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                // The yielded values are always parsed, without a same-line check.
                MoveNext();

                if (!ParseStatementExpressionList())
                    success = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses raise statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseRaiseStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.RaiseStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                // Same line test as return: a bare 'raise' does not read the next line as its
                // operand.
                int index = lineIndex;
                MoveNext();

                if (index == lineIndex && !ParseStatementExpressionList())
                    success = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses break statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseBreakStatement()
        {
            bool success = true;
            // Break and continue are leaf nodes covering just the keyword.
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.BreakStatement);
            AddNode(node);

            MoveNext();

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses continue statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseContinueStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.ContinueStatement);
            AddNode(node);

            MoveNext();

            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses imports statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseImportsStatement()
        {
            // Creates an unnamed Imports node for 'import a, b' and shares the list parsing with
            // the 'from' form, which passes a named node instead.
            ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty, 
                (int)PythonNodeType.Imports);
            AddNode(node);
            return ParseImportsStatement(node);
        }

        /// <summary>
        /// Parses imports statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseImportsStatement(ISyntaxNode node)
        {
            bool success = true;
            SyntaxTree.Push(node);
            try
            {
                // The starting line: another item is parsed only while the list stays on this line
                // and a comma follows.
                int index = lineIndex;
                MoveNext();
                // A '(' right after 'import' opens a parenthesized name list, which must end with
                // ')'.
                bool needClose = Token == (int)PythonLexerToken.Open_parens;

                if (needClose)
                    MoveNext();

                while (!Eof)
                {
                    if (!ParseImportStatement())
                        success = false;

                    if (index != lineIndex || Token != (int)PythonLexerToken.Comma)
                        break;
                    
                    MoveNext();
                }

                if (needClose)
                    Expected(PythonLexerToken.Close_parens);
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses import statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseImportStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, string.Empty,
                (int)PythonNodeType.Import, SyntaxNodeOptions.IsAttribute | SyntaxNodeOptions.IsStatic);
            AddNode(node);

            // '*', as in 'from m import *', gives a node named '*' without IsStatic. Otherwise the
            // dotted name is stored with Name and qualified-identifier attributes, and 'as alias'
            // adds an ImportAlias child.
            if (Token == (int)PythonLexerToken.Star)
            {
                node.Name = TokenString;
                MoveNext();
                node.Options &= ~SyntaxNodeOptions.IsStatic;
                node.Range.EndPoint = prevPosition;
            }
            else
            {
                Point identPos = TokenPosition;
                string name;
                ISyntaxNode typeQualNode = null;
                if (ParseQualifiedIdentifier(out name, out typeQualNode) || name != string.Empty)
                {
                    node.Name = name;
                    AddNameDeclaration(node, identPos, name, typeQualNode);

                    if (Token == (int)PythonLexerToken.As)
                    {
                        MoveNext();

                        string alias;
                        Point aliasPos = TokenPosition;
                        if (ParseIdentifier(out alias))
                        {
                            ISyntaxNode varDeclNode = new SyntaxNode(aliasPos, alias,
                                (int)PythonNodeType.ImportAlias);
                            node.AddChild(varDeclNode);
                        }
                        else
                            success = false;
                    }
                    node.Range.EndPoint = prevPosition;
                }
                else
                {
                    success = false;
                    // This branch runs only when no name text at all was read. The node is kept,
                    // placed at prevPosition and ending at the current token, so it covers the gap
                    // after the keyword.
                    node.Position = new Point(prevPosition.X, prevPosition.Y);
                    node.Range.EndPoint = TokenPosition;
                }
            }
            return success;
        }

        /// <summary>
        /// Try to parse 'from std import circle' statement.
        /// </summary>
        /// <param name="parsed">Returns True if try operation is succeed; otherwise false.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool TryParseImportsStatement(out bool parsed)
        {
            // Speculatively reads 'from module import ...': an 'import' keyword must follow the
            // dotted module name. Then an Imports node named by the module is added, and
            // ParseImportsStatement(node) consumes 'import' and parses the names. For 'from
            // os.path import join as j' the node is 'os.path' with one Import child 'join' that
            // carries alias 'j'.
            bool success = true;
            Point position = TokenPosition;
            string identifier = string.Empty;
            ISyntaxNode typeQualNode = null;

            parsed = true;

            SaveState();
            try
            {
                MoveNext();

                Point identPos = TokenPosition;
                if (ParseQualifiedIdentifier(out identifier, out typeQualNode) || identifier != string.Empty)
                {
                    success = Token == (int)PythonLexerToken.Import;
                    if (success)
                    {
                        ISyntaxNode node = new SyntaxNode(position, identifier,
                            (int)PythonNodeType.Imports, SyntaxNodeOptions.IsAttribute | SyntaxNodeOptions.IsStatic);
                        node.AddAttribute(new SyntaxAttribute(identPos,
                            PythonNodeType.Name.ToString(), identifier));

                        AddNode(node);
                        success = ParseImportsStatement(node);
                    }
                    else
                        parsed = false;
                }
                else
                    parsed = false;
            }
            finally
            {
                RestoreState(!parsed);
            }
            // parsed is set to false if try operation is not succeed: restore and continue

            return success;
        }

        /// <summary>
        /// Parses global statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseGlobalStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.GlobalStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                // Same line check as return; the names are parsed as an expression list.
                int index = lineIndex;
                MoveNext();

                if (index == lineIndex && !ParseStatementExpressionList())
                    success = false;
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Parses exec statement.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseExecStatement()
        {
            bool success = true;
            ISyntaxNode node = new SyntaxNode(TokenPosition, TokenString,
                (int)PythonNodeType.ExecStatement);
            AddNode(node);
            SyntaxTree.Push(node);
            try
            {
                // For 'exec code in ns', the code expression is parsed first; 'in' and the
                // namespace list are read only when they are still on the starting line.
                int index = lineIndex;
                MoveNext();

                ParseStatementExpression();

                if (index == lineIndex && Token == (int)PythonLexerToken.In)
                {
                    MoveNext();
                    if (!ParseStatementExpressionList())
                        success = false;
                }
            }
            finally
            {
                SyntaxTree.Pop();
            }
            node.Range.EndPoint = prevPosition;
            return success;
        }

        /// <summary>
        /// Checks start of block.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool CheckBlockStart(int singeLine)
        {
            // With singeLine at or above zero, a missing ':' is accepted when the current token is
            // on that line or at Eof; otherwise a ':' must be present and is consumed. With a
            // negative value the colon is always required.
            if (Token != (int)PythonLexerToken.Colon && singeLine >= 0)
                return singeLine == lineIndex || Eof || Expected(PythonLexerToken.Colon);                

            return Expected(PythonLexerToken.Colon);
        }

        /// <summary>
        /// Indicates whether next if-statement is single line.
        /// </summary>
        protected virtual bool IsSigneLineIfStatementNext(ISyntaxNode node)
        {
            // True only when the token right after the if condition is still on the if line and is
            // 'elif' or 'else'; node.Position.Y is the line of the 'if' keyword.
            if (lineIndex == node.Position.Y)
            {
                switch (Token)
                {
                    case (int)PythonLexerToken.Elif:
                    case (int)PythonLexerToken.Else:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses colon symbol.
        /// WARNING: Python does not support any braces.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseBlock(ISyntaxNode parentNode)
        {
            // Requires ':' and records BlockScope and DefinitionScope at the colon on
            // SyntaxTree.Current. That is parentNode itself for statements, but the BlockStatement
            // node when called from ParseBlockStatement. Statements are parsed until IsBlockEnd
            // against parentNode, and DefinitionScopeEnd is added at the last consumed token only
            // if all of them parsed.
            bool success = true;
            Point position = TokenPosition;

            if (Expected(PythonLexerToken.Colon))
            {
                AddAttribute(new SyntaxAttribute(position, SyntaxConsts.BlockScope, null));
                AddAttribute(new SyntaxAttribute(position, SyntaxConsts.DefinitionScope, null));

                if (!ParseStatementList(parentNode))
                    success = false;

                if (success)
                    AddAttribute(new SyntaxAttribute(prevPosition, SyntaxConsts.DefinitionScopeEnd, null));
            }
            else
                success = false;
            return success;
        }

        /// <summary>
        /// Parses a statements block associated with AST node.
        /// </summary>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseBlockStatement()
        {
            ISyntaxNode node;
            // ParseBlock put the scope attributes on the BlockStatement node. They are added to
            // the current node, the method, as well, so its definition scope spans the body.
            bool result = ParseBlockStatement(null, SyntaxNodeOptions.None, out node);

            ISyntaxAttribute scopeAtt = node.FindAttribute(SyntaxConsts.DefinitionScope);
            if (scopeAtt != null)
                AddAttribute(scopeAtt);

            scopeAtt = node.FindAttribute(SyntaxConsts.DefinitionScopeEnd);
            if (scopeAtt != null)
                AddAttribute(scopeAtt);

            return result;
        }

        /// <summary>
        /// Parses a statements block associated with AST node.
        /// </summary>
        /// <param name="attrs">The block of attributes.</param>
        /// <param name="options">The node options.</param>
        /// <param name="node">The corresponding AST node.</param>
        /// <returns>true if the syntax is valid; otherwise, false.</returns>
        protected virtual bool ParseBlockStatement(ISyntaxAttributes attrs, 
            SyntaxNodeOptions options, out ISyntaxNode node)
        {
            bool success = false;

            // realParent is captured before the block node is pushed, because indentation must be
            // measured against the owner's column. The block node starts at the ':' token, and
            // measuring against it would end the body at its first line.
            ISyntaxNode realParent = SyntaxTree.Current;

            node = new SyntaxNode(TokenPosition, string.Empty, (int)PythonNodeType.BlockStatement, options);
            AddNode(node);

            if (attrs != null)
                node.AddAttributes(attrs);

            SyntaxTree.Push(node);

            try
            {
                success = ParseBlock(realParent);
            }
            finally
            {
                SyntaxTree.Pop();
            }

            node.Range.EndPoint = prevPosition;

            return success;
        }

        /// <summary>
        /// Returns the code completion type of the specified character.
        /// </summary>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // '(' and ',' ask for parameter info and '.' for a member list. Any other character in
            // CodeCompletionChars also lists members, and the rest are left to the base parser.
            switch (ch)
            {
                case '(':
                case ',':
                    return CodeCompletionType.ParameterInfo;

                case '.':
                    return CodeCompletionType.ListMembers;
            }

            if (Array.IndexOf(CodeCompletionChars, ch) >= 0)
                return CodeCompletionType.ListMembers;

            return base.GetCompletionType(ch);
        }

        /// <summary>
        /// Locates a declaration of the specified symbol.
        /// </summary>
        /// <param name="text">The current source code text.</param>
        /// <param name="position">The position of the expression to identify in the source code.</param>
        public override object FindDeclaration(string text, Point position)
        {
            // Only the position is used; the text argument is ignored.
            return FindDeclaration(position);
        }

        /// <summary>
        /// Highlights available references.
        /// </summary>
        /// <param name="position">The position of the expression to identify in the source code.</param>
        public override void FindReferences(Point position)
        {
            // References are gathered in the current document only and sent as one highlight
            // event. Nothing is sent when no symbol is found at the position.
            IRangeList list = FindReferences(position, false);
            if (list != null)
                Notify(new HighlightReferencesEventArgs(list));
        }

        /// <inheritdoc />
        public override void PositionChanged(int x, int y, int deltaX, int deltaY)
        {
            // The classifier receives the same shift plus the character now at (x, y);
            // GetCurrentChar gives the default char when the position is outside the text.
            base.PositionChanged(x, y, deltaX, deltaY);
            classifier.PositionChanged(x, y, deltaX, deltaY, GetCurrentChar(x, y));
        }

        /// <summary>
        /// Finds available references.
        /// </summary>
        /// <param name="position">The position of the expression to identify in the source code.</param>
        /// <param name="references">The list of references.</param>
        /// <param name="allDocuments">
        /// <b>true</b> if the references must be find in all asscociated 
        /// documents; otherwisde, <b>false</b>.
        /// </param>
        /// <returns>
        /// The number of references in <paramref name="references"/>.
        /// </returns>
        public override int FindReferences(Point position, IRangeList references, bool allDocuments = false)
        {
            // Appends to the caller's list and returns its total count, including entries it
            // already held: a list of 2 plus 3 found references returns 5.
            IRangeList item = FindReferences(position, allDocuments);
            if (item != null)
            {
                foreach (IRange range in item)
                {
                    references.Add(range);
                }
            }
            return references.Count;
        }

        /// <summary>
        /// Runs code completion.
        /// </summary>
        /// <param name="text">The current source code text.</param>
        /// <param name="textData">The associated data of the <paramref name="text"/>.</param>
        /// <param name="position">The current position in the source code.</param>
        /// <param name="e">The code completion arguments to use.</param>
        public override void CodeCompletion(string text, StringItemInfo[] textData,
            Point position, CodeCompletionArgs e)
        {
            // The completion kind comes from the base logic for the arguments and position; None
            // ends here without touching e.
            CodeCompletionType type = GetCompletionType(e, textData, position);

            if (type == CodeCompletionType.None)
                return;

            ISyntaxNode node;
            IPythonRepository repository = CompletionRepository as IPythonRepository;
            
            // The node under the caret comes either from a reparse around the position, when the
            // arguments ask for it, or from the existing tree; either call may adjust position.
            if (e.NeedReparse)
                ReparseBlock(ref position, text, out node, type);
            else
                node = GetNodeForCodeCompletion(ref position);

            switch (type)
            {
                // Quick info is shown only for a resolved symbol with a non-empty name and
                // available info; otherwise e is left unchanged.
                case CodeCompletionType.QuickInfo:
                    if (node != null)
                    {
                        IPythonSymbol symbol = repository.FindDeclaration(model, node);
                        if (symbol != null && !string.IsNullOrEmpty(symbol.Name))
                        {
                            IQuickInfo info = repository.GetQuickInfo(symbol);
                            if (info != null)
                            {
                                e.ToolTip = true;
                                e.Provider = info;
                                e.NeedShow = true;
                                return;
                            }
                        }
                    }
                    break;

                case CodeCompletionType.CompleteWord:
                case CodeCompletionType.ListMembers:
                    if (node != null)
                    {
                        IListMembers lm = (CompletionRepository as IPythonRepository).ListMembers(model, node, position);
                        if (lm != null)
                        {
                            e.Provider = lm;
                            e.ToolTip = false;
                            // The list is shown only when it has entries. The replaceable span is
                            // the word around the caret, and for MemberName the entry matching
                            // that word is preselected.
                            e.NeedShow = lm.Count > 0;
                            Point start;
                            Point end;
                            string name;

                            if (CalculateListMembersPosition(position, text, out start, out end, out name))
                            {
                                e.StartPosition = start;
                                e.EndPosition = end;

                                int index;
                                if (e.CompletionType == CodeCompletionType.CompleteWord && FindMember(name, lm, out index))
                                    e.SelIndex = index;
                            }
                        }
                    }
                    break;

                case CodeCompletionType.ParameterInfo:
                    if (node != null)
                    {
                        int index;
                        int count;

                        // GetInvocationNode walks up to the enclosing call whose argument list
                        // contains the caret and counts the arguments before it; the tooltip then
                        // spans that call's range.
                        ISyntaxNode invocationNode = GetInvocationNode(node, position, out index, out count);
                        if (invocationNode != null)
                        {
                            IParameterInfo pi = (CompletionRepository as IPythonRepository).
                                ParameterInfo(model, invocationNode, index);
                            
                            if (pi != null)
                            {
                                e.Provider = pi;
                                e.ToolTip = true;
                                e.NeedShow = pi.Count > 0;
                                e.StartPosition = invocationNode.Position;
                                e.EndPosition = invocationNode.Range.EndPoint;
                                return;
                            }
                        }
                    }
                break;

                default:
                    base.CodeCompletion(text, textData, position, e);
                    break;
            }
        }

        /// <summary>
        /// Creates a default <see cref="ICodeCompletionRepository"/> for this code completer.
        /// </summary>
        /// <returns>An instance of the <see cref="ICodeCompletionRepository"/> object.</returns>
        public override ICodeCompletionRepository CreateRepository()
        {
            // Delegates to the virtual InternalCreateRepository, which a descendant can override
            // to supply another repository.
            ICodeCompletionRepository rep = InternalCreateRepository();

            return rep;
        }

        /// <summary>
        /// Locates a declaration of the specified symbol on the specified position
        /// or the <b>null</b> value.
        /// </summary>
        /// <param name="position">The position in the source code to search at.</param>
        /// <returns>
        /// The symbol <see cref="SymbolLocation"/> object which contains library symbol when
        /// symbol is declared out of the source code, file name or syntax node;
        /// otherwise, the <b>null</b> value.
        /// </returns>
        public override SymbolLocation FindDeclaration(Point position)
        {
            // A node that does not accept the position as a reference ends the lookup with null.
            // When no node is found at all, the repository is still asked, with a null node.
            ISyntaxNode node = GetNodeAt(position);

            if (node != null && !node.IsValidReference(position))
                return null;

            IPythonRepository rep = CompletionRepository as IPythonRepository;
            IPythonSymbol symbol = rep.FindDeclaration(model, node);

            if (symbol != null)
            {
                return symbol.CreateSymbolLocation();
            }
            return null;
        }
        
        /// <summary>
        /// Finds available references.
        /// </summary>
        /// <param name="position">The position of the expression to identify in the source code.</param>
        /// <param name="allDocuments">
        /// <b>true</b> if the references must be find in all asscociated 
        /// documents; otherwisde, <b>false</b>.
        /// </param>
        protected virtual IRangeList FindReferences(Point position, bool allDocuments = false)
        {
            // Resolves the symbol at the position and turns its references from the model into
            // file ranges, each with its line's text.
            SymbolLocation location = FindDeclaration(position);
            IPythonSymbol symbol = location?.Symbol as IPythonSymbol;

            if (symbol == null)
                return null;

            IList<SymbolReference> references = model.GetReferences(symbol);
            IRangeList result = new RangeList();

            if (references == null)
                references = new List<SymbolReference>();

            // The declaration itself is added when it lies in the source and is not already among
            // the references, so a name with no other uses still yields one range.
            if (location.InSource && FindReference(references, location) == null)
            {
                references.Add(new SymbolReference()
                {
                    Location = location
                });
            }

            // File texts are cached by lowercased name, starting with this document's live
            // Strings. The current document is read from the editor, and each other file is loaded
            // at most once.
            Dictionary<string, IStringList> stringsList = new Dictionary<string, IStringList>();
            stringsList.Add(FileName.ToLower(), Strings);

            foreach (SymbolReference reference in references)
            {
                string fileName = reference.Location.FileName;
                // References without a file name are skipped. With allDocuments false, only those
                // whose file name equals this document's, ignoring case, are kept.
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (allDocuments || string.Compare(FileName, fileName, true) == 0)
                    {
                        string file = reference.Location.FileName.ToLower();
                        IStringList strings;
                        if (!stringsList.TryGetValue(file, out strings))
                        {
                            strings = PythonModuleLoader.LoadFile(fileName);
                            stringsList.Add(file, strings);
                        }

                        IRange span = reference.GetNameSpan();
                        // GetLineText yields an empty string when the line index is outside the
                        // loaded text.
                        IFileRange item = new FileRange(span.StartPoint, span.EndPoint, reference.Location.FileName,
                            GetLineText(strings, span.StartPoint.Y));
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        private SymbolReference FindReference(IList<SymbolReference> references, SymbolLocation symbolLocation)
        {
            // Linear search comparing locations with EqualsTo; returns the first match or null.
            foreach (SymbolReference reference in references)
            {
                if (reference.Location.EqualsTo(symbolLocation))
                    return reference;
            }
            return null;
        }

        /// <summary>
        /// Indicates whether the specified node is valid reference at specified position.
        /// </summary>
        protected bool IsValidArgument(ISyntaxNode node, Point position)
        {
            if (node.Position.Y < position.Y ||
                (node.Position.Y == position.Y && node.Position.X < position.X))
            {
                if (node.Range.EndPoint.Y > position.Y || (node.Range.EndPoint.Y == position.Y &&
                    node.Range.EndPoint.X >= position.X))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Indicates whether the specified node is an invocation node.
        /// </summary>
        protected bool IsInvocationNode(ISyntaxNode node)
        {
            PythonNodeType type = (PythonNodeType)node.NodeType;

            if (type == PythonNodeType.InvocationExpression)
                return true;
            
            return false;
        }

        /// <summary>
        /// Tries to find out the node in AST structure under the specified position.
        /// </summary>
        /// <param name="node">The started node.</param>
        /// <param name="position">The desired position in the source text.</param>
        /// <param name="paramIndex">The index of argument.</param>
        /// <param name="paramCount">The count of argument.</param>
        protected ISyntaxNode GetInvocationNode(ISyntaxNode node, Point position, out int paramIndex, out int paramCount)
        {
            // Walks from node up through its parents. On an ArgumentList containing the position,
            // paramIndex becomes the number of Argument children ending before it, and the
            // arguments are counted into paramCount. An InvocationExpression whose argument list
            // contains the position is returned. Traced on 'f(a, b, c)' with the caret right after
            // b: a ends before the caret and b ends at it, so paramIndex is 1 and three arguments
            // are counted.
            paramIndex = -1;
            paramCount = 0;

            while (node != null)
            {
                if (node.NodeType == (int)PythonNodeType.ArgumentList && 
                    IsValidArgument(node, position))
                {
                    paramIndex = 0;
                    
                    if (node.HasChildren)
                    {
                        foreach (ISyntaxNode child in node.ChildList)
                        {
                            if (child.NodeType == (int)PythonNodeType.Argument)
                            {
                                Point p = child.Range.EndPoint;

                                if (p.Y < position.Y || p.Y == position.Y && p.X < position.X)
                                    paramIndex++;

                                paramCount++;
                            }
                        }
                    }
                }

                if (IsInvocationNode(node) && node.HasChildren)
                {
                    foreach (ISyntaxNode child in node.ChildList)
                    {
                        if (child.NodeType == (int)PythonNodeType.ArgumentList)
                        {
                            // When the call's argument list does not contain the position, as with
                            // the caret on the callee's name, the walk continues upward to an
                            // outer call.
                            if (!IsValidArgument(child, position))
                                break;

                            return node;
                        }
                    }
                }

                node = node.Parent;
            }
            return null;
        }
        /// <summary>
        /// Creates the classifier.
        /// </summary>
        protected virtual IPythonClassifier CreateClassifier()
        {
            // Virtual factory used by the constructor and by FinishParsing, which hands another
            // parser a fresh classifier.
            return new PythonClassifier();
        }

        /// <summary>
        /// Creates the semantic model.
        /// </summary>
        protected virtual IPythonSemanticModel CreateSemanticModel()
        {
            // Virtual factory used by the constructor and by FinishParsing, which hands another
            // parser a fresh model.
            return new PythonSemanticModel();
        }

        /// <summary>
        /// Internal function. Create repository.
        /// </summary>
        protected virtual ICodeCompletionRepository InternalCreateRepository()
        {
            // The repository receives this parser, its case sensitivity and the current
            // SyntaxTree.
            return new PythonRepository(this, CaseSensitive, SyntaxTree);
        }

        private char GetCurrentChar(int x, int y)
        {
            // Both the line and the column are bounds-checked; outside them the default char is
            // returned.
            if (Strings != null && (y >= 0 && y < Strings.Count))
            {
                var s = Strings[y];
                if (x >= 0 && x < s.Length)
                    return s[x];
            }

            return default(char);
        }

        private string GetLineText(IStringList strings, int index)
        {
            // An out-of-range index or a null list gives an empty string, so a reference to a line
            // that no longer exists still gets a range.
            if (strings != null && index >= 0 && index < strings.Count)
            {
                return strings[index];
            }
            return string.Empty;
        }

        private bool CalculateListMembersPosition(Point position, string text, out Point start, 
            out Point end, out string name)
        {
            // Finds the word of letters and digits around the caret in text, indexed by
            // position.X. The left scan starts at the character before the caret and moves back;
            // the right scan starts at the same character and moves forward, and end is never
            // before the caret. Traced on 'obj.leng' with X = 8: the left scan stops at the '.' at
            // index 3, so start is 4; the right scan reaches the end; name is 'leng'.
            start = position;
            end = position;
            name = string.Empty;

            if (text.Length == 0)
                return false;

            bool canMove = false;

            // Clamp keeps the starting index inside text, so a caret at column 0 starts both scans
            // at index 0.
            int i = MathUtilities.Clamp(position.X - 1, 0, text.Length - 1);

            for (; i >= 0; i--)
            {
                if (!char.IsLetterOrDigit(text[i]))
                    break;

                canMove = true;
            }

            // When the character before the caret is not a letter or digit, as right after typing
            // '.', there is no word, and start and end stay at the caret.
            if (!canMove)
                return false;

            start = new Point(i + 1, position.Y);

            i = MathUtilities.Clamp(position.X - 1, 0, text.Length - 1);
            canMove = false;

            for (; i < text.Length; i++)
            {
                if (!char.IsLetterOrDigit(text[i]))
                    break;

                canMove = true;
            }

            if (!canMove)
                return false;

            end = new Point(Math.Max(i, position.X), position.Y);

            // name is the whole word, including letters to the right of the caret; CodeCompletion
            // passes it to FindMember to preselect an entry.
            name = text.Substring(start.X, end.X - start.X);

            return true;
        }
    }
}
