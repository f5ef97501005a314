/*
 * debug <file> <line>: debugs a .py file through debugpy (071) or a .vcxproj through lldb (065);
 * with --pythonnet or --ironpython through the Python (046) or IronPython (030) debugger, whose
 * licensed ScriptRun refuses without a licence (the refusal is printed);
 * stopping at the breakpoint and at each later stop printing the stack and the locals; the
 * program writes its own output.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.ComponentModel;
using System.Linq;
using Veldevik.Common.Python;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.Dap;
using Veldevik.Scripter.Debugger.Dap.Cpp.Lldb;
using Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.Compilation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        [Command("debug", "[--pythonnet|--ironpython] <file.py|file.vcxproj> <line> [<source file of the breakpoint>]")]
        static int Debug(string[] args)
        {
            string engine = args.FirstOrDefault(x => x == "--pythonnet" || x == "--ironpython");
            args = args.Where(x => x != engine).ToArray();
            string file = Path.GetFullPath(Arg(args, 0, "file"));
            int line = int.Parse(Arg(args, 1, "line"));
            IScriptDebuggerBase debugger;
            string breakpointFile = args.Length > 2 ? Path.GetFullPath(args[2]) : file;
            if (engine != null)
            {
                try
                {
                    if (engine == "--ironpython")
                    {
                        var run = new Veldevik.Scripter.IronPython.ScriptRun();
                        run.ScriptSource.FromScriptFile(file);
                        debugger = new Veldevik.Scripter.Debugger.IronPython.ScriptDebugger { ScriptRun = run };
                    }
                    else
                    {
                        var run = new Veldevik.Scripter.Python.ScriptRun();
                        run.ScriptSource.FromScriptFile(file);
                        debugger = new Veldevik.Scripter.Debugger.Python.ScriptDebugger { ScriptRun = run };
                    }
                }
                catch (LicenseException e)
                {
                    System.Console.Error.WriteLine("The scripter refused: " + e.Message);
                    return 1;
                }
            }
            else if (file.EndsWith(".vcxproj", StringComparison.OrdinalIgnoreCase))
            {
                // The Visual C++ and CodeLLDB stand-ins (stubs/) run Debian's g++ and lldb-vscode.
                string stubs = FindStubs();
                VisualStudioInstallationLocator.InstallationsRoot = Path.Combine(stubs, "VisualCpp");
                var run = new CppScriptRun();
                run.ScriptSource.FromScriptProject(file);
                debugger = new Veldevik.Scripter.Debugger.Dap.Cpp.Lldb.ScriptDebugger { ScriptRun = run, ServerBundlePath = Path.Combine(stubs, "CodeLLDB") };
            }
            else
            {
                // Debian's interpreter carries debugpy; a python3 found first on PATH may not.
                if (File.Exists("/usr/bin/python3"))
                    CodeEnvironment.PythonPath = "/usr/bin";
                var run = new ScriptRun();
                run.ScriptSource.FromScriptFile(file);
                debugger = new Veldevik.Scripter.Debugger.Dap.Python.ScriptDebugger { ScriptRun = run };
            }

            var stops = new BlockingCollection<ExecutionStoppedEventArgs>();
            var finished = new System.Threading.ManualResetEventSlim();
            debugger.ExecutionStopped += (s, e) => stops.Add(e);
            debugger.DebuggingStopped += (s, e) => finished.Set();
            // A script that does not compile (or a missing one) is reported here; the debugger does not start.
            Exception error = null;
            debugger.DebuggerErrorOccured += (s, e) => { error = e.Exception; finished.Set(); };
            debugger.Breakpoints.AddBreakpoint(breakpointFile, line);
            debugger.StartDebugging(engine == null ? new DapStartDebuggingOptions { BreakOnExceptions = false } : new StartDebuggingOptions());

            while (!finished.IsSet)
            {
                if (!stops.TryTake(out var stop, 500))
                    continue;
                System.Console.WriteLine("stopped: {0} at {1}:{2}", stop.StopReason, Path.GetFileName(stop.Position.File), stop.Position.Line);
                foreach (var frame in debugger.GetStackFramesAsync().Result.Frames)
                    System.Console.WriteLine("  frame {0}:{1}", frame.Name, frame.Line);
                foreach (var name in debugger.GetVariablesInScopeAsync().Result.VariableNames)
                    {
                    var value = debugger.ExpressionEvaluator.EvaluateExpressionAsync(name).Result;
                    System.Console.WriteLine("  local {0} = {1}", name, (value as ValueEvaluationResult)?.ValueString ?? (value as ErrorEvaluationResult)?.ErrorMessage);
                }
                debugger.Continue();
            }
            if (error != null)
            {
                System.Console.Error.WriteLine("debugger error: " + error.Message);
                return 1;
            }
            System.Console.WriteLine("debugging stopped");
            return 0;
        }

        static string FindStubs()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    return Path.Combine(dir.FullName, "stubs");
            throw new DirectoryNotFoundException("stubs");
        }
    }
}
