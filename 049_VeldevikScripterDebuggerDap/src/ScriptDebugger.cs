namespace Veldevik.Scripter.Debugger.Dap
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Veldevik.Common;
    using Veldevik.Scripter.Debugger.Dap.Connections;
    using Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation;
    using Microsoft.Extensions.Logging;

    using OmniSharp.Extensions.DebugAdapter.Client;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Client;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Events;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Models;
    using OmniSharp.Extensions.DebugAdapter.Protocol.Requests;

    using Breakpoint = Veldevik.Scripter.Debugger.Breakpoint;
    using DapStackFrame = OmniSharp.Extensions.DebugAdapter.Protocol.Models.StackFrame;
    using EvaluatedMemberKind = Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluatedMemberKind;
    using EvaluatedMemberMetadata = Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluatedMemberMetadata;
    using EvaluatedMemberVisibility = Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluatedMemberVisibility;
    using StackFrame = Veldevik.Scripter.Debugger.StackFrame;

    /// <summary>
    /// The debugger.
    /// </summary>
    public abstract partial class ScriptDebugger : IScriptDebugger
    {
        /// <summary>
        /// Indicates that the debugger is stopping on the startup breakpoint.
        /// </summary>
        protected volatile bool stoppingOnStartupBreakpoint;

        /// <summary>
        /// Socket connected to the debug adapter.
        /// </summary>
        protected Socket? clientSocket;

        /// <summary>
        /// Connection to the debug adapter.
        /// </summary>
        protected SocketConnection? connection;

        /// <summary>
        /// Indicates that debugging is in progress.
        /// </summary>
        protected volatile bool debuggingInProgress;

        /// <summary>
        /// Debug adapter client.
        /// </summary>
        protected DebugAdapterClient? client;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptDebugger"/> class.
        /// </summary>
        protected ScriptDebugger()
        {
        }

        /// <summary>
        /// Port number on which the Debug Adapter should start wait for debugger.
        /// </summary>
        public int ServerPortNumber { get; set; } = 5678;

        /// <summary>
        /// The options that were used to start current debugging session.
        /// </summary>
        protected StartDebuggingOptions options = DapStartDebuggingOptions.Default;

        /// <summary>
        /// Gets the script debugger capabilities.
        /// </summary>
        public abstract DebuggerCapabilities Capabilities { get; }

        /// <summary>
        /// Gets the information used to start the debug adapter process.
        /// </summary>
        protected abstract ProcessStartInfo ProcessStartInfo { get; }

        /// <summary>
        /// Occurs when the debugger is about to resume the execution of debugged code.
        /// This callback is guaranteed to be executed outside the main thread.
        /// </summary>
        public event EventHandler? BeforeContinue;

        /// <summary>
        /// Occurs when the debugger is about to step the execution of debugged code.
        /// This callback is guaranteed to be executed outside the main thread.
        /// </summary>
        public event EventHandler? BeforeStep;

        /// <summary>
        /// Occurs when the debugger is about to stop the debugging.
        /// </summary>
        /// <remarks>
        /// This event is called outside of the thread in which debugging started.
        /// </remarks>
        public event EventHandler? BeforeStop;

        /// <summary>
        /// Occurs when the debugger tries to resolve the location of a source file that is being debugged
        /// (while <see cref="Options"/> has <see cref="StartDebuggingOptions.ConnectSourceFilesWithServer"/>).
        /// This callback is guaranteed to be executed outside the main thread.
        /// </summary>
        public event EventHandler<SourceFileLocationResolveEventArgs>? SourceFileLocationResolve;

        /// <summary>
        /// Occurs when the active thread changes.
        /// </summary>
        public event EventHandler<ActiveThreadChangedEventArgs>? ActiveThreadChanged;

        /// <summary>
        /// Occurs when <see cref="IScriptDebugger"/> object is in an invalid state or has encountered an unexpected error.
        /// </summary>
        public event EventHandler<DebuggerErrorOccuredEventArgs>? DebuggerErrorOccured;

        /// <summary>
        /// Occurs when the debugger has started debugging.
        /// </summary>
        public event EventHandler<DebuggingStartedEventArgs>? DebuggingStarted;

        /// <summary>
        /// Occurs when the debugger has stopped debugging.
        /// </summary>
        public event EventHandler<DebuggingStoppedEventArgs>? DebuggingStopped;

        /// <summary>
        /// Occurs when the current thread resumes execution of debugged code.
        /// </summary>
        public event EventHandler<ExecutionResumedEventArgs>? ExecutionResumed;

        /// <summary>
        /// Occurs when the current thread stops execution of debugged code.
        /// </summary>
        public event EventHandler<ExecutionStoppedEventArgs>? ExecutionStopped;

        /// <summary>
        /// Occurs when a log message is received from the debugged process.
        /// </summary>
        public event EventHandler<LogMessageReceivedEventArgs>? LogMessageReceived;

        /// <summary>
        /// Occurs when the active stack frame switches.
        /// </summary>
        public event EventHandler<StackFrameSwitchedEventArgs>? StackFrameSwitched;

        /// <summary>
        /// Occurs when the debugger state changes.
        /// </summary>
        public event EventHandler<DebuggerStateChangedEventArgs>? StateChanged;

        /// <summary>
        /// See the interface description.
        /// </summary>
        public IScriptRunBase? ScriptRun
        {
            get
            {
                return scriptRun;
            }

            set
            {
                // Assigning the same instance does nothing.
                if (scriptRun == value)
                    return;

                scriptRun = value;
            }
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public StartDebuggingOptions Options => options;

        /// <summary>
        /// See the interface description.
        /// </summary>
        /// <remarks>
        /// This property will raise an exception if the underlying platform does not support the
        /// <see cref="IScriptBreakpoints"/> interface.
        /// </remarks>
        public IScriptBreakpoints Breakpoints
        {
            get
            {
                // The collection is created on first access, and its Changed handler is attached
                // exactly once at creation.
                if (breakpoints == null)
                {
                    breakpoints = new ScriptBreakpoints(this);
                    breakpoints.Changed += Breakpoints_Changed;
                }

                return breakpoints;
            }
        }

        /// <summary>
        /// Gets or sets a function for synchronizing event execution.
        /// </summary>
        public Action<Delegate> EventsSyncAction { get; set; }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                var value = State;
                // ExecutionStarted and None both count as not started.
                return value == DebuggerState.Running || value == DebuggerState.Break;
            }
        }

        /// <summary>
        /// See the interface description.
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

            protected set
            {
                DebuggerState oldState;
                DebuggerState newState;
                // The old and new values are captured under the lock, so the event carries a
                // consistent pair even when threads race.
                lock (stateLock)
                {
                    // Setting the same value raises nothing, so StateChanged fires only on real
                    // transitions.
                    if (state == value)
                        return;
                    oldState = state;
                    newState = value;
                    state = value;
                }

                // The event is raised after the lock is released. A handler that EventsSyncAction
                // runs on another thread can then read State without waiting on stateLock.
                RaiseStateChanged(new DebuggerStateChangedEventArgs
                {
                    OldState = oldState,
                    NewState = newState,
                });
            }
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public IExpressionEvaluator? ExpressionEvaluator
        {
            get
            {
                // The lambda reads the service property on each call, so the evaluator sees the
                // current service, not the one present at creation.
                if (expressionEvaluator == null)
                {
                    expressionEvaluator = new ExpressionEvaluator(
                        this,
                        () => ExpressionEvaluationService);
                }

                return expressionEvaluator;
            }
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public IScopeResolutionService ScopeResolutionService
        {
            get
            {
                if (scopeResolutionService == null)
                {
                    scopeResolutionService = new ScopeResolutionService(
                        this);
                }

                return scopeResolutionService;
            }
        }

        /// <summary>
        /// See <see cref="ScriptRun"/>.
        /// </summary>
        IScriptRunBase? IScriptDebuggerBase.ScriptRun => scriptRun;

        /// <summary>
        /// Bool condition that ask this debugger can we start debugging or not.
        /// </summary>
        protected virtual bool CanStartDebugging => true;

        /// <summary>
        /// Indicates that while process was starting up StopDebugging was called.
        /// </summary>
        protected bool StopRequestedWhileStartingUp => stopRequestedWhileStartingUp;

        private readonly HashSet<string> filesWithAddedBreakpoints =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private Dictionary<string, long> variableReferences = new Dictionary<string, long>();

        private ExpressionEvaluationService? expressionEvaluationService;

        private ExpressionEvaluator? expressionEvaluator;

        private IScopeResolutionService? scopeResolutionService;

        private int activeStackFrameIndex;

        private IScriptRunBase? scriptRun;

        private string evaluateCurrentExceptionExpression;

        private IScriptBreakpoints? breakpoints;

        private DebuggerState state;

        private long currentThreadId;

        private DapStackFrame[]? stackFrames;

        private ExecutionPosition? executionPosition;

        private object stateLock = new object();

        /// <summary>
        /// Gets the expression evaluation service.
        /// </summary>
        private ExpressionEvaluationService? ExpressionEvaluationService => expressionEvaluationService;

        private string DefaultEvaluateCurrentExceptionExpression => "__exception__";

        /// <summary>
        /// Evaluates current exception and returns the evaluation result.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// Evaluation result of current exception.
        /// </returns>
        public Task<EvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken)
        {
            return EvaluateExpressionAsync(evaluateCurrentExceptionExpression, cancellationToken);
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public void ActivateThread(int threadId)
        {
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public async void Break()
        {
            // Pausing is allowed only while running. The thread id is the one from the last stop,
            // or 0 after Initialize.
            if (State != DebuggerState.Running)
                throw new InvalidOperationException();

            await client.RequestPause(new PauseArguments
            {
                ThreadId = currentThreadId,
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Is not implemented by this class. You do not need to call this method.
        /// </summary>
        /// <seealso cref="IScriptDebugger.ClearTemporaryGeneratedModules"/>
        public void ClearTemporaryGeneratedModules()
        {
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public async void Continue()
        {
            RaiseBeforeContinue();

            if (State != DebuggerState.Break)
                throw new InvalidOperationException();

            // The state becomes resumed before the continue request is sent, so a stopped event
            // that arrives quickly is not overwritten afterwards.
            SetExecutionResumedState();

            await client.RequestContinue(new ContinueArguments
            {
                ThreadId = currentThreadId,
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Evaluates given expression.
        /// </summary>
        /// <param name="request">Information that an expression evaluator requires to perform expression evaluation.</param>
        /// <param name="cancellationToken">Cancellation requested by the caller.</param>
        /// <returns>Result of the expression evaluation.</returns>
        /// <remarks>
        /// Usually this method is called only by the expression evaluator. However it may be called by third-party code
        /// for own purposes.
        /// </remarks>
        public Task<ExpressionEvaluationResult> EvaluateExpressionAsync(ExpressionEvaluationRequest request, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Evaluates given expressions and returns evaluation results as a collection.
        /// </summary>
        /// <param name="requests">Requests to perform expression evaluations.</param>
        /// <param name="cancellationToken">Cancellation requested by the caller.</param>
        /// <returns>Result of expression evaluations.</returns>
        public Task<IEnumerable<ExpressionEvaluationResult>> EvaluateExpressionsAsync(IEnumerable<ExpressionEvaluationRequest> requests, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public Task<StackFramesRetrievalResult> GetStackFramesAsync(CancellationToken cancellationToken = default)
        {
            // The frames are the snapshot taken at the last stop. No request is sent.
            if (State != DebuggerState.Break)
                throw new InvalidOperationException();
            var result = new StackFramesRetrievalResult
            {
                Frames = GetCallStack(),
            };
            return Task.FromResult(result);
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public async Task<VariablesRetrievalResult> GetVariablesInScopeAsync(CancellationToken cancellationToken = default)
        {
            if (State != DebuggerState.Break)
                throw new InvalidOperationException();
            if (stackFrames == null)
                throw new InvalidOperationException();
            // Scopes are requested for the frame chosen by SwitchToStackFrame or by OnStopped.
            var scopesResponse = await client.RequestScopes(
                new ScopesArguments
                {
                    FrameId = GetActiveStackFrame().Id,
                }).ConfigureAwait(true);

            return await GetVariablesInScopeCore(scopesResponse).ConfigureAwait(true);
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public void SetRunToPositionBreakpoint(RunToPositionBreakpoint breakpoint)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public virtual void RunScript(string[] args = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public virtual async void RunScriptAsync(string[] args = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        /// <param name="options">Options that control how debugging will start.</param>
        /// <remarks>
        /// This method works asynchronously. When it finishes execution, the event
        /// <see cref="ExecutionStopped"/> is called. At minimum, this callback should be
        /// subscribed to ensure correct handling of debugger state, and other parts of this
        /// component will work properly.
        /// When
        /// <see cref="StartDebuggingOptions.BreakDesign"/> is specified to <c>false</c> then
        /// debugging may stop before the method finishes execution. For example, when the first
        /// breakpoint is near the end of the debugged file (in terms of line numbers not counting
        /// time) or in another debugged file. In this case the debugged code finishes execution. This
        /// is not considered an error.
        /// </remarks>
        public async void StartDebugging(StartDebuggingOptions options)
        {
            // Null options fall back to the default set.
            options ??= DapStartDebuggingOptions.Default;

            if (ScriptRun == null)
                throw new InvalidOperationException("Script property is null.");

            if (State != DebuggerState.None)
                throw new InvalidOperationException("Debugging is already in progress.");

            // Compilation runs only when the script is not already compiled. If it fails, the
            // error event carries the compiler's messages and debugging does not start.
            if (!ReinitializeScriptIfNeeded())
            {
                RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs
                {
                    Exception = new InvalidOperationException(string.Join(Environment.NewLine,
                        ((IScriptRun)ScriptRun).ScriptHost.CompilerErrors.Select(x => x.Message))),
                });
                return;
            }

            if (!CanStartDebugging)
                return;

            // The options are stored before the core start runs, because
            // SetExceptionBreakpointsAsync and OnStopped read this field.
            this.options = options;
            await StartDebuggingCoreAsync(options).ConfigureAwait(true);
        }

        /// <summary>
        /// Gets a position in the script file where execution is currenty suspended.
        /// </summary>
        /// <param name="cancellationToken">Cancellation requested by the caller.</param>
        /// <returns>Position where execution is currenty suspended.</returns>
        /// <remarks>
        /// This method makes sense only when script execution is running on the current thread.
        /// </remarks>
        public Task<ExecutionPosition?> GetExecutionPositionAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(executionPosition);
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public Task<ThreadsRetrievalResult> GetThreadsAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public void StartDebugging()
        {
            this.StartDebugging(DapStartDebuggingOptions.Default);
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public void StepInto()
        {
            Step(true);
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public void StepOver()
        {
            Step(false);
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public async void StepOut()
        {
            RaiseBeforeStep();

            if (State != DebuggerState.Break)
                throw new InvalidOperationException();

            await client.RequestStepOut(new StepOutArguments
            {
                ThreadId = currentThreadId,
            }).ConfigureAwait(true);

            SetExecutionResumedState();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public virtual async Task StopDebuggingAsync(CancellationToken cancellationToken = default)
        {
            if (State == DebuggerState.None)
                throw new InvalidOperationException();
            // During startup a stop request is only recorded. The session is not disconnected, and
            // StopRequestedWhileStartingUp exposes the flag to derived classes.
            if (State == DebuggerState.Startup)
            {
                stopRequestedWhileStartingUp = true;
                return;
            }

            // BeforeStop is raised before the disconnect request is sent.
            RaiseBeforeStop();
            StopDebuggingCore();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public void SwitchToStackFrame(StackFrame frame)
        {
            // Index is the position GetCallStack assigned, so the frame must come from the call
            // stack of the current stop.
            activeStackFrameIndex = frame.Index;

            RaiseStackFrameSwitched(new StackFrameSwitchedEventArgs
            {
                Frame = frame,
            });
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public async Task<Result> TrySetNextStatementAsync(int lineNumber, CancellationToken cancellationToken = default)
        {
            if (State == DebuggerState.None)
            {
                throw new InvalidOperationException();
            }

            var activeFrame = this.GetActiveStackFrame();

            GotoTargetsResponse response = await client.RequestGotoTargets(new GotoTargetsArguments
            {
                Source = activeFrame.Source,
                Line = lineNumber,
            }, GetClientCancellationToken(cancellationToken)).ConfigureAwait(true);

            // Only a target on exactly the requested line is accepted.
            GotoTarget? target = response.Targets.FirstOrDefault(x => x.Line == lineNumber);
            if (target == null)
                return Result.Fail("Failed to set next statement.");

            // ExecutionResumed is raised before the goto request, but State is not changed here.
            RaiseExecutionResumed(new ExecutionResumedEventArgs());

            await client.RequestGoto(new GotoArguments
            {
                TargetId = target.Id,
                ThreadId = currentThreadId,
            }, GetClientCancellationToken(cancellationToken)).ConfigureAwait(true);

            return Result.Ok();
        }

        Task<ExpressionEvaluationResult> IScriptDebuggerBase.EvaluateCurrentExceptionAsync(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public async Task<EvaluationResult> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken)
        {
            if (State != DebuggerState.Break)
                throw new InvalidOperationException();

            // "$exception" is an alias for the current exception expression. It defaults to
            // "__exception__" and is replaced by the adapter's EvaluateName when exception info
            // provides one.
            if (expression == "$exception")
                expression = evaluateCurrentExceptionExpression;
            try
            {
                var response = await client.RequestEvaluate(new EvaluateArguments
                {
                    Context = EvaluateArgumentsContext.Watch,
                    Expression = expression,
                    Format = new ValueFormat(),
                    FrameId = GetActiveStackFrame().Id,
                }, GetClientCancellationToken(cancellationToken)).ConfigureAwait(true);

                var kind = response.PresentationHint?.Kind ?? VariablePresentationHintKind.Data;
                var visibility = response.PresentationHint?.Visibility ?? VariableVisibility.Public;
                var attributes = response.PresentationHint?.Attributes ?? new Container<VariableAttributes>();

                // Only positive references are stored, because 0 means the value has no children.
                // The map is keyed by expression text, which EvaluateChildrenAsync uses to find
                // the reference.
                if (response.VariablesReference > 0)
                    lock (variableReferences)
                    {
                        variableReferences[expression!] = response.VariablesReference;
                    }

                return new ValueEvaluationResult(
                    expression: expression!,
                    expression!,
                    GetEvaluatedMemberMetadata(response.Type, response.PresentationHint),
                    response.Result,
                    hasChildren: response.VariablesReference > 0);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                return new ErrorEvaluationResult(
                    expression: expression!,
                    null,
                    errorMessage: e.Message);
            }
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public async Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken)
        {
            try
            {
                // An expression that was never evaluated, or had no children, yields an empty
                // result.
                if (!variableReferences.TryGetValue(expression, out var variablesReference))
                    return new EvaluationResult[] { };

                VariablesResponse response = await client.RequestVariables(new VariablesArguments
                {
                    VariablesReference = variablesReference,
                    Filter = VariablesArgumentsFilter.Named,
                    Format = new ValueFormat(),
                }, GetClientCancellationToken(cancellationToken)).ConfigureAwait(true);
                // Child expressions are built as parent, dot, name. For example, "a" with child
                // "b" gives "a.b".
                return response.Variables.Select(v => FormatVariable(expression + "." + v.Name, v)).ToArray();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return new EvaluationResult[0];
            }
        }

        /// <summary>
        /// See the interface description.
        /// </summary>
        public void EnableBreakpoint(Breakpoint breakpoint, bool enable)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raises <see cref="ActiveThreadChanged"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseActiveThreadChanged(ActiveThreadChangedEventArgs e)
        {
            SyncRaiseEvent(() => ActiveThreadChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="BeforeContinue"/>.
        /// </summary>
        protected virtual void RaiseBeforeContinue()
        {
            // Called outside main thread
            SyncRaiseEvent(() => BeforeContinue?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raises <see cref="BeforeStep"/>.
        /// </summary>
        protected virtual void RaiseBeforeStep()
        {
            // Called outside main thread
            SyncRaiseEvent(() => BeforeStep?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raises <see cref="BeforeStop"/>.
        /// </summary>
        protected virtual void RaiseBeforeStop()
        {
            SyncRaiseEvent(() => BeforeStop?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raises <see cref="DebuggerErrorOccured"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseDebuggerErrorOccured(DebuggerErrorOccuredEventArgs e)
        {
            SyncRaiseEvent(() => DebuggerErrorOccured?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="DebuggingStarted"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseDebuggingStarted(DebuggingStartedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStarted?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="DebuggingStopped"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseDebuggingStopped(DebuggingStoppedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStopped?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="ExecutionResumed"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseExecutionResumed(ExecutionResumedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionResumed?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="ExecutionStopped"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseExecutionStopped(ExecutionStoppedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionStopped?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="LogMessageReceived"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseLogMessageReceived(LogMessageReceivedEventArgs e)
        {
            SyncRaiseEvent(() => LogMessageReceived?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="StackFrameSwitched"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseStackFrameSwitched(StackFrameSwitchedEventArgs e)
        {
            SyncRaiseEvent(() => StackFrameSwitched?.Invoke(this, e));
        }

        /// <summary>
        /// Raises <see cref="StateChanged"/>.
        /// </summary>
        /// <param name="e">Argument for the event.</param>
        protected virtual void RaiseStateChanged(DebuggerStateChangedEventArgs e)
        {
            SyncRaiseEvent(() => StateChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Resets the debugger to its initial state before a debugging session starts.
        /// </summary>
        protected virtual void Initialize()
        {
            filesWithAddedBreakpoints.Clear();
            // The exception expression returns to its default for each new session.
            evaluateCurrentExceptionExpression = DefaultEvaluateCurrentExceptionExpression;
            currentThreadId = 0;
            executionPosition = null;
            stackFrames = null;
            activeStackFrameIndex = 0;
            // Setting None raises StateChanged only if the state was something else.
            State = DebuggerState.None;
            stoppingOnStartupBreakpoint = false;
            stopRequestedWhileStartingUp = false;
        }

        /// <summary>
        /// Retrieves variables of the given scopes.
        /// </summary>
        /// <param name="scopes">Scopes of the active stack frame.</param>
        /// <returns>Variables in the given scopes.</returns>
        protected abstract Task<VariablesRetrievalResult> GetVariablesInScopeCore(ScopesResponse scopes);

        /// <summary>
        /// See the interface description.
        /// The base class implementation sends a disconnect request to the debug adapter.
        /// </summary>
        protected virtual void StopDebuggingCore()
        {
            // With TerminateDebuggee false the adapter is asked to disconnect and leave the
            // debugged process running.
            client.RequestDisconnect(new DisconnectArguments
            {
                TerminateDebuggee = false,
            });
        }

        /// <summary>
        /// Called upon initialization (see <see cref="DebugAdapterClientOptions.OnInitialized"/>)
        /// before any other protocol messages are exchanged.
        /// </summary>
        /// <param name="client">Debug adapter client.</param>
        /// <param name="request">Client's request to initialize the debug adapter.</param>
        /// <param name="response">A response to the request.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>Asynchronous operation.</returns>
        protected virtual async Task OnInitAsync(IDebugAdapterClient client, InitializeRequestArguments? request, InitializeResponse? response, CancellationToken cancellationToken)
        {
            // The script host process is started by StartDebuggingCoreAsync, so the client
            // attaches to it instead of launching one.
            client.Attach(new AttachRequestArguments
            {
                ExtensionData =
                {
                    {
                        string.Empty,
                        string.Empty
                    },
                },
            });
        }

        /// <summary>
        /// See the interface description.
        /// The base class implementation uses debug adapter client to start debugging.
        /// </summary>
        /// <param name="options">Options that control how debugging will start.</param>
        /// <returns>Asynchronous operation.</returns>
        protected virtual async Task StartDebuggingCoreAsync(StartDebuggingOptions options)
        {
            // Initialize resets per-session fields, including the stop-during-startup flag and the
            // exception expression, before a new process is started.
            Initialize();

            // The adapter process is started before connecting because it listens on
            // ServerPortNumber, which defaults to 5678. The socket connects to the IPv4 loopback
            // address.
            Process.Start(ProcessStartInfo);
            clientSocket = await ConnectToAdapterAsync().ConfigureAwait(true);

            // The connection's input and output pipes carry the protocol messages for the client
            // created below.
            connection = SocketConnection.Create(clientSocket, null, SocketConnectionOptions.None, null);

            var clientOptions = new DebugAdapterClientOptions
            {
                ClientId = "MyTest1Id",
                ClientName = "MyTest1Name",
                AdapterId = "MyTest1AdapterId",
                Input = connection.Input,
                Output = connection.Output,
                PathFormat = "path",
                LoggerFactory = new LoggerFactory(),
            };

            clientOptions.LoggerFactory.AddProvider(new ScriptDebuggerLoggerProvider());
            // Handlers are registered before the client is created, so stopped and terminated
            // events are handled from the first message on.
            clientOptions.OnInitialized(OnInitAsync);
            clientOptions.OnStopped(OnStopped);
            clientOptions.OnTerminated(OnTerminated);

            client = DebugAdapterClient.Create(clientOptions);
            var cancellationTokenSource = new CancellationTokenSource();
            // Initialization runs OnInitAsync, which sends the attach request.
            await client.Initialize(cancellationTokenSource.Token).ConfigureAwait(true);

            // Breakpoints and exception filters are sent before configurationDone. The adapter may
            // start running the script once configuration is done, and breakpoints sent later
            // could miss early lines.
            await ReadBreakpointsAsync().ConfigureAwait(true);
            await SetExceptionBreakpointsAsync().ConfigureAwait(true);

            await client.RequestConfigurationDone(new ConfigurationDoneArguments());

            // The flag is set before the events are raised. OnTerminated requires it to be set
            // when the session ends.
            debuggingInProgress = true;

            // DebuggingStarted is raised before State moves to ExecutionResumed, so StateChanged
            // follows it.
            RaiseDebuggingStarted(new DebuggingStartedEventArgs());
            State = DebuggerState.Running;
        }

        /// <summary>
        /// Sends information about type exception breakpoints to the debugged process.
        /// </summary>
        protected async Task SetExceptionBreakpointsAsync()
        {
            // The filter ids are sent as is. When both options are off the list is empty, which
            // clears all exception breakpoints.
            var filters = new List<string>();

            if (options.BreakOnUnhandledExceptions)
                filters.Add("uncaught");

            if (options.BreakOnExceptions)
                filters.Add("raised");

            var request = new SetExceptionBreakpointsArguments
            {
                Filters = new Container<string>(filters),
            };

            await client.SetExceptionBreakpoints(request);
        }

        /// <summary>
        /// Raises an event that indicates that an unhandled exception has occured in the debugger.
        /// </summary>
        /// <param name="e">Exception information.</param>
        protected void ReportUnhandledException(Exception e)
        {
            // Only the first inner exception of an aggregate is reported.
            if (e is AggregateException aggregate)
            {
                e = aggregate.InnerExceptions.First();
            }

            SetExecutionStoppedState(null, ExecutionStopReason.ExceptionThrown, new ExceptionDescription
            {
                ExceptionType = e.GetType().Name,
                Message = e.Message,
                ExceptionEvaluationExpression = evaluateCurrentExceptionExpression,
            });

            RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs
            {
                Exception = e,
            });
        }

        /// <summary>
        /// Gets a description of an unhandled exception.
        /// </summary>
        /// <returns>Unhandled exception description.</returns>
        protected virtual ExceptionDescription GetFallbackExceptionDescription()
        {
            return new ExceptionDescription
            {
                Message = "No exception info available",
                ExceptionType = "[N/A]",
            };
        }

        /// <summary>
        /// Checks list of breakpoints that are enabled now, and sends this information to the debugged
        /// process. Removes any previous breakpoints of the same files if needed.
        /// </summary>
        protected async Task ReadBreakpointsAsync()
        {
            // The previous set is copied before it is cleared. Files that still have enabled
            // breakpoints are removed from the copy below. Whatever remains had breakpoints last
            // time and now has none.
            var oldFilesWithBreakpoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in filesWithAddedBreakpoints)
            {
                oldFilesWithBreakpoints.Add(file);
            }

            filesWithAddedBreakpoints.Clear();

            // Disabled breakpoints are left out. A file whose breakpoints are all disabled is
            // therefore not re-added and falls into the clearing loop.
            foreach (var group in Breakpoints.Breakpoints.Where(x => x.Enabled).GroupBy(x => x.FilePath))
            {
                oldFilesWithBreakpoints.Remove(group.Key);
                filesWithAddedBreakpoints.Add(group.Key);

                await client.SetBreakpoints(new SetBreakpointsArguments
                {
                    Source = new Source
                    {
                        Name = Path.GetFileName(group.Key),
                        Path = Path.GetFullPath(group.Key),
                    },
                    Breakpoints = new Container<SourceBreakpoint>(
                        group.Select(x => new SourceBreakpoint
                        {
                            Line = x.LineNumber,
                        }).ToArray()),
                });
            }

            // An empty list removes all breakpoints the adapter holds for that file.
            foreach (string file in oldFilesWithBreakpoints)
            {
                // remove breakpoints from files
                await client.SetBreakpoints(new SetBreakpointsArguments
                {
                    Source = new Source
                    {
                        Name = Path.GetFileName(file),
                        Path = Path.GetFullPath(file),
                    },
                    Breakpoints = new Container<SourceBreakpoint>(),
                });
            }
        }

        /// <summary>
        /// Called when the debug adapter reports that the debugging session has terminated.
        /// </summary>
        /// <param name="obj">The terminated event.</param>
        protected virtual async void OnTerminated(TerminatedEvent obj)
        {
            try
            {
                // The state is reset and DebuggingStopped is raised before the client, socket and
                // connection references are dropped.
                SetStateOnTermination();
                RaiseDebuggingStopped(new DebuggingStoppedEventArgs());

                client = null;
                clientSocket = null;
                connection = null;

                // This check runs after the references are cleared, so cleanup happens whether or
                // not a session was marked in progress.
                if (!debuggingInProgress)
                    throw new InvalidOperationException();
            }
            finally
            {
                // The flag is reset in finally so it is cleared even when the check above throws.
                debuggingInProgress = false;
            }
        }

        /// <summary>
        /// Sets the <see cref="State"/> property to the value indicating that debugging is no longer in
        /// progress.
        /// This method is called after the debugged process has terminated.
        /// </summary>
        protected virtual void SetStateOnTermination()
        {
            State = DebuggerState.None;
        }

        private volatile bool stopRequestedWhileStartingUp;

        /// <summary>
        /// Called when the debug adapter reports that execution has stopped.
        /// </summary>
        /// <param name="obj">The stopped event.</param>
        protected async void OnStopped(StoppedEvent obj)
        {
            // Every later request for this stop (continue, stack trace, exception info, stepping,
            // goto) uses this id. A stopped event without a thread id throws here, before any
            // state is touched.
            currentThreadId = obj.ThreadId ?? throw new Exception();

            // The first stop after startup can be the startup breakpoint. The flag is cleared
            // before anything else, so only one stop per session is treated this way.
            if (stoppingOnStartupBreakpoint)
            {
                stoppingOnStartupBreakpoint = false;
                // Without BreakOnStart the startup stop is resumed at once and the method returns
                // early. No stack trace is fetched, State is left unchanged and ExecutionStopped
                // is not raised, so listeners never see this stop.
                if (!options.BreakOnStart)
                {
                    await client.RequestContinue(new ContinueArguments
                    {
                        ThreadId = currentThreadId,
                    }).ConfigureAwait(true);
                    return;
                }
            }

            StackTraceResponse response = await client.RequestStackTrace(new StackTraceArguments
            {
                ThreadId = currentThreadId,
                StartFrame = 0L,
            }).ConfigureAwait(true);

            stackFrames = response.StackFrames.ToArray();

            // Select first frame with source code available as active
            activeStackFrameIndex = GetFirstFrameIndexWithSourceAvailable(stackFrames);
            var reason = GetStopReason(obj.Reason);
            var activeStackFrame = GetActiveStackFrame();
            ExceptionDescription? exceptionDescription = null;
            // Exception details are requested only for exception stops.
            if (reason == ExecutionStopReason.ExceptionThrown
                || reason == ExecutionStopReason.ExceptionThrown)
            {
                exceptionDescription = await GetExceptionDescriptionAsync(obj).ConfigureAwait(true);
            }

            // State and position are set last, after the stack frames and the exception
            // description are in place, so ExecutionStopped handlers can query the call stack and
            // evaluate expressions.
            SetExecutionStoppedState(activeStackFrame, reason, exceptionDescription);
        }

        /// <summary>
        /// Determines whether the specified variable is a grouping variable.
        /// </summary>
        /// <param name="variable"><see cref="Variable"/>.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="variable"/> is a grouping variable; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsGroupingVariable(Variable variable)
        {
            // A grouping variable has no type and a name containing a space.
            return string.IsNullOrEmpty(variable.Type) && variable.Name.Contains(" ");
        }

        /// <summary>
        /// Returns 0 when no frame has a source path, and also when the array is empty.
        /// </summary>
        private int GetFirstFrameIndexWithSourceAvailable(DapStackFrame[] stackFrames)
        {
            for (int i = 0; i < stackFrames.Length; i++)
            {
                if (stackFrames[i].Source?.Path != null)
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Valid only after a stop has captured frames. The index comes from OnStopped or
        /// SwitchToStackFrame.
        /// </summary>
        private DapStackFrame GetActiveStackFrame()
        {
            if (stackFrames == null)
                throw new InvalidOperationException();

            return stackFrames[activeStackFrameIndex];
        }

        private CancellationToken GetClientCancellationToken(CancellationToken token)
        {
            return default;
        }

        private EvaluatedMemberMetadata GetEvaluatedMemberMetadata(string type, VariablePresentationHint? hint)
        {
            // A missing hint counts as a public data member with no attributes, which maps to a
            // non-static field.
            var kind = hint?.Kind ?? VariablePresentationHintKind.Data;
            var visibility = hint?.Visibility ?? VariableVisibility.Public;
            var attributes = hint?.Attributes ?? new Container<VariableAttributes>();

            return new EvaluatedMemberMetadata(
                type,
                GetVariableKind(kind),
                GetVariableVisibility(visibility),
                attributes.Contains(VariableAttributes.Static));
        }

        /// <summary>
        /// Any visibility not listed here maps to Unknown.
        /// </summary>
        private EvaluatedMemberVisibility GetVariableVisibility(VariableVisibility visibility)
        {
            if (visibility == VariableVisibility.Public)
                return EvaluatedMemberVisibility.Public;

            if (visibility == VariableVisibility.Protected)
                return EvaluatedMemberVisibility.Protected;

            if (visibility == VariableVisibility.Private)
                return EvaluatedMemberVisibility.Private;

            if (visibility == VariableVisibility.Internal)
                return EvaluatedMemberVisibility.Internal;

            return EvaluatedMemberVisibility.None;
        }

        /// <summary>
        /// Only properties are told apart. Every other kind, including data, maps to Field.
        /// </summary>
        private EvaluatedMemberKind GetVariableKind(VariablePresentationHintKind kind)
        {
            if (kind == VariablePresentationHintKind.Property)
                return EvaluatedMemberKind.Property;

            return EvaluatedMemberKind.Field;
        }

        /// <summary>
        /// Before a client exists, changes are not sent. StartDebuggingCoreAsync sends the full set
        /// when it connects.
        /// </summary>
        private async void Breakpoints_Changed(object sender, EventArgs e)
        {
            if (client != null)
                await ReadBreakpointsAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Frames keep the adapter's order. Index counts from 0 and only the first frame is marked
        /// as top.
        /// </summary>
        private StackFrame[] GetCallStack()
        {
            if (stackFrames == null)
                throw new InvalidOperationException();

            var result = new List<StackFrame>();
            int index = 0;
            foreach (var frame in stackFrames)
            {
                result.Add(new StackFrame
                {
                    File = frame.Source?.Path,
                    Index = index,
                    IsManaged = true,
                    IsMyCode = true,
                    IsTop = index == 0,
                    Line = frame.Line,
                    Name = frame.Name,
                });
                index++;
            }

            return result.ToArray();
        }

        private bool ReinitializeScriptIfNeeded()
        {
            // Compile is skipped when Compiled is already true.
            return ScriptRun!.Compiled || ScriptRun.Compile();
        }

        private async Task<ExceptionDescription> GetExceptionDescriptionAsync(StoppedEvent stoppedEvent)
        {
            // When the adapter lacks exceptionInfo support, the fallback's expression replaces the
            // current exception expression. Overrides of GetFallbackExceptionDescription can
            // supply it.
            if (!client.ServerSettings.SupportsExceptionInfoRequest)
            {
                var fallback = GetFallbackExceptionDescription();
                evaluateCurrentExceptionExpression = fallback.ExceptionEvaluationExpression;
                return fallback;
            }

            var response = await client.RequestExceptionInfo(new ExceptionInfoArguments
            {
                ThreadId = currentThreadId,
            }).ConfigureAwait(true);

            // Without an EvaluateName the previous expression is kept.
            if (response.Details.EvaluateName != null)
                evaluateCurrentExceptionExpression = response.Details.EvaluateName;

            return new ExceptionDescription
            {
                ExceptionEvaluationExpression = evaluateCurrentExceptionExpression,
                ExceptionType = response.Details.TypeName,
                Message = response.Details.Message,
            };
        }

        /// <summary>
        /// Any reason not listed here is reported as a breakpoint stop.
        /// </summary>
        private ExecutionStopReason GetStopReason(StoppedEventReason reason)
        {
            if (reason == StoppedEventReason.Breakpoint)
                return ExecutionStopReason.Breakpoint;

            if (reason == StoppedEventReason.Exception)
                return ExecutionStopReason.ExceptionThrown;

            if (reason == StoppedEventReason.Step)
                return ExecutionStopReason.StepComplete;

            if (reason == StoppedEventReason.Pause)
                return ExecutionStopReason.Break;

            if (reason == StoppedEventReason.Goto)
                return ExecutionStopReason.SetNextStatement;

            return ExecutionStopReason.Breakpoint;
        }

        /// <summary>
        /// StateChanged is raised before executionPosition is updated, and ExecutionStopped after
        /// it. Only ExecutionStopped handlers see the new position.
        /// </summary>
        private void SetExecutionStoppedState(DapStackFrame? frame, ExecutionStopReason reason, ExceptionDescription? exception)
        {
            State = DebuggerState.Break;

            if (frame != null)
            {
                int line = frame.Line;
                // Only a line is known, so the position spans that single line and both columns
                // are 0.
                executionPosition = new ExecutionPosition
                {
                    File = frame.Source?.Path,
                    Line = line,
                    StartLine = line,
                    EndLine = line,
                    StartColumn = 0,
                    EndColumn = 0,
                };
            }
            else
            {
                // With no frame, as in ReportUnhandledException, no position is reported.
                executionPosition = null;
            }

            RaiseExecutionStopped(new ExecutionStoppedEventArgs
            {
                StopReason = reason,
                Position = executionPosition,
                Exception = exception,
            });
        }

        private async void Step(bool into)
        {
            RaiseBeforeStep();

            if (State != DebuggerState.Break)
                throw new InvalidOperationException();

            // The state becomes resumed before the step request is sent. A stopped event that
            // arrives while the request is in flight then sets ExecutionStopped after it and is
            // not overwritten.
            SetExecutionResumedState();

            if (into)
            {
                await client.RequestStepIn(new StepInArguments
                {
                    ThreadId = currentThreadId,
                }).ConfigureAwait(true);
            }
            else
            {
                await client.RequestNext(new NextArguments
                {
                    ThreadId = currentThreadId,
                }).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// ExecutionResumed is raised first, then the position is cleared and State changes.
        /// </summary>
        private void SetExecutionResumedState()
        {
            RaiseExecutionResumed(new ExecutionResumedEventArgs());
            executionPosition = null;
            State = DebuggerState.Running;
        }

        /// <summary>
        /// When EventsSyncAction is set, every event goes through it. Otherwise handlers run on the
        /// calling thread.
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

        internal class DebuggerCommand
        {
            public DebuggerCommand(Action action)
            {
                Action = action;
            }

            public Action Action { get; }
        }
    }
}
