using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

using Veldevik.Common;
using Veldevik.Common.Python;

using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Key class that manages the Python runtime and all script hosting APIs.
    /// </summary>
    public class ScriptEngine
    {
        /// <summary>
        /// Gets or sets an optional delegate to run a new process.
        /// </summary>
        /// <remarks>
        /// If not set, RunFileInProcess will use Process.Start otherwise
        /// it will use this delegate instead.
        /// </remarks>
        public static Func<ProcessStartInfo, Process> RunProcessFunc;

        private static IntPtr threadState;
        private static PyErrOccurredFunc pyErrOccurred;
        private static PyErrSetStringFunc pyErrSetString;
        private static PyObject typeError;
        private static string? pythonPath;
        private static string? pythonDllFullName;
        private readonly IScriptRun owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEngine"/> class.
        /// </summary>
        /// <param name="owner">Owner of the script.</param>
        public ScriptEngine(IScriptRun owner)
        {
            InitializeRuntime();
            this.owner = owner;
        }

        /// <summary>
        /// Gets or sets the path to the Python executable. If set to <c> null </c>,
        /// it will use the value of <see cref="PythonPath"/>
        /// combined with <see cref="CodeEnvironment.PythonNameAndExt"/>.
        /// </summary>
        public static string PythonExePath
        {
            get
            {
                // Without an explicit value the path is built on each get; a null
                // CodeEnvironment.PythonPath gives just the bare executable name.
                if (pythonPath is null)
                {
                    return Path.Combine(
                        CodeEnvironment.PythonPath ?? string.Empty,
                        CodeEnvironment.PythonNameAndExt);
                }

                return pythonPath;
            }

            set => pythonPath = value;
        }

        /// <summary>
        /// Gets the version of the installed Python.
        /// </summary>
        public static Version PythonVersion
        {
            get
            {
                InitializeRuntime();
                using (Py.GIL())
                {
                    // sys.version_info is read as a tuple of major, minor and micro, for example
                    // (3, 11, 4) gives Version 3.11.4. Any later tuple entries are ignored.
                    using var versionInfo = Py.Import("sys").GetAttr("version_info");
                    var majorVersion = versionInfo[0].As<int>();
                    var minorVersion = versionInfo[1].As<int>();
                    var patchLevel = versionInfo[2].As<int>();
                    return new Version(majorVersion, minorVersion, patchLevel);
                }
            }
        }

        /// <summary>
        /// Gets or sets the path to the Python dll. If set to <c> null </c>,
        /// it will use Python.NET DLL lookup logic.
        /// </summary>
        public static string? PythonDllFullName
        {
            get
            {
                // Without an explicit value the DLL is searched again on every get; the result is
                // not cached in the field.
                if (pythonDllFullName is null)
                {
                    string python = CodeEnvironment.PythonPath;

                    // A search of the top directory comes first, and the slower recursive search
                    // runs only when that finds nothing. The path-scheme lookup is a last fallback
                    // used only outside Windows.
                    string dll = CodeEnvironment.FindPythonDll(python, SearchOption.TopDirectoryOnly);
                    if (dll is null)
                        dll = CodeEnvironment.FindPythonDll(python, SearchOption.AllDirectories);

                    if (!Consts.IsWindows)
                    {
                        if (dll is null)
                            dll = PythonPathScheme.FindPythonDll();
                    }

                    return dll;
                }

                return pythonDllFullName;
            }

            set => pythonDllFullName = value;
        }

        /// <summary>
        /// Gets the GIL state.
        /// </summary>
        public Py.GILState Gil => Py.GIL();

        /// <summary>
        /// Registers a serializer to enable .NET serialization from within the script.
        /// </summary>
        /// <param name="encoder">An encoder instance for the appropriate object type.</param>
        public static void RegisterEncoder(IPyObjectEncoder encoder)
        {
            if (encoder is not null)
            {
                InitializeRuntime();
                using (Py.GIL())
                {
                    PyObjectConversions.RegisterEncoder(encoder);
                }
            }
        }

        /// <summary>
        /// Sets a Python virtual environment.
        /// </summary>
        /// <param name="venvPath">The path to the environment.</param>
        /// <remarks>
        /// This modifies <c>sys.path</c> so it points to the specified virtual
        /// environment directory.
        /// </remarks>
        public static void SetVirtualEnvironment(string venvPath)
        {
            InitializeRuntime();
            using (Py.GIL())
            {
                dynamic sys = Py.Import("sys");
                // sys.prefix is replaced by the venv path as a string.
                sys.prefix = new PyString(venvPath);
                var path = sys.path;
                // The loop walks backwards so that popping an entry does not shift the indexes
                // still to be visited. For example, with 5 entries, removing index 3 leaves
                // indexes 0 to 2 unchanged.
                for (long index = path.Length() - 1; index >= 0; index--)
                {
                    string item = path[(int)index].ToString();
                    // Every sys.path entry ending in "site-packages" is removed, so only the
                    // environment's own folder appended below stays as a site-packages location.
                    if (item.EndsWith("site-packages"))
                    {
                        // remove path to site-packages of system installation
                        path.pop(index);
                    }
                }

                // add virtual environment's site-packages directory
                path.append(System.IO.Path.Combine(venvPath, "Lib", "site-packages"));
            }
        }

        /// <summary>
        /// Shuts down the Python runtime.
        /// </summary>
        public static void ShutDownRuntime()
        {
            if (!PythonEngine.IsInitialized)
            {
                return;
            }

            // The non-public ProcessIsTerminating field is looked up by reflection, so a
            // Python.NET build without it falls through to a plain Shutdown in the else branch.
            FieldInfo processIsTerminatingField = typeof(Runtime).GetField(
                "ProcessIsTerminating",
                BindingFlags.NonPublic | BindingFlags.Static);
            if (processIsTerminatingField != null)
            {
                // The flag is set to true for the duration of Shutdown only; the finally block
                // puts it back to false even when Shutdown throws.
                processIsTerminatingField.SetValue(null, true);
                try
                {
                    PythonEngine.Shutdown();
                }
                finally
                {
                    processIsTerminatingField.SetValue(null, false);
                }
            }
            else
            {
                PythonEngine.Shutdown();
            }
        }

        /// <summary>
        /// Determines if the latest Python error is an exception.
        /// </summary>
        /// <returns>True if error is an exception, else false.</returns>
        public static bool IsErrorOccurred()
        {
            if (!PythonEngine.IsInitialized)
            {
                return false;
            }

            return pyErrOccurred() != IntPtr.Zero;
        }

        /// <summary>
        /// Sets the no site flag in the Python runtime.
        /// </summary>
        public static void SetNoSiteFlag()
        {
            PythonEngine.SetNoSiteFlag();
        }

        /// <summary>
        /// Looks up the C functions that read and set the Python error indicator (pythonnet keeps
        /// its own bindings of them internal). This runs right after the runtime starts, while no
        /// Python error is pending, because the functions are called later when one may be.
        /// </summary>
        private static void LoadErrorFunctions()
        {
            using (Py.GIL())
            {
                dynamic ctypes = Py.Import("ctypes");
                long occurred = ctypes.cast(ctypes.pythonapi.PyErr_Occurred, ctypes.c_void_p).value;
                long setString = ctypes.cast(ctypes.pythonapi.PyErr_SetString, ctypes.c_void_p).value;
                pyErrOccurred = Marshal.GetDelegateForFunctionPointer<PyErrOccurredFunc>(new IntPtr(occurred));
                pyErrSetString = Marshal.GetDelegateForFunctionPointer<PyErrSetStringFunc>(new IntPtr(setString));
                typeError = Py.Import("builtins").GetAttr("TypeError");
            }
        }

        /// <summary>
        /// Initializes and starts the Python runtime, starts the engine and releases the Global Interpreter Lock (GIL).
        /// </summary>
        public static void InitializeRuntime()
        {
            if (!PythonEngine.IsInitialized)
            {
                // The DLL path must be set on Runtime.PythonDLL before PythonEngine.Initialize;
                // once the engine is running, later changes to PythonDllFullName have no effect
                // until ShutDownRuntime is called.
                string dll = PythonDllFullName;
                if (dll is null)
                {
                    // Thrown only on the first start, when no path was set and no DLL was found by
                    // the directory search or, off Windows, by the path scheme.
                    throw new Exception("Python not found on PATH and 'CodeEnvironment.PythonPath' is not set.");
                }

                Runtime.PythonDLL = dll;

                PythonEngine.Initialize();
                LoadErrorFunctions();

                // BeginAllowThreads releases the GIL held since Initialize, so every later call
                // into Python must first take it with Py.GIL(); without this, calls from other
                // threads would block forever. The returned state is kept in a static field.
                threadState = PythonEngine.BeginAllowThreads();
            }
        }

        /// <summary>
        /// Provides parameter name checks when invoking Python code from C#.
        /// </summary>
        /// <param name="arguments"> Dictionary holding the arguments to the method call.</param>
        /// <param name="methods"> Array of MethodBase containing available methods.</param>
        /// <param name="foundMethod"> Initially holds the method found by Python. Sets found to null if the arguments don't match.</param>
        public static void CoerceBindHandler(Dictionary<string, PyObject>? arguments, MethodBase?[] methods, ref MethodBase? foundMethod)
        {
            MethodBase fb = foundMethod;

            // The local function reads fb, a copy of foundMethod taken before the loop, so it is
            // not affected when foundMethod is set to null.
            bool IsValid(string paramName)
            {
                foreach (ParameterInfo p in fb.GetParameters())
                    if (p.Name == paramName)
                        return true;
                return false;
            }

            // A null method or null arguments leaves foundMethod as it is. An empty argument
            // dictionary also passes.
            if (foundMethod != null && arguments != null)
            {
                foreach (var paramName in arguments.Keys)
                {
                    if (!IsValid(paramName))
                    {
                        // The Python TypeError is raised and foundMethod is cleared for the first
                        // unknown name only; the remaining names are not checked.
                        pyErrSetString(typeError.Handle, Encoding.UTF8.GetBytes("Invalid parameter name: " + paramName + "\0"));
                        foundMethod = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of installed python packages.
        /// </summary>
        /// <returns>The list of installed packages.</returns>
        public static IEnumerable<PackageInfoItem> GetInstalledPackages()
        {
            InitializeRuntime();

            var result = new List<PackageInfoItem>();

            using (Py.GIL())
            {
                dynamic? meta = Py.Import("importlib.metadata");

                var distributions = meta!.distributions();

                foreach (var package in distributions)
                {
                    result.Add(
                        new PackageInfoItem(package.metadata["Name"]?.ToString(), package.version?.ToString())
                        );
                }
            }

            return result;
        }

        /// <summary>
        /// Gets whether the Python runtime is initalized.
        /// </summary>
        /// <returns> Returns a bool. </returns>
        public static bool IsRuntimeInitialized()
        {
            return PythonEngine.IsInitialized;
        }

        /// <summary> Creates a new host specific ScriptScope. </summary>
        /// <returns> Returns a ScriptScope object. </returns>
        public ScriptScope CreateScope()
        {
            // Each call gives a new, separate Python scope, so names defined by one script do not
            // reach another unless the same ScriptScope is used again.
            return new ScriptScope(Py.CreateScope());
        }

        /// <summary>
        /// Gets a CompiledScript object.
        /// CompiledScript is an optimized representation of a script.
        /// </summary>
        /// <param name="script"> The script to compile. </param>
        /// <param name="fileName">Name of the script file.</param>
        /// <param name="mode">Script compilation mode.</param>
        /// <returns>Returns a CompiledScript object. </returns>
        public CompiledScript Compile(string script, string? fileName = null, RunFlagType mode = RunFlagType.File)
        {
            // A null file name is passed to Python as an empty string.
            return new CompiledScript(PythonEngine.Compile(script, fileName ?? string.Empty, mode));
        }

        /// <summary>
        /// Executes a CompiledScript in the specified ScriptScope and
        /// returns the execution result.
        /// </summary>
        /// <param name="compiledScript">Script to execute.</param>
        /// <param name="scope">ScriptScope to execute in.</param>
        /// <returns> Returns the result of the execution.</returns>
        public object Execute(CompiledScript compiledScript, ScriptScope scope)
        {
            // The result is converted to a managed object; for File mode it is normally Python's
            // None.
            return scope.Scope.Execute(compiledScript.Script).AsManagedObject(typeof(object));
        }

        /// <summary> Loads a script file from disk. </summary>
        /// <param name="fileName"> Filename of the script. </param>
        /// <returns> Returns the script as string. </returns>
        public virtual string LoadFile(string fileName)
        {
            return owner.LoadScript(fileName);
        }

        /// <summary>
        /// Loads, compiles and executes a script file.
        /// </summary>
        /// <param name="fileName"> Filename of the script to be executed. </param>
        /// <param name="scope">ScriptScope to execute in.</param>
        public void ExecuteFile(string fileName, ScriptScope scope)
        {
            // The text comes from the owner, so it may not match what is in the file on disk; the
            // file name is used only for error reports.
            Execute(Compile(LoadFile(fileName), fileName), scope);
        }

        /// <summary>
        /// Operates the same as ExecuteFile, but allows SetTrace
        /// to be called while the code is beeing run.
        /// </summary>
        /// <param name="code"> Code to be executed. </param>
        /// <param name="fileName"> Code filename. </param>
        /// <param name="scope"> Execution scope. </param>
        public void ExecuteCode(string code, string fileName, ScriptScope scope)
        {
            Execute(Compile(code, fileName), scope);
        }

        /// <summary>
        /// Executes script with Mode, returns result of the execution.
        /// </summary>
        /// <param name="scriptCode">Code to execute.</param>
        /// <param name="scope">Execution context.</param>
        /// <param name="mode">The mode of code evaluation. </param>
        /// <returns> Result of the execution. </returns>
        public object Execute(string scriptCode, ScriptScope scope, RunFlagType mode)
        {
            return Execute(Compile(scriptCode, null, mode), scope);
        }

        /// <summary>
        /// Runs the given script code in another Python process, which reads it from its standard
        /// input, and waits for it.
        /// </summary>
        /// <param name="code"> The Python code to run. </param>
        /// <returns> The exit code of the process. </returns>
        public int RunCodeInProcess(string code)
        {
            var pi = new ProcessStartInfo
            {
                FileName = PythonExePath,
                Arguments = "-",
                UseShellExecute = false,
                RedirectStandardInput = true,
            };

            using Process process = RunProcessFunc != null ? RunProcessFunc(pi) : Process.Start(pi);

            // Closing the input ends the script text, and Python then runs it.
            process.StandardInput.Write(code);
            process.StandardInput.Close();
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Runs the given script file in another process as fast as posssible.
        /// </summary>
        /// <param name="filePath"> Path to the python script file. </param>
        /// <param name="wait"> Whether or not to wait for the script to terminate before returning. </param>
        /// <param name="args"> An optional string containing arguments which are suppled to the script. </param>
        /// <returns> An exit code or 0 if wait was false. </returns>
        public int RunFileInProcess(string filePath, object?[]? args, bool wait)
        {
            string GetArgumentsString(string startString, object?[]? args)
            {
                if (args is null)
                    return startString;

                var sb = new StringBuilder();

                sb.Append(startString);
                // Null arguments are skipped. The others are joined with single spaces and get no
                // quoting, so a value that contains spaces becomes several arguments.
                foreach (var s in args.Where(x => x != null).Select(x => x?.ToString()))
                    sb.Append(" " + s);

                return sb.ToString();
            }

            var pi = new ProcessStartInfo
            {
                FileName = PythonExePath,
                Arguments = GetArgumentsString("\"" + filePath + "\"", args),
                UseShellExecute = false,
            };

            Process process;
            if (RunProcessFunc != null)
            {
                // A custom delegate replaces Process.Start completely, and the same start info is
                // passed to it.
                process = RunProcessFunc(pi);
            }
            else
            {
                process = Process.Start(pi);
            }

            // Without wait the process is left running, and 0 is returned whatever the outcome.
            // Either way the Process object is disposed; that does not stop the process.
            using (process)
            {
                if (wait)
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }

                return 0;
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr PyErrOccurredFunc();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PyErrSetStringFunc(IntPtr exceptionType, byte[] message);

        /// <summary>
        /// Information about an installed Python package.
        /// </summary>
        public struct PackageInfoItem
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PackageInfoItem"/> struct.
            /// </summary>
            /// <param name="name">Name of the Python package.</param>
            /// <param name="version">Version of the Python package.</param>
            public PackageInfoItem(string name, string version)
            {
                Name = name;
                VersionAsString = version;
            }

            /// <summary>
            /// Gets or sets the name of the package.
            /// </summary>
            public string? Name { get; set; }

            /// <summary>
            /// Gets or sets the version of the package with which it was installed.
            /// </summary>
            public string? VersionAsString { get; set; }
        }
    }
}
