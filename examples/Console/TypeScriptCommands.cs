/*
 * ts-check <file>, ts-compile <project.json>, ts-run <file> and ts-debug <file> <line>: the
 * TypeScript compiler's diagnostics of a .ts/.js file, a TypeScript project (.json) compiled to
 * .js + .js.map, and running or debugging a script with the TypeScript scripter (V8) and its
 * debugger (Chrome DevTools Protocol). ScriptRun is licensed: without a licence it refuses, and
 * the refusal is printed. tokens, complete, fold and outline pick the TypeScript parser (041) for
 * .ts and its JavaScript parser for .js files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.HostObjects;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.TypeScript;
using Veldevik.Syntax.Parsers.TypeScript;
using Ts = Veldevik.Scripter.TypeScript;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        /// <summary>
        /// tokens, complete, fold and outline pick the TypeScript parsers for .ts and .js files.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterTypeScriptParsers()
        {
            AdvancedParsers[".ts"] = () => new TypeScriptParser();
            AdvancedParsers[".js"] = () => new JavaScriptParser();
        }

        [Command("ts-check", "<file.ts|file.js>: the TypeScript compiler's diagnostics of a file")]
        static int TsCheck(string[] args)
        {
            string file = Path.GetFullPath(Arg(args, 0, "file"));
            return TsCompile(new[] { file }, new HostItemsConfiguration(), Path.GetDirectoryName(file), null);
        }

        [Command("ts-compile", "<project.json> [<output folder>]: compiles a TypeScript project (files, host assemblies) to .js and .js.map")]
        static int TsCompileProject(string[] args)
        {
            string projectFile = Path.GetFullPath(Arg(args, 0, "project.json"));
            string directory = Path.GetDirectoryName(projectFile);
            var project = ProjectSerializer.LoadProject(projectFile);
            if (project == null)
            {
                System.Console.Error.WriteLine("project file not found: " + projectFile);
                return 1;
            }

            string output = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(directory, "out");
            var files = (project.Files ?? new string[0]).Select(x => Path.GetFullPath(Path.Combine(directory, x))).ToArray();
            // As the script source does: host assemblies only when the project names some.
            var hostItems = project.HostAssemblies != null && project.HostAssemblies.Any() ? project.GetHostItemsConfiguration(directory) : new HostItemsConfiguration();
            return TsCompile(files, hostItems, directory, output);
        }

        [Command("ts-run", "<file.ts|file.js> [<function> <args>...]: runs the file, or calls its function, with the TypeScript scripter (V8)")]
        static int TsRun(string[] args)
        {
            string file = Path.GetFullPath(Arg(args, 0, "file"));
            string function = args.Length > 1 ? args[1] : null;
            object[] functionArgs = args.Skip(2).Cast<object>().ToArray();
            return WithTypeScript(run =>
            {
                run.ScriptSource.FromScriptFile(file);
                return PrintResult(function == null ? run.Run() : run.RunFunction(function, functionArgs), run.ScriptHost.CompileFailed);
            });
        }

        [Command("ts-debug", "<file.ts|file.js> <line>: debugs the script with a breakpoint on the line, printing each stop, its locals and call stack")]
        static int TsDebug(string[] args)
        {
            string file = Path.GetFullPath(Arg(args, 0, "file"));
            int line = int.Parse(Arg(args, 1, "line"));
            return WithTypeScript(run =>
            {
                run.ScriptSource.FromScriptFile(file);
                var debugger = new ScriptDebugger { ScriptRun = run };
                var finished = new ManualResetEventSlim();
                debugger.ExecutionStopped += async (s, e) =>
                {
                    System.Console.WriteLine("stopped ({0}) at {1}:{2}", e.StopReason, e.Position?.File, e.Position?.Line);
                    foreach (var frame in (await debugger.GetStackFramesAsync()).Frames)
                        System.Console.WriteLine("  at {0} line {1}", frame.Name, frame.Line);
                    foreach (var name in (await debugger.GetVariablesInScopeAsync()).VariableNames)
                        System.Console.WriteLine("  {0} = {1}", name, (await debugger.EvaluateExpressionAsync(new ExpressionEvaluationRequest(name)))?.Result?.Value);
                    debugger.Continue();
                };
                debugger.DebuggerErrorOccured += (s, e) => System.Console.Error.WriteLine(e.Exception.Message);
                debugger.DebuggingStopped += (s, e) => finished.Set();
                debugger.Breakpoints.AddBreakpoint(file, line);
                debugger.StartDebugging(new TypeScriptStartDebuggingOptions());
                if (!run.ScriptHost.CompileFailed)
                    finished.Wait();
                return run.ScriptHost.CompileFailed ? 1 : 0;
            });
        }

        private static int WithTypeScript(Func<Ts.ScriptRun, int> job)
        {
            Ts.ScriptRun run;
            try
            {
                run = new Ts.ScriptRun();
            }
            catch (LicenseException e)
            {
                System.Console.Error.WriteLine("TypeScript scripter refused: " + e.Message);
                return 1;
            }

            using (run)
            {
                run.ScriptError += (s, e) => PrintErrors(e.Errors);
                return job(run);
            }
        }

        private static void PrintNavigationTree(TypeScriptParser parser, NavigationTree tree, int depth)
        {
            foreach (var child in tree.ChildItems ?? new NavigationTree[0])
            {
                var span = child.Spans[0];
                System.Console.WriteLine("{0}{1} [{2}] lines {3}-{4}", new string(' ', 2 * depth), child.Text, child.Kind,
                    parser.Repository.GetLineAndCharacterOfPosition(span.Start).Y + 1, parser.Repository.GetLineAndCharacterOfPosition(span.End).Y + 1);
                PrintNavigationTree(parser, child, depth + 1);
            }
        }

        private static int TsCompile(string[] files, HostItemsConfiguration hostItems, string projectDirectory, string output)
        {
            var locator = new TypeScriptProject { ProjectDirectory = projectDirectory };
            var printed = new HashSet<string>();
            // Prints the diagnostics not printed yet (Compile repeats CheckErrors' warnings); true when one is an error.
            bool Print(Diagnostic[] diagnostics)
            {
                diagnostics = TsCompilationDiagnosticsService.ProcessTypeCheckErrors(diagnostics).ToArray();
                foreach (var d in diagnostics)
                {
                    string line = string.Format("{0}({1},{2}): {3} TS{4}: {5}", d.FilePath, d.LineIndex + 1, d.ColumnIndex + 1, d.Category, d.Code, d.Message);
                    if (printed.Add(line))
                        System.Console.WriteLine(line);
                }
                return diagnostics.Any(x => x.Category == DiagnosticCategory.Error);
            }

            using (var compiler = new TsCompiler(locator, hostItems, null))
            {
                if (Print(compiler.CheckErrors(files, output ?? Path.GetTempPath())))
                    return 1;

                bool failed = false;
                if (output != null)
                {
                    foreach (var file in files)
                    {
                        failed |= Print(compiler.Compile(file, output));
                        System.Console.WriteLine("{0} -> {1}", file, Path.Combine(output, Path.ChangeExtension(Path.GetFileName(file), ".js")));
                    }
                }

                return failed ? 1 : 0;
            }
        }
    }
}
