/*
 * Connects a script debugger, a container of debug code editors and an optional set of debugger
 * panels, so that debugger events turn into editor highlights, panel refreshes and output
 * messages. Assigning Debugger moves every debugger and breakpoint event subscription from the old
 * object to the new one through OnDebuggerChanged. Assigning DebuggerPanels does the same for the
 * click events of the call stack, locals, errors and find-results panels. Editor commands arrive
 * through the container's CommandExecuted event and end in navigation, which activates the editor
 * for a file and scrolls it to a point. The execution position and the switched stack frame are
 * kept in fields, so their highlights can later be removed from the editor that shows them.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Veldevik.Syntax;
using MitaVo;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Represents object which supports basic scripter debug UI scenario.
    /// </summary>
    /// <remarks>
    /// In addition to <see cref="DebuggerUIController"/>
    /// this control uses various control panels, used to display or edit BreakPoints/CallStack etc.
    /// </remarks>
    public class DebuggerUIController : BaseObject
    {
        /// <summary>
        /// Gets the last reported exception info.
        /// </summary>
        public ExecutionStoppedEventArgs LastReportedExceptionInfo { get; set; }

        /// <summary>
        /// Gets or sets whether same exceptions are shown.
        /// </summary>
        /// <value>The default value is true.</value>
        /// <remarks>
        /// If this value is true and reported exception is the same where the debugger
        /// objectt is stopped before reporting, an exception will not be reported 
        /// if is already reported.
        /// </remarks>
        public bool SuppressSameException { get; set; } = true;

        /// <summary>
        /// Occurs when exception ocurred while running the script.
        /// </summary>
        /// <remarks>
        /// You can handle this event to show your own exception message.
        /// </remarks>
        public event EventHandler<HandledEventArgs<ExecutionStoppedEventArgs>>? ExceptionOccurred;
        
        /// <summary>
        /// Set once in the constructor; every editor lookup, activation and breakpoint refresh goes
        /// through this container.
        /// </summary>
        private readonly IDebugEditContainer editorContainer;
        /// <summary>
        /// Where execution last stopped. It is kept so ClearExecutionPosition can remove its
        /// highlight on resume or stop, and it is reset when a new debugging session starts.
        /// </summary>
        private ExecutionPosition? executionPosition;
        private IScriptDebuggerBase? debugger;
        /// <summary>
        /// Rebuilt whenever the debugger changes or non-null panels are assigned, because each
        /// command object holds the panels and debugger it was created with; Dlg_OnEvaluate falls
        /// back to it.
        /// </summary>
        private IDebuggerUICommands defaultCommands;
        private IDebuggerPanels? debuggerPanels;
        /// <summary>
        /// Frame the user switched to. Its highlight is cleared before another frame is stored and
        /// when debugging stops.
        /// </summary>
        private StackFrame? stackFrame;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebuggerUIController"/> object.
        /// </summary>
        public DebuggerUIController(object? owner, IDebugEditContainer editorContainer)
        {
            if (editorContainer is null)
                throw new ArgumentNullException(nameof(editorContainer));
            this.editorContainer = editorContainer;
            // Subscribed in the constructor and not removed anywhere in this class.
            editorContainer.CommandExecuted += EditorContainer_CommandExecuted;
            // Gives DefaultCommands a value before Debugger or DebuggerPanels is assigned; both
            // setters replace it.
            defaultCommands = new DefaultDebuggerUIControllerCommands(debuggerPanels, null);
        }

        /// <summary>
        /// Gets or sets the <see cref="IScriptDebuggerBase"/> object,
        /// which is used to debug scripts.
        /// </summary>
        /// <value>The <see cref="IScriptDebuggerBase"/> object to be used.</value>
        public IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                // Reassigning the same instance returns early, so handlers are never attached
                // twice to one debugger.
                if (debugger == value)
                    return;
                // The previous debugger is kept so OnDebuggerChanged can detach every handler from
                // it.
                var old = debugger;
                debugger = value;
                defaultCommands = new DefaultDebuggerUIControllerCommands(
                    debuggerPanels, debugger);
                OnDebuggerChanged(old);
            }
        }

        /// <summary>
        /// Gets the list of default debugger commands.
        /// </summary>
        public IDebuggerUICommands DefaultCommands => defaultCommands;

        /// <summary>
        /// Controls the debugging panels.
        /// </summary>
        public IDebuggerPanels? DebuggerPanels
        {
            get => debuggerPanels;
            set
            {
                // Same-instance assignment is ignored, which keeps click handlers from being added
                // twice.
                if (debuggerPanels == value)
                    return;
                IDebuggerPanels? old = debuggerPanels;
                debuggerPanels = value;
                // Handlers are removed from the old panels before any are added to the new ones,
                // so old panels stop driving this controller; each sub-panel is optional and is
                // checked for null.
                if (old != null)
                {
                    if (old.CallStack != null)
                        old.CallStack.CallStackClick -= CallStack_CallStackClick;
                    old.ActivePanelChanged -= DebuggerPanels_ActivePanelsChanged;
                    if (old.Locals != null)
                        old.Locals.AddToWatchClick -= Locals_AddToWatchClick;
                    if (old.Errors != null)
                        old.Errors.ErrorClick -= Errors_ErrorClick;
                    if (old.FindResults != null)
                        old.FindResults.FindResultClick -= FindResults_FindResultClick;
                }
                if (debuggerPanels != null)
                {
                    if (debuggerPanels.CallStack != null)
                        debuggerPanels.CallStack.CallStackClick += CallStack_CallStackClick;
                    debuggerPanels.ActivePanelChanged += DebuggerPanels_ActivePanelsChanged;
                    if (debuggerPanels.Locals != null)
                        debuggerPanels.Locals.AddToWatchClick += Locals_AddToWatchClick;
                    if (debuggerPanels.Errors != null)
                        debuggerPanels.Errors.ErrorClick += Errors_ErrorClick;
                    if (debuggerPanels.FindResults != null)
                        debuggerPanels.FindResults.FindResultClick += FindResults_FindResultClick;
                    // Only non-null panels rebuild the commands; assigning null keeps the commands
                    // created with the previous panels.
                    defaultCommands = new DefaultDebuggerUIControllerCommands(debuggerPanels, debugger);
                }
            }
        }

        /// <summary>
        /// Gets or sets listener which handles custom debugging commands.
        /// </summary>
        /// <value>The <see cref="IDebuggerUICommands"/> listener.</value>
        /// <remarks>
        /// Debugging commands that are not handled with
        /// <see cref="IDebuggerUICommands"/> listener will be handled by
        /// <see cref="DefaultCommands"/>.
        /// </remarks>
        public IDebuggerUICommands? CommandsListener { get; set; }

        /// <summary>
        /// Updates breakpoints in all debug editors.
        /// </summary>
        public void UpdateBreakpoints()
        {
            foreach (var ed in editorContainer.Editors)
                ed.UpdateBreakpoints();
        }

        /// <summary>
        /// Called before debugger object is changed.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldValue)
        {
            // Every handler attached below is removed here, including the ScriptRun error handler
            // when the old debugger has a ScriptRun.
            if (oldValue != null)
            {
                oldValue.Breakpoints.BreakpointStateChanged -= Breakpoints_BreakpointStateChanged;
                oldValue.Breakpoints.BreakpointRemoved -= Breakpoints_BreakpointRemoved;
                oldValue.StackFrameSwitched -= Debugger_StackFrameSwitched;
                oldValue.DebuggingStarted -= Debugger_DebuggingStarted;
                oldValue.DebuggingStopped -= Debugger_DebuggingStopped;
                oldValue.StateChanged -= Debugger_StateChanged;
                oldValue.ExecutionStopped -= Debugger_ExecutionStopped;
                oldValue.ExecutionResumed -= Debugger_ExecutionResumed;
                oldValue.DebuggerErrorOccured -= Debugger_DebuggerErrorOccurred;
                oldValue.BeforeContinue -= Debugger_BeforeContinue;
                oldValue.BeforeStep -= Debugger_BeforeStep;
                oldValue.BeforeStop -= Debugger_BeforeStop;
                if (oldValue.ScriptRun != null)
                    oldValue.ScriptRun.ScriptError -= ScriptRun_ScriptError;
            }
            // The Debugger setter stores the new value before calling this method, so the property
            // already returns the new debugger.
            var d = Debugger;
            if (d != null)
            {
                d.Breakpoints.BreakpointStateChanged += Breakpoints_BreakpointStateChanged;
                d.Breakpoints.BreakpointRemoved += Breakpoints_BreakpointRemoved;
                d.StackFrameSwitched += Debugger_StackFrameSwitched;
                d.DebuggingStarted += Debugger_DebuggingStarted;
                d.DebuggingStopped += Debugger_DebuggingStopped;
                d.StateChanged += Debugger_StateChanged;
                d.ExecutionStopped += Debugger_ExecutionStopped;
                d.ExecutionResumed += Debugger_ExecutionResumed;
                d.BeforeContinue += Debugger_BeforeContinue;
                d.BeforeStep += Debugger_BeforeStep;
                d.BeforeStop += Debugger_BeforeStop;
                d.DebuggerErrorOccured += Debugger_DebuggerErrorOccurred;
                if (d.ScriptRun != null)
                    d.ScriptRun.ScriptError += ScriptRun_ScriptError;
            }
            // Editors redraw their breakpoint markers once the subscriptions point at the new
            // debugger.
            UpdateBreakpoints();
        }

        /// <summary>
        /// Called when debugger execution was resumed.
        /// </summary>
        protected virtual void OnDebuggerExecutionResumed(ExecutionResumedEventArgs e)
        {
        }

        /// <summary>
        /// Called when debugger execution was stopped.
        /// </summary>
        protected virtual void OnDebuggerExecutionStopped(ExecutionStoppedEventArgs e)
        {
        }

        /// <summary>
        /// Called when debugger state has changed.
        /// </summary>
        protected virtual void OnDebuggerStateChanged(DebuggerStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when debugging has stopped.
        /// </summary>
        protected virtual void OnDebuggingStopped(DebuggingStoppedEventArgs e)
        {
        }

        /// <summary>
        /// Called when exception occurred in debugger object.
        /// </summary>
        protected virtual void OnException(ExecutionStoppedEventArgs e)
        {
            // With suppression on, a stop with the same position and exception as the last
            // reported one returns without output; any other stop becomes the new last report.
            // With suppression off, LastReportedExceptionInfo is not updated.
            if (SuppressSameException)
            {
                if (e.HasSamePositionAndException(LastReportedExceptionInfo))
                    return;
                LastReportedExceptionInfo = e;
            }
            Invoke(() =>
            {
                string msg;
                // ExceptionOccurred handlers see the stop first; setting Handled skips the output
                // message.
                if (ExceptionOccurred != null)
                {
                    var args = new HandledEventArgs<ExecutionStoppedEventArgs>(e);
                    ExceptionOccurred(this, args);
                    if (args.Handled)
                        return;
                }
                string? position = null;

                // The position part is added only when a position exists; StartLine 12,
                // StartColumn 5 and File "a.cs" give "Ln: 12, Ch: 5, File: a.cs" followed by a
                // newline.
                if (e.Position is not null)
                {
                    var line = e.Position?.StartLine;
                    var col = e.Position?.StartColumn;
                    position = $"Ln: {line}, Ch: {col}, File: {e.Position?.File}{Environment.NewLine}";
                }
                // A missing exception type or message is written as "Unknown" or "Unspecified".
                msg = $"\r\n \r\nError type: {e.Exception?.ExceptionType ?? "Unknown"}" +
                    $"{position}" +
                    $"\r\nError message: {e.Exception?.Message ?? "Unspecified"}\r\n ";
                // Uses the default focusPanel of true, so the Output panel is brought forward with
                // the message.
                WriteLineToOutput(msg);
            });
        }

        private void Dlg_OnEvaluate(object? sender, EventArgs e)
        {
            // CommandsListener gets the first chance; the default commands evaluate only when it
            // does not return true.
            if (CommandsListener?.EvaluateCurrentException() == true)
                return;
            defaultCommands.EvaluateCurrentException();
        }

        /// <summary>
        /// Handles commands raised by the editors. The find commands collect results into a new
        /// RangeList and then either list them in the panel or jump straight to the single result.
        /// </summary>
        private async void EditorContainer_CommandExecuted(
            object? sender,
            DebugEditCommandExecutedEventArgs e)
        {
            IRangeList references;
            switch (e.Command)
            {
                case DebugEditCommand.GotoDefinition:
                    GoToDefinition(e.DebugEdit);
                    break;

                case DebugEditCommand.FindReferences:
                    references = new RangeList();
                    await FindReferencesAsync(e.DebugEdit, references);
                    // Routing by count: with panels, 3 results focus the FindResults panel, while
                    // exactly 1 result is listed and also navigated to. Without panels the first
                    // result is opened. The cast gives null for a range that is not an IFileRange,
                    // and NavigateToRange ignores null.
                    if (references.Count > 0)
                    {
                        if (DebuggerPanels is not null)
                        {
                            DebuggerPanels.FindResults?.AddFindResults(references);
                            if (references.Count > 1)
                                DebuggerPanels.FocusPanel(DebuggerPanelKinds.FindResults);
                            else
                                NavigateToRange(references[0] as IFileRange);
                        }
                        else
                            NavigateToRange(references[0] as IFileRange);
                    }
                    break;

                case DebugEditCommand.FindImplementations:
                    references = new RangeList();
                    await FindImplementationsAsync(e.DebugEdit, references);
                    // Same routing as for references, except that an empty result falls back to
                    // going to the definition.
                    if (references.Count > 0)
                    {
                        if (DebuggerPanels is not null)
                        {
                            DebuggerPanels.FindResults?.AddFindResults(references);
                            if (references.Count > 1)
                                DebuggerPanels.FocusPanel(DebuggerPanelKinds.FindResults);
                            else
                                NavigateToRange(references[0] as IFileRange);
                        }
                        else
                            NavigateToRange(references[0] as IFileRange);
                    }
                    else
                    {
                        GoToDefinition(e.DebugEdit);
                    }
                    break;
            }
        }

        private void ScriptRun_ScriptError(object? sender, ScriptErrorEventArgs e)
        {
            // Without panels there is nowhere to show errors, so the event is ignored.
            if (debuggerPanels == null)
                return;
            // The Errors panel is focused only when at least one diagnostic has the Error kind;
            // warnings alone or a null list leave the focus unchanged.
            if (e.Errors?.Any(x => x.Kind == ScriptCompilationDiagnosticKind.Error) == true)
            {
                Invoke(() =>
                {
                    debuggerPanels.FocusPanel(DebuggerPanelKinds.Errors);
                });
            }
            return;
        }

        private void Errors_ErrorClick(object? sender, ErrorClickEventArgs e)
        {
            // A missing error becomes the default diagnostic, which then goes through the
            // file-name check in NavigateToCompilationError.
            NavigateToCompilationError(e.Error.GetValueOrDefault());
        }

        private void NavigateToCompilationError(ScriptCompilationDiagnostic error)
        {
            // Diagnostics without a file name, or whose file has no editor that can be activated,
            // are ignored.
            if (string.IsNullOrEmpty(error.FileName))
                return;
            var editor = editorContainer.TryActivateEditor(error.FileName);
            if (editor == null)
                return;
            // Column becomes X and line becomes Y, and both are passed to MakeVisible without
            // adjustment.
            var p = new Point(error.Column, error.Line);
            editor.MakeVisible(p, true);
            editor.Focus();
        }

        private void FindResults_FindResultClick(object? sender, FindResultClickEventArgs e)
        {
            NavigateToRange(e.FileRange);
        }

        /// <summary>
        /// Skips null ranges and ranges without a file name. Otherwise it activates the file's
        /// editor, scrolls to the range's start point and focuses the editor.
        /// </summary>
        private void NavigateToRange(IFileRange? range)
        {
            if (range == null)
                return;
            if (string.IsNullOrEmpty(range.FileName))
                return;
            var editor = editorContainer.TryActivateEditor(range.FileName);
            if (editor == null)
                return;
            var p = new Point(range.StartPoint.X, range.StartPoint.Y);
            editor.MakeVisible(p, true);
            editor.Focus();
        }

        private void Locals_AddToWatchClick(object? sender, AddToWatchClickEventArgs e)
        {
            if (DebuggerPanels == null)
                return;
            // Null or empty expressions are ignored; a real one is added as a watch and the
            // Watches panel is focused.
            if (e.Expression != null && e.Expression != string.Empty)
            {
                DebuggerPanels.Watches?.AddWatch(e.Expression, true, true);
                DebuggerPanels.FocusPanel(DebuggerPanelKinds.Watches);
            }
        }

        private void DebuggerPanels_ActivePanelsChanged(object? sender, EventArgs e)
        {
            // A change of the active panel refreshes whichever panels are now active.
            UpdateDebugPanels();
        }

        /// <summary>
        /// Writes specified string to output panel.
        /// </summary>
        /// <param name="s">String to write.</param>
        public void WriteLineToOutput(string? s, bool focusPanel = true)
        {
            // Both the write and the focus change go through Invoke; with no panels or no Output
            // panel nothing is written. Passing false for focusPanel writes without switching
            // panels.
            Invoke(() =>
            {
                debuggerPanels?.Output?.WriteLineAndWait(s, OutputMessageKind.Normal);
                if (focusPanel)
                    debuggerPanels?.FocusPanel(DebuggerPanelKinds.Output);
            });
        }

        private void Debugger_DebuggerErrorOccurred(object? sender, DebuggerErrorOccuredEventArgs e)
        {
            // Debugger errors are written only when panels exist.
            if (debuggerPanels == null)
                return;
            WriteLineToOutput(e.Exception.Message);
        }

        private void Debugger_BeforeStop(object? sender, EventArgs e)
        {
            // Stop, step and continue all cancel pending locals and watches evaluations, so work
            // begun for the current stop does not keep running while execution moves on.
            CancelLocalsAndWatchesEvaluation();
        }

        private void Debugger_BeforeStep(object? sender, EventArgs e)
        {
            CancelLocalsAndWatchesEvaluation();
        }

        private void Debugger_BeforeContinue(object? sender, EventArgs e)
        {
            CancelLocalsAndWatchesEvaluation();
        }

        /// <summary>
        /// Runs without being awaited by the event handlers that call it. Locals are cancelled only
        /// while the debugger is started, but watches are cancelled in every case; a missing panel
        /// awaits a completed task.
        /// </summary>
        private async void CancelLocalsAndWatchesEvaluation()
        {
            if (DebuggerPanels == null)
                return;
            if (Debugger?.IsStarted == true)
            {
                await (DebuggerPanels.Locals?.CancelEvaluationAsync() ?? Task.CompletedTask);
            }
            await (DebuggerPanels.Watches?.CancelEvaluationAsync() ?? Task.CompletedTask);
        }

        private async Task<int> FindReferencesAsync(DebugCodeEdit editor, IRangeList references)
        {
            // The count is returned, but the caller only reads the filled references list.
            return await editor.FindReferencesAsync(editor.Position, references);
        }

        private async Task<int> FindImplementationsAsync(DebugCodeEdit editor, IRangeList references)
        {
            return await editor.FindImplementationsAsync(editor.Position, references);
        }

        /// <summary>
        /// A null location or one without a file name does nothing. Unlike NavigateToRange, this
        /// scrolls the declaration editor but does not call Focus on it.
        /// </summary>
        private async void GoToDefinition(DebugCodeEdit editor)
        {
            SymbolLocation? location = await editor.FindDeclarationAsync();
            if (location == null || string.IsNullOrEmpty(location.FileName))
                return;
            var declarationEditor = editorContainer.TryActivateEditor(location.FileName);
            if (declarationEditor != null)
            {
                var p = new Point(location.Column, location.Line);
                declarationEditor.MakeVisible(p, true);
            }
        }

        /// <summary>
        /// Refreshes only panels that are active. Call stack, locals and threads ask the started
        /// debugger for data inside a background action and pass the result through Invoke to the
        /// panel; watches are evaluated at once. Exceptions thrown while scheduling are logged.
        /// </summary>
        private void UpdateDebugPanels()
        {
            var panels = DebuggerPanels;
            if (panels == null)
                return;
            try
            {
                if (panels.IsPanelActive(DebuggerPanelKinds.CallStack) && (panels.CallStack != null))
                {
                    if (Debugger?.IsStarted == true)
                    {
                        App.AddBackgroundAction(() =>
                        {
                            // Result blocks the background action until the frames arrive, not the
                            // calling thread.
                            var stackFrames = Debugger.GetStackFramesAsync().Result;
                            Invoke(() =>
                            {
                                panels.CallStack.SetFrames(stackFrames.Frames);
                            });
                        });
                    }
                }
                if (panels.IsPanelActive(DebuggerPanelKinds.Locals) && (panels.Locals != null))
                {
                    if (Debugger?.IsStarted == true)
                    {
                        App.AddBackgroundAction(() =>
                        {
                            var vars = Debugger.GetVariablesInScopeAsync().Result;
                            Invoke(() =>
                            {
                                panels.Locals?.EvaluateVariables(vars.VariableNames);
                            });
                        });
                    }
                }
                if (panels.IsPanelActive(DebuggerPanelKinds.Watches))
                    panels.Watches?.EvaluateWatchExpressions();
                if (panels.IsPanelActive(DebuggerPanelKinds.Threads))
                {
                    if (panels.Threads != null)
                    {
                        // The Threads panel is filled only when the debugger is started and
                        // reports the Threads capability.
                        if (Debugger?.IsStarted == true &&
                            Debugger.Capabilities.HasFlag(DebuggerCapabilities.Threads))
                        {
                            App.AddBackgroundAction(() =>
                            {
                                var thr = Debugger.GetThreadsAsync().Result;
                                Invoke(() =>
                                {
                                    panels.Threads?.SetThreads(thr.Threads);
                                });
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogError(StringConsts.ErrorUpdatePanels + ex);
            }
        }

        private void CallStack_CallStackClick(object? sender, CallStackClickEventArgs e)
        {
            // Frames without a file, or whose file cannot be opened in an editor, are ignored.
            if (e.StackFrame == null || String.IsNullOrEmpty(e.StackFrame.File))
                return;
            var edit = editorContainer.TryActivateEditor(e.StackFrame.File);
            if (edit == null)
                return;
            var p = new Point(0, (e.StackFrame?.Line ?? 1) - 1);
            edit.MakeVisible(p, true);
            edit.Position = p;
            edit.Focus();
        }

        private void Breakpoints_BreakpointRemoved(object? sender, BreakpointEventArgs e)
        {
            // The removal is passed to the editor of the breakpoint's file; files without an open
            // editor are skipped.
            Invoke(() =>
            {
                TryGetEditorByFileName(e.Breakpoint.FilePath)?.BreakpointDeleted(e.Breakpoint);
            });
        }

        private void Breakpoints_BreakpointStateChanged(object? sender, BreakpointEventArgs e)
        {
            // Same routing as removal: only an open editor for the breakpoint's file is updated.
            Invoke(() =>
            {
                TryGetEditorByFileName(e.Breakpoint.FilePath)?.BreakpointStateChanged(e.Breakpoint);
            });
        }

        private void Debugger_DebuggingStarted(object? sender, DebuggingStartedEventArgs e)
        {
            // Resetting both fields makes each session start clean; an exception reported in an
            // earlier session is not treated as a repeat.
            executionPosition = null;
            LastReportedExceptionInfo = null;
        }

        private void Debugger_StateChanged(object? sender, DebuggerStateChangedEventArgs e)
        {
            if (Debugger == null)
                return;
            // Editors are read-only whenever the state is anything but None; editors being
            // disposed are skipped. The virtual hook runs after the editors are updated.
            Invoke(() =>
            {
                foreach (var ed in editorContainer.Editors)
                {
                    if (!ed.DisposingOrDisposed)
                        ed.ReadOnly = Debugger.State != DebuggerState.None;
                }
                OnDebuggerStateChanged(e);
            });
        }

        private void Debugger_ExecutionResumed(object? sender, ExecutionResumedEventArgs e)
        {
            Invoke(() =>
            {
                // The stop highlight is removed before the resume hook runs.
                ClearExecutionPosition();
                OnDebuggerExecutionResumed(e);
            });
        }

        private void Debugger_ExecutionStopped(object? sender, ExecutionStoppedEventArgs e)
        {
            // Order: panels refresh, the position is stored (even when null), the file's editor
            // marks the stop and is activated, exception stops are reported, and the virtual hook
            // runs last.
            Invoke(() =>
            {
                UpdateDebugPanels();
                executionPosition = e.Position;
                if (e.Position != null && !string.IsNullOrEmpty(e.Position.File))
                {
                    TryGetEditorByFileName(e.Position.File)?.ExecutionStopped(e.Position);
                    editorContainer.TryActivateEditor(e.Position.File);
                }
                // Both ExceptionThrown and Exception stop reasons are reported through
                // OnException.
                if (e.StopReason == ExecutionStopReason.ExceptionThrown ||
                    e.StopReason == ExecutionStopReason.Exception)
                {
                    OnException(e);
                }
                OnDebuggerExecutionStopped(e);
            });
        }

        private void Debugger_DebuggingStopped(object? sender, DebuggingStoppedEventArgs e)
        {
            Invoke(() =>
            {
                // Both highlights are removed before the stop hook runs.
                ClearExecutionPosition();
                ClearStackFrame();
                OnDebuggingStopped(e);
            });
        }

        private void ClearStackFrame()
        {
            // The highlight is removed from the frame file's editor if it is still open; the field
            // is cleared either way.
            if (stackFrame != null)
            {
                TryGetEditorByFileName(stackFrame.File)?.ClearStackFrame(stackFrame);
                stackFrame = null;
            }
        }

        private void ClearExecutionPosition()
        {
            // If the editor for the stored file is no longer open, no styles are cleared; the
            // position is forgotten in both cases.
            if (executionPosition != null)
            {
                var e = TryGetEditorByFileName(executionPosition.File);
                if (e != null)
                    e.ClearDebugStyles(executionPosition);
                if (e != null)
                    e.ClearDebugStyles(executionPosition);
                executionPosition = null;
            }
        }

        private void Debugger_StackFrameSwitched(object? sender, StackFrameSwitchedEventArgs e)
        {
            Invoke(() =>
            {
                // Frames without a line are ignored.
                if (e.Frame.Line == null)
                    return;
                // Without an error message the previous frame's highlight is cleared, the new
                // frame is stored, and its editor is given the frame together with the current
                // execution position. With an error message the message is shown and the stored
                // frame is left unchanged.
                if (string.IsNullOrEmpty(e.ErrorMessage))
                {
                    ClearStackFrame();
                    stackFrame = e.Frame;
                    TryGetEditorByFileName(e.Frame.File)?.SwitchStackFrame(e.Frame, executionPosition);
                }
                else
                {
                    MessageBoxHandler.Show(e.ErrorMessage);
                }
            });
        }

        private DebugCodeEdit? TryGetEditorByFileName(string? fileName)
        {
            // Returns null when no editor is open for the file.
            return editorContainer.TryGetEditorByFileName(fileName);
        }
    }
}
