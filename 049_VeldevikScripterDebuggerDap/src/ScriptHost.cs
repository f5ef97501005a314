/*
 * Base for script hosts. It decides when the script source needs compiling, compiles on demand
 * before each kind of run, and forwards lifecycle notifications to the owning IScriptRun, which
 * raises the matching events. Change detection compares the live source with a clone taken after a
 * successful compile or a synchronous run; Reset drops that clone to force a recompile. Derived
 * classes supply execution through the abstract core methods and may override output naming and
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Abstract implementation of the <see cref="IScriptHost"/> interface.
    /// </summary>
    public abstract class ScriptHost : IScriptHost
    {
        private IScriptRun scriptRun;
        /// <summary>
        /// Snapshot of the source after the last successful compile or synchronous run; null makes
        /// SourceChanged true.
        /// </summary>
        private IScriptSource lastScriptSource;
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no dashes), fixed for this host and used as the
        /// output name when the source has no project.
        /// </summary>
        private string outputGeneratedName;
        private string outputFileName;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ScriptHost(IScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
            outputGeneratedName = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The finalizer passes false so overrides skip managed cleanup; Dispose() suppresses it
        /// after a full Dispose(true).
        /// </summary>
        ~ScriptHost()
        {
            Dispose(false);
        }

        /// <inheritdoc />
        public IScriptRun ScriptRun => scriptRun;

        /// <inheritdoc />
        public ScriptCompilationDiagnostic[] CompilerErrors { get; protected internal set; }

        /// <inheritdoc />
        public bool CompileFailed { get; protected internal set; }

        /// <inheritdoc />
        public string ModulesDirectoryPath { get; set; }

        /// <inheritdoc />
        public virtual bool Compiled => !SourceChanged;

        /// <summary>
        /// Read by DapScriptHost.Compile to skip its input-file check.
        /// </summary>
        public bool SkipSyntaxErrorCheck { get; set; }

        /// <summary>
        /// Gets a value indicating whether a <see cref="ScriptSource"/> was changed since the last successful compilation.
        /// </summary>
        protected bool SourceChanged
        {
            get
            {
                IScriptSource source = ScriptRun.ScriptSource;
                // True when the source flags itself changed, when no snapshot exists (a new host
                // or after Reset), or when HasBeenModified finds other settings or newer file
                // times than the snapshot.
                return source.Changed || lastScriptSource == null || source.HasBeenModified(lastScriptSource);
            }
        }

        /// <summary>
        /// Gets the exe module path.
        /// </summary>
        public string ExecutableModulePath =>
            Path.Combine(OutputPath, OutputFileName);

        /// <inheritdoc />
        public string OutputFileName
        {
            // An empty string counts as unset and falls back to GetDefaultOutputFileName.
            get => !string.IsNullOrEmpty(outputFileName) ? outputFileName : GetDefaultOutputFileName();
            set => outputFileName = value;
        }

        /// <summary>
        /// Only null selects the TEMP folder (the platform's temp folder where TEMP is unset); an
        /// empty ModulesDirectoryPath is used as is.
        /// </summary>
        protected string OutputPath => ModulesDirectoryPath ??
                Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(),
                    ScriptConsts.DefaultModuleGeneratedDirectory);

        /// <inheritdoc />
        public virtual bool Compile()
        {
            // The derived Compile sets CompileFailed before calling here, so this only reports and
            // records the result. On success ScriptCompiled fires first, any diagnostics still
            // present are reported, and the source is snapshotted so Compiled stays true until it
            // changes.
            if (!CompileFailed)
            {
                OnScriptCompiled();

                if (CompilerErrors != null && CompilerErrors.Length != 0)
                {
                    OnScriptError(new ScriptErrorEventArgs(CompilerErrors));
                }

                IScriptSource source = ScriptRun.ScriptSource;

                source.Changed = false;
                lastScriptSource = source.Clone() as IScriptSource;
            }
            else
            {
                // No snapshot is taken on failure, so the next run tries to compile again.
                if (CompilerErrors != null && CompilerErrors.Length != 0)
                {
                    OnScriptError(new ScriptErrorEventArgs(CompilerErrors));
                }
            }

            return !CompileFailed;
        }

        /// <inheritdoc/>
        public virtual void Reset()
        {
            lastScriptSource = null;
        }

        /// <inheritdoc/>
        public virtual void Run()
        {
            // Each run entry point compiles only when the source changed; a failed compile ends
            // the call with no action, -1 or null, its errors already reported through
            // ScriptError.
            if (!Compiled)
            {
                if (!Compile())
                {
                    return;
                }
            }

            InternalRun();
        }

        /// <inheritdoc />
        public virtual int RunProcess(string[] args = null, bool wait = true)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    return -1;
                }
            }

            return InternalRunProcess(args, wait);
        }

        /// <inheritdoc/>
        public virtual Task RunAsync(CancellationToken cancellationToken = default)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    // The caller gets null instead of a Task here and must check before awaiting.
                    return null;
                }
            }

            return InternalRunAsync(cancellationToken);
        }

        /// <inheritdoc/>
        public virtual object RunFunction(string functionName, object[] args = null)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    return null;
                }
            }

            return InternalRunFunction(functionName, args);
        }

        /// <inheritdoc/>
        public virtual Task<object> RunFunctionAsync(string function, object[] args = null,
            CancellationToken cancellationToken = default)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    return null;
                }
            }

            return InternalRunMethodAsync(function, args, cancellationToken);
        }

        /// <inheritdoc/>
        public virtual object EvaluateExpression(string expression)
        {
            // FromExpression clears files, project and code before storing the expression, and
            // this method calls neither Compile nor OnScriptRunning. The replaced source no longer
            // equals the snapshot, so a later Run recompiles.
            ScriptRun.ScriptSource.FromExpression(expression);
            return RunCore();
        }

        /// <inheritdoc/>
        public virtual Task<object> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default)
        {
            ScriptRun.ScriptSource.FromExpression(expression);
            return RunCoreAsync(cancellationToken);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract object RunCore();

        protected abstract Task<object> RunCoreAsync(CancellationToken cancellationToken);

        protected abstract int RunProcessCore(IScriptRun scriptRun, string assemblyLocation, object[] args, bool wait);

        protected abstract Task<object> RunFunctionCoreAsync(string functionName, object[] args, CancellationToken cancellationToken);

        protected abstract object RunFunctionCore(string function, object[] args);

        /// <summary>
        /// Finds the referenced assemblies based on the information given in the ReferencePaths property.
        /// </summary>
        public abstract IList<string> ResolveReferences(IList<string> unresolvedReferences);

        /// <summary>
        /// E.g. project file "C:\p\Demo.pyproj" gives "Demo"; without a project every call on this
        /// host returns the same GUID name.
        /// </summary>
        protected virtual string GetDefaultOutputFileName()
        {
            if (!ScriptRun.ScriptSource.HasProject)
            {
                return outputGeneratedName;
            }

            return Path.GetFileNameWithoutExtension(ScriptRun.ScriptSource.ProjectFileName);
        }

        /// <summary>
        /// The same snapshot step as a successful Compile, used after a synchronous run so the
        /// source counts as up to date.
        /// </summary>
        protected void MarkNotChanged()
        {
            IScriptSource source = ScriptRun.ScriptSource;

            source.Changed = false;
            lastScriptSource = source.Clone() as IScriptSource;
        }

        /// <summary>
        /// This path raises no ScriptExecuted, and the snapshot is taken only if RunCore returns
        /// without throwing.
        /// </summary>
        protected void InternalRun()
        {
            OnScriptRunning();
            RunCore();
            MarkNotChanged();
        }

        protected int InternalRunProcess(object[] args, bool wait)
        {
            OnScriptRunning();
            string path = ExecutableModulePath;

            // ScriptRunning has already fired when -1 is returned here, and ScriptExecuted does
            // not follow.
            if (string.IsNullOrEmpty(path))
            {
                return -1;
            }

            try
            {
                // The finally raises ScriptExecuted even when starting or waiting for the process
                // throws.
                return RunProcessCore(ScriptRun, path, args, wait);
            }
            finally
            {
                OnScriptExecuted();
            }
        }

        /// <summary>
        /// Only ScriptRunning is raised here; any completion event is left to the derived
        /// RunCoreAsync.
        /// </summary>
        protected Task InternalRunAsync(CancellationToken cancellationToken)
        {
            OnScriptRunning();

            return RunCoreAsync(cancellationToken);
        }

        protected object InternalRunFunction(string function, object[] args)
        {
            OnScriptRunning();

            return RunFunctionCore(function, args);
        }

        protected Task<object> InternalRunMethodAsync(string functionName, object[] args, CancellationToken cancellationToken)
        {
            OnScriptRunning();

            return RunFunctionCoreAsync(functionName, args, cancellationToken);
        }

        protected virtual void OnScriptCompiled()
        {
            scriptRun.OnScriptCompiled();
        }

        protected virtual void OnScriptRunning()
        {
            scriptRun.OnScriptRunning();
        }

        protected virtual void OnScriptExecuted()
        {
            scriptRun.OnScriptExecuted();
        }

        protected virtual void OnScriptError(ScriptErrorEventArgs e)
        {
            scriptRun.OnScriptError(e);
        }

        /// <summary>
        /// Empty hook; false comes from the finalizer, so overrides may touch managed objects only
        /// when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
