using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace Veldevik.Syntax.Lexer
{
    /// <summary>
    /// A lexer procedure: lexes one token starting at the lexer's current position, moves the
    /// position past it and returns the token.
    /// </summary>
    public delegate int LexerProc();

    /// <summary>
    /// Indexes of the default styles every syntax parser registers (see SyntaxParser.InitDefaultStyles).
    /// </summary>
    public enum SyntaxTextStyleID
    {
        Default = 0,
        Idents = 0,
        Number = 1,
        Keyword = 2,
        Comment = 3,
        XmlComment = 4,
        Symbol = 5,
        Whitespace = 6,
        String = 7,
        Directive = 8,
        HtmlParam = 9,
        SyntaxError = 10,
        CodeSnippet = 11,
    }

    /// <summary>
    /// The lexer position saved by SaveState.
    /// </summary>
    public class ParserState
    {
        public int Token { get; set; }

        public int TokenPos { get; set; }

        public int CurrentPos { get; set; }

        public int LineIndex { get; set; }

        public int State { get; set; }

        public string Source { get; set; }

        public bool Eof { get; set; }

        /// <summary>
        /// Parser part of the state: the current syntax node and how many children it had.
        /// </summary>
        public object Node { get; set; }

        public int NodeStackCount { get; set; }

        public int ChildCount { get; set; }
    }

    /// <summary>
    /// A lexer.
    /// </summary>
    public interface ILexer
    {
        ILexScheme Scheme { get; set; }

        string XmlScheme { get; set; }

        IStringList Strings { get; set; }

        string FileName { get; set; }

        bool CaseSensitive { get; }

        int ParseText(int state, int line, string str, ref StringItemInfo[] colorData);

        int ParseText(int state, int line, string str, ref int pos, ref int len, ref int style);

        void Reset();

        int NextToken();
    }

    /// <summary>
    /// A line-by-line lexer. Tokens come from lexer procedures registered per state and start
    /// character (<see cref="RegisterLexerProc(int, char, LexerProc)"/>) or, when none are
    /// registered for a state, from the rules of the scheme's state (<see cref="LexScheme"/>).
    /// A procedure that leaves a construct open at the end of a line sets <see cref="State"/>,
    /// which the next line starts in.
    /// </summary>
    [ToolboxItem(false)]
    public class Lexer : Component, ILexer
    {
        /// <summary>
        /// The lexer procedures of one state: one per start character, and a default one.
        /// </summary>
        public class LexerState
        {
            private readonly Dictionary<char, LexerProc> procs = new Dictionary<char, LexerProc>();

            /// <summary>The procedure for characters no other procedure of the state takes.</summary>
            public LexerProc DefaultProc { get; set; }

            public IDictionary<char, LexerProc> Procs => procs;

            /// <summary>Gives the procedure for a start character, or the default one.</summary>
            public LexerProc GetProc(char ch)
            {
                return procs.TryGetValue(ch, out LexerProc proc) ? proc : DefaultProc;
            }
        }

        private readonly Dictionary<int, LexerState> lexerStates = new Dictionary<int, LexerState>();
        private readonly Stack<ParserState> stack = new Stack<ParserState>();
        private ILexScheme scheme = new LexScheme();
        private string xmlScheme = string.Empty;
        private string fileName = string.Empty;
        private bool caseSensitive;

        /// <summary>The text of the line being lexed.</summary>
        protected string source = string.Empty;

        /// <summary>The position in <see cref="source"/> the next token starts at.</summary>
        protected int currentPos;

        /// <summary>The start column of the current token.</summary>
        protected int tokenPos;

        /// <summary>The index of the line being lexed.</summary>
        protected int lineIndex;

        /// <summary>The lines the lexer reads.</summary>
        protected IStringList strings;

        /// <summary>The current token.</summary>
        protected int token = -1;

        /// <summary>The lexer state carried from line to line.</summary>
        protected int state;

        /// <summary>Whether the end of the text was reached.</summary>
        protected bool eof = true;

        public Lexer()
        {
            strings = new StringList();
            // The lexer comes first: a parser that forwards its Scheme to a tokenizer makes it there.
            InitLexer();
            InitLanguage();
            InitStyles();
        }

        /// <summary>
        /// Creates the lexer and adds it to the container.
        /// </summary>
        public Lexer(IContainer container)
            : this()
        {
            container?.Add(this);
        }

        /// <summary>
        /// Gets or sets the scheme of styles (and states, for scheme-driven lexing).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ILexScheme Scheme
        {
            get
            {
                return scheme;
            }

            set
            {
                scheme = value ?? new LexScheme();
            }
        }

        /// <summary>
        /// Gets or sets the scheme as XML text; setting it loads the scheme (see <see cref="LexScheme"/>).
        /// </summary>
        [DefaultValue("")]
        public virtual string XmlScheme
        {
            get
            {
                return xmlScheme;
            }

            set
            {
                xmlScheme = value ?? string.Empty;
                Scheme.LoadXml(xmlScheme);
                if (Scheme is LexScheme ls)
                    caseSensitive = ls.CaseSensitive;
                Reset();
            }
        }

        /// <summary>
        /// Gets or sets the lines the lexer reads.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IStringList Strings
        {
            get
            {
                return strings;
            }

            set
            {
                strings = value ?? new StringList();
            }
        }

        /// <summary>
        /// Gets or sets the name of the file being lexed.
        /// </summary>
        [DefaultValue("")]
        public virtual string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                fileName = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets whether keywords are matched with case.
        /// </summary>
        public virtual bool CaseSensitive
        {
            get
            {
                return caseSensitive;
            }

            set
            {
                caseSensitive = value;
            }
        }

        /// <summary>Gets the current token.</summary>
        [Browsable(false)]
        public int Token => token;

        /// <summary>Gets the text of the current token.</summary>
        [Browsable(false)]
        public string TokenString
        {
            get
            {
                int start = Math.Min(tokenPos, source.Length);
                int end = Math.Min(Math.Max(currentPos, start), source.Length);
                return source.Substring(start, end - start);
            }
        }

        /// <summary>Gets the position (column, line) of the current token.</summary>
        [Browsable(false)]
        public Point TokenPosition => new Point(tokenPos, lineIndex);

        /// <summary>Gets the position (column, line) just after the current token.</summary>
        [Browsable(false)]
        public Point CurrentPosition => new Point(currentPos, lineIndex);

        /// <summary>Gets whether the end of the text was reached.</summary>
        [Browsable(false)]
        public bool Eof => eof;

        /// <summary>Gives the character at the current position, or '\0' at the end of the line.</summary>
        public char CurChar()
        {
            return currentPos >= 0 && currentPos < source.Length ? source[currentPos] : '\0';
        }

        /// <summary>Gets or sets the lexer state.</summary>
        [Browsable(false)]
        public int State
        {
            get
            {
                return state;
            }

            set
            {
                state = value;
            }
        }

        /// <summary>Gets the index of the line being lexed.</summary>
        [Browsable(false)]
        public int LineIndex => lineIndex;

        /// <summary>Gets the saved states (see <see cref="SaveState()"/>).</summary>
        [Browsable(false)]
        public Stack<ParserState> Stack => stack;

        /// <summary>
        /// Loads the lines from a file and remembers its name.
        /// </summary>
        public virtual bool LoadFile(string fileName)
        {
            return LoadFile(fileName, null);
        }

        /// <summary>
        /// Loads the lines from a file with the given encoding and remembers its name.
        /// </summary>
        public virtual bool LoadFile(string fileName, Encoding encoding)
        {
            if (!Strings.LoadFile(fileName, encoding ?? Encoding.UTF8))
                return false;
            FileName = fileName;
            Reset();
            return true;
        }

        /// <summary>
        /// Starts lexing from the first line in state 0.
        /// </summary>
        public virtual void Reset()
        {
            stack.Clear();
            lineIndex = 0;
            currentPos = 0;
            tokenPos = 0;
            token = -1;
            state = 0;
            source = strings != null && strings.Count > 0 ? strings[0] ?? string.Empty : string.Empty;
            eof = strings == null || strings.Count == 0;
        }

        /// <summary>
        /// Lexes the next token of the text, going on to the next line at the end of a line.
        /// </summary>
        public virtual int NextToken()
        {
            while (currentPos >= source.Length)
            {
                if (strings == null || lineIndex + 1 >= strings.Count)
                {
                    eof = true;
                    tokenPos = currentPos = source.Length;
                    token = -1;
                    return token;
                }

                lineIndex++;
                source = strings[lineIndex] ?? string.Empty;
                currentPos = 0;
            }

            tokenPos = currentPos;
            token = LexToken();
            if (currentPos <= tokenPos)
                currentPos = tokenPos + 1;
            return token;
        }

        /// <summary>
        /// Colours one line: fills <paramref name="colorData"/> with the style (plus one) of each
        /// character and returns the state the next line starts in.
        /// </summary>
        public virtual int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            str = str ?? string.Empty;
            if (colorData == null || colorData.Length < str.Length)
                colorData = new StringItemInfo[str.Length];
            int pos = 0;
            int len = 0;
            int style = 0;
            while (pos < str.Length)
            {
                int start = pos;
                state = ParseText(state, line, str, ref pos, ref len, ref style);
                if (pos <= start)
                    break;
                for (int i = start; i < Math.Min(pos, str.Length); i++)
                {
                    colorData[i].Data = (byte)(style + 1);
                    colorData[i].TextStyle = TextStyle.Normal;
                }
            }

            return state;
        }

        /// <summary>
        /// Lexes one token of a line starting at <paramref name="pos"/>: moves <paramref name="pos"/>
        /// past it, gives its length and style and returns the state after it.
        /// </summary>
        public virtual int ParseText(int state, int line, string str, ref int pos, ref int len, ref int style)
        {
            source = str ?? string.Empty;
            lineIndex = line;
            this.state = state;
            currentPos = pos;
            tokenPos = pos;
            eof = false;
            token = LexToken();
            if (currentPos <= tokenPos)
                currentPos = tokenPos + 1;
            if (currentPos > source.Length)
                currentPos = source.Length;
            len = currentPos - tokenPos;
            style = GetLexerStyle(token);
            pos = currentPos;
            return this.state;
        }

        /// <summary>
        /// Saves the lexer position on <see cref="Stack"/>.
        /// </summary>
        public virtual void SaveState()
        {
            ParserState pstate = CreateParserState();
            SaveState(pstate);
            stack.Push(pstate);
        }

        /// <summary>
        /// Takes the last saved position from <see cref="Stack"/> and, when <paramref name="restore"/>
        /// is true, goes back to it.
        /// </summary>
        public virtual void RestoreState(bool restore)
        {
            ParserState pstate = stack.Pop();
            if (restore)
                RestoreState(pstate);
        }

        /// <summary>
        /// Goes back to the last saved position.
        /// </summary>
        public void RestoreState()
        {
            RestoreState(true);
        }

        protected virtual ParserState CreateParserState()
        {
            return new ParserState();
        }

        protected virtual void SaveState(ParserState pstate)
        {
            pstate.Token = token;
            pstate.TokenPos = tokenPos;
            pstate.CurrentPos = currentPos;
            pstate.LineIndex = lineIndex;
            pstate.State = state;
            pstate.Source = source;
            pstate.Eof = eof;
        }

        protected virtual void RestoreState(ParserState pstate)
        {
            token = pstate.Token;
            tokenPos = pstate.TokenPos;
            currentPos = pstate.CurrentPos;
            lineIndex = pstate.LineIndex;
            state = pstate.State;
            source = pstate.Source;
            eof = pstate.Eof;
        }

        /// <summary>
        /// Registers the procedure for every character no other procedure of the state takes.
        /// </summary>
        public void RegisterLexerProc(int state, LexerProc proc)
        {
            GetProcs(state).DefaultProc = proc;
        }

        public void RegisterLexerProc(int state, char ch, LexerProc proc)
        {
            GetProcs(state).Procs[ch] = proc;
        }

        public void RegisterLexerProc(int state, char first, char last, LexerProc proc)
        {
            LexerState procs = GetProcs(state);
            for (int ch = first; ch <= last; ch++)
                procs.Procs[(char)ch] = proc;
        }

        public void RegisterLexerProc(int state, char[] chars, LexerProc proc)
        {
            LexerState procs = GetProcs(state);
            foreach (char ch in chars)
                procs.Procs[ch] = proc;
        }

        public void RegisterLexerProc(int state, string chars, LexerProc proc)
        {
            RegisterLexerProc(state, chars.ToCharArray(), proc);
        }

        /// <summary>
        /// Removes all lexer procedures.
        /// </summary>
        public void ClearLexerProcs()
        {
            lexerStates.Clear();
        }

        /// <summary>
        /// Sets the language's parameters (file type, ...).
        /// </summary>
        protected virtual void InitLanguage()
        {
        }

        /// <summary>
        /// Registers the styles of the scheme.
        /// </summary>
        protected virtual void InitStyles()
        {
        }

        /// <summary>
        /// Registers the lexer procedures.
        /// </summary>
        protected virtual void InitLexer()
        {
        }

        /// <summary>
        /// Maps a token to a style index of the scheme. Scheme-driven tokens are style indexes already.
        /// </summary>
        protected virtual int GetLexerStyle(int token)
        {
            return token < 0 ? 0 : token;
        }

        /// <summary>
        /// Whether the character can continue an identifier.
        /// </summary>
        protected virtual bool IsIdentChar(char ch)
        {
            // What can start an identifier can continue it (CssParser widens the first characters).
            return IsFirstIdentChar(ch) || char.IsDigit(ch);
        }

        /// <summary>
        /// Whether the character can start an identifier.
        /// </summary>
        protected virtual bool IsFirstIdentChar(char ch)
        {
            return char.IsLetter(ch) || ch == '_';
        }

        /// <summary>
        /// Whether the token is one the parser looks at (not whitespace or a comment).
        /// </summary>
        protected virtual bool IsValidToken(int tok)
        {
            return tok >= 0;
        }

        /// <summary>
        /// Moves past an identifier.
        /// </summary>
        protected virtual void LexIdent()
        {
            currentPos++;
            while (currentPos < source.Length && IsIdentChar(source[currentPos]))
                currentPos++;
        }

        /// <summary>
        /// Moves past whitespace.
        /// </summary>
        protected virtual void LexSpace()
        {
            currentPos++;
            while (currentPos < source.Length && char.IsWhiteSpace(source[currentPos]))
                currentPos++;
        }

        /// <summary>
        /// Moves past the characters the predicate accepts.
        /// </summary>
        protected void LexChars(Func<char, bool> accept)
        {
            while (currentPos < source.Length && accept(source[currentPos]))
                currentPos++;
        }

        /// <summary>
        /// Moves past the digits of a number.
        /// </summary>
        protected virtual void LexNum()
        {
            currentPos++;
            while (currentPos < source.Length && char.IsDigit(source[currentPos]))
                currentPos++;
        }

        /// <summary>
        /// Lexes one token at <see cref="currentPos"/> in <see cref="state"/>: by the procedure
        /// registered for the character (or the state's default procedure), else by the scheme's
        /// rules of the state, else as one character of the state's style.
        /// </summary>
        protected virtual int LexToken()
        {
            LexerProc proc = GetLexerState(state)?.GetProc(source[currentPos]);
            if (proc != null)
            {
                int pos = currentPos;
                int style = 0;
                ParseToken(proc, ref pos, ref token, ref currentPos, ref tokenPos, ref style, ref state);
                return token;
            }

            IList<LexState> states = Scheme.States;
            if (state >= 0 && state < states.Count)
                return LexScheme(states[state]);

            currentPos++;
            return 0;
        }

        private int LexScheme(LexState lexState)
        {
            foreach (LexSyntaxBlock block in lexState.SyntaxBlocks)
            {
                Match match = block.Regex.Match(source, currentPos);
                if (!match.Success || match.Length == 0)
                    continue;
                currentPos += match.Length;
                if (block.LeaveState >= 0)
                    state = block.LeaveState;
                if (lexState.Reswords.Count > 0 && lexState.Reswords.TryGetValue(match.Value, out int wordStyle))
                    return wordStyle;
                return block.Style;
            }

            currentPos++;
            return lexState.Style;
        }

        /// <summary>
        /// Gives the lexer procedures registered for the state, or null when there are none.
        /// </summary>
        protected virtual LexerState GetLexerState(int state)
        {
            return lexerStates.TryGetValue(state, out LexerState procs) ? procs : null;
        }

        /// <summary>
        /// Lexes one token at <paramref name="pos"/> in <paramref name="state"/> with the
        /// procedure: gives the token, where it starts and ends, its style and the state after it,
        /// and moves <paramref name="pos"/> past it.
        /// </summary>
        protected virtual void ParseToken(LexerProc proc, ref int pos, ref int token, ref int currentPos, ref int tokenPos, ref int style, ref int state)
        {
            int start = pos;
            this.currentPos = start;
            this.tokenPos = start;
            this.state = state;
            int tok = proc();
            int end = this.currentPos;
            if (end <= start)
                end = Math.Min(start + 1, Math.Max(source.Length, start + 1));
            int newState = this.state;
            token = tok;
            tokenPos = start;
            currentPos = end;
            state = newState;
            style = GetLexerStyle(tok);
            pos = end;
        }

        private LexerState GetProcs(int state)
        {
            if (!lexerStates.TryGetValue(state, out LexerState procs))
            {
                procs = new LexerState();
                lexerStates.Add(state, procs);
            }

            return procs;
        }
    }
}
