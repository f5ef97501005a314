/*
 * Runs a compiled TypeScript script under a Chrome DevTools protocol session and exposes it
 * through the host's debugger interface. StartDebugging compiles the script if needed and resets
 * per-session state. It then attaches to the DevTools endpoint on local port 4545, sends the
 * enabled breakpoints, runs the script inline or on a pool thread, and finally tears the session
 * down in OnStoppedAsync. Pause, resume and script-parsed notifications from the session update
 * State, the captured call stack and the current frame id, which every evaluation then targets.
 * Positions are translated in both directions between generated JavaScript and original source
 * through the source maps of the compiled files. All public events go through SyncRaiseEvent, so
 * an optional EventsSyncAction decides on which thread handlers run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation;
using Veldevik.Scripter.TypeScript;
using Veldevik.Scripter.TypeScript.SourceMaps;
using BaristaLabs.ChromeDevTools.Runtime;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;
using BaristaLabs.ChromeDevTools.Runtime.Runtime;
using Newtonsoft.Json;

namespace Veldevik.Scripter.Debugger.TypeScript
{
    public class ScriptDebugger : IScriptDebugger
    {
        /// <summary>
        /// One entry of the JSON array served by the DevTools "/json" endpoint, bound by the
        /// JsonProperty names; Attach reads only WebSocketDebuggerUrl, from the first entry.
        /// </summary>
        public class ChromeSessionInfo
        {
            [JsonProperty("description")]
            public string Description
            {
                get;
                set;
            }

            [JsonProperty("devtoolsFrontendUrl")]
            public string DevToolsFrontendUrl
            {
                get;
                set;
            }

            [JsonProperty("id")]
            public string Id
            {
                get;
                set;
            }

            [JsonProperty("title")]
            public string Title
            {
                get;
                set;
            }

            [JsonProperty("type")]
            public string Type
            {
                get;
                set;
            }

            [JsonProperty("webSocketDebuggerUrl")]
            public string WebSocketDebuggerUrl
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Pairs a protocol script id with the URL reported when that script was parsed, so a
        /// paused location's script id can be turned back into a generated file name for source-map
        /// lookup.
        /// </summary>
        private class ScriptInfo
        {
            public ScriptInfo(string scriptId, string url)
            {
                ScriptId = scriptId;
                Url = url;
            }

            public string ScriptId
            {
                get;
                private set;
            }

            public string Url
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Read-only and set to true, so the checks on its false value in Attach and OnPaused do
        /// not change behaviour.
        /// </summary>
        private readonly bool pauseOnStartMode = true;
        /// <summary>
        /// Breakpoints that are known to be disabled; these are never sent to the session, and
        /// membership here decides whether RemoveBreakpointAsync only forgets a breakpoint or
        /// removes it from the session.
        /// </summary>
        private readonly HashSet<Breakpoint> disabledBreakpoints = new HashSet<Breakpoint>();
        /// <summary>
        /// False until the first non-exception pause of a session; OnPaused uses the transition to
        /// detect the startup stop, and Attach and OnStoppedAsync reset it.
        /// </summary>
        private bool pauseOnStartupCompleted;
        private ExpressionEvaluationService expressionEvaluationService;
        private StartDebuggingOptions options;
        private IScriptRun scriptRun;
        /// <summary>
        /// Read and written only inside the State accessor, under stateLock.
        /// </summary>
        private DebuggerState state;
        private object stateLock = new object();
        private ExpressionEvaluator expressionEvaluator;
        private IScopeResolutionService scopeResolutionService;
        /// <summary>
        /// Set once Attach has enabled the debugger and cleared by Initialize; a second Attach
        /// while it is set throws.
        /// </summary>
        private volatile bool isAttached;
        /// <summary>
        /// Filled by OnScriptParsed and cleared by Initialize; every location lookup needs an entry
        /// here for its script id.
        /// </summary>
        private List<ScriptInfo> scriptInfos = new List<ScriptInfo>();
        private ChromeSession session;
        /// <summary>
        /// Set in Attach to the opposite of the BreakOnStart option and consumed by the first
        /// non-exception pause, which then resumes instead of breaking.
        /// </summary>
        private bool autoResumeAfterFirstStop;
        /// <summary>
        /// Target frame for every EvaluateOnCallFrame call; it is set to the top frame on each
        /// pause, changed by SwitchToStackFrame and cleared on resume.
        /// </summary>
        private string currentFrameId;
        private volatile bool isStopped;
        /// <summary>
        /// Protocol breakpoint ids returned by SetBreakpointByUrl, keyed by breakpoint;
        /// Dictionary.Add throws if the same breakpoint is sent twice, and removal looks the id up
        /// here.
        /// </summary>
        private Dictionary<Breakpoint, string> setBreakpointIds = new Dictionary<Breakpoint, string>();
        private IScriptBreakpoints breakpoints;
        /// <summary>
        /// Each mapped StackFrame is kept together with the raw CallFrame it came from, so a
        /// selected frame can be turned back into a protocol call-frame id.
        /// </summary>
        private Tuple<StackFrame, CallFrame>[] callStack;
        /// <summary>
        /// Global and built-in names hidden from GetVariablesInScopeAsync; the set is built on
        /// first use and kept for the lifetime of the instance.
        /// </summary>
        private HashSet<string> systemPropertyNames;
        /// <summary>
        /// Temporary breakpoint and its protocol id; OnPaused removes it from the session when a
        /// pause reports that id among the hit breakpoints.
        /// </summary>
        private Tuple<Breakpoint, string> runToPositionBreakpoint;
        /// <summary>
        /// Run-to-position request made before debugging started; the first non-exception pause
        /// sets it and then clears it.
        /// </summary>
        private RunToPositionBreakpoint runToPositionStartupBreakpoint;
        /// <summary>
        /// Mapped position of the most recent exception pause; OnUnhandledException reports it
        /// because by then the script has already unwound.
        /// </summary>
        private ExecutionPosition lastThrownExecutionPosition;
        /// <summary>
        /// Raw Data of the last exception pause; its ToString is parsed as JSON for the description
        /// and objectId.
        /// </summary>
        private object currentExceptionData;
        private object enableBreakpointLock = new object();

        /// <summary>
        /// Begins in None with the default options, so StartDebugging accepts the first call.
        /// </summary>
        public ScriptDebugger()
        {
            State = DebuggerState.None;
            options = StartDebuggingOptions.Default;
        }

        public event EventHandler BeforeContinue;
        public event EventHandler BeforeStep;
        public event EventHandler BeforeStop;
        public event EventHandler<ActiveThreadChangedEventArgs> ActiveThreadChanged;
        public event EventHandler<DebuggerErrorOccuredEventArgs> DebuggerErrorOccured;
        public event EventHandler<DebuggingStartedEventArgs> DebuggingStarted;
        public event EventHandler<DebuggingStoppedEventArgs> DebuggingStopped;
        public event EventHandler<ExecutionResumedEventArgs> ExecutionResumed;
        public event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;
        public event EventHandler<LogMessageReceivedEventArgs> LogMessageReceived;
        public event EventHandler<StackFrameSwitchedEventArgs> StackFrameSwitched;
        public event EventHandler<SourceFileLocationResolveEventArgs> SourceFileLocationResolve;
        public event EventHandler<DebuggerStateChangedEventArgs> StateChanged;

        IScriptRunBase IScriptDebuggerBase.ScriptRun => scriptRun;

        public StartDebuggingOptions Options => options;

        /// <summary>
        /// When set, each Raise method hands its invocation delegate to this action instead of
        /// calling handlers directly on the raising thread.
        /// </summary>
        public Action<Delegate> EventsSyncAction { get; set; }

        /// <summary>
        /// Startup does not count as started, so breakpoint changes made while attaching are only
        /// recorded; SetBreakpointsOnAttach sends the enabled ones from the collection instead.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                var s = State;
                return s == DebuggerState.Running || s == DebuggerState.Break;
            }
        }

        public IScriptRun ScriptRun
        {
            get => scriptRun;
            // Replacing the run does not reset any cached service; ExpressionEvaluationService
            // picks up the new run only after Initialize clears the cached instance.
            set
            {
                if (scriptRun == value)
                    return;
                scriptRun = value;
            }
        }

        /// <summary>
        /// The compare and the assignment happen under stateLock, but logging and StateChanged run
        /// after the lock is released. Handlers, possibly run through EventsSyncAction on another
        /// thread, can therefore read State without blocking. Assigning the current value returns
        /// early and raises nothing.
        /// </summary>
        public DebuggerState State
        {
            get
            {
                lock (stateLock)
                    return this.state;
            }
            private set
            {
                DebuggerState oldState, newState;
                lock (stateLock)
                {
                    if (state == value)
                        return;
                    oldState = state;
                    newState = value;
                    state = value;
                }

                Log($"Old state: {oldState} New state: {newState}");
                RaiseStateChanged(new DebuggerStateChangedEventArgs()
                {
                    OldState = oldState,
                    NewState = newState
                });
            }
        }

        /// <summary>
        /// Created once; the lambda resolves ExpressionEvaluationService on each use, so the
        /// evaluator follows the fresh service that Initialize forces for every session.
        /// </summary>
        public IExpressionEvaluator ExpressionEvaluator
        {
            get
            {
                if (expressionEvaluator == null)
                {
                    expressionEvaluator = new ExpressionEvaluator(this, () =>
                    {
                        return ExpressionEvaluationService;
                    });
                }

                return expressionEvaluator;
            }
        }

        /// <summary>
        /// Created once; ReinitializeScriptIfNeeded resets it before a recompile.
        /// </summary>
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

        public DebuggerCapabilities Capabilities => DebuggerCapabilities.CanDetachWithoutTerminatingProcess;

        /// <summary>
        /// Created once; SetBreakpointsOnAttach walks this collection to decide what to send to a
        /// new session.
        /// </summary>
        public IScriptBreakpoints Breakpoints
        {
            get
            {
                if (breakpoints == null)
                    breakpoints = new ScriptBreakpoints(this);
                return breakpoints;
            }
        }

        /// <summary>
        /// Bound to the ScriptRun current at creation; Initialize sets the field to null so the
        /// next session builds a new one.
        /// </summary>
        private ExpressionEvaluationService ExpressionEvaluationService
        {
            get
            {
                if (expressionEvaluationService == null)
                {
                    expressionEvaluationService = new ExpressionEvaluationService(ScriptRun);
                }

                return expressionEvaluationService;
            }
        }

        /// <summary>
        /// Issues GET "/json" relative to chromeUrl and deserializes the listed targets; a
        /// non-success response makes GetStringAsync throw, and Attach handles that through
        /// StartDebugging's attach catch.
        /// </summary>
        public static async Task<ICollection<ChromeSessionInfo>> GetSessions(string chromeUrl)
        {
            using (var webClient = new HttpClient())
            {
                webClient.BaseAddress = new Uri(chromeUrl);
                var response = await webClient.GetStringAsync("/json");

                return JsonConvert.DeserializeObject<ICollection<ChromeSessionInfo>>(response);
            }
        }

        /// <summary>
        /// Blocks the caller until the change is applied. The lock serialises concurrent enable and
        /// disable calls. Running the work through Task.Run keeps its inner awaits from resuming
        /// onto the blocked caller's context, and a failure surfaces from Wait as an
        /// AggregateException.
        /// </summary>
        public void EnableBreakpointAsync(Breakpoint breakpoint, bool enable)
        {
            lock (enableBreakpointLock)
            {
                Task.Run(() =>
                {
                    EnableBreakpointImplAsync(breakpoint, enable).Wait();
                }).Wait();
            }
        }

        /// <summary>
        /// A disabled breakpoint is only recorded. An enabled one goes to the session only while
        /// Running or Break; before that nothing happens here, because attach sends every enabled
        /// breakpoint in the collection.
        /// </summary>
        public async Task AddBreakpointAsync(Breakpoint breakpoint)
        {
            if (!breakpoint.Enabled)
                disabledBreakpoints.Add(breakpoint);
            else if (IsStarted)
            {
                await AddBreakpointImplAsync(breakpoint);
            }
        }

        /// <summary>
        /// Removing a recorded disabled breakpoint never touches the session; otherwise its
        /// protocol id is removed only while started.
        /// </summary>
        public async Task RemoveBreakpointAsync(Breakpoint breakpoint)
        {
            if (disabledBreakpoints.Contains(breakpoint))
                disabledBreakpoints.Remove(breakpoint);
            else if (IsStarted)
            {
                await RemoveBreakpointImplAsync(breakpoint);
            }
        }

        public void ActivateThread(int threadId)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Any InvalidOperationException from the pause request is ignored, so Break then does
        /// nothing.
        /// </summary>
        public void Break()
        {
            try
            {
                session.Debugger.Pause(waitForDebugger: true);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void ClearTemporaryGeneratedModules()
        {
        }

        /// <summary>
        /// BeforeContinue runs before the resume request; the change to Running arrives later
        /// through OnResumed.
        /// </summary>
        public void Continue()
        {
            RaiseBeforeContinue();
            session.Debugger.Resume(waitForDebugger: true);
        }

        /// <summary>
        /// Frames come from the call stack captured at the most recent pause, including unmapped
        /// "[N/A]" entries.
        /// </summary>
        public Task<StackFramesRetrievalResult>
            GetStackFramesAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            var result = new StackFramesRetrievalResult()
            {
                Frames = callStack.Select(x => x.Item1).ToArray()
            };
            return Task.FromResult(result);
        }

        /// <summary>
        /// Evaluates "this" in the current frame and lists its own properties, dropping the top
        /// frame's function name and the fixed global names, then sorts the rest. For example, own
        /// properties b, Math, run and a with top function run give a, b. The filter uses the top
        /// frame even after SwitchToStackFrame.
        /// </summary>
        public async Task<VariablesRetrievalResult>
            GetVariablesInScopeAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            var response = await session.Debugger.EvaluateOnCallFrame(new EvaluateOnCallFrameCommand()
            {
                CallFrameId = currentFrameId,
                Expression = "this"
            });

            // The comma-separated list is split and each name trimmed, so the spaces after commas
            // do not matter.
            if (systemPropertyNames == null)
                systemPropertyNames = new HashSet<string>(
                    "EngineInternal, host, drw, wf, lib, EmptyArray, Internal, Interop, Microsoft, System, Windows, Object, Function, Array, Number, parseFloat, parseInt, Infinity, NaN, undefined, Boolean, String, Symbol, Date, Promise, RegExp, Error, EvalError, RangeError, ReferenceError, SyntaxError, TypeError, URIError, JSON, Math, console, ArrayBuffer, Uint8Array, Int8Array, Uint16Array, Int16Array, Uint32Array, Int32Array, Float32Array, Float64Array, Uint8ClampedArray, DataView, Map, Set, WeakMap, WeakSet, Proxy, Reflect, decodeURI, decodeURIComponent, encodeURI, encodeURIComponent, escape, unescape, eval, isFinite, isNaN, SharedArrayBuffer, Atomics, WebAssembly, __proto__"
                        .Split(',')
                        .Select(x => x.Trim())
                    );

            var properties = await session.Runtime.GetProperties(new GetPropertiesCommand()
            {
                ObjectId = response.Result.ObjectId,
                AccessorPropertiesOnly = false,
                OwnProperties = true,
            }, cancellationToken: cancellationToken);

            var localFunctionName = callStack.First().Item1.Name;

            var variableNames = properties.Result
                .Select(x => x.Name)
                .Where(x => x != localFunctionName && !systemPropertyNames.Contains(x))
                .OrderBy(x => x)
                .ToArray();

            return new VariablesRetrievalResult()
            {
                VariableNames = variableNames
            };
        }

        /// <summary>
        /// Runs without the debugger; any exception from the run is reported through
        /// DebuggerErrorOccured instead of being rethrown, and nothing happens when no run is set.
        /// </summary>
        public virtual void RunScript(string[] args = null)
        {
            if (scriptRun != null)
            {
                try
                {
                    scriptRun.Run();
                }
                catch (Exception e)
                {
                    RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs
                    {
                        Exception = e
                    });
                }
            }
        }

        /// <summary>
        /// async void, so the caller regains control at the first incomplete await; failures from
        /// RunAsync are reported through DebuggerErrorOccured.
        /// </summary>
        public virtual async void RunScriptAsync(string[] args = null)
        {
            if (scriptRun != null)
            {
                try
                {
                    await scriptRun.RunAsync();
                }
                catch (Exception e)
                {
                    RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs
                    {
                        Exception = e
                    });
                }
            }
        }

        /// <summary>
        /// The order is fixed: set the wait flag, compile if needed, Initialize, enter Startup,
        /// Attach (which sends breakpoints), run the script, then OnStoppedAsync. Attach must
        /// finish before the script runs, or early pauses and parsed scripts would be missed.
        /// </summary>
        public async void StartDebugging(StartDebuggingOptions options)
        {
            if (options == null)
                options = StartDebuggingOptions.Default;

            if (this.ScriptRun == null)
                throw new InvalidOperationException("Script property is null.");

            if (this.State != DebuggerState.None)
                throw new InvalidOperationException("Debugging is already in progress.");

            // The parameter shadows the field from here on, so the lambdas below use the same
            // options object that was stored.
            this.options = options;

            // With RunSynchronously the action runs on the current thread and a completed task is
            // returned; otherwise it runs on the thread pool.
            Func<Action, Task> taskFactory = action =>
            {
                if (options is TypeScriptStartDebuggingOptions typeScriptOptions && typeScriptOptions.RunSynchronously)
                {
                    action();
                    return Task.FromResult(0);
                }
                else
                    return Task.Run(action);
            };

            // MethodName chooses RunFunction with MethodArgs over a plain Run.
            Action taskAction = () =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(options.MethodName))
                        ScriptRun.RunFunction(options.MethodName, options.MethodArgs);
                    else
                        ScriptRun.Run();
                }
                catch (Exception e)
                {
                    // Matching by full type-name string skips the interruption raised by
                    // StopDebuggingImpl's Interrupt; any other failure is reported as an
                    // unhandled-exception stop when that option is on, then rethrown to the outer
                    // catch.
                    if (e.GetType().FullName != "Microsoft.ClearScript.ScriptInterruptedException" &&
                        options.BreakOnUnhandledExceptions)
                    {
                        OnUnhandledException(e);
                    }

                    throw;
                }
            };

            // Set before compiling; it is cleared again on compile failure, on attach failure and
            // in OnStoppedAsync.
            ScriptRun.WaitForDebuggerOnStart = true;
            // Compiles only when the run is not compiled yet; success is judged below through
            // CompileFailed instead of this return value.
            ReinitializeScriptIfNeeded();

            var scriptHost = ScriptRun.ScriptHost;
            // On a compile failure the method returns before Initialize and Attach. State stays
            // None and DebuggingStopped is not raised; the wait flag is cleared so a later plain
            // run does not wait for a debugger.
            if (scriptHost.CompileFailed)
            {
                ScriptRun.WaitForDebuggerOnStart = false;
                return;
            }
            // Clears per-session state before Attach, so script-parsed events from the new session
            // land in an empty list and no stale breakpoint ids remain.
            Initialize();
            // Startup keeps IsStarted false until the first pause sets Running or Break.
            State = DebuggerState.Startup;
            try
            {
                // BreakOnStart decides whether the first pause is shown to the user or resumed
                // automatically by OnPaused.
                await Attach(4545, options.BreakOnStart);
            }
            catch (Exception e)
            {
                // Attach failure undoes the partial session and returns to None; DebuggingStopped
                // is not raised on this path.
                session?.Dispose();
                session = null;
                ScriptRun.WaitForDebuggerOnStart = false;
                State = DebuggerState.None;
                RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs
                {
                    Exception = e
                });
                return;
            }

            try
            {
                // With RunSynchronously the script has already finished when this await is
                // reached; otherwise this waits for the pool task.
                await taskFactory(taskAction);
            }
            catch (Exception e)
            {
                // An interruption caused by StopDebuggingAsync is an expected end and is not
                // reported as an error.
                if (e.GetType().FullName != "Microsoft.ClearScript.ScriptInterruptedException")
                {
                    RaiseDebuggerErrorOccured(new DebuggerErrorOccuredEventArgs
                    {
                        Exception = e
                    });
                }
            }

            // Reached whether the script finished, failed or was interrupted.
            await OnStoppedAsync();
        }

        public void StartDebugging()
        {
            StartDebugging(StartDebuggingOptions.Default);
        }

        /// <summary>
        /// BeforeStep runs before the request; the resulting stop is delivered later by OnPaused.
        /// </summary>
        public void StepInto()
        {
            RaiseBeforeStep();
            session.Debugger.StepInto(new StepIntoCommand());
        }

        public void StepOver()
        {
            RaiseBeforeStep();
            session.Debugger.StepOver();
        }

        public void StepOut()
        {
            RaiseBeforeStep();
            session.Debugger.StepOut();
        }

        /// <summary>
        /// Throws unless Running or Break; BeforeStop is raised before the script host is
        /// interrupted.
        /// </summary>
        public async Task StopDebuggingAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            VerifyIfStarted();
            RaiseBeforeStop();
            await StopDebuggingImpl(cancellationToken);
        }

        /// <summary>
        /// Finds the captured frame with the same Index; First throws if none matches. Later
        /// evaluations and GetExecutionPositionAsync use the chosen frame's call-frame id.
        /// </summary>
        public void SwitchToStackFrame(StackFrame frame)
        {
            currentFrameId = callStack.First(x => x.Item1.Index == frame.Index).Item2.CallFrameId;
            RaiseStackFrameSwitched(new StackFrameSwitchedEventArgs()
            {
                Frame = frame
            });
        }

        /// <summary>
        /// Before debugging has started, the request is only stored and a later call replaces it;
        /// once started it is sent to the session immediately.
        /// </summary>
        public async void SetRunToPositionBreakpoint(RunToPositionBreakpoint breakpoint)
        {
            if (!IsStarted)
            {
                runToPositionStartupBreakpoint = breakpoint;
                return;
            }

            await SetRunToPositionBreakpointImpl(breakpoint);
        }

        public Task<Result> TrySetNextStatementAsync(int lineNumber, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null unless stopped with a captured stack and a current frame; the position is
        /// that of the currently selected frame, not always the top one.
        /// </summary>
        public Task<ExecutionPosition> GetExecutionPositionAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (!this.isStopped || callStack == null || currentFrameId == null)
                return Task.FromResult<ExecutionPosition>(null);

            var location = callStack.FirstOrDefault(x => x.Item2.CallFrameId == currentFrameId)?.Item2.Location;
            if (location == null)
                return Task.FromResult<ExecutionPosition>(null);

            return Task.FromResult(TryGetExecutionPosition(location));
        }

        /// <summary>
        /// Only a value result is wrapped; an error result is returned as null.
        /// </summary>
        public async Task<ExpressionEvaluationResult>
            EvaluateExpressionAsync(ExpressionEvaluationRequest request, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            var result = await EvaluateExpressionAsync(request.Expression, cancellationToken);
            if (result is ValueEvaluationResult valueResult)
            {
                return new ExpressionEvaluationResult()
                {
                    Expression = request.Expression,
                    Result = new ExpressionEvaluationResultItem()
                    {
                        Expression = request.Expression,
                        Value = valueResult.ValueString
                    }
                };
            }
            else
            {
                return null;
            }
        }

        public Task<ExpressionEvaluationResult>
            EvaluateCurrentExceptionAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<ExpressionEvaluationResult>>
            EvaluateExpressionsAsync(IEnumerable<ExpressionEvaluationRequest> requests, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            throw new NotImplementedException();
        }

        public Task<ThreadsRetrievalResult> GetThreadsAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Lists the children of the object an expression evaluates to; "$exception" uses the
        /// objectId found in the stored exception data. Prototype and function-valued properties
        /// are dropped. Integer-named entries come first in the order received, then the rest
        /// sorted by name: for 2, 0, length, a the result is 2, 0, a, length. Any failure yields a
        /// single error result.
        /// </summary>
        internal async Task<IEnumerable<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult>>
            EvaluateChildrenAsync(string expression, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            List<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult> results = new List<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult>();

            try
            {
                string objectId;
                if (expression == "$exception")
                    objectId = GetExceptionObjectId(currentExceptionData);
                else
                {
                    var response = await session.Debugger.EvaluateOnCallFrame(new EvaluateOnCallFrameCommand()
                    {
                        CallFrameId = currentFrameId,
                        Expression = expression
                    }, cancellationToken: cancellationToken);
                    objectId = response.Result?.ObjectId;
                }

                // A primitive or failed evaluation has no object id, so there are no children.
                if (objectId == null)
                    return results;

                var properties = await session.Runtime.GetProperties(new GetPropertiesCommand
                {
                    ObjectId = objectId,
                    AccessorPropertiesOnly = false,
                    OwnProperties = true
                });

                var childProperties = properties.Result
                    .Where(x => (x.Name != "__proto__") && x.Value?.Type != "function");
                var indexed = childProperties.Where(x => int.TryParse(x.Name, out _));
                var nonIndexed = childProperties.Where(x => int.TryParse(x.Name, out _) == false);
                results.AddRange(indexed.Select(prop =>
                {
                    string childExpression = expression + "." + prop.Name;
                    string name = prop.Name;
                    var metadata = new EvaluatedMemberMetadata(string.Empty,
                        EvaluatedMemberKind.Variable, EvaluatedMemberVisibility.Public, false);
                    // A primitive value is used first, then the protocol description, then the
                    // literal "null"; the child counts as expandable when it has its own object
                    // id.
                    string valueString = prop.Value?.Value?.ToString() ?? prop.Value?.Description ?? "null";

                    valueString = RemoveStackTrace(valueString);
                    return new ValueEvaluationResult(childExpression,
                        name, metadata, valueString, prop.Value?.ObjectId != null);
                }));
                results.AddRange(nonIndexed.OrderBy(x => x.Name).Select(prop =>
                {
                    string childExpression = expression + "." + prop.Name;
                    string name = prop.Name;
                    var metadata = new EvaluatedMemberMetadata(string.Empty,
                        EvaluatedMemberKind.Variable, EvaluatedMemberVisibility.Public, false);
                    string valueString = prop.Value?.Value?.ToString() ?? prop.Value?.Description ?? "null";

                    valueString = RemoveStackTrace(valueString);
                    return new ValueEvaluationResult(childExpression,
                        name, metadata, valueString, prop.Value?.ObjectId != null);
                }));
            }
            catch (Exception e)
            {
                results.Add(new ErrorEvaluationResult(expression, null, e.Message));
            }

            return results;
        }

        /// <summary>
        /// "$exception" is answered locally from the stored data, and it is expandable only while a
        /// session exists and an objectId can be parsed. Any other expression is evaluated on the
        /// current frame, preferring the primitive value over the description without its stack
        /// trace, and ExceptionDetails turn the result into an error carrying that text. Thrown
        /// exceptions become error results too.
        /// </summary>
        internal async Task<Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult>
            EvaluateExpressionAsync(string expression, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            try
            {
                if (expression == "$exception")
                {
                    // ToString may itself return null, hence the second check.
                    string s = currentExceptionData == null ? "null" : currentExceptionData.ToString();
                    if (s == null)
                        s = "null";
                    return new ValueEvaluationResult(expression, expression, new EvaluatedMemberMetadata(string.Empty,
                        EvaluatedMemberKind.Variable, EvaluatedMemberVisibility.Public, false), s, !(session == null || GetExceptionObjectId(currentExceptionData) == null));
                }

                var response = await session.Debugger.EvaluateOnCallFrame(new EvaluateOnCallFrameCommand()
                {
                    CallFrameId = currentFrameId,
                    Expression = expression
                }, cancellationToken: cancellationToken);

                string valueString = response.Result?.Value?.ToString();
                if (valueString == null)
                    valueString = RemoveStackTrace(response.Result?.Description);

                if (valueString == null)
                    valueString = "null";

                if (response.ExceptionDetails != null)
                    return new ErrorEvaluationResult(expression, expression, valueString);
                else
                {
                    return new ValueEvaluationResult(expression, expression, new EvaluatedMemberMetadata(string.Empty,
                        EvaluatedMemberKind.Variable, EvaluatedMemberVisibility.Public, false), valueString, response.Result.ObjectId != null);
                }
            }
            catch (Exception e)
            {
                return new ErrorEvaluationResult(expression, expression, e.Message);
            }
        }

        /// <summary>
        /// Each Raise method wraps the handler call in SyncRaiseEvent, so subscribers run wherever
        /// EventsSyncAction sends them; with no subscriber the null-conditional call does nothing.
        /// </summary>
        protected virtual void RaiseBeforeContinue()
        {
            SyncRaiseEvent(delegate
            {
                BeforeContinue?.Invoke(this, EventArgs.Empty);
            });
        }

        protected virtual void RaiseBeforeStep()
        {
            SyncRaiseEvent(delegate
            {
                BeforeStep?.Invoke(this, EventArgs.Empty);
            });
        }

        protected virtual void RaiseBeforeStop()
        {
            SyncRaiseEvent(delegate
            {
                BeforeStop?.Invoke(this, EventArgs.Empty);
            });
        }

        protected virtual void RaiseStateChanged(DebuggerStateChangedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                StateChanged?.Invoke(this, e);
            });
        }

        protected virtual void RaiseActiveThreadChanged(ActiveThreadChangedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                ActiveThreadChanged?.Invoke(this, e);
            });
        }

        protected virtual void RaiseDebuggerErrorOccured(DebuggerErrorOccuredEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                DebuggerErrorOccured?.Invoke(this, e);
            });
        }

        protected virtual void RaiseDebuggingStarted(DebuggingStartedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                DebuggingStarted?.Invoke(this, e);
            });
        }

        protected virtual void RaiseDebuggingStopped(DebuggingStoppedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                DebuggingStopped?.Invoke(this, e);
            });
        }

        protected virtual void RaiseExecutionResumed(ExecutionResumedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                ExecutionResumed?.Invoke(this, e);
            });
        }

        protected virtual void RaiseExecutionStopped(ExecutionStoppedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                ExecutionStopped?.Invoke(this, e);
            });
        }

        protected virtual void RaiseLogMessageReceived(LogMessageReceivedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                LogMessageReceived?.Invoke(this, e);
            });
        }

        protected virtual void RaiseStackFrameSwitched(StackFrameSwitchedEventArgs e)
        {
            SyncRaiseEvent(delegate
            {
                StackFrameSwitched?.Invoke(this, e);
            });
        }

        /// <summary>
        /// Cuts at the first line starting with four spaces and "at", then trims trailing
        /// whitespace; "Error: boom\n    at f (a.js:1:1)" becomes "Error: boom". Null stays null.
        /// </summary>
        private static string RemoveStackTrace(string value)
        {
            if (value == null)
                return value;
            var stackTraceStart = value.IndexOf("\n    at");
            if (stackTraceStart != -1)
            {
                return value.Substring(0, stackTraceStart).TrimEnd();
            }

            return value.TrimEnd();
        }

        /// <summary>
        /// The breakpoint is sent straight to the session, and its protocol id is kept so OnPaused
        /// can recognise the hit and remove it.
        /// </summary>
        private async Task SetRunToPositionBreakpointImpl(RunToPositionBreakpoint breakpoint)
        {
            var scriptBreakpoint = new Breakpoint(this.Breakpoints, breakpoint.FilePath, breakpoint.LineNumber);
            string breakpointId = await AddBreakpointImplAsync(scriptBreakpoint);
            runToPositionBreakpoint = Tuple.Create(scriptBreakpoint, breakpointId);
        }

        /// <summary>
        /// Updates the disabled set first, then adds or removes the breakpoint in the session only
        /// while started; before that, the disabled set alone decides what attach sends.
        /// </summary>
        private async Task EnableBreakpointImplAsync(Breakpoint breakpoint, bool enable)
        {
            if (enable)
            {
                disabledBreakpoints.Remove(breakpoint);
                if (IsStarted)
                {
                    await AddBreakpointImplAsync(breakpoint);
                }
            }
            else
            {
                disabledBreakpoints.Add(breakpoint);
                if (IsStarted)
                {
                    await RemoveBreakpointImplAsync(breakpoint);
                }
            }
        }

        private async Task<string> AddBreakpointImplAsync(Breakpoint breakpoint)
        {
            var mappedSource = GetMappedGeneratedCodeFromSource(breakpoint.FilePath,
                new SourcePosition(breakpoint.LineNumber - 1, 0), out string fileName);
            var url = Path.GetFileName(fileName);
            var response = await session.Debugger.SetBreakpointByUrl(new SetBreakpointByUrlCommand()
            {
                Url = url,
                LineNumber = mappedSource.GeneratedSourcePosition.ZeroBasedLineNumber,
                ColumnNumber = 0
            });
            setBreakpointIds.Add(breakpoint, response.BreakpointId);

            return response.BreakpointId;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException if no protocol id was stored for this
        /// breakpoint; the entry is dropped only after the session call returns.
        /// </summary>
        private async Task RemoveBreakpointImplAsync(Breakpoint breakpoint)
        {
            await session.Debugger.RemoveBreakpoint(new RemoveBreakpointCommand()
            {
                BreakpointId = setBreakpointIds[breakpoint]
            });
            setBreakpointIds.Remove(breakpoint);
        }

        /// <summary>
        /// The session is created only when none exists, and handlers are subscribed only then;
        /// both OnStoppedAsync and the attach failure path set session to null, so each debugging
        /// run subscribes on a new session.
        /// </summary>
        private async Task Attach(int port, bool pauseOnStart)
        {
            if (isAttached)
                throw new Exception();
            if (session == null)
            {
                var sessions = await GetSessions($"http://localhost:{port}/");
                session = new ChromeSession(sessions.First().WebSocketDebuggerUrl);

                var dbgAdapter = session.Debugger;
                dbgAdapter.SubscribeToPausedEvent(OnPaused);
                dbgAdapter.SubscribeToResumedEvent(OnResumed);
                dbgAdapter.SubscribeToScriptParsedEvent(OnScriptParsed);
            }

            // Reset on every attach so the next non-exception pause is treated as the startup
            // stop.
            pauseOnStartupCompleted = false;
            autoResumeAfterFirstStop = !pauseOnStart;

            if (!pauseOnStartMode)
                autoResumeAfterFirstStop = false;

            // Enabling the debugger makes the session report its scripts through scriptParsed,
            // which fills scriptInfos before breakpoints are mapped.
            await session.Debugger.Enable();

            // Pausing on every thrown exception lets OnPaused record the position and data, and it
            // resumes immediately when BreakOnExceptions is off.
            await session.Debugger.SetPauseOnExceptions(new SetPauseOnExceptionsCommand() { State = "all" });

            // Set before SetBreakpointsOnAttach, so a breakpoint failure still leaves the flag set
            // until Initialize clears it.
            isAttached = true;

            await SetBreakpointsOnAttach();
        }

        /// <summary>
        /// Interrupts the script host, which must be a ClearScriptScriptHost for the cast. If the
        /// script is paused, breakpoints are deactivated and execution resumed so the interrupted
        /// script can unwind instead of stopping again.
        /// </summary>
        private async Task StopDebuggingImpl(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            ((ClearScriptScriptHost)ScriptRun.ScriptHost).Interrupt();
            if (isStopped)
            {
                await session.Debugger.SetBreakpointsActive(new SetBreakpointsActiveCommand() { Active = false }, cancellationToken: cancellationToken);
                await session.Debugger.Resume(cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Disables the debugger before disposing the session, then clears per-run values, returns
        /// to None, drops the wait flag and raises DebuggingStopped.
        /// </summary>
        private async Task OnStoppedAsync()
        {
            await session.Debugger.Disable();
            session.Dispose();
            session = null;
            pauseOnStartupCompleted = false;
            runToPositionBreakpoint = null;
            State = DebuggerState.None;
            ScriptRun.WaitForDebuggerOnStart = false;
            RaiseDebuggingStopped(new DebuggingStoppedEventArgs());
        }

        private void VerifyIfStarted()
        {
            if (!IsStarted)
                throw new InvalidOperationException("Debugging is not started at the moment.");
        }

        /// <summary>
        /// Returns true only when compilation was needed and succeeded; an already compiled run is
        /// left untouched.
        /// </summary>
        private bool ReinitializeScriptIfNeeded()
        {
            if (!ScriptRun.Compiled)
            {
                if (scopeResolutionService != null)
                    scopeResolutionService.Reset();
                if (ScriptRun.Compile())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// First throws InvalidOperationException when no script with that id was parsed in this
        /// session.
        /// </summary>
        private ScriptInfo GetScriptInfoByScriptId(string scriptId)
        {
            return scriptInfos.First(x => x.ScriptId == scriptId);
        }

        private ScriptInfo GetScriptInfoByScriptUrl(string url)
        {
            return scriptInfos.First(x => x.Url == url);
        }

        /// <summary>
        /// A script id reported twice in one session throws.
        /// </summary>
        private void OnScriptParsed(ScriptParsedEvent e)
        {
            if (scriptInfos.Any(x => x.ScriptId == e.ScriptId))
                throw new Exception();
            scriptInfos.Add(new ScriptInfo(e.ScriptId, e.Url));
        }

        /// <summary>
        /// Clearing the frame id and the stopped flag makes GetExecutionPositionAsync return null
        /// until the next pause.
        /// </summary>
        private void OnResumed(ResumedEvent e)
        {
            currentFrameId = null;
            isStopped = false;
            State = DebuggerState.Running;
            RaiseExecutionResumed(new ExecutionResumedEventArgs());
        }

        /// <summary>
        /// Disabled breakpoints are recorded first, so the loop sends only the enabled ones.
        /// </summary>
        private async Task SetBreakpointsOnAttach()
        {
            await InitializeDisabledBreakpoints();

            foreach (Breakpoint breakpoint in Breakpoints.Breakpoints)
            {
                if (!disabledBreakpoints.Contains(breakpoint))
                    await AddBreakpointImplAsync(breakpoint);
            }
        }

        /// <summary>
        /// Runs while State is Startup, so EnableBreakpointImplAsync only adds to the disabled set
        /// and sends nothing.
        /// </summary>
        private async Task InitializeDisabledBreakpoints()
        {
            foreach (Breakpoint breakpoint in Breakpoints.Breakpoints.Where(x => !x.Enabled))
            {
                if (!disabledBreakpoints.Contains(breakpoint))
                    await EnableBreakpointImplAsync(breakpoint, false);
            }
        }

        /// <summary>
        /// Exception pauses are handled apart and never count as the startup stop. On the first
        /// other pause a stored run-to-position request is applied. With auto-resume, that pause is
        /// resumed and only DebuggingStarted is raised. Otherwise the debugger enters Break,
        /// captures frames, drops a hit run-to-position breakpoint, and reports the stop, or steps
        /// on when the location has no source file.
        /// </summary>
        private async void OnPaused(PausedEvent e)
        {
            if (e.Reason == "exception")
            {
                OnThrownException(e);
                if (!options.BreakOnExceptions)
                {
                    await session.Debugger.Resume();
                    // OnResumed also sets Running; the second assignment of an equal value raises
                    // nothing.
                    State = DebuggerState.Running;
                }

                return;
            }

            bool firstStop = !pauseOnStartupCompleted;
            pauseOnStartupCompleted = true;

            if (firstStop)
            {
                if (runToPositionStartupBreakpoint != null)
                {
                    await SetRunToPositionBreakpointImpl(runToPositionStartupBreakpoint);
                    runToPositionStartupBreakpoint = null;
                }
            }

            if (autoResumeAfterFirstStop)
            {
                if (!pauseOnStartMode)
                    throw new Exception();
                autoResumeAfterFirstStop = false;
                await session.Debugger.Resume();
                State = DebuggerState.Running;
                // DebuggingStarted is raised exactly once per session, either here or at the first
                // Break below.
                RaiseDebuggingStarted(new DebuggingStartedEventArgs());
                return;
            }

            State = DebuggerState.Break;
            if (firstStop)
                RaiseDebuggingStarted(new DebuggingStartedEventArgs());

            var callFirst = e.CallFrames.First();
            currentFrameId = callFirst.CallFrameId;
            callStack = MakeStackFrames(e.CallFrames);

            var location = callFirst.Location;
            isStopped = true;

            if (runToPositionBreakpoint != null)
            {
                if (e.HitBreakpoints.Any(x => x == runToPositionBreakpoint.Item2))
                {
                    await RemoveBreakpointImplAsync(runToPositionBreakpoint.Item1);
                    runToPositionBreakpoint = null;
                }
            }

            ExecutionPosition executionPosition = TryGetExecutionPosition(location);
            // A location in a script that is not one of the run's source files maps to a null
            // File, so execution steps into the code again until it reaches mapped code; both
            // branches send the same command.
            if (executionPosition == null || executionPosition.File == null)
            {
                if (firstStop)
                    session.Debugger.StepInto(new StepIntoCommand());
                else
                    session.Debugger.StepInto(new StepIntoCommand());
                return;
            }

            // Step completions are also reported with the Breakpoint reason.
            RaiseExecutionStopped(new ExecutionStoppedEventArgs
            {
                Position = executionPosition,
                StopReason = ExecutionStopReason.Breakpoint
            });
        }

        /// <summary>
        /// Called on the script thread after the exception has unwound, so the position is the one
        /// recorded at the last exception pause (null if none). The stop is reported as Exception
        /// with the host exception's message.
        /// </summary>
        private void OnUnhandledException(Exception e)
        {
            var exDescription = new ExceptionDescription
            {
                ExceptionEvaluationExpression = "unhandled exception",
                Message = e.Message
            };

            ExecutionPosition executionPosition = lastThrownExecutionPosition;

            State = DebuggerState.Break;

            RaiseExecutionStopped(new ExecutionStoppedEventArgs
            {
                StopReason = ExecutionStopReason.Exception,
                Position = executionPosition,
                Exception = exDescription
            });
        }

        /// <summary>
        /// The exception data's text is parsed as JSON and its description field read; missing data
        /// or a parse failure gives null.
        /// </summary>
        private string GetExceptionMessage(object data)
        {
            if (data == null)
                return null;
            try
            {
                dynamic obj = JsonConvert.DeserializeObject<object>(data.ToString());
                string s = obj.description;
                return s;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same parsing as GetExceptionMessage, reading objectId; an id is needed to expand
        /// "$exception" into children.
        /// </summary>
        private string GetExceptionObjectId(object data)
        {
            if (data == null)
                return null;
            try
            {
                dynamic obj = JsonConvert.DeserializeObject<object>(data.ToString());
                string objectId = obj.objectId;
                return objectId;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Frame, stack, position and data are recorded even when exceptions do not break, so a
        /// later unhandled-exception stop and "$exception" evaluation have something to show; the
        /// stop itself is reported only when BreakOnExceptions is on.
        /// </summary>
        private void OnThrownException(PausedEvent e)
        {
            var callFrame = e.CallFrames.First();
            currentFrameId = callFrame.CallFrameId;
            callStack = MakeStackFrames(e.CallFrames);
            var location = callFrame.Location;
            var executionPosition = TryGetExecutionPosition(location);
            lastThrownExecutionPosition = executionPosition;
            currentExceptionData = e.Data;

            if (!options.BreakOnExceptions)
                return;

            isStopped = true;
            State = DebuggerState.Break;
            var exDescription = new ExceptionDescription
            {
                ExceptionEvaluationExpression = e.Reason,
                Message = GetExceptionMessage(currentExceptionData)
            };

            RaiseExecutionStopped(new ExecutionStoppedEventArgs
            {
                StopReason = ExecutionStopReason.ExceptionThrown,
                Position = executionPosition,
                Exception = exDescription
            });
        }

        private ExecutionPosition TryGetExecutionPosition(Location location)
        {
            var mappedSource = GetMappedSourceFromGenerated(location.ScriptId, new SourcePosition((int)location.LineNumber, (int)location.ColumnNumber.Value));
            if (mappedSource == null)
                return null;

            var ln = mappedSource.OriginalSourcePosition.ZeroBasedLineNumber + 1;
            var position = new ExecutionPosition
            {
                Line = ln,
                StartLine = ln,
                EndLine = ln,
                StartColumn = 0,
                EndColumn = 1000,
                File = mappedSource.OriginalFileName
            };

            return position;
        }

        /// <summary>
        /// Only a FileRunnableScript has compiled files to search. Files are matched by bare name,
        /// ignoring case and directories; the selector picks input or output paths, and the first
        /// match wins.
        /// </summary>
        private SourceMap TryFindSourceMapForFile(string fileName, RunnableScript script, Func<CompiledFile, string> fileNameSelector)
        {
            var fileScript = script as FileRunnableScript;
            if (fileScript == null)
                return null;

            var shortName = Path.GetFileName(fileName);
            foreach (var compiledFile in fileScript.Files)
            {
                if (Path.GetFileName(fileNameSelector(compiledFile)).Equals(shortName, StringComparison.OrdinalIgnoreCase))
                {
                    return compiledFile.SourceMap;
                }
            }

            return null;
        }

        /// <summary>
        /// Script id gives a URL, and the URL gives the source map of the compiled file that
        /// produced it. Without a map the position is kept as is and the file is resolved among the
        /// run's sources, possibly to null. With a map but no entry the result is null; otherwise
        /// the original name is replaced by the matching source path.
        /// </summary>
        private MappingEntry GetMappedSourceFromGenerated(string scriptId, SourcePosition position)
        {
            string generatedFileName = GetScriptInfoByScriptId(scriptId).Url;

            var sourceMap = TryFindSourceMapForFile(generatedFileName, ScriptRun.ScriptHost.RunnableScript, x => x.OutputFilePath);

            if (sourceMap == null)
            {
                return new MappingEntry(position, position, null, GetSourceFilePathByName(generatedFileName));
            }

            var mappingEntry = sourceMap.GetMappingEntryForGeneratedSourcePosition(position);
            if (mappingEntry == null)
                return null;

            return mappingEntry.WithOriginalFileName(GetSourceFilePathByName(mappingEntry.OriginalFileName));
        }

        /// <summary>
        /// The reverse direction searches by input path; without a map the source name doubles as
        /// the generated name and the position is kept.
        /// </summary>
        private MappingEntry GetMappedGeneratedCodeFromSource(string sourceFileName, SourcePosition position, out string generatedFileName)
        {
            var sourceMap = TryFindSourceMapForFile(sourceFileName, ScriptRun.ScriptHost.RunnableScript, x => x.InputFilePath);
            if (sourceMap == null)
            {
                generatedFileName = sourceFileName;
                return new MappingEntry(position, position, null, sourceFileName);
            }

            generatedFileName = sourceMap.GeneratedFileName;
            return sourceMap.GetMappingEntryForOriginalSourcePosition(sourceFileName, position);
        }

        /// <summary>
        /// Returns the first source file with the same bare name, ignoring case, or null if none
        /// matches.
        /// </summary>
        private string GetSourceFilePathByName(string generatedFileName)
        {
            return ScriptRun.ScriptSource.Files.FirstOrDefault(x => Path.GetFileName(x).Equals(Path.GetFileName(generatedFileName),
                StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unmapped frames become "[N/A]" entries that do not consume an index, and only the first
        /// mapped frame is marked top. For frames unmapped, f and g, the result is "[N/A]", then f
        /// with index 0 and top, then g with index 1.
        /// </summary>
        private Tuple<StackFrame, CallFrame>[] MakeStackFrames(CallFrame[] input)
        {
            var frames = new List<Tuple<StackFrame, CallFrame>>();

            int index = 0;
            foreach (var inputFrame in input)
            {
                var location = inputFrame.Location;

                MappingEntry mappedSource = GetMappedSourceFromGenerated(location.ScriptId,
                    new SourcePosition((int)location.LineNumber, (int)location.ColumnNumber.Value));

                if (mappedSource == null)
                {
                    frames.Add(Tuple.Create(new StackFrame()
                    {
                        Name = "[N/A]"
                    }, inputFrame));
                }
                else
                {
                    var ln = mappedSource.OriginalSourcePosition.ZeroBasedLineNumber + 1;
                    var frame = new StackFrame
                    {
                        File = mappedSource.OriginalFileName,
                        Index = index++,
                        IsManaged = true,
                        IsMyCode = true,
                        IsTop = index == 1,
                        Line = ln,
                        Name = inputFrame.FunctionName
                    };
                    frames.Add(Tuple.Create(frame, inputFrame));
                }
            }

            return frames.ToArray();
        }

        private void Log(string message)
        {
        }

        /// <summary>
        /// Without EventsSyncAction, handlers run synchronously on whatever thread raised the
        /// event.
        /// </summary>
        private void SyncRaiseEvent(Action action)
        {
            if (EventsSyncAction != null)
                EventsSyncAction(action);
            else action();
        }

        /// <summary>
        /// Resets what belongs to a single session; breakpoint ids and parsed scripts from an
        /// earlier session are discarded, while the disabled set and the breakpoint collection are
        /// kept.
        /// </summary>
        private void Initialize()
        {
            lastThrownExecutionPosition = null;
            expressionEvaluationService = null;
            currentExceptionData = null;
            isAttached = false;
            isStopped = false;
            scriptInfos.Clear();
            setBreakpointIds.Clear();
        }
    }
}
