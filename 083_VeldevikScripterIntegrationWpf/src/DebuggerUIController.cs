/*
 * Connects a script debugger, a set of debugger panels and a container of code editors. The
 * Debugger and DebuggerPanels setters move event subscriptions from the old instance to the new
 * one. Debugger events are marshalled onto the dispatcher's thread, where they update the editors
 * (read-only state, execution marks, breakpoints, stack-frame highlight) and refresh the selected
 * panels. Editor commands and panel clicks flow the other way, opening editors at a file location
 * through the container. The current execution position and the highlighted stack frame are kept
 * as fields so their marks can be cleared later.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Veldevik.Common;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf;
using Veldevik.Syntax;

namespace Veldevik.Scripter.Integration.Wpf
{
    public class DebuggerUIController
    {
        /// <summary>
        /// The thread that owns the editors and panels. Every debugger event handler routes its
        /// work through it with Invoke or BeginInvoke.
        /// </summary>
        private readonly Dispatcher dispatcher;
        private readonly IDebugEditContainer editorContainer;
        /// <summary>
        /// Last stop location, kept so that ClearExecutionPosition can remove its mark and
        /// StackFrameSwitched can pass it on. It is null when nothing is recorded.
        /// </summary>
        private ExecutionPosition executionPosition;
        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Fallback command handler, used when CommandsListener is null or declines. It is rebuilt
        /// whenever Debugger changes, so it targets the current debugger.
        /// </summary>
        private IDebuggerUICommands defaultCommands;
        private IDebuggerPanels debuggerPanels;
        /// <summary>
        /// Frame currently highlighted after a stack-frame switch, or null when there is none.
        /// </summary>
        private StackFrame stackFrame;

        public DebuggerUIController(Dispatcher dispatcher,
            IDebugEditContainer editorContainer)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.editorContainer = editorContainer ??
                throw new ArgumentNullException(nameof(editorContainer));
            // editorContainer is readonly, so this subscription is made once and never moved.
            this.editorContainer.CommandExecuted += EditorContainer_CommandExecuted;
            // Until a debugger is assigned, the default commands are built with null.
            defaultCommands = new DefaultDebuggerUICommands(null);
        }

        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (ReferenceEquals(debugger, value))
                    return;

                var oldValue = debugger;
                debugger = value;
                // Rebuilt before OnDebuggerChanged runs, so handlers fired during resubscription
                // already see commands bound to the new debugger.
                defaultCommands = new DefaultDebuggerUICommands(debugger);
                OnDebuggerChanged(oldValue);
            }
        }

        public IDebuggerPanels DebuggerPanels
        {
            get => debuggerPanels;
            set
            {
                if (ReferenceEquals(debuggerPanels, value))
                    return;

                var oldValue = debuggerPanels;
                debuggerPanels = value;
                // Handlers are removed from the old panels before being added to the new ones, so
                // clicks in a detached panel set no longer reach this controller. The panels'
                // CallStack, Locals, Errors and FindResults members must be non-null.
                if(oldValue != null)
                {
                    oldValue.CallStack.CallStackClick -= CallStack_CallStackClick;
                    oldValue.ActivePanelsChanged -= DebuggerPanels_ActivePanelsChanged;
                    oldValue.Locals.AddToWatchClick -= Locals_AddToWatchClick;
                    oldValue.Errors.ErrorClick -= Errors_ErrorClick;
                    oldValue.FindResults.FindResultClick -= FindResults_FindResultClick;
                }
                if (debuggerPanels != null)
                {
                    debuggerPanels.CallStack.CallStackClick += CallStack_CallStackClick;
                    debuggerPanels.ActivePanelsChanged += DebuggerPanels_ActivePanelsChanged;
                    debuggerPanels.Locals.AddToWatchClick += Locals_AddToWatchClick;
                    debuggerPanels.Errors.ErrorClick += Errors_ErrorClick;
                    debuggerPanels.FindResults.FindResultClick += FindResults_FindResultClick;
                }                
            }
        }

        /// <summary>
        /// Optional handler consulted before defaultCommands; see OnException.
        /// </summary>
        public IDebuggerUICommands CommandsListener { get; set; }

        /// <summary>
        /// Called after the field and defaultCommands are updated, so Debugger here already returns
        /// the new value.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue)
        {
            if(oldValue != null)
            {
                oldValue.Breakpoints.BreakpointStateChanged -= Breakpoints_BreakpointStateChanged;
                oldValue.Breakpoints.BreakpointRemoved -= Breakpoints_BreakpointRemoved;
                oldValue.StackFrameSwitched -= Debugger_StackFrameSwitched;
                oldValue.DebuggingStarted -= Debugger_DebuggingStarted;
                oldValue.DebuggingStopped -= Debugger_DebuggingStopped;
                oldValue.StateChanged -= Debugger_StateChanged;
                oldValue.ExecutionStopped -= Debugger_ExecutionStopped;
                oldValue.ExecutionResumed -= Debugger_ExecutionResumed;
                oldValue.BeforeContinue -= Debugger_BeforeContinue;
                oldValue.BeforeStep -= Debugger_BeforeStep;
                oldValue.BeforeStop -= Debugger_BeforeStop;
                
                // ScriptRun may be null, and in that case no script error handler is attached.
                if(oldValue.ScriptRun != null)
                    oldValue.ScriptRun.ScriptError -= ScriptRun_ScriptError;
            }
            var newValue = Debugger;
            if(newValue != null)
            {
                newValue.Breakpoints.BreakpointStateChanged += Breakpoints_BreakpointStateChanged;
                newValue.Breakpoints.BreakpointRemoved += Breakpoints_BreakpointRemoved;
                newValue.StackFrameSwitched += Debugger_StackFrameSwitched;
                newValue.DebuggingStarted += Debugger_DebuggingStarted;
                newValue.DebuggingStopped += Debugger_DebuggingStopped;
                newValue.StateChanged += Debugger_StateChanged;
                newValue.ExecutionStopped += Debugger_ExecutionStopped;
                newValue.ExecutionResumed += Debugger_ExecutionResumed;
                newValue.BeforeContinue += Debugger_BeforeContinue;
                newValue.BeforeStep += Debugger_BeforeStep;
                newValue.BeforeStop += Debugger_BeforeStop;
                
                if(newValue.ScriptRun != null)
                    newValue.ScriptRun.ScriptError += ScriptRun_ScriptError;
            }
        }

        protected virtual void OnDebuggerExecutionResumed(ExecutionResumedEventArgs e)
        {
        }

        protected virtual void OnDebuggerExecutionStopped(ExecutionStoppedEventArgs e)
        {
        }

        protected virtual void OnDebuggerStateChanged(DebuggerStateChangedEventArgs e)
        {
        }

        protected virtual void OnDebuggingStopped(DebuggingStoppedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the dispatcher thread for stops whose reason is Error. The modal message box
        /// blocks until it is answered. Yes asks CommandsListener first and falls back to
        /// defaultCommands only when the listener is missing or returns false.
        /// </summary>
        protected virtual void OnException(
            ExecutionStoppedEventArgs e)
        {
            string message = e.Exception.ExceptionType + "\n" + e.Exception.Message +
                "\nDo you want to evaluate the exception object?";
            var result = MessageBox.Show(message, "Unhandled Exception",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                if (CommandsListener != null && CommandsListener.EvaluateCurrentException())
                    return;
                defaultCommands.EvaluateCurrentException();
            }
        }

        /// <summary>
        /// Only the three navigation commands are handled; any other command is ignored.
        /// </summary>
        private void EditorContainer_CommandExecuted(object sender, DebugEditCommandExecutedEventArgs e)
        {
            switch (e.Command)
            {
                case DebugEditCommand.GotoDefinition:
                    GoToDefinition(e.DebugEdit);
                    break;
                case DebugEditCommand.FindReferences:
                    {
                        var references = new RangeList();
                        // FindReferences fills the list and returns its count, which is zero when
                        // the editor has no syntax parser.
                        if (FindReferences(e.DebugEdit, references) > 0)
                        {
                            if(DebuggerPanels != null)
                            {
                                DebuggerPanels.FindResults.AddFindResults(references);
                                // All results go to the Find Results panel. With more than one
                                // result, say three, that panel is focused; with exactly one, the
                                // editor jumps straight to its start. Without panels, the first
                                // result is opened directly.
                                if (references.Count > 1)
                                    DebuggerPanels.FocusPanel(DebuggerPanelKinds.FindResults);
                                else
                                    NavigateToRange(references[0] as IFileRange);
                            }
                            else NavigateToRange(references[0] as IFileRange);
                        }
                    }
                    break;
                case DebugEditCommand.FindImplementations:
                    {
                        var references = new RangeList();
                        // Same flow as for references, except that when no implementations are
                        // found it falls back to going to the definition.
                        if (FindImplementations(e.DebugEdit, references) > 0)
                        {
                            if(DebuggerPanels != null)
                            {
                                DebuggerPanels.FindResults.AddFindResults(references);
                                if (references.Count > 1)
                                    DebuggerPanels.FocusPanel(DebuggerPanelKinds.FindResults);
                                else
                                    NavigateToRange(references[0] as IFileRange);
                            }
                            else NavigateToRange(references[0] as IFileRange);
                        }else GoToDefinition(e.DebugEdit);
                    }
                    break;
            }
        }

        /// <summary>
        /// A script error only brings the Errors panel forward. Nothing happens when no panels are
        /// attached.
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
        /// Diagnostics without a file name are ignored. MakeVisible takes a point with the column
        /// as X and the line as Y.
        /// </summary>
        private void NavigateToCompilationError(ScriptCompilationDiagnostic error)
        {
            if (!string.IsNullOrEmpty(error.FileName))
            {
                var editor = editorContainer.TryActivateEditor(error.FileName);
                if (editor == null)
                    return;
                editor.MakeVisible(new System.Drawing.Point(error.Column, error.Line), true);
                editor.Focus();
            }
        }

        private void FindResults_FindResultClick(object sender, Editor.Common.Wpf.FindResultClickEventArgs e)
        {
            NavigateToRange(e.FileRange);
        }

        /// <summary>
        /// A null range, which the "as IFileRange" casts in EditorContainer_CommandExecuted can
        /// produce, does nothing. So does a range without a file name.
        /// </summary>
        private void NavigateToRange(IFileRange range)
        {
            if(range != null && !string.IsNullOrEmpty(range.FileName))
            {
                var editor = editorContainer.TryActivateEditor(range.FileName);
                if (editor == null)
                    return;
                editor.MakeVisible(new System.Drawing.Point(range.StartPoint.X, range.StartPoint.Y), true);
                editor.Focus();
            }
        }

        /// <summary>
        /// Empty expressions are dropped. Any other expression is added to Watches, and that panel
        /// is focused so the new entry is visible.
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

        private void DebuggerPanels_ActivePanelsChanged(object sender, EventArgs e)
        {
            UpdateDebugPanels();
        }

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
        /// Called from BeforeStop, BeforeStep and BeforeContinue. Locals are cancelled only while
        /// the debugger is started, and Watches in every case. The two cancellations are awaited
        /// one after the other.
        /// </summary>
        private async void CancelLocalsAndWatchesEvaluation()
        {
            if (DebuggerPanels == null)
                return;
            if (this.Debugger.IsStarted)
                await DebuggerPanels.Locals.CancelEvaluationAsync();
            await DebuggerPanels.Watches.CancelEvaluationAsync();
        }

        private int FindReferences(IDebugEdit editor, IRangeList references)
        {
            // Only a TextEditor whose Lexer implements ISyntaxParser can search. Any other editor
            // yields zero results, so the command does nothing.
            var lexer = ((editor as Editor.Wpf.TextEditor)?.Lexer as ISyntaxParser);
            if (lexer != null)
            {
                lexer.FindReferences(editor.Position, references, true);
                return references.Count;
            }
            else return 0;
        }

        private int FindImplementations(IDebugEdit editor, IRangeList references)
        {
            var lexer = ((editor as Editor.Wpf.TextEditor)?.Lexer as ISyntaxParser);
            if (lexer != null)
            {
                lexer.FindImplementations(editor.Position, references, true);
                return references.Count;
            }
            else return 0;
        }

        /// <summary>
        /// Returns null when the editor has no syntax parser, and GoToDefinition treats that as
        /// nothing to do.
        /// </summary>
        private SymbolLocation FindDeclaration(IDebugEdit editor)
        {
            var lexer = ((editor as Editor.Wpf.TextEditor)?.Lexer as ISyntaxParser);
            if (lexer != null)            
                return lexer.FindDeclaration(editor.Position);
            
            return null;
        }

        /// <summary>
        /// Unlike the other navigation paths, this sets Position on the activated editor instead of
        /// calling MakeVisible and Focus.
        /// </summary>
        private void GoToDefinition(IDebugEdit editor)
        {
            var loc = FindDeclaration(editor);
            if (loc == null)
                return;
            if (string.IsNullOrEmpty(loc.FileName))
                return;
            IDebugEdit newEdit = editorContainer.TryActivateEditor(loc.FileName);
            if(newEdit != null)
                newEdit.Position = new System.Drawing.Point(loc.Column, loc.Line);
        }

        /// <summary>
        /// Refreshes only the panel that is the selected tab, so hidden tabs cost no debugger round
        /// trips; ActivePanelsChanged calls this again when the user switches tabs. Call stack,
        /// locals and threads need a started debugger, and threads also need the Threads
        /// capability, while watches are evaluated regardless. Any exception from the awaited calls
        /// is shown in a message box with its full text instead of escaping the async void method.
        /// </summary>
        private async void UpdateDebugPanels()
        {
            IDebuggerPanels panels = DebuggerPanels;
            if (panels == null)
                return;
            try
            {
                if (panels.IsPanelActive(DebuggerPanelKinds.CallStack)
                    && this.Debugger?.IsStarted == true)
                {
                    var callStack = panels.CallStack;
                    var result = await this.Debugger.GetStackFramesAsync();
                    callStack.SetFrames(result.Frames);
                }

                if (panels.IsPanelActive(DebuggerPanelKinds.Locals)
                    && this.Debugger?.IsStarted == true)
                {
                    var locals = panels.Locals;
                    var result = await this.Debugger.GetVariablesInScopeAsync();
                    locals.EvaluateVariables(result.VariableNames);
                }
                if (panels.IsPanelActive(DebuggerPanelKinds.Watches))
                {
                    panels.Watches.EvaluateWatchExpressions();
                }
                if (panels.IsPanelActive(DebuggerPanelKinds.Threads)
                    && this.Debugger?.IsStarted == true
                    && (Debugger.Capabilities & DebuggerCapabilities.Threads) != 0)
                {
                    var threads = panels.Threads;
                    var result = await this.Debugger.GetThreadsAsync();
                    threads.SetThreads(result.Threads);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error while updating debugger panels: " + exc);
            }
        }

        private void CallStack_CallStackClick(object sender, CallStackClickEventArgs e)
        {
            if (e.StackFrame == null)
                return;
            IDebugEdit editor = editorContainer.TryActivateEditor(e.StackFrame.File);
            if (editor == null)
                return;
            editor.MakeVisible(new System.Drawing.Point(0, (e.StackFrame.Line ?? 1) - 1),
                true);

            editor.Focus();
        }

        private void Breakpoints_BreakpointRemoved(object sender, BreakpointEventArgs e)
        {
            // Runs synchronously on the dispatcher thread, which owns the editors. Files with no
            // open editor are skipped.
            Invoke(() =>
            {
                IDebugEdit editor = TryGetEditorByFileName(e.Breakpoint.FilePath);
                if (editor != null)
                    editor.BreakpointDeleted(e.Breakpoint);
            });
        }

        private void Breakpoints_BreakpointStateChanged(object sender, BreakpointEventArgs e)
        {
            Invoke(() =>
            {
                IDebugEdit editor = TryGetEditorByFileName(e.Breakpoint.FilePath);
                if (editor != null)
                    editor.BreakpointStateChanged(e.Breakpoint);
            });
        }

        /// <summary>
        /// Only resets the field, without touching any editor and without going through the
        /// dispatcher.
        /// </summary>
        private void Debugger_DebuggingStarted(object sender, DebuggingStartedEventArgs e)
        {
            executionPosition = null;
        }

        /// <summary>
        /// Blocks the calling thread until the action has run on the dispatcher thread.
        /// </summary>
        private void Invoke(Action action)
        {
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues the action and returns at once without waiting for it to run.
        /// </summary>
        private void BeginInvoke(Action action)
        {
            dispatcher.BeginInvoke(action);
        }

        private void Debugger_StateChanged(object sender,
            DebuggerStateChangedEventArgs e)
        {
            Invoke(() =>
            {
                // Editors are editable only while the debugger state is Stopped. Every other state
                // makes all open editors read-only.
                foreach (IDebugEdit editor in this.editorContainer.Editors)
                    editor.ReadOnly = (this.Debugger.State != DebuggerState.None);
                OnDebuggerStateChanged(e);
            });
        }

        private void Debugger_ExecutionResumed(object sender,
            Debugger.ExecutionResumedEventArgs e)
        {
            Invoke(() =>
            {
                // Removes the current-line mark before the derived hook runs.
                ClearExecutionPosition();
                OnDebuggerExecutionResumed(e);
            });
        }

        private void Debugger_ExecutionStopped(object sender, Debugger.ExecutionStoppedEventArgs e)
        {
            // Posted with BeginInvoke rather than Invoke, so the thread raising ExecutionStopped
            // is not held while OnException shows its modal message box.
            BeginInvoke(() =>
            {
                // Starts the async panel refresh, which returns at its first await, so the editor
                // marking below does not wait for the panels.
                UpdateDebugPanels();
                // Stored before the file check, so a later ClearExecutionPosition or
                // StackFrameSwitched sees this stop.
                executionPosition = e.Position;
                if (e.Position is not null)
                {
                    if (!string.IsNullOrEmpty(e.Position.File))
                    {
                        IDebugEdit editor = TryGetEditorByFileName(e.Position.File);
                        editor?.ExecutionStopped(e.Position);
                        // An editor that is not already open gets no ExecutionStopped mark, but
                        // TryActivateEditor is still asked for the file.
                        editorContainer.TryActivateEditor(e.Position.File);
                    }
                }
                // A stop caused by an error first offers to evaluate the exception, and then the
                // general stopped hook runs.
                if (e.StopReason == ExecutionStopReason.Exception)
                    OnException(e);
                OnDebuggerExecutionStopped(e);
            });
        }

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            Invoke(() =>
            {
                // Both the current-line mark and the frame highlight are removed before the
                // derived hook runs.
                ClearExecutionPosition();
                ClearStackFrame();
                OnDebuggingStopped(e);
            });
        }

        /// <summary>
        /// The field is reset even when the frame's file has no open editor, so a later call does
        /// nothing.
        /// </summary>
        private void ClearStackFrame()
        {
            if (stackFrame is not null)
            {
                IDebugEdit editor = TryGetEditorByFileName(stackFrame.File);
                if (editor is not null)
                    editor.ClearStackFrame(stackFrame);
                stackFrame = null;
            }
        }

        private void ClearExecutionPosition()
        {
            if (executionPosition is not null)
            {
                IDebugEdit editor = TryGetEditorByFileName(executionPosition.File);
                if (editor is not null)
                {
                    editor.ClearDebugStyles(executionPosition);
                    editor.ClearDebugStyles(executionPosition);
                }
                executionPosition = null;
            }
        }

        /// <summary>
        /// Frames without a line number are ignored, along with any error message they carry. On
        /// success, the previous frame's highlight is cleared, then the new frame is stored and
        /// highlighted with the current execution position passed along. Otherwise the error
        /// message is shown and the existing highlight is kept.
        /// </summary>
        private void Debugger_StackFrameSwitched(object sender, Debugger.StackFrameSwitchedEventArgs e)
        {
            Invoke(() =>
            {
                if (!e.Frame.Line.HasValue)
                    return;
                if (string.IsNullOrEmpty(e.ErrorMessage))
                {
                    ClearStackFrame();
                    stackFrame = e.Frame;
                    IDebugEdit editor = TryGetEditorByFileName(e.Frame.File);
                    if (editor is not null)
                        editor.SwitchStackFrame(e.Frame, executionPosition);
                }
                else MessageBox.Show(e.ErrorMessage);
            });
        }

        /// <summary>
        /// Null or empty names return null without querying the container, so the handlers above
        /// skip events that carry no file.
        /// </summary>
        private IDebugEdit TryGetEditorByFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            IDebugEdit editor = editorContainer.TryGetEditorByFileName(fileName);
            return editor;
        }
    }
}
