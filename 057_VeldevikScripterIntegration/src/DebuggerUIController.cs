/*
 * Bridges a script debugger to open editors and debugger panels. It subscribes to events from the
 * debugger, its breakpoints, the editor container and the panels, and reacts to them: it marks or
 * clears the current execution line and stack frame, makes editors read-only while the script
 * runs, refreshes panels and navigates to source locations. Setting Debugger or DebuggerPanels
 * moves the event subscriptions from the old instance to the new one. Debugger events are
 * marshalled onto the owner control's thread. The last stop position and the last switched frame
 * are remembered so their editor markers can be cleared later.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;

using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Editor.Common;

using Veldevik.Syntax;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI;

namespace Veldevik.Scripter.Integration
{
    /// <summary>
    /// Used to connect <see cref="IScriptDebugger"/> instance to
    /// <see cref="IDebugEditContainer"/> and <see cref="IDebuggerPanels"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Represents a layer between a script debugger and <see cref="IDebugEditContainer"/>,
    /// <see cref="IDebuggerPanels"/>. Use this class to take care of synchronization and other
    /// details, related to script debugger UI appearance.
    /// </para>
    /// <para>
    /// Set <see cref="Debugger"/>, <see cref="DebuggerPanels"/> properties
    /// to enable proper UI appearance handling.
    /// </para>
    /// </remarks>
    public class DebuggerUIController
    {
        /// <summary>
        /// Control whose Invoke and BeginInvoke run debugger event handlers on its UI thread.
        /// </summary>
        private readonly Control owner;
        /// <summary>
        /// Finds or opens editors by file name, and raises CommandExecuted for go-to-definition and
        /// the find commands.
        /// </summary>
        private readonly IDebugEditContainer editorContainer;

        /// <summary>
        /// Where the debugger last stopped. It is set in the stopped handler and passed to
        /// SwitchStackFrame. It is reset to null when a session starts, when execution resumes and
        /// when debugging stops, so its markers are cleared only once.
        /// </summary>
        private ExecutionPosition executionPosition;

        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Fallback command handler, rebuilt for each debugger. OnException uses it when
        /// CommandsListener is null or returns false.
        /// </summary>
        private IDebuggerUICommands defaultCommands;
        private IDebuggerPanels debuggerPanels;
        /// <summary>
        /// Last frame shown through SwitchStackFrame. ClearStackFrame removes its marker before
        /// another frame is shown or when debugging stops.
        /// </summary>
        private StackFrame stackFrame;

        /// <summary>
        /// Creates new DebuggerUIController object.
        /// </summary>
        /// <param name="owner">Control that contains objects (<c>owner.Handle</c> is used
        /// as synchronizing object for multithreading).</param>
        /// <param name="editorContainer">Used to keep track of editor instances. Must be
        /// thread-safe.</param>
        public DebuggerUIController(
            Control owner,
            IDebugEditContainer editorContainer)
        {
            // Both arguments are required; a null argument throws before any event is wired.
            this.owner = owner ??
                throw new ArgumentNullException("owner");

            this.editorContainer = editorContainer ??
                throw new ArgumentNullException("editorContainer");

            // This subscription lasts as long as the controller; nothing in this class removes it.
            this.editorContainer.CommandExecuted +=
               EditorContainer_CommandExecuted;

            // use default settings with null debugger
            defaultCommands =
                new DefaultDebuggerUICommands(null);
        }

        /// <summary>
        /// Gets/sets <see cref="IScriptDebugger"/> which is connected to this UI handler.
        /// </summary>
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Assigning the instance already held does nothing, so one debugger never gets its
                // handlers twice.
                if (debugger != value)
                {
                    var oldValue = debugger;
                    debugger = value;

                    // The default commands are rebuilt before OnDebuggerChanged runs, so overrides
                    // already see commands bound to the new debugger.
                    defaultCommands =
                        new DefaultDebuggerUICommands(debugger);

                    OnDebuggerChanged(oldValue);
                }
            }
        }

        /// <summary>
        /// Gets/sets <see cref="IDebuggerPanels"/> instance.
        /// </summary>
        public IDebuggerPanels DebuggerPanels
        {
            get
            {
                return debuggerPanels;
            }
            set
            {
                // Only a different instance is processed. Handlers move from the old panel set to
                // the new one, and a null on either side just skips that half.
                if (debuggerPanels != value)
                {
                    var oldValue = debuggerPanels;
                    debuggerPanels = value;

                    if (oldValue != null)
                    {
                        oldValue.CallStack.CallStackClick
                            -= CallStack_CallStackClick;

                        oldValue.ActivePanelsChanged -=
                            DebuggerPanels_ActivePanelsChanged;

                        oldValue.Locals.AddToWatchClick
                            -= Locals_AddToWatchClick;

                        oldValue.Errors.ErrorClick
                            -= Errors_ErrorClick;

                        oldValue.FindResults.FindResultClick
                            -= FindResults_FindResultClick;
                    }

                    if (debuggerPanels != null)
                    {
                        debuggerPanels.CallStack.CallStackClick
                            += CallStack_CallStackClick;

                        debuggerPanels.ActivePanelsChanged +=
                            DebuggerPanels_ActivePanelsChanged;

                        debuggerPanels.Locals.AddToWatchClick
                            += Locals_AddToWatchClick;

                        debuggerPanels.Errors.ErrorClick
                            += Errors_ErrorClick;

                        debuggerPanels.FindResults.FindResultClick
                            += FindResults_FindResultClick;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets an object that listens for some particular commands from UI.
        /// </summary>
        public IDebuggerUICommands CommandsListener
        {
            // Optional. When set, OnException asks it first, and a true result means the default
            // evaluation does not run.
            get;
            set;
        }

        /// <summary>
        /// Called when <see cref="Debugger"/> property changes.
        /// </summary>
        /// <param name="oldValue">The older value of <see cref="Debugger"/> property.</param>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue)
        {
            // Each handler removed here matches one added below, so switching debuggers leaves no
            // handlers on the old instance.
            if (oldValue != null)
            {
                oldValue.Breakpoints.BreakpointStateChanged
                    -= Breakpoints_BreakpointStateChanged;

                oldValue.Breakpoints.BreakpointRemoved
                    -= Breakpoints_BreakpointRemoved;

                oldValue.StackFrameSwitched
                    -= Debugger_StackFrameSwitched;

                oldValue.DebuggingStarted
                    -= Debugger_DebuggingStarted;

                oldValue.DebuggingStopped
                    -= Debugger_DebuggingStopped;

                oldValue.StateChanged
                    -= Debugger_StateChanged;

                oldValue.ExecutionStopped
                    -= Debugger_ExecutionStopped;

                oldValue.ExecutionResumed
                    -= Debugger_ExecutionResumed;

                oldValue.BeforeContinue -=
                    Debugger_BeforeContinue;

                oldValue.BeforeStep -=
                    Debugger_BeforeStep;

                oldValue.BeforeStop -=
                    Debugger_BeforeStop;

				// With a null ScriptRun, no script error handler is attached or removed.
				if (oldValue.ScriptRun != null)
				{
					oldValue.ScriptRun.ScriptError -= ScriptRun_ScriptError;
				}
            }

            // Reads the property, which already holds the new value; the local shadows the field
            // of the same name.
            var debugger = Debugger;
            if (debugger != null)
            {
                debugger.Breakpoints.BreakpointStateChanged
                    += Breakpoints_BreakpointStateChanged;

                debugger.Breakpoints.BreakpointRemoved
                    += Breakpoints_BreakpointRemoved;

                debugger.StackFrameSwitched
                    += Debugger_StackFrameSwitched;

                debugger.DebuggingStarted
                    += Debugger_DebuggingStarted;

                debugger.DebuggingStopped
                    += Debugger_DebuggingStopped;

                debugger.StateChanged
                    += Debugger_StateChanged;

                debugger.ExecutionStopped
                    += Debugger_ExecutionStopped;

                debugger.ExecutionResumed
                    += Debugger_ExecutionResumed;

                debugger.BeforeContinue +=
                    Debugger_BeforeContinue;

                debugger.BeforeStep +=
                    Debugger_BeforeStep;

                debugger.BeforeStop +=
                    Debugger_BeforeStop;

				if (debugger.ScriptRun != null)
				{
					debugger.ScriptRun.ScriptError += ScriptRun_ScriptError;
				}
			}
        }

        /// <summary>
        /// Called when <see cref="Debugger"/> object raise <see cref="Debugger.ExecutionResumed"/>
        /// event.
        /// </summary>
        /// <param name="e"><see cref="ExecutionResumedEventArgs"/> object that contains
        /// event data.</param>
        protected virtual void OnDebuggerExecutionResumed(ExecutionResumedEventArgs e)
        {
        }

        /// <summary>
        /// Called when <see cref="Debugger"/> object raise <see cref="Debugger.ExecutionStopped"/>
        /// event.
        /// </summary>
        /// <param name="e"><see cref="ExecutionStoppedEventArgs"/> object that contains
        /// event data.</param>
        protected virtual void OnDebuggerExecutionStopped(ExecutionStoppedEventArgs e)
        {
        }

        /// <summary>
        /// Raises when <see cref="Debugger"/> state changes.
        /// </summary>
        protected virtual void OnDebuggerStateChanged(DebuggerStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when current debugging session is finishing.
        /// </summary>
        /// <param name="e">An object that contains event data.</param>
        protected virtual void OnDebuggingStopped(DebuggingStoppedEventArgs e)
        {
        }

        /// <summary>
        /// This method is called when debugger is paused, so UI can perform some
        /// operation when exception occurs. Default implementation executes
        /// <c>EvaluateCurrentException</c> method from <see cref="CommandsListener"/>
        /// object (if not null).
        /// </summary>
        /// <param name="e">Contains event data.</param>
        protected virtual void OnException(ExecutionStoppedEventArgs e)
        {
            // The dialog text is built from the exception's type and message. Yes asks
            // CommandsListener first, and the default command runs only when the listener is
            // absent or returns false. No does nothing.
            string text = string.Format(StringConsts.EvaluateException + "\n",
                    e.Exception.ExceptionType + "\n", e.Exception.Message);

            string caption = StringConsts.UnhandledException;

            DialogResult res = MessageBoxHandler.Show(text, caption,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (res == DialogResult.Yes)
            {
                if (CommandsListener != null &&
                    CommandsListener.EvaluateCurrentException())
                    return;

                defaultCommands.EvaluateCurrentException();
            }
        }

        /// <summary>
        /// Handles the commands raised by editors. Results go to the find-results panel. With
        /// several hits that panel is focused; with exactly one, the editor jumps straight to it.
        /// For example, 3 references focus the panel, while 1 reference calls
        /// NavigateToRange(references[0]).
        /// </summary>
        private void EditorContainer_CommandExecuted(object sender, DebugEditCommandExecutedEventArgs e)
        {
            switch (e.Command)
            {
                case DebugEditCommand.GotoDefinition:
                    GoToDefinition(e.DebugEdit);
                    break;

                case DebugEditCommand.FindReferences:
                    // A fresh list for each request. FindReferences fills it and returns its
                    // count, which is 0 when the editor has no syntax parser.
                    IRangeList references = new RangeList();
                    if (FindReferences(e.DebugEdit, references) > 0)
                    {
                        if (DebuggerPanels != null)
                        {
                            DebuggerPanels.FindResults.AddFindResults(references);
                            if (references.Count > 1)
                            {
                                DebuggerPanels.FocusPanel(DebuggerPanelKinds.FindResults);
                            }
                            else NavigateToRange(references[0] as IFileRange);
                        }
                        else NavigateToRange(references[0] as IFileRange);
                    }
                    break;

                case DebugEditCommand.FindImplementations:
                    IRangeList implementations = new RangeList();
                    // When no implementations are found, or the editor has no parser, this falls
                    // back to going to the definition.
                    if (FindImplementations(e.DebugEdit, implementations) > 0)
                    {
                        if (DebuggerPanels != null)
                        {
                            DebuggerPanels.FindResults.AddFindResults(implementations);
                            if (implementations.Count > 1)
                            {
                                DebuggerPanels.FocusPanel(DebuggerPanelKinds.FindResults);
                            }
                            else NavigateToRange(implementations[0] as IFileRange);
                        }
                        else NavigateToRange(implementations[0] as IFileRange);
                    }
                    else
                    {
                        GoToDefinition(e.DebugEdit);
                    }
                    break;
            }
        }

        /// <summary>
        /// Any script error brings the Errors panel forward; the event data is not read.
        /// </summary>
        private void ScriptRun_ScriptError(object sender, ScriptErrorEventArgs e)
        {
			if (debuggerPanels == null)
				return;

			debuggerPanels.FocusPanel(DebuggerPanelKinds.Errors);
        }

        private void Errors_ErrorClick(object sender, ErrorClickEventArgs e)
        {
            NavigateToCompilationError(e.Error);
        }

        /// <summary>
        /// Diagnostics without a file name are ignored. Otherwise the file's editor is opened if
        /// needed and scrolled so that Column (X) and Line (Y) are visible.
        /// </summary>
        private void NavigateToCompilationError(ScriptCompilationDiagnostic error)
        {
            if (!string.IsNullOrEmpty(error.FileName))
            {
                var editor = editorContainer.TryActivateEditor(error.FileName);
                if (editor != null)
                {
                    editor.MakeVisible(new Point(error.Column, error.Line), true);
					editor.Focus();
				}
            }
        }

        private void FindResults_FindResultClick(object sender, FindResultClickEventArgs e)
        {
            NavigateToRange(e.FileRange);
        }

        /// <summary>
        /// Uses StartPoint with X as the column and Y as the line. A null range is ignored; one
        /// arises when a list element is not an IFileRange.
        /// </summary>
        private void NavigateToRange(IFileRange range)
        {
            if (range != null && !string.IsNullOrEmpty(range.FileName))
            {
                var debugEdit = editorContainer.TryActivateEditor(range.FileName);
                if (debugEdit != null)
                {
                    debugEdit.MakeVisible(new Point(range.StartPoint.X, range.StartPoint.Y), true);
                    debugEdit.Focus();
                }
            }
        }

        /// <summary>
        /// Empty expressions are ignored. A non-empty one is added to Watches, and then the Watches
        /// panel is focused.
        /// </summary>
        private void Locals_AddToWatchClick(object sender, AddToWatchClickEventArgs e)
        {
            if (DebuggerPanels == null)
                return;

            if (!string.IsNullOrEmpty(e.Expression))
            {
                DebuggerPanels.Watches.AddWatch(e.Expression, true, true);
                DebuggerPanels.FocusPanel(DebuggerPanelKinds.Watches);
            }
        }

        /// <summary>
        /// Refreshes when panels are shown or hidden, so a newly shown panel gets current data.
        /// </summary>
        private void DebuggerPanels_ActivePanelsChanged(object sender, EventArgs e)
        {
            UpdateDebugPanels();
        }

        /// <summary>
        /// Stop, step and continue all cancel pending locals and watch evaluations before the
        /// debugger leaves the paused state.
        /// </summary>
        private void Debugger_BeforeStop(object sender, EventArgs e)
        {
            CancelLocalsAndWatchesEvaluation();
        }

        private void Debugger_BeforeStep(object sender, EventArgs e)
        {
            CancelLocalsAndWatchesEvaluation();
        }

        private void Debugger_BeforeContinue(object sender, EventArgs e)
        {
            CancelLocalsAndWatchesEvaluation();
        }

        /// <summary>
        /// This is async void, so callers do not wait: the cancellation may still be running when
        /// the debugger proceeds. Locals are cancelled only while a session is started; watches are
        /// always cancelled.
        /// </summary>
        private async void CancelLocalsAndWatchesEvaluation()
        {
            if (DebuggerPanels == null)
                return;

            if (Debugger.IsStarted == true)
            {
                await DebuggerPanels.Locals.CancelEvaluationAsync();
            }

            await DebuggerPanels.Watches.CancelEvaluationAsync();
        }

        /// <summary>
        /// Works only when the editor is an ISyntaxEdit whose Lexer is an ISyntaxParser; otherwise
        /// it returns 0 and leaves the list untouched. The result is the list's total count after
        /// the parser adds matches for the caret position.
        /// </summary>
        private int FindReferences(IDebugEdit editor, IRangeList references)
        {
            var syntaxParser = (editor as ISyntaxEdit)?.Lexer as ISyntaxParser;

            if (syntaxParser != null)
            {
                syntaxParser.FindReferences(editor.Position, references, true);
                return references.Count;
            }

            return 0;
        }

        /// <summary>
        /// Same parser requirement and return rule as FindReferences, but for implementations.
        /// </summary>
        private int FindImplementations(IDebugEdit editor, IRangeList references)
        {
            var syntaxParser = (editor as ISyntaxEdit)?.Lexer as ISyntaxParser;

            if (syntaxParser != null)
            {
                syntaxParser.FindImplementations(editor.Position, references, true);
                return references.Count;
            }

            return 0;
        }

        /// <summary>
        /// Returns null when the editor has no parser, so GoToDefinition then does nothing.
        /// </summary>
        private SymbolLocation FindDeclaration(IDebugEdit editor)
        {
            var syntaxParser = (editor as ISyntaxEdit)?.Lexer as ISyntaxParser;

            if (syntaxParser != null)
            {
                return syntaxParser.FindDeclaration(editor.Position);
            }

            return null;
        }

        /// <summary>
        /// Moves the caret of the activated editor to the declaration's column and line by setting
        /// Position. It does not call MakeVisible or Focus as the other navigation does.
        /// </summary>
        private void GoToDefinition(IDebugEdit editor)
        {
            var location = FindDeclaration(editor);
            if (location != null && !string.IsNullOrEmpty(location.FileName))
            {
                var declarationEditor = editorContainer.TryActivateEditor(location.FileName);
                if (declarationEditor != null)
                {
                    declarationEditor.Position = new Point(location.Column, location.Line);
                }
            }
        }

		/// <summary>
		/// Refreshes only the active panels, in this order: call stack, locals, watches, threads.
		/// Call stack, locals and threads need a started session, and threads also need the
		/// ListThreadsInStopMode capability flag. Any exception, including one from the awaited
		/// debugger queries, is shown in a message box instead of escaping this async void method.
		/// </summary>
		private async void UpdateDebugPanels()
		{
			// Snapshot of the panels, so the checks below all test the same panel set even if the
			// property is reassigned during an await.
			var panels = DebuggerPanels;
			if (panels == null)
				return;
			try
			{
				if (panels.IsPanelActive(DebuggerPanelKinds.CallStack) &&
						Debugger?.IsStarted == true)
				{
					var callStack = panels.CallStack;
					// When the refresh starts on the UI thread, the continuation after each await
					// returns to it, so the panel updates run there.
					var result = await Debugger.GetStackFramesAsync();

					callStack.SetFrames(result.Frames);
				}

				if (panels.IsPanelActive(DebuggerPanelKinds.Locals) &&
						Debugger?.IsStarted == true)
				{
					var locals = panels.Locals;
					var result = await Debugger.GetVariablesInScopeAsync();

					locals.EvaluateVariables(result.VariableNames);
				}

				// Watches need no started check; the panel evaluates its own expressions.
				if (panels.IsPanelActive(DebuggerPanelKinds.Watches))
				{
					panels.Watches.EvaluateWatchExpressions();
				}

				if (panels.IsPanelActive(DebuggerPanelKinds.Threads) &&
						Debugger?.IsStarted == true &&
						(Debugger.Capabilities & DebuggerCapabilities.Threads) != 0)
				{
					var threads = panels.Threads;
					var result = await Debugger.GetThreadsAsync();

					threads.SetThreads(result.Threads);
				}

			}
			catch (Exception e)
			{
				MessageBoxHandler.Show(
					StringConsts.ErrorUpdatePanels + e);
			}
		}

		private void CallStack_CallStackClick(object sender, CallStackClickEventArgs e)
        {
            if (e.StackFrame == null || string.IsNullOrEmpty(e.StackFrame.File))
                return;

            // zero indexed line
            var editor = editorContainer.TryActivateEditor(e.StackFrame.File);
            if (editor != null)
            {
                editor.MakeVisible(new Point(0, (e.StackFrame.Line ?? 1) - 1), true);
                editor.Focus();
            }
        }

        /// <summary>
        /// Invoke blocks the debugger's thread until the editor has removed the breakpoint marker.
        /// Files with no open editor are skipped.
        /// </summary>
        private void Breakpoints_BreakpointRemoved(object sender, BreakpointEventArgs e)
        {
            Invoke(() =>
            {
                var debugEdit = TryGetEditorByFileName(e.Breakpoint.FilePath);
                if (debugEdit != null)
                {
                    debugEdit.BreakpointDeleted(e.Breakpoint);
                }
            });
        }

        /// <summary>
        /// Same pattern as removal: runs synchronously on the UI thread and reaches only an editor
        /// already open for the file.
        /// </summary>
        private void Breakpoints_BreakpointStateChanged(object sender, BreakpointEventArgs e)
        {
            Invoke(() =>
            {
                var debugEdit = TryGetEditorByFileName(e.Breakpoint.FilePath);
                if (debugEdit != null)
                {
                    debugEdit.BreakpointStateChanged(e.Breakpoint);
                }
            });
        }

        /// <summary>
        /// A new session starts with no remembered stop position. This handler runs without
        /// marshalling.
        /// </summary>
        private void Debugger_DebuggingStarted(object sender, DebuggingStartedEventArgs e)
        {
            executionPosition = null;
        }

        /// <summary>
        /// Synchronous marshal to the owner's thread; the calling thread waits until the action
        /// finishes.
        /// </summary>
        private void Invoke(Action action)
        {
            owner.Invoke((Delegate)action);
        }

        /// <summary>
        /// Asynchronous marshal; the caller continues without waiting.
        /// </summary>
        private void BeginInvoke(Action action)
        {
            owner.BeginInvoke((Delegate)action);
        }

        /// <summary>
        /// Editors are editable only while the debugger's State is None (no session); every other state makes
        /// all editors read-only.
        /// </summary>
        private void Debugger_StateChanged(object sender, DebuggerStateChangedEventArgs e)
        {
            Invoke(() =>
            {
                // set 'Read Only' mode for all editors
                foreach (IDebugEdit editor in editorContainer.Editors)
                {
                    editor.ReadOnly =
                        (Debugger.State != DebuggerState.None);
                }

                OnDebuggerStateChanged(e);
            });
        }

        private void Debugger_ExecutionResumed(object sender, ExecutionResumedEventArgs e)
        {
            Invoke(() =>
            {
                // The current-line marker is removed before subclasses see the resume.
                ClearExecutionPosition();
                OnDebuggerExecutionResumed(e);
            });
        }

        /// <summary>
        /// Uses BeginInvoke so the debugger's thread is not held while the exception dialog in
        /// OnException waits for the user. The steps run in order: start the panel refresh, record
        /// the position, mark the line in an editor that is already open, then activate that file's
        /// editor, opening it if needed.
        /// </summary>
        private void Debugger_ExecutionStopped(
            object sender, ExecutionStoppedEventArgs e)
        {
            BeginInvoke(() =>
            {
                // UpdateDebugPanels is async void. It runs up to its first await, and the rest
                // interleaves with the steps below.
                UpdateDebugPanels();

                // Stored even when it is null or has no file.
                executionPosition = e.Position;

                if (e.Position != null && !string.IsNullOrEmpty(e.Position.File))
                {
                    var debugEdit = TryGetEditorByFileName(e.Position.File);
                    debugEdit?.ExecutionStopped(e.Position);

                    editorContainer.TryActivateEditor(e.Position.File);
                }

                if (e.StopReason == ExecutionStopReason.Exception)
                {
                    OnException(e);
                }

                // Runs last, after the line marker and any exception dialog.
                OnDebuggerExecutionStopped(e);
            });
        }

        /// <summary>
        /// Both markers are cleared before subclasses see the end of the session.
        /// </summary>
        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            Invoke(() =>
            {
                ClearExecutionPosition();
                ClearStackFrame();
                OnDebuggingStopped(e);
            });
        }

        /// <summary>
        /// Clears the marker and forgets the frame, so a second call does nothing.
        /// </summary>
        private void ClearStackFrame()
        {
            if (stackFrame != null)
            {
                var debugEdit = TryGetEditorByFileName(stackFrame.File);
                if (debugEdit != null)
                {
                    debugEdit.ClearStackFrame(stackFrame);
                }

                stackFrame = null;
            }
        }

        /// <summary>
        /// Clears the marker and forgets the position, so a second call does nothing.
        /// </summary>
        private void ClearExecutionPosition()
        {
            if (executionPosition != null)
            {
                var debugEdit = TryGetEditorByFileName(executionPosition.File);
                if (debugEdit != null)
                {
                    debugEdit.ClearDebugStyles(executionPosition);
                    debugEdit.ClearDebugStyles(executionPosition);
                }

                executionPosition = null;
            }
        }

        /// <summary>
        /// Frames without a line number are ignored. On success, the previous frame's marker is
        /// removed first. The new frame is then remembered and shown, with the current execution
        /// position passed for context. A non-empty ErrorMessage is shown to the user instead, and
        /// the remembered frame stays.
        /// </summary>
        private void Debugger_StackFrameSwitched(object sender, StackFrameSwitchedEventArgs e)
        {
            Invoke(() =>
            {
                if (!e.Frame.Line.HasValue)
                    return;

                if (string.IsNullOrEmpty(e.ErrorMessage))
                {
                    ClearStackFrame();

                    // remember last stack frame
                    stackFrame = e.Frame;

                    var debugEdit = TryGetEditorByFileName(e.Frame.File);
                    if (debugEdit != null)
                    {
                        debugEdit.SwitchStackFrame(e.Frame, executionPosition);
                    }
                }
                else
                {
                    MessageBoxHandler.Show(e.ErrorMessage);
                }
            });
        }

        /// <summary>
        /// Returns null when no open editor holds the file. Unlike TryActivateEditor, it never
        /// opens one.
        /// </summary>
        private IDebugEdit TryGetEditorByFileName(string fileName)
        {
            var debugEdit = editorContainer.TryGetEditorByFileName(fileName);

            return debugEdit;
        }
    }
}
