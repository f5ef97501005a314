/*
 * run <file.py> [<function> <args>...] and eval <expression>: run a Python file (or call one of
 * its functions with string arguments) or evaluate an expression with the Python scripter
 * (pythonnet) or, with --ironpython, the IronPython scripter, printing the script's output, the
 * result and the syntax errors. ScriptRun is licensed: without a licence it refuses, and the
 * refusal is printed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Py = Veldevik.Scripter.Python;
using Ipy = Veldevik.Scripter.IronPython;

namespace Veldevik.Examples.Console
{
    public static partial class Program
    {
        [Command("run", "[--ironpython] <file.py> [<function> <args>...]: runs the file, or calls its function, with the Python (pythonnet) or IronPython scripter")]
        static int RunScript(string[] args)
        {
            bool ironPython = TakeIronPythonOption(ref args);
            string file = Path.GetFullPath(Arg(args, 0, "file"));
            string function = args.Length > 1 ? args[1] : null;
            object[] functionArgs = args.Skip(2).Cast<object>().ToArray();
            if (ironPython)
            {
                return WithIronPython(run =>
                {
                    run.ScriptSource.FromScriptFile(file);
                    return function == null ? run.Run() : run.RunFunction(function, functionArgs);
                });
            }

            return WithPython(run =>
            {
                run.ScriptSource.FromScriptFile(file);
                return function == null ? run.Run() : run.RunFunction(function, functionArgs);
            });
        }

        [Command("eval", "[--ironpython] <expression>: evaluates a Python expression with the Python (pythonnet) or IronPython scripter")]
        static int EvalScript(string[] args)
        {
            bool ironPython = TakeIronPythonOption(ref args);
            string expression = Arg(args, 0, "expression");
            return ironPython ? WithIronPython(run => run.EvaluateExpression(expression)) : WithPython(run => run.EvaluateExpression(expression));
        }

        private static bool TakeIronPythonOption(ref string[] args)
        {
            bool found = args.Contains("--ironpython");
            args = args.Where(x => x != "--ironpython").ToArray();
            return found;
        }

        private static int WithPython(Func<Py.ScriptRun, object> job)
        {
            Py.ScriptRun run;
            try
            {
                run = new Py.ScriptRun();
            }
            catch (LicenseException e)
            {
                System.Console.Error.WriteLine("Python scripter refused: " + e.Message);
                return 1;
            }

            using (run)
            {
                run.ScriptError += (s, e) => PrintErrors(e.Errors);
                run.ScriptHost.TextOutputCallback = System.Console.Write;
                return PrintResult(job(run), run.ScriptHost.CompileFailed);
            }
        }

        private static int WithIronPython(Func<Ipy.ScriptRun, object> job)
        {
            Ipy.ScriptRun run;
            try
            {
                run = new Ipy.ScriptRun();
            }
            catch (LicenseException e)
            {
                System.Console.Error.WriteLine("IronPython scripter refused: " + e.Message);
                return 1;
            }

            using (run)
            {
                run.ScriptError += (s, e) => PrintErrors(e.Errors);
                run.ScriptHost.TextOutputCallback = System.Console.Write;
                return PrintResult(job(run), run.ScriptHost.CompileFailed);
            }
        }

        private static void PrintErrors(Veldevik.Scripter.ScriptCompilationDiagnostic[] errors)
        {
            foreach (var error in errors)
                System.Console.Error.WriteLine("{0}({1},{2}): {3}: {4}", error.FileName, error.Line + 1, error.Column + 1, error.Kind, error.Message);
        }

        private static int PrintResult(object result, bool compileFailed)
        {
            if (result != null)
                System.Console.WriteLine("= {0}", result);
            return compileFailed ? 1 : 0;
        }
    }
}
