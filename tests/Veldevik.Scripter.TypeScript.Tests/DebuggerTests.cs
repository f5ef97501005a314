using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.TypeScript;
using Veldevik.Scripter.TypeScript.SourceMaps;
using Xunit;

namespace Veldevik.Scripter.TypeScript.Tests
{
    public class DebuggerTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ts-debugger-" + Guid.NewGuid().ToString("N"));
        private readonly string file;

        public DebuggerTests()
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "main.ts");
            File.WriteAllText(file,
                "function add(a: number, b: number): number {\n" +
                "    let sum: number = a + b;\n" +
                "    return sum;\n" +
                "}\n" +
                "var total = add(2, 3);\n" +
                "total = total * 10;\n");
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public async Task DebugsTypeScriptOverCdp()
        {
            using var run = new TestRun(folder);
            run.ScriptSource.FromScriptFile(file);
            var debugger = new ScriptDebugger { ScriptRun = run };
            var stops = new BlockingCollection<ExecutionStoppedEventArgs>();
            var stopped = new TaskCompletionSource<bool>();
            debugger.ExecutionStopped += (s, e) => stops.Add(e);
            debugger.DebuggingStopped += (s, e) => stopped.TrySetResult(true);
            debugger.Breakpoints.AddBreakpoint(file, 3);

            debugger.StartDebugging(new TypeScriptStartDebuggingOptions());

            // The breakpoint on main.ts line 3 is set on main.js through the source map.
            Assert.True(stops.TryTake(out var stop, Timeout));
            Assert.Equal((file, 3, ExecutionStopReason.Breakpoint), (stop.Position.File, stop.Position.Line, stop.StopReason));
            Assert.Equal(new[] { ("add", 3), (string.Empty, 5) }, (await debugger.GetStackFramesAsync()).Frames.Select(f => (f.Name, f.Line.Value)));
            Assert.Contains("total", (await debugger.GetVariablesInScopeAsync()).VariableNames);
            // The call stack panel names the frame's function with its parameters.
            var parameters = new List<string>();
            Assert.Equal("add", debugger.ScopeResolutionService.GetMethodName(file, new Point(0, 2), parameters));
            Assert.Equal(new[] { "a: number", "b: number" }, parameters);
            var a = (ValueEvaluationResult)await debugger.ExpressionEvaluator.EvaluateExpressionAsync("a");
            Assert.Equal("2", a.ValueString);
            Assert.Equal("10", (await debugger.EvaluateExpressionAsync(new ExpressionEvaluationRequest("sum * 2"))).Result.Value);

            debugger.StepOver();
            Assert.True(stops.TryTake(out stop, Timeout));
            Assert.Equal(6, stop.Position.Line);

            debugger.Continue();
            Assert.Same(stopped.Task, await Task.WhenAny(stopped.Task, Task.Delay(Timeout)));
            Assert.Equal(DebuggerState.None, debugger.State);
            Assert.Equal(50, run.ScriptHost.Evaluate("total"));
        }

        [Fact]
        public async Task PlainRunAfterDebugStartFailedToCompileDoesNotWaitForDebugger()
        {
            using var run = new TestRun(folder);
            File.WriteAllText(file, "var n: number = \"text\";\n");
            run.ScriptSource.FromScriptFile(file);
            var debugger = new ScriptDebugger { ScriptRun = run };
            debugger.StartDebugging(new TypeScriptStartDebuggingOptions());
            Assert.True(run.ScriptHost.CompileFailed);
            Assert.Equal(DebuggerState.None, debugger.State);

            // The fixed script is then run without the debugger.
            File.WriteAllText(file, "var total = 6 * 7;\n");
            var running = Task.Run(() => run.Run());
            Assert.Same(running, await Task.WhenAny(running, Task.Delay(Timeout)));
            Assert.Equal(42, run.ScriptHost.Evaluate("total"));
        }

        [Fact]
        public void SourceMapMapsBothWays()
        {
            using var run = new TestRun(folder);
            run.ScriptSource.FromScriptFile(file);
            Assert.True(run.Compile());
            var main = ((FileRunnableScript)run.ScriptHost.RunnableScript).Files.Last();
            var js = File.ReadAllLines(main.OutputFilePath);
            int returnLine = Array.FindIndex(js, x => x.Contains("return sum;"));

            // main.ts line 3 (zero-based 2) <-> the generated "return sum;".
            var toGenerated = main.SourceMap.GetMappingEntryForOriginalSourcePosition(file, new SourcePosition(2, 0));
            Assert.Equal((returnLine, js[returnLine].IndexOf("return")), (toGenerated.GeneratedSourcePosition.ZeroBasedLineNumber, toGenerated.GeneratedSourcePosition.ZeroBasedColumnNumber));
            var toOriginal = main.SourceMap.GetMappingEntryForGeneratedSourcePosition(new SourcePosition(returnLine, js[returnLine].IndexOf("sum")));
            Assert.Equal(("main.ts", 2, 11), (Path.GetFileName(toOriginal.OriginalFileName), toOriginal.OriginalSourcePosition.ZeroBasedLineNumber, toOriginal.OriginalSourcePosition.ZeroBasedColumnNumber));
            Assert.Equal(main.OutputFilePath, main.SourceMap.GeneratedFileName);
            // A line that maps nothing gives no entry.
            Assert.Null(main.SourceMap.GetMappingEntryForOriginalSourcePosition(file, new SourcePosition(40, 0)));
        }
    }
}
