using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// What every script debugger offers to the debugger panels and integration controls.
    /// </summary>
    public interface IScriptDebuggerBase
    {
        event EventHandler BeforeContinue;

        event EventHandler BeforeStep;

        event EventHandler BeforeStop;

        event EventHandler<ActiveThreadChangedEventArgs> ActiveThreadChanged;

        event EventHandler<DebuggerErrorOccuredEventArgs> DebuggerErrorOccured;

        event EventHandler<DebuggingStartedEventArgs> DebuggingStarted;

        event EventHandler<DebuggingStoppedEventArgs> DebuggingStopped;

        event EventHandler<ExecutionResumedEventArgs> ExecutionResumed;

        event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;

        event EventHandler<LogMessageReceivedEventArgs> LogMessageReceived;

        event EventHandler<StackFrameSwitchedEventArgs> StackFrameSwitched;

        event EventHandler<DebuggerStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Gets the script run being debugged.
        /// </summary>
        IScriptRunBase ScriptRun { get; }

        /// <summary>
        /// Gets the options of the current (or last) session.
        /// </summary>
        StartDebuggingOptions Options { get; }

        IScriptBreakpoints Breakpoints { get; }

        /// <summary>
        /// Gets or sets the action that runs event handlers (on the UI thread, say); null runs
        /// them on the raising thread.
        /// </summary>
        Action<Delegate> EventsSyncAction { get; set; }

        /// <summary>
        /// Gets a value indicating whether a session runs or is paused.
        /// </summary>
        bool IsStarted { get; }

        DebuggerState State { get; }

        IExpressionEvaluator ExpressionEvaluator { get; }

        IScopeResolutionService ScopeResolutionService { get; }

        DebuggerCapabilities Capabilities { get; }

        /// <summary>
        /// Runs the script without debugging; its output comes as LogMessageReceived.
        /// </summary>
        void RunScript(string[] args = null);

        /// <summary>
        /// Runs the script without debugging on a worker thread.
        /// </summary>
        void RunScriptAsync(string[] args = null);

        void StartDebugging();

        void StartDebugging(StartDebuggingOptions options);

        Task StopDebuggingAsync(CancellationToken cancellationToken = default);

        void Continue();

        void Break();

        void StepInto();

        void StepOver();

        void StepOut();

        void ActivateThread(int threadId);

        void SwitchToStackFrame(StackFrame frame);

        void SetRunToPositionBreakpoint(RunToPositionBreakpoint breakpoint);

        void ClearTemporaryGeneratedModules();

        Task<Result> TrySetNextStatementAsync(int lineNumber, CancellationToken cancellationToken = default);

        Task<ExecutionPosition> GetExecutionPositionAsync(CancellationToken cancellationToken = default);

        Task<StackFramesRetrievalResult> GetStackFramesAsync(CancellationToken cancellationToken = default);

        Task<VariablesRetrievalResult> GetVariablesInScopeAsync(CancellationToken cancellationToken = default);

        Task<ThreadsRetrievalResult> GetThreadsAsync(CancellationToken cancellationToken = default);

        Task<ExpressionEvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken = default);

        Task<ExpressionEvaluationResult> EvaluateExpressionAsync(ExpressionEvaluationRequest request, CancellationToken cancellationToken = default);

        Task<IEnumerable<ExpressionEvaluationResult>> EvaluateExpressionsAsync(IEnumerable<ExpressionEvaluationRequest> requests, CancellationToken cancellationToken = default);
    }
}
