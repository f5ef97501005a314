/*
 * The code editor control. It shows a text source line by line, coloured by its lexer or parser
 * (each line lexed from the state the line before ends in), with a gutter of line-style images,
 * line numbers and outlining buttons, the line styles, the selection and a caret. It takes keys
 * (navigation, editing, clipboard, undo) and the mouse, shows the code completion list and tips
 * the parser fills, reparses the text a moment after each change (outlining), and offers search,
 * go-to-line and printing. Edits that add or remove lines call BlockDeleting and PositionChanged
 * first, so a derived editor can move what it keeps per line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Editor.Dialogs;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor
{
    /// <summary>
    /// A code editor.
    /// </summary>
    public interface ISyntaxEdit
    {
        ITextSource Source { get; set; }

        ISyntaxStrings Lines { get; }

        ILexer Lexer { get; set; }

        Point Position { get; set; }

        Selection Selection { get; }

        void MakeVisible(Point position, bool centerLine);

        bool Find(string text, SearchOptions options);
    }

    /// <summary>
    /// Options of a text search.
    /// </summary>
    [Flags]
    public enum SearchOptions
    {
        None = 0,
        CaseSensitive = 1,
        WholeWordsOnly = 2,
        BackwardSearch = 4,
        EntireScope = 8,
    }

    /// <summary>
    /// The code editor control.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class SyntaxEdit : Control, ISyntaxEdit
    {
        private readonly TextSource.TextSource innerTextSource = new TextSource.TextSource();
        private readonly VScrollBar vScroll = new VScrollBar();
        private readonly HScrollBar hScroll = new HScrollBar();
        private readonly Timer completionTimer = new Timer();
        private readonly Timer reparseTimer = new Timer();
        private readonly Timer hoverTimer = new Timer();
        private readonly Timer referencesTimer = new Timer();
        private readonly RangeList references = new RangeList();
        private ITextSource source;
        private ILexer lexer;
        private ContextMenuStrip defaultMenu;
        private CodeCompletionBox completionBox;
        private CodeCompletionHint completionHint;
        private CodeCompletionArgs completionArgs;
        private CodeCompletionArgs pendingCompletion;
        private List<int> visibleLines;
        private int topIndex;
        private int leftColumn;
        private bool mouseSelecting;
        private Point hoverPoint;
        private bool lastModified;

        public SyntaxEdit()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            Cursor = Cursors.IBeam;
            Painter = new Painter(this);
            Selection = new Selection(this);
            Gutter = new Gutter(this);
            Outlining = new Outlining(this);
            Scrolling = new Scrolling(this);
            Printing = new Printing(this);
            LineStyles = new EditLineStyles();
            SearchDialog = new SearchDialog();
            GotoLineDialog = new GotoLineDialog();
            base.Font = new Font(FontFamily.GenericMonospace, 10f);
            Painter.SetFont(base.Font);
            vScroll.Dock = DockStyle.Right;
            hScroll.Dock = DockStyle.Bottom;
            vScroll.Scroll += (s, e) => { topIndex = vScroll.Value; Invalidate(); };
            hScroll.Scroll += (s, e) => { leftColumn = hScroll.Value; Invalidate(); };
            Controls.Add(vScroll);
            Controls.Add(hScroll);
            completionTimer.Tick += CompletionTimer_Tick;
            reparseTimer.Interval = 300;
            reparseTimer.Tick += ReparseTimer_Tick;
            hoverTimer.Interval = EditConsts.DefaultHoverInterval;
            hoverTimer.Tick += HoverTimer_Tick;
            referencesTimer.Interval = 300;
            referencesTimer.Tick += ReferencesTimer_Tick;
            Source = innerTextSource;
            InitDefaultMenu();
        }

        /// <summary>Raised when the source's text, caret, selection or state changed.</summary>
        public event EventHandler<NotifyEventArgs> SourceStateChanged;

        /// <summary>Raised when <see cref="Modified"/> changed.</summary>
        public event EventHandler ModifiedChanged;

        /// <summary>The text shown (the editor's own source unless another is set).</summary>
        [Browsable(false)]
        public virtual ITextSource Source
        {
            get
            {
                return source;
            }

            set
            {
                value = value ?? innerTextSource;
                if (source == value)
                    return;
                if (source != null)
                {
                    source.StateChanged -= Source_StateChanged;
                    source.Editing -= Source_Editing;
                }

                source = value;
                source.StateChanged += Source_StateChanged;
                source.Editing += Source_Editing;
                if (lexer != null)
                    source.Lexer = lexer;
                lastModified = source.Modified;
                Selection.Follow();
                Outlining.UnOutline();
                visibleLines = null;
                topIndex = 0;
                UpdateScrollBars();
                Invalidate();
                OnSourceStateChanged(new NotifyEventArgs(NotifyState.SourceChanged | NotifyState.TextChanged));
            }
        }

        [Browsable(false)]
        public ISyntaxStrings Lines => Source.Lines;

        /// <summary>The lexer or syntax parser colouring the text.</summary>
        [DefaultValue(null)]
        public virtual ILexer Lexer
        {
            get
            {
                return lexer;
            }

            set
            {
                if (lexer == value)
                    return;
                lexer = value;
                Source.Lexer = value;
                Outlining.UnOutline();
                visibleLines = null;
                if (value is ISyntaxParser)
                    ScheduleReparse();
                Invalidate();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get { return Source.Text; }
            set { Source.Text = value; }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }

            set
            {
                base.Font = value;
                Painter.SetFont(base.Font);
                Invalidate();
            }
        }

        /// <summary>The caret: X the column, Y the line (both from 0).</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point Position
        {
            get { return Source.Position; }
            set { SetCaret(value); }
        }

        [DefaultValue(false)]
        public bool ReadOnly
        {
            get { return Source.ReadOnly; }
            set { Source.ReadOnly = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Modified
        {
            get { return Source.Modified; }
            set { Source.Modified = value; }
        }

        [Browsable(false)]
        public bool Overwrite
        {
            get { return Source.Overwrite; }
            set { Source.Overwrite = value; }
        }

        [Browsable(false)]
        public Selection Selection { get; }

        [Browsable(false)]
        public Gutter Gutter { get; }

        [Browsable(false)]
        public Outlining Outlining { get; }

        [Browsable(false)]
        public Scrolling Scrolling { get; }

        [Browsable(false)]
        public Painter Painter { get; }

        [Browsable(false)]
        public Printing Printing { get; }

        /// <summary>The line styles this editor draws (the source's line styles refer to them by index).</summary>
        [Browsable(false)]
        public EditLineStyles LineStyles { get; }

        /// <summary>Whether the references of the symbol at the caret are highlighted.</summary>
        [DefaultValue(false)]
        public bool HighlightReferences { get; set; }

        [DefaultValue(false)]
        public bool HighlightSymbolReferences { get; set; }

        [Browsable(false)]
        public SearchDialog SearchDialog { get; set; }

        [Browsable(false)]
        public GotoLineDialog GotoLineDialog { get; set; }

        /// <summary>The context menu shown on a right click.</summary>
        [Browsable(false)]
        public ContextMenuStrip DefaultMenu => defaultMenu;

        /// <summary>The completion list (created when first shown).</summary>
        [Browsable(false)]
        public CodeCompletionBox CodeCompletionBox => completionBox ?? (completionBox = CreateCodeCompletionBox());

        /// <summary>The parameter and quick info tip (created when first shown).</summary>
        [Browsable(false)]
        public CodeCompletionHint CodeCompletionHint => completionHint ?? (completionHint = CreateCodeCompletionHint());

        /// <summary>The editor's own source, used while no other is set.</summary>
        protected ITextSource InnerTextSource => innerTextSource;

        /// <summary>Rows that fit in the window.</summary>
        protected int VisibleRows => Math.Max(1, (ClientSize.Height - (hScroll.Visible ? hScroll.Height : 0)) / Painter.FontHeight);

        private int TextLeft => Gutter.TotalWidth + 2;

        private int TextRight => ClientSize.Width - vScroll.Width - Scrolling.Annotations.StripWidth;

        private List<int> VisibleLines => visibleLines ?? (visibleLines = Outlining.GetVisibleLines(Lines.Count));

        public void MoveToLine(int index)
        {
            index = Math.Max(0, Math.Min(index, Lines.Count - 1));
            Position = new Point(0, index);
            MakeVisible(Position, true);
        }

        public void MakeVisible(Point position)
        {
            MakeVisible(position, false);
        }

        /// <summary>Scrolls so <paramref name="position"/> shows, in the middle of the window when <paramref name="centerLine"/> is set.</summary>
        public virtual void MakeVisible(Point position, bool centerLine)
        {
            position = Source.ValidatePosition(position);
            foreach (var range in Outlining.Ranges.Where(r => r.StartPoint.Y < position.Y && r.EndPoint.Y >= position.Y).ToList())
                Outlining.Expand(range.StartPoint.Y);
            visibleLines = null;
            int row = VisibleLines.IndexOf(position.Y);
            if (row < 0)
                return;
            int rows = VisibleRows;
            if (centerLine && (row < topIndex || row >= topIndex + rows))
                topIndex = row - rows / 2;
            else if (row < topIndex)
                topIndex = row;
            else if (row >= topIndex + rows)
                topIndex = row - rows + 1;
            topIndex = Math.Max(0, Math.Min(topIndex, Math.Max(0, VisibleLines.Count - 1)));
            int col = Painter.DisplayColumn(Lines[position.Y], position.X);
            int cols = Math.Max(1, (TextRight - TextLeft) / Painter.FontWidth);
            if (col < leftColumn)
                leftColumn = col;
            else if (col >= leftColumn + cols)
                leftColumn = col - cols + 1;
            UpdateScrollBars();
            Invalidate();
        }

        /// <summary>The text position at a point of the window.</summary>
        public Point ScreenToText(Point point)
        {
            var lines = VisibleLines;
            int row = topIndex + Math.Max(0, point.Y) / Painter.FontHeight;
            int line = lines[Math.Max(0, Math.Min(row, lines.Count - 1))];
            int col = (point.X - TextLeft + Painter.FontWidth / 2) / Painter.FontWidth + leftColumn;
            return new Point(Painter.TextColumn(Lines[line], Math.Max(0, col)), line);
        }

        /// <summary>The point of the window where a text position is drawn.</summary>
        public Point TextToScreen(Point position)
        {
            position = Source.ValidatePosition(position);
            int row = VisibleLines.IndexOf(position.Y);
            int col = Painter.DisplayColumn(Lines[position.Y], position.X);
            return new Point(TextLeft + (col - leftColumn) * Painter.FontWidth, (row - topIndex) * Painter.FontHeight);
        }

        /// <summary>
        /// Asks the parser for the completion <paramref name="args"/> describes at its start
        /// position and shows what it gives.
        /// </summary>
        public void ExecuteCodeCompletion(CodeCompletionArgs args)
        {
            if (args == null)
                return;
            if (Lexer is ISyntaxParser parser)
            {
                Point p = Source.ValidatePosition(args.StartPosition);
                // An edit whose reparse is still pending is parsed first, so the parser sees the text typed.
                args.NeedReparse |= reparseTimer.Enabled;
                var sp = parser as SyntaxParser;
                if (sp != null && args.CompletionType == CodeCompletionType.None)
                    args.CompletionType = sp.GetCompletionType(args);
                if (args.CompletionType != CodeCompletionType.None)
                    parser.CodeCompletion(Lines[p.Y], Source.GetColorData(p.Y), p, args);
            }

            if (!OnNeedCompletion(args) && args.CompletionType == CodeCompletionType.ParameterInfo)
                completionHint?.Close(false);
        }

        /// <summary>Finds <paramref name="text"/> from the caret on and selects it.</summary>
        public bool Find(string text, SearchOptions options)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            var comparison = (options & SearchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            bool backward = (options & SearchOptions.BackwardSearch) != 0;
            Point from = backward ? Selection.Start : Selection.End;
            int count = Lines.Count;
            for (int n = 0; n <= count; n++)
            {
                int y = backward ? ((from.Y - n) % count + count) % count : (from.Y + n) % count;
                string line = Lines[y];
                int x = -1;
                if (backward)
                {
                    int limit = n == 0 ? from.X - 1 : line.Length - 1;
                    while (limit >= 0 && (x = line.LastIndexOf(text, limit, comparison)) >= 0 && !IsWholeWord(line, x, text.Length, options))
                        limit = x - 1;
                    if (limit < 0)
                        x = -1;
                }
                else
                {
                    int start = n == 0 ? from.X : 0;
                    while (start <= line.Length && (x = line.IndexOf(text, start, comparison)) >= 0 && !IsWholeWord(line, x, text.Length, options))
                        start = x + 1;
                }

                if (x >= 0)
                {
                    Selection.SetSelection(new Point(x, y), new Point(x + text.Length, y));
                    MakeVisible(Position, true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>Replaces the found text when selected and finds the next; gives whether one more was found.</summary>
        public bool Replace(string text, string replaceWith, SearchOptions options)
        {
            var comparison = (options & SearchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (!Selection.IsEmpty && string.Equals(Selection.SelectedText, text, comparison))
                Selection.InsertText(replaceWith ?? string.Empty);
            return Find(text, options);
        }

        /// <summary>Replaces every occurrence; gives how many were replaced.</summary>
        public int ReplaceAll(string text, string replaceWith, SearchOptions options)
        {
            Position = Point.Empty;
            Selection.Clear();
            int count = 0;
            options &= ~SearchOptions.BackwardSearch;
            Point last = new Point(-1, -1);
            while (Find(text, options))
            {
                Point start = Selection.Start;
                if (count > 0 && (start.Y < last.Y || (start.Y == last.Y && start.X < last.X)))
                    break;
                Selection.InsertText(replaceWith ?? string.Empty);
                last = Position;
                count++;
            }

            return count;
        }

        /// <summary>Replaces the text between two points (one undo step).</summary>
        public void ReplaceText(Point start, Point end, string text, UpdateReason reason)
        {
            if (Source.ReadOnly)
                return;
            Source.Replace(start, end, text, reason);
            Selection.Follow();
            Selection.OnSelectionChanged();
            MakeVisible(Position);
        }

        /// <summary>Stops a code completion waiting to start.</summary>
        public void DisableCodeCompletionTimer()
        {
            completionTimer.Stop();
            pendingCompletion = null;
        }

        /// <summary>Moves the caret as the keyboard and mouse do: extending the selection, or clearing it.</summary>
        internal void SetPosition(Point value, bool extend)
        {
            value = Source.ValidatePosition(value);
            Point old = Source.Position;
            bool hadSelection = !Selection.IsEmpty;
            Source.Position = value;
            if (extend)
                Selection.Extend(old, value);
            else
                Selection.Follow();
            if (extend || hadSelection)
                Selection.OnSelectionChanged();
            Invalidate();
        }

        /// <summary>Moves the caret only; an empty selection stays at the caret.</summary>
        internal void SetCaret(Point value)
        {
            bool empty = Selection.IsEmpty;
            Source.Position = value;
            if (empty)
                Selection.Follow();
            Invalidate();
        }

        internal void OutliningChanged()
        {
            visibleLines = null;
            UpdateScrollBars();
            Invalidate();
        }

        internal void RaiseSourceStateChanged(NotifyEventArgs e)
        {
            OnSourceStateChanged(e);
        }

        internal void UpdateOutlining()
        {
            if (Outlining.AllowOutlining && Lexer is ISyntaxParser parser)
            {
                var ranges = new List<IRange>();
                parser.Outline(ranges);
                Outlining.SetRanges(ranges);
            }
        }

        /// <summary>
        /// Called before an edit that changes the number of lines, while the caret is still where
        /// the edit is made: <paramref name="deltaY"/> lines are added (or removed when negative).
        /// </summary>
        protected virtual void PositionChanged(UpdateReason reason, int deltaX, int deltaY)
        {
            (Lexer as SyntaxParser)?.PositionChanged(Position.X, Position.Y, deltaX, deltaY);
        }

        /// <summary>Called before whole lines are deleted (rows Top to Bottom - 1).</summary>
        protected virtual void BlockDeleting(Rectangle rect)
        {
            for (int line = rect.Top; line < rect.Bottom; line++)
                Outlining.Expand(line);
        }

        /// <summary>
        /// Shows the completion <paramref name="e"/> holds; gives true when it was shown.
        /// </summary>
        protected virtual bool OnNeedCompletion(CodeCompletionArgs e)
        {
            if (!e.NeedShow || e.Provider == null || e.Provider.Count == 0 && !(e.Provider is IQuickInfo q && !string.IsNullOrEmpty(q.Text)))
                return false;
            completionArgs = e;
            Point p = Source.ValidatePosition(e.StartPosition);
            Point screen = PointToScreen(TextToScreen(p) + new Size(0, Painter.FontHeight));
            // A list raised for no completion (such as a result to show) appears at the mouse when it is over the editor.
            Point mouse = PointToClient(Cursor.Position);
            if (e.CompletionType == CodeCompletionType.None && ClientRectangle.Contains(mouse))
                screen = Cursor.Position + new Size(0, Painter.FontHeight);
            if (e.Provider is IParameterInfo || e.Provider is IQuickInfo || e.ToolTip)
            {
                CodeCompletionBox.Close(false);
                if (e.Provider is IQuickInfo)
                    screen = PointToScreen(TextToScreen(ScreenToText(PointToClient(Cursor.Position))) + new Size(0, Painter.FontHeight));
                CodeCompletionHint.Provider = e.Provider;
                CodeCompletionHint.PopupAt(screen);
            }
            else
            {
                CodeCompletionHint.Close(false);
                // The item the parser chose (such as the one the typed word begins) is selected.
                if (e.SelIndex >= 0)
                    e.Provider.SelIndex = e.SelIndex;
                CodeCompletionBox.Provider = e.Provider;
                if (e.SelIndex < 0)
                    CodeCompletionBox.SelectItem(GetText(e.StartPosition, Position), Lexer?.CaseSensitive ?? false);
                CodeCompletionBox.PopupAt(screen);
            }

            return true;
        }

        protected virtual CodeCompletionBox CreateCodeCompletionBox()
        {
            var box = new CodeCompletionBox(this) { DoNotFocusPopupControl = true };
            box.ClosePopup += CompletionBox_ClosePopup;
            return box;
        }

        protected virtual CodeCompletionHint CreateCodeCompletionHint()
        {
            return new CodeCompletionHint(this) { DoNotFocusPopupControl = true };
        }

        /// <summary>Creates the context menu.</summary>
        protected virtual void InitDefaultMenu()
        {
            defaultMenu = new ContextMenuStrip();
            defaultMenu.Items.Add(new ToolStripMenuItem("Undo", null, (s, e) => Source.Undo()) { Name = "cmiUndo", ShortcutKeys = Keys.Control | Keys.Z });
            defaultMenu.Items.Add(new ToolStripMenuItem("Redo", null, (s, e) => Source.Redo()) { Name = "cmiRedo", ShortcutKeys = Keys.Control | Keys.Y });
            defaultMenu.Items.Add("-");
            defaultMenu.Items.Add(new ToolStripMenuItem("Cut", null, (s, e) => Selection.Cut()) { Name = "cmiCut", ShortcutKeys = Keys.Control | Keys.X });
            defaultMenu.Items.Add(new ToolStripMenuItem("Copy", null, (s, e) => Selection.Copy()) { Name = "cmiCopy", ShortcutKeys = Keys.Control | Keys.C });
            defaultMenu.Items.Add(new ToolStripMenuItem("Paste", null, (s, e) => Selection.Paste()) { Name = "cmiPaste", ShortcutKeys = Keys.Control | Keys.V });
            defaultMenu.Items.Add(new ToolStripMenuItem("Delete", null, (s, e) => Selection.Delete()) { Name = "cmiDelete" });
            defaultMenu.Items.Add("-");
            defaultMenu.Items.Add(new ToolStripMenuItem("Select All", null, (s, e) => Selection.SelectAll()) { Name = "cmiSelectAll", ShortcutKeys = Keys.Control | Keys.A });
        }

        /// <summary>Enables the context menu's commands by the editor's state.</summary>
        protected virtual void UpdateMenu()
        {
            SetMenuEnabled("cmiUndo", Source.CanUndo());
            SetMenuEnabled("cmiRedo", Source.CanRedo());
            SetMenuEnabled("cmiCut", Selection.CanCut());
            SetMenuEnabled("cmiCopy", Selection.CanCopy());
            SetMenuEnabled("cmiPaste", !Source.ReadOnly);
            SetMenuEnabled("cmiDelete", !Selection.IsEmpty && Selection.CanDelete());
        }

        /// <summary>Shows the context menu at a point of the window.</summary>
        protected virtual void PopupDefaultMenu(Point pos)
        {
            if (defaultMenu == null)
                return;
            UpdateMenu();
            defaultMenu.Show(this, pos);
        }

        protected virtual void OnSourceStateChanged(NotifyEventArgs e)
        {
            SourceStateChanged?.Invoke(this, e);
        }

        protected virtual void OnModifiedChanged(EventArgs e)
        {
            ModifiedChanged?.Invoke(this, e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Tab:
                case Keys.Enter:
                case Keys.Escape:
                    return true;
            }

            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            if (completionBox != null && completionBox.IsVisible && completionBox.ProcessOwnerKey(e.KeyData))
            {
                e.Handled = e.SuppressKeyPress = true;
                return;
            }

            if (completionHint != null && completionHint.IsVisible && completionHint.ProcessOwnerKey(e.KeyData))
            {
                e.Handled = e.SuppressKeyPress = true;
                return;
            }

            e.Handled = e.SuppressKeyPress = ProcessKey(e.KeyCode, e.Shift, e.Control);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || e.KeyChar < ' ' || ReadOnly)
                return;
            e.Handled = true;
            ProcessChar(e.KeyChar);
        }

        /// <summary>Types a character at the caret (replacing the selection, or the next character in overwrite mode).</summary>
        public void ProcessChar(char ch)
        {
            if (ReadOnly)
                return;
            Point p = Position;
            if (!Selection.IsEmpty)
                Selection.InsertText(ch.ToString());
            else if (Overwrite && p.X < Lines[p.Y].Length)
                ReplaceText(p, new Point(p.X + 1, p.Y), ch.ToString(), UpdateReason.Insert);
            else
                ReplaceText(p, p, ch.ToString(), UpdateReason.Insert);
            AfterChar(ch);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (CanFocus)
                Focus();
            CloseCompletion();
            if (e.X < Gutter.TotalWidth)
            {
                Point p = ScreenToText(new Point(TextLeft, e.Y));
                int outlineLeft = Gutter.TotalWidth - Gutter.OutlineWidth;
                if (e.Button == MouseButtons.Left && Outlining.AllowOutlining && e.X >= outlineLeft && Outlining.GetRangeAt(p.Y) != null)
                {
                    Outlining.Toggle(p.Y);
                    return;
                }

                if (e.Button == MouseButtons.Left)
                {
                    SetPosition(new Point(0, p.Y), false);
                    Gutter.OnClick(EventArgs.Empty);
                }

                return;
            }

            Point pos = ScreenToText(e.Location);
            if (e.Button == MouseButtons.Right)
            {
                PopupDefaultMenu(e.Location);
                return;
            }

            if (e.Button != MouseButtons.Left)
                return;
            if (e.Clicks == 2)
            {
                SetPosition(pos, false);
                Selection.SelectWord();
                return;
            }

            SetPosition(pos, (ModifierKeys & Keys.Shift) != 0);
            mouseSelecting = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mouseSelecting && e.Button == MouseButtons.Left)
            {
                SetPosition(ScreenToText(e.Location), true);
                MakeVisible(Position);
                return;
            }

            if (e.Location != hoverPoint)
            {
                hoverPoint = e.Location;
                hoverTimer.Stop();
                if (e.X >= TextLeft)
                    hoverTimer.Start();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            mouseSelecting = false;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            hoverTimer.Stop();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollRows(-e.Delta / 120 * 3);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBars();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            int fontHeight = Painter.FontHeight;
            int textLeft = TextLeft;
            int textRight = TextRight;
            var lines = VisibleLines;
            int rows = VisibleRows + 1;
            using (var back = new SolidBrush(BackColor))
                g.FillRectangle(back, ClientRectangle);
            var clip = g.Clip;
            g.SetClip(new Rectangle(textLeft, 0, Math.Max(0, textRight - textLeft), ClientSize.Height));
            PaintReferences(g);
            for (int r = 0; r < rows && topIndex + r < lines.Count; r++)
                Painter.PaintLine(g, lines[topIndex + r], textLeft - leftColumn * Painter.FontWidth, r * fontHeight, textRight - textLeft, true);
            if (Focused)
            {
                Point caret = TextToScreen(Position);
                if (caret.Y >= 0)
                {
                    using (var pen = new Pen(ForeColor, Overwrite ? Painter.FontWidth : 2))
                        g.DrawLine(pen, caret.X + (Overwrite ? Painter.FontWidth / 2 : 0), caret.Y, caret.X + (Overwrite ? Painter.FontWidth / 2 : 0), caret.Y + fontHeight - 1);
                }
            }

            g.Clip = clip;
            PaintGutter(g, lines, rows);
            Scrolling.Annotations.Paint(g, new Rectangle(textRight, 0, Scrolling.Annotations.StripWidth, ClientSize.Height - (hScroll.Visible ? hScroll.Height : 0)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                completionTimer.Dispose();
                reparseTimer.Dispose();
                hoverTimer.Dispose();
                referencesTimer.Dispose();
                completionBox?.Dispose();
                completionHint?.Dispose();
                defaultMenu?.Dispose();
                SearchDialog?.Dispose();
                GotoLineDialog?.Dispose();
            }

            base.Dispose(disposing);
        }

        protected virtual bool ShouldSerializeSource()
        {
            return source != innerTextSource;
        }

        private bool ProcessKey(Keys key, bool shift, bool control)
        {
            Point p = Position;
            int rows = VisibleRows;
            switch (key)
            {
                case Keys.Left:
                    if (!shift && !Selection.IsEmpty)
                        SetPosition(Selection.Start, false);
                    else if (control)
                        SetPosition(WordLeft(p), shift);
                    else
                        SetPosition(p.X > 0 ? new Point(p.X - 1, p.Y) : p.Y > 0 ? new Point(Lines[p.Y - 1].Length, p.Y - 1) : p, shift);
                    break;
                case Keys.Right:
                    if (!shift && !Selection.IsEmpty)
                        SetPosition(Selection.End, false);
                    else if (control)
                        SetPosition(WordRight(p), shift);
                    else
                        SetPosition(p.X < Lines[p.Y].Length ? new Point(p.X + 1, p.Y) : p.Y + 1 < Lines.Count ? new Point(0, p.Y + 1) : p, shift);
                    break;
                case Keys.Up:
                    if (control)
                        ScrollRows(-1);
                    else
                        SetPosition(MoveRows(p, -1), shift);
                    break;
                case Keys.Down:
                    if (control)
                        ScrollRows(1);
                    else
                        SetPosition(MoveRows(p, 1), shift);
                    break;
                case Keys.PageUp:
                    SetPosition(MoveRows(p, -rows), shift);
                    break;
                case Keys.PageDown:
                    SetPosition(MoveRows(p, rows), shift);
                    break;
                case Keys.Home:
                    if (control)
                        SetPosition(Point.Empty, shift);
                    else
                    {
                        string line = Lines[p.Y];
                        int indent = line.Length - line.TrimStart().Length;
                        SetPosition(new Point(p.X == indent ? 0 : indent, p.Y), shift);
                    }

                    break;
                case Keys.End:
                    SetPosition(control ? new Point(Lines[Lines.Count - 1].Length, Lines.Count - 1) : new Point(Lines[p.Y].Length, p.Y), shift);
                    break;
                case Keys.Back:
                    Selection.DeleteLeft();
                    return true;
                case Keys.Delete:
                    if (shift)
                        Selection.Cut();
                    else
                        Selection.DeleteRight();
                    return true;
                case Keys.Enter:
                    NewLine();
                    return true;
                case Keys.Tab:
                    if (!ReadOnly)
                        Selection.InsertText(Lines.UseSpaces ? new string(' ', Lines.TabSize - Painter.DisplayColumn(Lines[p.Y], p.X) % Lines.TabSize) : "\t");
                    return true;
                case Keys.Insert:
                    if (shift)
                        Selection.Paste();
                    else if (control)
                        Selection.Copy();
                    else
                        Overwrite = !Overwrite;
                    return true;
                case Keys.Escape:
                    CloseCompletion();
                    return true;
                default:
                    return control && ProcessControlKey(key, shift);
            }

            MakeVisible(Position);
            return true;
        }

        private bool ProcessControlKey(Keys key, bool shift)
        {
            switch (key)
            {
                case Keys.Z:
                    if (shift)
                        Source.Redo();
                    else
                        Source.Undo();
                    break;
                case Keys.Y:
                    Source.Redo();
                    break;
                case Keys.A:
                    Selection.SelectAll();
                    break;
                case Keys.C:
                    Selection.Copy();
                    break;
                case Keys.X:
                    Selection.Cut();
                    break;
                case Keys.V:
                    Selection.Paste();
                    break;
                case Keys.F:
                    SearchDialog.Execute(this);
                    break;
                case Keys.H:
                    SearchDialog.Execute(this, false, true);
                    break;
                case Keys.G:
                    int line = Position.Y;
                    if (GotoLineDialog.Execute(this, Lines.Count, ref line) == DialogResult.OK)
                        MoveToLine(line);
                    break;
                case Keys.Space:
                    var args = new CodeCompletionArgs();
                    args.Init(shift ? CodeCompletionType.ParameterInfo : CodeCompletionType.CompleteWord, Position);
                    args.Notify = true;
                    ExecuteCodeCompletion(args);
                    break;
                case Keys.J:
                    var list = new CodeCompletionArgs();
                    list.Init(CodeCompletionType.ListMembers, Position);
                    list.Notify = true;
                    ExecuteCodeCompletion(list);
                    break;
                default:
                    return false;
            }

            MakeVisible(Position);
            return true;
        }

        private void NewLine()
        {
            if (ReadOnly)
                return;
            Point p = Selection.Start;
            string indent;
            if (Lexer is ISyntaxParser parser && (parser.Options & SyntaxOptions.SmartIndent) != 0)
                indent = parser.GetSmartIndentString(p.Y + 1, true, Lines.UseSpaces, Lines.TabSize) ?? string.Empty;
            else
            {
                string line = Lines[p.Y];
                indent = line.Substring(0, line.Length - line.TrimStart().Length);
            }

            if (indent.Length > p.X && Lines[p.Y].Substring(0, p.X).Trim().Length == 0)
                indent = string.Empty;
            ReplaceText(p, Selection.End, "\r\n" + indent, UpdateReason.Break);
        }

        private void AfterChar(char ch)
        {
            if (completionBox != null && completionBox.IsVisible && completionArgs != null)
            {
                if (Selection.IsWordChar(ch))
                {
                    completionBox.SelectItem(GetText(completionArgs.StartPosition, Position), Lexer?.CaseSensitive ?? false);
                    return;
                }

                completionBox.Close(false);
            }

            if (completionHint != null && completionHint.IsVisible && (ch == ')' || ch == ';'))
            {
                DisableCodeCompletionTimer();
                completionHint.Close(false);
            }
            if (!(Lexer is ISyntaxParser parser) || (parser.Options & SyntaxOptions.CodeCompletion) == 0)
                return;
            Point p = Position;
            var data = Source.GetColorData(p.Y);
            byte style = data != null && p.X - 1 >= 0 && p.X - 1 < data.Length ? data[p.X - 1].Data : (byte)0;
            int interval = EditConsts.DefaultCompletionInterval;
            bool completionChar = parser.IsCodeCompletionChar(ch, style, ref interval);
            var args = new CodeCompletionArgs();
            args.Init(CodeCompletionType.None, p);
            args.KeyChar = ch;
            args.Interval = interval;
            args.Notify = true;
            args.CompletionType = completionChar ? parser.GetCompletionType(ch) : CodeCompletionType.None;
            // While a parameter tip shows, typing in the call asks for it again, so it marks the parameter typed.
            if (args.CompletionType == CodeCompletionType.None && !char.IsWhiteSpace(ch) && completionHint != null && completionHint.IsVisible && completionHint.Provider is IParameterInfo)
                args.CompletionType = CodeCompletionType.ParameterInfo;
            if (args.CompletionType == CodeCompletionType.None)
                return;
            StartCompletion(args);
        }

        private void StartCompletion(CodeCompletionArgs args)
        {
            completionTimer.Stop();
            pendingCompletion = args;
            if (args.Interval <= 0)
            {
                pendingCompletion = null;
                ExecuteCodeCompletion(args);
                return;
            }

            completionTimer.Interval = args.Interval;
            completionTimer.Start();
        }

        private void CompletionTimer_Tick(object sender, EventArgs e)
        {
            completionTimer.Stop();
            var args = pendingCompletion;
            pendingCompletion = null;
            // A list needs the caret where it was asked for; a parameter tip may show while the line is typed on.
            if (args != null && (Position == args.StartPosition || args.CompletionType == CodeCompletionType.ParameterInfo && Position.Y == args.StartPosition.Y))
                ExecuteCodeCompletion(args);
        }

        private void HoverTimer_Tick(object sender, EventArgs e)
        {
            hoverTimer.Stop();
            if (!(Lexer is ISyntaxParser) || (completionBox != null && completionBox.IsVisible))
                return;
            var args = new CodeCompletionArgs();
            args.Init(CodeCompletionType.QuickInfo, ScreenToText(hoverPoint));
            args.ToolTip = true;
            args.Notify = true;
            ExecuteCodeCompletion(args);
        }

        private void CompletionBox_ClosePopup(object sender, ClosingEventArgs e)
        {
            var args = completionArgs;
            if (!e.Accepted || args == null || args.CompletionType == CodeCompletionType.None || e.InsertText == null || ReadOnly)
                return;
            Point start = Source.ValidatePosition(args.StartPosition);
            Point end = Position;
            if (end.Y != start.Y || end.X < start.X)
                end = start;
            // The word typed after the start is replaced by the item chosen.
            string line = Lines[end.Y];
            int x = end.X;
            while (x < line.Length && Selection.IsWordChar(line[x]))
                x++;
            ReplaceText(start, new Point(x, end.Y), e.InsertText, UpdateReason.Insert);
        }

        private void CloseCompletion()
        {
            DisableCodeCompletionTimer();
            completionBox?.Close(false);
            completionHint?.Close(false);
        }

        private void ReparseTimer_Tick(object sender, EventArgs e)
        {
            reparseTimer.Stop();
            if (Lexer is ISyntaxParser parser)
            {
                parser.ReparseText();
                UpdateOutlining();
                Invalidate();
            }
        }

        private void ScheduleReparse()
        {
            reparseTimer.Stop();
            reparseTimer.Start();
        }

        private void Source_Editing(object sender, TextEditingEventArgs e)
        {
            int deltaY = StringList.SplitLines(e.Text).Length - 1 - (e.End.Y - e.Start.Y);
            if (e.End.Y > e.Start.Y)
            {
                int first = e.Start.X == 0 ? e.Start.Y : e.Start.Y + 1;
                BlockDeleting(new Rectangle(0, first, 0, e.End.Y - e.Start.Y));
            }

            if (deltaY != 0)
                PositionChanged(e.Reason, 0, deltaY);
        }

        private void Source_StateChanged(object sender, NotifyEventArgs e)
        {
            if ((e.State & (NotifyState.TextChanged | NotifyState.CountChanged)) != 0)
            {
                // A change of the text (typed, undone or redone) leaves no selection.
                Selection.Follow();
                visibleLines = null;
                if ((e.State & NotifyState.CountChanged) != 0)
                    Outlining.UnOutline();
                if (Lexer is ISyntaxParser)
                    ScheduleReparse();
                UpdateScrollBars();
            }

            if ((e.State & (NotifyState.PositionChanged | NotifyState.TextChanged)) != 0 && (HighlightReferences || HighlightSymbolReferences))
            {
                referencesTimer.Stop();
                referencesTimer.Start();
            }

            Invalidate();
            OnSourceStateChanged(e);
            if (Source.Modified != lastModified)
            {
                lastModified = Source.Modified;
                OnModifiedChanged(EventArgs.Empty);
            }
        }

        private void PaintGutter(Graphics g, List<int> lines, int rows)
        {
            int total = Gutter.TotalWidth;
            if (total <= 0)
                return;
            using (var back = new SolidBrush(Gutter.BackColor))
                g.FillRectangle(back, 0, 0, total, ClientSize.Height);
            int fontHeight = Painter.FontHeight;
            int numbersLeft = Gutter.Width;
            int outlineLeft = total - Gutter.OutlineWidth;
            using (var numberBrush = new SolidBrush(Gutter.LineNumbersForeColor))
            using (var outlinePen = new Pen(Color.Gray))
            {
                for (int r = 0; r < rows && topIndex + r < lines.Count; r++)
                {
                    int line = lines[topIndex + r];
                    int y = r * fontHeight;
                    foreach (var item in Source.LineStyles.GetLineStyles(line))
                    {
                        if (item.Style < 0 || item.Style >= LineStyles.Count)
                            continue;
                        PaintLineStyleImage(g, LineStyles[item.Style], new Rectangle(2, y, Math.Min(Gutter.Width - 4, fontHeight), fontHeight));
                    }

                    if ((Gutter.Options & GutterOptions.PaintLineNumbers) != 0)
                    {
                        string text = (line + 1).ToString();
                        g.DrawString(text, Font, numberBrush, numbersLeft + Gutter.LineNumbersWidth - 2 - text.Length * Painter.FontWidth, y, StringFormat.GenericTypographic);
                    }

                    if (Outlining.AllowOutlining && Outlining.GetRangeAt(line) != null)
                    {
                        int size = Math.Min(8, fontHeight - 4);
                        var box = new Rectangle(outlineLeft + 2, y + (fontHeight - size) / 2, size, size);
                        g.FillRectangle(Brushes.White, box);
                        g.DrawRectangle(outlinePen, box);
                        g.DrawLine(outlinePen, box.Left + 2, box.Top + size / 2, box.Right - 2, box.Top + size / 2);
                        if (Outlining.IsCollapsed(line))
                            g.DrawLine(outlinePen, box.Left + size / 2, box.Top + 2, box.Left + size / 2, box.Bottom - 2);
                    }
                }
            }

            if ((Gutter.Options & GutterOptions.Lines) != 0)
            {
                using (var pen = new Pen(SystemColors.ControlDark))
                    g.DrawLine(pen, total - 1, 0, total - 1, ClientSize.Height);
            }
        }

        private void PaintReferences(Graphics g)
        {
            if (references.Count == 0)
                return;
            using (var brush = new SolidBrush(Color.FromArgb(219, 224, 204)))
            {
                foreach (IRange range in references)
                {
                    if (range.StartPoint.Y != range.EndPoint.Y || range.StartPoint.Y >= Lines.Count || Outlining.IsHidden(range.StartPoint.Y))
                        continue;
                    Point a = TextToScreen(range.StartPoint);
                    Point b = TextToScreen(range.EndPoint);
                    g.FillRectangle(brush, a.X, a.Y, Math.Max(b.X - a.X, 1), Painter.FontHeight);
                }
            }
        }

        /// <summary>Finds the references of the symbol at the caret to highlight them.</summary>
        private void ReferencesTimer_Tick(object sender, EventArgs e)
        {
            referencesTimer.Stop();
            references.Clear();
            if ((HighlightReferences || HighlightSymbolReferences) && Lexer is ISyntaxParser parser)
                parser.FindReferences(Position, references, false);
            Invalidate();
        }

        private void PaintLineStyleImage(Graphics g, EditLineStyle style, Rectangle rect)
        {
            var images = Gutter.Images;
            if (images != null && style.ImageIndex >= 0 && style.ImageIndex < images.Images.Count)
            {
                g.DrawImage(images.Images[style.ImageIndex], rect.Left, rect.Top + (rect.Height - images.ImageSize.Height) / 2);
                return;
            }

            if (style.ImageIndex < 0)
                return;
            // Without an image strip the style's mark is a dot in its colours.
            int size = Math.Max(4, Math.Min(rect.Width, rect.Height) - 4);
            var dot = new Rectangle(rect.Left + 1, rect.Top + (rect.Height - size) / 2, size, size);
            var oldMode = g.SmoothingMode;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            if (!style.ForeColor.IsEmpty)
            {
                using (var brush = new SolidBrush(style.ForeColor))
                    g.FillEllipse(brush, dot);
            }

            if (!style.PenColor.IsEmpty)
            {
                using (var pen = new Pen(style.PenColor))
                    g.DrawEllipse(pen, dot);
            }

            g.SmoothingMode = oldMode;
        }

        private void UpdateScrollBars()
        {
            int count = VisibleLines.Count;
            int rows = VisibleRows;
            vScroll.Minimum = 0;
            vScroll.LargeChange = Math.Max(1, rows);
            vScroll.Maximum = Math.Max(0, count - 1 + rows - 1);
            topIndex = Math.Max(0, Math.Min(topIndex, Math.Max(0, count - 1)));
            vScroll.Value = Math.Min(topIndex, vScroll.Maximum);
            int cols = Math.Max(1, (TextRight - TextLeft) / Painter.FontWidth);
            int maxLength = 0;
            foreach (string line in Lines)
                maxLength = Math.Max(maxLength, line.Length);
            hScroll.Minimum = 0;
            hScroll.LargeChange = cols;
            hScroll.Maximum = Math.Max(0, maxLength + cols / 2);
            leftColumn = Math.Max(0, Math.Min(leftColumn, hScroll.Maximum));
            hScroll.Value = Math.Min(leftColumn, hScroll.Maximum);
        }

        private void ScrollRows(int delta)
        {
            topIndex = Math.Max(0, Math.Min(topIndex + delta, Math.Max(0, VisibleLines.Count - 1)));
            UpdateScrollBars();
            Invalidate();
        }

        private Point MoveRows(Point p, int delta)
        {
            var lines = VisibleLines;
            int row = lines.IndexOf(p.Y);
            if (row < 0)
                row = 0;
            row = Math.Max(0, Math.Min(row + delta, lines.Count - 1));
            int line = lines[row];
            int col = Painter.TextColumn(Lines[line], Painter.DisplayColumn(Lines[p.Y], p.X));
            return new Point(col, line);
        }

        private Point WordLeft(Point p)
        {
            if (p.X == 0)
                return p.Y > 0 ? new Point(Lines[p.Y - 1].Length, p.Y - 1) : p;
            string line = Lines[p.Y];
            int x = p.X;
            while (x > 0 && char.IsWhiteSpace(line[x - 1]))
                x--;
            bool word = x > 0 && Selection.IsWordChar(line[x - 1]);
            while (x > 0 && !char.IsWhiteSpace(line[x - 1]) && Selection.IsWordChar(line[x - 1]) == word)
                x--;
            return new Point(x, p.Y);
        }

        private Point WordRight(Point p)
        {
            string line = Lines[p.Y];
            if (p.X >= line.Length)
                return p.Y + 1 < Lines.Count ? new Point(0, p.Y + 1) : p;
            int x = p.X;
            bool word = Selection.IsWordChar(line[x]);
            while (x < line.Length && !char.IsWhiteSpace(line[x]) && Selection.IsWordChar(line[x]) == word)
                x++;
            while (x < line.Length && char.IsWhiteSpace(line[x]))
                x++;
            return new Point(x, p.Y);
        }

        private string GetText(Point start, Point end)
        {
            start = Source.ValidatePosition(start);
            end = Source.ValidatePosition(end);
            if (start.Y != end.Y || end.X < start.X)
                return string.Empty;
            return Source.GetText(start, end);
        }

        private void SetMenuEnabled(string name, bool enabled)
        {
            var items = defaultMenu.Items.Find(name, false);
            foreach (var item in items)
                item.Enabled = enabled;
        }

        private static bool IsWholeWord(string line, int x, int length, SearchOptions options)
        {
            if ((options & SearchOptions.WholeWordsOnly) == 0)
                return true;
            return (x == 0 || !Selection.IsWordChar(line[x - 1])) && (x + length >= line.Length || !Selection.IsWordChar(line[x + length]));
        }
    }
}
