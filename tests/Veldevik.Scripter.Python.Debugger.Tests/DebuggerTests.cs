using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.Tests;
using Veldevik.Scripter.Debugger.Python;
using Veldevik.Scripter.Python.Tests;
using Xunit;

namespace Veldevik.Scripter.Python.Debugger.Tests
{
    /// <summary>
    /// pythonnet's runtime is one per process: these tests run one after another.
    /// </summary>
    public class DebuggerTests
    {
        static DebuggerTests()
        {
            // Looked up once: off Windows each read of the default asks the python executable.
            Veldevik.Common.Python.CodeEnvironment.PythonLibPath = Veldevik.Common.Python.CodeEnvironment.PythonLibPath;
        }

        private static DebugSession NewSession(string code) => new DebugSession(code, "pydbg_", file =>
        {
            var run = new PythonRun();
            run.ScriptSource.FromScriptFile(file);
            return new ScriptDebugger { ScriptRun = run };
        });

        [Fact]
        public async Task BreakpointLocalsWatchStepAndContinue()
        {
            var session = NewSession(DebugSession.Script);
            var debugger = session.Debugger;
            debugger.Breakpoints.AddBreakpoint(session.File, 11);

            var stop = session.Start(new PythonStartDebuggingOptions { BreakOnStart = true });
            Assert.Equal((ExecutionStopReason.Breakpoint, 1), (stop.StopReason, stop.Position.Line));

            // A breakpoint added while paused is hit.
            debugger.Breakpoints.AddBreakpoint(session.File, 7);
            debugger.Continue();
            stop = session.Next();
            Assert.Equal((ExecutionStopReason.Breakpoint, 11), (stop.StopReason, stop.Position.Line));
            Assert.Equal(DebuggerState.Break, debugger.State);
            Assert.Contains("p", (await debugger.GetVariablesInScopeAsync()).VariableNames);

            var point = await debugger.ExpressionEvaluator.EvaluateExpressionAsync("p");
            Assert.True(((ValueEvaluationResult)point).HasChildren);
            var children = await debugger.ExpressionEvaluator.EvaluateChildrenAsync("p");
            Assert.Equal(new[] { "x = 1", "y = 2" }, children.OfType<ValueEvaluationResult>().Select(x => x.Name + " = " + x.ValueString));
            var error = await debugger.ExpressionEvaluator.EvaluateExpressionAsync("nothing + 1");
            Assert.Contains("nothing", ((ErrorEvaluationResult)error).ErrorMessage);

            debugger.Continue();
            stop = session.Next();
            Assert.Equal(7, stop.Position.Line);
            var frames = (await debugger.GetStackFramesAsync()).Frames;
            Assert.Equal(new[] { "add", "<module>" }, frames.Select(x => x.Name));
            Assert.Equal("3", ((ValueEvaluationResult)await debugger.ExpressionEvaluator.EvaluateExpressionAsync("a + b")).ValueString);

            debugger.StepOver();
            Assert.Equal((ExecutionStopReason.StepComplete, 8), (session.Next().StopReason, 8));
            debugger.StepOut();
            // Line 11 has run to its end in add's caller, so the step ends on the next line.
            Assert.Equal(12, session.Next().Position.Line);
            debugger.Continue();
            session.End();
            Assert.Equal("3\r", session.Output.FirstOrDefault(x => x.Trim().Length > 0));
            lock (session.States)
                Assert.Equal(new[] { DebuggerState.Startup, DebuggerState.Running, DebuggerState.Break, DebuggerState.Running }, session.States.Take(4));
        }

        [Fact]
        public async Task StepIntoAndBreakOnRaisedExceptionThenStop()
        {
            var session = NewSession(DebugSession.Script + "raise ValueError('bad value')\n");
            var debugger = session.Debugger;
            debugger.Breakpoints.AddBreakpoint(session.File, 11);

            var stop = session.Start(new PythonStartDebuggingOptions { BreakOnExceptions = true });
            Assert.Equal(11, stop.Position.Line);
            debugger.StepInto();
            stop = session.Next();
            Assert.Equal((ExecutionStopReason.StepComplete, 7), (stop.StopReason, stop.Position.Line));

            debugger.Continue();
            stop = session.Next();
            Assert.Equal(ExecutionStopReason.ExceptionThrown, stop.StopReason);
            Assert.Equal(("ValueError", "bad value", 13), (stop.Exception.ExceptionType, stop.Exception.Message, stop.Position.Line));

            var exception = await debugger.ExpressionEvaluator.EvaluateExpressionAsync(stop.Exception.ExceptionEvaluationExpression);
            Assert.Equal("ValueError('bad value')", ((ValueEvaluationResult)exception).ValueString);

            var stopping = debugger.StopDebuggingAsync();
            Assert.Same(stopping, await Task.WhenAny(stopping, Task.Delay(20000)));
            session.End();
        }
    }
}
