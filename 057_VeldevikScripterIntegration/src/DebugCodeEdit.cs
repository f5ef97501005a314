/*
 * Lets an attached debugger drive the script editor. Line styles mark breakpoints, disabled
 * breakpoints, the stopped execution point and other stack frames, and F9, gutter clicks and the
 * context menu add or remove entries in the debugger's breakpoint list. The debugger calls back
 * with 1-based line numbers, and the code subtracts one to get the editor's 0-based rows. Edits
 * that insert or delete lines shift or remove this file's breakpoints inside batched updates. In
 * Break state, hover quick info becomes either a data tip or an asynchronous expression evaluation
 * whose result appears as a one-item list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Editor.Common;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI;
using Veldevik.Scripter.Debugger.UI.DataTips;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using SystemColor = System.Drawing.Color;

namespace Veldevik.Scripter.Integration
{
    /// <summary>
    /// DebugCodeEdit provides a debuggable source code editor.
    /// </summary>
    [DesignerCategory("Code")]
    public class DebugCodeEdit : ScriptCodeEdit, IDebugEdit
    {
        /// <summary>
        /// Image indices given to the line styles built in the constructor, so each styled line
        /// shows that image.
        /// </summary>
        private const int TraceBookmark = 11;
        private const int StackBookmark = 12;
        private const int DisabledBookmark = 14;

        /// <summary>
        /// These values are positions in LineStyles, and the constructor reads
        /// LineStyles[TraceStyle] and LineStyles[BreakpointStyle] back by them. Each value must
        /// therefore match the order in which the constructor adds its styles.
        /// </summary>
        private const int TraceStyle = 0;
        private const int BreakpointStyle = 1;
        private const int StackStyle = 2;
        private const int BreakpointDisabledStyle = 3;

        /// <summary>
        /// By default every context-menu command is visible. DefaultMenu_Opened hides the items
        /// whose flag is cleared from AllowedActions.
        /// </summary>
        private const AllowedActions DefaultActions = AllowedActions.BreakpointToggle |
            AllowedActions.SetNextStatement | AllowedActions.GotoDefinition |
            AllowedActions.FindAllReferences | AllowedActions.FindAllImplementations;

        /// <summary>
        /// Read directly and through the Debugger property alike. Null means no debugger is
        /// attached, and most methods below then do nothing.
        /// </summary>
        private IScriptDebuggerBase debugger = null;
        /// <summary>
        /// isQuickInfo and quickInfoExpression are shared between OnNeedCompletion and Evaluate.
        /// The expression names the hover evaluation still pending, and a result is shown only if
        /// it still matches.
        /// </summary>
        private bool isQuickInfo = false;
        private string quickInfoExpression = string.Empty;
        private ToolStripMenuItem miToggleBreakpoint;
        private ToolStripMenuItem miSetNextStatement;
        private ToolStripMenuItem miGotoDefinition;
        private ToolStripMenuItem miFindReferences;
        private ToolStripMenuItem miFindImplementations;
        /// <summary>
        /// The tip currently on screen, if any. ShowDataTip replaces it and subscribes to
        /// AddWatchRequested on each new tip.
        /// </summary>
        private IDataTip dataTip;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugCodeEdit"/> class.
        /// </summary>
        public DebugCodeEdit()
        {
            // A click anywhere in the gutter toggles a breakpoint without removing one on an
            // adjusted statement line (see ToggleBreakpoint).
            AllowedActions = DefaultActions;
            Gutter.Click += Gutter_Click;
            Gutter.Options |= GutterOptions.PaintLineNumbers;
            // Added in the order trace, breakpoint, stack, disabled breakpoint, which gives them
            // indices 0 to 3 to match the style constants.
            LineStyles.Add(new EditLineStyle(this)
            {
                BackColor = SystemColor.Black,
                ForeColor = SystemColor.FromArgb(255, 241, 129),
                ImageIndex = StackBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                BackColor = SystemColor.White,
                ForeColor = SystemColor.FromArgb(171, 97, 107),
                ImageIndex = TraceBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                BackColor = SystemColor.Black,
                ForeColor = SystemColor.LightGreen,
                ImageIndex = StackBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                BackColor = SystemColor.Black,
                ForeColor = SystemColor.FromArgb(222, 192, 197),
                PenColor = SystemColor.FromArgb(171, 97, 107),
                ImageIndex = DisabledBookmark
            });
            // Only the trace and breakpoint styles get scrollbar annotations, drawn in each
            // style's ForeColor, so these lines are marked on the scrollbar.
            Scrolling.Annotations.SetLineStyleAnnotationAppearance(
                TraceStyle,
                new ScrollBarAnnotationTypeAppearance(ScrollBarAnnotationHorizontalAlignment.Center, ScrollBarAnnotationVerticalAlignment.Center, LineStyles[TraceStyle].ForeColor, 2));
            Scrolling.Annotations.SetLineStyleAnnotationAppearance(
                BreakpointStyle,
                new ScrollBarAnnotationTypeAppearance(ScrollBarAnnotationHorizontalAlignment.Center, ScrollBarAnnotationVerticalAlignment.Center, LineStyles[BreakpointStyle].ForeColor, 2));
        }

        /// <summary>
        /// Occurs when breakpoint state has changed.
        /// </summary>
        public event EventHandler BreakpointToggle;

        /// <summary>
        /// Occurs when set the next statement.
        /// </summary>
        public event EventHandler SetNextStatement;

        /// <summary>
        /// Occurs when go to definition.
        /// </summary>
        public event EventHandler GotoDefinition;

        /// <summary>
        /// Occurs when find all references.
        /// </summary>
        public event EventHandler FindAllReferences;

        /// <summary>
        /// Occurs when find all implementations.
        /// </summary>
        public event EventHandler FindAllImplementations;

        /// <summary>
        /// Gets or sets value indicating whether datatips enabled.
        /// </summary>
        [DefaultValue(true)]
        public bool DataTipsEnabled { get; set; } = true;

        /// <summary>
        /// Occurs when add to watch clicked.
        /// </summary>
        public event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;

        /// <summary>
        /// Gets or sets the debugger associated with the source code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Assigning the same debugger again skips OnDebuggerChanged. Otherwise the hook
                // receives both the old and the new value.
                if (debugger == value)
                    return;
                IScriptDebuggerBase old = debugger;
                debugger = value;
                OnDebuggerChanged(old, debugger);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating which kind of functions are allowed to be executed.
        /// </summary>
        public AllowedActions AllowedActions { get; set; }

        /// <summary>
        /// Called when debugger has stopped the execution.
        /// </summary>
        /// <param name="executionPos">Position of the stop.</param>
        public void ExecutionStopped(ExecutionPosition executionPos)
        {
            // A null position or a negative StartLine means there is nothing to mark.
            if (executionPos == null || executionPos.StartLine < 0)
                return;
            // With a single-line position whose columns are both 0, the whole row is styled. For
            // example, StartLine 10 with columns 0 styles row 9. Otherwise a range is styled:
            // StartLine 10, StartColumn 5 to EndLine 10, EndColumn 12 becomes Range(4, 9, 12, 9).
            if (executionPos.StartLine == executionPos.EndLine && executionPos.StartColumn == 0 && executionPos.EndColumn == 0)
                Source.LineStyles.SetLineStyle(executionPos.StartLine-1, BreakpointStyle, TraceStyle);
            else
                Source.LineStyles.SetLineStyle(new Range(executionPos.StartColumn - 1, executionPos.StartLine - 1, executionPos.EndColumn, executionPos.EndLine - 1), BreakpointStyle, TraceStyle);
            // Scrolls by executionPos.Line, not StartLine, and clamps at row 0. Through the
            // override below this also moves the caret to column 0 of that row.
            MakeVisible(new Point(0, Math.Max(0, executionPos.Line - 1)), true);
        }

        /// <inheritdoc/>
        public override void MakeVisible(Point position, bool centerLine)
        {
            base.MakeVisible(position, centerLine);
            // Every call through this override also moves the caret to the shown position, so
            // callers that scroll here also move the caret.
            Position = position;
        }

        /// <summary>
        /// Called when debugger switches stack frame.
        /// </summary>
        /// <param name="stackFrame">New stack frame</param>
        /// <param name="executionPos">Current position of the execution.</param>
        public void SwitchStackFrame(StackFrame stackFrame, ExecutionPosition executionPos)
        {
            if (executionPos == null)
                return;
            // A null frame or a frame without a line gives -1. That value and a line of 0 both end
            // the call, so later code always has a valid 1-based line.
            int line = stackFrame?.Line.HasValue == true ? stackFrame.Line.Value : -1;
            if (line <= 0)
                return;
            // This is the frame that stopped execution. The top frame (Index 0) keeps the trace
            // style set by ExecutionStopped, and only deeper frames on the same line get the stack
            // style.
            if (string.Compare(executionPos.File, stackFrame.File) == 0 &&
                line == executionPos.StartLine)
            {
                if (stackFrame.Index > 0)
                    Source.LineStyles.SetLineStyle(line - 1, StackStyle, StackStyle);
                Position = new Point(0, line - 1);
                MakeVisible(Position);
            }
            else
            {
                // A frame elsewhere gets the stack style, its line selected and the view centred.
                // ClearStackFrame later removes the style and clears this selection.
                Source.LineStyles.SetLineStyle(line - 1, StackStyle, StackStyle);
                Position = new Point(0, line - 1);
                Selection.SelectLine();
                MakeVisible(new Point(0, line - 1), true);
            }
        }

        /// <summary>
        /// Removes line styles for the specified stack frame.
        /// </summary>
        /// <param name="stackFrame">The stack frame to remove line styles for.</param>
        public void ClearStackFrame(StackFrame stackFrame)
        {
            int line = stackFrame?.Line.HasValue == true ? stackFrame.Line.Value : -1;
            if (line <= 0)
                return;
            Source.LineStyles.RemoveLineStyle(line - 1, StackStyle);
            Selection.Clear();
        }

        /// <summary>
        /// Clears debug styles.
        /// </summary>
        /// <param name="executionPos">Execution position.</param>
        public void ClearDebugStyles(ExecutionPosition executionPos)
        {
            // Does nothing while no debugger is attached, even when a position is given.
            if (debugger == null)
                return;
            if (executionPos == null || executionPos.StartLine < 0)
                return;
            // Removes the trace style only from the start row. This covers the whole-line case of
            // ExecutionStopped.
            Source.LineStyles.RemoveLineStyle(executionPos.StartLine - 1, TraceStyle);
        }

        /// <inheritdoc/>
        public void BreakpointStateChanged(Breakpoint breakpoint)
        {
            // Both breakpoint styles are removed before one is set, so a row never carries the
            // enabled and disabled styles at the same time.
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);
            Source.LineStyles.SetLineStyle(breakpoint.LineNumber - 1, breakpoint.Enabled ? BreakpointStyle : BreakpointDisabledStyle);
        }

        /// <inheritdoc/>
        public void BreakpointDeleted(Breakpoint breakpoint)
        {
            // While the breakpoint list reports UpdateCount above zero, for example inside the
            // BeginUpdate/EndUpdate batches below, row styles are left untouched.
            if(Debugger != null && Debugger.Breakpoints.UpdateCount>0)
                return;
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);
        }

        /// <inheritdoc/>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Reloads styles for breakpoints.
        /// </summary>
        /// <param name="deltaY">The difference between the old value of the cursor position and updated value.</param>
        protected virtual void BreakpointsChanged(int deltaY)
        {
            if (Debugger == null)
                return;
            Breakpoint[] breakpoints = Debugger.Breakpoints.Breakpoints.Where(breakpoint =>
                (breakpoint.LineNumber - 1) > Position.Y && string.Compare(breakpoint.FilePath, FileName, true)== 0).ToArray();
            if (!breakpoints.Any())
                return;
            // Each breakpoint is moved by removing it and adding a new one, all inside one batch.
            // The finally block ensures EndUpdate runs even if adding fails.
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (Breakpoint bp in breakpoints)
                {
                    Debugger.Breakpoints.RemoveBreakpoint(bp);
                    Debugger.Breakpoints.AddBreakpoint(bp.FilePath, bp.LineNumber + deltaY);
                }
            }
            finally
            {
                Debugger.Breakpoints.EndUpdate();
            }
        }

        /// <summary>
        /// Removes breakpoints in deleted block.
        /// </summary>
        /// <param name="rect">Deleted block.</param>
        protected virtual void BreakpointsDeleted(Rectangle rect)
        {
            if (Debugger == null)
                return;
            Breakpoint[] breakpoints = Debugger.Breakpoints.Breakpoints.Where(breakpoint =>
                (breakpoint.LineNumber - 1) >= rect.Top && (breakpoint.LineNumber - 1) < rect.Bottom && string.Compare(breakpoint.FilePath, FileName, true) == 0).ToArray();
            if (!breakpoints.Any())
                return;
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (Breakpoint bp in breakpoints)
                {
                    Debugger.Breakpoints.RemoveBreakpoint(bp);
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
            // Only vertical movement shifts breakpoints. It happens before the base runs, while
            // Position.Y still gives the row used by BreakpointsChanged.
            if (deltaY != 0)
            {
                BreakpointsChanged(deltaY);
            }
            base.PositionChanged(reason, deltaX, deltaY);
        }

        /// <inheritdoc/>
        protected override void BlockDeleting(Rectangle rect)
        {
            // Breakpoints in the deleted block are removed before the base deletes the text.
            // Otherwise later shifts would move them along with the remaining lines.
            BreakpointsDeleted(rect);
            base.BlockDeleting(rect);
        }

        /// <summary>
        /// Called when debugger is changed.
        /// </summary>
        /// <param name="oldValue">Old debugger.</param>
        /// <param name="newValue">New debugger.</param>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // F9 passes removeIfExists true, unlike a gutter click, so an existing breakpoint on
            // an adjusted statement line is removed.
            if (e.KeyCode == Keys.F9)
                DoToggleBreakpoint(this, new EventArgs());
        }

        /// <inheritdoc/>
        protected override void InitDefaultMenu()
        {
            base.InitDefaultMenu();

            // Items are created with English text, then LoadFromResource at the end overwrites
            // each Text with its StringConsts value.
            miToggleBreakpoint = new ToolStripMenuItem("Toggle Breakpoint", null, DoToggleBreakpoint)
            {
                ShortcutKeys = Keys.F9,
                ShowShortcutKeys = true
            };
            miSetNextStatement = new ToolStripMenuItem("Set Next Statement", null, DoSetNextStatement);
            miGotoDefinition = new ToolStripMenuItem(StringConsts.GotoDefinition, null, DoGotoDefinition)
            {
                Name = "cmiGotoDefinition",
                ShortcutKeys = Keys.F12
            };
            miFindReferences = new ToolStripMenuItem("Find References", null, DoFindReferences)
            {
                Name = "cmiFindReferences",
                ShortcutKeys = Keys.F12 | Keys.Shift
            };
            miFindImplementations = new ToolStripMenuItem("Go To Implementation", null, DoFindImplementations)
            {
                Name = "cmiFindImplementations",
                ShortcutKeys = Keys.F12 | Keys.Shift | Keys.Control
            };

            DefaultMenu.Items.Add("-");
            DefaultMenu.Items.Add(miToggleBreakpoint);
            DefaultMenu.Items.Add(miSetNextStatement);
            DefaultMenu.Items.Add(miGotoDefinition);
            DefaultMenu.Items.Add(miFindReferences);
            DefaultMenu.Items.Add(miFindImplementations);

            // Visibility follows AllowedActions each time the menu opens. Enabled state is set
            // separately in UpdateMenu.
            DefaultMenu.Opened += DefaultMenu_Opened;

            LoadFromResource();
        }

        /// <inheritdoc/>
        protected override void PopupDefaultMenu(Point pos)
        {
            // Without a selection, a right-click moves the caret to the clicked text. Menu
            // commands that act on the caret line then use the clicked line. An existing selection
            // is kept.
            if (Selection.SelectionLength == 0)
                Position = ScreenToText(pos);
            base.PopupDefaultMenu(pos);
        }

        /// <summary>
        /// Called when the user requests set next statement.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event parameter.</param>
        protected void DoSetNextStatement(object sender, EventArgs e)
        {
            SetNextStatement?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the user requests to go to definition.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event parameter.</param>
        protected void DoGotoDefinition(object sender, EventArgs e)
        {
            GotoDefinition?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the user requests to find references.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event parameter.</param>
        protected void DoFindReferences(object sender, EventArgs e)
        {
            FindAllReferences?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the user requests to find implementations.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event parameter.</param>
        protected void DoFindImplementations(object sender, EventArgs e)
        {
            FindAllImplementations?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        protected override void UpdateMenu()
        {
            base.UpdateMenu();
            miToggleBreakpoint.Enabled = Debugger != null;
            // Toggling a breakpoint needs only an attached debugger, while setting the next
            // statement also needs the debugger paused in Break state.
            miSetNextStatement.Enabled = Debugger != null && Debugger.State == DebuggerState.Break;
        }

        /// <summary>
        /// Called when the user requests breakpoint toggle.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event parameter.</param>
        protected void DoToggleBreakpoint(object sender, EventArgs e)
        {
            // Changes the breakpoint list first and then raises BreakpointToggle, so handlers see
            // the updated list.
            ToggleBreakpoint(true);
            BreakpointToggle?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the user requests breakpoint toggle.
        /// </summary>
        /// <param name="removeIfExists">Remove breakpoint if exists, otherwise toggle it.</param>
        protected virtual void ToggleBreakpoint(bool removeIfExists)
        {
            if (Debugger == null)
                return;
            Breakpoint bp;
            // The caret row is 0-based, and breakpoints store 1-based lines. File paths here are
            // matched exactly and case-sensitively.
            int line = Position.Y + 1;
            string file = Source.FileName;
            bp = Debugger.Breakpoints.Breakpoints.FirstOrDefault(x => x.FilePath == file && x.LineNumber == line);
            // A breakpoint already on the caret line is always removed, whatever removeIfExists
            // is, together with both of its row styles.
            if (bp != null)
            {
                Debugger.Breakpoints.RemoveBreakpoint(bp);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointStyle);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointDisabledStyle);
                return;
            }
            IRange range = null;
            // When the debugger can detect active statements and the lexer implements
            // ISyntaxParser, the breakpoint snaps to the statement at the caret. An empty range
            // means there is no statement there, and nothing is added.
            if (debugger != null && debugger.Capabilities.HasFlag(DebuggerCapabilities.ActiveStatements))
            {
                range = (Lexer as ISyntaxParser)?.GetActiveStatementAt(Position);
                if (range != null)
                {
                    if (range.IsEmpty)
                        return;
                    int newLine = range.StartPoint.Y + 1;
                    if (line != newLine)
                    {
                        bp = Debugger.Breakpoints.Breakpoints.FirstOrDefault(x => x.FilePath == file && x.LineNumber == newLine);
                        if (bp != null)
                        {
                            if (removeIfExists)
                            {
                                Debugger.Breakpoints.RemoveBreakpoint(bp);
                                Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointStyle);
                                Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointDisabledStyle);
                            }
                            return;
                        }
                        line = newLine;
                    }
                }
            }
            Debugger.Breakpoints.AddBreakpoint(file, line);
            // With a statement range, only that range is styled, even when it started on the caret
            // line. Without one, the whole row is styled.
            if (range != null)
                Source.LineStyles.SetLineStyle(range, -1, BreakpointStyle);
            else
                Source.LineStyles.SetLineStyle(line - 1, BreakpointStyle);
        }

        /// <inheritdoc/>
        protected override bool OnNeedCompletion(CodeCompletionArgs e)
        {
            // Only quick-info requests made while the debugger is paused are taken over. This
            // branch always returns true, so the base quick info never runs in that state.
            if (e.CompletionType == CodeCompletionType.QuickInfo && debugger != null && debugger.State == DebuggerState.Break)
            {
                // A symbol is evaluated only when the provider implements IQuickInfo and reports
                // that it can evaluate the symbol. Otherwise the text is empty.
                string text = e.Provider is IQuickInfo q && q.CanEvaluateSymbol ?
                    q.Symbol :
                    string.Empty;
                // An empty symbol, a repeat of the pending expression or a debugger that is not
                // started stops the completion timer instead of evaluating.
                if (!string.IsNullOrEmpty(text) && quickInfoExpression != text && debugger.IsStarted)
                {
                    if (DataTipsEnabled)
                    {
                        // With data tips enabled, the tip shows the value itself, so e.Handled is
                        // left unset and no evaluation starts here.
                        ShowDataTip(e, text);
                        return true;
                    }

                    // Records whether the result should be shown and which expression is pending.
                    // Evaluate then displays the result only if quickInfoExpression still equals
                    // it.
                    isQuickInfo = e.Notify;
                    quickInfoExpression = text;
                    Evaluate(text);
                    e.Handled = true;
                }
                else
                    DisableCodeCompletionTimer();
                return true;
            }
            return base.OnNeedCompletion(e);
        }

        /// <summary>
        /// Shows data tip.
        /// </summary>
        /// <param name="e">Code completion event parameters.</param>
        /// <param name="text">Text of the data tip.</param>
        protected virtual void ShowDataTip(CodeCompletionArgs e, string text)
        {
            // A new tip is needed when there is none, when the current one is pinned, or when it
            // shows a different expression. A non-pinned tip for the same expression stays as it
            // is.
            if (dataTip == null || dataTip.State == DataTipState.Pinned || dataTip.Parameters.Expression != text)
            {
                if (dataTip != null && dataTip.State != DataTipState.Pinned)
                {
                    // Keeps a non-pinned tip open while the cursor is within 5 pixels of its
                    // bounds, so the mouse can move onto it without the tip being replaced.
                    if (dataTip.ScreenBounds.Inflated(5).Contains(Cursor.Position))
                        return;
                }
                if (dataTip != null && dataTip.State != DataTipState.Pinned)
                    dataTip.Close();
                dataTip = DataTip.Show(GetDataTipParameters(text));
                dataTip.AddWatchRequested += DataTip_AddWatchRequested;
            }
        }

        /// <summary>
        /// Returns parameters of the data tip.
        /// </summary>
        /// <param name="text">The text of the data tip.</param>
        protected virtual DataTipShowParameters GetDataTipParameters(string text)
        {
            return new DataTipShowParameters(
                ownerEditControl: this,
                debugger: Debugger,
                expression: text,
                popupClientPosition: TextToScreen(ScreenToText(PointToClient(Cursor.Position))) + new Size(Painter.FontWidth, Painter.FontHeight));
        }

        private async void Evaluate(string text)
        {
            ExpressionEvaluationResult result;
            try
            {
                // Any evaluation failure ends the method silently, and no quick info is shown.
                result = await debugger.EvaluateExpressionAsync(new ExpressionEvaluationRequest(text));
            }
            catch (Exception)
            {
                if (quickInfoExpression == text)
                    quickInfoExpression = string.Empty;
                return;
            }
            if (isQuickInfo)
            {
                // The await may resume off the UI thread, so the display work is marshalled back
                // to the control with Invoke.
                Invoke(new Action(() =>
                {
                    // A result for an older hover is dropped because its expression no longer
                    // matches the pending one.
                    if (result.Result != null && result.Expression == quickInfoExpression)
                    {
                        string expression = result.Result.Expression;
                        string value = result.Result.Value;
                        isQuickInfo = false;
                        IListMembers members = new ListMembers();
                        IListMember item = members.AddListMember();
                        // The value is shown as a single list item reading "expression = value".
                        // For example, a result of 42 for x shows as "x = 42".
                        item.Name = $"{result.Expression} = {value}";
                        // Clearing the pending expression lets the same symbol be evaluated again
                        // on a later hover.
                        quickInfoExpression = string.Empty;
                        CodeCompletionArgs e = new CodeCompletionArgs();
                        e.Provider = members;
                        e.NeedShow = true;
                        // Calls the base directly, so this override does not intercept the list
                        // again.
                        base.OnNeedCompletion(e);
                    }
                }));
            }
        }

        private void Gutter_Click(object sender, EventArgs e)
        {
            ToggleBreakpoint(false);
            BreakpointToggle?.Invoke(this, EventArgs.Empty);
        }

        private void DefaultMenu_Opened(object sender, EventArgs e)
        {
            // Only visibility is set here. Hidden items stay hidden even when UpdateMenu would
            // enable them.
            miSetNextStatement.Visible = (AllowedActions & AllowedActions.SetNextStatement) != 0;
            miFindImplementations.Visible = (AllowedActions & AllowedActions.FindAllImplementations) != 0;
            miFindReferences.Visible = (AllowedActions & AllowedActions.FindAllReferences) != 0;
            miGotoDefinition.Visible = (AllowedActions & AllowedActions.GotoDefinition) != 0;
            miToggleBreakpoint.Visible = (AllowedActions & AllowedActions.BreakpointToggle) != 0;
        }

        private void DataTip_AddWatchRequested(object sender, AddToWatchClickEventArgs e)
        {
            // Passes the tip's request on with this editor as sender and the same arguments.
            AddToWatchClick?.Invoke(this, e);
        }

        private void LoadFromResource()
        {
            // Localize can run before InitDefaultMenu. The items are created together with the
            // menu there, so whenever DefaultMenu exists they exist as well.
            if (DefaultMenu == null)
                return;
            miToggleBreakpoint.Text = StringConsts.ToggleBreakpoint;
            miSetNextStatement.Text = StringConsts.SetNextStatement;
            miGotoDefinition.Text = StringConsts.GotoDefinition;
            miFindReferences.Text = StringConsts.FindReferences;
            miFindImplementations.Text = StringConsts.FindImplementations;
        }
    }
}
