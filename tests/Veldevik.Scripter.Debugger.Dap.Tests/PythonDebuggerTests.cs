// Debugs a small script through 071's ScriptDebugger and Debian's debugpy adapter (python3-debugpy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common.Python;
using Veldevik.Scripter.Debugger.Dap;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Xunit;
using PythonDebugger = Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger;

namespace Veldevik.Scripter.Debugger.Dap.Tests
{
    public sealed class PythonDebuggerTests : DapDebuggerTests<PythonDebugger>
    {
        private const string Script =
            "def f(a):\n" +
            "    b = a * 2\n" +
            "    return b\n" +
            "x = f(21)\n" +
            "print('value', x)\n" +
            "try:\n" +
            "    raise ValueError('boom')\n" +
            "except ValueError:\n" +
            "    pass\n" +
            "print('done')\n";

        private readonly string file = Path.Combine(Path.GetTempPath(), "dap" + Guid.NewGuid().ToString("N") + ".py");
        private readonly StringBuilder output = new StringBuilder();
        private readonly List<DebuggerState> states = new List<DebuggerState>();

        public PythonDebuggerTests()
            : base(new PythonDebugger { RedirectConsoleOutput = true })
        {
            // Debian's interpreter carries debugpy; a python3 found first on PATH may not.
            if (File.Exists("/usr/bin/python3"))
                CodeEnvironment.PythonPath = "/usr/bin";

            File.WriteAllText(file, Script);
            var run = new ScriptRun();
            run.ScriptSource.FromScriptFile(file);
            debugger.ScriptRun = run;
            debugger.LogMessageReceived += (s, e) => { lock (output) output.Append(e.Message); };
            debugger.StateChanged += (s, e) => { lock (states) states.Add(e.NewState); };
        }

        public override void Dispose()
        {
            base.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void MissingScriptIsReported()
        {
            var errors = new List<DebuggerErrorOccuredEventArgs>();
            debugger.DebuggerErrorOccured += (s, e) => errors.Add(e);
            var run = new ScriptRun();
            run.ScriptSource.FromScriptFile(file + ".missing");
            debugger.ScriptRun = run;

            debugger.StartDebugging(new DapStartDebuggingOptions());

            Assert.Equal("No input files.", Assert.Single(errors).Exception.Message);
        }

        [Fact]
        public void BreakpointIsHit()
        {
            var stop = Start(3);

            Assert.Equal(ExecutionStopReason.Breakpoint, stop.StopReason);
            Assert.Equal(3, stop.Position.Line);
            Assert.Equal(DebuggerState.Break, debugger.State);
        }

        [Fact]
        public async Task StackFramesListCallers()
        {
            Start(3);

            var frames = (await debugger.GetStackFramesAsync()).Frames;

            Assert.Equal(new[] { "f:3", "<module>:4" }, frames.Select(x => x.Name + ":" + x.Line));
            Assert.Equal(file, frames[0].File);
        }

        [Fact]
        public async Task LocalsAreListed()
        {
            Start(3);

            var locals = (await debugger.GetVariablesInScopeAsync()).VariableNames;

            Assert.Equal(new[] { "a", "b" }, locals.OrderBy(x => x));
        }

        [Fact]
        public async Task ExpressionsAreEvaluated()
        {
            Start(3);

            var value = Assert.IsType<ValueEvaluationResult>(await debugger.EvaluateExpressionAsync("b + 1", CancellationToken.None));
            var error = Assert.IsType<ErrorEvaluationResult>(await debugger.EvaluateExpressionAsync("missing", CancellationToken.None));

            Assert.Equal("43", value.ValueString);
            Assert.Contains("NameError", error.ErrorMessage);
        }

        [Fact]
        public void StepOverStopsOnNextLine()
        {
            Start(2);

            debugger.StepOver();
            var stop = NextStop();

            Assert.Equal(ExecutionStopReason.StepComplete, stop.StopReason);
            Assert.Equal(3, stop.Position.Line);
        }

        [Fact]
        public void ContinueRunsToEndAndCapturesOutput()
        {
            Start(3);

            debugger.Continue();

            Assert.True(stopped.Task.Wait(30000));
            Assert.Equal(DebuggerState.None, debugger.State);
            Assert.Contains("value 42", output.ToString());
            Assert.Contains("done", output.ToString());
            Assert.Equal(new[] { DebuggerState.Startup, DebuggerState.Running, DebuggerState.Break, DebuggerState.Running, DebuggerState.None }, states);
        }

        [Fact]
        public void BreaksOnRaisedException()
        {
            debugger.StartDebugging(new DapStartDebuggingOptions());
            var stop = NextStop();

            Assert.Equal(ExecutionStopReason.ExceptionThrown, stop.StopReason);
            Assert.Equal(7, stop.Position.Line);
            Assert.Contains("ValueError", stop.Exception.ExceptionType);
            Assert.Equal("boom", stop.Exception.Message);
        }

        [Fact]
        public async Task StopEndsSession()
        {
            Start(3);

            await debugger.StopDebuggingAsync();

            Assert.True(stopped.Task.Wait(30000));
            Assert.Equal(DebuggerState.None, debugger.State);
        }

        [Fact]
        public void BreakpointAddedWhileStoppedIsHit()
        {
            Start(2);

            debugger.Breakpoints.AddBreakpoint(file, 5);
            debugger.Continue();

            Assert.Equal(5, NextStop().Position.Line);
        }

        private ExecutionStoppedEventArgs Start(int line)
        {
            debugger.Breakpoints.AddBreakpoint(file, line);
            debugger.StartDebugging(new DapStartDebuggingOptions { BreakOnExceptions = false });
            return NextStop();
        }
    }
}
