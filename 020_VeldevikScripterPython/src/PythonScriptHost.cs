using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Common.DotNet;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Python;
using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Implements execution of Python scripts with <see href="https://pythonnet.github.io/">pythonnet</see>.
    /// </summary>
    public class PythonScriptHost : ScriptHost
    {
        /// <summary>
        /// The default recursion limit.
        /// </summary>
        public static int DefaultRecursionLimit;

        /// <inheritdoc cref="ScriptHost.RecursionLimit" />
        public override int RecursionLimit { get; set; } = DefaultRecursionLimit;

        /// <summary>
        /// Guards the lazily created engine, runnable script and last scope so that Reset and the
        /// function runs see a consistent set of fields.
        /// </summary>
        private readonly object syncObject = new object();

        private RunnableScript? runnableScript;
        private ScriptEngine? engine;
        /// <summary>
        /// Native id of the thread that last ran the scripts; it is set inside the GIL and cleared
        /// by ResetEngine, and RequestInterruptMainThread depends on it.
        /// </summary>
        private ulong? pythonThreadId;
        private ScriptScope? lastScriptExecutionScope;

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonScriptHost"/> class.
        /// </summary>
        /// <param name="scriptRun">Instance of the <see cref="IScriptRun"/>.</param>
        public PythonScriptHost(IScriptRun scriptRun)
            : base(scriptRun)
        {
        }

        /// <summary>
        /// Occurs before creating a new instance of the <see cref="ScriptScope"/> class and adding it to the execution context.
        /// </summary>
        public event EventHandler? BeforeScopeCreated;

        /// <summary>
        /// Occurs after creating a new instance of the <see cref="ScriptScope"/> class and adding it to the execution context.
        /// </summary>
        public event EventHandler<AfterScopeCreatedEventArgs>? AfterScopeCreated;

        /// <summary>
        /// Gets or sets the function that should be invoked before the execution context.
        /// </summary>
        public override Action<ScriptScope>? PreRunAction { get; set; }

        /// <summary>
        /// Gets or sets the function that should be invoked after the execution context.
        /// </summary>
        public override Action<ScriptScope>? PostRunAction { get; set; }

        /// <summary>
        /// Gets or sets the callback function to trace the code.
        /// </summary>
        public override TracebackDelegate? TraceCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback function to redirect the standard text output.
        /// </summary>
        public override TextOutputDelegate? TextOutputCallback { get; set; }

        /// <summary>
        /// Gets the scripting engine.
        /// </summary>
        public ScriptEngine Engine
        {
            get
            {
                // The engine is created and initialized on first access and again after
                // ResetEngine has set the field to null; this check takes the same lock as
                // RunnableScript.
                lock (syncObject)
                {
                    if (engine == null)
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
        /// Gets the scope which was used by the last <see cref="PythonScriptHost"/> execution.
        /// </summary>
        public ScriptScope? LastScriptExecutionScope => lastScriptExecutionScope;

        /// <summary>
        /// Gets or sets the scope which will be reused on the next <see cref="Run(IScriptRun)"/> invocation.
        /// </summary>
        public ScriptScope? ReusableScope { get; set; }

        private IScriptSource Source => ScriptRun.ScriptSource;

        private RunnableScript RunnableScript
        {
            get
            {
                lock (syncObject)
                {
                    if (runnableScript == null)
                    {
                        runnableScript = GetRunnableScript();
                    }

                    return runnableScript;
                }
            }
        }

        /// <inheritdoc/>
        public override bool Compile()
        {
            // When the syntax check is skipped, no reset happens and the cached engine and
            // runnable script are kept.
            if (ScriptRun.ScriptHost.SkipSyntaxErrorCheck)
            {
                CompileFailed = false;
                CompilerErrors = Array.Empty<ScriptCompilationDiagnostic>();
                return true;
            }

            // Reset drops the cached engine and runnable script, so the check always runs against
            // the current source.
            Reset();
            try
            {
                using (var gil = Engine.Gil)
                {
                    // The check runs while the GIL is held, because it calls into the Python
                    // runtime.
                    var errors = RunnableScript.CheckErrors(Engine);

                    CompileFailed = errors.Any(x => x.Kind == ScriptCompilationDiagnosticKind.Error);
                    CompilerErrors = errors.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Only an exception with a message becomes a single error diagnostic; one with an
                // empty message leaves the previous CompileFailed and CompilerErrors unchanged.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    // I don't see any other way to catch exception
                    CompileFailed = true;
                    CompilerErrors = new ScriptCompilationDiagnostic[1];
                    CompilerErrors[0] = new ScriptCompilationDiagnostic { Message = ex.Message, Kind = ScriptCompilationDiagnosticKind.Error };
                }
            }

            return base.Compile();
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            lock (syncObject)
            {
                ResetEngine();
                base.Reset();
            }
        }

        /// <inheritdoc/>
        public override IList<string> ResolveReferences(IList<string> unresolvedReferences)
        {
            // Passing true resolves every reference, including plain assembly names, to a file
            // path where the resolver can find one.
            return ResolveReferencesImpl(unresolvedReferences, true)
                .Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Interrupts the main execution thread from the current thread.
        /// </summary>
        /// <exception cref="InvalidOperationException">If there is no valid main thread is available.</exception>
        public void RequestInterruptMainThread()
        {
            // The id only exists once the scripts have run and the engine has not been reset
            // since.
            if (!pythonThreadId.HasValue)
                throw new InvalidOperationException();
            using (var gil = Engine.Gil)
            {
                PythonEngine.Interrupt(pythonThreadId.Value);
            }
        }

        /// <summary>
        /// Stops all Python threads, force finishing their execution.
        /// </summary>
        /// <returns><b>true</b> if succeeds; otherwise <b>false</b>.</returns>
        /// <remarks>
        /// This method should be called only if the default implementation of <see cref="Interpreter"/> is in use.
        /// </remarks>
        public bool InterruptAllPythonThreads()
        {
            // Thread termination uses kernel32, so on other platforms nothing is stopped and false
            // is returned.
            if (!Consts.IsWindows)
                return false;
            ScriptEngine.InitializeRuntime();
            bool succeeded = true;
            using (var gil = Engine.Gil)
            {
                dynamic threading = Py.Import("threading");
                var enumerate = (dynamic[])threading.enumerate();
                foreach (var item in enumerate)
                {
                    uint nativeId = item.native_id;
                    // The thread that ran the main scripts and the thread calling this method are
                    // both skipped, so only other Python threads are terminated.
                    if (!pythonThreadId.HasValue || pythonThreadId.Value != nativeId)
                    {
                        if (PythonEngine.GetPythonThreadID() != nativeId)
                        {
                            // The handle returned by OpenThread is closed after use, and false is
                            // returned if a thread could not be opened or stopped.
                            var hThread = OpenThread(0x0001, false, nativeId);
                            if (hThread == IntPtr.Zero)
                            {
                                succeeded = false;
                            }
                            else
                            {
                                if (!TerminateThread(hThread, 1))
                                    succeeded = false;
                                CloseHandle(hThread);
                            }
                        }
                    }
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Creates a new <see cref="ScriptScope"/> instance used for execution.
        /// </summary>
        /// <returns><see cref="ScriptScope"/> instance.</returns>
        public virtual ScriptScope CreateExecutionScope(
            bool addSearchPaths = true,
            bool addGlobalItems = true)
        {
            // Search paths are added before global items, so both are in place before any script
            // code runs in the scope.
            var scope = Engine.CreateScope();

            if (addSearchPaths)
                AddSearchPathsToScope(scope);
            if (addGlobalItems)
                AddGlobalItemsToScope(scope);

            return scope;
        }

        /// <summary>
        /// Generates Python code for expression execution.
        /// </summary>
        /// <param name="expression">Python expression.</param>
        /// <returns>Python code.</returns>
        protected virtual string GenerateExpressionCode(string expression)
        {
            return expression;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEngine"/> with the specified parameters.
        /// </summary>
        /// <param name="engine">Instance of the <see cref="ScriptEngine"/>.</param>
        protected virtual void InitializeEngine(ScriptEngine engine)
        {
        }

        /// <summary>
        /// Gets references to user modules visited during <see cref="Run(IScriptRun)"/>.
        /// </summary>
        /// <returns>References to user modules.</returns>
        protected virtual IEnumerable<string> GetModulesSearchPaths()
        {
            return Source.ModulesSearchPaths;
        }

        /// <summary>
        /// Creates a <see cref="ScriptEngine"/> instance for <see cref="Run(IScriptRun)"/>.
        /// </summary>
        /// <returns><see cref="ScriptEngine"/> instance.</returns>
        protected virtual ScriptEngine CreateEngine()
        {
            return new ScriptEngine(ScriptRun);
        }

        /// <summary>
        /// Creates a <see cref="runnableScript"/> based on <see cref="Source"/>.
        /// </summary>
        /// <returns><see cref="runnableScript"/> instance.</returns>
        protected virtual RunnableScript GetRunnableScript()
        {
            // Project and script files take precedence over in-memory code, and in-memory code
            // takes precedence over an expression; an explicit startup file replaces the whole
            // file list.
            if (Source.HasProject || Source.HasScriptFile)
            {
                var fileNames = Source.StartupFile != null ?
                    new[] { Source.StartupFile } : Source.Files.Select(x => GetFullPath(x));
                return new FileRunnableScript(fileNames, Source.ScriptCode);
            }

            if (Source.HasScriptCode)
            {
                return new InMemoryRunnableScript(Source.ScriptCode);
            }

            if (Source.HasExpression)
            {
                return new ExpressionRunnableScript(Source.Expression);
            }

            throw new InvalidOperationException(@"Script source has no script defined.");
        }

        /// <summary>
        /// Allows to override <see cref="AssemblyReferenceResolver"/> instance used to load assemblies during execution.
        /// </summary>
        /// <returns>The <see cref="AssemblyReferenceResolver"/> instance.</returns>
        protected virtual AssemblyReferenceResolver CreateReferenceResolver()
        {
            var source = this.ScriptRun.ScriptSource;

            // Relative references are resolved against the directory of the project file or script
            // file; with neither, the base directory is empty.
            var scriptFileName = source.HasProject ? Path.GetFullPath(source.ProjectFileName!) :
          (source.HasScriptFile ? Path.GetFullPath(source.ScriptFile!) : string.Empty);

            return new AssemblyReferenceResolver(
                source.ReferencesSearchPaths,
                source.FrameworkPath,
                !string.IsNullOrEmpty(scriptFileName) ?
                Path.GetDirectoryName(scriptFileName)! : string.Empty);
        }

        /// <summary>
        /// Determines references paths.
        /// </summary>
        protected virtual IEnumerable<Reference> ResolveInterpreterReferences()
        {
            IList<string> unresolvedSourceReferences = new List<string>();
            // Passing false leaves plain assembly names (no .dll and no separator) unresolved, so
            // Python's loader resolves them by name.
            List<Reference> references = ResolveReferencesImpl(unresolvedSourceReferences, false);

            foreach (var reference in unresolvedSourceReferences)
            {
                // References the resolver could not find are offered to the run's handler, and are
                // kept only when it returns a non-empty path.
                if (ScriptRun.OnResolveReference(reference, out string? value)
                    && !string.IsNullOrEmpty(value))
                {
                    references.Add(new Reference(value, true));
                }
            }

            return references;
        }

        /// <inheritdoc cref="ScriptHost.RunCore"/>
        protected override object? RunCore()
        {
            object? result = null;
            try
            {
                result = ExecuteAllScripts();
            }
            finally
            {
                // Runs even when a script throws, so the executed notification is never skipped.
                OnScriptExecuted();
            }

            return result;
        }

        /// <summary>
        /// Gets <see cref="ScriptScope"/> which should be used to execute <see cref="runnableScript"/>.
        /// </summary>
        /// <returns><see cref="ScriptScope"/> instance.</returns>
        protected virtual ScriptScope GetExecutionScope()
        {
            ScriptScope? executionScope = null;

            // BeforeScopeCreated is raised even when a reusable scope is returned and no new scope
            // is created.
            BeforeScopeCreated?.Invoke(this, EventArgs.Empty);

            try
            {
                if (ReusableScope != null)
                {
                    executionScope = ReusableScope;
                    return executionScope;
                }

                executionScope = CreateExecutionScope();
                return executionScope;
            }
            finally
            {
                // Runs in finally, so AfterScopeCreated is raised even if scope creation throws;
                // the scope passed is then null.
                AfterScopeCreated?.Invoke(this, new AfterScopeCreatedEventArgs(executionScope!));
            }
        }

        /// <summary>
        /// Gets Python code which should be executed before <see cref="runnableScript"/> execution.
        /// </summary>
        /// <returns>Python code.</returns>
        protected virtual string GetStartupScript()
        {
            StringBuilder startupScript = new StringBuilder();

            startupScript.AppendLine(@"import clr");
            // InitializeTypeConverter calls this lambda later to convert an object to an interface
            // type by calling the type.
            startupScript.AppendLine(@"clr.__ConstructorStyleConvert = lambda obj, type : type(obj)");

            foreach (var reference in ResolveInterpreterReferences())
            {
                // The raw string literal keeps backslashes in Windows paths, but a path containing
                // a double quote would end the literal.
                startupScript.AppendLine(@"clr.AddReference(r""" + reference.Value + @""")");
            }

            foreach (var import in Source.Imports)
            {
                // Each import is loaded both as a module and with a star import, so its names can
                // be used with or without the module prefix.
                startupScript.AppendLine(@"import " + import);
                startupScript.AppendLine(@"from " + import + @" import *");
            }

            // A limit of zero or less leaves Python's own recursion limit in place.
            if (RecursionLimit > 0)
            {
                // This only checks for an exact "sys" entry, and when sys is in the imports it has
                // already been imported above.
                if (!Source.Imports.Contains("sys"))
                {
                    startupScript.AppendLine(@"import sys");
                }

                startupScript.AppendLine(string.Format(@"sys.setrecursionlimit({0})", RecursionLimit));
            }

            return startupScript.ToString();
        }

        /// <summary>
        /// Executes the startup script including resolving references, setting the <see cref="RecursionLimit"/> etc.
        /// </summary>
        /// <param name="scope">The current scope.</param>
        protected virtual void RunStartupScript(ScriptScope scope)
        {
            var startupScript = GetStartupScript();
            // The startup code is compiled in file mode because it has several statements.
            var compiledStartupScript = Engine.Compile(startupScript, null, RunFlagType.File);

            Engine.Execute(compiledStartupScript, scope);
        }

        /// <inheritdoc/>
        protected override Task<object?> RunCoreAsync(CancellationToken cancellationToken)
        {
            return Task.Run<object?>(() =>
            {
                return RunCore();
            }, cancellationToken);
        }

        /// <inheritdoc/>
        protected override Task<object?> RunFunctionCoreAsync(
            string functionName,
            object?[]? args,
            CancellationToken cancellationToken)
        {
            return Task.Run<object?>(() =>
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

        /// <inheritdoc />
        protected override int RunProcessCore(IScriptRun scriptRun, object?[]? args, bool wait)
        {
            return this.RunnableScript.RunProcess(this.Engine, args, wait);
        }

        /// <summary>
        /// Gets the Python code used to invoke the specified function of a started module.
        /// </summary>
        /// <param name="argsVariableName">The name of the variable holding the arguments.</param>
        /// <param name="function">The function to invoke.</param>
        /// <param name="args">The function arguments.</param>
        /// <returns>Python code.</returns>
        protected string GetInvocationExpression(string argsVariableName, string function, object?[]? args)
        {
            var codeBuilder = new StringBuilder(function + "(");
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    codeBuilder.Append(string.Format("{0}[{1}]", argsVariableName, i));
                    if (i < args.Length - 1)
                    {
                        codeBuilder.Append(",");
                    }
                }
            }

            codeBuilder.Append(")");
            return codeBuilder.ToString();
        }

        /// <summary>
        /// Invokes the specified function with args which was defined within startup script.
        /// </summary>
        /// <param name="function">The function to invoke.</param>
        /// <param name="args">The function arguments.</param>
        /// <returns>The function return value.</returns>
        protected override object? RunFunctionCore(string function, object?[]? args)
        {
            // A random name in the form "__" plus 32 hex digits keeps the argument list from
            // clashing with names defined by the script.
            string argsVariableName = @"__" + Guid.NewGuid().ToString("N");
            // With two arguments and a function named f this produces "f(__<id>[0],__<id>[1])".
            var expression = GetInvocationExpression(argsVariableName, function, args);
            using (var state = Engine.Gil)
            {
                bool notExecuted;
                lock (syncObject)
                {
                    // Scripts that have not run yet have defined nothing, so the function would
                    // not exist in the scope.
                    notExecuted = lastScriptExecutionScope == null;
                }

                if (notExecuted)
                {
                    // if scripts was not executed earlier, then execute them, so they will create global objects
                    ExecuteAllScripts();
                }

                ScriptScope scope;
                lock (syncObject)
                {
                    scope = lastScriptExecutionScope!;
                }

                scope.Set(argsVariableName, args);
                // The call is evaluated as an expression, so the function's return value becomes
                // the result.
                return Engine.Execute(expression, scope, RunFlagType.Eval);
            }
        }

        /// <summary>
        /// Populates the provided execution scope with additional global items.
        /// </summary>
        /// <param name="scope">The scope to populate with global items.</param>
        protected virtual void AddGlobalItemsToScope(ScriptScope scope)
        {
            foreach (var globalItem in ScriptRun.GlobalItems)
            {
                scope.Set(globalItem.Name, (globalItem as ScriptGlobalItem)?.ToPythonObject() ?? globalItem.Obj);
            }
        }

        /// <summary>
        /// Populates the provided execution scope with additional search paths for the custom modules.
        /// </summary>
        /// <param name="scope">The scope to populate with additional search paths.</param>
        protected virtual void AddSearchPathsToScope(ScriptScope scope)
        {
            foreach (var searchPath in GetModulesSearchPaths())
            {
                scope.AddModuleSearchPath(searchPath);
            }
        }

        /// <summary>
        /// Transforms <paramref name="fileName"/> to the full path.
        /// </summary>
        /// <param name="fileName">Input file name.</param>
        /// <returns>Full path.</returns>
        protected virtual string GetFullPath(string fileName)
        {
            if (Path.IsPathRooted(fileName))
                return Path.GetFullPath(fileName);
            else
                return fileName;
        }

        private IList<string> ResolveReferencePaths(
            IEnumerable<string> sourceReferences,
            IList<string>? unresolvedReferences)
        {
            var references = new List<string>();
            var referenceResolver = CreateReferenceResolver();
            var fileNames = new HashSet<string>();
            // The references list is still empty here, so fileNames starts out empty and the check
            // below always passes.
            foreach (var item in references.Select(Path.GetFileName))
            {
                fileNames.Add(item!);
            }

            foreach (var sourceReference in sourceReferences)
            {
                var resolvedPath = referenceResolver.ResolveReference(
                    sourceReference,
                    string.Empty,
                    true);

                if (!string.IsNullOrEmpty(resolvedPath))
                {
                    if (!fileNames.Contains(Path.GetFileName(resolvedPath)))
                    {
                        // Two resolved paths with the same file name, compared without case, are
                        // treated as one reference, and only the first is kept.
                        if (!references.Any(
                            x => Path.GetFileName(x)
                                .Equals(Path.GetFileName(resolvedPath), StringComparison.OrdinalIgnoreCase)))
                        {
                            references.Add(resolvedPath);
                        }
                    }
                }
                else if (unresolvedReferences != null)
                {
                    unresolvedReferences.Add(sourceReference);
                }
            }

            return references.Distinct().ToArray();
        }

        private List<Reference> ResolveReferencesImpl(
            IList<string> unresolvedReferences,
            bool needFullPaths)
        {
            bool ContainsPathSeparators(string reference)
            {
                return reference.Contains(Path.DirectorySeparatorChar) || reference.Contains(Path.AltDirectorySeparatorChar);
            }

            List<Reference> results = new List<Reference>();
            List<string> rawReferences = new List<string>();

            foreach (var reference in Source.References)
            {
                // When full paths are needed every reference goes to the resolver; otherwise only
                // .dll names and paths do, and the rest are passed to clr.AddReference as they
                // are.
                if (needFullPaths || IsDll(reference) || ContainsPathSeparators(reference))
                {
                    // If the reference has a directory separator and no.dll suffix, then it's probably
                    // a relative path that needs to be resolved otheriwse if we can't resolve it here
                    // then the dynamic loader of python will attempt to resolve it itself and might find
                    // the wrong dll.
                    rawReferences.Add(reference);
                }
                else
                {
                    results.Add(new Reference(reference, false));
                }
            }

            foreach (var path in ResolveReferencePaths(rawReferences, unresolvedReferences))
            {
                results.Add(new Reference(path, true));
            }

            if (Source.ReferencedFrameworks != Framework.None)
            {
                string[] paths;

                string ExtractFileNameWithoutDotnetModifications(string path)
                {
                    // For clr.AddReference by name, a full path is cut down to its file name and
                    // the .dll extension is removed; for example, "C:\\x\\System.Data.dll" becomes
                    // "System.Data".
                    if (needFullPaths)
                        return path;
                    string fileName;
                    if (PathUtilities.IsPathFullyQualified(path))
                        fileName = Path.GetFileName(path);
                    else
                        fileName = path;
                    if (IsDll(fileName))
                        return Path.GetFileNameWithoutExtension(fileName);
                    return fileName;
                }

                Reference CreateReference(string x)
                {
                    return new Reference(ExtractFileNameWithoutDotnetModifications(x), needFullPaths);
                }

                if (Consts.IsNetFramework)
                {
                    paths = GetPathsForDotnetFramework();
                }
                else
                {
                    paths = MinimalDotNetCoreDependenciesService
                    .GetReferences(Source.ReferencedFrameworks, needFullPaths).ToArray();
                }

                results.AddRange(paths.Select(CreateReference));
            }

            return results;

            string[] GetPathsForDotnetFramework()
            {
                var hasCoreApp = (Source.ReferencedFrameworks & Framework.System) != 0;
                var hasWindowsDesktopApp = (Source.ReferencedFrameworks & (Framework.WindowsForms | Framework.Wpf)) != 0;
                TechnologyEnvironment technologyEnvironment;

                // On .NET Framework both flags and the core-only case map to NetFramework; the
                // desktop-only case maps to WpfAndWindowsForms, and neither flag maps to NetFramework.
                if (hasWindowsDesktopApp && hasCoreApp)
                    technologyEnvironment = TechnologyEnvironment.NetFramework;
                else if (hasWindowsDesktopApp && !hasCoreApp)
                    technologyEnvironment = TechnologyEnvironment.WpfAndWindowsForms;
                else if (!hasWindowsDesktopApp && hasCoreApp)
                    technologyEnvironment = TechnologyEnvironment.NetFramework;
                else
                    technologyEnvironment = TechnologyEnvironment.NetFramework;

                var service = DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider();
                return service.GetDefaultAssemblies(technologyEnvironment, null, true);
            }
        }

        private void ResetEngine()
        {
            lock (syncObject)
            {
                engine = null;
                runnableScript = null;
                lastScriptExecutionScope = null;
                pythonThreadId = null;
            }
        }

        private object? ExecuteAllScripts()
        {
            // A changed source needs a full reset; otherwise only the engine state is cleared, so
            // every run starts with a new engine and a new runnable script.
            if (SourceChanged)
                Reset();
            else
                ResetEngine();

            ScriptScope executionScope;
            object? result;

            using (var state = Engine.Gil)
            {
                // The id is recorded before any script code runs, so RequestInterruptMainThread
                // can target this thread during the run.
                pythonThreadId = PythonEngine.GetPythonThreadID();
                lock (syncObject)
                {
                    SetResourceManager();
                }

                executionScope = GetExecutionScope();

                // The startup script runs first, because it loads clr and the references that the
                // type converter and user code need.
                RunStartupScript(executionScope);

                InitializeTypeConverter(executionScope);

                // The trace and output hooks are set after the startup script, so they only
                // observe the callbacks and the user code.
                if (TraceCallback != null)
                {
                    SetTraceCallback(executionScope);
                }

                if (TextOutputCallback != null)
                {
                    SetTextOutputCallback(executionScope);
                }

                PreRunAction?.Invoke(executionScope);

                result = RunnableScript.Execute(Engine, executionScope);

                PostRunAction?.Invoke(executionScope);

                lock (syncObject)
                {
                    // This is stored only after a run that did not throw, so a failed run leaves
                    // RunFunctionCore with no scope to reuse.
                    lastScriptExecutionScope = executionScope;
                }
            }

            return result;
        }

        private void InitializeTypeConverter(ScriptScope scope)
        {
            PyObject clr = scope.Import("clr");
            clr.SetAttr("Convert", new Func<PyObject, PyObject, PyObject>((PyObject obj, PyObject type) =>
            {
                using (var state = Engine.Gil)
                {
                    var net_type = type.As<Type>();
                    if (net_type.IsInterface)
                        return ((dynamic)clr).__ConstructorStyleConvert(obj, type);
                    else
                        return obj;
                }
            }).ToPython());
        }

        private void SetResourceManager()
        {
            PyObject builtins = Py.Import("builtins");
            builtins.SetAttr("PythonResourceManager", new Func<string, ScriptContext, PythonResourceManager>(
                (name, context) =>
                {
                    return new PythonResourceManager(name, context);
                }).ToPython());
            builtins.SetAttr("scriptContext", new ScriptContext(ScriptRun.ScriptSource.Files).ToPython());
        }

        private void SetTraceCallback(ScriptScope scope)
        {
            scope.Set("__dotnet_trace_callback", TraceCallback!);
            string script =
                @"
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
            Engine.Execute(script, scope, RunFlagType.File);
        }

        private void SetTextOutputCallback(ScriptScope scope)
        {
            scope.Set("__dotnet_text_output_callback", TextOutputCallback!);
            Engine.Execute(@"
import io, sys
class TextOutputCatcher(io.TextIOBase):
    def __init__(self, callback):
        self.callback = callback
    def write(self, value):
        self.callback(value)

textOutputCatcher = TextOutputCatcher(__dotnet_text_output_callback)
sys.stdout = textOutputCatcher
sys.stderr = textOutputCatcher", scope, RunFlagType.File);
        }

        internal static bool IsDll(string x)
        {
            return Path.GetExtension(x).Equals(".dll", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Represents a reference which can be local file path or full file path.
        /// </summary>
        protected class Reference
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Reference"/> class.
            /// </summary>
            /// <param name="value">Reference value which can be local file path or full file path.</param>
            /// <param name="isFullPath">Determines whether reference contains full file path or not.</param>
            public Reference(string value, bool isFullPath)
            {
                Value = value;
                IsFullPath = isFullPath;
            }

            /// <summary>
            /// Gets reference value.
            /// </summary>
            public string Value { get; }

            /// <summary>
            /// Gets a value indicating whether reference contains full file path or not.
            /// </summary>
            public bool IsFullPath { get; }
        }
#pragma warning disable

        [DllImport("kernel32.dll")]
        private static extern IntPtr OpenThread(uint dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll")]
        private static extern bool TerminateThread(IntPtr hThread, uint dwExitCode);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);
    }

}
