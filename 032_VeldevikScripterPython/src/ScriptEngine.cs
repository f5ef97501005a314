/*
 * Hosts the embedded Python runtime for the process and runs code through it. The static
 * InitializeRuntime loads the runtime once, choosing a Python DLL from CodeEnvironment.PythonPath,
 * and then releases the GIL. After that, threads must take the GIL through Gil before touching
 * Python objects, and ShutDownRuntime takes it back before shutting down. Instance methods compile
 * source text into CompiledScript and execute it in a ScriptScope, taking file text from the
 * owning IScriptRun. RunFileInProcess instead launches python.exe from the same directory as a
 * separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using Veldevik.Common.Python;
using Python.Runtime;
using System.Reflection;

namespace Veldevik.Scripter.Python
{
    public class ScriptEngine
    {
        /// <summary>
        /// Saved by BeginAllowThreads at initialization and handed back to EndAllowThreads at
        /// shutdown; IntPtr.Zero means this class has not released the GIL.
        /// </summary>
        private static IntPtr threadState;

        /// <summary>
        /// Set at first initialization; RunFileInProcess also uses it to locate python.exe.
        /// </summary>
        private static string pythonPath;

        private IScriptRun owner;

        public ScriptEngine(IScriptRun owner)
        {
            // Ensures the runtime exists before any instance method compiles or executes; later
            // constructions skip loading because of the IsInitialized check.
            InitializeRuntime();
            this.owner = owner;
        }

        /// <summary>
        /// Each read acquires the GIL anew and returns a state that must be disposed, typically
        /// with using, to release the GIL again.
        /// </summary>
        public Py.GILState Gil => Py.GIL();

        public static void ShutDownRuntime()
        {
            if (!PythonEngine.IsInitialized)
                return;
            if (threadState != IntPtr.Zero)
            {
                // Reacquires the GIL released at startup, since the shutdown below needs it held
                // on this thread.
                PythonEngine.EndAllowThreads(threadState);
                threadState = IntPtr.Zero;
            }
            FieldInfo fi = typeof(global::Python.Runtime.Runtime).GetField(
                "ProcessIsTerminating",
                BindingFlags.Static | BindingFlags.NonPublic);
            if (fi != null)
            {
                // HACK: On CPython, if we don't populate the process termination flag,
                // will cause Python to crash when Python.Runtime.Runtime.Shutdown() is
                // invoked during AppDomain shutdown.
                // See https://github.com/dotnet/coreclr/issues/9373
                fi.SetValue(null, true);
                try
                {
                    PythonEngine.Shutdown();
                }
                finally
                {
                    // Cleared in finally, so the flag is restored even if shutdown throws.
                    fi.SetValue(null, false);
                }
            }
            else
                PythonEngine.Shutdown();
        }

        public static void InitializeRuntime()
        {
            if (!PythonEngine.IsInitialized)
            {
                pythonPath = CodeEnvironment.PythonPath;

                string dllName = null;

                if (pythonPath != null)
                {
                    // The longest path wins, so with python3.dll and python311.dll in the folder,
                    // python311.dll is chosen.
                    dllName = Directory.GetFiles(pythonPath, "Python*.dll")
                        .OrderByDescending(x => x.Length).FirstOrDefault();
                }

                if (dllName == null)
                    throw new Exception("Python not found on PATH and custom CodeEnvironment.PythonPath is not set.");

                // Must be assigned before PythonEngine.Initialize, which loads this library.
                global::Python.Runtime.Runtime.PythonDLL = dllName;

                PythonEngine.Initialize();
                // Releases the GIL so other threads can run Python; every later call into Python
                // needs Gil first.
                threadState = PythonEngine.BeginAllowThreads();
            }
        }

        public static bool IsRuntimeInitialized()
        {
            return PythonEngine.IsInitialized;
        }

        public ScriptScope CreateScope()
        {
            return new ScriptScope(Py.CreateScope());
        }

        public CompiledScript Compile(string script, string fileName = null, RunFlagType mode = RunFlagType.File)
        {
            // A null file name becomes an empty string; mode selects how the text is compiled,
            // such as a whole file versus an expression.
            return new CompiledScript(PythonEngine.Compile(script, fileName ?? string.Empty, mode));
        }

        public object Execute(CompiledScript compiledScript, ScriptScope scope)
        {
            // Runs in the scope's own namespace; no separate locals dictionary is passed.
            var pyObj = scope.Scope.Execute(compiledScript.Script, (PyDict)null);
            return pyObj.AsManagedObject(typeof(object));
        }

        /// <summary>
        /// The owner supplies the text and may take it from a FileLoad handler before reading the
        /// disk.
        /// </summary>
        public virtual string LoadFile(string fileName) => owner.LoadScript(fileName);

        public void ExecuteFile(string fileName, ScriptScope scope)
            => Execute(Compile(LoadFile(fileName), fileName), scope);

        public void ExecuteCode(string code, string fileName, ScriptScope scope)
            => Execute(Compile(code, fileName), scope);

        /// <summary>
        /// Compiles without a file name, so errors and tracebacks carry an empty name.
        /// </summary>
        public object Execute(string scriptCode, ScriptScope scope, RunFlagType mode)
            => Execute(Compile(scriptCode, mode: mode), scope);

        public int RunFileInProcess(string filePath, object[] args, bool wait)
        {
            // Wraps a value in quotes only when it contains a space, tab or quote. Backslashes
            // before a quote are doubled and the quote is escaped. Trailing backslashes are
            // doubled so they cannot escape the closing quote: C:\My Dir\ becomes "C:\My Dir\\".
            string Quote(string value)
            {
                if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                    return value;

                var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
                return "\"" + Regex.Replace(escaped, @"(\\+)$", "$1$1") + "\"";
            }

            string GetArgumentsString(string path, object[] arguments)
            {
                if (arguments == null)
                    return Quote(path);

                var pb = new StringBuilder();
                pb.Append(Quote(path));
                // Null arguments are dropped, and the rest are passed as their ToString text.
                var array = arguments.Where((x) => x != null).Select((x) => x.ToString());

                foreach (var s in array)
                    pb.Append(" " + Quote(s));
                return pb.ToString();
            }

            ProcessStartInfo pi = new ProcessStartInfo
            {
                FileName = pythonPath == null ? null : Path.Combine(pythonPath, "python.exe"),
                Arguments = GetArgumentsString(filePath, args),
                UseShellExecute = false,
            };

            using (Process process = Process.Start(pi))
            {
                // Without wait, the process keeps running after the Process object is disposed,
                // and 0 is returned regardless of its outcome.
                if (wait)
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }

                return 0;
            }
        }
    }
}
