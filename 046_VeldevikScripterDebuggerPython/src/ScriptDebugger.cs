/*
 * Drives a Python script under a line tracer and turns its trace events into debugger stops,
 * steps, breakpoint hits and exception reports for a host. StartDebugging installs TraceCallback
 * on the script host and runs the script, either on the caller's thread or on a pool thread. Each
 * trace event then reaches TraceCallbackCore on the script thread, which decides whether to pause.
 * A pause sets the Break state, raises ExecutionStopped and blocks the script thread in
 * WaitForCommand. Host calls such as Continue, the Step methods and the stack and variable queries
 * enqueue closures through ExecuteCommand, so they run on the paused script thread rather than on
 * the caller's. Stopping sets a flag that makes the next traced line throw
 * ScriptTerminatedException, which StartDebugging catches before it clears the callbacks and
 * raises DebuggingStopped.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Veldevik.Scripter.Python;
using Veldevik.Scripter.Debugger.Python.ExpressionEvaluation;
using System.Threading;
using System.Collections.Concurrent;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Common.Python;

namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// Enables Python script execution tracing, breakpoints, exceptions and
    /// other debugging features.
    /// </summary>
    public class ScriptDebugger : IScriptDebugger
    {
        /// <summary>
        /// Gets or sets recursion limit for the script.
        /// </summary>
        public virtual int RecursionLimit { get; set; } = DefaultRecursionLimit;

        /// <summary>
        /// Gets or sets recursion limit by default.
        /// </summary>
        public static int DefaultRecursionLimit = 500;

        /// <summary>
        /// Guards only the state field; the other fields are shared between the host thread and the
        /// script thread without this lock.
        /// </summary>
        private object stateLock = new object();

        /// <summary>
        /// Set by StartDebugging for each session; IsMyCode and the exception filters read it while
        /// tracing.
        /// </summary>
        private StartDebuggingOptions options =
            PythonStartDebuggingOptions.Default;

        private Scripter.Python.IScriptRun scriptRun;
        private ExpressionEvaluationService expressionEvaluationService;
        private Veldevik.Scripter.Debugger.Python.ExpressionEvaluation.ExpressionEvaluator expressionEvaluator;
        private IScopeResolutionService scopeResolutionService;
        private IScriptBreakpoints breakpoints;
        private DebuggerState state;
        /// <summary>
        /// Set by Break on a host thread and cleared by OnBreak on the script thread, hence
        /// volatile. It is acted on only at the next line event in a file that IsMyCode accepts.
        /// </summary>
        private volatile bool breakRequested;
        /// <summary>
        /// Frames from the innermost (index 0) outward, built lazily by NativeCallStack and
        /// discarded at every trace event, so the indexes handed out by GetCallStack match only
        /// until the script moves on.
        /// </summary>
        private TraceBackFrame[] nativeCallStack;
        /// <summary>
        /// Makes the BreakOnStart check fire at most once per session, on the first line event in a
        /// listed script source file.
        /// </summary>
        private bool firstSourceLineExecuted;
        /// <summary>
        /// Frame of the latest trace event or unhandled exception; activeFrame, when set by
        /// SwitchToStackFrame, overrides it for evaluation until the next trace event.
        /// </summary>
        private TraceBackFrame currentFrame;
        private TraceBackFrame activeFrame;
        /// <summary>
        /// Exception object shown at the current stop; the expression evaluation service reads it
        /// through a delegate, so it always sees the latest value.
        /// </summary>
        private object currentException;
        /// <summary>
        /// Position of the current stop, null while running; GetExecutionPositionAsync returns it
        /// as is.
        /// </summary>
        private ExecutionPosition executionPosition;
        /// <summary>
        /// Pending step kind, set by a step command and consumed in TraceCallbackCore; StepOut
        /// turns into StepInto at the first return event from a traced frame.
        /// </summary>
        private WaitForStepToCompleteMode waitForStepToCompleteMode;
        /// <summary>
        /// Auto-reset, so one Set wakes one WaitForCommand; commands enqueued before that wake are
        /// all drained together.
        /// </summary>
        private AutoResetEvent commandAvailableEvent = new AutoResetEvent(false);
        /// <summary>
        /// Signalled at the end of StartDebugging when a stop was requested, which releases
        /// StopDebuggingAsync.
        /// </summary>
        private AutoResetEvent debuggingStoppedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written by StopDebuggingAsync on the host thread and polled by the script thread in
        /// WaitForCommand and at each line event.
        /// </summary>
        private volatile bool stopDebuggingRequested;
        /// <summary>
        /// Closures waiting to run on the script thread while it is paused; ExecuteCommand fills it
        /// and WaitForCommand drains it in FIFO order.
        /// </summary>
        private ConcurrentQueue<DebuggerCommand> commands = new ConcurrentQueue<DebuggerCommand>();
        /// <summary>
        /// Frame of the most recent exception trace event, recorded before any option filter;
        /// OnUnhandledException shows its stop there.
        /// </summary>
        private TraceBackFrame lastThrownExceptionFrame;
        /// <summary>
        /// File and line of the last thrown-exception stop, used by AlreadyThrown to skip a repeat
        /// stop at the same place.
        /// </summary>
        private ExecutionPosition lastThrownExecutionPosition;

        /// <summary>
        /// What the tracer waits for after a step command: StepInto and StepOver stop at the next
        /// traced line, while StepOut first waits for a return.
        /// </summary>
        private enum WaitForStepToCompleteMode
        {
            None,
            StepInto,
            StepOver,
            StepOut,
        }

        /// <summary>
        /// Event names the Python tracer passes as the second trace argument, matching the
        /// sys.settrace events.
        /// </summary>
        private class TraceEvents
        {
            public const string Call = "call";
            public const string Line = "line";
            public const string Return = "return";
            public const string Exception = "exception";
        }

        /// <inheritdoc/>
        public event System.EventHandler BeforeContinue;

        /// <inheritdoc/>
        public event System.EventHandler BeforeStep;

        /// <inheritdoc/>
        public event System.EventHandler BeforeStop;

        /// <inheritdoc/>
        public event EventHandler<SourceFileLocationResolveEventArgs> SourceFileLocationResolve;

        /// <inheritdoc/>
        public event EventHandler<ActiveThreadChangedEventArgs> ActiveThreadChanged;

        /// <inheritdoc/>
        public event EventHandler<DebuggerErrorOccuredEventArgs> DebuggerErrorOccured;

        /// <inheritdoc/>
        public event EventHandler<DebuggingStartedEventArgs> DebuggingStarted;

        /// <inheritdoc/>
        public event EventHandler<DebuggingStoppedEventArgs> DebuggingStopped;

        /// <inheritdoc/>
        public event EventHandler<ExecutionResumedEventArgs> ExecutionResumed;

        /// <inheritdoc/>
        public event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;

        /// <inheritdoc/>
        public event EventHandler<LogMessageReceivedEventArgs> LogMessageReceived;

        /// <inheritdoc/>
        public event EventHandler<StackFrameSwitchedEventArgs> StackFrameSwitched;

        /// <inheritdoc/>
        public event EventHandler<DebuggerStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Explicit interface member returning the same field as the public ScriptRun property.
        /// </summary>
        Scripter.Python.IScriptRun IScriptDebugger.ScriptRun => scriptRun;

        /// <inheritdoc cref="IScriptDebugger.ScriptRun"/>
        public Veldevik.Scripter.Python.IScriptRun ScriptRun
        {
            get => scriptRun;
            set
            {
                if (scriptRun == value)
                    return;
                scriptRun = value;
            }
        }

        /// <inheritdoc cref="IScriptDebugger.Options"/>
        public StartDebuggingOptions Options => options;

        /// <inheritdoc cref="IScriptDebugger.Breakpoints"/>
        public IScriptBreakpoints Breakpoints
        {
            get
            {
                // Created on first access and bound to this debugger; IsBreakpointHit reads it
                // through this property.
                if (breakpoints == null)
                    breakpoints = new ScriptBreakpoints(this);
                return breakpoints;
            }
        }

        /// <inheritdoc/>
        public Action<Delegate> EventsSyncAction { get; set; }

        /// <inheritdoc cref="IScriptDebugger.IsStarted"/>
        public bool IsStarted =>
            State == DebuggerState.Break || State == DebuggerState.Running;

        /// <inheritdoc cref="IScriptDebugger.State"/>
        public DebuggerState State
        {
            get
            {
                lock (stateLock)
                {
                    return state;
                }
            }

            // Compares and assigns under stateLock but raises StateChanged after leaving it, so
            // the lock is never held while handlers run. Setting the same value raises nothing.
            private set
            {
                DebuggerState oldState;
                DebuggerState newState;
                lock (stateLock)
                {
                    if (state == value)
                        return;
                    oldState = state;
                    newState = value;
                    state = value;
                }

                RaiseStateChanged(
                    new DebuggerStateChangedEventArgs
                    {
                        OldState = oldState,
                        NewState = newState,
                    });
            }
        }

        /// <inheritdoc cref="IScriptDebugger.ExpressionEvaluator"/>
        public IExpressionEvaluator ExpressionEvaluator
        {
            get
            {
                if (expressionEvaluator == null)
                {
                    // The evaluator receives a delegate rather than the service, so the service is
                    // built only when an evaluation first needs it.
                    expressionEvaluator = new Veldevik.Scripter.Debugger.Python.ExpressionEvaluation.ExpressionEvaluator(
                    this, () => ExpressionEvaluationService);
                }

                return expressionEvaluator;
            }
        }

        /// <inheritdoc cref="IScriptDebugger.ScopeResolutionService"/>
        public IScopeResolutionService ScopeResolutionService
        {
            get
            {
                if (scopeResolutionService == null)
                    scopeResolutionService = new ScopeResolutionService(this);
                return scopeResolutionService;
            }
        }

        /// <inheritdoc cref="IScriptDebugger.Capabilities"/>
        public DebuggerCapabilities Capabilities => DebuggerCapabilities.RunToPosition;

        /// <summary>
        /// The base-interface view of ScriptRun also returns the same field.
        /// </summary>
        Veldevik.Scripter.IScriptRunBase IScriptDebuggerBase.ScriptRun => scriptRun;

        private Veldevik.Scripter.Debugger.Python.ExpressionEvaluation.ExpressionEvaluationService ExpressionEvaluationService
        {
            get
            {
                if (expressionEvaluationService == null)
                {
                    // Captures ScriptRun once at creation. The frame and exception are read
                    // through delegates at each evaluation, so the service follows each stop and
                    // each SwitchToStackFrame without being rebuilt.
                    expressionEvaluationService =
                        new Veldevik.Scripter.Debugger.Python.ExpressionEvaluation.ExpressionEvaluationService(
                        ScriptRun,
                        () => GetActiveFrame().Frame,
                        () => currentException);
                }

                return expressionEvaluationService;
            }
        }

        private TraceBackFrame[] NativeCallStack
        {
            get
            {
                // Walks the f_back chain from currentFrame on first use after each trace event; it
                // needs currentFrame set, which holds once a trace event or an unhandled exception
                // has occurred.
                if (nativeCallStack == null)
                    nativeCallStack = GetNativeCallStack(currentFrame);
                return nativeCallStack;
            }
        }

        /// <inheritdoc cref="IScriptDebugger.EnableBreakpoint"/>
        public void EnableBreakpoint(string filePath, int lineNumber, bool enable)
        {
        }

        /// <inheritdoc cref="IScriptDebugger.AddBreakpoint"/>
        public void AddBreakpoint(string filePath, int lineNumber)
        {
        }

        /// <inheritdoc cref="IScriptDebugger.RemoveBreakpoint"/>
        public void RemoveBreakpoint(string filePath, int lineNumber)
        {
        }

        /// <inheritdoc cref="IScriptDebugger.ActivateThread"/>
        public void ActivateThread(int threadId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="IScriptDebugger.Break"/>
        public void Break()
        {
            // Only marks the request; the script thread stops at its next line event in a traced
            // file, so the break is not immediate.
            if (State != DebuggerState.Running)
                throw new InvalidOperationException();
            breakRequested = true;
        }

        /// <inheritdoc cref="IScriptDebugger.ClearTemporaryGeneratedModules"/>
        public void ClearTemporaryGeneratedModules()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="IScriptDebugger.Continue"/>
        public void Continue()
        {
            // Raised on the caller's thread before the command is queued, so it always comes
            // before ExecutionResumed.
            RaiseBeforeContinue();

            ExecuteCommand(() =>
            {
                // The check runs on the script thread when the command is dequeued, so it sees the
                // state at that moment rather than when Continue was called.
                if (State != DebuggerState.Break)
                    throw new InvalidOperationException();
                // Returning from this command lets WaitForCommand return and the paused trace
                // callback carry on with the script.
                SetExecutionResumedState();
            });
        }

        /// <inheritdoc cref="IScriptDebugger.EvaluateCurrentExceptionAsync"/>
        public Task<ExpressionEvaluationResult> EvaluateCurrentExceptionAsync(
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="IScriptDebugger.EvaluateExpressionAsync"/>
        public Task<ExpressionEvaluationResult> EvaluateExpressionAsync(
            ExpressionEvaluationRequest request,
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="IScriptDebugger.EvaluateExpressionsAsync"/>
        public Task<IEnumerable<ExpressionEvaluationResult>> EvaluateExpressionsAsync(
            IEnumerable<ExpressionEvaluationRequest> requests,
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="IScriptDebugger.GetStackFramesAsync"/>
        public Task<StackFramesRetrievalResult> GetStackFramesAsync(
            CancellationToken cancellationToken = default)
        {
            // A paused state is required because the frames are read on the script thread, which
            // takes commands only while paused.
            if (State != DebuggerState.Break)
                throw new InvalidOperationException();

            AutoResetEvent waitEvent = new(false);
            StackFrame[] frames = null;
            // The command signals the caller and then waits again, keeping the script paused after
            // the query; a later command such as Continue then runs inside this nested wait.
            ExecuteCommand(() =>
            {
                frames = GetCallStack();
                waitEvent.Set();
                WaitForCommand();
            });
            // Blocks the caller until the script thread has filled frames; the returned task is
            // already complete.
            waitEvent.WaitOne();

            return Task.FromResult(new StackFramesRetrievalResult
            {
                Frames = frames,
            });
        }

        /// <inheritdoc cref="IScriptDebugger.GetVariablesInScopeAsync"/>
        public Task<VariablesRetrievalResult> GetVariablesInScopeAsync(
            CancellationToken cancellationToken = default)
        {
            if (State != DebuggerState.Break)
                throw new InvalidOperationException();

            AutoResetEvent waitEvent = new(false);
            string[] names = null;
            ExecuteCommand(() =>
            {
                // Filters the active frame's locals. It drops names starting with "__", values
                // whose text starts with "<module '" or "<class '", and values that convert to a
                // CLR System.Type; a value that fails conversion with InvalidCastException is
                // kept. Example: locals __name__, x = 5 and os = <module 'os'> yield just ["x"].
                names = GetActiveFrame().Locals.Where(x =>
                {
                    if (x.Key.StartsWith("__"))
                        return false;
                    string s = x.Value.ToString();
                    if (s.StartsWith("<module '"))
                        return false;
                    if (s.StartsWith("<class '"))
                        return false;
                    try
                    {
                        var ob = x.Value.As<object>();
                        if (ob is System.Type)
                            return false;
                    }
                    catch (InvalidCastException)
                    {
                    }

                    return true;
                })
                .Select(x => x.Key.ToString()).ToArray();
                // Same handshake as GetStackFramesAsync: signal the caller, then stay paused for
                // the next command.
                waitEvent.Set();
                WaitForCommand();
            });
            waitEvent.WaitOne();

            return Task.FromResult(new VariablesRetrievalResult
            {
                VariableNames = names,
            });
        }

        /// <inheritdoc cref="IScriptDebugger.SetRunToPositionBreakpoint"/>
        public void SetRunToPositionBreakpoint(RunToPositionBreakpoint breakpoint)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="IScriptDebugger.RunScript"/>
        public virtual void RunScript(string[] args = null)
        {
            // Runs the script without tracing, installing only output forwarding and the recursion
            // limit; with a null ScriptRun it does nothing.
            if (scriptRun != null)
            {
                scriptRun.ScriptHost.TextOutputCallback = TextOutputCallback;
                scriptRun.ScriptHost.RecursionLimit = RecursionLimit;
                try
                {
                    scriptRun.Run();
                }
                catch (System.Exception e)
                {
                    // Failures are reported through DebuggerErrorOccured rather than thrown to the
                    // caller.
                    RaiseDebuggerErrorOccured(new()
                    {
                        Exception = e,
                    });
                }
                finally
                {
                    // Resets the host to PythonScriptHost.DefaultRecursionLimit, not to whatever
                    // limit it had before the run.
                    scriptRun.ScriptHost.TextOutputCallback = null;
                    scriptRun.ScriptHost.RecursionLimit =
                        PythonScriptHost.DefaultRecursionLimit;
                }
            }
        }

        /// <inheritdoc cref="IScriptDebugger.RunScriptAsync"/>
        public virtual async void RunScriptAsync(string[] args = null)
        {
            // Same setup and cleanup as RunScript, but awaits RunAsync; as an async void method it
            // returns to its caller at the first await that does not complete at once.
            if (scriptRun != null)
            {
                scriptRun.ScriptHost.TextOutputCallback = TextOutputCallback;
                scriptRun.ScriptHost.RecursionLimit = RecursionLimit;
                try
                {
                    await scriptRun.RunAsync();
                }
                catch (System.Exception e)
                {
                    RaiseDebuggerErrorOccured(new()
                    {
                        Exception = e,
                    });
                }
                finally
                {
                    scriptRun.ScriptHost.TextOutputCallback = null;
                    scriptRun.ScriptHost.RecursionLimit =
                        PythonScriptHost.DefaultRecursionLimit;
                }
            }
        }

        /// <inheritdoc cref="IScriptDebugger.StartDebugging(StartDebuggingOptions)"/>
        public async void StartDebugging(
            StartDebuggingOptions options)
        {
            // A null options falls back to the default Python options; the checks below throw
            // before any state changes.
            if (options == null)
                options = PythonStartDebuggingOptions.Default;
            if (ScriptRun == null)
                throw new InvalidOperationException("Script property is null.");
            if (State != DebuggerState.None)
                throw new InvalidOperationException(
                    "Debugging is already in progress.");
            // Compiles only when not compiled yet; a failed compile ends the call silently, with
            // the state still None and no events raised.
            ReinitializeScriptIfNeeded();
            if (ScriptRun.ScriptHost.CompileFailed)
                return;
            this.options = options;
            // Startup is visible to StateChanged handlers while the callbacks are installed and
            // the fields are reset; Running follows after DebuggingStarted.
            State = DebuggerState.Startup;
            ScriptRun.ScriptHost.TraceCallback = TraceCallback;
            ScriptRun.ScriptHost.TextOutputCallback = TextOutputCallback;
            scriptRun.ScriptHost.RecursionLimit = RecursionLimit;
            Initialize();
            RaiseDebuggingStarted(new());
            State = DebuggerState.Running;

            // With RunSynchronously the script runs on the calling thread and StartDebugging
            // returns only when it ends; otherwise it runs on a thread-pool thread and this method
            // returns at the await.
            Task ExecuteScriptAsync(Action action)
            {
                if (options is PythonStartDebuggingOptions o && o.RunSynchronously)
                {
                    action();
                    return Task.FromResult(0);
                }
                else
                {
                    return Task.Run(action);
                }
            }

            try
            {
                await ExecuteScriptAsync(() =>
                {
                    try
                    {
                        // A non-empty MethodName runs that single function with MethodArgs instead
                        // of the whole script.
                        if (!string.IsNullOrEmpty(options.MethodName))
                        {
                            ScriptRun.RunFunction(
                                options.MethodName, options.MethodArgs);
                        }
                        else
                        {
                            scriptRun.Run();
                        }
                    }
                    catch (ScriptTerminatedException)
                    {
                        // Termination passes straight up so the outer catch can swallow it without
                        // treating it as an error.
                        throw;
                    }
                    catch (global::Python.Runtime.PythonException e)
                    {
                        // With BreakOnUnhandledExceptions the script thread pauses here, inside
                        // the catch and under the Gil, until a command resumes it; the exception
                        // is then rethrown to end the run.
                        if (options.BreakOnUnhandledExceptions)
                        {
                            using var _ = ((PythonScriptHost)ScriptRun.ScriptHost).Engine.Gil;
                            OnUnhandledPythonException(e);
                        }
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (options.BreakOnUnhandledExceptions)
                        {
                            // The same pause for a CLR exception, shown at the frame of the last
                            // exception trace event.
                            using var _ = ((PythonScriptHost)ScriptRun.ScriptHost).Engine.Gil;
                            OnUnhandledException(e);
                        }
                        throw;
                    }
                });
            }
            catch (ScriptTerminatedException)
            {
            }
            catch (Exception e)
            {
                // A failure after a stop request is treated as part of stopping and is not
                // reported.
                if (!stopDebuggingRequested)
                {
                    RaiseDebuggerErrorOccured(new()
                    {
                        Exception = e,
                    });
                }
            }

            // Runs after normal completion or either catch, restoring the host before State
            // returns to None.
            ScriptRun.ScriptHost.TraceCallback = null;
            ScriptRun.ScriptHost.TextOutputCallback = null;
            scriptRun.ScriptHost.RecursionLimit =
                PythonScriptHost.DefaultRecursionLimit;
            State = DebuggerState.None;
            RaiseDebuggingStopped(new());
            // A pending StopDebuggingAsync completes however the script ended after the request
            // (terminated at a line, or unwound by an exception).
            if (stopDebuggingRequested)
                debuggingStoppedEvent.Set();
        }

        /// <inheritdoc cref="IScriptDebugger.Attach"/>
        public void Attach()
        {
            // Passes through Startup and Running, then clears the callbacks and returns to None
            // within this call, raising DebuggingStarted and then DebuggingStopped. It sets
            // neither options nor the recursion limit.
            if (ScriptRun == null)
                throw new InvalidOperationException("Script property is null.");
            if (State != DebuggerState.None)
                throw new InvalidOperationException(
                    "Debugging is already in progress.");
            if (ScriptRun.ScriptHost.CompileFailed)
                return;
            State = DebuggerState.Startup;
            ScriptRun.ScriptHost.TraceCallback = TraceCallback;
            ScriptRun.ScriptHost.TextOutputCallback = TextOutputCallback;
            Initialize();
            RaiseDebuggingStarted(new());
            State = DebuggerState.Running;
            ScriptRun.ScriptHost.TraceCallback = null;
            ScriptRun.ScriptHost.TextOutputCallback = null;
            State = DebuggerState.None;
            RaiseDebuggingStopped(new());
        }

        /// <inheritdoc cref="IScriptDebugger.Detach"/>
        public void Detach()
        {
            // Clears the host callbacks and forces the None state without waiting for the script
            // or setting stopDebuggingRequested.
            if (ScriptRun == null)
                throw new InvalidOperationException("Script property is null.");
            ScriptRun.ScriptHost.TraceCallback = null;
            ScriptRun.ScriptHost.TextOutputCallback = null;
            State = DebuggerState.None;
            RaiseDebuggingStopped(new());
        }

        /// <inheritdoc cref="IScriptDebugger.GetExecutionPositionAsync"/>
        public Task<ExecutionPosition> GetExecutionPositionAsync(
            CancellationToken cancellationToken = default)
        {
            // Null while running; it is set only when a stop occurs.
            return Task.FromResult(executionPosition);
        }

        /// <inheritdoc cref="IScriptDebugger.GetThreadsAsync"/>
        public Task<ThreadsRetrievalResult> GetThreadsAsync(
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc cref="IScriptDebugger.StartDebugging()"/>
        public void StartDebugging()
        {
            StartDebugging(PythonStartDebuggingOptions.Default);
        }

        /// <inheritdoc cref="IScriptDebugger.StepInto"/>
        public void StepInto()
        {
            Step(true);
        }

        /// <inheritdoc cref="IScriptDebugger.StepOver"/>
        public void StepOver()
        {
            Step(false);
        }

        /// <inheritdoc cref="IScriptDebugger.StepOut"/>
        public void StepOut()
        {
            // Same command pattern as Step, but this mode makes the tracer ignore line events
            // until a traced frame returns.
            RaiseBeforeStep();

            ExecuteCommand(() =>
            {
                if (State != DebuggerState.Break)
                    throw new InvalidOperationException();
                SetExecutionResumedState();
                waitForStepToCompleteMode = WaitForStepToCompleteMode.StepOut;
            });
        }

        /// <inheritdoc cref="IScriptDebugger.StopDebuggingAsync"/>
        public async Task StopDebuggingAsync(
            CancellationToken cancellationToken = default)
        {
            // Only sets the flag and waits. A paused WaitForCommand notices the flag within its 10
            // ms poll, and the next line event throws ScriptTerminatedException, which unwinds to
            // StartDebugging.
            if (State == DebuggerState.None)
                throw new InvalidOperationException();

            RaiseBeforeStop();

            stopDebuggingRequested = true;

            // Completes when StartDebugging signals debuggingStoppedEvent after its cleanup.
            await debuggingStoppedEvent.WaitOneAsync();
        }

        /// <inheritdoc cref="IScriptDebugger.SwitchToStackFrame"/>
        public void SwitchToStackFrame(StackFrame frame)
        {
            // Reads the cached nativeCallStack field rather than the property, so it relies on
            // GetCallStack having built it since the last trace event; frame.Index 0 is the
            // innermost frame.
            activeFrame = nativeCallStack[frame.Index];

            RaiseStackFrameSwitched(
                new StackFrameSwitchedEventArgs
                {
                    Frame = frame,
                });
        }

        /// <inheritdoc cref="IScriptDebugger.TrySetNextStatementAsync"/>
        public Task<Veldevik.Common.Result> TrySetNextStatementAsync(
            int lineNumber, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        internal void EnableBreakpoint(Breakpoint breakpoint, bool enable)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Wait for debugger command invoked from another thread.
        /// </summary>
        internal void WaitForCommand()
        {
            // Polls every 10 ms so that a stop request can end the wait even when no command
            // arrives; on stop it returns without running queued commands.
            for (; ; )
            {
                if (commandAvailableEvent.WaitOne(TimeSpan.FromMilliseconds(10)))
                    break;
                if (stopDebuggingRequested)
                    return;
            }

            // Runs each queued command in order on the script thread; a command that calls
            // WaitForCommand itself nests another wait before this loop continues.
            while (commands.TryDequeue(out var command))
                command.Action();
        }

        internal void ExecuteCommand(Action action)
        {
            // Enqueue comes before Set: a waiter woken first would find an empty queue and return,
            // resuming the script without running the command.
            DebuggerCommand command = new(action);
            commands.Enqueue(command);
            commandAvailableEvent.Set();
        }

        /// <summary>
        /// Wraps an action queued to run on the script thread.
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
        /// Raises the <see cref="StateChanged"/> event.
        /// </summary>
        protected virtual void RaiseStateChanged(DebuggerStateChangedEventArgs e)
        {
            SyncRaiseEvent(() => StateChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="ActiveThreadChanged"/> event.
        /// </summary>
        protected virtual void RaiseActiveThreadChanged(
            ActiveThreadChangedEventArgs e)
        {
            SyncRaiseEvent(() => ActiveThreadChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="DebuggerErrorOccured"/> event.
        /// </summary>
        protected virtual void RaiseDebuggerErrorOccured(
            DebuggerErrorOccuredEventArgs e)
        {
            SyncRaiseEvent(() => DebuggerErrorOccured?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="DebuggingStarted"/> event.
        /// </summary>
        protected virtual void RaiseDebuggingStarted(DebuggingStartedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStarted?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="DebuggingStopped"/> event.
        /// </summary>
        protected virtual void RaiseDebuggingStopped(DebuggingStoppedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStopped?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="ExecutionResumed"/> event.
        /// </summary>
        protected virtual void RaiseExecutionResumed(ExecutionResumedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionResumed?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="ExecutionStopped"/> event.
        /// </summary>
        protected virtual void RaiseExecutionStopped(ExecutionStoppedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionStopped?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="LogMessageReceived"/> event.
        /// </summary>
        protected virtual void RaiseLogMessageReceived(LogMessageReceivedEventArgs e)
        {
            SyncRaiseEvent(() => LogMessageReceived?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="StackFrameSwitched"/> event.
        /// </summary>
        protected virtual void RaiseStackFrameSwitched(StackFrameSwitchedEventArgs e)
        {
            SyncRaiseEvent(() => StackFrameSwitched?.Invoke(this, e));
        }

        /// <summary>
        /// Raises the <see cref="BeforeContinue"/> event.
        /// </summary>
        protected virtual void RaiseBeforeContinue()
        {
            SyncRaiseEvent(() => BeforeContinue?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raises the <see cref="BeforeStep"/> event.
        /// </summary>
        protected virtual void RaiseBeforeStep()
        {
            SyncRaiseEvent(() => BeforeStep?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raises the <see cref="BeforeStop"/> event.
        /// </summary>
        protected virtual void RaiseBeforeStop()
        {
            SyncRaiseEvent(() => BeforeStop?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Called for each trace event.
        /// </summary>
        protected virtual Veldevik.Scripter.Python.TracebackDelegate TraceCallback(
            dynamic frame, dynamic @event, dynamic arg)
        {
            // Holds the engine's Gil for the whole callback, including any pause in
            // WaitForCommand, because the frame and exception are Python objects. The return value
            // becomes the frame's local trace function, and null turns off local tracing there.
            using var _ = ((PythonScriptHost)ScriptRun.ScriptHost).Engine.Gil;

            return TraceCallbackCore(new TraceBackFrame(frame), (string)@event, (object)arg);
        }

        private static TraceBackFrame[] GetNativeCallStack(TraceBackFrame currentFrame)
        {
            List<dynamic> result = new();
            // Index 0 is the given frame; each following entry is the caller reached through
            // f_back.
            AddFrameToCallStack(result, currentFrame.Frame);
            return result.Select(x => new TraceBackFrame(x)).ToArray();
        }

        /// <summary>
        /// Recurses once per frame until f_back is null, so the depth equals the Python stack
        /// depth. Example: main calling f calling g, started from g, gives [g, f, main].
        /// </summary>
        internal static void AddFrameToCallStack(List<dynamic> result, dynamic frame)
        {
            if (frame == null)
                return;

            result.Add(frame);
            AddFrameToCallStack(result, frame.f_back);
        }

        /// <summary>
        /// Prefers a Python "message" attribute when the object has one, otherwise its string form;
        /// null gives null.
        /// </summary>
        private static string GetExceptionObjectMessage(dynamic e)
        {
            if (e is global::Python.Runtime.PyObject py && py.HasAttr("message"))
                return py.GetAttr("message").ToString();
            return e?.ToString();
        }

        private TraceBackFrame GetActiveFrame()
        {
            // The frame chosen with SwitchToStackFrame, or the current one when none has been
            // chosen since the last trace event.
            return activeFrame ?? currentFrame;
        }

        private StackFrame[] GetCallStack()
        {
            // IsTop marks index 0, the innermost frame; IsManaged is set for every frame.
            return NativeCallStack.Select(
                (frame, index) => new StackFrame
                {
                    File = frame.FileName,
                    Index = index,
                    IsManaged = true,
                    IsMyCode = IsMyCode(frame.FileName),
                    IsTop = index == 0,
                    Line = frame.LineNumber,
                    Name = frame.Name,
                }).ToArray();
        }

        private bool ReinitializeScriptIfNeeded()
        {
            // Compiles only when not yet compiled; StartDebugging learns of a failure through
            // ScriptHost.CompileFailed.
            if (!ScriptRun.Compiled)
            {
                if (ScriptRun.Compile())
                    return true;
            }

            return false;
        }

        private void Initialize()
        {
            // Clears all per-session tracing state so a new session starts without stale frames,
            // stops, steps or flags from the previous one.
            lastThrownExceptionFrame = null;
            lastThrownExecutionPosition = null;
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

        private void TextOutputCallback(string value)
        {
            // Drops text reporting ScriptTerminatedException ending a Python thread, so a stop
            // does not show up as script output; everything else is forwarded with "\r" appended.
            if (value.StartsWith("Exception in thread Thread-")
                && value.Contains("Veldevik.Scripter.Debugger.Python.ScriptTerminatedException"))
            {
                return;
            }

            RaiseLogMessageReceived(new()
            {
                Message = value + "\r",
            });
        }

        /// <summary>
        /// Stops with reason Breakpoint and blocks until a command resumes.
        /// </summary>
        private void OnBreakpointHit(TraceBackFrame frame)
        {
            SetExecutionStoppedState(frame, ExecutionStopReason.Breakpoint);
            WaitForCommand();
        }

        private void OnBreak(TraceBackFrame frame)
        {
            // Cleared before the stop so that one Break call produces one stop.
            breakRequested = false;
            SetExecutionStoppedState(frame, ExecutionStopReason.Break);
            WaitForCommand();
        }

        private void SetExecutionStoppedState(
            TraceBackFrame frame, ExecutionStopReason reason,
            ExceptionDescription exception = null)
        {
            // State becomes Break before ExecutionStopped is raised, so handlers can query frames
            // and variables at once.
            State = DebuggerState.Break;
            executionPosition = GetExecutionPosition(frame);

            RaiseExecutionStopped(new()
            {
                StopReason = reason,
                Position = executionPosition,
                Exception = exception,
            });
        }

        private Veldevik.Scripter.Python.TracebackDelegate TraceCallbackCore(
                            TraceBackFrame frame,
                            string @event, dynamic arg)
        {
            // Every event, even one from a filtered file, replaces currentFrame and discards the
            // selected frame and the cached stack.
            currentFrame = frame;
            activeFrame = null;
            nativeCallStack = null;

            // Frames from files that IsMyCode rejects get null, which turns off local tracing for
            // that frame, so its lines are never traced.
            if (!IsMyCode(frame?.FileName))
                return null;

            // Exception events are ignored once stopping, so the ScriptTerminatedException that
            // unwinds the script never causes a stop.
            if (@event == TraceEvents.Exception && !stopDebuggingRequested)
            {
                // The argument arrives either as a CLR array or as a Python value; the latter is
                // converted and wrapped as a PyTuple so that index 1 holds the exception value, as
                // in the (type, value, traceback) triple.
                var args = arg as object[];
                if (args == null)
                    args = (new global::Python.Runtime.PyTuple(global::Python.Runtime.ConverterExtension.ToPython((object)arg)))
                        .ToArray();
                OnThrownException(frame, args);
                return TraceCallback;
            }

            if (@event == TraceEvents.Line)
            {
                // This throw is how a stop request ends the script: it happens at the next traced
                // line and unwinds to StartDebugging.
                if (stopDebuggingRequested)
                    throw new ScriptTerminatedException();

                // The first line seen in a listed script source counts, even if lines in other
                // traced files ran earlier.
                if (!firstSourceLineExecuted)
                {
                    if (IsScriptSourceFile(frame?.FileName))
                    {
                        firstSourceLineExecuted = true;
                        if (options.BreakOnStart)
                        {
                            OnBreakOnStart(frame);
                            return TraceCallback;
                        }
                    }
                }

                // A requested break takes priority over breakpoints and steps on the same line.
                if (breakRequested)
                {
                    OnBreak(frame);
                    return TraceCallback;
                }

                // A breakpoint hit stops without clearing a pending step mode.
                if (IsBreakpointHit(frame))
                {
                    OnBreakpointHit(frame);
                }
                else if (waitForStepToCompleteMode != WaitForStepToCompleteMode.None)
                {
                    // StepOut ignores line events; the Return branch below resolves it.
                    if (waitForStepToCompleteMode == WaitForStepToCompleteMode.StepOut)
                        return TraceCallback;

                    if (!IsMyCode(frame?.FileName))
                        return TraceCallback;
                    // StepInto and StepOver both end here at the first traced line; StepOver
                    // differs only in that called frames were not traced.
                    OnStepComplete(frame);
                }
            }

            if (@event == TraceEvents.Return
                && waitForStepToCompleteMode == WaitForStepToCompleteMode.StepOut)
            {
                if (!IsMyCode(frame?.FileName))
                    return TraceCallback;
                waitForStepToCompleteMode = WaitForStepToCompleteMode.StepInto;
            }

            // During StepOver and StepOut a call event returns null, so the callee runs untraced:
            // it cannot complete the step and its breakpoints are not hit. A StepOut already
            // switched to StepInto no longer matches here.
            if (waitForStepToCompleteMode == WaitForStepToCompleteMode.StepOver
                || waitForStepToCompleteMode == WaitForStepToCompleteMode.StepOut)
            {
                if (@event == TraceEvents.Call)
                    return null;
            }

            return TraceCallback;
        }

        /// <summary>
        /// Case-insensitive substring test against CodeEnvironment.PythonLibPath; with no library
        /// path set, no file counts as library code.
        /// </summary>
        private bool IsLibrarySourceFile(string fileName)
        {
            var path = CodeEnvironment.PythonLibPath;
            if (string.IsNullOrEmpty(path))
                return false;

            return fileName.Contains(path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decides which files are traced and can stop. Empty names never can, and neither can
        /// library files when DisablePythonLibraryCode is set. Otherwise DisableJustMyCode admits
        /// any existing file, and without it only the script's own source files qualify.
        /// </summary>
        private bool IsMyCode(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            if (options is PythonStartDebuggingOptions o
                && o.DisablePythonLibraryCode
                && IsLibrarySourceFile(fileName))
            {
                return false;
            }

            if (options.DisableJustMyCode)
                return IsExistingSourceFile(fileName);
            return IsScriptSourceFile(fileName);
        }

        /// <summary>
        /// A valid rooted name is compared with each source file after full-path normalization; any
        /// other name must equal a listed file exactly, ignoring case. Example: "C:\proj\.\main.py"
        /// matches a listed "c:\proj\main.py".
        /// </summary>
        private bool IsScriptSourceFile(string fileName)
        {
            if (PathUtilities.IsPathValid(fileName)
                && Path.IsPathRooted(fileName))
            {
                if (!PathUtilities.IsPathValid(fileName))
                    return false;
                var full = Path.GetFullPath(fileName);
                return ScriptRun.ScriptSource.Files.Any(
                    x => full.Equals(
                        Path.GetFullPath(x),
                        StringComparison.OrdinalIgnoreCase));
            }

            return ScriptRun.ScriptSource.Files.Any(
                x => fileName.Equals(
                    x,
                    StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Needs a valid path to a file that exists on disk at the time of the check.
        /// </summary>
        private bool IsExistingSourceFile(string fileName)
        {
            if (!PathUtilities.IsPathValid(fileName))
                return false;
            return File.Exists(fileName);
        }

        private ExecutionPosition GetExecutionPosition(
            TraceBackFrame frame)
        {
            var line = frame?.LineNumber ?? 0;
            return new ExecutionPosition
            {
                File = frame?.FileName,
                Line = line,
                StartLine = line,
                EndLine = line,
                StartColumn = 0,
                EndColumn = 0,
            };
        }

        /// <summary>
        /// True only when the last thrown-exception stop had the same file, compared ignoring case,
        /// and the same line. Only Initialize or a stop at another line replaces the stored
        /// position, so the same line raising again later does not stop.
        /// </summary>
        private bool AlreadyThrown(TraceBackFrame frame)
        {
            if (lastThrownExecutionPosition == null)
                return false;

            if (string.Compare(
                lastThrownExecutionPosition.File, frame.FileName, true) != 0)
                return false;

            if (lastThrownExecutionPosition.Line != frame.LineNumber)
                return false;

            return true;
        }

        private void OnThrownException(TraceBackFrame frame, object[] exceptionInfo)
        {
            // Recorded before the filters so that OnUnhandledException has a frame even when
            // thrown-exception stops are off.
            lastThrownExceptionFrame = frame;

            // Each filter returns without stopping: thrown-exception stops switched off, an
            // untraced file, or a library file while BreakOnLibraryExceptions is off.
            if (!options.BreakOnExceptions)
                return;
            if (!IsMyCode(frame.FileName))
                return;
            if (options is PythonStartDebuggingOptions o
                && !o.BreakOnLibraryExceptions
                && IsLibrarySourceFile(frame.FileName))
            {
                return;
            }
            // A CLR Exception gets its type name through reflection; anything else is treated as a
            // Python object.
            var exception = exceptionInfo[1];
            if (exception is Exception eh)
                ReportThrownException(frame, eh);
            else
                ReportThrownPythonException(frame, exception);
        }

        private void OnUnhandledPythonException(global::Python.Runtime.PythonException exception)
        {
            // The frame comes from the head of the exception's traceback rather than from the last
            // trace event.
            string type = DynamicMembersEvaluator.GetTypeName(exception.Value);
            currentException = exception.Value;
            currentFrame = new TraceBackFrame(((dynamic)exception.Traceback).tb_frame);

            SetExecutionStoppedState(
                currentFrame,
                ExecutionStopReason.Exception,
                new ExceptionDescription
                {
                    ExceptionEvaluationExpression = "$exception",
                    ExceptionType = type,
                    Message = GetExceptionObjectMessage(currentException),
                });
            // Blocks inside StartDebugging's catch; when a command resumes, the exception is
            // rethrown and the run ends.
            WaitForCommand();
        }

        private void OnUnhandledException(Exception exception)
        {
            // CLR exceptions take their type from reflection and their message from
            // Exception.Message.
            string type = exception.GetType().FullName;
            currentException = exception;
            currentFrame = lastThrownExceptionFrame;

            SetExecutionStoppedState(
                currentFrame,
                ExecutionStopReason.Exception,
                new ExceptionDescription
                {
                    ExceptionEvaluationExpression = "$exception",
                    ExceptionType = type,
                    Message = exception.Message,
                });
            WaitForCommand();
        }

        /// <summary>
        /// Stops with reason ExceptionThrown at the raising frame unless AlreadyThrown matches, and
        /// records the position for the next comparison.
        /// </summary>
        private void ReportThrownPythonException(TraceBackFrame frame, dynamic exception)
        {
            if (AlreadyThrown(frame))
                return;
            lastThrownExecutionPosition = GetExecutionPosition(frame);

            string type = DynamicMembersEvaluator.GetTypeName(exception);
            currentException = exception;

            SetExecutionStoppedState(
                frame,
                ExecutionStopReason.ExceptionThrown,
                new ExceptionDescription
                {
                    ExceptionEvaluationExpression = "$exception",
                    ExceptionType = type,
                    Message = GetExceptionObjectMessage(currentException),
                });
            WaitForCommand();
        }

        /// <summary>
        /// The CLR counterpart of ReportThrownPythonException, with the same duplicate check.
        /// </summary>
        private void ReportThrownException(TraceBackFrame frame, Exception exception)
        {
            if (AlreadyThrown(frame))
                return;
            lastThrownExecutionPosition = GetExecutionPosition(frame);

            string type = exception.GetType().FullName;
            currentException = exception;

            SetExecutionStoppedState(
                frame,
                ExecutionStopReason.ExceptionThrown,
                new ExceptionDescription
                {
                    ExceptionEvaluationExpression = "$exception",
                    ExceptionType = type,
                    Message = exception.Message,
                });
            WaitForCommand();
        }

        private bool IsBreakpointHit(TraceBackFrame frame)
        {
            // File paths are compared as strings ignoring case, without normalization, and
            // disabled breakpoints are skipped.
            return Breakpoints.Breakpoints.Any(
                x => x.Enabled
                    && x.FilePath.Equals(frame.FileName, StringComparison.OrdinalIgnoreCase)
                    && x.LineNumber == frame.LineNumber);
        }

        private void OnStepComplete(TraceBackFrame frame)
        {
            // Cleared before stopping so that the next resume does not continue the step.
            waitForStepToCompleteMode = WaitForStepToCompleteMode.None;
            SetExecutionStoppedState(frame, ExecutionStopReason.StepComplete);
            WaitForCommand();
        }

        /// <summary>
        /// Reports the start stop as a Breakpoint stop.
        /// </summary>
        private void OnBreakOnStart(TraceBackFrame frame)
        {
            SetExecutionStoppedState(frame, ExecutionStopReason.Breakpoint);
            WaitForCommand();
        }

        private void Step(bool into)
        {
            // Raised on the caller's thread; the state check and mode change run later on the
            // script thread.
            RaiseBeforeStep();

            ExecuteCommand(() =>
            {
                if (State != DebuggerState.Break)
                    throw new InvalidOperationException();
                SetExecutionResumedState();

                // The mode is set inside the command, so it is in place before the script thread
                // leaves WaitForCommand.
                waitForStepToCompleteMode = into
                    ? WaitForStepToCompleteMode.StepInto
                    : WaitForStepToCompleteMode.StepOver;
            });
        }

        /// <summary>
        /// ExecutionResumed is raised before the position is cleared and State goes to Running.
        /// </summary>
        private void SetExecutionResumedState()
        {
            RaiseExecutionResumed(new());
            executionPosition = null;
            State = DebuggerState.Running;
        }

        /// <summary>
        /// When EventsSyncAction is set, it receives each raise so the host chooses where handlers
        /// run; otherwise handlers run on the raising thread, which for stops is the script thread.
        /// </summary>
        private void SyncRaiseEvent(Action action)
        {
            if (EventsSyncAction != null)
                EventsSyncAction(action);
            else
                action();
        }
    }
}
