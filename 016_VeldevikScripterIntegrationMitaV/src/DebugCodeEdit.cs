/*
 * Presents a script debugger inside a syntax editor control. Breakpoints, the current execution
 * point and selected stack frames are shown as line styles, and the debugger's breakpoint list is
 * kept in step with text edits. User actions from F9, a gutter click or the context menu go
 * through ToggleBreakpoint to the debugger's breakpoint collection and to the line styles. The
 * host shows debugger state by calling ExecutionStopped, SwitchStackFrame, BreakpointStateChanged
 * and UpdateBreakpoints. The lexer is chosen by file extension and rebuilt when FileName changes.
 * While the debugger is at a break, quick-info requests become asynchronous expression evaluations
 * whose result appears as a one-item completion list.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Drawing;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using MitaVo;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Implements Veldevik Advanced Scripting extended debugging functionality.
    /// </summary>
    [DesignerCategory("Code")]
    public class DebugCodeEdit : Veldevik.Editor.SyntaxEdit
    {
        /// <summary>
        /// A constant used internally.
        /// </summary>
        public const int TraceBookmark = 11;

        /// <summary>
        /// A constant used internally.
        /// </summary>
        public const int StackBookmark = 12;

        /// <summary>
        /// A constant used internally.
        /// </summary>
        public const int DisabledBookmark = 14;

        /// <summary>
        /// A constant used internally.
        /// </summary>
        public const int TraceStyle = 0;

        /// <summary>
        /// A constant used internally.
        /// </summary>
        public const int BreakpointStyle = 1;

        /// <summary>
        /// A constant used internally.
        /// </summary>
        public const int StackStyle = 2;

        /// <summary>
        /// A constant used internally.
        /// </summary>
        public const int BreakpointDisabledStyle = 3;

        /// <summary>
        /// Holds the same five action flags that the constructor assigns to AllowedActions and that
        /// DefaultMenu_Opened checks.
        /// </summary>
        private const AllowedActions DefaultActions =
            AllowedActions.BreakpointToggle
            | AllowedActions.SetNextStatement
            | AllowedActions.GotoDefinition
            | AllowedActions.FindAllReferences
            | AllowedActions.FindAllImplementations;
        /// <summary>
        /// Backing field for Debugger. It is null until a debugger is assigned, and each
        /// debugger-dependent method checks for that null.
        /// </summary>
        private IScriptDebuggerBase debugger = default!;

        // quick info
        private bool isQuickInfo;

        // menu items
        private ToolStripMenuItem miToggleBreakpoint = default!;
        /// <summary>
        /// These menu items exist only after InitDefaultMenu has run, which is why UpdateMenu,
        /// DefaultMenu_Opened and LoadFromResource test each one for null.
        /// </summary>
        private ToolStripMenuItem miSetNextStatement = default!;
        private ToolStripMenuItem miGotoDefinition = default!;
        private ToolStripMenuItem miFindReferences = default!;
        private ToolStripMenuItem miFindImplementations = default!;

        /// <summary>
        /// Parsers starts empty, so UpdateParser creates no custom lexer until the host registers a
        /// type. Keys must be lower-case extensions with the leading dot, such as ".cs", because
        /// that is the form UpdateParser looks up.
        /// </summary>
        static DebugCodeEdit()
        {
            Parsers = new System.Collections.Generic.Dictionary<
                string,
                System.Type>();
        }

        /// <summary>
        /// The symbol whose evaluation is pending or was last requested. OnNeedCompletion skips a
        /// request for the same text, and Evaluate clears it after a failure or after showing the
        /// value, so the same symbol can be evaluated again.
        /// </summary>
        private string quickInfoExpression = string.Empty;

        /// <summary>
        /// Initializes the <see cref="DebugCodeEdit"/>.
        /// </summary>
        public DebugCodeEdit()
        {
            Transparent = true;

            Scrolling.Options |= Editor.ScrollingOptions.PixelBasedScrollLimit;
            Outlining.AllowOutlining = true;

            // Every action is allowed by default. DefaultMenu_Opened reads this property each time
            // the menu opens, so changing it later takes effect on the next opening.
            AllowedActions =
                AllowedActions.BreakpointToggle
                | AllowedActions.SetNextStatement
                | AllowedActions.GotoDefinition
                | AllowedActions.FindAllReferences
                | AllowedActions.FindAllImplementations;
            // A gutter click calls ToggleBreakpoint(false): an existing breakpoint on the caret
            // line is still removed, but one found on the statement's start line is left alone.
            Gutter.Click += Gutter_Click;
            // ClickableMarker lets clicks on gutter markers reach the Click handler above.
            Gutter.Options |= Editor.GutterOptions.ClickableMarker;
            // Line numbers start hidden; UpdateParser later shows or hides them depending on the
            // parser. The four styles below are added in the same order as TraceStyle through
            // BreakpointDisabledStyle (0 to 3), and the rest of the class passes those constants
            // as style indexes.
            Gutter.Options &= ~Editor.GutterOptions.Lines;

            // Line styles

            // trace
            LineStyles.Add(new Editor.EditLineStyle(this)
            {
                Name = "trace", // NON-LOCALIZABLE
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(255, 241, 129),
                ImageIndex = StackBookmark,
            });

            // breakpoint
            LineStyles.Add(new Editor.EditLineStyle(this)
            {
                Name = "breakpoint", // NON-LOCALIZABLE
                BackColor = Color.White,
                ForeColor = Color.FromArgb(171, 97, 107),
                ImageIndex = TraceBookmark,
            });

            // stack
            LineStyles.Add(new Editor.EditLineStyle(this)
            {
                Name = "stack", // NON-LOCALIZABLE
                BackColor = Color.Black,
                ForeColor = Color.LightGreen,
                ImageIndex = StackBookmark,
            });

            // disabled breakpoint
            LineStyles.Add(new Editor.EditLineStyle(this)
            {
                Name = "breakpointdisabled", // NON-LOCALIZABLE
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(222, 192, 197),
                PenColor = Color.FromArgb(171, 97, 107),
                ImageIndex = DisabledBookmark,
            });
        }

        /// <summary>
        /// Occurs when some breakpoint state changed.
        /// </summary>
        public event EventHandler? BreakpointToggle;

        /// <summary>
        /// Occurs when user changes the execution pointer to the new location.
        /// </summary>
        public event EventHandler? SetNextStatement;

        /// <summary>
        /// Occurs when user invoke Go to definition action.
        /// </summary>
        public event EventHandler? GotoDefinition;

        /// <summary>
        /// Occurs when user invoke Find All References action.
        /// </summary>
        public event EventHandler? FindAllReferences;

        /// <summary>
        /// Occurs when user invoke Find All Implementations of an interface or abstract method action.
        /// </summary>
        public event EventHandler? FindAllImplementations;

        /// <summary>
        /// Occurs when user click 'Add To Watch' button in data tip.
        /// </summary>
        public event EventHandler<AddToWatchClickEventArgs>? AddToWatchClick;

        /// <summary>
        /// The static dictionary of parsers. Used to create a parser for extension in a <see cref="FileName"/> property.
        /// </summary>
        public static System.Collections.Generic.IDictionary<string, System.Type> Parsers
        {
            // Only the static constructor assigns the dictionary; hosts add entries to it instead
            // of replacing it.
            get;
            private set;
        }

        /// <summary>
        /// Function used to create a parser for extension in a <see cref="FileName"/> property.
        /// </summary>
        public static CreateParserFunc? CreateParserFunc
        {
            // When set, UpdateParser calls this with the registered type instead of using
            // Activator.CreateInstance, so the host can construct lexers that need arguments.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a control's foreground color.
        /// </summary>
        public override Veldevik.Drawing.Color ForegroundColor
        {
            get => base.ForegroundColor;
            set => base.ForegroundColor = value;
        }

        /// <summary>
        /// Gets or sets a control's foreground color.
        /// </summary>
        public override Color ForeColor
        {
            get => base.ForeColor;
            set => base.ForeColor = value;
        }

        /// <summary>
        /// Gets or sets the name of the file where this source came from.
        /// </summary>
        public string FileName
        {
            // Returns an empty string when there is no source, because the name is stored on the
            // source.
            get
            {
                if (Source is null)
                    return string.Empty;
                return Source.FileName;
            }

            set
            {
                // Assigning the current name returns early, so the lexer is not rebuilt
                // needlessly.
                if (FileName == value)
                    return;
                // Without a source, the assigned name is dropped: there is nowhere to store it and
                // no parser is created.
                if (Source is not null)
                {
                    Source.FileName = value;
                    UpdateParser();
                }
            }
        }

        /// <inheritdoc/>
        public override Editor.TextSource.ITextSource? Source
        {
            get => base.Source;

            set
            {
                var oldSource = base.Source;
                // ReleaseParser runs only when the source being replaced is InnerTextSource and
                // the new value is a different object.
                if (oldSource == InnerTextSource && oldSource != value)
                    ReleaseParser();
                base.Source = value;
                // A parser is built only when no lexer is attached, so a lexer that survived the
                // swap is kept.
                if (Lexer is null && (value is not null))
                    UpdateParser();
            }
        }

        /// <summary>
        /// Gets or sets a enable of disable the data tips.
        /// </summary>
        [DefaultValue(true)]
        public bool DataTipsEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets the debugger that the editor should connected to.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                // Assigning the same debugger again does not call OnDebuggerChanged.
                if (debugger == value)
                    return;
                var old = debugger;
                debugger = value!;
                OnDebuggerChanged(old, debugger);
            }
        }

        /// <summary>
        /// Gets or sets the collection of allowed actions.
        /// </summary>
        public AllowedActions AllowedActions { get; set; }

        /// <summary>
        /// Called when the execution of script has been paused (e.g. in debugging mode).
        /// </summary>
        /// <param name="executionPos">Position in script. See <see cref="ExecutionPosition"/> class for details.</param>
        public virtual void ExecutionStopped(ExecutionPosition? executionPos)
        {
            // ExecutionPosition lines are 1-based; a negative StartLine means there is no location
            // to show.
            if (executionPos == null || executionPos.StartLine < 0)
                return;
            // A position on a single line with both columns at 0 marks the whole line. For
            // example, StartLine 5 styles editor row 4.
            if ((executionPos.StartLine == executionPos.EndLine) && (executionPos.StartColumn == 0)
                && (executionPos.EndColumn == 0))
                Source.LineStyles.SetLineStyle(executionPos.StartLine - 1, BreakpointStyle, TraceStyle);
            else
            {
                var sourceRange = new Veldevik.Common.Range(executionPos.StartColumn - 1, executionPos.StartLine - 1,
                    executionPos.EndColumn, executionPos.EndLine - 1);
                // The trace style goes over the breakpoint style, which the line keeps, so the
                // trace highlight shows on a line that also holds a breakpoint.
                Source.LineStyles.SetLineStyle(sourceRange, BreakpointStyle, TraceStyle);
            }

            // Scrolls to executionPos.Line rather than StartLine and centres it; Math.Max keeps a
            // Line of 0 at row 0.
            MakeVisible(new Point(0, Math.Max(0, executionPos.Line - 1)), true);
        }

        /// <inheritdoc/>
        public override void MakeVisible(Point position, bool centerLine)
        {
            base.MakeVisible(position, centerLine);
        }

        /// <summary>
        /// Called when the user selected a stack frame.
        /// </summary>
        /// <param name="stackFrame">Stack frame.</param>
        /// <param name="executionPos">Position in script. See <see cref="ExecutionPosition"/> class for details.</param>
        public virtual void SwitchStackFrame(StackFrame? stackFrame, ExecutionPosition? executionPos)
        {
            // Lines are 1-based; a missing frame or a frame with no line maps to -1 and nothing is
            // marked.
            if (executionPos == null)
                return;
            var line = stackFrame != null ? (stackFrame.Line.HasValue ? stackFrame.Line.Value : -1) : -1;
            if (line <= 0)
                return;
            // This checks whether the frame sits on the execution start line in the same file. The
            // file names are compared case-sensitively.
            if ((string.Compare(executionPos.File, stackFrame?.File ?? string.Empty) == 0)
                && (line == executionPos.StartLine))
            {
                // The frame with Index 0 gets no stack style here, so only deeper frames on that
                // line get the stack highlight. The caret moves without selecting.
                if (stackFrame?.Index > 0)
                    Source.LineStyles.SetLineStyle(line - 1, StackStyle, StackStyle);
                Position = new Point(0, line - 1);
                MakeVisible(Position);
            }
            else
            {
                // A frame anywhere else gets the stack style, its whole line is selected, and the
                // line is centred in the view.
                Source.LineStyles.SetLineStyle(line - 1, StackStyle, StackStyle);
                Position = new Point(0, line - 1);
                Selection.SelectLine();
                MakeVisible(new Point(0, line - 1), true);
            }
        }

        /// <summary>
        /// Called when the user leaves particular stack frame.
        /// </summary>
        /// <param name="stackFrame">Stack frame.</param>
        public virtual void ClearStackFrame(StackFrame? stackFrame)
        {
            // Works out the line the same way as SwitchStackFrame, so it undoes exactly the style
            // and selection that method set.
            var line = stackFrame != null ? (stackFrame.Line.HasValue ? stackFrame.Line.Value : -1) : -1;
            if (line <= 0)
                return;
            Source.LineStyles.RemoveLineStyle(line - 1, StackStyle);
            Selection.Clear();
        }

        /// <summary>
        /// Clears all the debugging-related visual styles.
        /// </summary>
        /// <param name="executionPos">Position in script. See <see cref="ExecutionPosition"/> class for details.</param>
        public virtual void ClearDebugStyles(ExecutionPosition? executionPos)
        {
            // Does nothing without a debugger or while the control is being disposed.
            if (debugger == null || DisposingOrDisposed)
                return;

            if (executionPos == null || executionPos.StartLine < 0)
                return;

            // Removes the trace style at the execution start row only. Source is null-checked here
            // because it can be reached during teardown.
            Source?.LineStyles.RemoveLineStyle(executionPos.StartLine - 1, TraceStyle);
        }

        /// <summary>
        /// Called when a breakpoint state has been changed.
        /// </summary>
        /// <param name="breakpoint">Breakpoint.</param>
        public virtual void BreakpointStateChanged(Veldevik.Scripter.Debugger.Breakpoint breakpoint)
        {
            // Both breakpoint styles are removed first so the line ends up with exactly one,
            // picked by Enabled. The style always covers the whole line, even when
            // UpdateBreakpoints had applied it to a statement range.
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);
            Source.LineStyles.SetLineStyle(
                breakpoint.LineNumber - 1,
                breakpoint.Enabled ? BreakpointStyle : BreakpointDisabledStyle);
        }

        /// <summary>
        /// Called when a breakpoint has been deleted.
        /// </summary>
        /// <param name="breakpoint">Breakpoint.</param>
        public virtual void BreakpointDeleted(Veldevik.Scripter.Debugger.Breakpoint breakpoint)
        {
            // While the breakpoint collection is inside BeginUpdate/EndUpdate, deletions are
            // ignored. BreakpointsChanged moves a breakpoint by removing and re-adding it in such
            // a batch, and its styling is left to whatever runs afterwards.
            if ((Debugger != null) && (Debugger.Breakpoints.UpdateCount > 0))
                return;
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);
        }

        /// <summary>
        /// Updates all breakpoints in the current debugger session. Reloads breakpoints from debugger.
        /// </summary>
        public void UpdateBreakpoints()
        {
            // The matching styles are copied with ToList before removal because removing them
            // changes the collection being enumerated.
            foreach (var line in Source.LineStyles
                .Where(x => x.Index == BreakpointStyle || x.Index == BreakpointDisabledStyle).ToList())
            {
                Source.LineStyles.RemoveLineStyle(line.Line, line.Index);
            }

            // Without a debugger, the styles are only cleared.
            if (Debugger == null)
                return;
            // Selects this file's breakpoints with a case-sensitive comparison, unlike
            // BreakpointsChanged and BreakpointsDeleted, which ignore case.
            foreach (var breakpoint in Debugger.Breakpoints.Breakpoints.Where(
                x => string.Compare(FileName, x.FilePath) == 0).ToList())
            {
                Veldevik.Common.IRange? range = null;
                // With ActiveStatements support, the parser supplies the statement range at the
                // start of the breakpoint's row, so the highlight can cover a statement instead of
                // a line.
                if (Debugger != null && (Debugger.Capabilities & Veldevik.Scripter.Debugger.DebuggerCapabilities.ActiveStatements) != 0)
                {
                    range = (Lexer as ISyntaxParser)?.GetActiveStatementAt(
                        new Point(0, breakpoint.LineNumber - 1));
                }

                int lineStyle = breakpoint.Enabled ? BreakpointStyle : BreakpointDisabledStyle;
                // A non-empty statement range is styled as a range; otherwise, or when no range
                // was found, the whole line is styled.
                if ((range != null) && !range.IsEmpty)
                {
                    Source.LineStyles.SetLineStyle(
                        range,
                        -1,
                        lineStyle);
                }
                else
                    Source.LineStyles.SetLineStyle(breakpoint.LineNumber - 1, lineStyle);
            }
        }

        /// <summary>
        /// Localizes the control.
        /// </summary>
        public void Localize()
        {
            // Re-applies the menu captions from StringConsts, for example after the UI culture
            // changes.
            LoadFromResource();
        }

        /// <inheritdoc/>
        public override void JumpToDeclaration()
        {
            // A subscribed GotoDefinition handler replaces the built-in navigation completely; the
            // base method runs only when nobody listens.
            if (GotoDefinition is not null)
            {
                GotoDefinition.Invoke(this, EventArgs.Empty);
                return;
            }

            base.JumpToDeclaration();
        }

        /// <inheritdoc/>
        public override void ApplyTheme(Editor.IVisualTheme theme)
        {
            base.ApplyTheme(theme);
        }

        /// <summary>
        /// Loads text from file.
        /// </summary>
        // If syntax editor, parse the file too
        public void LoadFile(string fileName)
        {
            // FileName is set first so the lexer for the extension exists before the text is
            // loaded and parsed.
            FileName = fileName;
            Source.Lines.LoadFile(fileName);
            var fileParser = Lexer as ISyntaxParser;
            // Only lexers that are syntax parsers get an initial parse; they are given the freshly
            // loaded lines and their current syntax tree.
            fileParser?.Prepare(
                fileName,
                Lines,
                fileParser.SyntaxTree,
                false,
                PrepareReason.Initial);
        }

        /// <summary>
        /// Called when breakpoints positions changes.
        /// </summary>
        /// <param name="deltaY">Vertical position changes.</param>
        protected virtual void BreakpointsChanged(int deltaY)
        {
            // Called from PositionChanged when lines are inserted or removed; deltaY is the change
            // in line count.
            if (Debugger is null)
                return;

            // Takes this file's breakpoints, comparing paths case-insensitively. The array fixes
            // the set before the loop below changes the collection.
            var breakpoints = Debugger.Breakpoints.Breakpoints.Where(breakpoint =>
            {
                return (string.Compare(breakpoint.FilePath, FileName, true) == 0);
            }).ToArray();

            if (!breakpoints.Any())
                return;

            // The first pass only checks whether any breakpoint would move, so the update batch is
            // opened only when something changes.
            bool invalidate = false;
            foreach (var p in breakpoints)
            {
                var pos = GetBreakpointPosition(p);
                // UpdatePos adjusts pos for the edit at the caret and returns true when pos
                // changed; pos is passed by reference and receives the shifted value.
                if (Veldevik.Common.Range.UpdatePos(Position.X, Position.Y, 0, deltaY, ref pos,
                    false))
                {
                    invalidate = true;
                    break;
                }
            }

            if (!invalidate)
                return;

            // The batch raises UpdateCount, which makes BreakpointDeleted skip its style clearing.
            // EndUpdate sits in finally so the batch always closes, even if a removal throws.
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (var p in breakpoints)
                {
                    var pos = GetBreakpointPosition(p);
                    if (Veldevik.Common.Range.UpdatePos(Position.X, Position.Y, 0, deltaY, ref pos,
                        false))
                    {
                        Debugger.Breakpoints.RemoveBreakpoint(p);
                        Debugger.Breakpoints.AddBreakpoint(p.FilePath, pos.Y + 1);
                    }
                }
            }
            finally
            {
                Debugger.Breakpoints.EndUpdate();
            }
        }

        /// <summary>
        /// Called when breakpoints rects has been deleted.
        /// </summary>
        /// <param name="rect">Rectangle to be deleted.</param>
        protected virtual void BreakpointsDeleted(Rectangle rect)
        {
            // Called from BlockDeleting before the text goes away, while the breakpoint lines
            // still refer to the deleted rows.
            if (Debugger == null)
                return;

            var breakpoints = Debugger.Breakpoints.Breakpoints.Where(breakpoint =>
            {
                return ((breakpoint.LineNumber - 1 >= rect.Top) && (breakpoint.LineNumber - 1 < rect.Bottom)
                && (string.Compare(breakpoint.FilePath, FileName, true) == 0));
            }).ToArray();

            if (!breakpoints.Any())
                return;

            // The removals run as one batch so BreakpointDeleted ignores each of them; the
            // try/finally makes sure EndUpdate always runs.
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (var p in breakpoints)
                {
                    Debugger.Breakpoints.RemoveBreakpoint(p);
                }
            }
            finally
            {
                Debugger.Breakpoints.EndUpdate();
            }
        }

        /// <inheritdoc/>
        protected override void PositionChanged(Editor.TextSource.UpdateReason reason, int deltaX, int deltaY)
        {
            // Only vertical shifts can move breakpoints, and they are adjusted before the base
            // class processes the change.
            if (deltaY != 0)
                BreakpointsChanged(deltaY);
            base.PositionChanged(reason, deltaX, deltaY);
        }

        /// <inheritdoc/>
        protected override void BlockDeleting(Rectangle rect)
        {
            // Breakpoints inside the block are removed before the base class deletes its text.
            BreakpointsDeleted(rect);
            base.BlockDeleting(rect);
        }

        /// <summary>
        /// Called when <see cref="Debugger"/> property changed.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldVal, IScriptDebuggerBase? newVal)
        {
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // F9 is handled after the base processing. It removes any breakpoint on the resolved
            // statement line and always raises BreakpointToggle.
            if (e.KeyCode == Keys.F9)
                DoToggleBreakpoint(this, new EventArgs());
        }

        /// <inheritdoc/>
        protected override void InitDefaultMenu()
        {
            base.InitDefaultMenu();

            // Captions given here are placeholders: LoadFromResource at the end replaces all five
            // with StringConsts texts.
            miToggleBreakpoint = new global::MitaVo.ToolStripMenuItem(
                "Toggle Breakpoint",
                null,
                new EventHandler(DoToggleBreakpoint));
            miSetNextStatement = new global::MitaVo.ToolStripMenuItem(
                "Set Next Statement",
                null,
                new EventHandler(DoSetNextStatement));
            miGotoDefinition = new global::MitaVo.ToolStripMenuItem(
                Veldevik.Common.StringConsts.GotoDefinition,
                null,
                new EventHandler(DoGotoDefinition));
            miFindReferences = new global::MitaVo.ToolStripMenuItem(
                "Find References",
                null,
                new EventHandler(DoFindReferences));
            miFindImplementations = new global::MitaVo.ToolStripMenuItem(
                "Go To Implementation",
                null,
                new EventHandler(DoFindImplementations));
            // Fixed names let other code find these items in the menu, independent of their
            // translated captions.
            miGotoDefinition.Name = "cmiGotoDefinition"; // NON-LOCALIZABLE
            miFindReferences.Name = "cmiFindReferences"; // NON-LOCALIZABLE
            miFindImplementations.Name = "cmiFindImplementations"; // NON-LOCALIZABLE
            miToggleBreakpoint.ShortcutKeys = global::MitaVo.Keys.F9;
            miGotoDefinition.ShortcutKeys = global::MitaVo.Keys.F12;
            miFindReferences.ShortcutKeys = global::MitaVo.Keys.Shift | global::MitaVo.Keys.F12;
            miFindImplementations.ShortcutKeys = global::MitaVo.Keys.Shift | global::MitaVo.Keys.Control | global::MitaVo.Keys.F12;

            // The "-" item adds a separator between the base items and the debugger items.
            DefaultMenu.Items.Add("-");
            DefaultMenu.Items.Add(miToggleBreakpoint);
            DefaultMenu.Items.Add(miSetNextStatement);
            DefaultMenu.Items.Add(miGotoDefinition);
            DefaultMenu.Items.Add(miFindReferences);
            DefaultMenu.Items.Add(miFindImplementations);
            // Visibility is recalculated from AllowedActions on every opening instead of once
            // here.
            DefaultMenu.Opening += DefaultMenu_Opened;
            LoadFromResource();
        }

        /// <summary>
        /// Called when <see cref="FileName"/> is changed, so the parser must be changed too.
        /// </summary>
        protected virtual void ReleaseParser()
        {
            // The lexer is detached before it is disposed, so the editor never holds a disposed
            // lexer.
            var oldLexer = Lexer as IDisposable;

            Lexer = null;

            if (oldLexer is not null)
                oldLexer.Dispose();
        }

        /// <summary>
        /// Updates a parser for extension in a <see cref="FileName"/> property.
        /// </summary>
        protected virtual void UpdateParser()
        {
            // Always releases the old lexer first; an unknown extension therefore leaves the
            // editor with no lexer.
            ReleaseParser();
            // The extension is lower-cased so lookup ignores case; "Main.CS" looks up ".cs".
            var ext = Path.GetExtension(FileName).ToLower();
            // XML and RESX files always get XmlParser, even if Parsers has an entry for those
            // extensions.
            if ((ext == ".xml") || (ext == ".resx")) // NON-NON-LOCALIZABLE
            {
                Lexer = new XmlParser();
            }
            else
            {
                System.Type parserType = null!;
                if (Parsers != null)
                {
                    // TryGetValue leaves parserType null for an unregistered extension, which
                    // skips lexer creation.
                    _ = Parsers.TryGetValue(ext, out parserType!);
                    if (parserType is not null)
                    {
                        if (CreateParserFunc is not null)
                            Lexer = CreateParserFunc(parserType);
                        else
                            Lexer = Activator.CreateInstance(parserType) as ILexer;
                    }
                }
            }

            // Syntax parsers are given the file name, so they can resolve the file they are
            // parsing.
            if (Lexer is ISyntaxParser csParser)
                csParser.FileName = FileName;

            if (Gutter == null)
                return;
            // Gutter line numbers are shown unless the lexer is a syntax parser that supports code
            // actions, in which case they are hidden.
            if ((!(Lexer is ISyntaxParser syntaxParser))
                || (!syntaxParser.SupportsCodeActions()))
            {
                Gutter.Options |= Editor.GutterOptions.Lines;
                return;
            }

            Gutter.Options &= ~Editor.GutterOptions.Lines;
        }

        /// <summary>
        /// Invokes a <see cref="SetNextStatement"/> event when 'Set Next Statement' menu item is clicked.
        /// </summary>
        protected void DoSetNextStatement(object? sender, EventArgs e)
        {
            // Only raises the event; the host carries out the actual move of the execution point.
            SetNextStatement?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invokes a <see cref="GotoDefinition"/> event when 'GotoDefinition' menu item is clicked.
        /// </summary>
        protected void DoGotoDefinition(object? sender, EventArgs e)
        {
            GotoDefinition?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invokes a <see cref="FindAllReferences"/> event when 'Find References' menu item is clicked.
        /// </summary>
        protected void DoFindReferences(object? sender, EventArgs e)
        {
            FindAllReferences?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invokes a <see cref="FindAllImplementations"/> event when 'Go To Implementation' menu item is clicked.
        /// </summary>
        protected void DoFindImplementations(object? sender, EventArgs e)
        {
            FindAllImplementations?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        protected override void UpdateMenu()
        {
            base.UpdateMenu();
            // Toggling needs a debugger, and Set Next Statement is enabled only when the debugger
            // is stopped at a break.
            if (miToggleBreakpoint != null)
                miToggleBreakpoint.Enabled = Debugger != null;
            if (miSetNextStatement != null)
                miSetNextStatement.Enabled = Debugger != null && Debugger.State == DebuggerState.Break;
        }

        /// <summary>
        /// Toggles breakpoint at current editor caret position
        /// </summary>
        protected void DoToggleBreakpoint(object? sender, EventArgs e)
        {
            // BreakpointToggle is raised even when ToggleBreakpoint returned early without a
            // debugger, so listeners must re-read the breakpoint state themselves.
            ToggleBreakpoint(true);
            BreakpointToggle?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Toggles breakpoint at current editor caret position.
        /// </summary>
        /// <param name="removeIfExists">Indicates if existing breakpoint should be deleted.</param>
        protected virtual void ToggleBreakpoint(bool removeIfExists)
        {
            if (Debugger == null)
                return;
            // The caret row is zero-based while breakpoint lines are 1-based.
            int line = Position.Y + 1;
            // The path comes from the source and is compared exactly, including case, with
            // breakpoint paths.
            var file = Source.FileName;

            Veldevik.Scripter.Debugger.Breakpoint? existingBreakpoint = Debugger.Breakpoints.Breakpoints.FirstOrDefault(
                x => x.FilePath == file && x.LineNumber == line);

            // A breakpoint on the caret line is removed whatever removeIfExists says, and both
            // possible styles are cleared with it.
            if (existingBreakpoint != null)
            {
                Debugger.Breakpoints.RemoveBreakpoint(existingBreakpoint);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointStyle);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointDisabledStyle);
                return;
            }

            Veldevik.Common.IRange? range = null;
            // With ActiveStatements support, the breakpoint is anchored to the statement that
            // contains the caret.
            if (debugger != null && (debugger.Capabilities & DebuggerCapabilities.ActiveStatements) != 0)
            {
                range = (Lexer as ISyntaxParser)?.GetActiveStatementAt(Position);
                if (range is not null)
                {
                    // An empty range means there is no statement at the caret, so no breakpoint is
                    // added.
                    if (range.IsEmpty)
                        return;

                    Point startPos = range.StartPoint;
                    var newLine = startPos.Y + 1;

                    if (line != newLine)
                    {
                        existingBreakpoint = Debugger.Breakpoints.Breakpoints.FirstOrDefault(
                            x => x.FilePath == file && x.LineNumber == newLine);

                        if (existingBreakpoint is not null)
                        {
                            // F9 and the menu pass true and remove the breakpoint found there; a
                            // gutter click passes false and leaves it. Both return without adding
                            // a breakpoint.
                            if(removeIfExists)
                            {
                                Debugger.Breakpoints.RemoveBreakpoint(existingBreakpoint);
                                Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointStyle);
                                Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointDisabledStyle);
                            }

                            return;
                        }

                        line = newLine;
                    }
                }
            }

            // The new breakpoint is styled over the statement range when one was found, otherwise
            // over the whole line.
            Debugger.Breakpoints.AddBreakpoint(file, line);
            if (range is not null)
                Source.LineStyles.SetLineStyle(range, -1, BreakpointStyle);
            else
                Source.LineStyles.SetLineStyle(line - 1, BreakpointStyle);
        }

        /// <inheritdoc/>
        protected override bool OnNeedCompletion(CodeCompletionArgs e)
        {
            // Only quick-info requests made while the debugger is stopped at a break are
            // intercepted; everything else goes to the base class.
            if (e.CompletionType == CodeCompletionType.QuickInfo && debugger is not null
                && debugger.State == DebuggerState.Break)
            {
                var quickInfo = e.Provider as IQuickInfo;
                // A symbol is used only when the provider says it can be evaluated; otherwise the
                // text stays empty.
                var text = (quickInfo != null && quickInfo.CanEvaluateSymbol) ? quickInfo.Symbol : string.Empty;

                // A request for the pending expression, an empty symbol, or a debugger that has
                // not started all fall through to disabling the completion timer.
                if (!string.IsNullOrEmpty(text) && quickInfoExpression != text && debugger.IsStarted)
                {
                    // Evaluate shows a value only when e.Notify was set for the request that
                    // started it.
                    isQuickInfo = e.Notify;
                    quickInfoExpression = text;
                    Evaluate(text);
                    e.Handled = true;
                }
                else
                    DisableCodeCompletionTimer();
                // Returns true in break mode even when nothing was evaluated, so the base quick
                // info never runs while stopped.
                return true;
            }

            return base.OnNeedCompletion(e);
        }

        private Point GetBreakpointPosition(Veldevik.Scripter.Debugger.Breakpoint breakpoint)
        {
            // Starts from the breakpoint's row at column 0.
            var pos = new Point(0, breakpoint.LineNumber - 1);
            if ((debugger != null) && (debugger.Capabilities & Veldevik.Scripter.Debugger.DebuggerCapabilities.ActiveStatements) != 0)
            {
                // With ActiveStatements support, the column comes from the start of the
                // breakpoint-style range on that row, so UpdatePos sees where the statement
                // begins.
                var range = Source.LineStyles.GetLineStyle(pos.Y, BreakpointStyle)?.Range;
                if (range is not null)
                {
                    if (range.StartPoint.Y == pos.Y)
                        pos.X = range.StartPoint.X;
                }
            }

            return pos;
        }

        /// <summary>
        /// Declared async void, so every failure is caught here and reported only by clearing
        /// quickInfoExpression.
        /// </summary>
        private async void Evaluate(string text)
        {
            ExpressionEvaluationResult? result;
            try
            {
                if (debugger is null)
                    return;
                // A result that is not a ValueEvaluationResult is treated like a failed
                // evaluation.
                var data = await debugger.ExpressionEvaluator.EvaluateExpressionAsync(
                    text,
                    default) as ValueEvaluationResult;

                if (data is null)
                {
                    if (quickInfoExpression == text)
                        quickInfoExpression = string.Empty;
                    return;
                }

                result = new ExpressionEvaluationResult
                {
                    Expression = text,
                    Result = new ExpressionEvaluationResultItem(),
                };

                result.Result.Expression = text;
                result.Result.Value = data.ValueString;
            }
            catch (Exception)
            {
                if (quickInfoExpression == text)
                    quickInfoExpression = string.Empty;
                return;
            }

            // The popup is shown through BaseObject.Invoke, which runs the display code on the
            // control's thread.
            if (isQuickInfo)
            {
                BaseObject.Invoke(new Action(() =>
                {
                    // The value is shown only if no newer hover has replaced the pending
                    // expression in the meantime.
                    if ((result.Result is not null) && (result.Expression == quickInfoExpression))
                    {
                        var exp = result.Result.Expression;
                        var s = result.Result.Value;

                        isQuickInfo = false;
                        IListMembers list = new ListMembers();
                        // Produces a single list item such as "count = 5".
                        list.AddListMember().Name = string.Format("{0} = {1}",
                            result.Expression, s); // NON-NON-LOCALIZABLE
                        quickInfoExpression = string.Empty;
                        var args = new CodeCompletionArgs() { Provider = list, NeedShow = true };
                        // Calls the base method directly so showing the value does not pass
                        // through this class's OnNeedCompletion and trigger another evaluation.
                        base.OnNeedCompletion(args);
                    }
                }));
            }
        }

        private void Gutter_Click(object? sender, EventArgs e)
        {
            // Passes false, so a click inside a statement whose start line already has a
            // breakpoint leaves that breakpoint in place.
            ToggleBreakpoint(false);
            BreakpointToggle?.Invoke(this, EventArgs.Empty);
        }

        private void DefaultMenu_Opened(object sender, EventArgs e)
        {
            // Each item is hidden, not disabled, when its flag is missing from AllowedActions.
            if (miSetNextStatement != null)
                miSetNextStatement.Visible = ((AllowedActions & AllowedActions.SetNextStatement) != 0);
            if (miFindImplementations != null)
                miFindImplementations.Visible = ((AllowedActions & AllowedActions.FindAllImplementations) != 0);
            if (miFindReferences != null)
                miFindReferences.Visible = ((AllowedActions & AllowedActions.FindAllReferences) != 0);
            if (miGotoDefinition != null)
                miGotoDefinition.Visible = ((AllowedActions & AllowedActions.GotoDefinition) != 0);
            if (miToggleBreakpoint != null)
                miToggleBreakpoint.Visible = ((AllowedActions & AllowedActions.BreakpointToggle) != 0);
        }

        private void DataTip_AddWatchRequested(object? sender, AddToWatchClickEventArgs e)
        {
            // Forwards the data tip's request with the same arguments, using this control as the
            // sender.
            AddToWatchClick?.Invoke(this, e);
        }

        private void LoadFromResource()
        {
            // Does nothing before InitDefaultMenu has created the menu; each item is still
            // null-checked on its own.
            if (DefaultMenu == null)
                return;
            if (miToggleBreakpoint is not null)
                miToggleBreakpoint.Text = Veldevik.Common.StringConsts.ToggleBreakpoint;
            if (miSetNextStatement is not null)
                miSetNextStatement.Text = Veldevik.Common.StringConsts.SetNextStatement;
            if (miGotoDefinition is not null)
                miGotoDefinition.Text = Veldevik.Common.StringConsts.GotoDefinition;
            if (miFindReferences is not null)
                miFindReferences.Text = Veldevik.Common.StringConsts.FindReferences;
            if (miFindImplementations is not null)
                miFindImplementations.Text = Veldevik.Common.StringConsts.FindImplementations;
        }
    }
}
