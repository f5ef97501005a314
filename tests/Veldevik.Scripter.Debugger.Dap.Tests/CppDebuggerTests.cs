// Builds and debugs a one-file .vcxproj through 065's ScriptDebugger with the stand-ins in stubs/:
// the Visual C++ installation (Debian's g++) and the CodeLLDB adapter (Debian's lldb-vscode).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.Dap.Cpp.Lldb;
using Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Compilation;
using Xunit;
using CppDebugger = Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.ScriptDebugger;

namespace Veldevik.Scripter.Debugger.Dap.Tests
{
    public sealed class CppDebuggerTests : DapDebuggerTests<CppDebugger>
    {
        private const string Source =
            "#include <cstdio>\n" +
            "int add(int a, int b) {\n" +
            "    int c = a + b;\n" +
            "    return c;\n" +
            "}\n" +
            "int main() {\n" +
            "    int x = add(2, 3);\n" +
            "    printf(\"sum %d\\n\", x);\n" +
            "    return 0;\n" +
            "}\n";

        private readonly string directory = Path.Combine(Path.GetTempPath(), "dap" + Guid.NewGuid().ToString("N"));
        private readonly CppScriptRun run = new CppScriptRun();

        public CppDebuggerTests()
            : base(new CppDebugger())
        {
            var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            VisualStudioInstallationLocator.InstallationsRoot = Path.Combine(stubs, "VisualCpp");
            debugger.ServerBundlePath = Path.Combine(stubs, "CodeLLDB");

            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "main.cpp"), Source);
            File.WriteAllText(Path.Combine(directory, "app.vcxproj"),
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup><ClCompile Include=\"main.cpp\" /></ItemGroup></Project>");
            run.ScriptSource.FromScriptProject(Path.Combine(directory, "app.vcxproj"));
            debugger.ScriptRun = run;
        }

        public override void Dispose()
        {
            base.Dispose();
            Directory.Delete(directory, true);
        }

        [Fact]
        public void CompileBuildsExecutableOrReportsErrors()
        {
            Assert.True(run.Compile());
            Assert.Equal(0, run.RunProcess());

            File.AppendAllText(Path.Combine(directory, "main.cpp"), "int broken(");
            Assert.False(run.Compile());
            Assert.Contains("error", run.ScriptHost.CompilerErrors.Single().Message);
        }

        [Fact]
        public void BuildErrorIsReported()
        {
            var errors = new List<DebuggerErrorOccuredEventArgs>();
            debugger.DebuggerErrorOccured += (s, e) => errors.Add(e);
            File.AppendAllText(Path.Combine(directory, "main.cpp"), "int broken(");

            debugger.StartDebugging(new DapStartDebuggingOptions());

            Assert.Contains("error", Assert.Single(errors).Exception.Message);
        }

        [Fact]
        public void BreakpointIsHit()
        {
            var stop = Start(3);

            Assert.Equal(ExecutionStopReason.Breakpoint, stop.StopReason);
            Assert.Equal(Path.Combine(directory, "main.cpp"), stop.Position.File);
        }

        [Fact]
        public async Task LocalsAreListed()
        {
            Start(3);

            var locals = (await debugger.GetVariablesInScopeAsync()).VariableNames;

            Assert.Equal(new[] { "a", "b", "c" }, locals.OrderBy(x => x));
        }

        [Fact]
        public void StepOverStopsOnNextLine()
        {
            Start(3);

            debugger.StepOver();
            var stop = NextStop();

            Assert.Equal(ExecutionStopReason.StepComplete, stop.StopReason);
            Assert.Equal(4, stop.Position.Line);
        }

        [Fact]
        public void ContinueRunsToEnd()
        {
            Start(3);

            debugger.Continue();

            Assert.True(stopped.Task.Wait(30000));
            Assert.Equal(DebuggerState.None, debugger.State);
        }

        private ExecutionStoppedEventArgs Start(int line)
        {
            debugger.Breakpoints.AddBreakpoint(Path.Combine(directory, "main.cpp"), line);
            debugger.StartDebugging(new DapStartDebuggingOptions { BreakOnExceptions = false });
            var stop = NextStop();
            Assert.Equal(line, stop.Position.Line);
            return stop;
        }
    }
}
