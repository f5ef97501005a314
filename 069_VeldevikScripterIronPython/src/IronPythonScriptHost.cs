/*
 * Runs Python scripts for a ScriptRun on a lazily built IronPython engine. Each full run drops the
 * old engine and creates a scope holding the host's global items. It then executes a generated
 * startup script that loads references and imports through clr, runs the script body and keeps
 * that scope. The body comes from a project, a file, code or an expression. Later function calls
 * reuse the kept scope, running everything first when none exists. References become bare assembly
 * names or full paths, framework default assemblies are added, and unresolved references are
 * offered to the ScriptRun.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Python;
using IronPython.Hosting;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public class IronPythonScriptHost : ScriptHost
    {
        /// <summary>
        /// Guards the cached runnable script, the last scope and the reset steps. C# locks are
        /// reentrant, so nested acquisitions by Reset, ResetEngine and ExecuteAllScripts on one
        /// thread do not deadlock.
        /// </summary>
        private readonly object syncObject = new object();

        private ScriptEngine engine;

        private RunnableScript runnableScript;

        /// <summary>
        /// Scope of the latest completed full run, in which RunFunctionCore calls functions; it is
        /// null until a run finishes and again after any reset.
        /// </summary>
        private ScriptScope lastScriptExecutionScope;

        private TracebackDelegate traceCallback;

        public IronPythonScriptHost(IScriptRun scriptRun) : base(scriptRun)
        {
        }

        public ScriptEngine Engine
        {
            get
            {
                // Built on first access after construction or a reset. InitializeEngine then
                // applies the search paths and the current trace callback, so every new engine
                // gets them again.
                if (this.engine is null)
                {
                    this.engine = this.CreateEngine();
                    this.InitializeEngine(this.engine);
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
                this.traceCallback = value;
                // Reading Engine here creates the engine if none exists, so setting the callback
                // also builds and initializes one.
                this.ApplyTraceCallback(this.Engine, this.TraceCallback);
            }
        }

        private RunnableScript RunnableScript
        {
            get
            {
                lock (this.syncObject)
                {
                    // Created once per reset from the current source; ResetEngine clears it, so
                    // the next access reflects a changed source.
                    if (runnableScript is null)
                    {
                        this.runnableScript = this.GetRunnableScript();
                    }

                    return runnableScript;
                }
            }
        }

        private IScriptSource Source => this.ScriptRun.ScriptSource;

        public override bool Compile()
        {
            // When the check is skipped, success is reported with an empty diagnostics list, and
            // nothing is parsed or reset.
            if (this.ScriptRun.ScriptHost.SkipSyntaxErrorCheck)
            {
                this.CompileFailed = false;
                this.CompilerErrors = new ScriptCompilationDiagnostic[0];
                return true;
            }

            // Reset drops the cached runnable script first, so the check parses the source as it
            // is now rather than a stale copy.
            this.Reset();
            var checker = ScriptErrorChecker.CheckErrors(this.RunnableScript);
            this.CompileFailed = checker.IsFailure;
            this.CompilerErrors = checker.Diagnostics.ToArray();
            return base.Compile();
        }

        public override void Reset()
        {
            lock (this.syncObject)
            {
                this.ResetEngine();
                base.Reset();
            }
        }

        public override IList<string> ResolveReferences(IList<string> unresolvedReferences)
        {
            // Passing needFullPaths as true sends every reference through the resolver, so each
            // result is a full path. References the resolver cannot find are appended to
            // unresolvedReferences.
            return this.ResolveReferencesImpl(unresolvedReferences, true)
                .Select(x => x.Value).ToArray();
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
            engine.SetSearchPaths(this.GetModulesSearchPaths().ToArray());

            this.ApplyTraceCallback(engine, this.TraceCallback);
        }

        protected virtual IEnumerable<string> GetModulesSearchPaths()
        {
            return this.Source.ModulesSearchPaths;
        }

        protected virtual ScriptEngine CreateEngine()
        {
            // PrivateBinding lets scripts reach non-public .NET members, and Debug turns on the
            // engine's debug mode.
            return Python.CreateEngine(new Dictionary<string, object>
            {
                { "Debug", true },
                { "PrivateBinding", true }
            });
        }

        protected virtual AssemblyReferenceResolver CreateReferenceResolver()
        {
            var source = this.ScriptRun.ScriptSource;
            // The resolver's base directory comes from the project file if there is one, else from
            // the script file, else it is empty; for C:\p\app.pyproj it is C:\p.
            var sourcePath = source.HasProject
                ? Path.GetFullPath(source.ProjectFileName)
                : (source.HasScriptFile
                    ? Path.GetFullPath(source.ScriptFile)
                    : string.Empty);
            var result = new AssemblyReferenceResolver(
                source.ReferencesSearchPaths,
                source.FrameworkPath,
                !string.IsNullOrEmpty(sourcePath) ? Path.GetDirectoryName(sourcePath) : string.Empty);

            return result;
        }

        protected virtual IEnumerable<Reference> ResolveInterpereterReferences()
        {
            var unresolvedReferences = new List<string>();
            // Bare assembly names pass through unchanged. Each reference the resolver cannot find
            // is offered to ScriptRun.OnResolveReference, and its answer is added as a full path
            // only if the call returns true with a non-empty path; otherwise the reference is
            // dropped.
            var result = this.ResolveReferencesImpl(unresolvedReferences, false);
            foreach (var reference in unresolvedReferences)
            {
                if (this.ScriptRun.OnResolveReference(reference, out var rreference))
                {
                    if (!string.IsNullOrEmpty(rreference))
                        result.Add(new Reference(rreference, true));
                }
            }

            return result;
        }

        protected override object RunCore()
        {
            object result = null;
            try
            {
                result = this.ExecuteAllScripts();
            }
            finally
            {
                // Runs in finally, so OnScriptExecuted is raised even when a script throws.
                this.OnScriptExecuted();
            }

            return result;
        }

        protected virtual ScriptScope GetExecutionScope()
        {
            var executionScope = this.Engine.CreateScope();
            // Global items become scope variables, so scripts see each object under its Name.
            this.AddGlobalItemsToScope(executionScope);
            return executionScope;
        }

        protected virtual string GetStartupScript()
        {
            var startupScriptBuilder = new StringBuilder();
            // clr must be imported first, because the reference lines below call it.
            startupScriptBuilder.AppendLine("import clr");

            var references = this.ResolveInterpereterReferences();
            foreach (var reference in references)
            {
                // Full paths use AddReferenceToFileAndPath and bare names use AddReference. Raw
                // strings keep backslashes literal, so C:\libs\a.dll is written as
                // r"C:\libs\a.dll".
                if (reference.IsFullPath)
                {
                    startupScriptBuilder.AppendLine($"clr.AddReferenceToFileAndPath(r\"{reference.Value}\")");
                }
                else
                {
                    startupScriptBuilder.AppendLine($"clr.AddReference(r\"{reference.Value}\")");
                }
            }

            foreach (var import in this.Source.Imports)
            {
                // Each import gets two lines: import System binds the namespace itself, and from
                // System import * also puts its members into the scope.
                startupScriptBuilder.AppendLine($"import {import}");
                startupScriptBuilder.AppendLine($"from {import} import *");
            }

            return startupScriptBuilder.ToString();
        }

        protected virtual void RunStartupScript(ScriptScope scope)
        {
            var startupScript = this.GetStartupScript();
            this.Engine.Execute(startupScript, scope);
        }

        protected override Task<object> RunCoreAsync(CancellationToken cancellationToken)
        {
            // The token only stops the task if it is canceled before the task starts; a script
            // that is already running is not interrupted.
            return Task.Run(() => { return this.RunCore(); }, cancellationToken);
        }

        protected override Task<object> RunFunctionCoreAsync(
            string functionName,
            object[] args,
            CancellationToken cancellationToken)
        {
            return Task.Run(
                () =>
                {
                    try
                    {
                        return this.RunFunction(functionName, args);
                    }
                    finally
                    {
                        // OnScriptExecuted fires after the call whether it returns or throws.
                        this.OnScriptExecuted();
                    }
                }, cancellationToken);
        }

        protected override int RunProcessCore(IScriptRun scriptRun, string assemblyLocation, object[] args, bool wait)
        {
            throw new NotSupportedException();
        }

        protected override object RunFunctionCore(string function, object[] args)
        {
            string expression;
            ScriptScope executionScope;
            lock (this.syncObject)
            {
                // Functions exist only after the script body has run, so the first call triggers a
                // full run that fills lastScriptExecutionScope.
                if (this.lastScriptExecutionScope is null)
                {
                    this.ExecuteAllScripts();
                }

                executionScope = this.lastScriptExecutionScope;
                // A fresh name, made of two underscores and 32 hex digits, keeps the argument
                // array from clashing with script variables.
                var argsVariableName = $"__{Guid.NewGuid():N}";

                // For function f and two arguments this yields f(__name[0],__name[1]), and with no
                // arguments it yields f(). The function text is inserted as is, so a dotted name
                // such as obj.run also works.
                string GetInvokationExpression()
                {
                    var sb = new StringBuilder($"{function}(");
                    for (var i = 0; i < args.Length; i++)
                    {
                        sb.Append($"{argsVariableName}[{i}]");
                        if (i < args.Length - 1)
                            sb.Append(",");
                    }

                    sb.Append(")");
                    return sb.ToString();
                }

                executionScope.SetVariable(argsVariableName, args);
                expression = GetInvokationExpression();
            }

            // The lock is held only while the scope and the expression are prepared; the call
            // itself runs after it is released.
            return this.Engine.Execute(expression, executionScope);
        }

        protected virtual void AddGlobalItemsToScope(ScriptScope scope)
        {
            foreach (var globalItem in this.ScriptRun.GlobalItems)
            {
                // SetVariable overwrites, so when two items share a Name the later one wins.
                scope.SetVariable(globalItem.Name, globalItem.Obj);
            }
        }

        private IList<string> ResolveReferencePaths(
            IEnumerable<string> sourceReferences,
            IList<string> unresolvedReferences)
        {
            var result = new List<string>();
            var referenceResolver = this.CreateReferenceResolver();
            var addedReferences = new HashSet<string>();
            foreach (var result_file_name in result.Select(Path.GetFileName))
            {
                addedReferences.Add(result_file_name);
            }

            foreach (var sourceReference in sourceReferences)
            {
                var resolvedReference = referenceResolver.ResolveReference(sourceReference, string.Empty, true);
                if (!string.IsNullOrEmpty(resolvedReference))
                {
                    if (!addedReferences
                        .Contains(Path.GetFileName(resolvedReference)))
                    {
                        // Deduplicates by file name, ignoring case: if C:\a\x.dll is already kept,
                        // D:\b\X.DLL is skipped, so the first path found for an assembly file
                        // wins.
                        if (!result.Any(x => Path.GetFileName(x)
                            .Equals(Path.GetFileName(resolvedReference), StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Add(resolvedReference);
                        }
                    }
                }
                else if (unresolvedReferences != null)
                {
                    // Resolution failures are reported only when the caller passes a list; with a
                    // null list they are dropped.
                    unresolvedReferences.Add(sourceReference);
                }
            }

            return result.Distinct().ToArray();
        }

        private List<Reference> ResolveReferencesImpl(
            IList<string> unresolvedReferences,
            bool needFullPaths)
        {
            static bool ContainsPathSeparators(string value)
            {
                return value.Contains(Path.DirectorySeparatorChar) || value.Contains(Path.AltDirectorySeparatorChar);
            }

            var result = new List<Reference>();
            var sourceReferences = new List<string>();
            foreach (var reference in this.Source.References)
            {
                // When needFullPaths is false, a plain assembly name such as System.Xml is kept as
                // a name for clr.AddReference, while file names and path-like entries go to the
                // resolver.
                if (needFullPaths || IsDll(reference) || ContainsPathSeparators(reference))
                {
                    sourceReferences.Add(reference);
                }
                else
                {
                    result.Add(new Reference(reference, false));
                }
            }

            var resolvedReferences = this.ResolveReferencePaths(sourceReferences, unresolvedReferences);
            foreach (var resolvedReference in resolvedReferences)
            {
                result.Add(new Reference(resolvedReference, true));
            }

            // Default assemblies are added only when some framework flag is set. The flags map to
            // a technology the same way as in ScriptCodeEnvironment.
            if (this.Source.ReferencedFrameworks != 0)
            {
                string[] GetNeededDefaultAssemblies()
                {
                    var netFrameworkIsIncluded =
                        (this.Source.ReferencedFrameworks & Framework.NetFramework) != 0;
                    var netCoreFrameworkIsIncluded =
                        (this.Source.ReferencedFrameworks & Framework.NetCore) != 0;

                    TechnologyEnvironment technology;

                    if (netCoreFrameworkIsIncluded && netFrameworkIsIncluded)
                    {
                        technology = TechnologyEnvironment.CrossPlatform;
                    }
                    else if (netCoreFrameworkIsIncluded && !netFrameworkIsIncluded)
                    {
                        technology = TechnologyEnvironment.DotNetCore;
                    }
                    else if (!netCoreFrameworkIsIncluded && netFrameworkIsIncluded)
                    {
                        technology = TechnologyEnvironment.NetFramework;
                    }
                    else
                    {
                        technology = TechnologyEnvironment.Unknown;
                    }

                    var defaultAssembliesProvider =
                        DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider();
                    var result = defaultAssembliesProvider.GetDefaultAssemblies(technology);
                    return result;
                }

                Reference CreateReference(string path)
                {
                    string GetReferenceValue()
                    {
                        if (needFullPaths)
                        {
                            return path;
                        }

                        // Without full paths a default assembly is reduced to its name:
                        // C:\ref\System.Core.dll becomes System.Core, and mscorlib stays mscorlib.
                        var fileName = PathUtilities.IsPathFullyQualified(path) ? Path.GetFileName(path) : path;

                        return IsDll(fileName) ? Path.GetFileNameWithoutExtension(fileName) : fileName;
                    }

                    return new Reference(GetReferenceValue(), needFullPaths);
                }

                var neededDefaultAssemblies = GetNeededDefaultAssemblies();
                result.AddRange(neededDefaultAssemblies.Select(x => CreateReference(x)));
            }

            return result;
        }

        private RunnableScript GetRunnableScript()
        {
            // A project or script file runs only its startup file if one is set, and otherwise all
            // listed files in order. Code is preferred over an expression when both exist.
            if (this.Source.HasProject || this.Source.HasScriptFile)
            {
                IEnumerable<string> files;
                if (this.Source.StartupFile != null)
                {
                    IList<string> startupFile = new[] { this.Source.StartupFile };
                    files = startupFile;
                }
                else
                {
                    files = this.Source.Files;
                }

                // Paths are made absolute against the current directory at the time the runnable
                // script is built.
                return new FileRunnableScript(files.Select(x => Path.GetFullPath(x)));
            }
            else if (this.Source.HasScriptCode)
            {
                return new InMemoryRunnableScript(this.Source.ScriptCode);
            }
            else if (this.Source.HasExpression)
            {
                return new InMemoryRunnableScript(this.Source.Expression);
            }

            throw new InvalidOperationException("Script source has no script defined. Use one of " +
                                                "Source.FromXXX() methods to load script into the source.");
        }

        private void ResetEngine()
        {
            lock (this.syncObject)
            {
                this.engine = null;
                this.runnableScript = null;
                this.lastScriptExecutionScope = null;
            }
        }

        private object ExecuteAllScripts()
        {
            // A changed source needs the full base reset; otherwise only the engine state is
            // dropped. Either way, every run starts on a fresh engine with a fresh scope.
            if (this.SourceChanged)
            {
                this.Reset();
            }
            else
            {
                this.ResetEngine();
            }

            ScriptScope executionScope;
            ScriptEngine currentEngine;
            RunnableScript currentScript;
            // Scope setup and the startup script run under the lock, but the script body runs
            // outside it, so the lock is not held while the script runs.
            lock (this.syncObject)
            {
                executionScope = this.GetExecutionScope();
                this.RunStartupScript(executionScope);
                currentEngine = this.Engine;
                currentScript = this.RunnableScript;
            }

            var result = currentScript.Execute(currentEngine, executionScope);
            lock (this.syncObject)
            {
                // The scope is stored only after the body returns. If the body throws,
                // lastScriptExecutionScope stays null and the next function call reruns
                // everything.
                this.lastScriptExecutionScope = executionScope;
            }

            return result;
        }

        internal static bool IsDll(string x)
        {
            // The check ignores case, so A.DLL counts; only the extension is checked, not whether
            // the file exists.
            return Path.GetExtension(x).Equals(".dll", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A reference value is either a full path or a bare assembly name, and IsFullPath picks
        /// which clr call the startup script uses.
        /// </summary>
        protected class Reference
        {
            public Reference(string value, bool isFullPath)
            {
                this.Value = value;
                this.IsFullPath = isFullPath;
            }

            public string Value { get; }

            public bool IsFullPath { get; }
        }
    }
}
