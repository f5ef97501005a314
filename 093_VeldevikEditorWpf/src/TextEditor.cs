/*
 * The WPF code editor control: a text source with undo, each line coloured by the lexer or
 * syntax parser's styles (Veldevik.Syntax), caret and selection, outlining from the parser,
 * line styles, code completion box and hint, find/replace and go-to-line dialogs, printing.
 * The text is drawn by TextEditorView inside the template's TextEditorContentArea (Themes/Generic.xaml).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Point = System.Drawing.Point;

namespace Veldevik.Editor.Wpf
{
    [TemplatePart(Name = "PART_ContentArea", Type = typeof(TextEditorContentArea))]
    public class TextEditor : Control
    {
        private readonly TextSource innerTextSource = new TextSource();
        private readonly DispatcherTimer completionTimer = new DispatcherTimer();
        private readonly DispatcherTimer hoverTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(EditConsts.DefaultHoverInterval) };
        private System.Windows.Point hoverPoint;
        private readonly DispatcherTimer reparseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        private ITextSource source;
        private ILexer lexer;
        private CodeCompletionBox completionBox;
        private CodeCompletionHint completionHint;
        private CodeCompletionArgs completionArgs;
        private CodeCompletionArgs pendingCompletion;
        private ContextMenu defaultMenu;
        private bool lastModified;
        private IVisualTheme visualTheme;
        private int desiredColumn = -1;

        static TextEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(typeof(TextEditor)));
            FocusableProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(true));
            CursorProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(Cursors.IBeam));
        }

        public TextEditor()
        {
            Selection = new Selection(this);
            Outlining = new Outlining(this);
            Printing = new Printing(this);
            Scrolling = new Scrolling(this);
            LineStyles = new EditLineStyles();
            View = new TextEditorView(this);
            completionTimer.Tick += CompletionTimer_Tick;
            reparseTimer.Tick += ReparseTimer_Tick;
            hoverTimer.Tick += HoverTimer_Tick;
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
                View.Refresh();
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
                if (value is ISyntaxParser)
                    ScheduleReparse();
                View.Refresh();
            }
        }

        [Browsable(false)]
        public string Text
        {
            get { return Source.Text; }
            set { Source.Text = value; }
        }

        [Browsable(false)]
        public Point Position
        {
            get { return Source.Position; }
            set { SetCaret(Source.ValidatePosition(value)); }
        }

        public bool ReadOnly
        {
            get { return Source.ReadOnly; }
            set { Source.ReadOnly = value; }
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
        public Outlining Outlining { get; }

        [Browsable(false)]
        public Printing Printing { get; }

        [Browsable(false)]
        public Scrolling Scrolling { get; }

        /// <summary>Raised when the gutter left of the text is clicked (the caret is then at the start of the clicked line).</summary>
        public event EventHandler GutterClick;

        public bool LineNumbersVisible
        {
            get { return View.LineNumbersVisible; }
            set { View.LineNumbersVisible = value; }
        }

        /// <summary>Whether code actions are offered from the gutter (the script editors set it by the parser's SupportsCodeActions).</summary>
        public bool CodeActionsOnGutter { get; set; }

        /// <summary>The theme set, or null for the control's own brushes.</summary>
        [DefaultValue(null)]
        public IVisualTheme VisualTheme
        {
            get
            {
                return visualTheme;
            }

            set
            {
                visualTheme = value;
                ApplyTheme(value);
            }
        }

        /// <summary>The theme in effect: the one set, else the light theme.</summary>
        [Browsable(false)]
        public IVisualTheme EffectiveVisualTheme => visualTheme ?? Wpf.VisualTheme.Light;

        /// <summary>The height of a line of text.</summary>
        [Browsable(false)]
        public double LineHeight => View.LineHeight;

        /// <summary>The width of the widest character ('W') of the font.</summary>
        [Browsable(false)]
        public double WideSpaceWidth => View.WideSpaceWidth;

        /// <summary>The styles of lines marked in the source's LineStyles (by index).</summary>
        [Browsable(false)]
        public EditLineStyles LineStyles { get; }

        [Browsable(false)]
        public TextEditorView View { get; }

        public bool HighlightReferences { get; set; }

        public bool HighlightSymbolReferences { get; set; }

        /// <summary>Whether a bar beside the text marks the lines changed since loading.</summary>
        public bool LineModificatorsVisible
        {
            get { return View.LineModificatorsVisible; }
            set { View.LineModificatorsVisible = value; }
        }

        public bool GutterVisible
        {
            get { return View.GutterVisible; }
            set { View.GutterVisible = value; }
        }

        public NavigateOptions NavigateOptions { get; set; } = NavigateOptions.Default;

        public SelectionOptions SelectionOptions { get; set; } = SelectionOptions.Default;

        public SeparatorOptions SeparatorOptions
        {
            get { return View.SeparatorOptions; }
            set { View.SeparatorOptions = value; }
        }

        [Browsable(false)]
        public SearchDialogWindow SearchDialog { get; set; }

        [Browsable(false)]
        public ContextMenu DefaultMenu => defaultMenu;

        [Browsable(false)]
        public CodeCompletionBox CodeCompletionBox => completionBox ?? (completionBox = CreateCodeCompletionBox());

        [Browsable(false)]
        public CodeCompletionHint CodeCompletionHint => completionHint ?? (completionHint = CreateCodeCompletionHint());

        public bool CanUndo => Source.CanUndo();

        public bool CanRedo => Source.CanRedo();

        public bool CanCut => Selection.CanCut();

        public bool CanCopy => Selection.CanCopy();

        public bool CanPaste => Selection.CanPaste();

        public bool CanDelete => !Selection.IsEmpty && Selection.CanDelete();

        protected ITextSource InnerTextSource => innerTextSource;

        public void Cut() => Selection.Cut();

        public void Copy() => Selection.Copy();

        public void Paste() => Selection.Paste();

        public void Delete() => Selection.Delete();

        /// <summary>Shows the find dialog.</summary>
        public void Search()
        {
            (SearchDialog ?? (SearchDialog = new SearchDialogWindow())).Execute(this, false);
        }

        /// <summary>Shows the replace dialog.</summary>
        public void Replace()
        {
            (SearchDialog ?? (SearchDialog = new SearchDialogWindow())).Execute(this, true);
        }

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
            View.MakeVisible(position, centerLine);
        }

        /// <summary>The text position at a point of the control.</summary>
        public Point ScreenToText(System.Windows.Point point) => View.PointToText(TranslatePoint(point, View));

        /// <summary>The point of the control where a text position is drawn.</summary>
        public System.Windows.Point TextToScreen(Point position) => View.TranslatePoint(View.TextToPoint(position), this);

        /// <summary>Moves to the declaration of the symbol at the caret when the parser finds it in this text.</summary>
        public virtual void JumpToDeclaration()
        {
            if (!(Lexer is ISyntaxParser parser))
                return;
            var location = parser.FindDeclaration(Position);
            if (location == null || (location.InSource && !string.IsNullOrEmpty(Source.FileName)
                && !string.Equals(System.IO.Path.GetFullPath(location.FileName), System.IO.Path.GetFullPath(Source.FileName), StringComparison.OrdinalIgnoreCase)))
                return;
            Position = new Point(location.Column, location.Line);
            MakeVisible(Position, true);
        }

        /// <summary>Takes the colours of <paramref name="theme"/> (null: the style's own).</summary>
        public virtual void ApplyTheme(IVisualTheme theme)
        {
            if (theme == null)
            {
                ClearValue(BackgroundProperty);
                ClearValue(ForegroundProperty);
            }
            else
            {
                Background = new SolidColorBrush(theme.Background);
                Foreground = new SolidColorBrush(theme.Foreground);
            }

            View.InvalidateVisual();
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
                if (parser is SyntaxParser sp && args.CompletionType == CodeCompletionType.None)
                    args.CompletionType = sp.GetCompletionType(args);
                if (args.CompletionType != CodeCompletionType.None)
                    parser.CodeCompletion(Lines[p.Y], Source.GetColorData(p.Y), p, args);
            }

            OnNeedCompletion(args);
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
            Source.BeginUpdate();
            try
            {
                while (Find(text, options))
                {
                    Point start = Selection.Start;
                    if (count > 0 && (start.Y < last.Y || (start.Y == last.Y && start.X < last.X)))
                        break;
                    Selection.InsertText(replaceWith ?? string.Empty);
                    last = Position;
                    count++;
                }
            }
            finally
            {
                Source.EndUpdate();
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

        /// <summary>Types a character at the caret (replacing the selection, or the next character in overwrite mode).</summary>
        public void ProcessChar(char ch)
        {
            if (ReadOnly)
                return;
            Point p = Position;
            if (!Selection.IsEmpty && (SelectionOptions & SelectionOptions.OverwriteBlocks) != 0)
                Selection.InsertText(ch.ToString());
            else if (Overwrite && Selection.IsEmpty && p.X < Lines[p.Y].Length)
                ReplaceText(p, new Point(p.X + 1, p.Y), ch.ToString(), UpdateReason.Insert);
            else
                ReplaceText(p, p, ch.ToString(), UpdateReason.Insert);
            AfterChar(ch);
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
            View.MakeVisible(value, false);
            View.InvalidateVisual();
        }

        /// <summary>Moves the caret only; an empty selection stays at the caret.</summary>
        internal void SetCaret(Point value)
        {
            bool empty = Selection.IsEmpty;
            Source.Position = value;
            if (empty)
                Selection.Follow();
            View.InvalidateVisual();
        }

        internal void OutliningChanged()
        {
            View.Refresh();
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

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_ContentArea") is TextEditorContentArea area)
                area.Content = View;
        }

        /// <summary>Shows the completion <paramref name="e"/> holds; gives true when it was shown.</summary>
        protected virtual bool OnNeedCompletion(CodeCompletionArgs e)
        {
            if (!e.NeedShow || e.Provider == null || e.Provider.Count == 0 && !(e.Provider is IQuickInfo q && !string.IsNullOrEmpty(q.Text)))
                return false;
            completionArgs = e;
            Point p = Source.ValidatePosition(e.StartPosition);
            var at = TextToScreen(p);
            var screen = PointToScreen(new System.Windows.Point(at.X, at.Y + View.LineHeight));
            if (e.Provider is IParameterInfo || e.Provider is IQuickInfo || e.ToolTip)
            {
                CodeCompletionBox.Close(false);
                CodeCompletionHint.Provider = e.Provider;
                CodeCompletionHint.PopupAt(screen);
            }
            else
            {
                CodeCompletionHint.Close(false);
                CodeCompletionBox.Provider = e.Provider;
                if (e.SelIndex < 0)
                    CodeCompletionBox.SelectItem(Source.GetText(e.StartPosition, Position), Lexer?.CaseSensitive ?? false);
                CodeCompletionBox.PopupAt(screen);
            }

            return true;
        }

        protected virtual CodeCompletionBox CreateCodeCompletionBox()
        {
            var box = new CodeCompletionBox(this);
            box.ClosePopup += CompletionBox_ClosePopup;
            return box;
        }

        protected virtual CodeCompletionHint CreateCodeCompletionHint()
        {
            return new CodeCompletionHint(this);
        }

        /// <summary>Creates the context menu.</summary>
        protected virtual void InitDefaultMenu()
        {
            defaultMenu = new ContextMenu();
            AddMenuItem("Undo", "Ctrl+Z", () => Source.Undo(), () => CanUndo);
            AddMenuItem("Redo", "Ctrl+Y", () => Source.Redo(), () => CanRedo);
            defaultMenu.Items.Add(new Separator());
            AddMenuItem("Cut", "Ctrl+X", Cut, () => CanCut);
            AddMenuItem("Copy", "Ctrl+C", Copy, () => CanCopy);
            AddMenuItem("Paste", "Ctrl+V", Paste, () => !ReadOnly);
            AddMenuItem("Delete", "Del", Delete, () => CanDelete);
            defaultMenu.Items.Add(new Separator());
            AddMenuItem("Select All", "Ctrl+A", Selection.SelectAll, () => true);
            ContextMenu = defaultMenu;
        }

        /// <summary>Enables the context menu's commands by the editor's state.</summary>
        protected virtual void UpdateMenu()
        {
            if (defaultMenu == null)
                return;
            foreach (var item in defaultMenu.Items.OfType<MenuItem>())
            {
                if (item.Tag is Func<bool> enabled)
                    item.IsEnabled = enabled();
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            UpdateMenu();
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
        protected virtual void BlockDeleting(System.Drawing.Rectangle rect)
        {
            for (int line = rect.Top; line < rect.Bottom; line++)
                Outlining.Expand(line);
        }

        protected virtual void OnSourceStateChanged(NotifyEventArgs e)
        {
            SourceStateChanged?.Invoke(this, e);
        }

        protected virtual void OnModifiedChanged(EventArgs e)
        {
            ModifiedChanged?.Invoke(this, e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (e.Handled || string.IsNullOrEmpty(e.Text) || ReadOnly)
                return;
            foreach (char ch in e.Text)
            {
                if (ch >= ' ')
                    ProcessChar(ch);
            }

            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (completionBox != null && completionBox.IsVisible && completionBox.ProcessOwnerKey(key))
            {
                e.Handled = true;
                return;
            }

            if (completionHint != null && completionHint.IsVisible && completionHint.ProcessOwnerKey(key))
            {
                e.Handled = true;
                return;
            }

            e.Handled = ProcessKey(key, (Keyboard.Modifiers & ModifierKeys.Shift) != 0, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            CloseCompletion();
            var point = e.GetPosition(View);
            Point p = View.PointToText(point);
            if (View.IsInGutter(point))
            {
                if (Outlining.GetRangeAt(p.Y) != null && View.IsInFolding(point))
                    Outlining.Toggle(p.Y);
                else if (GutterClick != null)
                {
                    SetPosition(new Point(0, p.Y), false);
                    GutterClick(this, EventArgs.Empty);
                }
                else if ((SelectionOptions & SelectionOptions.SelectLineOnGutterClick) != 0)
                    Selection.SetSelection(new Point(0, p.Y), p.Y + 1 < Lines.Count ? new Point(0, p.Y + 1) : new Point(Lines[p.Y].Length, p.Y));
            }
            else if (e.ClickCount == 2 && (SelectionOptions & SelectionOptions.WordSelect) != 0)
            {
                SetPosition(p, false);
                Selection.SelectWord();
            }
            else
            {
                SetPosition(p, (Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                CaptureMouse();
            }

            desiredColumn = -1;
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            {
                SetPosition(ScreenToText(e.GetPosition(this)), true);
                return;
            }

            // Resting the mouse over the text asks the parser for quick info there.
            var point = e.GetPosition(this);
            if (point != hoverPoint)
            {
                hoverPoint = point;
                hoverTimer.Stop();
                if (Lexer is ISyntaxParser && !View.IsInGutter(TranslatePoint(point, View)))
                    hoverTimer.Start();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            hoverTimer.Stop();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            View.InvalidateVisual();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            View.InvalidateVisual();
        }

        private void AddMenuItem(string header, string gesture, Action action, Func<bool> enabled)
        {
            var item = new MenuItem { Header = header, InputGestureText = gesture, Tag = enabled };
            item.Click += (s, e) => action();
            defaultMenu.Items.Add(item);
        }

        /// <summary>Handles a navigation or editing key; gives true when it was used.</summary>
        private bool ProcessKey(Key key, bool shift, bool control)
        {
            Point p = Position;
            var lines = Lines;
            if (control)
            {
                switch (key)
                {
                    case Key.Z: Source.Undo(); AfterUndo(); return true;
                    case Key.Y: Source.Redo(); AfterUndo(); return true;
                    case Key.C: case Key.Insert: Copy(); return true;
                    case Key.X: Cut(); return true;
                    case Key.V: Paste(); return true;
                    case Key.A: Selection.SelectAll(); return true;
                    case Key.F: Search(); return true;
                    case Key.H: Replace(); return true;
                    case Key.G:
                        int line = p.Y;
                        if (GotoLineDialog.Execute(this, lines.Count, ref line))
                            MoveToLine(line);
                        return true;
                    case Key.Home: SetPosition(Point.Empty, shift); return true;
                    case Key.End: SetPosition(new Point(lines[lines.Count - 1].Length, lines.Count - 1), shift); return true;
                    case Key.Space: StartCompletion(CodeCompletionType.ListMembers); return true;
                    case Key.Left: SetPosition(WordStart(p), shift); return true;
                    case Key.Right: SetPosition(WordEnd(p), shift); return true;
                }

                return false;
            }

            switch (key)
            {
                case Key.Left:
                    if (p.X > 0)
                        SetPosition(new Point(p.X - 1, p.Y), shift);
                    else if (p.Y > 0 && (NavigateOptions & NavigateOptions.BeyondEol) != 0)
                        SetPosition(new Point(lines[View.PrevVisibleLine(p.Y)].Length, View.PrevVisibleLine(p.Y)), shift);
                    desiredColumn = -1;
                    return true;
                case Key.Right:
                    if (p.X < lines[p.Y].Length)
                        SetPosition(new Point(p.X + 1, p.Y), shift);
                    else if (p.Y + 1 < lines.Count && (NavigateOptions & NavigateOptions.BeyondEol) != 0)
                        SetPosition(new Point(0, View.NextVisibleLine(p.Y)), shift);
                    desiredColumn = -1;
                    return true;
                case Key.Up:
                case Key.Down:
                case Key.PageUp:
                case Key.PageDown:
                    if (desiredColumn < 0 || (NavigateOptions & NavigateOptions.KeepCaretColumn) == 0)
                        desiredColumn = View.DisplayColumn(lines[p.Y], p.X);
                    int steps = key == Key.PageUp || key == Key.PageDown ? Math.Max(1, View.VisibleRows - 1) : 1;
                    int y = p.Y;
                    for (int i = 0; i < steps; i++)
                        y = key == Key.Up || key == Key.PageUp ? View.PrevVisibleLine(y) : View.NextVisibleLine(y);
                    int column = desiredColumn;
                    SetPosition(new Point(View.TextColumn(lines[y], desiredColumn), y), shift);
                    desiredColumn = column;
                    return true;
                case Key.Home:
                    int firstNonBlank = lines[p.Y].Length - lines[p.Y].TrimStart().Length;
                    SetPosition(new Point((NavigateOptions & NavigateOptions.SmartHome) != 0 && p.X != firstNonBlank ? firstNonBlank : 0, p.Y), shift);
                    desiredColumn = -1;
                    return true;
                case Key.End:
                    SetPosition(new Point(lines[p.Y].Length, p.Y), shift);
                    desiredColumn = -1;
                    return true;
                case Key.Insert:
                    Overwrite = !Overwrite;
                    return true;
                case Key.Escape:
                    CloseCompletion();
                    return false;
            }

            if (ReadOnly)
                return false;
            switch (key)
            {
                case Key.Back:
                    Selection.DeleteLeft();
                    if (completionBox != null && completionBox.IsVisible && completionArgs != null)
                    {
                        if (Position.Y != completionArgs.StartPosition.Y || Position.X < completionArgs.StartPosition.X)
                            completionBox.Close(false);
                        else
                            completionBox.SelectItem(Source.GetText(completionArgs.StartPosition, Position), Lexer?.CaseSensitive ?? false);
                    }

                    return true;
                case Key.Delete:
                    Selection.DeleteRight();
                    return true;
                case Key.Enter:
                    CloseCompletion();
                    string indent = GetIndent(p);
                    Selection.InsertText("\r\n" + indent);
                    return true;
                case Key.Tab:
                    if (shift)
                        return true;
                    Selection.InsertText(Lines.UseSpaces ? new string(' ', Lines.TabSize - p.X % Math.Max(1, Lines.TabSize)) : "\t");
                    return true;
            }

            return false;
        }

        /// <summary>The indentation a new line after <paramref name="p"/> takes: the parser's smart indent, else the current line's.</summary>
        private string GetIndent(Point p)
        {
            string line = Lines[p.Y];
            string indent = Lexer is ISyntaxParser parser && (parser.Options & SyntaxOptions.SmartIndent) != 0
                ? parser.GetSmartIndentString(p.Y + 1, true, Lines.UseSpaces, Lines.TabSize) ?? string.Empty
                : line.Substring(0, line.Length - line.TrimStart().Length);
            // A break inside the leading whitespace keeps only the part before the caret.
            return indent.Length > p.X && line.Substring(0, p.X).Trim().Length == 0 ? indent.Substring(0, p.X) : indent;
        }

        private void AfterUndo()
        {
            Selection.Follow();
            Selection.OnSelectionChanged();
            MakeVisible(Position);
        }

        private Point WordStart(Point p)
        {
            string line = Lines[p.Y];
            int x = p.X;
            if (x == 0)
                return p.Y > 0 ? new Point(Lines[p.Y - 1].Length, p.Y - 1) : p;
            while (x > 0 && char.IsWhiteSpace(line[x - 1]))
                x--;
            while (x > 0 && Selection.IsWordChar(line[x - 1]))
                x--;
            return new Point(x == p.X ? x - 1 : x, p.Y);
        }

        private Point WordEnd(Point p)
        {
            string line = Lines[p.Y];
            int x = p.X;
            if (x >= line.Length)
                return p.Y + 1 < Lines.Count ? new Point(0, p.Y + 1) : p;
            while (x < line.Length && Selection.IsWordChar(line[x]))
                x++;
            while (x < line.Length && char.IsWhiteSpace(line[x]))
                x++;
            return new Point(x == p.X ? x + 1 : x, p.Y);
        }

        private void StartCompletion(CodeCompletionType type)
        {
            var args = new CodeCompletionArgs();
            args.Init(type, Position);
            args.Notify = true;
            ExecuteCodeCompletion(args);
        }

        private void AfterChar(char ch)
        {
            if (completionBox != null && completionBox.IsVisible && completionArgs != null)
            {
                if (Selection.IsWordChar(ch))
                {
                    completionBox.SelectItem(Source.GetText(completionArgs.StartPosition, Position), Lexer?.CaseSensitive ?? false);
                    return;
                }

                completionBox.Close(false);
            }

            if (completionHint != null && completionHint.IsVisible && (ch == ')' || ch == ';'))
                completionHint.Close(false);
            if (!(Lexer is ISyntaxParser parser) || (parser.Options & SyntaxOptions.CodeCompletion) == 0)
                return;
            Point p = Position;
            var data = Source.GetColorData(p.Y);
            byte style = data != null && p.X - 1 >= 0 && p.X - 1 < data.Length ? data[p.X - 1].Data : (byte)0;
            int interval = EditConsts.DefaultCompletionInterval;
            if (!parser.IsCodeCompletionChar(ch, style, ref interval))
                return;
            var args = new CodeCompletionArgs();
            args.Init(CodeCompletionType.None, p);
            args.KeyChar = ch;
            args.Interval = interval;
            args.Notify = true;
            args.CompletionType = parser.GetCompletionType(ch);
            if (args.CompletionType == CodeCompletionType.None)
                return;
            pendingCompletion = args;
            completionTimer.Stop();
            if (interval <= 0)
            {
                pendingCompletion = null;
                ExecuteCodeCompletion(args);
                return;
            }

            completionTimer.Interval = TimeSpan.FromMilliseconds(interval);
            completionTimer.Start();
        }

        private void CompletionTimer_Tick(object sender, EventArgs e)
        {
            completionTimer.Stop();
            var args = pendingCompletion;
            pendingCompletion = null;
            if (args != null && Position == args.StartPosition)
                ExecuteCodeCompletion(args);
        }

        private void HoverTimer_Tick(object sender, EventArgs e)
        {
            hoverTimer.Stop();
            if (!(Lexer is ISyntaxParser) || (completionBox != null && completionBox.IsVisible) || !IsMouseOver)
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
                View.InvalidateVisual();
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
                BlockDeleting(new System.Drawing.Rectangle(0, first, 0, e.End.Y - e.Start.Y));
            }

            if (deltaY != 0)
                PositionChanged(e.Reason, 0, deltaY);
            View.LineChanged(e.Start.Y, e.End.Y, deltaY);
        }

        private void Source_StateChanged(object sender, NotifyEventArgs e)
        {
            if ((e.State & NotifyState.TextChanged) != 0)
            {
                if (Lexer is ISyntaxParser)
                    ScheduleReparse();
                View.Refresh();
            }

            if (lastModified != Source.Modified)
            {
                lastModified = Source.Modified;
                OnModifiedChanged(EventArgs.Empty);
            }

            OnSourceStateChanged(e);
        }

        private static bool IsWholeWord(string line, int x, int length, SearchOptions options)
        {
            if ((options & SearchOptions.WholeWordsOnly) == 0)
                return true;
            bool before = x == 0 || !Selection.IsWordChar(line[x - 1]);
            bool after = x + length >= line.Length || !Selection.IsWordChar(line[x + length]);
            return before && after;
        }
    }
}
