/*
 * Shows a script debugger's state inside a WPF code editor and sends the user's debug actions back
 * to it. Execution position, stack frames and breakpoints are drawn as indexed line styles. The
 * debugger counts lines from 1 and the editor from 0, so nearly every call converts with "- 1" or
 * "+ 1". Breakpoints are toggled from the gutter, F9 or the context menu, and edits move or remove
 * them through PositionChanged and BlockDeleting. In Break state, hovering opens a data tip or
 * evaluates the expression asynchronously. Setting Debugger or SingleEditorDebuggingUI rebuilds a
 * DebuggerUIController over a one-editor container, or else redraws the breakpoints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Editor.Common;
using Veldevik.Editor.Common.Wpf;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI;
using Veldevik.Scripter.Debugger.UI.Wpf;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Point = System.Drawing.Point;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const/*'/>
    public class DebugCodeEdit : ScriptCodeEdit, IDebugEdit
    {
        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const1/*'/>
        public const int TraceBookmark = 11;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const2/*'/>
        public const int StackBookmark = 12;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const3/*'/>
        public const int DisabledBookmark = 13;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const4/*'/>
        public const int TraceStyle = 0;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const5/*'/>
        public const int BreakpointStyle = 1;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const6/*'/>
        public const int StackStyle = 2;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Const7/*'/>
        public const int BreakpointDisabledStyle = 3;

        /// <summary>
        /// Turns on all five context-menu actions. DefaultMenu_Opened hides the menu item for each
        /// flag that is later cleared from AllowedActions.
        /// </summary>
        private const AllowedActions DefaultActions = AllowedActions.BreakpointToggle
            | AllowedActions.SetNextStatement
            | AllowedActions.GotoDefinition
            | AllowedActions.FindAllReferences
            | AllowedActions.FindAllImplementations;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DataTipsEnabled/*'/>
        public bool DataTipsEnabled { get; set; } = true;

        /// <summary>
        /// Backing field for Debugger. Some methods read the field and others read the property,
        /// but both give the same instance.
        /// </summary>
        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Expression whose quick-info evaluation is pending. OnNeedCompletion does not start a
        /// second request for an expression equal to it. Evaluate resets it when the result is
        /// shown, or when evaluation fails and the value still matches.
        /// </summary>
        private string quickInfoExpression = string.Empty;
        /// <summary>
        /// Copied from CodeCompletionArgs.Notify before an evaluation starts. Evaluate shows the
        /// result as quick info only while this is true, then clears it.
        /// </summary>
        private bool isQuickInfo;
        /// <summary>
        /// The five menu items are created in InitDefaultMenu. UpdateMenu, DefaultMenu_Opened and
        /// LoadFromResource read them afterwards.
        /// </summary>
        private MenuItem miToggleBreakpoint;
        private MenuItem miSetNextStatement;
        private MenuItem miGotoDefinition;
        private MenuItem miFindReferences;
        private MenuItem miFindImplementations;
        /// <summary>
        /// The data tip shown most recently. ShowDataTip replaces it, and ApplyTheme updates its
        /// theme while it exists.
        /// </summary>
        private IDataTip dataTip;
        /// <summary>
        /// Non-null only while SingleEditorDebuggingUI is true and a debugger is set.
        /// UpdateSingleEditorDebuggingUI detaches and recreates it.
        /// </summary>
        private DebuggerUIController singleEditorDebuggerUIController;
        private bool singleEditorDebuggingUI;

        /// <include file='Docs/CodeEdit.xml' path='Docs/DebugCodeEdit/Create/*'/>
        public DebugCodeEdit()
        {
            AllowedActions = DefaultActions;
            // A gutter click calls ToggleBreakpoint with removeIfExists false, so a click never
            // removes a breakpoint that was moved to the start of a statement.
            GutterClick += Gutter_Click;
            LineNumbersVisible = true;

            // The styles are added in a fixed order, so their indexes 0 to 3 match TraceStyle,
            // BreakpointStyle, StackStyle and BreakpointDisabledStyle. The constants pick styles
            // by these indexes, so adding, removing or reordering a style here breaks every
            // SetLineStyle and RemoveLineStyle call.
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "trace",
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(255, 241, 129),
                ImageIndex = StackBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "breakpoint",
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(171, 97, 107),
                ImageIndex = TraceBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "stack",
                BackColor = Color.Black,
                ForeColor = Color.LightGreen,
                ImageIndex = StackBookmark,
            });
            LineStyles.Add(new EditLineStyle(this)
            {
                Name = "breakpointdisabled",
                BackColor = Color.Black,
                ForeColor = Color.FromArgb(222, 192, 197),
                PenColor = Color.FromArgb(171, 97, 107),
                ImageIndex = DisabledBookmark,
            });
            // Scroll-bar marks are set up only for style indexes 0 (trace) and 1 (breakpoint),
            // drawn in each style's fore color. Stack lines and disabled breakpoints get no mark.
            Scrolling.Annotations.SetLineStyleAnnotationAppearance(0,
                new ScrollBarAnnotationTypeAppearance(
                ScrollBarAnnotationHorizontalAlignment.Right,
                ScrollBarAnnotationVerticalAlignment.Center,
                LineStyles[0].ForeColor.ToWpfColor(), 2));
            Scrolling.Annotations.SetLineStyleAnnotationAppearance(1,
                new ScrollBarAnnotationTypeAppearance(
                ScrollBarAnnotationHorizontalAlignment.Right,
                ScrollBarAnnotationVerticalAlignment.Center,
                LineStyles[1].ForeColor.ToWpfColor(), 2));
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/BreakpointToggle/*'/>
        public event EventHandler BreakpointToggle;

        /// <include file='Docs/CodeEdit.xml' path='Docs/SetNextStatement/*'/>
        public event EventHandler SetNextStatement;

        /// <include file='Docs/CodeEdit.xml' path='Docs/GotoDefinition/*'/>
        public event EventHandler GotoDefinition;

        /// <include file='Docs/CodeEdit.xml' path='Docs/FindAllReferences/*'/>
        public event EventHandler FindAllReferences;

        /// <include file='Docs/CodeEdit.xml' path='Docs/FindAllImplementations/*'/>
        public event EventHandler FindAllImplementations;

        /// <inheritdoc/>
        public event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;

        /// <inheritdoc />
        public bool SingleEditorDebuggingUI
        {
            get
            {
                return singleEditorDebuggingUI;
            }

            set
            {
                // Assigning the current value does nothing. Any other value rebuilds the debugging
                // UI, or redraws breakpoints, for the debugger already set.
                if (singleEditorDebuggingUI == value)
                    return;

                singleEditorDebuggingUI = value;
                UpdateSingleEditorDebuggingUI(debugger);
            }
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/Debugger/*'/>
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Assigning the same instance again is ignored, so the single-editor controller is
                // not torn down and rebuilt.
                if (ReferenceEquals(debugger, value))
                    return;

                IScriptDebuggerBase oldValue = debugger;
                debugger = value;
                // The field is assigned before the callback, so code run from OnDebuggerChanged
                // sees the new debugger through both the field and the property.
                OnDebuggerChanged(oldValue, debugger);
            }
        }

        /// <inheritdoc />
        public AllowedActions AllowedActions { get; set; }

        /// <include file='Docs/CodeEdit.xml' path='Docs/ExecutionStopped/*'/>
        public virtual void ExecutionStopped(ExecutionPosition executionPos)
        {
            // A null position or a negative start line means there is no position to show, so
            // nothing is styled or scrolled.
            if (executionPos == null || executionPos.StartLine < 0)
                return;

            if (executionPos.StartLine == executionPos.EndLine
                && executionPos.StartColumn == 0
                && executionPos.EndColumn == 0)
            {
                Source.LineStyles.SetLineStyle(executionPos.StartLine - 1, BreakpointStyle, TraceStyle);
            }
            else
            {
                Source.LineStyles.SetLineStyle(
                    new Range(
                        executionPos.StartColumn - 1,
                        executionPos.StartLine - 1,
                        executionPos.EndColumn,
                        executionPos.EndLine - 1),
                    BreakpointStyle,
                    TraceStyle);
            }

            // Scrolls to executionPos.Line rather than StartLine and centers it. The MakeVisible
            // override below also moves the caret there.
            MakeVisible(new Point(0, executionPos.Line - 1), true);
        }

        /// <inheritdoc />
        public override void MakeVisible(Point position, bool centerLine)
        {
            // After scrolling, the caret is moved to the same point, so every call to this
            // overload both reveals the position and places the caret on it.
            base.MakeVisible(position, centerLine);
            Position = position;
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/SwitchStackFrame/*'/>
        public virtual void SwitchStackFrame(StackFrame stackFrame, ExecutionPosition executionPos)
        {
            // A null execution position cancels the switch. It is checked first because the
            // comparison below reads its File and StartLine.
            if (executionPos == null)
                return;

            // A null frame becomes line -1. The check below then returns for it and for any line
            // number of 0 or less.
            int line = stackFrame?.Line ?? -1;

            if (line <= 0)
                return;

            // A case-sensitive file comparison. When the frame sits on the current execution line,
            // that line already has the trace style.
            if (string.Compare(executionPos.File, stackFrame.File) == 0
                && line == executionPos.StartLine)
            {
                // The frame at index 0 gets no stack style, so the trace style from
                // ExecutionStopped stays in view. Frames with a higher index are marked as well.
                if (stackFrame.Index > 0)
                    Source.LineStyles.SetLineStyle(line - 1, StackStyle, StackStyle);

                Position = new Point(0, line - 1);
                MakeVisible(Position);
            }
            else
            {
                // The frame is in another place, so its line is styled, selected and centered.
                // ClearStackFrame undoes the style and the selection.
                Source.LineStyles.SetLineStyle(line - 1, StackStyle, StackStyle);
                Position = new Point(0, line - 1);
                Selection.SelectLine();
                MakeVisible(new Point(0, line - 1), true);
            }
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/ClearStackFrame/*'/>
        public virtual void ClearStackFrame(StackFrame stackFrame)
        {
            // Uses the same null and non-positive line guard as SwitchStackFrame, so a frame that
            // was never styled is skipped here too.
            int line = stackFrame?.Line ?? -1;
            if (line <= 0)
                return;

            // Removes only the stack style. Breakpoint and trace styles on the same line stay.
            Source.LineStyles.RemoveLineStyle(line - 1, StackStyle);
            // Clears the line selection made by SwitchStackFrame.
            Selection.Clear();
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/ClearDebugStyles/*'/>
        public virtual void ClearDebugStyles(ExecutionPosition executionPos)
        {
            // With no debugger attached, trace styles are left in place.
            if (debugger == null)
                return;

            if (executionPos == null || executionPos.StartLine < 0)
                return;

            // Only the trace style starting at StartLine is removed. The removal is keyed on that
            // start line, even for a range that ExecutionStopped styled across several lines.
            Source.LineStyles.RemoveLineStyle(executionPos.StartLine - 1, TraceStyle);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/BreakpointStateChanged/*'/>
        public virtual void BreakpointStateChanged(Breakpoint breakpoint)
        {
            // Both breakpoint styles are removed before one is set again, so a line never shows
            // enabled and disabled at once. The new style covers the whole line.
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);

            Source.LineStyles.SetLineStyle(
                breakpoint.LineNumber - 1,
                breakpoint.Enabled ? BreakpointStyle : BreakpointDisabledStyle);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/BreakpointDeleted/*'/>
        public virtual void BreakpointDeleted(Breakpoint breakpoint)
        {
            // While the breakpoint collection is inside a BeginUpdate/EndUpdate batch (UpdateCount
            // above 0), deletions leave the styles alone. BreakpointsChanged uses such a batch to
            // remove and re-add moved breakpoints.
            if (Debugger != null && Debugger.Breakpoints.UpdateCount > 0)
                return;

            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointStyle);
            Source.LineStyles.RemoveLineStyle(breakpoint.LineNumber - 1, BreakpointDisabledStyle);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/UpdateBreakpoints/*'/>
        public void UpdateBreakpoints()
        {
            // Matching styles are copied into a list first, so removing them does not change the
            // collection being enumerated.
            var styles = Source.LineStyles.Items.Where(x => x.Style == BreakpointStyle || x.Style == BreakpointDisabledStyle)
                .ToList();

            foreach (var style in styles)
                Source.LineStyles.RemoveLineStyle(style.Line, style.Style);

            // With no debugger, the method stops after clearing, so every breakpoint style
            // disappears.
            if (Debugger == null)
                return;

            // Keeps only this editor's breakpoints, using a case-sensitive comparison against
            // FileName.
            var breakpoints = Debugger.Breakpoints.Breakpoints.Where(x => string.Compare(
                FileName,
                x.FilePath) == 0).ToList();

            foreach (var breakpoint in breakpoints)
            {
                IRange range = null;
                // Only engines with active statement support give statement ranges. A non-empty range is
                // styled across the whole statement; otherwise the whole line is styled.
                if (debugger != null &&
                    (debugger.Capabilities & DebuggerCapabilities.ActiveStatements) != 0)
                    range = (Lexer as ISyntaxParser)?.GetActiveStatementAt(new Point(
                        0,
                        breakpoint.LineNumber - 1));

                // A disabled breakpoint gets its own style, so its state is shown whether the
                // statement range or the whole line is styled.
                var style = breakpoint.Enabled ? BreakpointStyle : BreakpointDisabledStyle;
                if (range != null && !range.IsEmpty)
                    Source.LineStyles.SetLineStyle(range, -1, style);
                else
                    Source.LineStyles.SetLineStyle(breakpoint.LineNumber - 1, style);
            }
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/Localize/*'/>
        public void Localize()
        {
            // Reapplies the menu headers from StringConsts after the UI language changes.
            LoadFromResource();
        }

        /// <inheritdoc />
        public override void JumpToDeclaration()
        {
            // A GotoDefinition handler replaces the built-in jump completely. The base behavior
            // runs only when nobody is subscribed.
            if (GotoDefinition != null)
                GotoDefinition(this, EventArgs.Empty);
            else
                base.JumpToDeclaration();
        }

        /// <inheritdoc />
        public override void ApplyTheme(IVisualTheme theme)
        {
            base.ApplyTheme(theme);

            // With no theme, data tips go back to the plain DataTipPainter and the open tip's
            // theme is left unchanged.
            if (theme == null)
            {
                DataTip.DefaultPainter = new DataTipPainter();
                return;
            }

            // An open tip takes the new theme at once, while tips opened later use the themed
            // painter.
            if (dataTip != null)
                dataTip.CurrentTheme = theme.GetDataTipTheme();
            DataTip.DefaultPainter = new ThemedDataPainter(theme);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/UpdateLexer/*'/>
        protected override void UpdateLexer()
        {
            base.UpdateLexer();
            // CodeActionsOnGutter is true when the lexer is not an ISyntaxParser, or is one that
            // reports no code-action support. Otherwise it is false.
            CodeActionsOnGutter = Lexer is not ISyntaxParser controller || !controller
                .SupportsCodeActions();
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/ToggleBreakpoint/*'/>
        protected virtual void ToggleBreakpoint(bool removeIfExists)
        {
            if (Debugger == null)
                return;

            // Position.Y is the caret's 0-based row. Adding 1 gives the debugger's line number.
            int line = Position.Y + 1;
            var file = Source.FileName;

            // An exact match on file and line is removed whatever removeIfExists says. Only the
            // path that moves to the start of a statement honors that flag.
            var breakpoint = Debugger.Breakpoints.Breakpoints.FirstOrDefault(
                x => x.FilePath == file && x.LineNumber == line);

            if (breakpoint != null)
            {
                Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointStyle);
                Source.LineStyles.RemoveLineStyle(line - 1, BreakpointDisabledStyle);
                return;
            }

            IRange range = null;

            // On engines with active statement support, the breakpoint snaps to the start of the
            // enclosing statement. For example, a caret on line 8 inside a statement that starts
            // on line 6 places the breakpoint on line 6.
            if (debugger != null && (debugger.Capabilities & DebuggerCapabilities.ActiveStatements) != 0)
                range = (Lexer as ISyntaxParser)?.GetActiveStatementAt(Position);

            if (range != null)
            {
                // An empty statement range means there is no statement at the caret, so no
                // breakpoint is added.
                if (range.IsEmpty)
                    return;

                // If the enclosing statement starts on another line, the toggle acts on that line
                // instead.
                var newLine = range.StartPoint.Y + 1;
                if (line != newLine)
                {
                    breakpoint = Debugger.Breakpoints.Breakpoints.FirstOrDefault(
                        x => x.FilePath == file && x.LineNumber == newLine);

                    // A breakpoint already on the statement's start line is removed only when
                    // removeIfExists is true (F9 or the menu). A gutter click leaves it and adds
                    // nothing.
                    if (breakpoint != null)
                    {
                        if (removeIfExists)
                        {
                            Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
                            Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointStyle);
                            Source.LineStyles.RemoveLineStyle(newLine - 1, BreakpointDisabledStyle);
                        }

                        return;
                    }

                    line = newLine;
                }
            }

            // The breakpoint is added at the 1-based line, which may have moved. A known range is
            // styled across the whole statement, and otherwise the line is styled.
            Debugger.Breakpoints.AddBreakpoint(file, line);

            if (range != null)
                Source.LineStyles.SetLineStyle(range, -1, BreakpointStyle);
            else
                Source.LineStyles.SetLineStyle(line - 1, BreakpointStyle);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/InitDefaultMenu/*'/>
        protected override void InitDefaultMenu()
        {
            base.InitDefaultMenu();

            // Each item's command is also bound to its key on the editor itself, so the shortcuts
            // work without opening the menu. F12 raises GotoDefinition through DoGotoDefinition
            // and does nothing without a handler, unlike JumpToDeclaration, which falls back to
            // the base.
            miToggleBreakpoint = new System.Windows.Controls.MenuItem();
            miToggleBreakpoint.Header = StringConsts.ToggleBreakpoint;
            miToggleBreakpoint.Command = new RelayCommand(delegate
            {
                ToggleCommandClick();
            });
            miToggleBreakpoint.Name = "cmiToggleBreakpoint";
            miToggleBreakpoint.InputGestureText = "F9";

            InputBindings.Add(new KeyBinding(miToggleBreakpoint.Command, new KeyGesture(Key.F9)));

            miSetNextStatement = new System.Windows.Controls.MenuItem();
            miSetNextStatement.Header = StringConsts.SetNextStatement;
            miSetNextStatement.Command = new RelayCommand(delegate
            {
                DoSetNextStatement();
            });
            miSetNextStatement.Name = "cmiSetNextStatement";

            miGotoDefinition = new System.Windows.Controls.MenuItem();
            miGotoDefinition.Header = StringConsts.GotoDefinition;
            miGotoDefinition.Command = new RelayCommand(delegate
            {
                DoGotoDefinition();
            });
            miGotoDefinition.Name = "cmiGotoDefinition";
            miGotoDefinition.InputGestureText = "F12";

            InputBindings.Add(new KeyBinding(miGotoDefinition.Command, new KeyGesture(Key.F12)));

            miFindReferences = new System.Windows.Controls.MenuItem();
            miFindReferences.Header = StringConsts.FindReferences;
            miFindReferences.Command = new RelayCommand(delegate
            {
                DoFindReferences();
            });
            miFindReferences.Name = "cmiFindReferences";
            miFindReferences.InputGestureText = "Shift + F12";

            InputBindings.Add(new KeyBinding(miFindReferences.Command, new KeyGesture(Key.F12, ModifierKeys.Shift, "Shift + F12")));

            miFindImplementations = new System.Windows.Controls.MenuItem();
            miFindImplementations.Header = StringConsts.FindImplementations;
            miFindImplementations.Command = new RelayCommand(delegate
            {
                DoFindImplementations();
            });
            miFindImplementations.Name = "cmiFindImplementations";
            miFindImplementations.InputGestureText = "Ctrl + Shift + F12";

            InputBindings.Add(new KeyBinding(miFindImplementations.Command, new KeyGesture(Key.F12, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl + Shift + F12")));

            // The debug items are added after the base menu's items, behind a separator.
            DefaultMenu.Items.Add(new Separator());
            DefaultMenu.Items.Add(miToggleBreakpoint);
            DefaultMenu.Items.Add(miSetNextStatement);
            DefaultMenu.Items.Add(miGotoDefinition);
            DefaultMenu.Items.Add(miFindReferences);
            DefaultMenu.Items.Add(miFindImplementations);

            // Visibility is worked out again on each opening, so later changes to AllowedActions
            // apply the next time the menu is shown.
            DefaultMenu.Opened += DefaultMenu_Opened;

            // Sets the headers again through the same path that Localize uses.
            LoadFromResource();
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/DoSetNextStatement/*'/>
        protected void DoSetNextStatement()
        {
            // Only raises the event. With no subscriber, choosing the menu item has no effect.
            if (SetNextStatement != null)
                SetNextStatement(this, EventArgs.Empty);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/DoGotoDefinition/*'/>
        protected void DoGotoDefinition()
        {
            // Unlike JumpToDeclaration, there is no fallback when nobody has subscribed.
            if (GotoDefinition != null)
                GotoDefinition(this, EventArgs.Empty);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/DoFindReferences/*'/>
        protected void DoFindReferences()
        {
            if (FindAllReferences != null)
                FindAllReferences(this, EventArgs.Empty);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/DoFindImplementations/*'/>
        protected void DoFindImplementations()
        {
            if (FindAllImplementations != null)
                FindAllImplementations(this, EventArgs.Empty);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/BreakpointsChanged/*'/>
        protected virtual void BreakpointsChanged(int deltaY)
        {
            // deltaY is the number of lines inserted (positive) or removed (negative) at the
            // caret. Breakpoints below the caret must follow their code.
            if (Debugger == null)
                return;

            // Case-insensitive comparison here, while UpdateBreakpoints compares case-sensitively.
            var breakpoints = Debugger.Breakpoints.Breakpoints.Where(
                breakpoint => string.Compare(
                    breakpoint.FilePath,
                    FileName,
                    true) == 0).ToArray();

            if (!breakpoints.Any())
                return;

            var needUpdate = false;

            // The first pass only checks whether any breakpoint would move. UpdatePos changes a
            // local copy, so nothing is stored, and an edit that moves no breakpoint opens no
            // update batch.
            foreach (var breakpoint in breakpoints)
            {
                var breakpointPos = GetBreakpointPosition(breakpoint);

                if (Range.UpdatePos(
                    Position.X,
                    Position.Y,
                    0,
                    deltaY,
                    ref breakpointPos,
                    false))
                {
                    needUpdate = true;
                    break;
                }
            }

            if (!needUpdate)
                return;

            // The batch keeps BreakpointDeleted from clearing styles during the remove and re-add
            // pairs below. EndUpdate runs even if a call throws.
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (var breakpoint in breakpoints)
                {
                    var breakpointPos = GetBreakpointPosition(breakpoint);

                    if (Range.UpdatePos(
                        Position.X,
                        Position.Y,
                        0,
                        deltaY,
                        ref breakpointPos,
                        false))
                    {
                        // A breakpoint is moved by removing it and adding a new one at the new
                        // line, so other settings it held are not carried over here.
                        Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
                        Debugger.Breakpoints.AddBreakpoint(breakpoint.FilePath, breakpointPos.Y + 1);
                    }
                }
            }
            finally
            {
                Debugger.Breakpoints.EndUpdate();
            }
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/BreakpointsDeleted/*'/>
        protected virtual void BreakpointsDeleted(Rectangle rect)
        {
            if (Debugger == null)
                return;

            var breakpoints = Debugger.Breakpoints.Breakpoints.Where(
                breakpoint => breakpoint.LineNumber - 1 >= rect.Top && breakpoint.LineNumber - 1 < rect.Bottom
                    && string.Compare(breakpoint.FilePath, FileName, true) == 0).ToArray();

            if (!breakpoints.Any())
                return;

            // Removals are batched, so BreakpointDeleted does not react to each one.
            Debugger.Breakpoints.BeginUpdate();
            try
            {
                foreach (var breakpoint in breakpoints)
                    Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
            }
            finally
            {
                Debugger.Breakpoints.EndUpdate();
            }
        }

        /// <inheritdoc />
        protected override void PositionChanged(UpdateReason reason, int deltaX, int deltaY)
        {
            // Only vertical moves shift breakpoints, and they are moved before the base class
            // handles the change.
            if (deltaY != 0)
                BreakpointsChanged(deltaY);
            base.PositionChanged(reason, deltaX, deltaY);
        }

        /// <inheritdoc />
        protected override void BlockDeleting(Rectangle rect)
        {
            // Breakpoints in the block are removed before the base deletes the text, while the
            // rows still match the breakpoint lines.
            BreakpointsDeleted(rect);
            base.BlockDeleting(rect);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/OnDebuggerChanged/*'/>
        protected virtual void OnDebuggerChanged(
            IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            // oldValue is not used. The UI is rebuilt for the new debugger, or breakpoints are
            // redrawn from it.
            UpdateSingleEditorDebuggingUI(newValue);
        }

        /// <inheritdoc />
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // With no selection, the caret jumps to the right-clicked spot, so Toggle Breakpoint
            // and the other caret-based commands act on the clicked line. An existing selection
            // keeps the caret where it is.
            if (Selection.SelectionLength == 0)
            {
                Position = ScreenToText(Mouse.GetPosition(this));
            }

            base.OnContextMenuOpening(e);
        }

        /// <include file='Docs/CodeEdit.xml' path='Docs/ToggleCommandClick/*'/>
        protected void ToggleCommandClick()
        {
            // Passes true, so F9 and the menu item can also remove a breakpoint that sits on the
            // start line of the caret's statement.
            ToggleBreakpoint(true);

            // Raised after every toggle attempt, even when ToggleBreakpoint returned without
            // changes.
            if (BreakpointToggle != null)
                BreakpointToggle(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        protected override bool OnNeedCompletion(CodeCompletionArgs e)
        {
            // Quick info is taken over only while the debugger is stopped at a break. In that case
            // the method always returns true and the base never handles the request.
            if (e.CompletionType == CodeCompletionType.QuickInfo
                && debugger != null
                && debugger.State == DebuggerState.Break)
            {
                var quickInfo = e.Provider as IQuickInfo;
                // The expression is empty when the provider is not an IQuickInfo or its symbol
                // cannot be evaluated.
                var expression = quickInfo != null && quickInfo.CanEvaluateSymbol
                    ? quickInfo.Symbol : string.Empty;

                // A new tip or evaluation needs a non-empty expression that differs from the
                // pending one and a started debugger. Otherwise the completion timer is turned
                // off, so the same request does not fire again.
                if (!string.IsNullOrEmpty(expression) && quickInfoExpression != expression
                    && debugger.IsStarted)
                {
                    if (DataTipsEnabled)
                        ShowDataTip(e, expression);
                    else
                    {
                        // Evaluation runs asynchronously. Marking the request handled stops the
                        // default quick info, and Evaluate shows its own result later.
                        isQuickInfo = e.Notify;
                        quickInfoExpression = expression;
                        Evaluate(expression);
                        e.Handled = true;
                    }
                }
                else
                    DisableCodeCompletionTimer();

                return true;
            }

            return base.OnNeedCompletion(e);
        }

        /// <summary>
        /// Shows a data tip.
        /// </summary>
        /// <param name="e">Code completion arguments.</param>
        /// <param name="text">The data tip text.</param>
        protected virtual void ShowDataTip(CodeCompletionArgs e, string text)
        {
            // A new tip is shown only when there is none, the current one is hidden, or the
            // expression differs.
            if (dataTip == null || dataTip.State == DataTipState.Hidden
                || dataTip.Parameters.Expression != text)
            {
                // Mouse position in screen coordinates, to compare with the open tip's screen
                // bounds.
                var point = PointToScreen(Mouse.GetPosition(this));

                if (dataTip != null && dataTip.State != DataTipState.Hidden)
                {
                    // While the pointer is over the visible tip or within 5 units of it, the tip
                    // stays open, so the user can move onto it without it being replaced.
                    if (dataTip.ScreenBounds.Inflated(5).Contains(point))
                        return;
                }

                // The old tip is closed before a new one opens, so only one tip from this editor
                // is open at a time.
                if (dataTip != null)
                    dataTip.Close();
                dataTip = DataTip.Show(GetDataTipParameters(text));

                var editTheme = EffectiveVisualTheme;

                if (editTheme != null)
                {
                    dataTip.CurrentTheme = editTheme.GetDataTipTheme();
                }

                // Add-to-watch requests from the tip are passed on through AddToWatchClick.
                dataTip.AddWatchRequested += DataTip_AddWatchRequested;
            }
        }

        /// <summary>
        /// Gets <see cref="DataTipShowParameters"/> to use in <see cref="DataTip.Show"/>.
        /// </summary>
        /// <param name="text">An expression.</param>
        protected virtual DataTipShowParameters GetDataTipParameters(string text)
        {
            // The point under the mouse is snapped to a text position and changed back to screen
            // coordinates, then shifted by one wide space and one line height. This places the tip
            // below and to the right of the hovered character cell.
            return new DataTipShowParameters(
                    this,
                    Debugger,
                    text,
                    TextToScreen(ScreenToText(Mouse.GetPosition(this)))
                        + new Vector(WideSpaceWidth, LineHeight),
                    DataTipEvaluationMode.Value,
                    customPainter: null);
        }

        /// <inheritdoc />
        protected override void UpdateMenu()
        {
            base.UpdateMenu();

            // Toggling needs a debugger, and setting the next statement also needs it stopped at a
            // break.
            miToggleBreakpoint.IsEnabled = Debugger != null;
            miSetNextStatement.IsEnabled = Debugger != null && Debugger.State ==
                DebuggerState.Break;
        }

        /// <summary>
        /// The parameter hides the debugger field. Both callers pass the instance that the field
        /// already holds.
        /// </summary>
        private void UpdateSingleEditorDebuggingUI(IScriptDebuggerBase debugger)
        {
            if (singleEditorDebuggerUIController != null)
            {
                // Setting the old controller's Debugger to null detaches it before it is dropped,
                // so two controllers never drive this editor.
                singleEditorDebuggerUIController.Debugger = null;
                singleEditorDebuggerUIController = null;
            }

            if (SingleEditorDebuggingUI && debugger != null)
            {
                // The container presents this editor as the only one, so the controller sends
                // every file request here.
                var container = new SingleEditorDebugEditContainer(this, this.debugger);

                singleEditorDebuggerUIController = new DebuggerUIController(Dispatcher, container);
                singleEditorDebuggerUIController.Debugger = debugger;
            }
            else
                UpdateBreakpoints();
        }

        /// <summary>
        /// async void: every exception from the evaluation is caught below, because nothing awaits
        /// this method. The default token means the request cannot be cancelled.
        /// </summary>
        private async void Evaluate(string text)
        {
            ExpressionEvaluationResult result;

            try
            {
                result = await debugger.EvaluateExpressionAsync(
                    new ExpressionEvaluationRequest(text),
                    default(CancellationToken));
            }
            catch (Exception)
            {
                // On failure the pending expression is cleared only if it is still this one, so a
                // newer request is not wiped out.
                Dispatcher.Invoke(() =>
                {
                    if (quickInfoExpression == text)
                        quickInfoExpression = string.Empty;
                });
                return;
            }

            // When isQuickInfo is false, the result is dropped.
            if (isQuickInfo)
            {
                Dispatcher.Invoke(() =>
                {
                    // A result whose expression no longer equals the pending one is out of date
                    // and is ignored.
                    if (result.Result != null && result.Expression == quickInfoExpression)
                    {
                        var value = result.Result.Value;

                        isQuickInfo = false;
                        IListMembers list = new ListMembers();
                        var member = list.AddListMember();

                        // Shows the result as one quick-info entry. For example, expression
                        // "count" with value 3 shows "count = 3".
                        member.Name = string.Format(
                            "{0} = {1}", result.Expression, value);

                        quickInfoExpression = string.Empty;

                        // Calls the base directly, so this override does not intercept its own
                        // quick-info request.
                        base.OnNeedCompletion(new CodeCompletionArgs
                        {
                            Provider = list, NeedShow = true,
                        });
                    }
                });
            }
        }

        private Point GetBreakpointPosition(Breakpoint breakpoint)
        {
            var result = new Point(0, breakpoint.LineNumber - 1);

            if (debugger != null && (debugger.Capabilities & DebuggerCapabilities.ActiveStatements) != 0)
            {
                var style = Source.LineStyles.GetLineStyle(result.Y, BreakpointStyle);
                var range = style?.Range;

                if (range != null)
                {
                    // A style range that starts on an earlier line leaves the column at 0.
                    if (range.StartPoint.Y == result.Y)
                        result.X = range.StartPoint.X;
                }
            }

            return result;
        }

        private void Gutter_Click(object sender, EventArgs e)
        {
            // Passes false, so a click inside a statement whose start line already has a
            // breakpoint leaves it in place.
            ToggleBreakpoint(false);

            if (BreakpointToggle != null)
                BreakpointToggle(this, EventArgs.Empty);
        }

        private void DefaultMenu_Opened(object sender, EventArgs e)
        {
            // Each item is shown only while its flag is set in AllowedActions. Hidden items still
            // respond to their key bindings.
            miSetNextStatement.Visibility =
                (AllowedActions & AllowedActions.SetNextStatement) != 0
                ? Visibility.Visible : Visibility.Collapsed;

            miFindImplementations.Visibility =
                (AllowedActions & AllowedActions.FindAllImplementations) != 0
                ? Visibility.Visible : Visibility.Collapsed;

            miFindReferences.Visibility =
                (AllowedActions & AllowedActions.FindAllReferences) != 0
                ? Visibility.Visible : Visibility.Collapsed;

            miGotoDefinition.Visibility =
                (AllowedActions & AllowedActions.GotoDefinition) != 0
                ? Visibility.Visible : Visibility.Collapsed;

            miToggleBreakpoint.Visibility =
                (AllowedActions & AllowedActions.BreakpointToggle) != 0
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DataTip_AddWatchRequested(object sender, AddToWatchClickEventArgs e)
        {
            // Raised again with the editor as sender and the tip's arguments unchanged.
            if (AddToWatchClick != null)
                AddToWatchClick(this, e);
        }

        private void LoadFromResource()
        {
            // With no default menu, there are no headers to update.
            if (DefaultMenu == null)
                return;

            miToggleBreakpoint.Header = StringConsts.ToggleBreakpoint;
            miSetNextStatement.Header = StringConsts.SetNextStatement;
            miGotoDefinition.Header = StringConsts.GotoDefinition;
            miFindReferences.Header = StringConsts.FindReferences;
            miFindImplementations.Header = StringConsts.FindImplementations;
        }

        /// <summary>
        /// A container of exactly one editor for DebuggerUIController. Every editor lookup returns
        /// that editor whatever the file name, and the events discard their handlers.
        /// </summary>
        private class SingleEditorDebugEditContainer : IDebugEditContainer
        {
            private IDebugEdit edit;

            private IScriptDebuggerBase debugger;

            public SingleEditorDebugEditContainer(IDebugEdit edit, IScriptDebuggerBase debugger)
            {
                this.edit = edit;
                this.debugger = debugger;
            }

            public event EventHandler<DebugEditRequestedEventArgs> EditorRequested
            {
                // Handlers are dropped, so subscribers never get notified from this container.
                add
                {
                }

                remove
                {
                }
            }

            public event EventHandler<DebugEditCommandExecutedEventArgs> CommandExecuted
            {
                add
                {
                }

                remove
                {
                }
            }

            public IReadOnlyCollection<IDebugEdit> Editors
            {
                get
                {
                    // A new one-element array is built on each read.
                    return new IDebugEdit[] { edit };
                }
            }

            public IDebugEdit ActiveEditor
            {
                get
                {
                    return edit;
                }
            }

            public IScriptDebuggerBase Debugger
            {
                get
                {
                    return debugger;
                }

                set
                {
                    debugger = value;
                }
            }

            /// <summary>
            /// Closing a file has no effect, because the one editor always stays.
            /// </summary>
            public void CloseFile(string fileName)
            {
            }

            public IDebugEdit TryActivateEditor(string fileName)
            {
                // Returns this editor for any file name, including files it does not hold.
                return edit;
            }

            public IDebugEdit TryGetEditorByFileName(string fileName)
            {
                return edit;
            }
        }
    }
}
