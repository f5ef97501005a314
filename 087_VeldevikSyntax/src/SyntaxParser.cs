using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    /// <summary>
    /// A syntax parser: colours text (as a <see cref="Lexer.Lexer"/>), builds a syntax tree,
    /// folds, indents and answers code completion.
    /// </summary>
    public interface ISyntaxParser : ILexer
    {
        SyntaxOptions Options { get; set; }

        ISyntaxTree SyntaxTree { get; set; }

        ICodeCompletionRepository CompletionRepository { get; set; }

        FoldedRanges FoldedRanges { get; }

        char[] CodeCompletionChars { get; set; }

        char[] AutoIndentChars { get; set; }

        char[] SmartFormatChars { get; set; }

        int ParseInterval { get; set; }

        event EventHandler<EventArgs> Notification;

        void ReparseText();

        void ReparseText(bool useThread, int first, int last);

        bool ReparseBlock(Point position);

        void Prepare(string fileName, IStringList lines, ISyntaxTree syntaxTree, bool useThread, PrepareReason reason = PrepareReason.None);

        ISyntaxNode GetNodeAt(Point position);

        void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e);

        /// <summary>Code completion that may run off the main thread when <paramref name="useThread"/> is true.</summary>
        void CodeCompletion(string text, StringItemInfo[] textData, Point position, bool useThread, CodeCompletionArgs e);

        CodeCompletionType GetCompletionType(char ch);

        bool IsCodeCompletionChar(char ch, byte style, ref int interval);

        int GetSmartIndent(int index, bool autoIndent);

        string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab);

        bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList operations, string key = "");

        string GetSingleLineComment();

        bool GetMultiLineComment(out string start, out string end);

        int Outline(IList<IRange> ranges);

        int GetStructureGuideLines(IList<IRange> guideLines);

        int GetSyntaxErrors(IList<ISyntaxError> errors);

        object FindDeclaration(string text, Point position);

        SymbolLocation FindDeclaration(Point position, bool includeNonSource = false);

        int FindReferences(Point position, IRangeList references, bool allDocuments = false);

        int FindImplementations(Point position, IRangeList references, bool allDocuments = false);

        void FindReferences(Point position);

        bool SupportsCodeActions();

        bool SupportsAsyncParsing();

        bool SupportsTextChanges();

        void OnTextChanged(ITextUndo operation);

        void StopParsing(bool discard = false);

        void PositionChanged(int x, int y, int deltaX, int deltaY);

        bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations);

        IRange GetActiveStatementAt(Point position);

        IList<ICodeFix> GetCodeFixes(ISyntaxError error, bool allDocuments = false);

        IList<ICodeRefactor> GetCodeRefactors(Point startPos, Point endPos, bool allDocuments);

        ICodeSnippetsProvider CodeSnippets { get; }

        char[] Delimiters { get; set; }
    }

    /// <summary>
    /// The base of the syntax parsers.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class SyntaxParser : Veldevik.Syntax.Lexer.Parser, ISyntaxParser, IUpdate
    {
        private static readonly char[] DefaultCodeCompletionChars = { '.' };
        private static readonly char[] DefaultAutoIndentChars = { '{' };
        private static readonly char[] DefaultSmartFormatChars = { '}' };
        private static readonly char[] DefaultDelimiters = ";.,:'\"{}[]()?!@$%^&*-+=|\\/<>".ToCharArray();
        private const int DefaultParseInterval = 100;

        private ISyntaxTree syntaxTree = new SyntaxTree();
        private ICodeCompletionRepository completionRepository;
        private readonly FoldedRanges foldedRanges = new FoldedRanges();
        private SyntaxOptions options = SyntaxOptions.Default;
        private char[] codeCompletionChars = DefaultCodeCompletionChars;
        private char[] autoIndentChars = DefaultAutoIndentChars;
        private char[] smartFormatChars = DefaultSmartFormatChars;
        private int parseInterval = DefaultParseInterval;
        private char[] delimiters = DefaultDelimiters;
        private int updateCount;
        private int disableCount;

        /// <summary>
        /// Creates the parser with the defaults its Reset methods give.
        /// </summary>
        public SyntaxParser()
        {
            ResetDefaults();
        }

        /// <summary>
        /// Creates the parser and adds it to the container.
        /// </summary>
        public SyntaxParser(IContainer container)
            : base(container)
        {
            ResetDefaults();
        }

        private void ResetDefaults()
        {
            ResetOptions();
            ResetCodeCompletionChars();
            ResetAutoIndentChars();
            ResetSmartFormatChars();
        }

        /// <summary>
        /// Raised by <see cref="Notify"/>: that the parser has parsed (<see cref="SyntaxParserEventArgs"/>),
        /// found references to highlight (<see cref="HighlightReferencesEventArgs"/>), code actions
        /// (<see cref="CodeActionEventArgs"/>) or completed asynchronously (<see cref="CodeCompletionArgs"/>).
        /// </summary>
        public event EventHandler<EventArgs> Notification;

        /// <summary>
        /// Raised by <see cref="OnTextParsed"/> when a parse (possibly off the main thread) has finished.
        /// </summary>
        public event EventHandler TextParsed;

        /// <summary>
        /// Gets whether the code completion repository has been created.
        /// </summary>
        [Browsable(false)]
        public bool HasCompletionRepository => completionRepository != null;

        /// <summary>
        /// Gets the number of open <see cref="BeginUpdate"/> calls.
        /// </summary>
        [Browsable(false)]
        public int UpdateCount => updateCount;

        /// <summary>
        /// Gets or sets what the parser does besides colouring.
        /// </summary>
        public virtual SyntaxOptions Options
        {
            get
            {
                return options;
            }

            set
            {
                options = value;
            }
        }

        /// <summary>
        /// Gets or sets whether colouring uses the scheme's styles.
        /// </summary>
        public virtual bool UseScheme { get; set; }

        /// <summary>
        /// Gets or sets the syntax tree the parser builds.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ISyntaxTree SyntaxTree
        {
            get
            {
                return syntaxTree;
            }

            set
            {
                syntaxTree = value ?? new SyntaxTree();
                if (completionRepository != null)
                    completionRepository.SyntaxTree = syntaxTree;
            }
        }

        /// <summary>
        /// Gets or sets the code completion repository; created by <see cref="CreateRepository"/> on first use.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ICodeCompletionRepository CompletionRepository
        {
            get
            {
                return completionRepository ?? (completionRepository = CreateRepository());
            }

            set
            {
                completionRepository = value;
            }
        }

        /// <summary>
        /// Gets the code snippets of the language (of <see cref="ILexScheme.FileType"/>).
        /// </summary>
        [Browsable(false)]
        public virtual ICodeSnippetsProvider CodeSnippets => CompletionRepository.GetCodeSnippets(Scheme?.FileType ?? string.Empty);

        /// <summary>
        /// Gets the foldable regions found by the last parse.
        /// </summary>
        [Browsable(false)]
        public FoldedRanges FoldedRanges => foldedRanges;

        /// <summary>
        /// Gets or sets the characters that start code completion.
        /// </summary>
        public virtual char[] CodeCompletionChars
        {
            get
            {
                return codeCompletionChars;
            }

            set
            {
                codeCompletionChars = value ?? new char[0];
            }
        }

        /// <summary>
        /// Gets or sets the characters after which the next line is indented.
        /// </summary>
        public virtual char[] AutoIndentChars
        {
            get
            {
                return autoIndentChars;
            }

            set
            {
                autoIndentChars = value ?? new char[0];
            }
        }

        /// <summary>
        /// Gets or sets the characters that reformat the line when typed.
        /// </summary>
        public virtual char[] SmartFormatChars
        {
            get
            {
                return smartFormatChars;
            }

            set
            {
                smartFormatChars = value ?? new char[0];
            }
        }

        /// <summary>
        /// Gets or sets the characters that separate words (for word selection and completion).
        /// </summary>
        public virtual char[] Delimiters
        {
            get
            {
                return delimiters;
            }

            set
            {
                delimiters = value ?? new char[0];
            }
        }

        /// <summary>
        /// Gets or sets the delay in milliseconds before text is reparsed after a change.
        /// </summary>
        public virtual int ParseInterval
        {
            get
            {
                return parseInterval;
            }

            set
            {
                parseInterval = value;
            }
        }

        public virtual void ResetOptions()
        {
            Options = SyntaxOptions.Default;
        }

        public virtual bool ShouldSerializeOptions()
        {
            return Options != SyntaxOptions.Default;
        }

        public virtual void ResetCodeCompletionChars()
        {
            CodeCompletionChars = DefaultCodeCompletionChars;
        }

        public virtual bool ShouldSerializeCodeCompletionChars()
        {
            return !CodeCompletionChars.SequenceEqual(DefaultCodeCompletionChars);
        }

        public virtual void ResetAutoIndentChars()
        {
            AutoIndentChars = DefaultAutoIndentChars;
        }

        public virtual bool ShouldSerializeAutoIndentChars()
        {
            return !AutoIndentChars.SequenceEqual(DefaultAutoIndentChars);
        }

        public virtual void ResetSmartFormatChars()
        {
            SmartFormatChars = DefaultSmartFormatChars;
        }

        public virtual bool ShouldSerializeSmartFormatChars()
        {
            return !SmartFormatChars.SequenceEqual(DefaultSmartFormatChars);
        }

        public virtual void ResetParseInterval()
        {
            ParseInterval = DefaultParseInterval;
        }

        public virtual bool ShouldSerializeParseInterval()
        {
            return ParseInterval != DefaultParseInterval;
        }

        /// <summary>
        /// Creates the code completion repository.
        /// </summary>
        public virtual ICodeCompletionRepository CreateRepository()
        {
            return new CodeCompletionRepository(CaseSensitive, SyntaxTree);
        }

        /// <summary>
        /// Starts lexing from the first line and clears the tree and the folding.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            SyntaxTree.Clear();
            FoldedRanges.Clear();
        }

        /// <summary>
        /// Reparses <see cref="Lexer.Lexer.Strings"/>. Descendants build their tree and call this
        /// last; it raises <see cref="Notification"/> when <see cref="SyntaxOptions.NotifyOnParse"/> is set.
        /// </summary>
        public virtual void ReparseText()
        {
            if ((Options & SyntaxOptions.NotifyOnParse) != 0)
                Notify(new SyntaxParserEventArgs(false, true, 0, int.MaxValue));
        }

        /// <summary>
        /// Reparses the lines from <paramref name="first"/> to <paramref name="last"/>; the base reparses all.
        /// </summary>
        public virtual void ReparseText(bool useThread, int first, int last)
        {
            ReparseText();
        }

        /// <summary>
        /// Reparses the block at the position; returns false when the parser cannot and the whole text must be reparsed.
        /// </summary>
        public virtual bool ReparseBlock(Point position)
        {
            return false;
        }

        /// <summary>
        /// Reparses the text for code completion at the position and gives the node there.
        /// </summary>
        public virtual bool ReparseBlock(ref Point position, string text, out ISyntaxNode node, CodeCompletionType completionType)
        {
            ReparseText();
            node = GetNodeForCodeCompletion(ref position);
            return node != null;
        }

        /// <summary>
        /// Gives the node code completion at the position works on: the node of the character
        /// before the caret when that character belongs to a name (the caret inside or at the end
        /// of it), else the node at the caret.
        /// </summary>
        protected virtual ISyntaxNode GetNodeForCodeCompletion(ref Point position)
        {
            string line = position.Y < Strings.Count ? Strings[position.Y] : string.Empty;
            ISyntaxNode node = position.X > 0 && position.X <= line.Length && IsIdentChar(line[position.X - 1]) ? GetNodeAt(new Point(position.X - 1, position.Y)) : null;
            return node ?? GetNodeAt(position);
        }

        /// <summary>
        /// Gives the parser its file name, lines and tree before a parse.
        /// </summary>
        public virtual void Prepare(string fileName, IStringList lines, ISyntaxTree syntaxTree, bool useThread, PrepareReason reason = PrepareReason.None)
        {
            if (fileName != null)
                FileName = fileName;
            if (lines != null)
                Strings = lines;
            if (syntaxTree != null)
                SyntaxTree = syntaxTree;
        }

        public virtual void StartParsing(string fileName, int first, int last)
        {
            ReparseText(false, first, last);
        }

        public virtual void StopParsing()
        {
        }

        public virtual void StopParsing(bool discard = false)
        {
            StopParsing();
        }

        public virtual bool SupportsAsyncParsing()
        {
            return false;
        }

        public virtual bool SupportsTextChanges()
        {
            return false;
        }

        public virtual bool SupportsAdvancedFormatting()
        {
            return false;
        }

        /// <summary>
        /// Told of each text change when <see cref="SupportsTextChanges"/> is true.
        /// </summary>
        public virtual void OnTextChanged(ITextUndo operation)
        {
        }

        /// <summary>
        /// Called by the last <see cref="EndUpdate"/> while updates are enabled.
        /// </summary>
        public virtual void Update()
        {
        }

        public int BeginUpdate()
        {
            return ++updateCount;
        }

        public int EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0 && disableCount == 0)
                Update();
            return updateCount;
        }

        public int DisableUpdate()
        {
            return ++disableCount;
        }

        public int EnableUpdate()
        {
            if (disableCount > 0)
                disableCount--;
            return disableCount;
        }

        /// <summary>
        /// Raises <see cref="Notification"/>.
        /// </summary>
        public virtual void Notify(EventArgs e)
        {
            Notification?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="TextParsed"/>.
        /// </summary>
        protected virtual void OnTextParsed()
        {
            TextParsed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives the innermost syntax node at the position.
        /// </summary>
        public virtual ISyntaxNode GetNodeAt(Point position)
        {
            return SyntaxTree.GetNodeAt(position);
        }

        /// <summary>
        /// Gives the range of the statement at the position.
        /// </summary>
        public virtual IRange GetActiveStatementAt(Point position)
        {
            ISyntaxNode node = GetNodeAt(position);
            return node != null && node != SyntaxTree.Root ? node.Range : null;
        }

        public virtual void PositionChanged(int x, int y, int deltaX, int deltaY)
        {
        }

        /// <summary>
        /// Fills <paramref name="e"/> with what to show for the completion it asks for.
        /// The base lists the words of the text for <see cref="CodeCompletionType.CompleteWord"/>
        /// and <see cref="CodeCompletionType.ListWords"/>.
        /// </summary>
        public virtual void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            if (e.CompletionType != CodeCompletionType.CompleteWord && e.CompletionType != CodeCompletionType.ListWords)
                return;
            text = text ?? string.Empty;
            int start = Math.Min(position.X, text.Length);
            while (start > 0 && IsIdentChar(text[start - 1]))
                start--;
            string prefix = text.Substring(start, Math.Min(position.X, text.Length) - start);
            var comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var words = new SortedSet<string>(StringComparer.Ordinal);
            foreach (string line in Strings)
            {
                int i = 0;
                while (i < line.Length)
                {
                    if (IsFirstIdentChar(line[i]))
                    {
                        int j = i + 1;
                        while (j < line.Length && IsIdentChar(line[j]))
                            j++;
                        string word = line.Substring(i, j - i);
                        if (word != prefix && word.StartsWith(prefix, comparison))
                            words.Add(word);
                        i = j;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            var members = new ListMembers();
            foreach (string word in words)
                members.AddListMember().Name = word;
            e.StartPosition = new Point(start, position.Y);
            e.EndPosition = position;
            e.Provider = members;
            e.NeedShow = members.Count > 0;
        }

        /// <summary>
        /// Code completion that may run off the main thread when <paramref name="useThread"/> is
        /// true and the parser supports it; the base completes at once.
        /// </summary>
        public virtual void CodeCompletion(string text, StringItemInfo[] textData, Point position, bool useThread, CodeCompletionArgs e)
        {
            CodeCompletion(text, textData, position, e);
        }

        /// <summary>
        /// Gives the completion a typed character starts.
        /// </summary>
        public virtual CodeCompletionType GetCompletionType(char ch)
        {
            return CodeCompletionChars.Contains(ch) ? CodeCompletionType.ListMembers : CodeCompletionType.None;
        }

        /// <summary>
        /// Gives the completion to do: the one the editor asked for, or the one the typed
        /// <see cref="CodeCompletionArgs.KeyChar"/> starts.
        /// </summary>
        public virtual CodeCompletionType GetCompletionType(CodeCompletionArgs e)
        {
            return GetCompletionType(e, null, e.StartPosition);
        }

        public virtual CodeCompletionType GetCompletionType(CodeCompletionArgs e, StringItemInfo[] textData, Point position)
        {
            if (e.CompletionType != CodeCompletionType.None)
                return e.CompletionType;
            return e.KeyChar != '\0' ? GetCompletionType(e.KeyChar) : CodeCompletionType.None;
        }

        /// <summary>
        /// Finds the member to preselect for the typed name: the first whose name equals it, else
        /// the first that starts with it (compared with the parser's case sensitivity).
        /// </summary>
        protected virtual bool FindMember(string name, IListMembers members, out int index)
        {
            index = -1;
            if (string.IsNullOrEmpty(name) || members == null)
                return false;
            var comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = 0; i < members.Count; i++)
            {
                string memberName = members[i].Name ?? string.Empty;
                if (string.Equals(memberName, name, comparison))
                {
                    index = i;
                    return true;
                }

                if (index < 0 && memberName.StartsWith(name, comparison))
                    index = i;
            }

            return index >= 0;
        }

        /// <summary>
        /// Whether the typed character starts code completion, and after what delay.
        /// </summary>
        public virtual bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            if (!CodeCompletionChars.Contains(ch))
                return false;
            interval = SyntaxConsts.DefaultCompletionDelay;
            return true;
        }

        public virtual object FindDeclaration(string text, Point position)
        {
            return null;
        }

        public virtual SymbolLocation FindDeclaration(Point position)
        {
            return FindDeclaration(position, false);
        }

        public virtual SymbolLocation FindDeclaration(Point position, bool includeNonSource = false)
        {
            return null;
        }

        public virtual Task<SymbolLocation> FindDeclarationAsync(Point position, bool includeNonSource = false, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(FindDeclaration(position, includeNonSource));
        }

        public virtual void FindReferences(Point position)
        {
        }

        public virtual int FindReferences(Point position, IRangeList references, bool allDocuments = false)
        {
            return 0;
        }

        public virtual Task<int> FindReferencesAsync(Point position, IRangeList references, bool allDocuments, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(FindReferences(position, references, allDocuments));
        }

        /// <summary>
        /// Adds the implementations of the symbol at the position; gives how many were added.
        /// </summary>
        public virtual int FindImplementations(Point position, IRangeList references, bool allDocuments = false)
        {
            return 0;
        }

        /// <summary>
        /// Whether the parser offers code fixes and refactorings (see <see cref="FindCodeActions"/>).
        /// </summary>
        public virtual bool SupportsCodeActions()
        {
            return false;
        }

        public virtual IList<ICodeFix> GetCodeFixes(ISyntaxError error, bool allDocuments = false)
        {
            return null;
        }

        public virtual bool HasCodeFixes(ISyntaxError error, bool allDocuments = false)
        {
            return false;
        }

        public virtual IList<ICodeRefactor> GetCodeRefactors(Point startPos, Point endPos, bool allDocuments)
        {
            return null;
        }

        public virtual bool HasCodeRefactors(Point startPos, Point endPos, bool allDocuments = false)
        {
            return false;
        }

        public virtual void FindCodeActions(Point position, Point startPos, Point endPos, ISyntaxError error, bool allDocuments = false)
        {
        }

        /// <summary>
        /// Gives the number of columns to indent the line by, or -1 to leave it to the editor.
        /// </summary>
        public virtual int GetSmartIndent(int index, bool autoIndent)
        {
            return -1;
        }

        /// <summary>
        /// Gives the indentation of the line: with auto indent, the previous non-blank line's
        /// indentation, one unit more when that line ends with one of <see cref="AutoIndentChars"/>.
        /// Null leaves it to the editor.
        /// </summary>
        public virtual string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            if (!autoIndent || Strings == null)
                return null;
            for (int i = Math.Min(index, Strings.Count) - 1; i >= 0; i--)
            {
                string line = Strings[i];
                int pos = IndexOfNonWhitespaceChar(line);
                if (pos < 0)
                    continue;
                string indent = line.Substring(0, pos);
                string trimmed = line.TrimEnd();
                if (trimmed.Length > 0 && AutoIndentChars.Contains(trimmed[trimmed.Length - 1]))
                    indent += useSpaces ? new string(' ', spacesInTab) : "\t";
                return indent;
            }

            return string.Empty;
        }

        public virtual bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList operations, string key = "")
        {
            return false;
        }

        public virtual bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            return false;
        }

        /// <summary>
        /// Gives the text that starts a single-line comment, or null when the language has none.
        /// </summary>
        public virtual string GetSingleLineComment()
        {
            return null;
        }

        /// <summary>
        /// Gives the texts that start and end a block comment.
        /// </summary>
        public virtual bool GetMultiLineComment(out string start, out string end)
        {
            start = null;
            end = null;
            return false;
        }

        /// <summary>
        /// Adds the outlining regions: the folded ranges, or else the tree's nodes that span lines.
        /// </summary>
        public virtual int Outline(IList<IRange> ranges)
        {
            int count = ranges.Count;
            if (FoldedRanges.Count > 0)
            {
                foreach (IRange range in FoldedRanges)
                {
                    if (range.EndPoint.Y > range.StartPoint.Y)
                        ranges.Add(range);
                }
            }
            else
            {
                OutlineNode(SyntaxTree.Root, ranges);
            }

            return ranges.Count - count;
        }

        public virtual void Outline()
        {
        }

        /// <summary>
        /// Adds the ranges of the nodes the repository marks as structure guides.
        /// </summary>
        public virtual int GetStructureGuideLines(IList<IRange> guideLines)
        {
            int count = guideLines.Count;
            AddGuideLines(SyntaxTree.Root, guideLines);
            return guideLines.Count - count;
        }

        /// <summary>
        /// Adds the syntax errors of the tree.
        /// </summary>
        public virtual int GetSyntaxErrors(IList<ISyntaxError> errors)
        {
            int count = errors.Count;
            GetSyntaxErrors(errors, SyntaxTree.Root);
            return errors.Count - count;
        }

        protected virtual void GetSyntaxErrors(IList<ISyntaxError> errors, ISyntaxNode node)
        {
            if (node == null)
                return;
            if (node.HasErrors)
            {
                foreach (var error in node.ErrorList)
                    errors.Add(error);
            }

            if (node.HasChildren)
            {
                foreach (var child in node.ChildList)
                    GetSyntaxErrors(errors, child);
            }
        }

        /// <summary>
        /// Copies to the parser that parses in the background what it needs from this one.
        /// </summary>
        protected virtual void AssignParser(ISyntaxParser parser)
        {
            parser.Options = Options;
            parser.FileName = FileName;
            parser.Strings = new StringList(Strings);
        }

        /// <summary>
        /// Takes the result of the parser that parsed in the background.
        /// </summary>
        protected virtual void FinishParsing(ISyntaxParser parser)
        {
            ISyntaxTree tree = parser.SyntaxTree;
            parser.SyntaxTree = new SyntaxTree();
            SyntaxTree = tree;
            FoldedRanges.BeginUpdate();
            try
            {
                FoldedRanges.Clear();
                foreach (IRange range in parser.FoldedRanges)
                    FoldedRanges.Add(range);
            }
            finally
            {
                FoldedRanges.EndUpdate();
            }
        }

        protected virtual void AfterLoad()
        {
        }

        /// <summary>
        /// Registers the default styles.
        /// </summary>
        protected override void InitStyles()
        {
            InitDefaultStyles();
        }

        /// <summary>
        /// Registers the default styles in the order of <see cref="SyntaxTextStyleID"/>.
        /// </summary>
        protected virtual void InitDefaultStyles()
        {
            AddStyle(StringConsts.IdentsInternalName, SyntaxConsts.DefaultIndentsForeColor);
            AddStyle(StringConsts.NumbersInternalName, SyntaxConsts.DefaultNumbersForeColor);
            AddStyle(StringConsts.ReswordsInternalName, SyntaxConsts.DefaultReswordForeColor);
            AddStyle(StringConsts.CommentsInternalName, SyntaxConsts.DefaultCommentsForeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.XMLCommentsInternalName, SyntaxConsts.DefaultXmlCommentsForeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.SymbolsInternalName, SyntaxConsts.DefaultSymbolForeColor);
            AddStyle(StringConsts.WhiteSpaceInternalName, Color.Empty);
            AddStyle(StringConsts.StringsInternalName, SyntaxConsts.DefaultStringsForeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.DirectivesInternalName, SyntaxConsts.DefaultDirectivesForeColor);
            AddStyle(StringConsts.HTMLParamsInternalName, SyntaxConsts.DefaultHtmlParamsForeColor);
            AddStyle(StringConsts.SyntaxErrorsInternalName, SyntaxConsts.DefaultSyntaxErrorsForeColor);
            AddStyle(StringConsts.CodeSnippetsInternalName, Color.Black, SyntaxConsts.DefaultCodeSnippetBackColor, LexFontStyle.None, false);
        }

        protected int AddStyle(string name, Color foreColor)
        {
            return AddStyle(name, foreColor, Color.Empty, LexFontStyle.None, false);
        }

        protected int AddStyle(string name, Color foreColor, LexFontStyle fontStyle, bool plainText)
        {
            return AddStyle(name, foreColor, Color.Empty, fontStyle, plainText);
        }

        /// <summary>
        /// Adds a style to the scheme and gives its index.
        /// </summary>
        protected int AddStyle(string name, Color foreColor, Color backColor, LexFontStyle fontStyle, bool plainText)
        {
            var style = new LexStyle(Scheme);
            style.Name = name;
            style.ForeColor = foreColor;
            style.BackColor = backColor;
            style.FontStyle = fontStyle;
            style.PlainText = plainText;
            Scheme.Styles.Add(style);
            return style.Index;
        }

        /// <summary>
        /// Folds by indentation: a line followed by more deeply indented lines opens a region
        /// that ends at the last of them. Blank lines take part in no decision.
        /// </summary>
        protected virtual void ProcessIndentationBasedFolding()
        {
            if (Strings == null)
                return;
            int count = Strings.Count;
            var indents = new int[count];
            for (int i = 0; i < count; i++)
                indents[i] = IndentOf(Strings[i]);

            var open = new List<KeyValuePair<int, FoldedRange>>();
            int last = -1;
            FoldedRanges.BeginUpdate();
            try
            {
                for (int i = 0; i < count; i++)
                {
                    if (indents[i] < 0)
                        continue;
                    while (open.Count > 0 && open[open.Count - 1].Key >= indents[i])
                    {
                        Close(open[open.Count - 1].Value, last);
                        open.RemoveAt(open.Count - 1);
                    }

                    int next = NextNonBlank(indents, i + 1);
                    if (next >= 0 && indents[next] > indents[i])
                    {
                        var range = new FoldedRange(new Point(Strings[i].Length, i), new Point(Strings[i].Length, i), open.Count + 1);
                        FoldedRanges.Add(range);
                        open.Add(new KeyValuePair<int, FoldedRange>(indents[i], range));
                    }

                    last = i;
                }

                for (int k = open.Count - 1; k >= 0; k--)
                    Close(open[k].Value, last);
            }
            finally
            {
                FoldedRanges.EndUpdate();
            }
        }

        /// <summary>
        /// Gives the index of the first character that is not whitespace, or -1 for a blank line.
        /// </summary>
        protected int IndexOfNonWhitespaceChar(string text)
        {
            if (text == null)
                return -1;
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Keeps the syntax tree's position with the lexer's.
        /// </summary>
        protected override void SaveState(ParserState pstate)
        {
            base.SaveState(pstate);
            pstate.Node = SyntaxTree.Current;
            pstate.NodeStackCount = SyntaxTree.StackCount;
            pstate.ChildCount = SyntaxTree.Current.ChildCount;
        }

        /// <summary>
        /// Goes back in the syntax tree too: closes the nodes opened and drops the children added since the save.
        /// </summary>
        protected override void RestoreState(ParserState pstate)
        {
            base.RestoreState(pstate);
            SyntaxTree.PopTo(pstate.NodeStackCount);
            if (pstate.Node is ISyntaxNode node && node.HasChildren)
            {
                while (node.ChildList.Count > pstate.ChildCount)
                    node.ChildList.RemoveAt(node.ChildList.Count - 1);
            }
        }

        private void Close(FoldedRange range, int lastLine)
        {
            string text = Strings[lastLine];
            range.EndPoint = new Point(text.Length, lastLine);
        }

        private static int NextNonBlank(int[] indents, int from)
        {
            for (int i = from; i < indents.Length; i++)
            {
                if (indents[i] >= 0)
                    return i;
            }

            return -1;
        }

        private static int IndentOf(string line)
        {
            int indent = 0;
            foreach (char ch in line)
            {
                if (ch == ' ')
                    indent++;
                else if (ch == '\t')
                    indent += 4 - (indent % 4);
                else
                    return indent;
            }

            return -1;
        }

        private void OutlineNode(ISyntaxNode node, IList<IRange> ranges)
        {
            if (node == null || !node.HasChildren)
                return;
            foreach (var child in node.ChildList)
            {
                if (child.Range.EndPoint.Y > child.Range.StartPoint.Y)
                    ranges.Add(child.Range);
                OutlineNode(child, ranges);
            }
        }

        private void AddGuideLines(ISyntaxNode node, IList<IRange> guideLines)
        {
            if (node == null || !node.HasChildren)
                return;
            foreach (var child in node.ChildList)
            {
                if (CompletionRepository.IsStructureGuideNode(child, out IRange range) && range != null && range.EndPoint.Y > range.StartPoint.Y)
                    guideLines.Add(range);
                AddGuideLines(child, guideLines);
            }
        }
    }
}
