using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IronPython.Runtime.Exceptions;

namespace Veldevik.Scripter.IronPython
{
    /// <summary>
    /// Base of the script hosts: compiles when the source changed since the last compile, then runs
    /// through the host's Run*Core methods and reports compile, run and error notifications to the
    /// script run.
    /// </summary>
    public abstract class ScriptHost : IScriptHost
    {
        private readonly IScriptRun scriptRun;
        private readonly string outputGeneratedName;
        private IScriptSource lastScriptSource;
        private string outputFileName;

        protected ScriptHost(IScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
            // The name stays fixed for this host and names the output when there is no project.
            outputGeneratedName = Guid.NewGuid().ToString("N");
        }

        ~ScriptHost()
        {
            Dispose(false);
        }

        /// <inheritdoc />
        public IScriptRun ScriptRun => scriptRun;

        /// <inheritdoc />
        public ScriptCompilationDiagnostic[] CompilerErrors { get; protected set; }

        /// <inheritdoc />
        public bool CompileFailed { get; protected set; }

        /// <inheritdoc />
        public bool SkipSyntaxErrorCheck { get; set; }

        /// <inheritdoc />
        public virtual bool Compiled => !SourceChanged;

        /// <inheritdoc />
        public abstract int RecursionLimit { get; set; }

        /// <inheritdoc />
        public string ModulesDirectoryPath { get; set; }

        /// <inheritdoc />
        public string OutputFileName
        {
            get => !string.IsNullOrEmpty(outputFileName) ? outputFileName : GetDefaultOutputFileName();
            set => outputFileName = value;
        }

        /// <summary>
        /// Gets the path of the output module a process run starts.
        /// </summary>
        public string ExecutableModulePath => Path.Combine(OutputPath, OutputFileName);

        /// <inheritdoc />
        public abstract TracebackDelegate TraceCallback { get; set; }

        /// <inheritdoc />
        public abstract TextOutputDelegate TextOutputCallback { get; set; }

        /// <summary>
        /// Gets a value indicating whether the source changed since the last successful compile
        /// (or was never compiled).
        /// </summary>
        protected bool SourceChanged
        {
            get
            {
                IScriptSource source = ScriptRun.ScriptSource;
                return source.Changed || lastScriptSource == null || source.HasBeenModified(lastScriptSource);
            }
        }

        /// <summary>
        /// Gets the output directory: ModulesDirectoryPath, or the generated modules folder in TEMP.
        /// </summary>
        protected string OutputPath => ModulesDirectoryPath ??
            Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), ScriptConsts.DefaultModuleGeneratedDirectory);

        /// <inheritdoc />
        public virtual bool Compile()
        {
            // A successful compile is reported and remembered as a snapshot of the source;
            // diagnostics (warnings or errors) are reported either way.
            if (!CompileFailed)
            {
                OnScriptCompiled();
                if (CompilerErrors != null && CompilerErrors.Length != 0)
                    OnScriptError(new ScriptErrorEventArgs(CompilerErrors));
                MarkNotChanged();
            }
            else if (CompilerErrors != null && CompilerErrors.Length != 0)
            {
                OnScriptError(new ScriptErrorEventArgs(CompilerErrors));
            }

            return !CompileFailed;
        }

        /// <inheritdoc />
        public virtual void Reset()
        {
            // The next run compiles again.
            lastScriptSource = null;
        }

        /// <inheritdoc />
        public abstract IList<string> ResolveReferences(IList<string> unresolvedReferences);

        /// <inheritdoc />
        public virtual void Run()
        {
            if (!Compiled && !Compile())
                return;

            OnScriptRunning();
            RunCore();
            MarkNotChanged();
        }

        /// <inheritdoc />
        public virtual int RunProcess(string[] args = null, bool wait = true)
        {
            if (!Compiled && !Compile())
                return -1;

            OnScriptRunning();
            string path = ExecutableModulePath;
            if (string.IsNullOrEmpty(path))
                return -1;

            try
            {
                return RunProcessCore(ScriptRun, path, args, wait);
            }
            finally
            {
                OnScriptExecuted();
            }
        }

        /// <inheritdoc />
        public virtual Task RunAsync(CancellationToken cancellationToken = default)
        {
            if (!Compiled && !Compile())
                return Task.FromResult<object>(null);

            OnScriptRunning();
            return RunCoreAsync(cancellationToken);
        }

        /// <inheritdoc />
        public virtual object RunFunction(string functionName, object[] args = null)
        {
            if (!Compiled && !Compile())
                return null;

            OnScriptRunning();
            return RunFunctionCore(functionName, args);
        }

        /// <inheritdoc />
        public virtual Task<object> RunFunctionAsync(string functionName, object[] args = null, CancellationToken cancellationToken = default)
        {
            if (!Compiled && !Compile())
                return Task.FromResult<object>(null);

            OnScriptRunning();
            return RunFunctionCoreAsync(functionName, args, cancellationToken);
        }

        /// <inheritdoc />
        public virtual object EvaluateExpression(string expression)
        {
            // The source becomes the expression, so the next run of the host executes it.
            ScriptRun.ScriptSource.FromExpression(expression);
            return RunCore();
        }

        /// <inheritdoc />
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

        protected abstract object RunFunctionCore(string function, object[] args);

        protected abstract Task<object> RunFunctionCoreAsync(string functionName, object[] args, CancellationToken cancellationToken);

        /// <summary>
        /// Gives the project's name ("Demo.pyproj" gives "Demo"), or the generated name without a project.
        /// </summary>
        protected virtual string GetDefaultOutputFileName()
        {
            if (!ScriptRun.ScriptSource.HasProject)
                return outputGeneratedName;

            return Path.GetFileNameWithoutExtension(ScriptRun.ScriptSource.ProjectFileName);
        }

        protected void MarkNotChanged()
        {
            IScriptSource source = ScriptRun.ScriptSource;
            source.Changed = false;
            lastScriptSource = source.Clone() as IScriptSource;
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

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
