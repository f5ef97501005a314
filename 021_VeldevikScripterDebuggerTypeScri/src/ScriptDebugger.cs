/*
 * Drives a script run under the Chrome DevTools Protocol (CDP). It lists debugging targets over
 * HTTP on localhost:DebugPort, opens a ChromeSession to the first one, and reacts to its paused,
 * resumed and scriptParsed events. StartDebugging compiles the script, attaches, runs it on the
 * current thread or on a pool task, and tears the session down in OnStoppedAsync once the run
 * returns. Pause handlers fill callStack, currentFrameId and isStopped, which the stack-frame,
 * variable and expression methods then read. Breakpoint lines are translated between original
 * sources and generated scripts through source maps, and every event goes out through
 * SyncRaiseEvent.
 */
using BaristaLabs.ChromeDevTools.Runtime;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;
using BaristaLabs.ChromeDevTools.Runtime.Runtime;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation;
using Veldevik.Scripter.TypeScript;
using Veldevik.Scripter.TypeScript.SourceMaps;
using CdtCallFrame = BaristaLabs.ChromeDevTools.Runtime.Debugger.CallFrame;

namespace Veldevik.Scripter.Debugger.TypeScript
{
    /// <summary>
    /// Methods that call the session (Continue, the Step methods, evaluation) rely on the session
    /// opened by Attach. Between OnStoppedAsync and the next start, the session field is null.
    /// </summary>
    public class ScriptDebugger : IScriptDebugger
    {
        /// <summary>
        /// One entry of the target list that GetSessions downloads. The JsonProperty names bind the
        /// lower-camel keys of that JSON. In this class only WebSocketDebuggerUrl is read, by
        /// Attach.
        /// </summary>
        public class ChromeSessionInfo
        {
            [JsonProperty("description")]
            public string Description { get; set; }

            [JsonProperty("devtoolsFrontendUrl")]
            public string DevToolsFrontendUrl { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("webSocketDebuggerUrl")]
            public string WebSocketDebuggerUrl { get; set; }
        }

        /// <summary>
        /// Pairs a CDP script id with the URL given in its scriptParsed event. This lets a paused
        /// location, which carries only a scriptId, be turned into a file name for the source-map
        /// lookup.
        /// </summary>
        private class ScriptInfo
        {
            public ScriptInfo(string scriptId, string url)
            {
                ScriptId = scriptId;
                Url = url;
            }

            public string ScriptId { get; private set; }

            public string Url { get; private set; }
        }

        /// <summary>
        /// Read only when StartDebugging calls Attach, so a change takes effect at the next start.
        /// </summary>
        public int DebugPort { get; set; } = 4545;

        /// <summary>
        /// Created lazily from ScriptRun and discarded by Initialize, so each debugging run builds
        /// one for the ScriptRun current at that time.
        /// </summary>
        private ExpressionEvaluationService expressionEvaluationService;
        /// <summary>
        /// Breakpoints that must not be sent to the session. AddBreakpointAsync,
        /// EnableBreakpointImplAsync and InitializeDisabledBreakpoints add to it, and
        /// SetBreakpointsOnAttach skips its members.
        /// </summary>
        private readonly HashSet<Breakpoint> disabledBreakpoints = new HashSet<Breakpoint>();
        private StartDebuggingOptions options;
        private Veldevik.Scripter.TypeScript.IScriptRun scriptRun;
        /// <summary>
        /// Accessed only through State, under stateLock.
        /// </summary>
        private DebuggerState state;
        private ExpressionEvaluation.ExpressionEvaluator expressionEvaluator;
        private IScopeResolutionService scopeResolutionService;
        /// <summary>
        /// Set at the end of Attach and cleared by Initialize. Attach throws if it is already set.
        /// </summary>
        private volatile bool isAttached;
        private ChromeSession session;
        /// <summary>
        /// CDP call frame on which expressions and variables are evaluated. Pauses set it to the
        /// top frame, SwitchToStackFrame changes it, and OnResumed clears it.
        /// </summary>
        private string currentFrameId;
        private object stateLock = new object();
        /// <summary>
        /// True while paused at a reported position. GetExecutionPositionAsync returns nothing
        /// unless it is set, and StopDebuggingImpl resumes only when it is set.
        /// </summary>
        private volatile bool isStopped;
        private IScriptBreakpoints breakpoints;
        /// <summary>
        /// Each reported StackFrame kept with the CDP frame it came from, so a frame chosen by
        /// index can be mapped back to its CallFrameId.
        /// </summary>
        private Tuple<StackFrame, CdtCallFrame>[] callStack;
        /// <summary>
        /// Built on the first GetVariablesInScopeAsync call and kept for the life of the instance.
        /// </summary>
        private HashSet<string> systemPropertyNames;
        /// <summary>
        /// Temporary breakpoint with its CDP id. OnPaused removes it when that id appears among the
        /// hit breakpoints.
        /// </summary>
        private Tuple<Breakpoint, string> runToPositionBreakpoint;
        /// <summary>
        /// Holds a run-to-position request made before debugging started. It is applied on the
        /// "Break on debugger connection" pause. A later request replaces an earlier one.
        /// </summary>
        private RunToPositionBreakpoint runToPositionStartupBreakpoint;
        /// <summary>
        /// Position of the latest exception pause. OnUnhandledException reports it, since the .NET
        /// exception it receives carries no script position.
        /// </summary>
        private ExecutionPosition lastThrownExecutionPosition;
        /// <summary>
        /// Data of the latest exception pause. Its JSON text supplies the description and objectId
        /// behind the "$exception" expression.
        /// </summary>
        private object currentExceptionData;
        private List<ScriptInfo> scriptInfos = new List<ScriptInfo>();
        /// <summary>
        /// CDP breakpoint id for each breakpoint sent in this run; RemoveBreakpointImplAsync needs
        /// it to remove one.
        /// </summary>
        private Dictionary<Breakpoint, string> setBreakpointIds = new Dictionary<Breakpoint, string>();
        /// <summary>
        /// Serialises EnableBreakpointAsync calls so enable and disable requests are applied one at
        /// a time.
        /// </summary>
        private object enableBreakpointLock = new object();

        /// <summary>
        /// Starts in NotStarted with default options, so Options is never null before the first
        /// start.
        /// </summary>
        public ScriptDebugger()
        {
            State = DebuggerState.NotStarted;
            options = StartDebuggingOptions.Default;
        }

        public event EventHandler BeforeContinue;
        public event EventHandler BeforeStep;
        public event EventHandler BeforeStop;

        public event EventHandler<ActiveThreadChangedEventArgs> ActiveThreadChanged;
        public event EventHandler<DebuggerErrorOccurredEventArgs> DebuggerErrorOccurred;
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
        /// When set, every Raise method hands its invocation to this delegate instead of invoking
        /// handlers directly on the calling thread, which for session events is the thread the
        /// session reports on.
        /// </summary>
        public Action<Delegate> EventsSyncAction { get; set; }

        /// <summary>
        /// Starting does not count as started. Breakpoint edits made while attaching are therefore
        /// not sent here; SetBreakpointsOnAttach sends them from Breakpoints.Breakpoints.
        /// </summary>
        public bool IsStarted => State == DebuggerState.Running || State == DebuggerState.Stopped;

        public Veldevik.Scripter.TypeScript.IScriptRun ScriptRun
        {
            get => scriptRun;
            set
            {
                if (scriptRun == value) return;
                scriptRun = value;
            }
        }

        /// <summary>
        /// The value is swapped under the lock, but logging and the event happen after it is
        /// released. A handler run on another thread through EventsSyncAction can then read State
        /// without blocking on this lock. Assigning the current value raises nothing.
        /// </summary>
        public DebuggerState State
        {
            get
            {
                lock (stateLock) return state;
            }

            private set
            {
                DebuggerState oldValue, newValue;
                lock (stateLock)
                {
                    if (state == value) return;
                    oldValue = state;
                    newValue = value;
                    state = value;
                }
                Log($"Old state: {oldValue} New state: {newValue}");
                RaiseStateChanged(new DebuggerStateChangedEventArgs { OldState = oldValue, NewState = newValue });
            }
        }

        /// <summary>
        /// The lambda reads ExpressionEvaluationService on every use, so the evaluator keeps
        /// working after Initialize discards the service at the next start.
        /// </summary>
        public Veldevik.Scripter.Debugger.ExpressionEvaluation.IExpressionEvaluator ExpressionEvaluator
        {
            get
            {
                if (expressionEvaluator == null) expressionEvaluator = new ExpressionEvaluation.ExpressionEvaluator(this, () => ExpressionEvaluationService);
                return expressionEvaluator;
            }
        }

        /// <summary>
        /// Reset by ReinitializeScriptIfNeeded before a recompile.
        /// </summary>
        public IScopeResolutionService ScopeResolutionService
        {
            get
            {
                if (scopeResolutionService == null) scopeResolutionService = new ScopeResolutionService(this);
                return scopeResolutionService;
            }
        }

        public DebuggerCapabilities Capabilities => DebuggerCapabilities.ScopedEvaluation;

        public IScriptBreakpoints Breakpoints {
            get
            {
                if (breakpoints == null) breakpoints = new ScriptBreakpoints(this);
                return breakpoints;
            }
        }

        /// <summary>
        /// Bound to the ScriptRun present at first access; Initialize clears it for each run.
        /// </summary>
        private ExpressionEvaluationService ExpressionEvaluationService
        {
            get
            {
                if (expressionEvaluationService == null) expressionEvaluationService = new ExpressionEvaluationService(ScriptRun);
                return expressionEvaluationService;
            }
        }

        public static async Task<ICollection<ChromeSessionInfo>> GetSessions(string chromeUrl)
        {
            using (var webClient = new HttpClient())
            {
                webClient.BaseAddress = new Uri(chromeUrl);
                return JsonConvert.DeserializeObject<ICollection<ChromeSessionInfo>>(await webClient.GetStringAsync("/json"));
            }
        }

        /// <summary>
        /// Blocks the caller until the change is applied. Task.Run moves the awaits inside
        /// EnableBreakpointImplAsync onto the thread pool, so the blocking Wait does not need the
        /// caller's synchronization context to finish them.
        /// </summary>
        public void EnableBreakpointAsync(Breakpoint breakpoint, bool enable)
        {
            lock (enableBreakpointLock)
                Task.Run(() => EnableBreakpointImplAsync(breakpoint, enable).Wait()).Wait();
        }

        /// <summary>
        /// A disabled breakpoint is only remembered. An enabled one is sent only once debugging has
        /// started; before that, the attach step sends it from the breakpoint collection.
        /// </summary>
        public async Task AddBreakpointAsync(Breakpoint breakpoint)
        {
            if (!breakpoint.Enabled)
            {
                disabledBreakpoints.Add(breakpoint);
                return;
            }

            if (IsStarted) await AddBreakpointImplAsync(breakpoint);
        }

        /// <summary>
        /// A breakpoint in disabledBreakpoints was never sent, so forgetting it is all that is
        /// needed.
        /// </summary>
        public async Task RemoveBreakpointAsync(Breakpoint breakpoint)
        {
            if (disabledBreakpoints.Contains(breakpoint))
            {
                disabledBreakpoints.Remove(breakpoint);
                return;
            }

            if (IsStarted) await RemoveBreakpointImplAsync(breakpoint);
        }

        public void ActivateThread(int threadId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Requests a pause, which arrives later through OnPaused. An InvalidOperationException
        /// from the session is swallowed.
        /// </summary>
        public void Break()
        {
            try
            {
                session.Debugger.Pause();
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void ClearTemporaryGeneratedModules()
        {
        }

        /// <summary>
        /// BeforeContinue is raised before the resume command, so its listeners run before
        /// OnResumed.
        /// </summary>
        public void Continue()
        {
            RaiseBeforeContinue();
            session.Debugger.Resume();
        }

        /// <summary>
        /// Returns the frames captured at the last pause without contacting the session.
        /// </summary>
        public Task<StackFramesRetrievalResult> GetStackFramesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var frames = callStack.Select(x => x.Item1).ToArray();

            return Task.FromResult(new StackFramesRetrievalResult
            {
                Frames = frames
            });
        }

        /// <summary>
        /// Evaluates "this" on the current frame and lists its own properties. Built-in globals
        /// from systemPropertyNames and the top frame's function name are dropped, and the rest are
        /// sorted. Example: own properties x, Math and main with top frame main give ["x"].
        /// </summary>
        public async Task<VariablesRetrievalResult> GetVariablesInScopeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var evaluationResult = await session.Debugger.EvaluateOnCallFrame(new EvaluateOnCallFrameCommand
            {
                CallFrameId = currentFrameId,
                Expression = "this"
            });

            if (systemPropertyNames == null)
            {
                // The comma-separated list is split and each entry trimmed.
                systemPropertyNames = new HashSet<string>("EngineInternal, host, drw, wf, lib, EmptyArray, Internal, Interop, Microsoft, System, Windows, Object, Function, Array, Number, parseFloat, parseInt, Infinity, NaN, undefined, Boolean, String, Symbol, Date, Promise, RegExp, Error, EvalError, RangeError, ReferenceError, SyntaxError, TypeError, URIError, JSON, Math, console, ArrayBuffer, Uint8Array, Int8Array, Uint16Array, Int16Array, Uint32Array, Int32Array, Float32Array, Float64Array, Uint8ClampedArray, DataView, Map, Set, WeakMap, WeakSet, Proxy, Reflect, decodeURI, decodeURIComponent, encodeURI, encodeURIComponent, escape, unescape, eval, isFinite, isNaN, SharedArrayBuffer, Atomics, WebAssembly, __proto__".Split(',')
                    .Select(x => x.Trim()));
            }

            var properties = await session.Runtime.GetProperties(new BaristaLabs.ChromeDevTools.Runtime.Runtime.GetPropertiesCommand
            {
                ObjectId = evaluationResult.Result.ObjectId,
                AccessorPropertiesOnly = false,
                OwnProperties = true
            }, cancellationToken);

            // Exclude local function name
            var localFunctionName = callStack.First().Item1.Name;

            var names = properties.Result.Select(x => x.Name).Where(x => x != localFunctionName && !systemPropertyNames.Contains(x)).OrderBy(x => x);
            return new VariablesRetrievalResult
            {
                VariableNames = names.ToArray()
            };
        }

        /// <summary>
        /// Runs the script without the debugger. Failures are reported through
        /// DebuggerErrorOccurred instead of being thrown.
        /// </summary>
        public virtual void RunScript(string[] args = null)
        {
            if (scriptRun != null)
                try
                {
                    scriptRun.Run();
                }
                catch (Exception e)
                {
                    RaiseDebuggerErrorOccurred(new DebuggerErrorOccurredEventArgs { Exception = e});
                }
        }

        /// <summary>
        /// Awaits the run and discards its result; failures are reported through
        /// DebuggerErrorOccurred.
        /// </summary>
        public virtual async void RunScriptAsync(string[] args = null)
        {
            if (scriptRun != null)
                try
                {
                    var result = await scriptRun.RunAsync();
                }
                catch (Exception e)
                {
                    RaiseDebuggerErrorOccurred(new DebuggerErrorOccurredEventArgs { Exception = e });
                }
        }

        /// <summary>
        /// Requires ScriptRun to be set and State to be NotStarted. It compiles if needed, resets
        /// per-run state, attaches, runs the script, and finally tears down through OnStoppedAsync.
        /// The run's end, whether normal, failed or interrupted, is what ends the debugging
        /// session.
        /// </summary>
        public async void StartDebugging(StartDebuggingOptions options)
        {
            if (options == null) options = StartDebuggingOptions.Default;

            if (this.ScriptRun == null) throw new InvalidOperationException("Script property is null.");
            if (State != DebuggerState.NotStarted)
                throw new InvalidOperationException("Debugging is already in progress.");

            this.options = options;

            // Set before compiling and running. Each exit path sets it back to false: compile
            // failure, attach failure and OnStoppedAsync.
            ScriptRun.WaitForDebuggerOnStart = true;

            ReinitializeScriptIfNeeded();

            // On a compile failure the method returns with State still NotStarted and no event
            // raised.
            if (ScriptRun.ScriptHost.CompileFailed)
            {
                ScriptRun.WaitForDebuggerOnStart = false;
                return;
            }

            // Clears the previous run's script ids, breakpoint ids and exception data before the
            // new session reports anything.
            Initialize();

            // OnPaused uses Starting to tell whether DebuggingStarted still has to be raised.
            State = DebuggerState.Starting;

            try
            {
                await Attach(DebugPort);
            }
            catch (Exception e)
            {
                // Attach may have created a session before failing, so it is disposed and cleared
                // to let the next start create a fresh one.
                session?.Dispose();
                session = null;
                ScriptRun.WaitForDebuggerOnStart = false;
                State = DebuggerState.NotStarted;
                RaiseDebuggerErrorOccurred(new DebuggerErrorOccurredEventArgs { Exception = e });
                return;
            }

            // With TypeScriptStartDebuggingOptions.RunSynchronously the run happens on the calling
            // thread and the returned task is already complete. Otherwise the run goes to the
            // thread pool.
            Task RunAction(Action action)
            {
                if (options is TypeScriptStartDebuggingOptions typeScriptOptions && typeScriptOptions.RunSynchronously)
                {
                    action();
                    return Task.FromResult(0);
                }

                return Task.Run(action);
            }

            try
            {
                await RunAction(() => {
                    try
                    {
                        // A method name runs only that function with MethodArgs instead of the
                        // whole script.
                        if (!string.IsNullOrEmpty(options.MethodName)) {
                            ScriptRun.RunFunction(options.MethodName, options.MethodArgs);
                            return;
                        }
                        
                        this.ScriptRun.Run();
                    }
                    catch (Exception e)
                    {
                        // Catch exception from non-primary thread
                        if (
                            e.GetType().FullName !=
                            "Microsoft.ClearScript.ScriptInterruptedException" &&
                            options.BreakOnUnhandledExceptions)
                            OnUnhandledException(e);

                        // Rethrown so the outer catch reports it as a debugger error.
                        throw;
                    }
                });
            }
            catch (Exception e)
            {
                // Every failure except an interruption is reported through DebuggerErrorOccurred.
                if (e.GetType().FullName !=
                    "Microsoft.ClearScript.ScriptInterruptedException")
                    RaiseDebuggerErrorOccurred(new DebuggerErrorOccurredEventArgs { Exception = e });
            }

            // Reached whether the run finished, failed or was interrupted, so teardown always
            // follows the run.
            await OnStoppedAsync();
        }

        public void StartDebugging()
        {
            StartDebugging(StartDebuggingOptions.Default);
        }

        /// <summary>
        /// Each step method raises BeforeStep and then sends the command. The resulting pause
        /// arrives through OnPaused.
        /// </summary>
        public void StepInto()
        {
            RaiseBeforeStep();
            session.Debugger.StepInto(new BaristaLabs.ChromeDevTools.Runtime.Debugger.StepIntoCommand());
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
        /// Throws unless State is Running or Stopped. The session itself is closed later by
        /// OnStoppedAsync, when the interrupted run returns inside StartDebugging.
        /// </summary>
        public async Task StopDebuggingAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            VerifyIfStarted();
            RaiseBeforeStop();
            await StopDebuggingImpl(cancellationToken);
        }

        /// <summary>
        /// Matches the frame by Index and throws if none matches. Later evaluations and variable
        /// listings use the chosen frame's CDP id.
        /// </summary>
        public void SwitchToStackFrame(StackFrame frame)
        {
            currentFrameId = callStack.First(x => x.Item1.Index == frame.Index).Item2.CallFrameId;
            RaiseStackFrameSwitched(new StackFrameSwitchedEventArgs { Frame = frame });
        }

        /// <summary>
        /// Before start, the request is stored and applied on the "Break on debugger connection"
        /// pause. Once started, it is sent at once.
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

        public Task<Veldevik.Common.Result> TrySetNextStatementAsync(int lineNumber, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null while running, before the first pause, or when the selected frame's
        /// location has no mapping. It uses the frame chosen by SwitchToStackFrame, not necessarily
        /// the top one.
        /// </summary>
        public Task<ExecutionPosition> GetExecutionPositionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!isStopped || callStack == null || currentFrameId == null)
                return Task.FromResult((ExecutionPosition)null);

            var location = callStack.FirstOrDefault(x => x.Item2.CallFrameId == currentFrameId)?.Item2.Location;
            if (location == null) return Task.FromResult((ExecutionPosition)null);

            return Task.FromResult(TryGetExecutionPosition(location));
        }

        /// <summary>
        /// An ErrorEvaluationResult fails the cast, so evaluation errors come back as null rather
        /// than as a result.
        /// </summary>
        public async Task<ExpressionEvaluationResult> EvaluateExpressionAsync(ExpressionEvaluationRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = (await EvaluateExpressionAsync(request.Expression, cancellationToken)) as ValueEvaluationResult;
            if (result != null)
                return new ExpressionEvaluationResult
                {
                    Expression = request.Expression,
                    Result = new ExpressionEvaluationResultItem
                    {
                        Expression = request.Expression,
                        Value = result.ValueString
                    }
                };

            return null;
        }

        public Task<ExpressionEvaluationResult> EvaluateCurrentExceptionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<ExpressionEvaluationResult>> EvaluateExpressionsAsync(IEnumerable<ExpressionEvaluationRequest> requests, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        public Task<ThreadsRetrievalResult> GetThreadsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lists the children of an expression's value for expansion. "$exception" uses the
        /// objectId stored in the exception data instead of evaluating. Numeric keys come first in
        /// the order received, then other keys sorted by name. Example: keys 1, 0, b, a give 1, 0,
        /// a, b. Each child's expression is the parent with ".name" appended.
        /// </summary>
        internal async Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken = default(CancellationToken))
        {
            var results = new List<EvaluationResult>();
            try
            {
                string objectId;
                if (expression == "$exception") {

                    objectId = GetExceptionObjectId(currentExceptionData);
                } else {
                    var evaluationResult = await session.Debugger.EvaluateOnCallFrame(
                        new EvaluateOnCallFrameCommand {CallFrameId = currentFrameId, Expression = expression},
                        cancellationToken);
                    objectId = evaluationResult.Result?.ObjectId;
                }

                // A primitive value has no objectId and therefore no children.
                if (objectId == null) return results;

                var getPropertiesResult = await session.Runtime.GetProperties(new BaristaLabs.ChromeDevTools.Runtime.Runtime.GetPropertiesCommand
                {
                    ObjectId = objectId,
                    AccessorPropertiesOnly = false,
                    OwnProperties = true
                });

                // The prototype link and function-valued properties are left out of the listing.
                var properties = getPropertiesResult.Result.Where(x => x.Name != "__proto__" && x.Value?.Type != "function");
                var intKeys = properties.Where(x => int.TryParse(x.Name, out var _));
                var stringKeys = properties.Where(x => !int.TryParse(x.Name, out var _));

                results.AddRange(intKeys.Select<PropertyDescriptor,ValueEvaluationResult>(prop =>
                {
                    var subExpression = expression + "." + prop.Name;
                    var shortName = prop.Name;
                    var metadata = new EvaluatedMemberMetadata(string.Empty, EvaluatedMemberKind.WithParentheses,
                        EvaluatedMemberVisibility.Public, false);

                    // Uses the primitive value, otherwise the remote object's description,
                    // otherwise "null". Any stack trace in the text is cut off.
                    var value = prop.Value.Value?.ToString();
                    if (value == null) value = prop.Value.Description ?? "null";

                    return new ValueEvaluationResult(subExpression, shortName, metadata, RemoveStackTrace(value), prop.Value.ObjectId != null);
                }));

                results.AddRange(stringKeys.OrderBy(x => x.Name).Select(prop =>
                {
                    var subExpression = expression + "." + prop.Name;
                    var shortName = prop.Name;
                    var metadata = new EvaluatedMemberMetadata(string.Empty, EvaluatedMemberKind.WithParentheses,
                        EvaluatedMemberVisibility.Public, false);

                    var value = prop.Value.Value?.ToString();
                    if (value == null) value = prop.Value.Description ?? "null";

                    return new ValueEvaluationResult(subExpression, shortName, metadata, RemoveStackTrace(value), prop.Value.ObjectId != null);
                }));
            }
            catch (Exception e)
            {
                results.Add(new ErrorEvaluationResult(expression, null, e.Message));
            }

            return results;
        }

        /// <summary>
        /// Evaluates one expression on the current frame. A CDP exception result and any thrown
        /// exception both become an ErrorEvaluationResult with the message as its value.
        /// </summary>
        internal async Task<EvaluationResult> EvaluateExpressionAsync(string expression,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                string value;
                
                // special field !
                if (expression == "$exception")
                {
                    // Returns the stored exception data text without calling the session. It is
                    // marked expandable only when that data holds an objectId.
                    value = currentExceptionData?.ToString() ?? "null";
                    return new ValueEvaluationResult(expression, expression,
                        new EvaluatedMemberMetadata(string.Empty, EvaluatedMemberKind.WithParentheses,
                            EvaluatedMemberVisibility.Public, false), value, session != null && GetExceptionObjectId(currentExceptionData) != null);
                }

                var evaluationResult = await session.Debugger.EvaluateOnCallFrame(
                    new global::BaristaLabs.ChromeDevTools.Runtime.Debugger.EvaluateOnCallFrameCommand { CallFrameId = currentFrameId, Expression = expression },
                    cancellationToken);

                // Example: a thrown error described as "Error: boom\n    at f (a.js:1:1)" becomes
                // "Error: boom". The value is "null" when there is neither a value nor a
                // description.
                value = evaluationResult.Result?.Value?.ToString() ??
                               RemoveStackTrace(evaluationResult.Result?.Description) ?? "null";

                if (evaluationResult.ExceptionDetails != null)
                    return new ErrorEvaluationResult(expression, expression, value);

                return new ValueEvaluationResult(expression, expression,
                    new EvaluatedMemberMetadata(string.Empty, EvaluatedMemberKind.WithParentheses,
                        EvaluatedMemberVisibility.Public, false), value, evaluationResult.Result.ObjectId != null);
            }
            catch (Exception e)
            {
                return new ErrorEvaluationResult(expression, expression, e.Message);
            }
        }

        /// <summary>
        /// Every Raise method goes through SyncRaiseEvent and is virtual, so a subclass can
        /// override how an event is raised.
        /// </summary>
        protected virtual void RaiseBeforeContinue()
        {
            SyncRaiseEvent(() => BeforeContinue?.Invoke(this, EventArgs.Empty));
        }

        protected virtual void RaiseBeforeStep()
        {
            SyncRaiseEvent(() => BeforeStep?.Invoke(this, EventArgs.Empty));
        }

        protected virtual void RaiseBeforeStop()
        {
            SyncRaiseEvent(() => BeforeStop?.Invoke(this, EventArgs.Empty));
        }

        protected virtual void RaiseStateChanged(DebuggerStateChangedEventArgs e)
        {
            SyncRaiseEvent(() => StateChanged?.Invoke(this, e));
        }

        protected virtual void RaiseActiveThreadChanged(ActiveThreadChangedEventArgs e)
        {
            SyncRaiseEvent(() => ActiveThreadChanged?.Invoke(this, e));
        }

        protected virtual void RaiseDebuggerErrorOccurred(DebuggerErrorOccurredEventArgs e)
        {
            SyncRaiseEvent(() => DebuggerErrorOccurred?.Invoke(this, e));
        }

        protected virtual void RaiseDebuggingStarted(DebuggingStartedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStarted?.Invoke(this, e));
        }

        protected virtual void RaiseDebuggingStopped(DebuggingStoppedEventArgs e)
        {
            SyncRaiseEvent(() => DebuggingStopped?.Invoke(this, e));
        }

        protected virtual void RaiseExecutionResumed(ExecutionResumedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionResumed?.Invoke(this, e));
        }

        protected virtual void RaiseExecutionStopped(ExecutionStoppedEventArgs e)
        {
            SyncRaiseEvent(() => ExecutionStopped?.Invoke(this, e));
        }

        protected virtual void RaiseLogMessageReceived(LogMessageReceivedEventArgs e)
        {
            SyncRaiseEvent(() => LogMessageReceived?.Invoke(this, e));
        }

        protected virtual void RaiseStackFrameSwitched(StackFrameSwitchedEventArgs e)
        {
            SyncRaiseEvent(() => StackFrameSwitched?.Invoke(this, e));
        }

        /// <summary>
        /// Cuts the text at the first "\n    at" and trims trailing whitespace; null passes through
        /// unchanged. Example: "TypeError: x\n    at g (m.js:3:5)" becomes "TypeError: x".
        /// </summary>
        private static string RemoveStackTrace(string value)
        {
            if (value == null) return value;
            var index = value.IndexOf("\n    at");
            if (index != -1) return value.Substring(0, index).TrimEnd();
            return value.TrimEnd();
        }

        /// <summary>
        /// Builds a breakpoint for the target file and line and sends it. The breakpoint and its
        /// CDP id are kept so OnPaused can remove it once it is hit.
        /// </summary>
        private async Task SetRunToPositionBreakpointImpl(RunToPositionBreakpoint breakpoint)
        {
            var bp = new Breakpoint(this.Breakpoints, breakpoint.FilePath, breakpoint.LineNumber);
            var id = await AddBreakpointImplAsync(bp);
            runToPositionBreakpoint = Tuple.Create(bp, id);
        }

        /// <summary>
        /// Enabling removes the breakpoint from disabledBreakpoints and sends it if started.
        /// Disabling records it and removes it from the session if started.
        /// </summary>
        private async Task EnableBreakpointImplAsync(Breakpoint breakpoint, bool enable)
        {
            if (enable)
            {
                disabledBreakpoints.Remove(breakpoint);
                if (IsStarted) await AddBreakpointImplAsync(breakpoint);
                return;
            }
            else
            {
                disabledBreakpoints.Add(breakpoint);
                if (IsStarted) await RemoveBreakpointImplAsync(breakpoint);
            }
        }

        private async Task<string> AddBreakpointImplAsync(Breakpoint breakpoint)
        {
            var mappingEntry = GetMappedGeneratedCodeFromSource(breakpoint.FilePath,
                breakpoint.LineNumber, out string generatedFileName);

            var name = System.IO.Path.GetFileName(generatedFileName);

            var cdpBreakpoint = await session.Debugger.SetBreakpointByUrl(new SetBreakpointByUrlCommand
            {
                Url = name,
                LineNumber = mappingEntry.GeneratedSourcePosition.ZeroBasedLineNumber,
                ColumnNumber = 0
            });

            setBreakpointIds[breakpoint] = cdpBreakpoint.BreakpointId;
            return cdpBreakpoint.BreakpointId;
        }

        /// <summary>
        /// The breakpoint must have an id in setBreakpointIds, meaning AddBreakpointImplAsync sent
        /// it during this run.
        /// </summary>
        private async Task RemoveBreakpointImplAsync(Breakpoint breakpoint)
        {
            await session.Debugger.RemoveBreakpoint(new RemoveBreakpointCommand { BreakpointId = setBreakpointIds[breakpoint] });
            setBreakpointIds.Remove(breakpoint);
        }

        /// <summary>
        /// Throws if already attached. A session is created only when none exists, using the first
        /// target listed. Events are subscribed before Debugger.enable so the scriptParsed events
        /// it produces are captured. Pausing on all exceptions lets OnPaused see every throw and
        /// decide from the options. isAttached is set before breakpoints are sent.
        /// </summary>
        private async Task Attach(int port)
        {
            if (isAttached) throw new Exception();

            if (session == null)
            {
                var chromeSessions = await GetSessions($"http://localhost:{port}/");
                session = new ChromeSession(chromeSessions.First().WebSocketDebuggerUrl);

                var debugger = session.Debugger;
                debugger.SubscribeToPausedEvent(OnPaused);
                debugger.SubscribeToResumedEvent(OnResumed);
                debugger.SubscribeToScriptParsedEvent(OnScriptParsed);
            }

            await session.Debugger.Enable();

            await session.Debugger.SetPauseOnExceptions(new BaristaLabs.ChromeDevTools.Runtime.Debugger.SetPauseOnExceptionsCommand { State = "all" });

            isAttached = true;

            await SetBreakpointsOnAttach();
        }

        /// <summary>
        /// Interrupts the script host, and the cast requires it to be a ClearScriptScriptHost. If
        /// paused, all breakpoints are deactivated and execution resumed so the interrupted script
        /// can unwind without stopping again.
        /// </summary>
        private async Task StopDebuggingImpl(CancellationToken cancellationToken = default(CancellationToken))
        {
            ((ClearScriptScriptHost)ScriptRun.ScriptHost).Interrupt();
            if (isStopped)
            {
                await session.Debugger.SetBreakpointsActive(new SetBreakpointsActiveCommand { Active = false }, cancellationToken);
                await session.Debugger.Resume(cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Disables the debugger domain and disposes the session, nulling it so the next Attach
        /// builds a new one. It resets state, and DebuggingStopped is raised last, after the script
        /// run is released from waiting.
        /// </summary>
        private async Task OnStoppedAsync()
        {
            await session.Debugger.Disable();
            session.Dispose();
            session = null;
            runToPositionBreakpoint = null;

            State = DebuggerState.NotStarted;
            ScriptRun.WaitForDebuggerOnStart = false;

            RaiseDebuggingStopped(new DebuggingStoppedEventArgs());
        }

        private void VerifyIfStarted()
        {
            if (!IsStarted)
                throw new InvalidOperationException(
                    "Debugging is not started at the moment.");
        }

        /// <summary>
        /// Recompiles only an uncompiled script, resetting scope resolution first. Returns true
        /// only when a compile took place and succeeded.
        /// </summary>
        private bool ReinitializeScriptIfNeeded()
        {
            if (!ScriptRun.Compiled)
            {
                if (scopeResolutionService != null) scopeResolutionService.Reset();

                if (ScriptRun.Compile()) return true;
            }

            return false;
        }

        /// <summary>
        /// Throws if the script id was never reported by scriptParsed.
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
        /// A script id reported twice throws inside the event handler.
        /// </summary>
        private void OnScriptParsed(ScriptParsedEvent e)
        {
            if (scriptInfos.Any(x => x.ScriptId == e.ScriptId)) throw new Exception();
            scriptInfos.Add(new ScriptInfo(e.ScriptId, e.Url));
        }

        /// <summary>
        /// Clearing the frame id means evaluations made while running have no frame to use.
        /// </summary>
        private void OnResumed(ResumedEvent e)
        {
            currentFrameId = null;
            isStopped = false;
            State = DebuggerState.Running;
            RaiseExecutionResumed(new ExecutionResumedEventArgs());
        }

        /// <summary>
        /// Disabled breakpoints are recorded first so the loop skips them.
        /// </summary>
        private async Task SetBreakpointsOnAttach()
        {
            await InitializeDisabledBreakpoints();

            foreach (var breakpoint in Breakpoints.Breakpoints)
                if (!disabledBreakpoints.Contains(breakpoint)) await AddBreakpointImplAsync(breakpoint);
        }

        /// <summary>
        /// Runs during Attach while State is still Starting, so IsStarted is false and
        /// EnableBreakpointImplAsync only records each breakpoint without calling the session.
        /// </summary>
        private async Task InitializeDisabledBreakpoints()
        {
            foreach (var breakpoint in Breakpoints.Breakpoints.Where(x => !x.Enabled))
                if (!disabledBreakpoints.Contains(breakpoint)) await EnableBreakpointImplAsync(breakpoint, false);
        }

        /// <summary>
        /// Dispatches on the pause reason. Exception pauses are recorded and may be skipped, the
        /// connection pause starts the run, and any other reason becomes a reported stop.
        /// </summary>
        private async void OnPaused(PausedEvent e)
        {
            switch (e.Reason)
            {
                case "exception":
                    OnThrownException(e);

                    // Exceptions are recorded even when not breaking on them, so
                    // OnUnhandledException can still report a position.
                    if (!options.BreakOnExceptions)
                    {
                        // Resume immediately
                        await session.Debugger.Resume();
                        State = DebuggerState.Running;
                    }

                    break;
                // The pause with this reason applies any stored run-to-position request, then
                // resumes and announces that debugging has started.
                case "Break on debugger connection":
                    if (runToPositionStartupBreakpoint != null)
                    {
                        await SetRunToPositionBreakpointImpl(runToPositionStartupBreakpoint);
                        runToPositionStartupBreakpoint = null;
                    }

                    await session.Debugger.Resume();
                    State = DebuggerState.Running;

                    RaiseDebuggingStarted(new DebuggingStartedEventArgs());
                    break;
                default:
                    // If the first pause comes while still Starting, DebuggingStarted is raised
                    // before the stop is reported.
                    var notYetStarted = State == DebuggerState.Starting;
                    State = DebuggerState.Stopped;

                    if (notYetStarted) RaiseDebuggingStarted(new DebuggingStartedEventArgs());

                    var frame = e.CallFrames.First();
                    currentFrameId = frame.CallFrameId;

                    callStack = MakeStackFrames(e.CallFrames);
                    var location = frame.Location;

                    isStopped = true;

                    // The run-to-position breakpoint is removed the first time its id is hit.
                    if (runToPositionBreakpoint != null &&
                        e.HitBreakpoints.Any(x => x == runToPositionBreakpoint.Item2))
                    {
                        await RemoveBreakpointImplAsync(runToPositionBreakpoint.Item1);
                        runToPositionBreakpoint = null;
                    }

                    // A location with no mapping or no source file is never shown. The debugger
                    // steps in again until execution reaches a mapped line, and only that pause is
                    // reported.
                    var position = TryGetExecutionPosition(location);
                    if (position == null || position.File == null)
                    {
                        session.Debugger.StepInto(new BaristaLabs.ChromeDevTools.Runtime.Debugger.StepIntoCommand());
                        return;
                    }

                    // Steps and Break pauses are reported as BreakpointHit too.
                    RaiseExecutionStopped(new ExecutionStoppedEventArgs
                    {
                        Position = position,
                        StopReason = ExecutionStopReason.BreakpointHit
                    });
                    break;
            }
        }

        /// <summary>
        /// Called on the script thread when the run throws. The position comes from the last
        /// exception pause and is null if there was none in this run.
        /// </summary>
        private void OnUnhandledException(Exception e)
        {
            var exceptionDescription = new ExceptionDescription
            {
                ExceptionEvaluationExpression = "unhandled exception",
                Message = e.Message
            };

            var position = lastThrownExecutionPosition;
            State = DebuggerState.Stopped;
            RaiseExecutionStopped(new ExecutionStoppedEventArgs
            {
                StopReason = ExecutionStopReason.UnhandledExceptionOccurred,
                Position = position,
                Exception = exceptionDescription
            });
        }

        /// <summary>
        /// Parses the data text as JSON and reads its "description"; any failure gives null.
        /// </summary>
        private string GetExceptionMessage(object data)
        {
            if (data == null) return null;
            try
            {
                dynamic jObject = JsonConvert.DeserializeObject(data.ToString());
                return jObject.description;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses the data text as JSON and reads its "objectId", which EvaluateChildrenAsync uses
        /// to expand "$exception"; any failure gives null.
        /// </summary>
        private string GetExceptionObjectId(object data)
        {
            if (data == null) return null;
            try
            {
                dynamic jObject = JsonConvert.DeserializeObject(data.ToString());
                return jObject.objectId;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Frames, frame id, position and data are captured on every exception pause. Stopping and
        /// reporting happen only when BreakOnExceptions is set, and the evaluation expression is
        /// the pause reason.
        /// </summary>
        private void OnThrownException(PausedEvent e)
        {
            var frame = e.CallFrames.First();
            currentFrameId = frame.CallFrameId;
            callStack = MakeStackFrames(e.CallFrames);

            var location = frame.Location;
            var position = TryGetExecutionPosition(location);
            lastThrownExecutionPosition = position;

            currentExceptionData = e.Data;

            if (!options.BreakOnExceptions) return;

            isStopped = true;
            State = DebuggerState.Stopped;

            var exceptionDescription = new ExceptionDescription
            {
                ExceptionEvaluationExpression = e.Reason,
                Message = GetExceptionMessage(currentExceptionData)
            };

            RaiseExecutionStopped(new ExecutionStoppedEventArgs
            {
                StopReason = ExecutionStopReason.ExceptionThrown,
                Position = position,
                Exception = exceptionDescription
            });
        }

        private ExecutionPosition TryGetExecutionPosition(Location location)
        {
            var mappingEntry = GetMappedSourceFromGenerated(location.ScriptId,
                new SourcePosition((int)location.LineNumber, (int)location.ColumnNumber));

            if (mappingEntry == null) return null;
            var line = mappingEntry.OriginalSourcePosition.ZeroBasedLineNumber + 1;

            return new ExecutionPosition
            {
                Line = line,
                StartLine = line,
                EndLine = line,
                StartColumn = 0,
                EndColumn = 1000,
                File = mappingEntry.OriginalFileName
            };
        }

        /// <summary>
        /// Only a FileRunnableScript has per-file source maps. Files are matched by file name
        /// alone, ignoring case, and the first match wins.
        /// </summary>
        private SourceMap TryFindSourceMapForFile(string fileName, RunnableScript script, Func<CompiledFile, string> fileNameSelector)
        {
            if (!(script is FileRunnableScript fileScript)) return null;

            var nameOnly = System.IO.Path.GetFileName(fileName);

            foreach (var file in fileScript.Files)
                if (System.IO.Path.GetFileName(fileNameSelector(file)).Equals(nameOnly, StringComparison.OrdinalIgnoreCase))
                    return file.SourceMap;

            return null;
        }

        /// <summary>
        /// The script's URL picks the source map by output file name. Without a map, the position
        /// is kept as is and the source file is found by name. A null result means the map has no
        /// entry for the position.
        /// </summary>
        private MappingEntry GetMappedSourceFromGenerated(string scriptId, SourcePosition position)
        {
            var url = GetScriptInfoByScriptId(scriptId).Url;

            var sourceMap = TryFindSourceMapForFile(url, ScriptRun.ScriptHost.RunnableScript, x => x.OutputFilePath);
            if (sourceMap == null)
            {
                return new MappingEntry(position, position, null, GetSourceFilePathByName(url));
            }

            var result = sourceMap.GetMappingEntryForGeneratedSourcePosition(position);
            if (result == null) return null;

            return result.WithOriginalFileName(GetSourceFilePathByName(result.OriginalFileName));
        }

        /// <summary>
        /// Same lookup as the line-based overload, keyed by a full original position.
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

        private MappingEntry GetMappedGeneratedCodeFromSource(string sourceFileName, int line, out string generatedFileName)
        {
            var sourceMap = TryFindSourceMapForFile(sourceFileName, ScriptRun.ScriptHost.RunnableScript, x => x.InputFilePath);
            if (sourceMap == null)
            {
                generatedFileName = sourceFileName;

                return new MappingEntry(new SourcePosition(line - 1, 0), new SourcePosition(line - 1, 0), null, sourceFileName);
            }

            generatedFileName = sourceMap.GeneratedFileName;

            return sourceMap.GetMappingEntryForOriginalSourcePosition(sourceFileName, line);
        }

        /// <summary>
        /// Returns the first script source file whose name matches, ignoring directory and case, or
        /// null.
        /// </summary>
        private string GetSourceFilePathByName(string generatedFileName)
        {
            return ScriptRun.ScriptSource.Files.FirstOrDefault(x =>
                System.IO.Path.GetFileName(x).Equals(System.IO.Path.GetFileName(generatedFileName), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unmappable frames get the name "[N/A]" and do not advance the index. Mapped frames are
        /// numbered from 0 in call order, and only the first mapped frame is marked top. Example:
        /// unmapped, a, b gives [N/A], a (Index 0, top), b (Index 1).
        /// </summary>
        private Tuple<StackFrame, CdtCallFrame>[] MakeStackFrames(CdtCallFrame[] input)
        {
            var stackFrames = new List<Tuple<StackFrame, CdtCallFrame>>();

            var index = 0;

            foreach (var frame in input)
            {
                var scriptLocation = frame.Location;

                var mappingEntry = GetMappedSourceFromGenerated(scriptLocation.ScriptId,
                    new SourcePosition((int)scriptLocation.LineNumber, (int)scriptLocation.ColumnNumber));

                if (mappingEntry == null)
                {
                    stackFrames.Add(Tuple.Create(new StackFrame { Name = "[N/A]" }, frame));
                    continue;
                }

                var line = mappingEntry.OriginalSourcePosition.ZeroBasedLineNumber + 1;

                var stackFrame = new StackFrame
                {
                    File = mappingEntry.OriginalFileName,
                    Index = index++,
                    IsManaged = true,
                    IsMyCode = true,
                    IsTop = index == 1,
                    Line = line,
                    Name = frame.FunctionName
                };

                stackFrames.Add(Tuple.Create(stackFrame, frame));
            }

            return stackFrames.ToArray();
        }

        private void Log(string message)
        {
        }

        /// <summary>
        /// Runs the action through EventsSyncAction when set, otherwise directly on the current
        /// thread.
        /// </summary>
        private void SyncRaiseEvent(Action action)
        {
            if (EventsSyncAction != null) EventsSyncAction(action);
            else action();
        }

        /// <summary>
        /// Resets only per-run state. The breakpoint collection and disabledBreakpoints carry over
        /// between runs.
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
