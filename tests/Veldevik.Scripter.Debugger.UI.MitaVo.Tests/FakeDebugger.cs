// A debugger the tests drive by hand: state, breakpoints, script errors, log lines and evaluation
// results are set by the test, and the calls the panels make are recorded. The interfaces are
// served by Forward, which calls the fake's member of the same name and signature (members the
// fake lacks return their default), so new interface members don't break the fixture.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.MitaVo.Tests
{
    public class Forward : DispatchProxy
    {
        private object target;

        public static T Create<T>(object target)
        {
            var proxy = DispatchProxy.Create<T, Forward>();
            ((Forward)(object)proxy).target = target;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var own = target.GetType().GetMethod(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray());
            if (own != null)
            {
                try
                {
                    return own.Invoke(target, args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException!;
                }
            }

            var type = method.ReturnType;
            if (type == typeof(void))
                return null;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GenericTypeArguments[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }

            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    internal sealed class FakeBreakpoints : ScriptBreakpointsBase
    {
        public FakeBreakpoints(IScriptDebuggerBase debugger) : base(debugger) { }
    }

    public sealed class FakeScriptRun
    {
        public event EventHandler ScriptCompiled;
        public event EventHandler<ScriptErrorEventArgs> ScriptError;
        public bool Compiled { get; set; }
        public bool Compile() => Compiled = true;
        public void RaiseErrors(params ScriptCompilationDiagnostic[] errors) => ScriptError?.Invoke(this, new ScriptErrorEventArgs(errors));
        public void RaiseCompiled() => ScriptCompiled?.Invoke(this, EventArgs.Empty);
    }

    public sealed class FakeEvaluator
    {
        public readonly Dictionary<string, string> Values = new();
        public readonly Dictionary<string, string[]> Children = new();

        public EvaluationResult Get(string expr, string name) => Values.TryGetValue(expr, out var v)
            ? new ValueEvaluationResult(expr, name, new EvaluatedMemberMetadata("int"), v, Children.ContainsKey(expr))
            : new ErrorEvaluationResult(expr, name, "unknown name");

        public Task<EvaluationResult> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken)
            => Task.FromResult(Get(expression, expression));

        public Task<IEnumerable<EvaluationResult>> EvaluateChildrenAsync(string expression, CancellationToken cancellationToken)
            => Task.FromResult(Children[expression].Select(c => Get(expression + "." + c, c)));

        public Task<EvaluationResult> SetExpressionValueAsync(string left, string right, CancellationToken cancellationToken)
        {
            Values[left] = right;
            return EvaluateExpressionAsync(left, cancellationToken);
        }
    }

    public sealed class FakeDebugger
    {
        private DebuggerState state;

        public FakeDebugger()
        {
            Api = Forward.Create<IScriptDebuggerBase>(this);
            Breakpoints = new FakeBreakpoints(Api);
            ScriptRun = Forward.Create<IScriptRunBase>(Run);
            ExpressionEvaluator = Forward.Create<IExpressionEvaluator>(Evaluator);
        }

        public event EventHandler<DebuggingStoppedEventArgs> DebuggingStopped;
        public event EventHandler<ExecutionResumedEventArgs> ExecutionResumed;
        public event EventHandler<LogMessageReceivedEventArgs> LogMessageReceived;
        public event EventHandler<DebuggerStateChangedEventArgs> StateChanged;
        public event EventHandler<ExecutionStoppedEventArgs> ExecutionStopped;
        public event EventHandler<StackFrameSwitchedEventArgs> StackFrameSwitched;

        /// <summary>What the panels are given.</summary>
        public IScriptDebuggerBase Api { get; }
        public readonly List<string> Calls = new();
        public readonly FakeScriptRun Run = new();
        public readonly FakeEvaluator Evaluator = new();
        public IScriptRunBase ScriptRun { get; }
        public IExpressionEvaluator ExpressionEvaluator { get; }
        public IScriptBreakpoints Breakpoints { get; }
        public bool IsStarted => State is DebuggerState.Running or DebuggerState.Break;
        public DebuggerCapabilities Capabilities { get; set; } = DebuggerCapabilities.SetValue | DebuggerCapabilities.Threads;

        public DebuggerState State
        {
            get => state;
            set
            {
                var old = state;
                state = value;
                StateChanged?.Invoke(this, new DebuggerStateChangedEventArgs { OldState = old, NewState = value });
                if (value == DebuggerState.Running && old == DebuggerState.Break)
                    ExecutionResumed?.Invoke(this, new ExecutionResumedEventArgs());
                if (value == DebuggerState.None && old != DebuggerState.None)
                    DebuggingStopped?.Invoke(this, new DebuggingStoppedEventArgs());
            }
        }

        public void Log(string message) => LogMessageReceived?.Invoke(this, new LogMessageReceivedEventArgs { Message = message });

        public void Stop(string file, int line)
        {
            State = DebuggerState.Break;
            ExecutionStopped?.Invoke(this, new ExecutionStoppedEventArgs
            {
                StopReason = ExecutionStopReason.Breakpoint,
                Position = new ExecutionPosition { File = file, Line = line, StartLine = line, EndLine = line },
            });
        }

        public void Switch(StackFrame frame) => StackFrameSwitched?.Invoke(this, new StackFrameSwitchedEventArgs { Frame = frame });

        public Task StopDebuggingAsync(CancellationToken cancellationToken) { Calls.Add("Stop"); return Task.CompletedTask; }
        public void ActivateThread(int threadId) => Calls.Add("ActivateThread " + threadId);
        public void SwitchToStackFrame(StackFrame frame) => Calls.Add("SwitchToStackFrame " + frame.Name);
    }
}
