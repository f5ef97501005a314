/*
 * Hosts a Python script for a script run on top of Python.NET. The host lazily builds and caches a
 * ScriptEngine and a RunnableScript chosen from the run's source. Each execution resets them,
 * records the Python thread and prepares a scope with module search paths and global items. The
 * scope also gets a generated startup script (assembly references, imports, recursion limit), a
 * clr.Convert override and optional trace and output hooks before the script runs. The finished
 * scope is kept so later function calls can evaluate an invocation against it, running the scripts
 * first if none have completed. The cached engine, runnable script, thread id and last scope are
 * guarded by one lock object, while Python work happens under the engine's GIL.
 */
using System.Runtime.InteropServices;
using Veldevik.Common;
using Veldevik.Common.DotNet;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.DotNet.Projects;
using Veldevik.Common.Python;
using Python.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Defines python script host.
    /// </summary>
    public class PythonScriptHost : ScriptHost
    {
        /// <summary>
        /// Created lazily by the Engine property and cleared by ResetEngine, so each execution
        /// builds a fresh engine.
        /// </summary>
        ScriptEngine engine;
        /// <summary>
        /// Cached by the RunnableScript property until ResetEngine clears it.
        /// </summary>
        RunnableScript runnableScript;
        /// <summary>
        /// Python thread id recorded when ExecuteAllScripts takes the GIL. It is null before any
        /// run and after a reset, and RequestInterruptMainThread rejects that state.
        /// </summary>
        ulong? pythonThreadId;
        /// <summary>
        /// Set only after the script and PostRunAction finish without throwing. RunFunctionCore
        /// uses it to tell whether scripts have already run.
        /// </summary>
        ScriptScope lastScriptExecutionScope;

        /// <summary>
        /// Guards the four cached fields above. Nested locks on it, as when Reset calls
        /// ResetEngine, work because Monitor locks are reentrant.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Read once per instance by the RecursionLimit initializer, so changing it affects only
        /// hosts created afterwards. The default 0 adds no setrecursionlimit call to the startup
        /// script.
        /// </summary>
        public static int DefaultRecursionLimit;

        public override int RecursionLimit { get; set; } = DefaultRecursionLimit;

        /// <summary>
        /// Win32 thread functions, used only by InterruptAllPythonThreads to terminate Python
        /// threads by their identifier.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        static extern IntPtr OpenThread(uint dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll")]
        static extern bool TerminateThread(IntPtr hThread, uint dwExitCode);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonScriptHost"/>.
        /// </summary>
        /// <param name="scriptRun">Script run executor.</param>
        public PythonScriptHost(IScriptRun scriptRun) : base(scriptRun)
        {
        }

        /// <summary>
        /// Raised at the start of every GetExecutionScope call, including when ReusableScope is
        /// returned instead of a new scope.
        /// </summary>
        public event EventHandler BeforeScopeCreated;

        /// <summary>
        /// Gets or sets the callback action to be called right before the script execution happens.
        /// </summary>
        public override Action<ScriptScope> PreRunAction { get; set; }

        /// <summary>
        /// Gets or sets the callback action to be called right after the script execution happens.
        /// </summary>
        public override Action<ScriptScope> PostRunAction { get; set; }

        /// <summary>
        /// Gets or sets the sys.settrace callback, used for debugging and code analysis.
        /// </summary>
        public override TracebackDelegate TraceCallback { get; set; }

        /// <summary>
        /// Gets or sets the text output callback, used for catching the prints.
        /// </summary>
        public override TextOutputDelegate TextOutputCallback { get; set; }

        /// <summary>
        /// Gets the script engine.
        /// </summary>
        public ScriptEngine Engine
        {
            get
            {
                lock (syncObject)
                {
                    // The engine is built under the lock and stored only after InitializeEngine
                    // returns. If creation or initialization throws, the field stays null and the
                    // next access tries again.
                    if(engine == null)
                    {
                        var newEngine = CreateEngine();
                        InitializeEngine(newEngine);
                        engine = newEngine;
                    }

                    return engine;
                }
            }
        }

        /// <summary>
        /// Gets the last script execution scope.
        /// </summary>
        public ScriptScope LastScriptExecutionScope => lastScriptExecutionScope;

        /// <summary>
        /// Gets or sets the script execution scope that, if specified, is used for script execution.
        /// </summary>
        public ScriptScope ReusableScope { get; set; }

        IScriptSource Source => ScriptRun.ScriptSource;

        RunnableScript RunnableScript
        {
            get
            {
                // The runnable script is chosen from the source once and cached until ResetEngine.
                // GetRunnableScript throws when the source defines nothing to run.
                lock (syncObject)
                {
                    if (runnableScript == null)
                        runnableScript = GetRunnableScript();

                    return runnableScript;
                }
            }
        }

        /// <summary>
        /// Validates a script for correctness without running it.
        /// </summary>
        /// <returns></returns>
        public override bool Compile()
        {
            // With the check skipped, Compile reports success without resetting or building the
            // engine.
            if (ScriptRun.ScriptHost.SkipSyntaxErrorCheck)
            {
                CompileFailed = false;
                CompilerErrors = Array.Empty<ScriptCompilationDiagnostic>();
                return true;
            }

            // Reset drops the cached engine and runnable script, so the check runs against a
            // freshly built engine and the current source.
            Reset();

            try
            {
                using (var gil = Engine.Gil)
                {
                    var result = RunnableScript.CheckErrors(Engine);
                    // Warnings and other non-error diagnostics are kept in CompilerErrors but do
                    // not mark the compile as failed.
                    CompileFailed = result.Any(x => x.Kind == ScriptCompilationDiagnosticKind.Error);
                    CompilerErrors = result.ToArray();
                }
            }
            catch (Exception ex)
            {
                // An exception with a message, such as the one GetRunnableScript throws for an
                // empty source, becomes a single error diagnostic carrying that message.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    CompileFailed = true;
                    CompilerErrors = new ScriptCompilationDiagnostic[1];
                    CompilerErrors[0] = new ScriptCompilationDiagnostic
                    {
                        Message = ex.Message,
                        Kind = ScriptCompilationDiagnosticKind.Error,
                    };
                }
            }

            return base.Compile();
        }

        /// <summary>
        /// Restarts the Python engine and global script context.
        /// </summary>
        public override void Reset()
        {
            lock (syncObject)
            {
                ResetEngine();
                base.Reset();
            }
        }

        /// <summary>
        /// A reference held either as a resolved path (IsFullPath true) or as a name;
        /// GetStartupScript passes Value to clr.AddReference either way.
        /// </summary>
        protected class Reference
        {
            public Reference(string value, bool isFullPath)
            {
                Value = value;
                IsFullPath = isFullPath;
            }

            public string Value { get; }

            public bool IsFullPath { get; }
        }

        /// <summary>
        /// Resolves unresolved references.
        /// </summary>
        /// <param name="unresolvedReferences"></param>
        /// <returns></returns>
        public override IList<string> ResolveReferences(IList<string> unresolvedReferences)
        {
            // Passing true sends every source reference through path resolution. References that
            // cannot be resolved are appended to the caller's list, and default framework
            // assemblies come back as full paths.
            return ResolveReferencesImpl(unresolvedReferences, true)
                .Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Interrupts the main python thread.
        /// </summary>
        public void RequestInterruptMainThread()
        {
            // Valid only after ExecuteAllScripts has recorded the Python thread and before the
            // next reset clears it.
            if (pythonThreadId == null)
            {
                throw new InvalidOperationException();
            }

            using (var gil = Engine.Gil)
            {
                PythonEngine.Interrupt(pythonThreadId.Value);
            }
        }

        /// <summary>
        /// Lists Python threads through threading.enumerate and terminates every one except the
        /// recorded main Python thread, passing each thread's ident to OpenThread as a Win32 thread
        /// id.
        /// </summary>
        public void InterruptAllPythonThreads()
        {
            using (var gil = Engine.Gil)
            {
                dynamic threadingModule = Py.Import("threading");
                dynamic enumerate = threadingModule.enumerate();
                var allThreads = (object[])enumerate;

                foreach (dynamic obj in allThreads)
                {
                    uint threadId = obj.ident;

                    if (pythonThreadId.Value != threadId)
                    {
                        // The handle is closed after the terminate call, so each thread costs no
                        // lasting handle.
                        var handle = OpenThread(0x1, false, threadId);
                        TerminateThread(handle, 1);
                        CloseHandle(handle);
                    }
                }
            }
        }

        /// <summary>
        /// Creates an execution scope for the script associated with the object.
        /// <param name="addSearchPaths">if paths to modules should be added to the scope.
        /// Specify true if we want to run python scrit files.
        /// </param>
        /// </summary>
        /// <returns>The execution scope.</returns>
        public virtual ScriptScope CreateExecutionScope(
            bool addSearchPaths = true,
            bool addGlobalItems = true)
        {
            // Each call gets a new scope from the current engine; search paths and then global
            // items are added when requested.
            var scope = Engine.CreateScope();

            if (addSearchPaths)
                AddSearchPathsToScope(scope);

            if(addGlobalItems)
                AddGlobalItemsToScope(scope);

            return scope;
        }

        /// <summary>
        /// For expressions - generates the code to execute.
        /// </summary>
        /// <param name="expression">Expression to generate the code for.</param>
        /// <returns></returns>
        protected virtual string GenerateExpressionCode(string expression)
        {
            // The base version returns the expression unchanged; derived hosts can wrap it in
            // generated code.
            return expression;
        }

        /// <summary>
        /// When overrident in a derived clas, initializes the script engine.
        /// </summary>
        /// <param name="engine">ScriptEngine.</param>
        protected virtual void InitializeEngine(ScriptEngine engine)
        {
        }

        /// <summary>
        /// Returns a list of paths where to search for python modules.
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerable<string> GetModulesSearchPaths()
        {
            return Source.ModulesSearchPaths;
        }

        /// <summary>
        /// When overridden in a derived clas, creates a new scipt engine instance.
        /// </summary>
        /// <returns></returns>
        protected virtual ScriptEngine CreateEngine()
        {
            return new ScriptEngine(this.ScriptRun);
        }

        /// <summary>
        /// Creates runnable script.
        /// </summary>
        /// <returns></returns>
        protected virtual RunnableScript GetRunnableScript()
        {
            // A project or script file takes precedence over inline code, and inline code over an
            // expression. When StartupFile is set it runs alone instead of all source files.
            if (Source.HasProject || Source.HasScriptFile)
            {
                var scripts = Source.StartupFile != null ?
                    new [] { Source.StartupFile } :
                    Source.Files.Select(x => GetFullPath(x));
                return new FileRunnableScript(scripts, Source.ScriptCode);
            }
            else if (Source.HasScriptCode)
            {
                return new InMemoryRunnableScript(Source.ScriptCode);
            }
            else if (Source.HasExpression)
            {
                return new ExpressionRunnableScript(Source.Expression);
            }
            else
            {
                // Reached when the source has no file, code or expression. Compile turns this into
                // an error diagnostic, while the run paths see the exception.
                throw new InvalidOperationException("Script source has no script defined.");
            }
        }

        /// <summary>
        /// Creates the references resolver.
        /// </summary>
        /// <returns></returns>
        protected virtual AssemblyReferenceResolver CreateReferenceResolver()
        {
            var source = ScriptRun.ScriptSource;

            // Relative references are searched from the directory of the project file, else of the
            // script file; with neither, the base directory is empty.
            var sourceFile = source.HasProject ?
                Path.GetFullPath(source.ProjectFileName) :
                source.HasScriptFile ?
                    Path.GetFullPath(source.ScriptFile) :
                    string.Empty;

            return new AssemblyReferenceResolver(
                source.ReferencesSearchPaths,
                source.FrameworkPath,
                !string.IsNullOrEmpty(sourceFile) ? Path.GetDirectoryName(sourceFile) : string.Empty);
        }

        /// <summary>
        /// Returns the references (assemblies) to pass to PythonNet
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerable<Reference> ResolveInterpereterReferences()
        {
            // Bare assembly names stay names and other references are resolved to paths.
            // References that fail to resolve are then offered to ScriptRun.OnResolveReference.
            IList<string> unresolvedReferences = new List<string>();
            var result = ResolveReferencesImpl(unresolvedReferences, false);

            foreach (var s in unresolvedReferences)
            {
                // A resolver answer counts only when it returns true with a non-empty path;
                // otherwise the reference is left out of the startup script.
                if (this.ScriptRun.OnResolveReference(s, out var fullPath)
                    && !string.IsNullOrEmpty(fullPath))
                {
                    result.Add(new Reference(fullPath, true));
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the Python script inside a <see cref="ScriptRun" />.
        /// </summary>
        /// <returns>Script result.</returns>
        protected override object RunCore()
        {
            object result = null;

            // OnScriptExecuted runs in finally, so it is raised even when execution throws.
            try
            {
                result = ExecuteAllScripts();
            }
            finally
            {
                OnScriptExecuted();
            }

            return result;
        }

        /// <summary>
        /// Gets scope where last python script execution will take place.
        /// </summary>
        /// <returns></returns>
        protected virtual ScriptScope GetExecutionScope()
        {
            BeforeScopeCreated?.Invoke(this, EventArgs.Empty);

            if (ReusableScope != null)
                return ReusableScope;
            else
            {
                var result = CreateExecutionScope();
                return result;
            }
        }

        /// <summary>
        /// Gets the script which will be executed before the main script.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetStartupScript()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("import clr");
            // Defines the helper that the clr.Convert override from InitializeTypeConverter calls
            // for interface targets; it converts by calling the type on the object.
            sb.AppendLine("clr.__ConstructorStyleConvert = lambda obj, type : type(obj)");

            var references = ResolveInterpereterReferences();

            foreach (var r in references)
            {
                // Values are embedded in Python raw strings, so backslashes in Windows paths are
                // kept literally.
                sb.AppendLine("clr.AddReference(r\"" + r.Value + "\")");
            }

            // Each module is both bound by name and star-imported. For example, Imports ["math"]
            // gives import math followed by from math import *.
            foreach (var module in Source.Imports)
            {
                sb.AppendLine("import " + module);
                sb.AppendLine("from " + module + " import *");
            }

            // Example: RecursionLimit 2000 with sys absent from Imports appends import sys and
            // sys.setrecursionlimit(2000). A limit of 0 or less leaves Python's default.
            if (RecursionLimit > 0)
            {
                if (!Source.Imports.Contains("sys"))
                    sb.AppendLine("import sys");
                sb.AppendLine($"sys.setrecursionlimit({RecursionLimit})");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Runs the script which will be executed before the main script.
        /// </summary>
        /// <returns></returns>
        protected virtual void RunStartupScript(ScriptScope scope)
        {
            string str = GetStartupScript();
            // The generated text is compiled in file mode so its many statements run in the
            // execution scope before the main script.
            var compiledStartupScripts = Engine.Compile(str, null, RunFlagType.File);
            Engine.Execute(compiledStartupScripts, scope);
        }

        protected override System.Threading.Tasks.Task<object> RunCoreAsync(
            System.Threading.CancellationToken cancellationToken)
        {
            // The token can only stop the task from starting; once RunCore begins it runs to the
            // end.
            return System.Threading.Tasks.Task.Run(() => RunCore(), cancellationToken);
        }


        protected override System.Threading.Tasks.Task<object> RunFunctionCoreAsync(
            string functionName,
            object[] args,
            System.Threading.CancellationToken cancellationToken)
        {
            // Calls RunFunction on a pool thread and raises OnScriptExecuted afterwards, even if
            // the call throws.
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    return RunFunction(functionName, args);
                }
                finally
                {
                    OnScriptExecuted();
                }
            }, cancellationToken);
        }

        protected override int RunProcessCore(
            IScriptRun scriptRun,
            string assemblyLocation,
            object[] args,
            bool wait)
        {
            // Delegates process execution to the cached runnable script, using the lazily created
            // engine.
            return RunnableScript.RunProcess(Engine, args, wait);
        }

        /// <summary>
        /// Gets the python expression which invokes the specified function.
        /// Example (env = "env", function = "MyComp.MyClass.MyMethod"):
        /// MyComp.MyClass.MyMethod(env[0], env[1])
        /// </summary>
        protected string GetInvocationExpression(string argsVariableName, string function, object[] args)
        {
            // Example: argsVariableName "__v", function "f" and two args give f(__v[0],__v[1]);
            // null or empty args give f().
            var sb = new StringBuilder(function + "(");

            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    sb.Append($"{argsVariableName}[{i}]");

                    if (i < args.Length - 1)
                        sb.Append(",");
                }
            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Executes function defined in python module after script execution.
        /// </summary>
        protected override object RunFunctionCore(string function, object[] args)
        {
            // Guid format N yields 32 hex digits, so the prefixed name is a valid Python
            // identifier that is unlikely to clash with script variables.
            var tempArgsVariableName = "__" + Guid.NewGuid().ToString("N");
            var invocationExpression = GetInvocationExpression(tempArgsVariableName, function, args);           

            using (var gil = Engine.Gil)
            {
                var executedBefore = false;

                lock (syncObject)
                {
                    // A successful earlier run leaves its scope in lastScriptExecutionScope.
                    // Without one, all scripts are executed first so the function exists.
                    executedBefore = lastScriptExecutionScope != null;
                }

                if (!executedBefore)
                {
                    ExecuteAllScripts();
                }

                ScriptScope scope;

                lock (syncObject)
                {
                    scope = lastScriptExecutionScope;
                }

                // The args array is bound to the temporary name, and the generated call is
                // evaluated in eval mode, which returns its value.
                scope.Set(tempArgsVariableName, args);
                return Engine.Execute(invocationExpression, scope, RunFlagType.Eval);
            }
        }

        protected virtual void AddGlobalItemsToScope(ScriptScope scope)
        {
            foreach (var item in ScriptRun.GlobalItems)
            {
                // The typed Set overload is used only when a declared type differs from the
                // object's runtime type, e.g. a List<int> published as IList<int>. A null object
                // or type uses the plain overload.
                if(item.Obj == null || item.Type == null || item.Type == item.Obj.GetType())
                    scope.Set(item.Name, item.Obj);
                else
                    scope.Set(item.Name, item.Obj, item.Type);
            }
        }

        protected virtual void AddSearchPathsToScope(ScriptScope scope)
        {
            var searchPaths = GetModulesSearchPaths();
            foreach(var path in searchPaths)
            {
                scope.AddModuleSearchPath(path);
            }
        }

        protected virtual string GetFullPath(string fileName)
        {
            // Example: a rooted C:\a\..\b.py becomes C:\b.py, while a relative lib\x.py is
            // returned unchanged.
            if (Path.IsPathRooted(fileName))
                return Path.GetFullPath(fileName);
            else
                return fileName;
        }

        IList<string> ResolveReferencePaths(
            IEnumerable<string> sourceReferences,
            IList<string> unresolvedReferences)
        {
            var allReferencesPaths = new List<string>();

            // Resolution uses the source's search paths, its framework path and the base directory
            // chosen by CreateReferenceResolver.
            AssemblyReferenceResolver resolver = CreateReferenceResolver();

            HashSet<string> hashSet = new HashSet<string>();

            foreach(var r in allReferencesPaths.Select(Path.GetFileName))
            {
                hashSet.Add(r);
            }

            foreach (var reference in sourceReferences)
            {
                string resolvedReferencePath = resolver.ResolveReference(reference, string.Empty, true);
                if (!string.IsNullOrEmpty(resolvedReferencePath))
                {
                    if (!hashSet.Contains(Path.GetFileName(resolvedReferencePath)))
                    {
                        // A resolved path is skipped when an already accepted path has the same
                        // file name, compared case-insensitively, so one assembly is not
                        // referenced twice from different folders.
                        if (!allReferencesPaths.Any(x => Path.GetFileName(x)
                            .Equals(Path.GetFileName(resolvedReferencePath), StringComparison.OrdinalIgnoreCase)))
                        {
                            allReferencesPaths.Add(resolvedReferencePath);
                        }
                    }
                }
                else if (unresolvedReferences != null)
                {
                    // References that fail to resolve are collected only when the caller passed a
                    // list.
                    unresolvedReferences.Add(reference);
                }
            }

            return allReferencesPaths.Distinct().ToArray();
        }

        List<Reference> ResolveReferencesImpl(IList<string> unresolvedReferences, bool needFullPaths)
        {
            bool ContainsPathSeparators(string x)
            {
                return x.Contains(Path.DirectorySeparatorChar) || x.Contains(Path.AltDirectorySeparatorChar);
            }

            var references = new List<Reference>();

            var requestedReferences = new List<string>();

            foreach (var r in Source.References)
            {
                // With needFullPaths false, a plain System.Xml stays a name, while Lib.dll or
                // libs/Lib goes through path resolution.
                if (needFullPaths || IsDll(r) || ContainsPathSeparators(r))
                {
                    requestedReferences.Add(r);
                }
                else
                {
                    references.Add(new Reference(r, false));
                }
            }

            var referencedPaths = ResolveReferencePaths(requestedReferences, unresolvedReferences);
            foreach (var r in referencedPaths)
            {
                references.Add(new Reference(r, true));
            }

            // ReferencedFrameworks is a flag set; its WindowsForms and Wpf bits pick the
            // environment whose default assemblies are added.
            if (Source.ReferencedFrameworks != 0)
            {
                var windowsForms = (Source.ReferencedFrameworks & Framework.WindowsForms) != 0;
                var wpf = (Source.ReferencedFrameworks & Framework.Wpf) != 0;

                TechnologyEnvironment environment;
                if (wpf && windowsForms)
                    environment = TechnologyEnvironment.WindowsFormsAndWpf;
                else if (wpf)
                    environment = TechnologyEnvironment.Wpf;
                else if (windowsForms)
                    environment = TechnologyEnvironment.WindowsForms;
                else
                    environment = TechnologyEnvironment.None;

                string[] additionalReferences = DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider()
                    .GetDefaultAssemblies(environment, null, false);

                string GetReference(string path)
                {
                    if (needFullPaths)
                        return path;

                    // Without full paths, a fully qualified C:\x\System.Xml.dll becomes
                    // System.Xml, matching the form of the bare names kept above.
                    var refName = PathUtilities.IsPathFullyQualified(path) ? Path.GetFileName(path) : path;
                    if (IsDll(refName))
                        return Path.GetFileNameWithoutExtension(refName);
                    return refName;

                }

                Reference CreateReference(string x)
                {
                    // IsFullPath mirrors needFullPaths, which matches whether GetReference kept
                    // the path or cut it to a name.
                    return new Reference(GetReference(x), needFullPaths);
                }

                references.AddRange(additionalReferences.Select(CreateReference));
            }

            return references;
        }

        internal static bool IsDll(string x)
        {
            // The comparison ignores case, so Lib.DLL counts. A name without an extension yields
            // an empty extension and false.
            return Path.GetExtension(x).Equals(".dll", StringComparison.OrdinalIgnoreCase);
        }

        void ResetEngine()
        {
            lock (syncObject)
            {
                // Clearing these makes Engine and RunnableScript rebuild on next access and marks
                // that no script has completed.
                engine = null;
                runnableScript = null;
                lastScriptExecutionScope = null;
                pythonThreadId = null;
            }
        }

        object ExecuteAllScripts()
        {
            // A changed source also needs the base reset. Otherwise only the engine state is
            // dropped, so every execution still starts in a new engine.
            if (SourceChanged)
                Reset();
            else
                ResetEngine();

            using (var gil = Engine.Gil)
            {
                // Recorded here so that RequestInterruptMainThread and InterruptAllPythonThreads
                // know which thread runs the script.
                pythonThreadId = PythonEngine.GetPythonThreadID();

                lock (syncObject)
                {
                    SetResourceManager();
                }

                // Order matters: the startup script loads references and defines
                // clr.__ConstructorStyleConvert before InitializeTypeConverter and the hooks rely
                // on them.
                var executionScope = GetExecutionScope();
                RunStartupScript(executionScope);
                InitializeTypeConverter(executionScope);

                if (TraceCallback != null)
                {
                    SetTraceCallback(executionScope);
                }

                if (TextOutputCallback != null)
                {
                    SetTextOutputCallback(executionScope);
                }

                if (PreRunAction != null)
                {
                    PreRunAction(executionScope);
                }

                // If the script throws, PostRunAction is skipped and lastScriptExecutionScope
                // stays null, so a later RunFunctionCore runs all scripts again.
                var result = RunnableScript.Execute(Engine, executionScope);

                if (PostRunAction != null)
                {
                    PostRunAction(executionScope);
                }

                lock (syncObject)
                {
                    lastScriptExecutionScope = executionScope;
                }

                return result;
            }
        }

        void InitializeTypeConverter(ScriptScope scope)
        {
            dynamic clr = scope.Import("clr");
            clr.Convert = new Func<PyObject, PyObject, PyObject>((obj, type) =>
            {
                using (Engine.Gil)
                {
                    var csType = type.As<Type>();
                    // Interface targets are converted through the startup script's
                    // clr.__ConstructorStyleConvert, which calls type(obj). Any other target
                    // returns obj unchanged.
                    if (csType.IsInterface == true)
                    {
                        return clr.__ConstructorStyleConvert(obj, type);
                    }
                    else
                        return obj;
                }
            }).ToPython();
        }

        void SetResourceManager()
        {
            // Attributes set on builtins are visible from every module without an import.
            var c = Py.Import("builtins");
            c.SetAttr("PythonResourceManager",
                new Func<string, ScriptContext, PythonResourceManager>((name, context) =>
                {
                    return new PythonResourceManager(name, context);
                }).ToPython());

            // scriptContext is built from the source file list as it stands at execution time.
            c.SetAttr("scriptContext", new ScriptContext(ScriptRun.ScriptSource.Files).ToPython());
        }

        void SetTraceCallback(ScriptScope scope)
        {
            scope.Set("__dotnet_trace_callback", TraceCallback);
            // The proxy stays the local trace function unless the .NET callback returns None,
            // which under sys.settrace stops tracing that frame. threading.settrace covers threads
            // started later.
            var enableStatsInitScript = @"
import sys  
import threading
def __proxy_trace_callback(frame, e, arg):
    #logging.debug(f'__proxy_trace_callback({frame}, {e}, {arg})')
    result = __dotnet_trace_callback(frame, e, arg)
    if result == None:
        return None

    return __proxy_trace_callback

sys.settrace(__proxy_trace_callback)
threading.settrace(__proxy_trace_callback)";
            this.Engine.Execute(enableStatsInitScript, scope, RunFlagType.File);
        }

        void SetTextOutputCallback(ScriptScope scope)
        {
            scope.Set("__dotnet_text_output_callback", TextOutputCallback);
            // Every write to stdout or stderr is forwarded as text to the one callback, so both
            // streams arrive interleaved in the same sink.
            var textOutputCatcherInitScript = @"
import io, sys
class TextOutputCatcher(io.TextIOBase):
    def __init__(self, callback):
        self.callback = callback
    def write(self, value):
        self.callback(value)

textOutputCatcher = TextOutputCatcher(__dotnet_text_output_callback)
sys.stdout = textOutputCatcher
sys.stderr = textOutputCatcher";
            this.Engine.Execute(textOutputCatcherInitScript, scope, RunFlagType.File);
        }
    }
}
