/*
 * Hosts IronPython runs of a script source. A ScriptEngine is built lazily with Debug and
 * PrivateBinding options, existing search paths and the current trace callback. A RunnableScript
 * is chosen from the source, and it runs in a scope holding the global items after a generated
 * startup script has added CLR references, imports and the recursion limit. Compile only parses
 * through ScriptErrorChecker. RunFunctionCore calls a function in the scope left by the last full
 * run. The engine, runnable script and last scope are guarded by syncObject and cleared together
 * by ResetEngine, which every full run calls first, so each run rebuilds them. Script output is
 * forwarded as text through a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Common.Python;
using Veldevik.Scripter.Common;
using IronPython.Hosting;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public class IronPythonScriptHost : ScriptHost
    {
        /// <summary>
        /// Each new host copies this into RecursionLimit. It stays 0 unless assigned, and a limit
        /// of 0 or less adds no setrecursionlimit call to the startup script.
        /// </summary>
        public static int DefaultRecursionLimit;

        /// <summary>
        /// Guards engine, runnableScript and lastScriptExecutionScope, which are read, built and
        /// cleared together.
        /// </summary>
        private readonly object syncObject = new object();

        private ScriptEngine engine;

        private RunnableScript runnableScript;

        /// <summary>
        /// This is the scope of the last ExecuteAllScripts that finished without throwing, and
        /// RunFunctionCore evaluates calls in it.
        /// </summary>
        private ScriptScope lastScriptExecutionScope;

        /// <summary>
        /// Created once per host and given to each new engine as its output, so it outlives engine
        /// resets.
        /// </summary>
        private TextOutputStreamWriter streamWriter;

        /// <summary>
        /// Kept here so that engines created after the setter ran still get the callback in
        /// InitializeEngine.
        /// </summary>
        private TracebackDelegate traceCallback;

        public IronPythonScriptHost(IScriptRun scriptRun)
            : base(scriptRun)
        {
            streamWriter = new TextOutputStreamWriter(this);
        }

        /// <summary>
        /// Raised every time GetExecutionScope runs, including when ReusableScope is returned.
        /// </summary>
        public event EventHandler BeforeScopeCreated;

        public override int RecursionLimit { get; set; } = DefaultRecursionLimit;

        public ScriptEngine Engine
        {
            get
            {
                // After ResetEngine sets the field to null, the next read builds and initializes a
                // fresh engine.
                if (engine == null)
                {
                    engine = CreateEngine();
                    InitializeEngine(engine);
                }

                return engine;
            }
        }

        public override TracebackDelegate TraceCallback
        {
            get
            {
                return traceCallback;
            }

            set
            {
                traceCallback = value;
                // Reading Engine here creates the engine if none exists yet, so setting the
                // callback has that side effect.
                ApplyTraceCallback(Engine, TraceCallback);
            }
        }

        public override TextOutputDelegate TextOutputCallback { get; set; }

        public ScriptScope LastScriptExecutionScope => lastScriptExecutionScope;

        /// <summary>
        /// When this is set, GetExecutionScope returns it as is, so global items are not added to
        /// it again.
        /// </summary>
        public ScriptScope ReusableScope { get; set; }

        /// <summary>
        /// A MemoryStream that decodes each written chunk with Encoding.Default and passes the text
        /// to the host's TextOutputCallback, then keeps the bytes as well. Each chunk is decoded on
        /// its own.
        /// </summary>
        protected class TextOutputStreamWriter : MemoryStream
        {
            private IronPythonScriptHost scriptHost;

            public TextOutputStreamWriter(IronPythonScriptHost scriptHost)
            {
                this.scriptHost = scriptHost;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // The callback is looked up on every write, so changing TextOutputCallback takes
                // effect without registering the stream again.
                TextOut(Encoding.Default.GetString(buffer, offset, count));

                base.Write(buffer, offset, count);
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                TextOut(Encoding.Default.GetString(buffer, offset, count));

                return base.WriteAsync(buffer, offset, count, cancellationToken);
            }

            public override void WriteByte(byte value)
            {
                TextOut(Encoding.Default.GetString(new[] { value }));
                base.WriteByte(value);
            }

            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                TextOut(Encoding.Default.GetString(buffer, offset, count));

                return base.BeginWrite(buffer, offset, count, callback, state);
            }

            private void TextOut(string text)
            {
                if (scriptHost.TextOutputCallback != null)
                    scriptHost.TextOutputCallback(text);
            }
        }

        /// <summary>
        /// A reference for the startup script. When IsFullPath is true, Value is a file path passed
        /// to clr.AddReferenceToFileAndPath; otherwise it is a name passed to clr.AddReference.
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

        private RunnableScript RunnableScript
        {
            get
            {
                lock (syncObject)
                {
                    if (runnableScript == null)
                    {
                        // Built once and cached until ResetEngine clears it. GetRunnableScript
                        // throws InvalidOperationException when the source defines nothing to run.
                        runnableScript = GetRunnableScript();
                    }

                    return runnableScript;
                }
            }
        }

        private IScriptSource Source => ScriptRun.ScriptSource;

        public override bool Compile()
        {
            // With the check skipped, the result is reported as success with no diagnostics, and
            // base.Compile is not called.
            if (ScriptRun.ScriptHost.SkipSyntaxErrorCheck)
            {
                CompileFailed = false;
                CompilerErrors = new ScriptCompilationDiagnostic[0];
                return true;
            }

            // Reset discards the cached runnable script, so the check sees the current source.
            Reset();

            try
            {
                // The sources are only parsed by a separate engine, and nothing is executed.
                var result = ScriptErrorChecker.CheckErrors(RunnableScript);

                CompileFailed = result.IsFailure;
                CompilerErrors = result.Diagnostics.ToArray();
            }
            catch (InvalidOperationException ex)
            {
                // This catches the no-script exception from GetRunnableScript. When the message is
                // empty, CompileFailed and CompilerErrors keep their earlier values.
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

        public override void Reset()
        {
            // ResetEngine takes the same lock again, which a Monitor allows on the thread that
            // already holds it.
            lock (syncObject)
            {
                ResetEngine();
                base.Reset();
            }
        }

        public override IList<string> ResolveReferences(IList<string> unresolvedReferences)
        {
            // With needFullPaths set, every source reference goes through path resolution, and the
            // ones that cannot be resolved are appended to the caller's list.
            return ResolveReferencesImpl(unresolvedReferences, true)
                .Select(x => x.Value).ToArray();
        }

        public virtual ScriptScope CreateExecutionScope(bool addGlobalItems = true)
        {
            ScriptScope scope = Engine.CreateScope();

            if (addGlobalItems)
            {
                // Global items are set in ScriptRun.GlobalItems order, so a later item with the
                // same name overwrites an earlier one.
                AddGlobalItemsToScope(scope);
            }

            return scope;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && streamWriter != null)
            {
                streamWriter.Dispose();
                streamWriter = null;
            }
        }

        protected virtual string GenerateExpressionCode(string expression)
        {
            return expression;
        }

        protected void ApplyTraceCallback(ScriptEngine engine, TracebackDelegate traceCallback)
        {
            Python.SetTrace(engine, traceCallback);
        }

        protected virtual void InitializeEngine(ScriptEngine engine)
        {
            // This keeps only search paths that exist as directories and skips ".". The engine's
            // own paths come first, so they are searched before module paths. For example,
            // defaults [".", "C:\Lib"] and modules ["C:\Gone", "D:\Mods"], where only C:\Lib and
            // D:\Mods exist, give [C:\Lib, D:\Mods].
            IList<string> searchPaths = new List<string>();

            foreach (string path in engine.GetSearchPaths())
            {
                if (path != ".")
                {
                    if (Directory.Exists(path))
                        searchPaths.Add(path);
                }
            }

            IList<string> modulesSearchPaths = new List<string>();

            foreach (string path in GetModulesSearchPaths())
            {
                if (path != ".")
                {
                    if (Directory.Exists(path))
                        modulesSearchPaths.Add(path);
                }
            }

            engine.SetSearchPaths(searchPaths.Concat(modulesSearchPaths).ToArray());

            // A callback set before the engine existed is attached here.
            ApplyTraceCallback(engine, TraceCallback);
        }

        protected virtual IEnumerable<string> GetModulesSearchPaths()
        {
            return Source.ModulesSearchPaths;
        }

        protected virtual ScriptEngine CreateEngine()
        {
            return Python.CreateEngine(new Dictionary<string, object>()
            {
                { "Debug", true },
                { "PrivateBinding", true },
            });
        }

        protected virtual AssemblyReferenceResolver CreateReferenceResolver()
        {
            IScriptSource source = this.ScriptRun.ScriptSource;

            // Relative references resolve against the folder of the project file if there is one,
            // otherwise the script file, otherwise an empty base directory.
            string fileName = source.HasProject ? Path.GetFullPath(source.ProjectFileName) : source.HasScriptFile ? Path.GetFullPath(source.ScriptFile) : string.Empty;

            return new AssemblyReferenceResolver(source.ReferencesSearchPaths, source.FrameworkPath, !string.IsNullOrEmpty(fileName) ? Path.GetDirectoryName(fileName) : string.Empty);
        }

        protected virtual IEnumerable<Reference> ResolveInterpereterReferences()
        {
            IList<string> unresolvedReferences = new List<string>();
            // With needFullPaths false, bare names such as "System.Xml" are left as name
            // references, and only entries that look like files are resolved.
            var result = ResolveReferencesImpl(unresolvedReferences, false);

            foreach (var reference in unresolvedReferences)
            {
                // The run gets one more chance to resolve each leftover reference. Entries it
                // rejects, or resolves to an empty path, are dropped without an error.
                if (ScriptRun.OnResolveReference(reference, out string resolvedPath))
                {
                    if (!string.IsNullOrEmpty(resolvedPath))
                        result.Add(new Reference(resolvedPath, true));
                }
            }

            return result;
        }

        protected override object RunCore()
        {
            object result = null;

            try
            {
                result = ExecuteAllScripts();
            }
            finally
            {
                // OnScriptExecuted runs even when the script throws, and the exception still
                // reaches the caller.
                OnScriptExecuted();
            }

            return result;
        }

        protected virtual ScriptScope GetExecutionScope()
        {
            BeforeScopeCreated?.Invoke(this, EventArgs.Empty);

            if (ReusableScope != null)
            {
                return ReusableScope;
            }

            return CreateExecutionScope();
        }

        protected virtual string GetStartupScript()
        {
            // An example: a full-path reference C:\L\A.dll, Imports ["System"] and RecursionLimit
            // 500 produce "import clr", clr.AddReferenceToFileAndPath(r"C:\L\A.dll"), "import
            // System", "from System import *", "import sys" and "sys.setrecursionlimit(500)".
            // Values are placed inside raw string literals as they are.
            StringBuilder code = new StringBuilder();

            code.AppendLine("import clr");

            IEnumerable<Reference> references = ResolveInterpereterReferences();

            foreach (Reference reference in references)
            {
                if (reference.IsFullPath)
                {
                    code.AppendLine("clr.AddReferenceToFileAndPath(r\"" + reference.Value + "\")");
                }
                else
                {
                    code.AppendLine("clr.AddReference(r\"" + reference.Value + "\")");
                }
            }

            foreach (string import in Source.Imports)
            {
                code.AppendLine("import " + import);
                code.AppendLine("from " + import + " import *");
            }

            if (RecursionLimit > 0)
            {
                // The check matches only an entry that is exactly "sys".
                if (!Source.Imports.Contains("sys"))
                    code.AppendLine("import sys");
                code.AppendLine($"sys.setrecursionlimit({RecursionLimit})");
            }

            return code.ToString();
        }

        protected virtual void SetTextOutputCallback(ScriptEngine engine)
        {
            // Every engine writes to the same stream, whose TextOut forwards text only while a
            // callback is set.
            engine.Runtime.IO.SetOutput(streamWriter, Encoding.Default);
        }

        protected virtual void RunStartupScript(ScriptScope scope)
        {
            string code = GetStartupScript();
            // It runs in the script's own scope, so the references and imports are visible to the
            // script.
            Engine.Execute(code, scope);
        }

        protected override Task<object> RunCoreAsync(CancellationToken cancellationToken)
        {
            // As with Task.Run, the token only stops a run that has not started yet, and RunCore
            // itself does not observe it.
            return Task.Run(() => RunCore(), cancellationToken);
        }

        protected override Task<object> RunFunctionCoreAsync(string functionName, object[] args, CancellationToken cancellationToken)
        {
            return Task.Run(
                () =>
                {
                    try
                    {
                        return RunFunction(functionName, args);
                    }
                    finally
                    {
                        // The finally sits inside the task, so OnScriptExecuted follows the
                        // function call even when it throws.
                        OnScriptExecuted();
                    }
                },
                cancellationToken);
        }

        protected override int RunProcessCore(IScriptRun scriptRun, string assemblyLocation, object[] args, bool wait)
        {
            throw new NotSupportedException();
        }

        protected string GetInvocationExpression(string argsVariableName, string function, object[] args)
        {
            // The function text is used as given, and each argument becomes an index into the args
            // variable. For example, "f" with variable "__v" and three arguments gives
            // "f(__v[0],__v[1],__v[2])", while null or empty args give "f()".
            var builder = new StringBuilder(function + "(");

            if (args != null)
            {
                for (int index = 0; index < args.Length; index++)
                {
                    builder.Append($"{argsVariableName}[{index}]");
                    if (index < args.Length - 1)
                    {
                        builder.Append(",");
                    }
                }
            }

            builder.Append(")");
            return builder.ToString();
        }

        protected override object RunFunctionCore(string function, object[] args)
        {
            // The "N" format gives 32 hex digits with no dashes, which makes the name a valid
            // Python identifier that is unlikely to clash with script names. The variable is left
            // in the scope after the call.
            string variableName = "__" + Guid.NewGuid().ToString("N");

            string expr = GetInvocationExpression(variableName, function, args);
            ScriptScope scope;
            lock (syncObject)
            {
                // If no full run has finished yet, all scripts run first so the function exists.
                // If that run throws, the exception propagates from here.
                if (lastScriptExecutionScope == null)
                {
                    ExecuteAllScripts();
                }

                scope = lastScriptExecutionScope;
                scope.SetVariable(variableName, args);
            }

            // The call runs outside the lock, so other callers are not blocked while it executes.
            return Engine.Execute(expr, scope);
        }

        protected virtual void AddGlobalItemsToScope(ScriptScope scope)
        {
            foreach (IScriptGlobalItem globalItem in this.ScriptRun.GlobalItems)
            {
                scope.SetVariable(globalItem.Name, globalItem.Obj);
            }
        }

        protected virtual string GetFullPath(string fileName)
        {
            // A rooted path is normalized. A relative one is returned unchanged and is not
            // resolved against the current directory.
            if (Path.IsPathRooted(fileName))
            {
                return Path.GetFullPath(fileName);
            }

            return fileName;
        }

        private IList<string> ResolveReferencePaths(IEnumerable<string> sourceReferences, IList<string> unresolvedReferences)
        {
            // Successful resolutions are de-duplicated by file name, ignoring case, and the first
            // one wins. For example, C:\a\Foo.dll and D:\b\foo.dll both resolve, but only the
            // first is kept. References that fail go to unresolvedReferences when that list is not
            // null.
            List<string> resolvedReferences = new List<string>();

            AssemblyReferenceResolver referenceResolver = CreateReferenceResolver();

            HashSet<string> existingFileNames = new HashSet<string>();

            foreach (string fileName in resolvedReferences.Select(Path.GetFileName))
            {
                existingFileNames.Add(fileName);
            }

            foreach (string reference in sourceReferences)
            {
                string resolved = referenceResolver.ResolveReference(reference, string.Empty, true, null);

                if (!string.IsNullOrEmpty(resolved))
                {
                    if (!existingFileNames.Contains(Path.GetFileName(resolved)))
                    {
                        if (!resolvedReferences.Any(x => Path.GetFileName(x).Equals(Path.GetFileName(resolved), StringComparison.OrdinalIgnoreCase)))
                            resolvedReferences.Add(resolved);
                    }
                }
                else
                {
                    if (unresolvedReferences != null)
                        unresolvedReferences.Add(reference);
                }
            }

            return resolvedReferences.Distinct().ToArray();
        }

        internal static bool IsAssembly(string x)
        {
            // Only a ".dll" extension counts, in any letter case, so ".exe" files are not treated
            // as assemblies here.
            return Path.GetExtension(x).Equals(".dll", StringComparison.OrdinalIgnoreCase);
        }

        private List<Reference> ResolveReferencesImpl(IList<string> unresolvedReferences, bool needFullPaths)
        {
            bool ContainsPathSeparators(string value)
            {
                return value.Contains(Path.DirectorySeparatorChar) || value.Contains(Path.AltDirectorySeparatorChar);
            }

            string[] GetDefaultAssemblies()
            {
                // The flag pair is mapped to an environment: both set give WpfAndWindowsForms, one
                // set gives that one, and neither gives System.
                bool hasWinFormsRef = (Source.ReferencedFrameworks & Veldevik.Common.Python.Framework.WindowsForms) != 0;
                bool hasWpfRef = (Source.ReferencedFrameworks & Veldevik.Common.Python.Framework.Wpf) != 0;

                TechnologyEnvironment technologyEnvironment;

                if (hasWpfRef && hasWinFormsRef)
                {
                    technologyEnvironment = TechnologyEnvironment.WpfAndWindowsForms;
                }
                else if (hasWpfRef && !hasWinFormsRef)
                {
                    technologyEnvironment = TechnologyEnvironment.Wpf;
                }
                else if (!hasWpfRef && hasWinFormsRef)
                {
                    technologyEnvironment = TechnologyEnvironment.WindowsForms;
                }
                else
                {
                    technologyEnvironment = TechnologyEnvironment.System;
                }

                return Veldevik.Common.DotNet.DefaultAssemblies.DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider()
                    .GetDefaultAssemblies(technologyEnvironment, null, false);
            }

            Reference CreateReference(string x)
            {
                // For interpreter use, a fully qualified path is cut to its file name and a ".dll"
                // extension is removed, so "C:\x\System.Drawing.dll" becomes "System.Drawing".
                // With needFullPaths set, the path is kept unchanged.
                string GetValue(string path)
                {
                    if (needFullPaths)
                        return path;

                    string fileName = PathUtilities.IsPathFullyQualified(path) ? Path.GetFileName(path) : path;

                    if (IsAssembly(fileName))
                    {
                        return Path.GetFileNameWithoutExtension(fileName);
                    }

                    return fileName;
                }

                return new Reference(GetValue(x), needFullPaths);
            }

            var result = new List<Reference>();

            var assemblies = new List<string>();

            foreach (var reference in Source.References)
            {
                // Entries ending in ".dll" or containing a directory separator are resolved to
                // paths. Other entries stay plain names for clr.AddReference unless full paths
                // were requested.
                if (needFullPaths || IsAssembly(reference) || ContainsPathSeparators(reference))
                {
                    assemblies.Add(reference);
                }
                else
                {
                    result.Add(new Reference(reference, false));
                }
            }

            var resolvedAssemblies = ResolveReferencePaths(assemblies, unresolvedReferences);

            foreach (var resolvedAssembly in resolvedAssemblies)
            {
                result.Add(new Reference(resolvedAssembly, true));
            }

            // Default framework assemblies are added only when some framework flag is set, after
            // the source's own references.
            if (Source.ReferencedFrameworks != Veldevik.Common.Python.Framework.None)
            {
                var assemblyList = GetDefaultAssemblies();
                result.AddRange(assemblyList.Select(x => CreateReference(x)));
            }

            return result;
        }

        private RunnableScript GetRunnableScript()
        {
            // A project or script file takes precedence over script code, which takes precedence
            // over an expression. A StartupFile replaces the whole file list.
            if (Source.HasProject || Source.HasScriptFile)
            {
                var innerScriptRun = this.ScriptRun;

                IEnumerable<string> fileNames;

                if (Source.StartupFile != null)
                {
                    fileNames = new string[] { Source.StartupFile };
                }
                else
                {
                    fileNames = Source.Files.Select(x => GetFullPath(x));
                }

                // Source.ScriptCode is passed along, and FileRunnableScript runs it instead of the
                // file contents when both are present.
                return new FileRunnableScript(innerScriptRun, fileNames, Source.ScriptCode);
            }

            if (Source.HasScriptCode)
            {
                return new InMemoryRunnableScript(Source.ScriptCode);
            }

            if (Source.HasExpression)
            {
                return new InMemoryRunnableScript(Source.Expression);
            }

            throw new InvalidOperationException("Script source has no script defined.");
        }

        private void ResetEngine()
        {
            lock (syncObject)
            {
                engine = null;
                runnableScript = null;
                lastScriptExecutionScope = null;
            }
        }

        private object ExecuteAllScripts()
        {
            // When the source changed, the base state is reset as well as the engine. Either way,
            // each run starts on a new engine, runnable script and scope.
            if (SourceChanged)
            {
                Reset();
            }
            else
            {
                ResetEngine();
            }

            ScriptScope scope;
            ScriptEngine currentEngine;
            RunnableScript currentScript;

            lock (syncObject)
            {
                // Scope creation goes through Engine, so the new engine is built at this point.
                scope = GetExecutionScope();

                // The resource manager is installed before the startup script, so the builtins
                // exist when any script code runs.
                SetResourceManager();

                RunStartupScript(scope);

                currentEngine = Engine;
                currentScript = RunnableScript;
            }

            if (TextOutputCallback != null)
            {
                SetTextOutputCallback(currentEngine);
            }

            // The script runs outside the lock. If it throws, lastScriptExecutionScope stays null
            // because ResetEngine cleared it.
            object result = currentScript.Execute(currentEngine, scope);

            lock (syncObject)
            {
                lastScriptExecutionScope = scope;
            }

            return result;
        }

        private void SetResourceManager()
        {
            // Values placed in the builtins module can be reached by name from every module, not
            // only the main scope.
            ScriptScope builtinModule = Python.GetBuiltinModule(Engine);

            builtinModule.SetVariable(
                "PythonResourceManager",
                new Func<string, ScriptContext, PythonResourceManager>((name, context) =>
                new PythonResourceManager(name, context)));
            builtinModule.SetVariable(
                "scriptContext",
                new ScriptContext(ScriptRun.ScriptSource.Files));
        }
    }
}
