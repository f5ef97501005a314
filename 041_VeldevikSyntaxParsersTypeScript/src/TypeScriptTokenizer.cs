using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using Veldevik.Common.TypeScript.Helpers;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Common.TypeScript.Compiler;
using tokenLine = System.Collections.Generic.IList<Veldevik.Syntax.Parsers.TypeScript.TypeScriptTokenizer.LineToken>;
using Veldevik.Syntax.Parsers.TypeScript.Helpers;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// Defines a class that implements TypeScript language tokenizer.
    /// </summary>
    public class TypeScriptTokenizer
    {
        /// <summary>
        /// Defines a lexical sybmol description.
        /// </summary>
        public class LineToken
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="LineToken"/> class.
            /// </summary>
            /// <param name="line"></param>
            /// <param name="start"></param>
            /// <param name="len"></param>
            /// <param name="style"></param>
            public LineToken(int line, int start, int len, int style)
            {
                // Line is the zero-based index of the text line that the token lies on, which is
                // the index of its slot in a TokenList.
                Line = line;
                Start = start;
                Length = len;
                Style = style;
            }

            /// <summary>
            /// Gets or sets line.
            /// </summary>
            public int Line { get; set; }

            /// <summary>
            /// Gets or sets start index.
            /// </summary>
            public int Start { get; set; }

            /// <summary>
            /// Gets or sets syntax style.
            /// </summary>
            public int Style { get; set; }

            /// <summary>
            /// Gets or sets length.
            /// </summary>
            public int Length { get; set; }

            /// <summary>
            /// Creates a new copy of this instance.
            /// </summary>
            public LineToken Clone()
            {
                // Position edits change Start and Length in place, so a token copied into a second
                // line must be a separate object, or an edit on one line would also move the token
                // on the other.
                LineToken result = new LineToken(Line, Start, Length, Style);
                return result;
            }
        }

        // All functions and methods of this class are NOT thread safe
        // (due performance reasons)
        // We use external synchronization objects!
        /// <summary>
        /// Defines a list of lexical tokens.
        /// </summary>
        public class TokenList : List<IList<LineToken>>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TokenList"/> class.
            /// </summary>
            /// <param name="capacity"></param>
            public TokenList(int capacity)
            {
                // Only the capacity is set, so the list starts empty. GetTokens(index, ...) pads
                // it with null lines up to the index it is asked for.
                Capacity = capacity;
            }

            /// <summary>
            /// Adjust positions of tokens that are affected by change of the text.
            /// </summary>
            /// <param name="x">X-position of change.</param>
            /// <param name="y">Y-position of change (line).</param>
            /// <param name="deltaY">Change of Y-positions (lines) of tokens.</param>
            public void PositionChangedY(
                int x, int y, int deltaY)
            {
                // The edit line y must already have a slot. When deltaY is zero, or y is outside
                // the list, nothing changes.
                if (deltaY != 0 && y >= 0 && y < Count)
                {
                    // Inserting lines: deltaY null slots are added at the end, and every slot
                    // after y moves down by deltaY. For example, Count 5, y 1 and deltaY 2 give
                    // Count 7, with the old slots 2..4 moving to 4..6.
                    if (deltaY > 0)
                    {
                        // allocate lines
                        for (int i = 0; i < deltaY; i++)
                            Add(null);
                        // shift tokens for lines
                        for (int n = Count - 1; n >= y + deltaY; n--)
                        {
                            // Going from the end back toward y keeps each source slot from being
                            // overwritten before it has been copied.
                            this[n] = this[n - deltaY];
                        }
                        // mark new lines as free
                        for (int i = y + 1; i < y + deltaY; i++)
                            this[i] = null;
                        // make the token lines identic
                        this[y] = CopyNextTokens(y, x);
                    }
                    else // deltaY < 0
                    {
                        // Removing lines: slots after y move up by -deltaY. Line y becomes its own
                        // tokens plus the tokens at or after x from the line that is joined to it.
                        for (int i = y; i < Count + deltaY; i++)
                        {
                            // The slot at y - deltaY is read here before the shift loop overwrites
                            // it, so this merge has to run on the first pass.
                            if (i == y)
                                this[i] = CopyPrevTokens(this[i], i - deltaY, x);
                            else
                                this[i] = this[i - deltaY];
                        }
                        // free allocated lines at the end
                        for (int i = 0; i < -deltaY; i++)
                        {
                            // -deltaY slots are taken off the end. The Count check keeps line y
                            // when the joined lines had no slots.
                            if (Count <= y + 1)
                                break;
                            RemoveAt(Count - 1);
                        }
                    }
                }
            }

            /// <summary>
            /// Adjust positions of tokens that are affected by change of the text at the same line.
            /// </summary>
            /// <param name="x">X-position of change.</param>
            /// <param name="y">Y-position of change (line).</param>
            /// <param name="deltaX">Change of X-positions in lines.</param>
            /// <param name="ch">Character before the point where change in deltaX Is made.</param>
            public void PositionChangedX(
                int x, int y, int deltaX, char ch)
            {
                // The change is on a single line. A line with no slot, or a null token line, is
                // left as it is.
                if (deltaX != 0 && y >= 0 && y < Count)
                {
                    var tokens = this[y];
                    if (tokens != null)
                        foreach (var lt in tokens)
                        {
                            // Tokens that start at or after the edit point move by deltaX. Start
                            // is clamped at 0 so that a large deletion cannot make it negative.
                            if (lt.Start >= x)
                            {
                                lt.Start += deltaX;
                                lt.Start = Math.Max(lt.Start, 0);
                            }
                            else if (deltaX < 0 && lt.Start >= (x + deltaX))
                            {
                                // Deleting: the token starts inside the removed range [x + deltaX,
                                // x), so it is shortened instead of moved.
                                lt.Length += deltaX;
                                lt.Length = Math.Max(lt.Length, 0);
                            }
                            else if ((lt.Start + lt.Length >= x && deltaX > 0) ||
                                (lt.Start + lt.Length > x && deltaX < 0))
                            {
                                // check if we insert a char before this token
                                //  X... | Y... |
                                // X---------|Y
                                // if we write X..., we should expand X, not Y!
                                // 1) we've typed last char of X, and it splitted
                                // the token into two
                                if (lt.Start + lt.Length == x && deltaX > 0 &&
                                    IsStopChar(ch))
                                {
                                    // skip Y token that's the result of split of X
                                    // because we've typed a stop char before X
                                    continue;
                                }
                                // A token whose Start + Length reaches int.MaxValue runs to the
                                // end of the line, so it is not resized. This also keeps the
                                // addition from overflowing.
                                lt.Length +=
                                    lt.Length >= int.MaxValue - lt.Start ? 0 : deltaX;
                                lt.Length = Math.Max(lt.Length, 0);
                            }
                            // A token running to the end of its line keeps Start + Length in range.
                            lt.Length = Math.Min(lt.Length, int.MaxValue - lt.Start);
                        }
                }
            }

            /// <summary>
            /// Adjust positions of tokens that are affected by change of the text.
            /// </summary>
            /// <param name="x">X-position of change.</param>
            /// <param name="y">Y-position of change (line).</param>
            /// <param name="deltaX">Change of X-positions in lines.</param>
            /// <param name="deltaY">Change of Y-positions (lines) of tokens.</param>
            /// <param name="ch">Char that has changed at position x,y.</param>
            public void PositionChanged(
                int x, int y, int deltaX, int deltaY, char ch)
            {
                // Negative coordinates are ignored completely.
                if (y < 0 || x < 0)
                    return;

                // Inserting: the lines are split first, then the column shift is applied to the
                // line that now holds the text after the break.
                if (deltaY > 0)
                {
                    PositionChangedY(x, y, deltaY);
                    PositionChangedX(x, y + deltaY, deltaX, ch);
                }
                else if (deltaY < 0)
                {
                    // Deleting: the column shift is applied first, at column 0 of the line that is
                    // about to be joined, while that line is still a separate slot. Only after
                    // that are the lines merged into y.
                    PositionChangedX(0, y - deltaY, deltaX, ch);
                    PositionChangedY(x, y, deltaY);
                }
                else
                    PositionChangedX(x, y, deltaX, ch);
            }

            /// <summary>
            /// Adds list of tokens to the list of tokens.
            /// </summary>
            /// <param name="tokens">List of tokens.</param>
            public void AddTokens(IList<LineToken> tokens)
            {
                // A null list fails the assert in debug builds. In release builds a null or empty
                // list is skipped.
                Debug.Assert(tokens != null);
                if (tokens != null && tokens.Count > 0)
                {
                    // The whole list is stored under the Line of its first token, so every token
                    // in the list is assumed to belong to that one line.
                    int index = tokens[0].Line;
                    // Called only to pad the list with null slots up to index, so that the indexer
                    // assignment below stays in range.
                    GetTokens(index, false);
                    this[index] = tokens;
                }
            }

            /// <summary>
            /// Gets list of tokens at line.
            /// </summary>
            /// <param name="index">Index of line.</param>
            /// <param name="add">Pass true if list of tokens must be allocated if does not exists.</param>
            /// <returns>List of tokens at line.</returns>
            public IList<LineToken> GetTokens(int index, bool add)
            {
                // A negative index returns null. Any index past the end grows the list with null
                // lines up to that index.
                Debug.Assert(index >= 0);
                if (index < 0)
                    return null;
                // make sure that we have allocated token lines till index
                while (index >= Count)
                    Add(null);
                var tokens = this[index];
                // add = false can return null for a line that has a slot but no tokens.
                if (tokens == null && add)
                {   // allocate token line
                    tokens = new List<LineToken>();
                    this[index] = tokens;
                }
                return tokens;
            }

            // make the token lines identic
            private IList<LineToken> CopyNextTokens(
                int index, int start)
            {
                // A line with no tokens stays null on both sides of the split.
                if (this[index] == null)
                    return null;
                var result = new List<LineToken>();
                foreach (var lt in this[index])
                {   // copy tokens that are before x
                    // x and y are inserted characters
                    if (lt.Start <= start)
                        result.Add(lt.Clone());
                }
                return result;
            }

            // make the token lines to identic
            private IList<LineToken> CopyPrevTokens(
                IList<LineToken> tokens, int index, int start)
            {
                // The current line's list is reused and added to in place. A new list is made only
                // when the line has no list but the joined line does.
                var result =
                    tokens ??
                        ((this[index] != null) ? new List<LineToken>() : null);
                if (result != null && this[index] != null)
                    foreach (var lt in this[index])
                    {   // copy tokens that are after x
                        if (lt.Start >= start)
                            result.Add(lt.Clone());
                    }
                return result;
            }

            /// <summary>
            /// The character 0 means no character was given, and it never counts as a stop char.
            /// </summary>
            private bool IsStopChar(char ch)
            {
                return ch != 0 && (char.IsPunctuation(ch) || char.IsSeparator(ch));
            }
        }

        /// <summary>
        /// A null value means the tokenizer is cleared. Readers use null-conditional checks, and
        /// Initialized reports false.
        /// </summary>
        private TokenList tokens = new TokenList(0);

        // Make sure to protect all accesses
        // of token information with tokenSync
        private readonly object tokenSync = new object();

        /// <summary>
        /// Gets or sets the repository used to obtain classifications.
        /// </summary>
        public ITypeScriptRepository Repository { get; set; }

        /// <summary>
        /// Gets count of parsed lines.
        /// </summary>
        public int ParsedCount
        {
            get
            {
                lock (tokenSync)
                {
                    return (tokens != null) ? tokens.Count : 0;
                }
            }
        }

        /// <summary>
        /// Gets whether tokenizer already initialized.
        /// Initialization is performed on line coloring enabled.
        /// </summary>
        public bool Initialized
        {
            get
            {
                lock (tokenSync)
                {
                    // An allocated list that is still empty also counts as not initialized.
                    return tokens != null && tokens.Count > 0;
                }
            }
        }

        /// <summary>
        /// Specified token index for type name.
        /// </summary>        
        public int TypeNameToken { get; set; }

        /// <summary>
        /// Clears the tokens.
        /// </summary>
        public void Clear()
        {
            lock (tokenSync)
            {
                if (tokens != null)
                {
                    tokens.Clear();
                    // The list is set to null, not only emptied, so that the next AddTokens takes
                    // its argument as the whole token list.
                    tokens = null;
                }
            }
        }

        /// <summary>
        /// To be overridden in derived classes to update tokens.
        /// </summary>
        /// <param name="scheme">Syntax scheme with new values.</param>
        public virtual void UpdateTokens(ILexScheme scheme)
        {
            if (scheme != null)
            {
                var style = scheme.Styles.FindLexStyle("Types");
                // -1 means the scheme has no "Types" style. In that case GetSyntaxToken colours
                // type names as identifiers (0).
                TypeNameToken = (style != null) ? style.Index : -1;
            }
        }

        /// <summary>
        /// Checks whether we parsed that line.
        /// </summary>
        /// <param name="line">Line index.</param>
        /// <returns></returns>
        public bool AlreadyParsed(int line)
        {
            // This is true for every line below the allocated count, even if that line's slot is
            // null.
            return line < ParsedCount;
        }

        /// <summary>
        /// Adds list of tokens to the list.
        /// </summary>
        /// <param name="tokens">List of token lines.</param>
        /// <param name="replace">Pass True to replace token list, False to add to the list.
        /// </param>
        public virtual void AddTokens(TokenList tokens, bool replace)
        {
            lock (tokenSync)
            {
                // In replace mode the list passed in is kept by reference, not copied.
                if (replace || this.tokens == null)
                    this.tokens = tokens;
                else
                {
                    // Merge mode replaces each incoming line's slot, keyed by the Line of its
                    // first token. Empty incoming lines are skipped.
                    foreach (var tl in tokens)
                        this.tokens.AddTokens(tl);
                }
            }
        }

        /// <summary>
        /// Parses strings (lines). Must be called from background thread.
        /// </summary>
        /// <param name="strings">List of strings to parse.</param>
        /// <param name="first">First string to parse.</param>
        /// <param name="last">Last string to parse (exclusive).</param>
        public void Parse(IStringList strings, int first, int last)
        {
            if (strings == null || strings.Count == 0 || Repository == null)
            {
                return;
            }
            TextResolver textResolver = new TextResolver(strings);
            // int.MaxValue means no upper bound was given. In that case parsing covers only the
            // look-ahead window after first.
            if (last != int.MaxValue)
                last += TypeScriptConsts.LookAheadLinesAsync;
            else
                last = first + TypeScriptConsts.LookAheadLinesAsync;
            // The window is clamped to the last existing line.
            last = Math.Min(last, strings.Count - 1);
            int end = textResolver.GetLineSpanEnd(last);
            // The span always starts at offset 0, so every call classifies the text from the
            // beginning of the document.
            var textSpan = new TextSpan(0, end);
            var classifications = Repository.GetClassifications(textSpan.Start, textSpan.End);
            // A null result leaves the current tokens unchanged.
            if (classifications is null)
                return;
            TokenList list = GetTokens(classifications, textResolver, last + 1, textSpan);
            // The result replaces all existing tokens.
            AddTokens(list, true);
        }

        /// <summary>
        /// Parses strings alongside with 'line' argument. Must be called from background thread.
        /// </summary>
        /// <param name="strings">List of strings to parse.</param>
        public void EnsureParsed(IStringList strings, int line)
        {
            if (strings == null || strings.Count == 0 || Repository == null)
            {
                return;
            }
            TextResolver textResolver = new TextResolver(strings);
            // Classification resumes at the first line that has no slot yet, and extends
            // LookAheadLines past the requested line.
            int parsed = ParsedCount;
            int last = line + TypeScriptConsts.LookAheadLines;
            int start = Math.Max(
                textResolver.GetLineSpanStart(parsed), 0);
            int end = textResolver.GetLineSpanEnd(
                Math.Min(last, strings.Count - 1));
            var textSpan = new TextSpan(start, end - start);
            var classifications = Repository.GetClassifications(textSpan.Start, textSpan.Length);
            if (classifications is null)
                return;
            TokenList list = GetTokens(classifications, textResolver, last - parsed + 1, textSpan);
            // Merge mode keeps the tokens already parsed and overwrites only the lines that were
            // classified.
            AddTokens(list, false);
        }

        /// <summary>
        /// Colors keywords of text fragment. Call this method from main thread only.
        /// </summary>
        /// <param name="line">Line index.</param>
        /// <param name="colorData">Array with text fragment.</param>
        public void ParseText(int line, ref StringItemInfo[] colorData)
        {
            for (int i = 0; i < colorData.Length; i++)
            {
                // Every cell is first set to 6, the value GetSyntaxToken uses for whitespace and
                // unknown classifications. Token cells below get style + 1.
                colorData[i].Data = 6;
                colorData[i].TextStyle = TextStyle.None;
            }
            // Clear and AddTokens change the list under tokenSync from the background parse.
            lock (tokenSync)
            {
                if (tokens is null)
                    return;
                // add is false, so colouring only reads token lines and never allocates one.
                var ltokens = tokens.GetTokens(line, false);

                if (ltokens != null)
                {
                    int count = colorData.Length;
                    // Token ranges are clipped to the fragment length. Tokens that run to the end of
                    // the line (Start + Length int.MaxValue) fill the rest of the fragment.
                    foreach (var lt in ltokens)
                        for (int j = lt.Start; j < Math.Min(count, lt.Start + lt.Length); j++)
                            colorData[j].Data = (byte)(lt.Style + 1);
                }
            }
        }

        /// <summary>
        /// Gets a list of lexical tokens of a text line.
        /// </summary>
        /// <param name="spans">TypeScriptV8 classiffied items.</param>
        /// <param name="textResolver">A text resolver.</param>
        /// <param name="capacity">A capacity for new list of syntax tokens.</param>
        /// <param name="textSpan">A text span of tokes in <paramref name="spans"/>.</param>
        /// <returns>A list of tokens.</returns>
        public virtual TokenList GetTokens(
            IEnumerable<ClassifiedSpan> spans,
            TextResolver textResolver,
            int capacity, TextSpan textSpan)
        {
            TokenList result = new TokenList(capacity);
            AddSyntaxTokens(result, textResolver, spans, textSpan);
            return result;
        }

        /// <summary>
        /// Adjusts position of tokens.
        /// </summary>
        /// <param name="x">X-position.</param>
        /// <param name="y">Y-position.</param>
        /// <param name="deltaX">Delta of X-position.</param>
        /// <param name="deltaY">Delta of Y-position.</param>
        /// <param name="ch">Char that has been deleted or inserted.</param>
        public void PositionChanged(
            int x, int y, int deltaX, int deltaY, char ch)
        {
            lock (tokenSync)
            {
                if (this.tokens != null)
                {
                    this.tokens.PositionChanged(x, y, deltaX, deltaY, ch);
                }
            }
        }

        /// <summary>
        /// Returns true if a token is a reserved word.
        /// </summary>
        /// <param name="token">A token index.</param>
        /// <returns>True if a token is a reserved word.</returns>
        protected virtual bool IsReswordToken(int token)
        {
            // Token indexes 72 to 143, both included, count as reserved words.
            return token >= 72 && token <= 143;
        }

        /// <summary>
        /// Returns a syntax token index for a <see cref="ClassifiedSpan"/>.
        /// </summary>
        /// <param name="span">A span to check.</param>
        /// <returns>
        /// A syntax token index for a <see cref="ClassifiedSpan"/>.
        /// </returns>
        protected virtual int GetSyntaxToken(ClassifiedSpan span)
        {
            // The returned values are style indexes. ParseText stores each one plus 1.
            switch (span.ClassificationType.Value)
            {
                // Comments
                case "comment":
                case "doc comment tag name":
                    return 3;

                // Identifiers
                case "identifier":
                    return 0;

                case "type parameter name":
                case "type alias name":
                case "parameter name":
                    return 0;

                case "number":
                    // A numeric literal
                    return 1;
                case "string":
                    return 7;
                case "whitespace":
                    return 6;
                case "text":
                    return 7;
                case "operator":
                case "jsx text":
                case "punctuation":
                case "jsx open tag name":
                case "jsx close tag name":
                case "jsx self closing tag name":
                case "jsx attribute":
                case "jsx attribute string literal value":
                    return 5;
                case "keyword":
                    return 2;
                case "class name":
                case "interface name":
                case "module name":
                case "enum name":
                    // Type names use the scheme's "Types" style when UpdateTokens found one, and
                    // otherwise fall back to the identifier style.
                    return TypeNameToken >= 0 ? TypeNameToken : 0;
            }

            // Any classification not listed above gets style 6.
            return 6;
        }

        /// <summary>
        /// Adds syntax tokens.
        /// </summary>
        /// <param name="tokens">Already allocated list of syntax tokens to add tamom.</param>
        /// <param name="textResolver">A text resolver.</param>
        /// <param name="spans">TypeScriptV8 classiffied items.</param>
        /// <param name="textSpan">A text span of tokes in <paramref name="spans"/>.</param>
        protected virtual void AddSyntaxTokens(
            TokenList tokens, TextResolver textResolver,
            IEnumerable<ClassifiedSpan> spans, TextSpan textSpan)
        {
            // Spans that begin outside the requested span are dropped. A span that begins inside
            // it is kept whole, even if it ends past it.
            foreach (var span in spans)
                if (textSpan.Contains(span.Span.Start))
                    this.AddSyntaxToken(tokens, textResolver, span);
        }

        /// <summary>
        /// Adds syntax token to a list.
        /// </summary>
        /// <param name="tokens">Tokens to add token to.</param>
        /// <param name="textResolver">A text resolver.</param>
        /// <param name="span">A span classification.</param>
        /// <param name="style">A style index.</param>
        protected void AddSyntaxToken(TokenList tokens, TextResolver textResolver, ClassifiedSpan span, int style)
        {
            // A span covering several lines is split into one token per line.
            Point start = textResolver.TextToPoint(span.Span.Start);
            Point end = textResolver.TextToPoint(span.Span.End);
            for (int line = start.Y; line <= end.Y; line++)
            {
                tokenLine l = tokens.GetTokens(line, true);
                // Middle and last lines start at column 0. Every line except the last ends at
                // int.MaxValue, which means "to end of line".
                int startIndex = line == start.Y ? start.X : 0;
                int endIndex = line == end.Y ? end.X : int.MaxValue;
                // Empty pieces are skipped, such as a span ending at column 0 of the next line.
                if (endIndex > startIndex)
                    l.Add(new LineToken(line, startIndex, endIndex - startIndex, style));
            }
        }

        /// <summary>
        /// Adds syntax token to a list. We use <see cref="GetSyntaxToken(ClassifiedSpan)"/> to determine token type.
        /// </summary>
        /// <param name="tokens">Tokens to add token to.</param>
        /// <param name="textResolver">A text resolver.</param>
        /// <param name="span">A span classification.</param>
        protected void AddSyntaxToken(TokenList tokens, TextResolver textResolver, ClassifiedSpan span)
        {
            int style = GetSyntaxToken(span);
            // A negative style means the span is not coloured. The base mapping never returns one,
            // but overrides may.
            if (style >= 0)
                AddSyntaxToken(tokens, textResolver, span, style);
        }
    }
}
