/*
 * Debugs an IronPython script by installing TraceCallback as the host's trace hook, which
 * IronPython calls on the script's thread for call, line, return and exception events. When a stop
 * condition is met (start, user break, breakpoint, finished step or exception), the callback sets
 * Paused, raises ExecutionStopped and blocks in WaitForCommand. Host calls such as Continue and
 * Step only enqueue actions; these run on the script thread inside WaitForCommand, switch back to
 * Attached and let the callback return. Call stack, variables and evaluation read the frame
 * captured by the last callback or the one picked with SwitchToStackFrame. Stopping sets a flag
 * that the next line event turns into ScriptTerminatedException, which ends RunAsync inside
 * StartDebugging.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Veldevik.Scripter.IronPython;
using System.Threading.Tasks;
using Veldevik.Common;
using IronPython.Runtime.Exceptions;
using IronPython.Runtime;
using System.Collections.Generic;
using IronPython.Runtime.Types;
using System.Collections.Concurrent;
using Microsoft.Scripting.Actions;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.IronPython
{
    /// <inheritdoc cref="IScriptDebugger" />
    public class ScriptDebugger : IScriptDebugger, IScriptDebuggerBase
    {
        /// <summary>
        /// An action queued by a host thread and run later on the script thread while the script is
        /// paused.
        /// </summary>
        internal class DebuggerCommand
        {
            public DebuggerCommand(Action action)
            {
                Action = action;
            }

            public Action Action { get; }
        }

        /// <summary>
        /// Guards only the state field. The setter compares and assigns under it, then raises
        /// StateChanged after releasing it.
        /// </summary>
        private object stateLock = new object();
        private IScriptRun scriptRun;
        private ExpressionEvaluationService expressionEvaluationService;
        private ExpressionEvaluator expressionEvaluator;
        private IScopeResolutionService scopeResolutionService;
        private ScriptBreakpoints breakpoints;
        private DebuggerState state;
        /// <summary>
        /// Set by Break on a host thread; read and cleared on the script thread at the next line
        /// event.
        /// </summary>
        private volatile bool breakRequested;
        /// <summary>
        /// Built lazily from currentFrame and cleared at every trace event, so each pause sees its
        /// own stack. SwitchToStackFrame indexes into this field directly.
        /// </summary>
        private TraceBackFrame[] nativeCallStack;
        /// <summary>
        /// Becomes true at the first line event whose code file exists on disk; only the
        /// break-on-start decision waits for it.
        /// </summary>
        private bool firstSourceLineExecuted;
        private StartDebuggingOptions options = StartDebuggingOptions.Default;
        /// <summary>
        /// The frame from the most recent trace event.
        /// </summary>
        private TraceBackFrame currentFrame;
        /// <summary>
        /// The frame picked with SwitchToStackFrame. It is reset to null at every trace event, so
        /// GetActiveFrame falls back to currentFrame.
        /// </summary>
        private TraceBackFrame activeFrame;
        /// <summary>
        /// Second element of the latest exception tuple. Resuming does not clear it; only the next
        /// exception or Initialize replaces it.
        /// </summary>
        private object currentException;
        private ExecutionPosition executionPosition;
        /// <summary>
        /// Auto-reset: one Set wakes the waiting script thread once, and that thread then drains
        /// every queued command.
        /// </summary>
        private AutoResetEvent commandAvailableEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set when a run ends after a stop request (through ScriptTerminatedException, or unwound by
        /// the script's own exception); StopDebuggingAsync waits on it.
        /// </summary>
        private AutoResetEvent debuggingStoppedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written by a step command and cleared by OnStepComplete at the next stop.
        /// </summary>
        private WaitForStepToCompleteMode waitForStepToCompleteMode;
        /// <summary>
        /// Read on the script thread both by the polling loop in WaitForCommand and at every line
        /// event.
        /// </summary>
        private volatile bool stopDebuggingRequested;
        /// <summary>
        /// Host threads enqueue and the script thread dequeues, so a concurrent queue is used.
        /// </summary>
        private ConcurrentQueue<DebuggerCommand> commands = new ConcurrentQueue<DebuggerCommand>();

        private enum WaitForStepToCompleteMode
        {
            None = 0,
            StepInto = 1,
            StepOver = 2,
            StepOut = 3,
        }

        /// <summary>
        /// Event names the trace hook receives in its string argument.
        /// </summary>
        private class TraceEvents
        {
            public const string Call = "call";
            public const string Line = "line";
            public const string Return = "return";
            public const string Exception = "exception";
        }

        IScriptRun IScriptDebugger.ScriptRun => scriptRun;

        /// <inheritdoc cref="IScriptDebugger.ScriptRun" />
        public IScriptRun ScriptRun
        {
            get
            {
                return scriptRun;
            }

            set
            {
                // Only the field changes: an ExpressionEvaluationService that already exists keeps
                // the run it was built with.
                if (scriptRun == value)
                {
                    return;
                }

                scriptRun = value;
            }
        }

        /// <inheritdoc cref="IScriptDebugger.Breakpoints" />
        public IScriptBreakpoints Breakpoints
        {
            get
            {
                // Created on first access and then reused, so handlers attached to it persist
                // across debugging sessions.
                if (breakpoints == null)
                {
                    breakpoints = new ScriptBreakpoints(this);
                }

                return breakpoints;
            }
        }

        /// <summary>
        /// Gets or sets the routine that invokes the specified <see cref="Action"/>.
        /// </summary>
        public Action<Delegate> EventsSyncAction { get; set; }

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.Options" />.
        /// </summary>
        public StartDebuggingOptions Options => options;

        /// <summary>
        /// See <see cref="IScriptDebugger.IsStarted" />.
        /// </summary>
        public bool IsStarted =>
            State == DebuggerState.Running || State == DebuggerState.Break;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.State" />.
        /// </summary>
        public DebuggerState State
        {
            get
            {
                lock (stateLock)
                {
                    return state;
                }
            }

            private set
            {
                DebuggerState oldState;
                DebuggerState newState;

                lock (stateLock)
                {
                    // Setting the same value raises nothing.
                    if (state == value)
                    {
                        return;
                    }

                    oldState = state;
                    newState = value;

                    state = value;
                }

                // Raised outside stateLock, so a handler that reads State, including one
                // marshalled to another thread through EventsSyncAction, does not wait on the
                // lock.
                RaiseStateChanged(new DebuggerStateChangedEventArgs() { OldState = oldState, NewState = newState });
            }
        }

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.ExpressionEvaluator" />.
        /// </summary>
        public IExpressionEvaluator ExpressionEvaluator
        {
            get
            {
                if (expressionEvaluator == null)
                {
                    // The service is passed as a factory, so it is created only when the evaluator
                    // first needs it.
                    expressionEvaluator = new ExpressionEvaluator(this, () => ExpressionEvaluationService);
                }

                return expressionEvaluator;
            }
        }

        /// <summary>
        /// Returns the currently selected frame in the call stack.
        /// </summary>
        private TraceBackFrame GetActiveFrame()
        {
            // Example: after SwitchToStackFrame picks the caller, evaluation and variable listing
            // use the caller until the next trace event clears activeFrame.
            return activeFrame ?? currentFrame;
        }

        private ExpressionEvaluationService ExpressionEvaluationService
        {
            get
            {
                if (expressionEvaluationService == null)
                {
                    // The lambdas read the frame and exception at the moment of each evaluation,
                    // not when the service is created.
                    expressionEvaluationService = new ExpressionEvaluationService(
                        ScriptRun, () => GetActiveFrame(), () => currentException);
                }

                return expressionEvaluationService;
            }
        }

        /// <inheritdoc cref="IScriptDebugger.ScopeResolutionService" />
        public IScopeResolutionService ScopeResolutionService
        {
            get
            {
                if (scopeResolutionService == null)
                {
                    scopeResolutionService = new ScopeResolutionService(this);
                }

                return scopeResolutionService;
            }
        }

        /// <inheritdoc cref="IScriptDebuggerBase.Capabilities" />
        public DebuggerCapabilities Capabilities => DebuggerCapabilities.None;

        IScriptRunBase IScriptDebuggerBase.ScriptRun => scriptRun;

        /// <summary>
        /// See <see cref="IScriptDebugger.BeforeContinue" />.
        /// </summary>
        public event EventHandler BeforeContinue;

        /// <summary>
        /// See <see cref="IScriptDebugger.BeforeStep" />.
        /// </summary>
        public event EventHandler BeforeStep;

        /// <summary>
        /// See <see cref="IScriptDebugger.BeforeStop" />.
        /// </summary>
        public event EventHandler BeforeStop;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.ActiveThreadChanged" />.
        /// </summary>
        public event EventHandler<ActiveThreadChangedEventArgs> ActiveThreadChanged;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.DebuggerErrorOccured" />.
        /// </summary>
        public event EventHandler<DebuggerErrorOccuredEventArgs> DebuggerErrorOccured;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.DebuggingStarted" />.
        /// </summary>
        public event EventHandler<DebuggingStartedEventArgs> DebuggingStarted;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.DebuggingStopped" />.
        /// </summary>
        public event EventHandler<DebuggingStoppedEventArgs> DebuggingStopped;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.ExecutionResumed" />.
        /// </summary>
        public event EventHandler<ExecutionResumedEventArgs> ExecutionResumed;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.ExecutionStopped" />.
        /// </summary>
        public event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.LogMessageReceived" />.
        /// </summary>
        public event EventHandler<LogMessageReceivedEventArgs> LogMessageReceived;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.StackFrameSwitched" />.
        /// </summary>
        public event EventHandler<StackFrameSwitchedEventArgs> StackFrameSwitched;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.StateChanged" />.
        /// </summary>
        public event EventHandler<DebuggerStateChangedEventArgs> StateChanged;

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.ActivateThread" />.
        /// </summary>
        public void ActivateThread(int threadId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.Break" />.
        /// </summary>
        public void Break()
        {
            // Allowed only while running. The flag is honored at the next line event, so a script
            // stuck inside a long non-Python call pauses only when it reaches its next Python
            // line.
            if (State != DebuggerState.Running)
            {
                throw new InvalidOperationException();
            }

            breakRequested = true;
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.ClearTemporaryGeneratedModules" />.
        /// </summary>
        public void ClearTemporaryGeneratedModules()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.Continue" />.
        /// </summary>
        public void Continue()
        {
            // BeforeContinue is raised at once on the caller's thread. The Paused check runs
            // later, on the script thread inside WaitForCommand, so it throws there rather than to
            // the caller.
            RaiseBeforeContinue();
            ExecuteCommand(() =>
            {
                if (State != DebuggerState.Break)
                {
                    throw new InvalidOperationException();
                }

                SetExecutionResumedState();
            });
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.EvaluateCurrentExceptionAsync" />.
        /// </summary>
        public Task<ExpressionEvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        internal void EnableBreakpoint(Breakpoint breakpoint, bool enable)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.EvaluateExpressionAsync" />.
        /// </summary>
        public Task<ExpressionEvaluationResult> EvaluateExpressionAsync(
            ExpressionEvaluationRequest request, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.EvaluateExpressionsAsync" />.
        /// </summary>
        public Task<IEnumerable<ExpressionEvaluationResult>> EvaluateExpressionsAsync(
            IEnumerable<ExpressionEvaluationRequest> requests, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.GetStackFramesAsync" />.
        /// </summary>
        public Task<StackFramesRetrievalResult> GetStackFramesAsync(CancellationToken cancellationToken = default)
        {
            // Frames come from currentFrame, which describes a stopped script only while Paused.
            if (State != DebuggerState.Break)
            {
                throw new InvalidOperationException();
            }

            // Built synchronously; the task is already complete when returned.
            return Task.FromResult(new StackFramesRetrievalResult() { Frames = GetCallStack() });
        }

        private TraceBackFrame[] NativeCallStack
        {
            get
            {
                if (nativeCallStack == null)
                {
                    // The chain is walked once per pause and reused until the next trace event
                    // clears it.
                    nativeCallStack = GetNativeCallStack(currentFrame);
                }

                return nativeCallStack;
            }
        }

        private static TraceBackFrame[] GetNativeCallStack(TraceBackFrame currentFrame)
        {
            // Recursion depth equals the stack depth; null ends the chain at the outermost frame.
            void CollectFrames(List<TraceBackFrame> result, TraceBackFrame frame)
            {
                if (frame == null)
                {
                    return;
                }

                result.Add(frame);
                CollectFrames(result, frame.f_back);
            }

            var callStack = new List<TraceBackFrame>();
            // Index 0 is the innermost frame; callers follow through f_back.
            CollectFrames(callStack, currentFrame);

            return callStack.ToArray();
        }

        private StackFrame[] GetCallStack()
        {
            // Index is the position in NativeCallStack; SwitchToStackFrame later uses it to look
            // the frame up again, and index 0 is marked as top.
            StackFrame GetFrame(TraceBackFrame frame, int index)
            {
                return new StackFrame()
                {
                    File = frame.f_code.co_filename,
                    Index = index,
                    IsManaged = true,
                    IsMyCode = true,
                    IsTop = index == 0,
                    Line = (int)frame.f_lineno,
                    Name = frame.f_code.co_name
                };
            }

            return NativeCallStack.Select(GetFrame).ToArray();
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.GetVariablesInScopeAsync" />.
        /// </summary>
        public Task<VariablesRetrievalResult> GetVariablesInScopeAsync(CancellationToken cancellationToken = default)
        {
            // Keeps only plain variables. Types (IronPython 3 classes are all PythonTypes: no
            // old-style classes), namespace trackers, modules and non-string keys are dropped.
            bool Filter(KeyValuePair<object, object> x)
            {
                if (x.Value is PythonType ||
                    x.Value is NamespaceTracker ||
                    x.Value is global::IronPython.Runtime.PythonModule)
                {
                    return false;
                }

                if (!(x.Key is string name))
                {
                    return false;
                }

                // Example: "__doc__" is dropped, while "__private" and "x" are kept, because a
                // name must both start and end with "__" to be excluded.
                if (name.StartsWith("__") && name.EndsWith("__"))
                {
                    return false;
                }

                return true;
            }

            if (State != DebuggerState.Break)
            {
                throw new InvalidOperationException();
            }

            var frame = GetActiveFrame();
            // Uses the selected frame's locals, so after a frame switch this lists the caller's
            // variables.
            var variables = ((IDictionary<object, object>)frame.f_locals).Where(Filter);
            // Only names are returned; their values come from expression evaluation.
            var result = variables.Select(x => x.Key.ToString()).ToArray();

            return Task.FromResult(new VariablesRetrievalResult() { VariableNames = result });
        }

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.RunScript" />. The script's output is raised as
        /// LogMessageReceived and a failure as DebuggerErrorOccured.
        /// </summary>
        public void RunScript(string[] args = null)
        {
            if (scriptRun == null)
            {
                return;
            }

            scriptRun.ScriptHost.TextOutputCallback = TextOutputCallback;
            try
            {
                scriptRun.Run();
            }
            catch (Exception e)
            {
                RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs() { Exception = e });
            }
            finally
            {
                scriptRun.ScriptHost.TextOutputCallback = null;
            }
        }

        /// <summary>
        /// See <see cref="IScriptDebuggerBase.RunScriptAsync" />.
        /// </summary>
        public async void RunScriptAsync(string[] args = null)
        {
            if (scriptRun == null)
            {
                return;
            }

            scriptRun.ScriptHost.TextOutputCallback = TextOutputCallback;
            try
            {
                await scriptRun.RunAsync();
            }
            catch (Exception e)
            {
                RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs() { Exception = e });
            }
            finally
            {
                scriptRun.ScriptHost.TextOutputCallback = null;
            }
        }

        private void TextOutputCallback(string text)
        {
            RaiseLogMessageReceived(new LogMessageReceivedEventArgs() { Message = text });
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.SetRunToPositionBreakpoint" />.
        /// </summary>
        public void SetRunToPositionBreakpoint(RunToPositionBreakpoint breakpoint)
        {
            throw new NotImplementedException();
        }

        private bool ReinitializeScriptIfNeeded()
        {
            // Compiles only when the run is not compiled yet; returns true only when this call
            // compiled it successfully.
            if (!ScriptRun.Compiled)
            {
                if (ScriptRun.Compile())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears all per-session position, frame, exception, request and step state.
        /// </summary>
        private void Initialize()
        {
            executionPosition = null;
            currentException = null;
            currentFrame = null;
            activeFrame = null;
            nativeCallStack = null;

            stopDebuggingRequested = false;
            breakRequested = false;

            waitForStepToCompleteMode = WaitForStepToCompleteMode.None;
            firstSourceLineExecuted = false;
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.StartDebugging(StartDebuggingOptions)" />.
        /// </summary>
        public async void StartDebugging(StartDebuggingOptions options)
        {
            if (options == null)
            {
                options = StartDebuggingOptions.Default;
            }

            if (ScriptRun == null)
            {
                throw new InvalidOperationException("Script property is null.");
            }

            if (State != DebuggerState.None)
            {
                throw new InvalidOperationException("Debugging is already in progress.");
            }

            ReinitializeScriptIfNeeded();

            // A failed compile ends the call quietly, with no state change and no events.
            if (ScriptRun.ScriptHost.CompileFailed)
            {
                return;
            }

            this.options = options;

            State = DebuggerState.Startup;

            // The hook is installed before the run starts, so the very first line is traced.
            ScriptRun.ScriptHost.TraceCallback = TraceCallback;

            Initialize();

            RaiseDebuggingStarted(new DebuggingStartedEventArgs());

            // Attached is set before running, so Break is accepted from the moment the script
            // starts.
            State = DebuggerState.Running;

            try
            {
                // Trace events call TraceCallback on the thread that runs the script, and pauses
                // block that thread.
                await ScriptRun.RunAsync();
            }
            catch (ScriptTerminatedException)
            {
                // The stop requested through StopDebuggingAsync; signalled below.
            }
            catch (Exception e)
            {
                // Any other failure is reported through DebuggerErrorOccured and not rethrown.
                RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs() { Exception = e });
            }

            // Runs however the script ended: the hook is removed and State returns to None, which
            // lets a new StartDebugging begin.
            ScriptRun.ScriptHost.TraceCallback = null;

            State = DebuggerState.None;

            RaiseDebuggingStopped(new DebuggingStoppedEventArgs());

            // Lets a pending StopDebuggingAsync finish however the script ended after the request.
            if (stopDebuggingRequested)
            {
                debuggingStoppedEvent.Set();
            }
        }

        private void OnBreakpointHit(TraceBackFrame frame)
        {
            SetExecutionStoppedState(frame, ExecutionStopReason.Breakpoint);
            WaitForCommand();
        }

        private void OnBreak(TraceBackFrame frame)
        {
            // Cleared before pausing, so one Break causes exactly one stop.
            breakRequested = false;
            SetExecutionStoppedState(frame, ExecutionStopReason.Break);
            WaitForCommand();
        }

        private void SetExecutionStoppedState(
            TraceBackFrame frame, ExecutionStopReason reason, ExceptionDescription exception = null)
        {
            // Paused is set before ExecutionStopped is raised, so handlers can call
            // GetStackFramesAsync and GetVariablesInScopeAsync without failing their state checks.
            State = DebuggerState.Break;

            int lineNumber = (int)frame.f_lineno;

            // Columns are 0 and the start and end lines are equal, so the position spans the whole
            // current line.
            executionPosition = new ExecutionPosition()
            {
                File = frame.f_code.co_filename,
                Line = lineNumber,
                StartLine = lineNumber,
                EndLine = lineNumber,
                StartColumn = 0,
                EndColumn = 0
            };

            RaiseExecutionStopped(new ExecutionStoppedEventArgs()
            {
                StopReason = reason,
                Position = executionPosition,
                Exception = exception
            });
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.GetExecutionPositionAsync" />.
        /// </summary>
        public Task<ExecutionPosition> GetExecutionPositionAsync(
            CancellationToken cancellationToken = default)
        {
            // Returns null while running, because SetExecutionResumedState clears the position.
            return Task.FromResult(executionPosition);
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.GetThreadsAsync" />.
        /// </summary>
        public Task<ThreadsRetrievalResult> GetThreadsAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs on the script thread. An exception event is handled first; line events are then
        /// tested in order for a stop request, break-on-start, a user break, a breakpoint and a
        /// pending step, and each line stops at most once. Returning TraceCallback keeps the frame
        /// traced.
        /// </summary>
        private TracebackDelegate TraceCallback(TraceBackFrame frame, string @event, object arg)
        {
            // Cleared at every event, so a frame switch or cached stack lasts only until execution
            // moves on.
            currentFrame = frame;
            activeFrame = null;
            nativeCallStack = null;

            // Every exception event pauses, whether or not the script later catches it; once a
            // stop is requested, exceptions no longer pause.
            if (@event == TraceEvents.Exception && !stopDebuggingRequested)
            {
                OnException(frame, (PythonTuple)arg);
                return TraceCallback;
            }

            if (@event == TraceEvents.Line)
            {
                if (stopDebuggingRequested)
                {
                    // The stop request takes effect only here, at a line event. The throw unwinds
                    // the script out of RunAsync into the ScriptTerminatedException catch in
                    // StartDebugging.
                    throw new ScriptTerminatedException();
                }

                // this check is useful to prevent debugging of *.pyd and *.dll files by default
                if (!firstSourceLineExecuted)
                {
                    if (File.Exists(frame.f_code.co_filename))
                    {
                        firstSourceLineExecuted = true;

                        if (options.BreakOnStart)
                        {
                            OnBreakOnStart(frame);
                            return TraceCallback;
                        }
                    }
                }

                // Example: if Break was requested and a breakpoint sits on the same line, the stop
                // is reported as UserBreak, because this check comes first.
                if (breakRequested)
                {
                    OnBreak(frame);
                    return TraceCallback;
                }

                if (IsBreakpointHit(frame))
                {
                    OnBreakpointHit(frame);
                    return TraceCallback;
                }

                // Any line after a step ends it. With StepInto this may be the first line of a
                // called function; with StepOver, calls are not traced, so the next line is in
                // this frame or its caller.
                if (waitForStepToCompleteMode != WaitForStepToCompleteMode.None &&
                    waitForStepToCompleteMode != WaitForStepToCompleteMode.StepOut)
                {
                    OnStepComplete(frame);
                    return TraceCallback;
                }
            }

            // Stepping out: the frame being left returns, and the next line event ends the step.
            if (@event == TraceEvents.Return && waitForStepToCompleteMode == WaitForStepToCompleteMode.StepOut)
            {
                waitForStepToCompleteMode = WaitForStepToCompleteMode.StepInto;
            }

            if (@event == TraceEvents.Call &&
                (waitForStepToCompleteMode == WaitForStepToCompleteMode.StepOver ||
                 waitForStepToCompleteMode == WaitForStepToCompleteMode.StepOut))
            {
                // Under the standard trace protocol, returning null from a call event leaves the
                // new frame untraced, so neither steps nor breakpoints stop inside a function
                // being stepped over or out of.
                return null;
            }

            return TraceCallback;
        }

        private void OnException(TraceBackFrame frame, PythonTuple exception)
        {
            // Uses the Python __name__ when the first tuple element is a type; otherwise uses its
            // ToString.
            string GetTypeName(object value)
            {
                if (value is PythonType type)
                {
                    return PythonType.Get__name__(type);
                }

                return value.ToString();
            }

            // "$exception" is the expression the host is given for evaluating the exception.
            SetExecutionStoppedState(frame, ExecutionStopReason.ExceptionThrown, exception: new ExceptionDescription()
            {
                ExceptionEvaluationExpression = "$exception",
                ExceptionType = GetTypeName(exception[0]),
                Message = exception[1].ToString()
            });

            currentException = exception[1];

            WaitForCommand();
        }

        private bool IsBreakpointHit(TraceBackFrame frame)
        {
            return Breakpoints.Breakpoints.Any(x =>
                x.Enabled &&
                x.FilePath.Equals(frame.f_code.co_filename, StringComparison.OrdinalIgnoreCase) &&
                x.LineNumber == (int)frame.f_lineno);
        }

        private void OnStepComplete(TraceBackFrame frame)
        {
            // Cleared before pausing, so the stop ends the step and the next resume starts clean.
            waitForStepToCompleteMode = WaitForStepToCompleteMode.None;
            SetExecutionStoppedState(frame, ExecutionStopReason.StepComplete);
            WaitForCommand();
        }

        private void OnBreakOnStart(TraceBackFrame frame)
        {
            // Break-on-start is reported as BreakpointHit.
            SetExecutionStoppedState(frame, ExecutionStopReason.Breakpoint);
            WaitForCommand();
        }

        /// <summary>
        /// Blocks the script thread. It polls every 10 ms so a stop request can end the wait
        /// without any command; the callback then returns and the next line event throws
        /// ScriptTerminatedException.
        /// </summary>
        internal void WaitForCommand()
        {
            while (!commandAvailableEvent.WaitOne(TimeSpan.FromMilliseconds(10)))
            {
                if (stopDebuggingRequested)
                {
                    return;
                }
            }

            while (commands.TryDequeue(out DebuggerCommand command))
            {
                // Drains everything queued and then returns, which lets the script continue. An
                // exception thrown by an action leaves the later actions in the queue.
                command.Action();
            }
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.StartDebugging()" />.
        /// </summary>
        public void StartDebugging()
        {
            StartDebugging(StartDebuggingOptions.Default);
        }

        /// <summary>
        /// Callable from any thread; the action runs only when the script thread next drains the
        /// queue in WaitForCommand.
        /// </summary>
        internal void ExecuteCommand(Action action)
        {
            var command = new DebuggerCommand(action);
            commands.Enqueue(command);

            commandAvailableEvent.Set();
        }

        private void Step(bool into)
        {
            RaiseBeforeStep();
            ExecuteCommand(() =>
            {
                if (State != DebuggerState.Break)
                {
                    throw new InvalidOperationException();
                }

                SetExecutionResumedState();
                // Set inside the same command, before the callback returns, so the very next trace
                // event sees the step mode.
                waitForStepToCompleteMode = into ? WaitForStepToCompleteMode.StepInto : WaitForStepToCompleteMode.StepOver;
            });
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.StepInto" />.
        /// </summary>
        public void StepInto()
        {
            Step(into: true);
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.StepOver" />.
        /// </summary>
        public void StepOver()
        {
            Step(into: false);
        }

        private void SetExecutionResumedState()
        {
            // Raised before State changes, so ExecutionResumed handlers still see Paused.
            RaiseExecutionResumed(new ExecutionResumedEventArgs());

            executionPosition = null;

            State = DebuggerState.Running;
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.StepOut" />.
        /// </summary>
        public void StepOut()
        {
            RaiseBeforeStep();
            ExecuteCommand(() =>
            {
                if (State != DebuggerState.Break)
                {
                    throw new InvalidOperationException();
                }

                SetExecutionResumedState();
                // Line events are passed over until this frame returns; the next line then ends
                // the step, normally in the caller.
                waitForStepToCompleteMode = WaitForStepToCompleteMode.StepOut;
            });
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.StopDebuggingAsync(CancellationToken)" />.
        /// </summary>
        public async Task StopDebuggingAsync(CancellationToken cancellationToken = default)
        {
            if (State == DebuggerState.None)
            {
                throw new InvalidOperationException();
            }

            RaiseBeforeStop();
            // Picked up by the polling in WaitForCommand and by the next line event; the await
            // completes only when StartDebugging signals debuggingStoppedEvent.
            stopDebuggingRequested = true;
            await debuggingStoppedEvent.WaitOneAsync();
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.SwitchToStackFrame" />.
        /// </summary>
        public void SwitchToStackFrame(StackFrame frame)
        {
            // Reads the cached field directly, so the stack must already have been built during
            // this pause, for example by GetStackFramesAsync; frame.Index is a position in that
            // array.
            activeFrame = nativeCallStack[frame.Index];
            RaiseStackFrameSwitched(new StackFrameSwitchedEventArgs() { Frame = frame });
        }

        /// <summary>
        /// See <see cref="IScriptDebugger.TrySetNextStatementAsync" />.
        /// </summary>
        public Task<Result> TrySetNextStatementAsync(
            int lineNumber, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raises the <see cref="StateChanged"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseStateChanged(DebuggerStateChangedEventArgs e)
        {
            SyncRaiseEvent(() => StateChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="ActiveThreadChanged"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseActiveThreadChanged(ActiveThreadChangedEventArgs e)
        {
            SyncRaiseEvent(() => ActiveThreadChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="DebuggerErrorOccured"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseDebuggerErrorOccured(DebuggerErrorOccuredEventArgs e)
        {
            SyncRaiseEvent(() => DebuggerErrorOccured?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="DebuggingStarted"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseDebuggingStarted(DebuggingStartedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStarted?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="DebuggingStopped"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseDebuggingStopped(DebuggingStoppedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStopped?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="ExecutionResumed"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseExecutionResumed(ExecutionResumedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionResumed?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="ExecutionStopped"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseExecutionStopped(ExecutionStoppedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionStopped?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="LogMessageReceived"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseLogMessageReceived(LogMessageReceivedEventArgs e)
        {
            SyncRaiseEvent(() => LogMessageReceived?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="StackFrameSwitched"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseStackFrameSwitched(StackFrameSwitchedEventArgs e)
        {
            SyncRaiseEvent(() => StackFrameSwitched?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="BeforeContinue"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseBeforeContinue()
        {
            SyncRaiseEvent(() => BeforeContinue?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raises the <see cref="BeforeStep"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseBeforeStep()
        {
            SyncRaiseEvent(() => BeforeStep?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raises the <see cref="BeforeStop"/> event and performs the actions defined by derived classes.
        /// </summary>
        protected virtual void RaiseBeforeStop()
        {
            SyncRaiseEvent(() => BeforeStop?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Every event passes through here. EventsSyncAction lets the host invoke handlers where it
        /// chooses; without it, handlers run on the raising thread, which for stops and resumes is
        /// the script thread.
        /// </summary>
        private void SyncRaiseEvent(Action action)
        {
            if (EventsSyncAction != null)
            {
                EventsSyncAction(action);
                return;
            }

            action();
        }
    }
}
