using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.Tests;
using Veldevik.Scripter.Debugger.IronPython;
using Veldevik.Scripter.Python.Tests;
using Xunit;

namespace Veldevik.Scripter.IronPython.Debugger.Tests
{
    public class DebuggerTests
    {
        private static DebugSession NewSession(string code) => new DebugSession(code, "ipydbg_", file =>
        {
            var run = new IronPythonRun();
            run.ScriptSource.FromScriptFile(file);
            return new ScriptDebugger { ScriptRun = run };
        });

        [Fact]
        public async Task BreakpointLocalsWatchStepAndContinue()
        {
            var session = NewSession(DebugSession.Script);
            var debugger = session.Debugger;
            debugger.Breakpoints.AddBreakpoint(session.File, 11);

            // IronPython reports no line event for the class statement: the first line is 6.
            var stop = session.Start(new StartDebuggingOptions { BreakOnStart = true });
            Assert.Equal((ExecutionStopReason.Breakpoint, 6), (stop.StopReason, stop.Position.Line));

            // A breakpoint added while paused is hit; one disabled while paused is not.
            debugger.Breakpoints.AddBreakpoint(session.File, 7);
            debugger.Breakpoints.AddBreakpoint(session.File, 12);
            debugger.Breakpoints.Breakpoints.Last().Enabled = false;
            debugger.Continue();
            stop = session.Next();
            Assert.Equal((ExecutionStopReason.Breakpoint, 11), (stop.StopReason, stop.Position.Line));
            Assert.Equal(DebuggerState.Break, debugger.State);
            Assert.Contains("p", (await debugger.GetVariablesInScopeAsync()).VariableNames);

            var point = await debugger.ExpressionEvaluator.EvaluateExpressionAsync("p");
            Assert.True(((ValueEvaluationResult)point).HasChildren);
            var children = await debugger.ExpressionEvaluator.EvaluateChildrenAsync("p");
            Assert.Equal(new[] { "p.x = 1", "p.y = 2" }, children.OfType<ValueEvaluationResult>().Select(x => x.Expression + " = " + x.ValueString));
            var error = await debugger.ExpressionEvaluator.EvaluateExpressionAsync("nothing + 1");
            Assert.IsType<ErrorEvaluationResult>(error);

            debugger.Continue();
            stop = session.Next();
            Assert.Equal(7, stop.Position.Line);
            var frames = (await debugger.GetStackFramesAsync()).Frames;
            Assert.Equal(new[] { "add", "<module>" }, frames.Select(x => x.Name));
            Assert.Equal("3", ((ValueEvaluationResult)await debugger.ExpressionEvaluator.EvaluateExpressionAsync("a + b")).ValueString);

            debugger.StepOver();
            Assert.Equal((ExecutionStopReason.StepComplete, 8), (session.Next().StopReason, 8));
            debugger.StepOut();
            stop = session.Next();
            Assert.Equal((ExecutionStopReason.StepComplete, 12), (stop.StopReason, stop.Position.Line));
            debugger.Continue();
            session.End();
            lock (session.States)
                Assert.Equal(new[] { DebuggerState.Startup, DebuggerState.Running, DebuggerState.Break, DebuggerState.Running }, session.States.Take(4));

            // Start without debugging: no stops, the output comes as log messages.
            var output = new List<string>();
            debugger.LogMessageReceived += (s, e) => output.Add(e.Message);
            debugger.RunScript();
            Assert.Equal("3", output.FirstOrDefault(x => x.Trim().Length > 0)?.Trim());
            Assert.Empty(session.Stops);
        }

        [Fact]
        public async Task WatchShowsLocalOverGlobalOfTheSameName()
        {
            var session = NewSession("n = 1\ndef f():\n    n = 2\n    return n\nf()\n");
            var debugger = session.Debugger;
            debugger.Breakpoints.AddBreakpoint(session.File, 4);

            var stop = session.Start(new StartDebuggingOptions());
            Assert.Equal(4, stop.Position.Line);
            Assert.Equal("2", ((ValueEvaluationResult)await debugger.ExpressionEvaluator.EvaluateExpressionAsync("n")).ValueString);

            debugger.Continue();
            session.End();
        }

        [Fact]
        public async Task StepIntoAndBreakOnRaisedExceptionThenStop()
        {
            var session = NewSession(DebugSession.Script + "raise ValueError('bad value')\n");
            var debugger = session.Debugger;
            debugger.Breakpoints.AddBreakpoint(session.File, 11);

            var stop = session.Start(new StartDebuggingOptions { BreakOnExceptions = true });
            Assert.Equal(11, stop.Position.Line);
            debugger.StepInto();
            stop = session.Next();
            Assert.Equal((ExecutionStopReason.StepComplete, 7), (stop.StopReason, stop.Position.Line));

            debugger.Continue();
            stop = session.Next();
            Assert.Equal(ExecutionStopReason.ExceptionThrown, stop.StopReason);
            Assert.Equal(("ValueError", "bad value", 13), (stop.Exception.ExceptionType, stop.Exception.Message, stop.Position.Line));

            var exception = await debugger.ExpressionEvaluator.EvaluateExpressionAsync(stop.Exception.ExceptionEvaluationExpression);
            Assert.Equal("{bad value}", ((ValueEvaluationResult)exception).ValueString);

            var stopping = debugger.StopDebuggingAsync();
            Assert.Same(stopping, await Task.WhenAny(stopping, Task.Delay(20000)));
            session.End();
        }
    }
}
