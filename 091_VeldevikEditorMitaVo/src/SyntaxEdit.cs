/*
 * The code editor control on the MitaVo toolkit. It holds a text source (lines, caret, undo, line
 * styles), colours each line through its lexer or syntax parser (each line lexed from the state the
 * line before ends in), keeps the selection, takes keys (navigation, editing, undo) and mouse clicks
 * (a click in the gutter moves the caret to the line and raises Gutter.Click), shows its context
 * menu and asks the parser for completion, declarations and references. The toolkit draws nothing
 * here, so the control keeps what it would show: the first line in view, the lines' styles and
 * colours, the completion shown. Edits that add or remove lines call BlockDeleting and
 * PositionChanged first, so a derived editor can move what it keeps per line.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using MitaVo;
using Veldevik.Common;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Color = Veldevik.Drawing.Color;

namespace Veldevik.Editor
{
    /// <summary>
    /// The code editor control.
    /// </summary>
    [DesignerCategory("Code")]
    public partial class SyntaxEdit : Control
    {
        /// <summary>Width of a character cell, in pixels (text positions from mouse points).</summary>
        public const int CharWidth = 8;

        /// <summary>Height of a line, in pixels.</summary>
        public const int LineHeight = 16;

        private readonly TextSource.TextSource innerTextSource = new TextSource.TextSource();
        private ITextSource source;
        private ILexer lexer;
        private ContextMenuStrip defaultMenu;
        private bool allowDefaultContextMenu = true;
        private bool completionRequested;
        private bool lastModified;

        public SyntaxEdit()
        {
            Selection = new Selection(this);
            Gutter = new Gutter(this);
            scrolling = new Scrolling(this);
            Outlining = new Outlining();
            LineStyles = new EditLineStyles();
            VisualThemeType = DefaultVisualThemeType;
            Font = DefaultMonoFont;
            Source = innerTextSource;
            KeyDown += (s, e) => OnKeyDown(e);
            MouseDown += (s, e) => OnMouseDown(e);
            InitDefaultMenu();
            if (defaultMenu != null)
                defaultMenu.Opening += (s, e) => UpdateMenu();
            ContextMenuStrip = defaultMenu;
        }

        /// <summary>The theme new editors take.</summary>
        public static VisualThemeType DefaultVisualThemeType { get; set; } = VisualThemeType.System;

        /// <summary>Raised when the source's text, caret or state changed.</summary>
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

                var old = source;
                source = value;
                source.StateChanged += Source_StateChanged;
                source.Editing += Source_Editing;
                if (lexer != null)
                    source.Lexer = lexer;
                lastModified = source.Modified;
                selection.Follow();
                Scrolling.TopLine = 0;
                OnSourceStateChanged(new NotifyEventArgs(NotifyState.SourceChanged | NotifyState.TextChanged));
                if (old != null)
                    OnSourceChanged(new SourceChangedEventArgs(old, source));
            }
        }

        [Browsable(false)]
        public ITextStrings Lines
        {
            get { return (ITextStrings)Source.Lines; }
            set { Text = value?.Text ?? string.Empty; }
        }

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
                Reparse();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get { return Source.Text; }
            set { Source.Text = value; }
        }

        /// <summary>The caret: X the column, Y the line (both from 0).</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point Position
        {
            get
            {
                return Source.Position;
            }

            set
            {
                bool empty = Selection.IsEmpty;
                prevPosition = Source.Position;
                Source.Position = value;
                if (empty)
                    selection.Follow();
            }
        }

        [DefaultValue(false)]
        public bool ReadOnly
        {
            get { return Source.ReadOnly; }
            set { Source.ReadOnly = value; }
        }

        [Browsable(false)]
        public bool Modified
        {
            get { return Source.Modified; }
            set { Source.Modified = value; }
        }

        [Browsable(false)]
        public ISelection Selection
        {
            get
            {
                return selection;
            }

            set
            {
                if (selection != null)
                    selection.SelectionChanged -= Selection_SelectionChanged;
                selection = (Selection)value;
                selection.SelectionChanged += Selection_SelectionChanged;
            }
        }

        [Browsable(false)]
        public IGutter Gutter
        {
            get
            {
                return gutter;
            }

            set
            {
                if (gutter != null)
                    gutter.Click -= Gutter_Click;
                gutter = (Gutter)value;
                gutter.Click += Gutter_Click;
            }
        }

        [Browsable(false)]
        public IScrolling Scrolling
        {
            get { return scrolling; }
            set { scrolling = (Scrolling)value; }
        }

        [Browsable(false)]
        public IOutlining Outlining { get; set; }

        /// <summary>The line styles this editor shows (the source's line styles name them by index).</summary>
        [Browsable(false)]
        public IEditLineStyles LineStyles { get; set; }

        /// <summary>Whether the control's background shows through the text area.</summary>
        public bool Transparent { get; set; }

        /// <summary>Long lines wrap at the right edge.</summary>
        public bool WordWrap { get; set; }

        public VisualThemeType VisualThemeType { get; set; }

        /// <summary>Whether a right click shows <see cref="DefaultMenu"/>.</summary>
        [DefaultValue(true)]
        public bool AllowDefaultContextMenu
        {
            get
            {
                return allowDefaultContextMenu;
            }

            set
            {
                allowDefaultContextMenu = value;
                ContextMenuStrip = value ? defaultMenu : null;
            }
        }

        /// <summary>The text colour.</summary>
        public virtual Color ForeColor
        {
            get { return ForegroundColor; }
            set { ForegroundColor = value; }
        }

        /// <summary>The background colour.</summary>
        public virtual Color BackColor
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }

        /// <summary>Gets or sets a control's foreground color.</summary>
        public new virtual Color ForegroundColor
        {
            get { return base.ForegroundColor; }
            set { base.ForegroundColor = value; }
        }

        /// <summary>The context menu shown on a right click.</summary>
        [Browsable(false)]
        public ContextMenuStrip DefaultMenu
        {
            get
            {
                return defaultMenu;
            }

            set
            {
                defaultMenu = value;
                if (allowDefaultContextMenu)
                    ContextMenuStrip = value;
            }
        }

        /// <summary>The completion list or tip shown last (null when none is shown).</summary>
        [Browsable(false)]
        public CodeCompletionArgs ShownCompletion { get; private set; }

        /// <summary>Rows that fit in the control.</summary>
        public int VisibleRows => Math.Max(1, (int)(Height / LineHeight));

        /// <summary>The editor's own source, used while no other is set.</summary>
        public ITextSource InnerTextSource => innerTextSource;

        /// <summary>Colouring of a line: the lexer style of each character (null without a lexer).</summary>
        public StringItemInfo[] GetColorData(int line)
        {
            return Source.GetColorData(line);
        }

        public bool Focus()
        {
            return SetFocus();
        }

        public void MakeVisible(Point position)
        {
            MakeVisible(position, false);
        }

        /// <summary>Scrolls so <paramref name="position"/> is in view, in the middle of it when <paramref name="centerLine"/> is set.</summary>
        public virtual void MakeVisible(Point position, bool centerLine)
        {
            position = Source.ValidatePosition(position);
            int rows = VisibleRows;
            int top = Scrolling.TopLine;
            if (centerLine && (position.Y < top || position.Y >= top + rows))
                Scrolling.TopLine = position.Y - rows / 2;
            else if (position.Y < top)
                Scrolling.TopLine = position.Y;
            else if (position.Y >= top + rows)
                Scrolling.TopLine = position.Y - rows + 1;
        }

        public void MoveToLine(int index)
        {
            Position = new Point(0, index);
            MakeVisible(Position, true);
        }

        /// <summary>Moves the caret to the end of the text.</summary>
        public void MoveFileEnd()
        {
            int last = Math.Max(0, Lines.Count - 1);
            MoveCaret(new Point(Lines.Count > 0 ? Lines[last].Length : 0, last));
            selection.Follow();
            MakeVisible(Position);
        }

        /// <summary>Replaces the text between two points (one undo step).</summary>
        public void ReplaceText(Point start, Point end, string text, UpdateReason reason)
        {
            if (Source.ReadOnly)
                return;
            Source.Replace(start, end, text, reason);
            selection.Follow();
            MakeVisible(Position);
        }

        public void Undo()
        {
            Source.Undo();
            selection.Follow();
            OnUndoEvent(new UndoEventArgs(UpdateReason.Undo));
        }

        public void Redo()
        {
            Source.Redo();
            selection.Follow();
            OnUndoEvent(new UndoEventArgs(UpdateReason.Redo));
        }

        /// <summary>
        /// Asks the parser for the completion <paramref name="args"/> describes at its start position
        /// and shows what it gives.
        /// </summary>
        public void ExecuteCodeCompletion(CodeCompletionArgs args)
        {
            if (args == null)
                return;
            completionRequested = true;
            if (Lexer is ISyntaxParser parser && Lines.Count > 0)
            {
                Point p = Source.ValidatePosition(args.StartPosition);
                if (parser is SyntaxParser sp && args.CompletionType == CodeCompletionType.None)
                    args.CompletionType = sp.GetCompletionType(args);
                if (args.CompletionType != CodeCompletionType.None)
                    parser.CodeCompletion(Lines[p.Y], Source.GetColorData(p.Y), p, args);
            }

            if (completionRequested)
                OnNeedCodeCompletion(args);
            if (completionRequested)
                OnNeedCompletion(args);
            completionRequested = false;
        }

        /// <summary>Stops a code completion under way from being shown.</summary>
        public void DisableCodeCompletionTimer()
        {
            completionRequested = false;
        }

        /// <summary>Moves the caret to the declaration of the symbol at it (in this text).</summary>
        public virtual void JumpToDeclaration()
        {
            var location = (Lexer as ISyntaxParser)?.FindDeclaration(Position);
            if (location == null || (location.InSource && location.FileName != Source.FileName))
                return;
            BeforeNavigateToDeclaration?.Invoke(this, EventArgs.Empty);
            Position = new Point(location.Column, location.Line);
            MakeVisible(Position, true);
            AfterNavigateToDeclaration?.Invoke(this, EventArgs.Empty);
        }

        public Task<SymbolLocation> FindDeclarationAsync()
        {
            if (Lexer is SyntaxParser sp)
                return sp.FindDeclarationAsync(Position);
            return Task.FromResult((Lexer as ISyntaxParser)?.FindDeclaration(Position));
        }

        public Task<int> FindReferencesAsync(Point position, IRangeList references)
        {
            if (Lexer is SyntaxParser sp)
                return sp.FindReferencesAsync(position, references, false);
            return Task.FromResult((Lexer as ISyntaxParser)?.FindReferences(position, references) ?? 0);
        }

        public Task<int> FindImplementationsAsync(Point position, IRangeList references)
        {
            return Task.FromResult((Lexer as ISyntaxParser)?.FindImplementations(position, references) ?? 0);
        }

        /// <summary>Takes the theme's colours.</summary>
        public virtual void ApplyTheme(IVisualTheme theme)
        {
            if (theme == null)
                return;
            ForeColor = theme.ForeColor;
            BackColor = theme.BackColor;
        }

        internal void MoveCaret(Point value)
        {
            Source.Position = value;
        }

        /// <summary>
        /// Called before an edit that changes the number of lines, while the caret is still where
        /// the edit is made: <paramref name="deltaY"/> lines are added (or removed when negative).
        /// </summary>
        protected virtual void PositionChanged(UpdateReason reason, int deltaX, int deltaY)
        {
            (Lexer as ISyntaxParser)?.PositionChanged(Position.X, Position.Y, deltaX, deltaY);
        }

        /// <summary>Called before whole lines are deleted (rows Top to Bottom - 1).</summary>
        protected virtual void BlockDeleting(Rectangle rect)
        {
        }

        /// <summary>Shows the completion <paramref name="e"/> holds; gives true when it was shown.</summary>
        protected virtual bool OnNeedCompletion(CodeCompletionArgs e)
        {
            if (!e.NeedShow || e.Provider == null || (e.Provider.Count == 0 && !(e.Provider is IQuickInfo q && !string.IsNullOrEmpty(q.Text))))
                return false;
            ShownCompletion = e;
            return true;
        }

        /// <summary>Creates the context menu.</summary>
        protected virtual void InitDefaultMenu()
        {
            defaultMenu = new ContextMenuStrip();
            defaultMenu.Items.Add(new ToolStripMenuItem("Undo", null, (s, e) => Undo()) { Name = "cmiUndo", ShortcutKeys = Keys.Control | Keys.Z });
            defaultMenu.Items.Add(new ToolStripMenuItem("Redo", null, (s, e) => Redo()) { Name = "cmiRedo", ShortcutKeys = Keys.Control | Keys.Y });
            defaultMenu.Items.Add("-");
            defaultMenu.Items.Add(new ToolStripMenuItem("Copy", null, (s, e) => Clipboard.SetText(Selection.SelectedText)) { Name = "cmiCopy", ShortcutKeys = Keys.Control | Keys.C });
            defaultMenu.Items.Add(new ToolStripMenuItem("Paste", null, (s, e) => Selection.InsertText(Clipboard.GetText())) { Name = "cmiPaste", ShortcutKeys = Keys.Control | Keys.V });
            defaultMenu.Items.Add(new ToolStripMenuItem("Select All", null, (s, e) => Selection.SelectAll()) { Name = "cmiSelectAll", ShortcutKeys = Keys.Control | Keys.A });
        }

        /// <summary>Enables the context menu's commands by the editor's state (when it opens).</summary>
        protected virtual void UpdateMenu()
        {
            foreach (var item in defaultMenu.Items)
            {
                switch (item.Name)
                {
                    case "cmiUndo":
                        item.Enabled = Source.CanUndo() && !ReadOnly;
                        break;
                    case "cmiRedo":
                        item.Enabled = Source.CanRedo() && !ReadOnly;
                        break;
                    case "cmiCopy":
                        item.Enabled = !Selection.IsEmpty;
                        break;
                    case "cmiPaste":
                        item.Enabled = !ReadOnly && Clipboard.ContainsText();
                        break;
                }
            }
        }

        protected virtual void OnSourceStateChanged(NotifyEventArgs e)
        {
            SourceStateChanged?.Invoke(this, e);
        }

        protected virtual void OnModifiedChanged(EventArgs e)
        {
            ModifiedChanged?.Invoke(this, e);
        }

        /// <summary>Navigation (Shift extends the selection), editing and undo keys.</summary>
        protected virtual void OnKeyDown(KeyEventArgs e)
        {
            if (e.Handled)
                return;
            Point p = Position;
            Point? move = null;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    move = p.X > 0 ? new Point(p.X - 1, p.Y) : p.Y > 0 ? new Point(Lines[p.Y - 1].Length, p.Y - 1) : p;
                    break;
                case Keys.Right:
                    move = Lines.Count > 0 && p.X < Lines[p.Y].Length ? new Point(p.X + 1, p.Y) : p.Y + 1 < Lines.Count ? new Point(0, p.Y + 1) : p;
                    break;
                case Keys.Up:
                    move = new Point(p.X, p.Y - 1);
                    break;
                case Keys.Down:
                    move = new Point(p.X, p.Y + 1);
                    break;
                case Keys.PageUp:
                    move = new Point(p.X, p.Y - VisibleRows);
                    break;
                case Keys.PageDown:
                    move = new Point(p.X, p.Y + VisibleRows);
                    break;
                case Keys.Home:
                    move = e.Control ? Point.Empty : new Point(0, p.Y);
                    break;
                case Keys.End:
                    move = e.Control ? new Point(int.MaxValue, int.MaxValue) : new Point(int.MaxValue, p.Y);
                    break;
                case Keys.Enter:
                    Selection.InsertText(Environment.NewLine);
                    break;
                case Keys.Back:
                    if (Selection.IsEmpty && p != Point.Empty)
                        ReplaceText(p.X > 0 ? new Point(p.X - 1, p.Y) : new Point(Lines[p.Y - 1].Length, p.Y - 1), p, string.Empty, p.X > 0 ? UpdateReason.Delete : UpdateReason.UnBreak);
                    else
                        Selection.InsertText(string.Empty);
                    break;
                case Keys.Delete:
                    if (Selection.IsEmpty)
                        ReplaceText(p, p.X < Lines[p.Y].Length ? new Point(p.X + 1, p.Y) : new Point(0, p.Y + 1), string.Empty, UpdateReason.Delete);
                    else
                        Selection.InsertText(string.Empty);
                    break;
                case Keys.Z when e.Control:
                    Undo();
                    break;
                case Keys.Y when e.Control:
                    Redo();
                    break;
                case Keys.A when e.Control:
                    Selection.SelectAll();
                    break;
                default:
                    return;
            }

            if (move.HasValue)
            {
                MoveCaret(move.Value);
                selection.Extend(e.Shift);
                MakeVisible(Position);
            }

            e.Handled = true;
        }

        /// <summary>
        /// A left click puts the caret at the clicked point; in the gutter it goes to the start of the
        /// line, and in the marker area it raises <see cref="Gutter.Click"/>. A right click shows the menu.
        /// </summary>
        protected virtual void OnMouseDown(MouseEventArgs e)
        {
            int x = (int)e.Location.X;
            int line = Scrolling.TopLine + (int)(e.Location.Y / LineHeight);
            if (e.Button == MouseButton.Right)
            {
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Show(this);
                return;
            }

            if (e.Button != MouseButton.Left)
                return;
            Focus();
            if (x < Gutter.TotalWidth)
            {
                MoveCaret(new Point(0, line));
                selection.Follow();
                if (x < Gutter.Width && (Gutter.Options & GutterOptions.ClickableMarker) != 0)
                    gutter.OnClick(EventArgs.Empty);
                return;
            }

            MoveCaret(new Point((x - Gutter.TotalWidth) / CharWidth, line));
            selection.Follow();
        }

        private void Reparse()
        {
            if (Lexer is ISyntaxParser parser && parser.Strings == Lines)
                parser.ReparseText();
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
                selection.Follow();
                Reparse();
            }

            if (lastModified != Source.Modified)
            {
                lastModified = Source.Modified;
                OnModifiedChanged(EventArgs.Empty);
            }

            OnSourceStateChanged(e);
        }
    }
}
