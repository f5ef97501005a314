using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Common.TypeScript.HostObjects;

namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// Low level handling script run.
    /// </summary>
    public abstract class ScriptHost : IScriptHost, IDisposable
    {
        private HostItemsConfiguration hostItemsConfiguration = new HostItemsConfiguration();

        private IScriptRun scriptRun;
        /// <summary>
        /// Snapshot of the source taken at the last successful compile. Null means the script has
        /// never compiled or was reset.
        /// </summary>
        private IScriptSource lastScriptSource;
        private string outputGeneratedName;
        private string outputFileName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptHost"/> class.
        /// </summary>
        /// <param name="scriptRun">An instance of the <see cref="ScriptRun"/> class to process.</param>
        public ScriptHost(IScriptRun scriptRun)
        {
            this.scriptRun = scriptRun;
            // Format "N" gives 32 hex digits without hyphens. This is a per-host fallback output
            // name.
            this.outputGeneratedName = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Calls Dispose(false), so subclasses release only unmanaged resources when finalized.
        /// </summary>
        ~ScriptHost()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets an instance of the <see cref="ScriptRun"/> class to process.
        /// </summary>
        public IScriptRun ScriptRun
        {
            get
            {
                return scriptRun;
            }
        }
        public virtual RunnableScript RunnableScript { get { return null; } }

        /// <summary>
        /// Gets or sets array of a compiler error for last compile operation.
        /// </summary>
        public ScriptCompilationDiagnostic[] CompilerErrors { get; internal set; }

        /// <summary>
        /// Gets or sets true when last script compile operation was failed.
        /// </summary>
        public bool CompileFailed { get; internal set; }

        /// <summary>
        /// Gets or sets the out file path for internal compiler, for debug purpose.
        /// Leave null for use temporary location
        /// </summary>
        public string ModulesDirectoryPath { get; set; }

        /// <summary>
        /// Gets true if script currently was successfully compiled and real compilation is not required before running script.
        /// </summary>
        public virtual bool Compiled
        {
            get
            {
                return !SourceChanged;
            }
        }

        /// <summary>
        /// Gets true if script source was changed.
        /// </summary>
        protected bool SourceChanged
        {
            get
            {
                IScriptSource curScriptSource = this.ScriptRun.ScriptSource;
                // The manual flag and a missing snapshot are checked first, so HasBeenModified is
                // only ever called with a non-null snapshot.
                return curScriptSource.Changed || lastScriptSource == null || curScriptSource.HasBeenModified(lastScriptSource);
            }
        }

        /// <summary>
        /// Get or set a name of the output file for debug propuses
        /// </summary>
        public string OutputFileName
        {
            get
            {
                // Priority order: an explicit name, then the project file name without extension,
                // then the generated name.
                if (!string.IsNullOrEmpty(outputFileName)) // User defined
                    return outputFileName;

                string result = ScriptRun.ScriptSource.HasProject ?                                     // Compile project name
                    Path.GetFileNameWithoutExtension(ScriptRun.ScriptSource.ProjectFileName) :
                        outputGeneratedName;

                return result;
            }

            set
            {
                outputFileName = value;
            }
        }

        /// <summary>
        /// Gets a storage for host items (host .Net assabmly types, imports, for use in script code).
        /// </summary>
        public HostItemsConfiguration HostItemsConfiguration
        {
            get
            {
                return hostItemsConfiguration;
            }
        }

        /// <summary>
        /// Gets generated modules output path.
        /// </summary>
        protected string OutputPath
        {
            get
            {
                // An explicit ModulesDirectoryPath wins. Otherwise the folder named in
                // ScriptConsts is used under the TEMP environment variable (the platform's temp
                // folder where TEMP is unset).
                return this.ModulesDirectoryPath ?? Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), ScriptConsts.DefaultModuleGeneratedDirectory);
            }
        }

        /// <summary>
        /// Compiles the script synchronously and returns true when script was successfully compiled.
        /// Compiles if not initialized with any script code (Has<see cref="ScriptSource.HasScriptCode"/> property).
        /// </summary>
        /// <returns>true when script was successfully compiled or false otherwise.</returns>
        public virtual bool Compile()
        {
            // Reads CompileFailed and CompilerErrors as left by the actual compilation. This base
            // method only reports and records the outcome.
            if (!CompileFailed)
            {
                // Raised before errors are reported, so on success handlers can receive
                // ScriptCompiled followed by ScriptError with diagnostics.
                OnScriptCompiled();

                if (CompilerErrors != null && CompilerErrors.Length > 0)
                {
                    OnScriptError(new ScriptErrorEventArgs(CompilerErrors));
                }

                IScriptSource curSource = this.ScriptRun.ScriptSource;
                // The flag is cleared and the snapshot taken only on success. After a failure
                // Compiled stays false, so the next run compiles again.
                curSource.Changed = false;
                // The clone records file write times now. Later edits to those files make
                // SourceChanged true.
                lastScriptSource = (curSource as ICloneable).Clone() as IScriptSource;
            }
            else
            {
                if (CompilerErrors != null && CompilerErrors.Length > 0)
                {
                    OnScriptError(new ScriptErrorEventArgs(CompilerErrors));
                }
            }

            return !CompileFailed;
        }

        /// <summary>
        /// Resets the script engine.
        /// </summary>
        public virtual void Reset()
        {
            // Dropping the snapshot makes Compiled false, which forces a compile on the next run.
            lastScriptSource = null;
        }

        /// <summary>
        /// Runs the script synchronously, Compiles if not initialized with any script code (Has<see cref="ScriptSource.HasScriptCode"/> property).
        /// </summary>
        public virtual void Run()
        {
            // A failed compile ends the run silently. Errors reach callers only through
            // ScriptError.
            if (!Compiled)
            {
                if (!Compile())
                {
                    return;
                }
            }

            this.InternalRun();
        }

        /// <summary>
        /// Runs the script asynchronously, but can return before running is complete, , Compiles if not initialized with any script code (Has<see cref="ScriptSource.HasScriptCode"/> property).
        /// </summary>
        /// <param name="cancellationToken">A System.Threading.CancellationToken to observe..</param>
        /// <returns>A System.Threading.Tasks.Task that represents an asynchronous operation.</returns>
        public virtual Task RunAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    // Returns null rather than a task, so callers must check for null before
                    // awaiting.
                    return null;
                }
            }

            return this.InternalRunAsync(cancellationToken);
        }

        /// <summary>
        /// Runs the script synchronously and stores returned value of the script function.
        /// Compiles if not initialized with any script code (Has<see cref="ScriptSource.HasScriptCode"/> property).
        /// </summary>
        /// <param name="functionName">Name of the script function to run.</param>
        /// <param name="args">An array of the arguments to pass to the function.</param>
        /// <returns>A value of the script function.</returns>
        public virtual object RunFunction(string functionName, object[] args = null)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    return null;
                }
            }

            return this.InternalRunFunction(functionName, args);
        }

        /// <summary>
        /// Runs the script function asynchronously, but can return before running is complete. Compiles if not initialized with any script code (Has<see cref="ScriptSource.HasScriptCode"/> property)
        /// </summary>
        /// <param name="function">Name of the script function to run.</param>
        /// <param name="args">An array of the arguments to pass to the function.</param>
        /// <param name="cancellationToken">A System.Threading.CancellationToken to observe..</param>
        /// <returns>A System.Threading.Tasks.Task that represents an asynchronous operation.</returns>
        public virtual Task<object> RunFunctionAsync(string function, object[] args = null, System.Threading.CancellationToken cancellationToken = default)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    return null;
                }
            }

            return this.InternalRunMethodAsync(function, args, cancellationToken);
        }

        /// <summary>
        /// Runs the script expression synchronously and returns value of the expression.
        /// Compiles if not initialized with any script code (Has<see cref="ScriptSource.HasScriptCode"/> property).
        /// </summary>
        /// <param name="expression">A expression.</param>
        /// <returns>A value of the script expression.</returns>
        public virtual object EvaluateExpression(string expression)
        {
            // Replaces the whole source with the expression. An expression that differs from the
            // one last compiled makes the source differ from the snapshot and triggers a compile.
            // Repeating the same expression reuses the compiled script.
            ScriptRun.ScriptSource.FromExpression(expression);
            // Calls the fixed function name from ScriptConsts with no arguments.
            return RunFunction(ScriptConsts.EvaluateExpressionFunction);
        }

        /// <summary>
        /// Unlike EvaluateExpression, this leaves the source unchanged and runs the code against
        /// the compiled script.
        /// </summary>
        public virtual object Evaluate(string code)
        {
            if (!Compiled)
            {
                if (!Compile())
                {
                    return null;
                }
            }

            return this.InternalEvaluate(code);
        }

        /// <summary>
        /// Runs the script expression asynchronously, but can return before running is complete
        /// and stores returned value of the expression.
        /// Compiles if not initialized with any script code (Has<see cref="ScriptSource.HasScriptCode"/> property)
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="cancellationToken">A System.Threading.CancellationToken to observe..</param>
        /// <returns>A System.Threading.Tasks.Task that represents an asynchronous operation.</returns>
        public virtual Task<object> EvaluateExpressionAsync(string expression, System.Threading.CancellationToken cancellationToken = default)
        {
            ScriptRun.ScriptSource.FromExpression(expression);
            return RunFunctionAsync(ScriptConsts.EvaluateExpressionFunction, null, cancellationToken);
        }

        /// <summary>
        /// Releases all resources used by the ScriptHost.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)'
            // method.
            this.Dispose(true);
            // Stops the finalizer from calling Dispose(false) after a full disposal.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when "run once" required.
        /// </summary>
        protected abstract void RunImpl();

        /// <summary>
        /// Called when script run operation required.
        /// </summary>
        protected abstract System.Threading.Tasks.Task RunAsyncImpl(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Called when required to run a script function.
        /// </summary>
        /// <param name="functionName">Name of a function to be executed.</param>
        /// <param name="args">Array of function input arguments.</param>
        /// <param name="cancellationToken">A System.Threading.CancellationToken to observe..</param>
        /// <returns>A System.Threading.Tasks.Task that represents an asynchronous operation.</returns>
        protected abstract Task<object> RunFunctionAsyncImpl(string functionName, object[] args, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Called when required to run a script function.
        /// </summary>
        /// <param name="function">Name of a function to be executed.</param>
        /// <param name="args">Array of function input arguments.</param>
        /// <returns>Returned value from script function.</returns>
        protected abstract object RunFunctionImpl(string function, object[] args);

        protected abstract object EvaluateImpl(string code);

        /// <summary>
        /// Performs "run once" with script. For internal use.
        /// </summary>
        protected void InternalRun()
        {
            // The running event fires before the implementation, so handlers run even if RunImpl
            // throws.
            OnScriptRunning();
            RunImpl();
        }

        /// <summary>
        /// Performs script asynchronous run operations synchronously. For internal use.
        /// </summary>
        /// <param name="cancellationToken">A System.Threading.CancellationToken to observe..</param>
        protected Task InternalRunAsync(System.Threading.CancellationToken cancellationToken)
        {
            OnScriptRunning();
            return RunAsyncImpl(cancellationToken);
        }

        /// <summary>
        /// Performs script function run operation synchronously. For internal use.
        /// </summary>
        /// <param name="function">Name of script function to run.</param>
        /// <param name="args">An array of the arguments to pass to the function.</param>
        /// <returns>Returned value from script function.</returns>
        protected object InternalRunFunction(string function, object[] args)
        {
            OnScriptRunning();
            return RunFunctionImpl(function, args);
        }

        protected object InternalEvaluate(string code)
        {
            OnScriptRunning();
            return EvaluateImpl(code);
        }

        /// <summary>
        /// Performs script function run operation asynchronous and stores returned value synchronously. For internal use.
        /// </summary>
        /// <param name="functionName">Name of script function to run.</param>
        /// <param name="args">An array of the arguments to pass to the function.</param>
        /// <param name="cancellationToken">A System.Threading.CancellationToken to observe..</param>
        /// <returns>A System.Threading.Tasks.Task that represents an asynchronous operation.</returns>
        protected Task<object> InternalRunMethodAsync(string functionName, object[] args, System.Threading.CancellationToken cancellationToken)
        {
            OnScriptRunning();
            return RunFunctionAsyncImpl(functionName, args, cancellationToken);
        }

        /// <summary>
        /// Called when script has been successfully compiled.
        /// </summary>
        protected virtual void OnScriptCompiled()
        {
            scriptRun.OnScriptCompiled();
        }

        /// <summary>
        /// Called when script engine trying to running script.
        /// </summary>
        protected virtual void OnScriptRunning()
        {
            scriptRun.OnScriptRunning();
        }

        /// <summary>
        /// Called when an error has occurred during compilation and running for script engine.
        /// </summary>
        /// <param name="e">An <see cref="ScriptErrorEventArgs"/> that contains the event data.</param>
        protected virtual void OnScriptError(ScriptErrorEventArgs e)
        {
            this.ScriptRun.OnScriptError(e);
        }

        /// <summary>
        /// Releases all resources used by the ScriptHost.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources;
        /// false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Get FileName from assmbly name.
        /// </summary>
        /// <param name="name">A name of assembly.</param>
        /// <returns>A fileName.</returns>
        private static string AssemblyNameToFileName(string name)
        {
            int pos = name.IndexOf(',');

            string result;

            if (pos == -1)
            {
                result = name;
            }
            else
            {
                result = name.Substring(0, pos);
            }

            return result;
        }

        private static IEnumerable<string> RemoveDuplicateReferences(IEnumerable<string> references)
        {
            var existingFileNames = new HashSet<string>();
            foreach (string path in references)
            {
                string fileName = Path.GetFileName(path);
                if (!existingFileNames.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                {
                    existingFileNames.Add(fileName);
                    yield return path;
                }
            }
        }
    }
}
