using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

using TextMateSharp.Grammars;
using TextMateSharp.Themes;
using FontStyle = TextMateSharp.Themes.FontStyle;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// Provides a syntax parser for source code or markup files using TextMate grammars.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class TextMateParser : SyntaxParser
    {
        private const SyntaxOptions DefaultTextMateOptions =
            SyntaxOptions.Outline | SyntaxOptions.SmartIndent | SyntaxOptions.CodeCompletion |
            SyntaxOptions.HighlightReferences | SyntaxOptions.StructureGuideLines | SyntaxOptions.IndentationBasedFolding;

        private ThemeName themeName = ThemeName.Dark;

        private LanguageDefinition languageDefinition = new LanguageDefinition();
        private IDictionary<int, IStateStack> stateStack = new Dictionary<int, IStateStack>();
        private IDictionary<string, int> lexStyles = new Dictionary<string, int>();

        private IDictionary<int, IList<TokenData>> tokens = new Dictionary<int, IList<TokenData>>();
        private IDictionary<string, string> validTokens
            = new Dictionary<string, string>();
        private IDictionary<char, char> bracePairs = new Dictionary<char, char>();

        private string closeBefore = string.Empty;

        private class TokenData
        {
            public int Token { get; set; }

            public string TokenString { get; set; }

            public int Position { get; set; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextMateParser"/> class.
        /// </summary>
        public TextMateParser()
        {
            // UseScheme is switched on by default, which is why ShouldSerializeUseScheme stores it
            // only when false.
            UseScheme = true;
            // The default theme is loaded at construction so that colouring works before ThemeName
            // is ever set.
            UpdateTheme();
        }

        /// <inheritdoc/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string FileName
        {
            get
            {
                return base.FileName;
            }

            set
            {
                // The grammar reloads only when the name actually changes.
                if(base.FileName != value)
                {
                    base.FileName = value;
                    OnFileNameChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the theme used for syntax highlighting.
        /// </summary>
        [DefaultValue(ThemeName.Dark)]
        public ThemeName ThemeName
        {
            get
            {
                return themeName;
            }

            set
            {
                if (themeName != value)
                {
                    themeName = value;
                    OnThemeNameChanged();
                }
            }
        }

        /// <summary>
        /// Gets the current language definition used by the parser, which contains the TextMate grammar, theme, and language configuration.
        /// </summary>
        /// <remarks>The language definition encapsulates the grammar, theme, and configuration required for
        /// tokenizing and styling source code. It is typically loaded based on the file type or extension and is used
        /// internally to parse and format the content. Accessing this property allows inspection of the current
        /// language settings but does not allow direct modification.</remarks>
        [Browsable(false)]
        public LanguageDefinition LanguageDefinition
        {
            get
            {
                return languageDefinition;
            }
        }

        /// <summary>
        /// Creates a code completion repository for the TextMate grammar parser.
        /// </summary>
        /// <remarks>
        /// Override this method to customize or replace the code completion repository for the parser, allowing you to provide
        /// specialized code completion providers for TextMate grammar files and related code.
        /// </remarks>
        /// <returns>
        /// An instance of <see cref="TextMateRepository"/> that supports code completion for this parser.
        /// </returns>
        public override ICodeCompletionRepository CreateRepository()
        {
            return new TextMateRepository(this, CaseSensitive, SyntaxTree);
        }

        /// <inheritdoc/>
        public override void ResetOptions()
        {
            Options = DefaultTextMateOptions;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeOptions()
        {
            return Options != DefaultTextMateOptions;
        }

        /// <inheritdoc/>
        public virtual bool ShouldSerializeUseScheme()
        {
            return !UseScheme;
        }

        /// <inheritdoc />
        public override int ParseText(int state, int line, string str, ref StringItemInfo[]? colorData)
        {
            var grammar = languageDefinition.Grammar;
            var colors = languageDefinition.Theme;

            if (grammar != null && colors != null)
            { 
                // An unknown state, including the first line's state, yields null, and
                // TokenizeLine then starts from the grammar's initial rule stack.
                var stack = GetStackFromState(state);
                // TimeSpan.MaxValue removes the time limit, so a long line is always tokenized
                // fully rather than cut short.
                var result = grammar.TokenizeLine(str, stack, TimeSpan.MaxValue);

                if (result != null)
                {
                    // The state must be computed before colouring, because the returned value is
                    // what the editor passes back in for the next line.
                    state = GetStateFromStack(result.RuleStack);
                    ParseText(result, colors, line, str, ref colorData);
                    return state;
                }
            }

            // This fallback is used when no grammar or theme is loaded, or when tokenization
            // returns nothing.
            return base.ParseText(state, line, str, ref colorData);
        }

        /// <inheritdoc/>
        public override void CodeCompletion(string text, StringItemInfo[]? textData, Point position, CodeCompletionArgs e)
        {
            e.CompletionType = GetCompletionType(e, textData, position);

            switch (e.CompletionType)
            {
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.CompleteWord:
                case CodeCompletionType.ListWords:
                    (CompletionRepository as ITextMateRepository)
                        .CodeCompletion(e, text, position, validTokens);
                    break;

                case CodeCompletionType.CompleteBrace:
                    CompleteBrace(position, e);
                    break;

                default:
                    base.CodeCompletion(text, textData, position, e);
                    break;
            }
        }

        /// <inheritdoc/>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // Any opening character of an auto-closing pair is treated as a brace to complete.
            if (bracePairs.ContainsKey(ch))
            {
                return CodeCompletionType.CompleteBrace;
            }

            return base.GetCompletionType(ch);
        }

        /// <inheritdoc/>
        public override void ReparseText()
        {
            // Order matters here. Reset clears the collected tokens, folding must exist before
            // smart indent queries FoldedRanges, and tokens are collected afresh before the base
            // reparse.
            Reset();
            ParseUnit();
            CollectTokens();
            base.ReparseText();
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            base.Reset();
            validTokens.Clear();
        }

        /// <inheritdoc />
        public override int ParseText(
            int state,
            int line,
            string str,
            ref int pos,
            ref int len,
            ref int style)

        {
            // Advancing pos to the end of the line consumes the whole line in one step. The
            // unchanged state lets the token-by-token path stop at once, since colouring is done
            // by the overload that fills colorData.
            pos = str.Length;
            return state;
        }

        /// <inheritdoc/>
        public override int GetSmartIndent(int index, bool autoIndent)
        {
            if (autoIndent)
            {
                var rules = languageDefinition.Configuration?.IndentationRules;

                if (rules is not null && !rules.IsEmpty)
                {
                    // The level of the fold that contains the line is used as the indent level.
                    // Lines outside any fold get 0. Returning -1 when rules are absent or auto
                    // indent is off passes the decision back to the caller.
                    if(this.FoldedRanges.FindRange(index) is FoldedRange foldedRange)
                    {
                        return foldedRange.Level;
                    }

                    return 0;
                }
            }

            return -1;
        }

        /// <inheritdoc/>
        public override string? GetSmartIndentString(
            int index,
            bool autoIndent,
            bool useSpaces,
            int spacesInTab)
        {
            if (autoIndent)
            {
                var indentString = GetMatchingIndentString(index);
                if (indentString is not null)
                {
                    // A line matching the decrease pattern keeps the opening line's indent. Any
                    // other line gets one more unit, either spacesInTab spaces or a tab.
                    return IsIndentEnd(index) ? indentString
                        : indentString + (useSpaces ? new string(' ', spacesInTab) : "\t");
                }
            }

            return null;
        }

        /// <inheritdoc/>
        public override bool SmartFormat(
            ref Point pos,
            bool useSpace,
            int spacesInTab,
            ITextUndoList operations,
            string key = "")
        {
            if (!string.IsNullOrEmpty(key) && SmartFormatChars is not null
                && SmartFormatChars.Contains(key[0]))
            {
                var index = pos.Y;
                // Reindenting happens only when the typed key is a smart-format character and the
                // current line matches the decrease pattern.
                if (IsIndentEnd(index))
                {
                    var s = Strings[index];
                    // The existing leading whitespace length is read before s is reused for the
                    // new indent. A line with no non-whitespace text counts as length 0.
                    var indentLen = IndexOfNonWhitespaceChar(s);

                    s = GetMatchingIndentString(pos.Y);
                    if (s is not null)
                    {
                        pos.X = s.Length + 1;
                        // The undo entry replaces columns 0 through indentLen of this line with
                        // the indent of the fold's start line.
                        operations.Add(new TextUndo(new Point(0, pos.Y), new Point(indentLen >= 0 ? indentLen : 0, pos.Y), s, null));
                    }
                }
            }

            // true is returned even when nothing changed.
            return true;
        }

        /// <inheritdoc/>
        public override string? GetSingleLineComment()
        {
            var comments = languageDefinition.Configuration?.Comments;
            // An empty line comment in the configuration falls back to the base marker.
            if (!string.IsNullOrEmpty(comments?.LineComment))
            {
                return comments.LineComment;
            }

            return base.GetSingleLineComment();
        }

        /// <inheritdoc/>
        public override bool GetMultiLineComment(out string? start, out string? end)
        {
            var comments = languageDefinition.Configuration?.Comments;
            // Block comments are used only when exactly two entries, start and end, are
            // configured.
            if (comments?.BlockComment?.Count == 2)
            {
                start = comments?.BlockComment[0].ToString();
                end = comments?.BlockComment[1].ToString();
                return true;
            }

            return base.GetMultiLineComment(out start, out end);
        }

        /// <summary>
        /// Initializes or updates the indentation rules for the current language definition.
        /// </summary>
        /// <remarks>This method updates the indentation rules for the current language definition if it exists.
        /// If no indentation rules are currently defined, new rules are created with the specified values.  Parameters
        /// that are <see langword="null"/> leave the corresponding rules unchanged.</remarks>
        /// <param name="increase">A regular expression pattern used to match patterns where indentation should increase.  This value is optional;
        /// pass <see langword="null"/> to leave the existing value unchanged.</param>
        /// <param name="decrease">A regular expression pattern used to match patterns where indentation should decrease.  This value is optional;
        /// pass <see langword="null"/> to leave the existing value unchanged.</param>
        /// <param name="unindent">A regular expression pattern used to match patterns where indentation should be reset to zero.  This value is
        /// optional; pass <see langword="null"/> to leave the existing value unchanged.</param>
        public void InitIndentationRules(string? increase, string? decrease, string? unindent)
        {
            // Without a loaded configuration the call does nothing. Rules are created only on
            // first need, and null arguments keep the current values.
            var configuration = this.LanguageDefinition?.Configuration;
            if (configuration is null)
            {
                return;
            }

            var indentation = configuration.IndentationRules;
            if (indentation is null)
            {
                indentation = new Indentation();
                configuration.IndentationRules = indentation;
            }

            if (increase is not null)
            {
                indentation.Increase = increase;
            }

            if (decrease is not null)
            {
                indentation.Decrease = decrease;
            }

            if (unindent is not null)
            {
                indentation.Unindent = unindent;
            }
        }

        /// <summary>
        /// Gets the indentation string that matches the indentation of a subsequent line based on the specified line
        /// index.
        /// </summary>
        /// <remarks>This method determines the indentation for a line by examining the folded range
        /// containing the specified index.</remarks>
        /// <param name="index">The 0-based index of the line being indented. Must be within the range of the available lines.</param>
        /// <returns>A string representing the indentation of the first non-whitespace character in the folded range containing
        /// <paramref name="index"/>  Returns <see langword="null"/> if no indentation rules are defined, the index is
        /// out of range, or no folded  range is found at the specified index.</returns>
        protected string? GetMatchingIndentString(int index)
        {
            var rules = this.languageDefinition.Configuration?.IndentationRules;

            if (rules is not null && !rules.IsEmpty)
            {
                if (this.FoldedRanges.FindRange(index) is FoldedRange foldedRange)
                {
                    int startFoldIndex = foldedRange.StartPoint.Y;
                    // The start line of the fold is range-checked before it is read, because folds
                    // can report a line past the end of the document.
                    if (this.Strings is not null && startFoldIndex >= 0 && startFoldIndex < this.Strings.Count)
                    {
                        string linetext = this.Strings[startFoldIndex];
                        int startLinePosition = this.IndexOfNonWhitespaceChar(linetext);
                        // A start line made only of whitespace gives an empty indent rather than
                        // null.
                        if (startLinePosition < 0)
                        {
                            return string.Empty;
                        }

                        return linetext.Substring(0, startLinePosition);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified index represents the end of indented code based on the indentation rules.
        /// </summary>
        /// <remarks>This method evaluates the decrease indentation pattern of the indentation rules
        /// against the text of the line.</remarks>
        /// <param name="index">The index of the line to evaluate. Must be a non-negative integer within the valid range of the document's
        /// lines.</param>
        /// <returns><see langword="true"/> if the line at the specified index matches the criteria for the end of indented code;
        /// otherwise, <see langword="false"/>.</returns>
        protected bool IsIndentEnd(int index)
        {
            if (this.Strings is not null && index >= 0 && index < this.Strings.Count)
            {
                string linetext = this.Strings[index];
                var rules = languageDefinition.Configuration?.IndentationRules;
                if (rules is not null && !rules.IsEmpty)
                {
                    Regex decrease = new Regex(
                            rules.Decrease,
                            RegexOptions.Compiled | RegexOptions.Singleline);

                    return decrease.IsMatch(linetext);
                }
            }

            return false;
        }

        /// <inheritdoc/>
        protected override void ProcessIndentationBasedFolding()
        {
            // When indentation rules exist, ProcessFolding already builds indentation ranges.
            // Skipping the base pass avoids a second, conflicting set of ranges.
            var rules = languageDefinition.Configuration?.IndentationRules;
            if (rules is not null && !rules.IsEmpty)
            {
                return;
            }

            base.ProcessIndentationBasedFolding();
        }

        /// <summary>
        /// Processes folding ranges in the document based on TextMate grammar rules and indentation rules.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This unified folding method handles both TextMate marker-based folding and indentation-based folding in a single operation,
        /// avoiding conflicts that occur when using separate methods. It processes folding regions defined by
        /// TextMate start and end markers, as well as indentation changes throughout the document.
        /// </para>
        /// <para>
        /// The method uses two separate stacks to track different types of folding:
        /// </para>
        /// <list type="bullet">
        /// <item><description>Marker-based folding stack: Opens when start markers are found in TextMate folding configuration, closes when corresponding end markers are encountered</description></item>
        /// <item><description>Indentation-based folding stack: Opens when lines match increase indentation patterns (unless they match unindent patterns), closes when lines match decrease indentation patterns (unless they also match unindent patterns)</description></item>
        /// </list>
        /// <para>
        /// Folding ranges are created as <see cref="FoldedRange"/> objects and added to the <see cref="FoldedRanges"/> collection.
        /// </para>
        /// </remarks>
        /// <seealso cref="FoldedRanges"/>
        /// <seealso cref="languageDefinition"/>
        /// <seealso cref="SyntaxParser.ProcessIndentationBasedFolding()"/>
        protected virtual void ProcessFolding()
        {
            var formatDecrease = default(Regex);
            var formatIncrease = default(Regex);
            var formatUnindent = default(Regex);

            var start = default(Regex);
            var end = default(Regex);

            var folding = languageDefinition.Configuration?.Folding;
            var indentation = languageDefinition.Configuration?.IndentationRules;

            bool hasIndentationRules = indentation is not null && !indentation.IsEmpty;
            if(hasIndentationRules)
            {
                formatDecrease = new Regex(
                    indentation.Increase,
                    RegexOptions.Compiled | RegexOptions.Singleline);

                formatIncrease = new Regex(
                    indentation.Decrease,
                    RegexOptions.Compiled | RegexOptions.Singleline);

                formatUnindent = string.IsNullOrEmpty(indentation.Unindent) ? null : new Regex(
                    indentation.Unindent,
                    RegexOptions.Compiled | RegexOptions.Singleline);
            }

            bool needProcessFolding = folding is not null && !folding.IsEmpty;
            if (needProcessFolding)
            {
                start = new Regex(
                        folding.Markers.Start,
                        RegexOptions.Compiled | RegexOptions.Singleline);

                end = new Regex(
                        folding.Markers.End,
                        RegexOptions.Compiled | RegexOptions.Singleline);
            }

            // Nothing is folded here when neither markers nor indentation rules are configured.
            // The regexes above stay null in that case.
            if (!(needProcessFolding || hasIndentationRules))
            {
                return;
            }

            // A single stack holds both marker ranges and indentation ranges. A closing match
            // always closes the most recently opened range of either kind.
            IList<IRange> stackIndent = new List<IRange>();
            // BeginUpdate and EndUpdate enclose all additions so that listeners see one change.
            // The finally block makes sure EndUpdate runs even if a pattern throws.
            FoldedRanges.BeginUpdate();
            try
            {
                for (int i = 0; i < Strings.Count; i++)
                {
                    string line = Strings[i];

                    var startMatches = start?.Matches(line);
                    if (startMatches is not null)
                    {
                        foreach (Match match in startMatches)
                        {
                            if (match.Success)
                            {
                                // The level is the nesting depth at the moment the range opens,
                                // starting at 1 for an outermost range.
                                IRange range = new FoldedRange(
                                    new Point(match.Index, i),
                                    new Point(match.Index + match.Length, i),
                                    stackIndent.Count + 1);
                                FoldedRanges.Add(range);
                                stackIndent.Add(range);
                            }
                        }
                    }

                    var endMatches = end?.Matches(line);
                    if (endMatches is not null)
                    {
                        foreach (Match match in endMatches)
                        {
                            if (match.Success)
                            {
                                IRange? model = null;
                                // A closing match with nothing open is ignored rather than treated
                                // as an error.
                                if (stackIndent.Count > 0)
                                {
                                    model = stackIndent[stackIndent.Count - 1];
                                    stackIndent.RemoveAt(stackIndent.Count - 1);
                                }

                                if (model is not null)
                                {
                                    model.EndPoint = new Point(match.Index + match.Length, i);
                                }
                            }
                        }
                    }

                    // A line that matches the unindent pattern neither opens nor closes
                    // indentation ranges. Marker ranges on that line are still processed.
                    if (formatUnindent is null || !formatUnindent.IsMatch(line))
                    {
                        // The pattern held in formatIncrease comes from indentation.Decrease, so a
                        // match here closes the newest open range. Closing comes before opening, so
                        // a line such as "} else {" ends the enclosing range and opens the next.
                        var increaseMatches = formatIncrease?.Matches(line);
                        if (increaseMatches is not null)
                        {
                            foreach (Match match in increaseMatches)
                            {
                                if (match.Success)
                                {
                                    IRange? model = null;
                                    if (stackIndent.Count > 0)
                                    {
                                        model = stackIndent[stackIndent.Count - 1];
                                        stackIndent.RemoveAt(stackIndent.Count - 1);
                                    }

                                    if (model is not null)
                                    {
                                        model.EndPoint = new Point(match.Index + match.Length, i);
                                    }
                                }
                            }
                        }

                        // The pattern held in formatDecrease comes from indentation.Increase, so a
                        // match here opens a range.
                        var decreaseMatches = formatDecrease?.Matches(line);
                        if (decreaseMatches is not null)
                        {
                            foreach (Match match in decreaseMatches)
                            {
                                if (match.Success)
                                {
                                    IRange range = new FoldedRange(
                                        new Point(match.Index, i),
                                        new Point(match.Index + match.Length, i),
                                        stackIndent.Count + 1);
                                    FoldedRanges.Add(range);
                                    stackIndent.Add(range);
                                }
                            }
                        }
                    }
                }

                // Ranges still open at the end of the document are closed at column 0 of the line
                // just past the last one.
                foreach (var range in stackIndent)
                {
                    range.EndPoint = new Point(0, Strings.Count);
                }
            }
            finally
            {
                FoldedRanges.EndUpdate();
            }
        }

        /// <summary>
        /// Determines whether the specified token value is valid for code completion.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is used to validate tokens during the parsing process. It checks that the token contains only 
        /// letters, digits, and underscores, and that it starts with a letter or underscore.
        /// Tokens that fail these criteria are considered invalid and will be ignored during processing.
        /// </para>
        /// </remarks>
        /// <param name="tokenValue">The token string to validate.</param>
        /// <returns><see langword="true"/> if the token value consists only of letters, digits, or underscores, and starts with a letter
        /// or underscore; otherwise, <see langword="false"/>.</returns>
        protected virtual bool IsValidToken(string tokenValue)
        {
            // Null, empty and all-whitespace values are rejected before indexing the first
            // character.
            if (string.IsNullOrWhiteSpace(tokenValue))
                return false;

            char first = tokenValue[0];
            if (!char.IsLetter(first) && first != '_')
                return false;

            // char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII.
            foreach (char ch in tokenValue)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified rules and scopes are valid based on predefined criteria.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method evaluates the provided rules and scopes to ensure they meet specific criteria. If a rule with a non-empty name is found, it is returned as the valid rule name.
        /// If no rules are valid, the method checks the scopes for specific keywords  to determine validity.
        /// Invalid scopes include those containing the substrings "comment", "punctuation", "string", or "preprocessor".
        /// </para>
        /// </remarks>
        /// <param name="scopes">A list of scope strings to validate. Each string represents a specific context or area of interest.</param>
        /// <param name="rules">A list of <see cref="ThemeTrieElementRule"/> objects representing rules to evaluate. Each rule may contain a
        /// name that identifies a valid configuration.</param>
        /// <param name="ruleName">When this method returns, contains the name of the valid rule if one is found; otherwise, an empty string.
        /// This parameter is passed uninitialized.</param>
        /// <returns><see langword="true"/> if the <paramref name="rules"/> or <paramref name="scopes"/> contain a valid rule or scope;
        /// otherwise, <see langword="false"/>.</returns>
        protected virtual bool IsValidRulesOrScopes(List<string> scopes, List<ThemeTrieElementRule> rules, out string ruleName)
        {
            ruleName = string.Empty;

            foreach (var elem_rule in rules)
            {
                if (!string.IsNullOrEmpty(elem_rule.name))
                {
                    ruleName = elem_rule.name;

                    return true;
                }
            }

            // Scopes are reached only when no matched theme rule has a name. Any excluded scope
            // rejects the token outright. Otherwise the last scope in the list becomes the name.
            foreach (var elem_scope in scopes)
            {
                if (elem_scope.Contains("comment"))
                {
                    return false;
                }

                if (elem_scope.Contains("punctuation"))
                {
                    return false;
                }

                if (elem_scope.Contains("string"))
                {
                    return false;
                }

                if (elem_scope.Contains("preprocessor"))
                {
                    return false;
                }

                ruleName = elem_scope;
            }

            // An empty scope list leaves the name empty, so the token is rejected.
            return !string.IsNullOrEmpty(ruleName);
        }

        /// <summary>
        /// Processes the tokens of the document and collects the tokens of the document based on a TextMate theme rules.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method collects tokens based on the current text mate grammar using text mate theme rules for the code completion.
        /// </para>
        /// </remarks>
        protected virtual void CollectTokens()
        {
            if (this.Strings is null)
            {
                return;
            }

            IStateStack? ruleStack = null;
            var grammar = languageDefinition.Grammar;
            var colors = languageDefinition.Theme;
            if (grammar != null && colors != null)
            {
                foreach (var str in this.Strings)
                {
                    // Tokenization starts from a null stack and carries the stack from line to
                    // line, independent of the cached per-line states used for colouring.
                    var result = grammar.TokenizeLine(str, ruleStack, TimeSpan.MaxValue);
                    ruleStack = result.RuleStack;
                    foreach (var token in result.Tokens)
                    {
                        int start = token.StartIndex > str.Length ? str.Length : token.StartIndex;
                        int end = token.EndIndex > str.Length ? str.Length : token.EndIndex;

                        string tokenStr = str.Substring(start, end - start);
                        // The first valid occurrence of a word fixes its stored scope. Later
                        // occurrences are skipped by the ContainsKey check.
                        if (!validTokens.ContainsKey(tokenStr) && IsValidToken(tokenStr) && IsValidRulesOrScopes(token.Scopes, colors.Match(token.Scopes), out var validScope))
                        {
                            validTokens[tokenStr] = validScope;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Processes the document structure and applies folding ranges based on indentation rules.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method performs marker based folding and indentation-based folding, and then runs the
        /// base indentation-based folding when it is enabled in the parser options.
        /// </para>
        /// </remarks>
        /// <seealso cref="CollectTokens"/>
        protected virtual void ParseUnit()
        {
            if (this.Strings is null)
            {
                return;
            }

            ProcessFolding();
            // With indentation rules present, the override above turns this call into a no-op, so
            // only languages without rules get the base indentation folding.
            if ((this.Options & SyntaxOptions.IndentationBasedFolding) != 0)
            {
                ProcessIndentationBasedFolding(); 
            }
        }

        /// <summary>
        /// Attempts to auto-complete the brace character at the specified text position based on the language completion rules.
        /// </summary>
        /// <param name="position">The position in the text where the brace character is located.</param>
        /// <param name="e">CodeCompletionArgs provides the structure which indicates the code completion type and related information.</param>
        /// <returns>
        /// <see langword="true" /> if the brace is successfully completed; otherwise, <see langword="false" />.
        /// </returns>
        protected virtual bool CompleteBrace(Point position, CodeCompletionArgs e)
        {
            string str = string.Empty;
            string text = Strings[position.Y];

            // The typed character is the one just left of the caret. At column 0 the index is
            // clamped to the first character.
            char ch = text[Math.Max(0, position.X - 1)];

            // When non-blank text follows the caret, auto-close happens only if the next character
            // is listed in closeBefore. An empty closeBefore blocks closing in that case.
            if (position.X < text.TrimEnd().Length)
            {
                string s = text.Substring(position.X, 1);
                // Only the single character right after the caret is tested against closeBefore.
                if (string.IsNullOrEmpty(closeBefore) || !closeBefore.Contains(s))
                {
                    return false;
                }
            }

            if (bracePairs.ContainsKey(ch))
                str = " " + SyntaxConsts.DefaultCaretAndSelectSymbol + bracePairs[ch];

            if (!string.IsNullOrEmpty(str))
            {
                e.EndPosition = position;
                e.StartPosition = position;
                e.Provider = new BraceInfo();
                ((BraceInfo)e.Provider).Brace = str;
                e.SelIndex = 0;
                e.Interval = 0;
                e.NeedShow = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the current syntax highlighting theme and clears all related caches.
        /// </summary>
        protected virtual void UpdateTheme()
        {
            // Scheme styles, cached states and style indexes all depend on the theme, so they are
            // cleared together before the new theme loads.
            Scheme.Styles.Clear();
            stateStack.Clear();
            lexStyles.Clear();

            // Every ThemeName of TextMateSharp 2.0.5 names a built-in theme (it has no Custom value),
            // so the named theme is always loaded. A theme loaded through LoadThemeFromPath stays
            // until ThemeName changes.
            languageDefinition.LoadTheme(themeName);
        }

        /// <summary>
        /// Updates the code completion characters based on the current language definition's auto-closing pairs.
        /// </summary>
        protected virtual void UpdateCodeCompletionChars()
        {
            bracePairs.Clear();
            closeBefore = languageDefinition.Configuration?.AutoCloseBefore;

            var pairs = languageDefinition.Configuration?.AutoClosingPairs;
            if (pairs != null)
            {
                if (pairs.CharPairs != null)
                {
                    foreach (var item in pairs.CharPairs)
                    {
                        // Character pairs need exactly two entries. Later entries for the same
                        // opening character overwrite earlier ones.
                        if (item.Count == 2)
                        {
                            bracePairs[item[0]] = item[1];
                        }
                    }
                }

                if (pairs.AutoPairs != null)
                {
                    foreach (var item in pairs.AutoPairs)
                    {
                        // Only single-character open and close strings can be auto-closed. Auto
                        // pairs are applied after character pairs and override them.
                        if (!string.IsNullOrEmpty(item.Open) && item.Open.Length == 1 && item.Close.Length == 1)
                        {
                            bracePairs[item.Open.ToCharArray().First()] = item.Close.ToCharArray().First();
                        }
                    }
                }
            }

            // The opening characters become the characters that trigger completion, and
            // GetCompletionType maps them to CompleteBrace.
            CodeCompletionChars = bracePairs.Keys.ToArray();
        }

        /// <summary>
        /// Retrieves the file extension associated with the current file name, including the leading period.
        /// </summary>
        /// <returns>The file extension, including the leading period, or an empty string if the file name is not set.</returns>
        protected virtual string GetGrammarExtension()
        {
            if (!string.IsNullOrEmpty(FileName))
            {
                return Path.GetExtension(FileName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Updates the language grammar used for syntax highlighting and resets related caches and scheme information.
        /// </summary>
        protected virtual void UpdateGrammar()
        {
            var fileType = GetGrammarExtension();
            // The grammar depends on the file extension, so style and state caches are dropped
            // before it loads. Brace pairs are rebuilt afterwards from the new configuration.
            Scheme.Styles.Clear();
            Scheme.FileType = fileType;
            stateStack.Clear();
            lexStyles.Clear();

            languageDefinition.LoadGrammar(fileType);
            UpdateCodeCompletionChars();
        }

        /// <summary>
        /// Handles changes to the value of the <see cref="FileName"/> property.
        /// </summary>
        protected virtual void OnFileNameChanged()
        {
            UpdateGrammar();
        }

        /// <summary>
        /// Handles changes to the theme name and updates the highlighting accordingly.
        /// </summary>
        protected virtual void OnThemeNameChanged()
        {
            UpdateTheme();
            // The full line range, 0 to int.MaxValue, is signalled so every line is recoloured
            // with the new theme.
            Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
        }

        /// <summary>
        /// Parses the given tokenized line and applies color and font style information to the specified string.
        /// </summary>
        /// <param name="result">The tokenization result containing token and scope information.</param>
        /// <param name="theme">The theme used to resolve colors and styles for tokens.</param>
        /// <param name="line">The line number being processed.</param>
        /// <param name="str">The string to be styled.</param>
        /// <param name="colorData">The array of <see cref="StringItemInfo"/> to be updated with style information.</param>
        protected virtual void ParseText(ITokenizeLineResult result, Theme theme, int line, string str, ref StringItemInfo[] colorData)
        {
            IList<TokenData> lineTokens = new List<TokenData>();
            // Each parse of a line replaces that line's token list, so the list always reflects
            // the latest text.
            if (!tokens.ContainsKey(line))
            {
                tokens.Add(line, lineTokens);
            }
            else
            {
                tokens[line] = lineTokens;
            }

            int strLength = str.Length;

            foreach (IToken token in result.Tokens)
            {
                // Token indexes are clamped to the line length so that the Substring and colorData
                // writes below stay in range when a token reports an end past the line.
                int start = token.StartIndex > str.Length ? str.Length : token.StartIndex;
                int end = token.EndIndex > str.Length ? str.Length : token.EndIndex;

                int? foreColorId = null;
                int? backColorId = null;
                FontStyle? fontStyle = null;

                string name = string.Empty;
                // The first non-empty value of each attribute wins across the matched theme rules,
                // so rule order decides the name, colours and font style.
                foreach (var themeRule in theme.Match(token.Scopes))
                {
                    if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(themeRule.name))
                    {
                        name = themeRule.name;
                    }

                    // Zero and below count as unset here, so only positive colour ids are taken
                    // from a rule.
                    if (foreColorId is null && themeRule.foreground > 0)
                    {
                        foreColorId = themeRule.foreground;
                    }

                    if (backColorId is null && themeRule.background > 0)
                    {
                        backColorId = themeRule.background;
                    }

                    if (fontStyle is null && themeRule.fontStyle != FontStyle.NotSet)
                    {
                        fontStyle = themeRule.fontStyle;
                    }
                }

                // A missing colour id becomes -1, which GetColor maps to Color.Empty.
                var bkColor = GetColor(backColorId ?? -1, theme);
                var foreColor = GetColor(foreColorId ?? -1, theme);
                var lexFontStyle = (fontStyle ?? FontStyle.NotSet).ToFontStyle();

                // Styles that have a theme rule name are shared by that name. Unnamed ones are
                // shared by the colour and font combination, so repeated tokens reuse one scheme
                // style.
                int styleIndex = FindOrAddLexStyle(name, bkColor, foreColor, lexFontStyle);

                TokenData data = new TokenData();
                data.Position = start;
                data.TokenString = str.Substring(start, end - start);
                data.Token = styleIndex;
                lineTokens.Add(data);

                for (int i = start; i < Math.Min(end, strLength); i++)
                {
                    // The stored byte is the style index plus one, so 0 stays free to mean no
                    // style. For example, style index 4 is written as 5. The byte cast wraps once
                    // the index passes 254.
                    colorData[i].Data = (byte)(styleIndex + 1);
                    colorData[i].TextStyle = TextStyle.Normal;
                }
            }
        }

        /// <summary>
        /// Finds an existing lexical style that matches the specified background color, foreground color, and font style, or creates and adds a new style if none exists.
        /// </summary>
        /// <param name="bkColor">The background color for the style.</param>
        /// <param name="foreColor">The foreground (text) color for the style.</param>
        /// <param name="fontStyle">The font style for the style.</param>
        /// <returns>The index of the matching or newly created lexical style.</returns>
        private int FindOrAddLexStyle(Color bkColor, Color foreColor, Lexer.LexFontStyle fontStyle)
        {
            string name = $"{bkColor}-{foreColor}-{fontStyle}";

            if (lexStyles.TryGetValue(name, out int index))
            {
                return index;
            }

            var style = new LexStyle(Scheme);
            style.Name = name;
            style.FontStyle = fontStyle;
            style.BackColor = bkColor;
            style.ForeColor = foreColor;

            Scheme.Styles.Add(style);

            // The index is read after the style is added to the scheme, so it is the position the
            // scheme assigned.
            index = style.Index;
            lexStyles[name] = index;

            return index;
        }

        private int FindOrAddLexStyle(string name, Color bkColor, Color foreColor, Lexer.LexFontStyle fontStyle)
        {
            // Without a rule name, the key falls back to the colour and font text. Two rules with
            // the same name but different colours therefore share the first style created.
            string lexStyleName = string.IsNullOrEmpty(name) ? $"{bkColor}-{foreColor}-{fontStyle}" : name;

            if (lexStyles.TryGetValue(lexStyleName, out int index))
            {
                return index;
            }

            var style = new LexStyle(Scheme);
            style.Name = lexStyleName;
            style.FontStyle = fontStyle;
            style.BackColor = bkColor;
            style.ForeColor = foreColor;

            Scheme.Styles.Add(style);

            index = style.Index;
            lexStyles[lexStyleName] = index;

            return index;
        }

        /// <summary>
        /// Retrieves the <see cref="IStateStack"/> associated with the specified state.
        /// </summary>
        /// <param name="state">The unique identifier of the state whose stack is to be retrieved.</param>
        /// <returns>The <see cref="IStateStack"/> for the specified state, or <see langword="null"/> if no stack exists for the
        /// given state.</returns>
        private IStateStack? GetStackFromState(int state)
        {
            if (stateStack.TryGetValue(state, out var stack))
            {
                return stack;
            }

            return null;
        }

        /// <summary>
        /// Computes an integer representing the current state of a stack based on its depth and, if available, the
        /// identifier of the top-most rule.
        /// </summary>
        /// <param name="stack">The stack object whose depth and top rule to use when calculating the state value. Cannot be null.</param>
        /// <returns>An integer that encodes the stack's depth shifted by 20 bits plus the top rule's identifier, or just
        /// the shifted depth if no rule is present.</returns>
        private int GetStackState(StateStack stack)
        {
            // The state packs the stack depth into the bits above bit 20 and adds the top rule id
            // below them. For example, depth 3 with rule id 7 gives 3 << 20 = 3145728, plus 7, for
            // 3145735. The editor stores only this integer per line, so it is the key that leads
            // back to the full stack.
            int ret = (stack.Depth << 20);
            if (stack.RuleId != null)
            {
                ret += stack.RuleId.Id;
            }

            return ret;
        }

        /// <summary>
        /// Retrieves the state value associated with the specified stack and updates the internal state stack mapping.
        /// </summary>
        /// <param name="stack">The state stack for which to obtain the state value. Cannot be null.</param>
        /// <returns>The integer state value corresponding to the provided stack.</returns>
        private int GetStateFromStack(IStateStack stack)
        {
            StateStack ss = (StateStack)stack;

            int state = GetStackState(ss);
            // The last stack seen for a state value replaces any earlier one. The next line's
            // tokenization resumes from whatever stack is stored under the value this line
            // returned.
            stateStack[state] = ss;

            return state;
        }

        /// <summary>
        /// Retrieves the color associated with the specified color identifier from the given theme.
        /// </summary>
        /// <param name="colorId">The identifier used to look up the color in the theme.</param>
        /// <param name="theme">The theme instance from which to obtain the color.</param>
        /// <returns>The matching color if found; otherwise, <see cref="Color.Empty"/>.</returns>
        private Color GetColor(int colorId, Theme theme)
        {
            // -1 is the marker used by ParseText for a colour id the theme did not set.
            if (colorId == -1) // Does not exist
            {
                return Color.Empty;
            }

            return ColorHelper.HexToColor(theme.GetColor(colorId));
        }
    }
}
