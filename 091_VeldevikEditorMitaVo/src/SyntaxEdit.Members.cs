/*
 * The rest of the SyntaxEdit a host sets up and listens to (the MAUI SyntaxEditView forwards all of
 * it): the editor's parts as interfaces, the search (find, replace, replace all), the go-to-line and
 * search dialogs, the options and the events. Nothing is drawn: sizes come from the control's size
 * and the fixed character cell, the drawing events are never raised.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using MitaVo;
using Veldevik.Common;
using Veldevik.Common.MitaVo;
using Veldevik.Drawing;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Editor.Dialogs;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Color = Veldevik.Drawing.Color;
using Point = System.Drawing.Point;

namespace Veldevik.Editor
{
    public partial class SyntaxEdit : ISyntaxEdit, ISearch
    {
        private Selection selection;
        private Gutter gutter;
        private Scrolling scrolling;
        private IPainter painter;
        private Point prevPosition;
        private bool overwrite;

        public event EventHandler SelectionChanged;

        public event EventHandler<SourceChangedEventArgs> SourceChanged;

        public event DrawHeaderEvent DrawHeader;

        public event UrlJumpEvent JumpToUrl;

        public event HyperTextEvent CheckHyperText;

        public event EventHandler GutterClick;

        public event EventHandler GutterDblClick;

        public event DrawUserMarginEvent DrawUserMargin;

        public event WordSpellEvent WordSpell;

        public event EventHandler VerticalScroll;

        public event EventHandler HorizontalScroll;

        public event EventHandler ScrollButtonClick;

        public event UndoEvent UndoEvent;

        public event PaintEventHandler PaintBackground;

        public event PromptOnReplaceEvent PromptOnReplace;

        public event EventHandler BeforeNavigateToDeclaration;

        public event EventHandler AfterNavigateToDeclaration;

        public event CustomDrawEvent CustomDraw;

        public event CodeCompletionEvent NeedCodeCompletion;

        public event CodeSnippetEvent CodeSnippetInserted;

        public event EventHandler SplitHorz;

        public event EventHandler SplitVert;

        public event EventHandler UnsplitHorz;

        public event EventHandler UnsplitVert;

        public event AutoCorrectEvent AutoCorrect;

        public event EventHandler ScrollLineUp;

        public event EventHandler ScrollLineDown;

        public int? MinCodeCompletionInterval { get; set; }

        public IVisualTheme VisualTheme { get; set; }

        /// <summary>The theme set, else none (the colours of <see cref="VisualThemeType"/>).</summary>
        public IVisualTheme EffectiveVisualTheme => VisualTheme;

        public IDisplayStrings DisplayLines => new DisplayStrings(this);

        public IMinimap Minimap { get; set; } = new Minimap();

        public IMargin EditMargin { get; set; } = new Margin();

        public IPainter Painter => painter ??= new MitaVoPainter(this);

        public IKeyList KeyList { get; } = new EditPart();

        public IPrinting Printing { get; set; } = new EditPart();

        public IWhiteSpace WhiteSpace { get; set; } = new EditPart();

        public ILineSeparator LineSeparator { get; set; } = new EditPart();

        public IEditBraceMatching Braces { get; set; } = new EditPart();

        public IEditHyperText HyperText { get; set; } = new EditPart();

        public IEditSpelling Spelling { get; set; } = new EditPart();

        public IEditSyntaxPaint SyntaxPaint { get; set; } = new EditSyntaxPaint();

        public IEditPages Pages { get; set; } = new EditPart();

        public bool AcceptTabs { get; set; } = true;

        public bool AcceptReturns { get; set; } = true;

        public EditBorderStyle BorderStyle { get; set; } = EditBorderStyle.Fixed3D;

        public Color BorderColor { get; set; }

        public int BorderWidth { get; set; } = 1;

        public int LineSpace { get; set; }

        public double ClientWidth => Math.Max(0, Width - gutter.TotalWidth);

        public double ClientHeight => Height;

        public int CharsInWidth => (int)(ClientWidth / CharWidth);

        public int LinesInHeight => (int)(ClientHeight / LineHeight);

        public RectD ClientRect => new RectD(0, 0, Width, Height);

        public RectD ClientArea => new RectD(gutter.TotalWidth, 0, ClientWidth, ClientHeight);

        public bool UseDefaultMenu
        {
            get { return AllowDefaultContextMenu; }
            set { AllowDefaultContextMenu = value; }
        }

        /// <summary>Opens another file's editor (declarations in other files); none by default.</summary>
        public Func<string, ISyntaxEdit> OpenSharedEditorFunc { get; set; }

        public string[] Strings
        {
            get { return Lines.ToArray(); }
            set { Text = string.Join(Environment.NewLine, value ?? new string[0]); }
        }

        public IEventHandlers EventHandlers { get; } = new EditPart();

        /// <summary>The outlined block holding the caret (none: no outlining is kept).</summary>
        public IOutlineRange ActiveOutlineRange => null;

        public PointD MousePosition { get; private set; }

        public bool HighlightSearchResults { get; set; }

        public bool InIncrementalSearch => false;

        public bool InCycledSearch { get; set; }

        public string IncrementalSearchString => string.Empty;

        /// <summary>Where the last match starts.</summary>
        public Point SearchPos { get; set; }

        public SearchOptions SearchOptions { get; set; }

        /// <summary>Length of the last match.</summary>
        public int SearchLen { get; private set; }

        public bool FirstSearch { get; set; } = true;

        public ISearchDialog SearchDialog { get; set; }

        public SearchDialogAppearance SearchDialogAppearance { get; set; }

        public bool IsSearchFocused => false;

        public bool IsSearchActive { get; private set; }

        public IGotoLineDialog GotoLineDialog { get; set; }

        public bool SearchGlobal { get; set; }

        public bool KeepCaretOnLostFocus { get; set; }

        public bool HideCaret { get; set; }

        /// <summary>The block holding the caret: its line.</summary>
        public IRange CurrentBlockRange => new Veldevik.Common.Range(new Point(0, Position.Y), new Point(Lines.Count > Position.Y ? Lines[Position.Y].Length : 0, Position.Y));

        public bool HighlightCurrentBlock { get; set; }

        public bool HighlightSymbolReferences { get; set; }

        public bool HighlightReferences { get; set; }

        public bool HighlightMatchingBlocks { get; set; }

        public NavigateOptions NavigateOptions { get; set; }

        public Point PrevPosition => prevPosition;

        public bool Overwrite
        {
            get
            {
                return overwrite;
            }

            set
            {
                if (overwrite == value)
                    return;
                overwrite = value;
                OnSourceStateChanged(new NotifyEventArgs(NotifyState.OverwriteChanged));
            }
        }

        public bool SingleLineMode { get; set; }

        public IndentOptions IndentOptions { get; set; } = IndentOptions.AutoIndent;

        public int MaxLength { get; set; }

        /// <summary>How many BeginUpdate calls are not ended yet.</summary>
        public int UpdateCount => UpdateDepth;

        public bool WrapAtMargin { get; set; }

        /// <summary>Where lines wrap, in pixels: at the margin or at the text area's width.</summary>
        public double WrapMargin => WrapAtMargin ? EditMargin.Position * CharWidth : ClientWidth;

        public string LineTerminator { get; set; } = Environment.NewLine;

        public bool IsCodeCompletionWindowFocused => false;

        public ICodeCompletionBox CodeCompletionBox => null;

        public ICodeCompletionButton CodeCompletionButton => null;

        public ICodeCompletionHint CodeCompletionHint => null;

        public char[] CodeCompletionChars { get; set; } = new[] { '.', '(' };

        public CodeCompletionMode CodeCompletionMode { get; set; }

        public bool MacroRecording { get; set; }

        public bool MacroSuspendend { get; set; }

        public IMacroKeyList MacroRecords { get; set; } = new EditPart();

        public ISyntaxEdit VertSplitEdit => null;

        public ISyntaxEdit HorzSplitEdit => null;

        public Splitter VertSplitter { get; } = new Splitter();

        public Splitter HorzSplitter { get; } = new Splitter();

        public char[] AutoCorrectDelimiters { get; set; } = new[] { ' ', '\t', '.', ',', ';', '(', ')' };

        public bool AutoCorrection { get; set; }

        /// <summary>True while the editor shows child controls (none here: nothing is drawn).</summary>
        public bool HasVisibleChildren => Controls.Any(c => c.Visible);

        /// <summary>Scrolls one line up (a line swipe).</summary>
        public void RaiseScrollLineUp()
        {
            Scrolling.TopLine--;
            ScrollLineUp?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseScrollLineDown()
        {
            Scrolling.TopLine++;
            ScrollLineDown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the search dialog (or the replace dialog).</summary>
        public MitaVo.DialogResult DisplaySearchDialog(bool isReplace = false)
        {
            if (SearchDialog == null)
                return MitaVo.DialogResult.None;
            IsSearchActive = true;
            return SearchDialog.Execute(this, false, isReplace);
        }

        /// <summary>Asks the go-to-line dialog for a line and moves the caret there.</summary>
        public MitaVo.DialogResult DisplayGotoLineDialog()
        {
            if (GotoLineDialog == null)
                return MitaVo.DialogResult.None;
            int line = Position.Y + 1;
            var result = GotoLineDialog.Execute(this, Lines.Count, ref line);
            if (result == MitaVo.DialogResult.OK)
                MoveToLine(Math.Max(0, Math.Min(line - 1, Lines.Count - 1)));
            return result;
        }

        /// <summary>
        /// Finds <paramref name="text"/> (or <paramref name="regex"/> when given) from the caret on
        /// (backwards with <see cref="SearchOptions.SearchUp"/>, within the selection with
        /// <see cref="SearchOptions.Selected"/>) and selects it; gives false when there is none.
        /// </summary>
        public bool Find(string text, SearchOptions options, Regex regex)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            SearchOptions = options;
            string all = Source.Text;
            int rangeStart = 0, rangeEnd = all.Length;
            if ((options & SearchOptions.Selected) != 0 && !Selection.IsEmpty)
            {
                rangeStart = Offset(Selection.SelectionStart);
                rangeEnd = Offset(Selection.SelectionEnd);
            }

            bool up = (options & SearchOptions.SearchUp) != 0;
            int caret = Offset(up ? Selection.SelectionStart : Selection.SelectionEnd);
            caret = Math.Max(rangeStart, Math.Min(caret, rangeEnd));
            var matches = Matches(all, text, options, regex).Where(m => m.Index >= rangeStart && m.Index + m.Length <= rangeEnd).ToList();
            var found = up ? matches.LastOrDefault(m => m.Index + m.Length <= caret) : matches.FirstOrDefault(m => m.Index >= caret);
            FirstSearch = false;
            if (found.Length == 0)
                return false;
            SearchPos = PointAt(found.Index);
            SearchLen = found.Length;
            Selection.Select(SearchPos, PointAt(found.Index + found.Length));
            MakeVisible(Position);
            return true;
        }

        /// <summary>Replaces the match selected by the last <see cref="Find"/> with <paramref name="text"/>.</summary>
        public bool ReplaceCurrent(string text, SearchOptions options, Match match)
        {
            if (Selection.IsEmpty || ReadOnly)
                return false;
            if (match != null && match.Success)
                text = match.Result(text);
            var start = Selection.SelectionStart;
            if (!PromptReplace(start))
                return false;
            Selection.InsertText(text);
            return true;
        }

        /// <summary>
        /// Replaces every match of <paramref name="text"/> (in the selection with <see cref="SearchOptions.Selected"/>)
        /// as one edit; <paramref name="count"/> is the number replaced.
        /// </summary>
        public bool ReplaceAll(string text, string replaceWith, SearchOptions options, Regex regex, out int count)
        {
            count = 0;
            if (string.IsNullOrEmpty(text) || ReadOnly)
                return false;
            SearchOptions = options;
            string all = Source.Text;
            int rangeStart = 0, rangeEnd = all.Length;
            if ((options & SearchOptions.Selected) != 0 && !Selection.IsEmpty)
            {
                rangeStart = Offset(Selection.SelectionStart);
                rangeEnd = Offset(Selection.SelectionEnd);
            }

            var sb = new System.Text.StringBuilder();
            int last = rangeStart;
            foreach (var m in Matches(all, text, options, regex).Where(m => m.Index >= rangeStart && m.Index + m.Length <= rangeEnd).OrderBy(m => m.Index))
            {
                if (m.Index < last || !PromptReplace(PointAt(m.Index)))
                    continue;
                sb.Append(all, last, m.Index - last);
                sb.Append(m.Match != null ? m.Match.Result(replaceWith) : replaceWith);
                last = m.Index + m.Length;
                count++;
            }

            if (count == 0)
                return false;
            sb.Append(all, last, rangeEnd - last);
            ReplaceText(PointAt(rangeStart), PointAt(rangeEnd), sb.ToString(), UpdateReason.Insert);
            return true;
        }

        /// <summary>Tells that <paramref name="text"/> was not found (the host's message box).</summary>
        public void ShowNotFound(string text)
        {
            MessageBox.Show(string.Format("Search string '{0}' not found.", text));
        }

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected virtual void OnSourceChanged(SourceChangedEventArgs e)
        {
            SourceChanged?.Invoke(this, e);
        }

        protected virtual void OnGutterClick(EventArgs e)
        {
            GutterClick?.Invoke(this, e);
        }

        protected internal virtual void OnVerticalScroll(EventArgs e)
        {
            VerticalScroll?.Invoke(this, e);
        }

        protected internal virtual void OnHorizontalScroll(EventArgs e)
        {
            HorizontalScroll?.Invoke(this, e);
        }

        protected virtual void OnUndoEvent(UndoEventArgs e)
        {
            UndoEvent?.Invoke(this, e);
        }

        protected virtual void OnNeedCodeCompletion(CodeCompletionArgs e)
        {
            NeedCodeCompletion?.Invoke(this, e);
        }

        private void Selection_SelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged(e);
        }

        private void Gutter_Click(object sender, EventArgs e)
        {
            OnGutterClick(e);
        }

        private bool PromptReplace(Point position)
        {
            if ((SearchOptions & SearchOptions.Replace) == 0 || PromptOnReplace == null)
                return true;
            var e = new PromptReplaceEventArgs(Selection.SelectedText, position);
            PromptOnReplace(this, e);
            return e.Result == MitaVo.DialogResult.Yes;
        }

        private int Offset(Point p)
        {
            int offset = 0;
            for (int i = 0; i < p.Y && i < Lines.Count; i++)
                offset += Lines[i].Length + Environment.NewLine.Length;
            return offset + p.X;
        }

        private Point PointAt(int offset)
        {
            int y = 0;
            while (y < Lines.Count - 1 && offset > Lines[y].Length)
            {
                offset -= Lines[y].Length + Environment.NewLine.Length;
                y++;
            }

            return new Point(Math.Max(0, offset), y);
        }

        private static System.Collections.Generic.IEnumerable<(int Index, int Length, Match Match)> Matches(string all, string text, SearchOptions options, Regex regex)
        {
            if (regex != null || (options & SearchOptions.WholeWord) != 0)
            {
                var rx = regex ?? new Regex(@"\b" + Regex.Escape(text) + @"\b", (options & SearchOptions.CaseSensitive) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase);
                rx = new Regex(rx.ToString(), rx.Options & ~RegexOptions.RightToLeft);
                foreach (Match m in rx.Matches(all))
                    if (m.Length > 0)
                        yield return (m.Index, m.Length, regex != null ? m : null);
                yield break;
            }

            var comparison = (options & SearchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = all.IndexOf(text, comparison); i >= 0; i = all.IndexOf(text, i + text.Length, comparison))
                yield return (i, text.Length, null);
        }

        private class DisplayStrings : IDisplayStrings
        {
            private readonly SyntaxEdit owner;

            public DisplayStrings(SyntaxEdit owner)
            {
                this.owner = owner;
            }

            public int Count => owner.Lines.Count;
        }
    }
}
