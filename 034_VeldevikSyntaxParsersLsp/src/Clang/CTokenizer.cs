/*
 * Line tokenizer that colours C source for CParser: a SyntaxParser whose Scheme, Strings, ParseText, Outline
 * and ReparseText CParser forwards to. InitLexer registers one lexing procedure per start character. Each
 * procedure advances currentPos over one token and returns its style index (SyntaxTextStyleID), so
 * GetLexerStyle needs no mapping. Block comments and directive lines ending in a backslash run past
 * the end of a line: their procedures set State, and the next line resumes in that state.
 * ReparseText walks the whole text token by token and folds each {...} block and each block
 * comment that spans lines; Outline gives those folded ranges.
 */
using System.Collections.Generic;
using System.Drawing;

using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Clang
{
    public class CTokenizer : SyntaxParser
    {
        /// <summary>
        /// Lexer states carried from line to line.
        /// </summary>
        protected const int StateNormal = 0;
        protected const int StateComment = 1;
        protected const int StateDirective = 2;

        /// <summary>
        /// The language's keywords, filled by InitReswords.
        /// </summary>
        protected HashSet<string> reswords;

        public CTokenizer()
        {
        }

        public override bool CaseSensitive => true;

        /// <summary>
        /// Rebuilds the folded ranges from the text, then lets the base notify.
        /// </summary>
        public override void ReparseText()
        {
            var braces = new Stack<Point>();
            Point commentStart = Point.Empty;
            int savedState = State;

            FoldedRanges.BeginUpdate();
            try
            {
                FoldedRanges.Clear();
                base.Reset();
                while (!Eof)
                {
                    int before = State;
                    int token = NextToken();
                    if (token < 0)
                        break;

                    if (token == (int)SyntaxTextStyleID.Comment)
                    {
                        // A block comment opened on this token is closed by a later comment token
                        // that leaves the comment state.
                        if (before != StateComment && State == StateComment)
                            commentStart = TokenPosition;
                        else if (before == StateComment && State != StateComment)
                            AddFold(commentStart, CurrentPosition, 1);
                    }
                    else if (token == (int)SyntaxTextStyleID.Symbol)
                    {
                        string text = TokenString;
                        if (text == "{")
                            braces.Push(TokenPosition);
                        else if (text == "}" && braces.Count > 0)
                            AddFold(braces.Pop(), CurrentPosition, braces.Count + 1);
                    }
                }
            }
            finally
            {
                State = savedState;
                FoldedRanges.EndUpdate();
            }

            base.ReparseText();
        }

        public override string GetSingleLineComment()
        {
            return "//";
        }

        public override bool GetMultiLineComment(out string start, out string end)
        {
            start = "/*";
            end = "*/";
            return true;
        }

        protected override void InitStyles()
        {
            InitDefaultStyles();
        }

        protected override void InitLanguage()
        {
            Scheme.FileType = "C";
        }

        /// <summary>
        /// Fills <see cref="reswords"/> with the C keywords (C11).
        /// </summary>
        protected virtual void InitReswords()
        {
            reswords = new HashSet<string>(new[]
            {
                "auto", "break", "case", "char", "const", "continue", "default", "do", "double", "else", "enum",
                "extern", "float", "for", "goto", "if", "inline", "int", "long", "register", "restrict", "return",
                "short", "signed", "sizeof", "static", "struct", "switch", "typedef", "union", "unsigned", "void",
                "volatile", "while", "_Alignas", "_Alignof", "_Atomic", "_Bool", "_Complex", "_Generic",
                "_Imaginary", "_Noreturn", "_Static_assert", "_Thread_local",
            });
        }

        protected override void InitLexer()
        {
            base.InitLexer();
            InitReswords();

            RegisterLexerProc(StateNormal, LexSymbol);
            RegisterLexerProc(StateNormal, " \t\f\v\r\n", LexWhitespace);
            RegisterLexerProc(StateNormal, 'a', 'z', LexIdentifier);
            RegisterLexerProc(StateNormal, 'A', 'Z', LexIdentifier);
            RegisterLexerProc(StateNormal, '_', LexIdentifier);
            RegisterLexerProc(StateNormal, '0', '9', LexNumber);
            RegisterLexerProc(StateNormal, "\"'", LexString);
            RegisterLexerProc(StateNormal, '/', LexSlash);
            RegisterLexerProc(StateNormal, '#', LexDirective);
            RegisterLexerProc(StateNormal, '.', LexDot);

            RegisterLexerProc(StateComment, LexCommentEnd);
            RegisterLexerProc(StateDirective, LexDirectiveEnd);
        }

        /// <summary>
        /// Lexes an identifier; a word of <see cref="reswords"/> is a keyword.
        /// </summary>
        protected virtual int LexIdentifier()
        {
            LexIdent();
            return reswords.Contains(TokenString) ? (int)SyntaxTextStyleID.Keyword : (int)SyntaxTextStyleID.Idents;
        }

        protected virtual int LexWhitespace()
        {
            LexSpace();
            return (int)SyntaxTextStyleID.Whitespace;
        }

        /// <summary>
        /// Lexes one symbol character; each is a token of its own, so braces can be matched.
        /// </summary>
        protected virtual int LexSymbol()
        {
            currentPos++;
            return (int)SyntaxTextStyleID.Symbol;
        }

        /// <summary>
        /// Lexes a number: decimal, octal, hexadecimal or floating, with its suffix letters
        /// (0x1Fu, 1.5e-3f, 10UL).
        /// </summary>
        protected virtual int LexNumber()
        {
            currentPos++;
            while (currentPos < source.Length)
            {
                char ch = source[currentPos];
                char prev = source[currentPos - 1];
                if (char.IsLetterOrDigit(ch) || ch == '.' || ch == '_' || ch == '\''
                    || ((ch == '+' || ch == '-') && (prev == 'e' || prev == 'E' || prev == 'p' || prev == 'P')))
                    currentPos++;
                else
                    break;
            }

            return (int)SyntaxTextStyleID.Number;
        }

        /// <summary>
        /// A dot followed by a digit starts a number (.5); otherwise it is a symbol.
        /// </summary>
        protected virtual int LexDot()
        {
            if (currentPos + 1 < source.Length && char.IsDigit(source[currentPos + 1]))
                return LexNumber();
            return LexSymbol();
        }

        /// <summary>
        /// Lexes a string or character literal up to its unescaped closing quote, or to the end of
        /// the line when it is not closed.
        /// </summary>
        protected virtual int LexString()
        {
            char quote = source[currentPos];
            currentPos++;
            while (currentPos < source.Length)
            {
                char ch = source[currentPos++];
                if (ch == '\\')
                    currentPos++;
                else if (ch == quote)
                    break;
            }

            if (currentPos > source.Length)
                currentPos = source.Length;
            return (int)SyntaxTextStyleID.String;
        }

        /// <summary>
        /// '//' starts a line comment, '/*' a block comment; any other '/' is a symbol.
        /// </summary>
        protected virtual int LexSlash()
        {
            char next = currentPos + 1 < source.Length ? source[currentPos + 1] : '\0';
            if (next == '/')
            {
                currentPos = source.Length;
                return (int)SyntaxTextStyleID.Comment;
            }

            if (next == '*')
            {
                currentPos += 2;
                State = StateComment;
                return LexCommentEnd();
            }

            return LexSymbol();
        }

        /// <summary>
        /// Lexes the rest of a block comment: up to "*/" (back to the normal state) or to the end
        /// of the line (the next line stays in the comment).
        /// </summary>
        protected virtual int LexCommentEnd()
        {
            int end = source.IndexOf("*/", currentPos, System.StringComparison.Ordinal);
            if (end < 0)
            {
                currentPos = source.Length;
                State = StateComment;
            }
            else
            {
                currentPos = end + 2;
                State = StateNormal;
            }

            return (int)SyntaxTextStyleID.Comment;
        }

        /// <summary>
        /// A '#' that is the first non-blank character of the line starts a preprocessor directive,
        /// which takes the rest of the line; otherwise '#' is a symbol (the ## operator in a macro).
        /// </summary>
        protected virtual int LexDirective()
        {
            if (IndexOfNonWhitespaceChar(source) != currentPos)
                return LexSymbol();
            return LexDirectiveEnd();
        }

        /// <summary>
        /// Lexes a directive to the end of the line; a trailing backslash continues it on the next
        /// line.
        /// </summary>
        protected virtual int LexDirectiveEnd()
        {
            currentPos = source.Length;
            State = source.TrimEnd().EndsWith("\\") ? StateDirective : StateNormal;
            return (int)SyntaxTextStyleID.Directive;
        }

        private void AddFold(Point start, Point end, int level)
        {
            if (end.Y > start.Y)
                FoldedRanges.Add(new FoldedRange(start, end, level));
        }
    }
}
