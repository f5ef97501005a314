using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Implementors of this interface must be thread-safe: no shared state.
    /// </summary>
    public interface IScriptHost : IDisposable
    {
        /// <summary>
        ///  Gets or sets a value indicating whether to skip syntax errors check.
        /// </summary>
        bool SkipSyntaxErrorCheck { get; set; }

        /// <summary>
        /// Gets or sets the output file name.
        /// </summary>
        string? OutputFileName { get; set; }

        /// <summary>
        /// Gets a value indicating whether code was successfully compiled.
        /// </summary>
        bool Compiled { get; }

        /// <summary>
        /// Gets a value indicating whether compile was executed but failed.
        /// </summary>
        bool CompileFailed { get; }

        /// <summary>
        /// Gets the compiler errors.
        /// </summary>
        ScriptCompilationDiagnostic[] CompilerErrors { get; }

        /// <summary>
        /// Gets or sets the path to modules directory.
        /// </summary>
        string ModulesDirectoryPath { get; set; }

        /// <summary>
        /// Gets the interface that accesses currently script run.
        /// </summary>
        IScriptRun? ScriptRun { get; }

        /// <summary>
        /// Checks the references and if not exist resolves them.
        /// </summary>
        /// <param name="unresolvedReferences">Current references.</param>
        /// <returns>Actual references.</returns>
        System.Collections.Generic.IList<string> ResolveReferences(
            System.Collections.Generic.IList<string> unresolvedReferences);

        /// <summary>
        /// Compile the script.
        /// </summary>
        /// <exception cref="ScriptRunException">OperationCanceledException is a result of execution of Main function.</exception>
        bool Compile();

        /// <summary>
        /// Evaluates the expression. Asynchronous evaluation is performed atop
        /// the <see cref="Task.Run(System.Action)"/> thread pool to prevent
        /// deadlocks when Evaluate is called from main thread.
        /// </summary>
        object EvaluateExpression(string expression);

        /// <summary>
        /// Evaluates the expression asynchronously.
        /// </summary>
        /// <param name="expression">The expression to evaluate.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The <see cref="Task" /> object representing the asynchronous operation
        /// that returns the evaluated expression.
        /// </returns>
        Task<object?> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default);

        /// <summary>
        /// Resets this instance in order to allow run with new parameters.
        /// </summary>
        void Reset();

        /// <summary>
        /// Runs this instance. <see cref="IScriptRun.RunAsync(System.Threading.CancellationToken)" />.
        /// When debugging, this is always called in a separate thread.
        /// </summary>
        /// <exception cref="ScriptRunException">OperationCanceledException is a result of execution.</exception>
        /// <exception cref="TimeoutException">Time out has occurred during execution.</exception>
        void Run();

        /// <summary>
        /// Runs the script as a separate process.
        /// </summary>
        /// <param name="args">The arguments to pass to the script.</param>
        /// <param name="wait">
        /// A value indicating whether to wait for the process to exit.
        /// </param>
        /// <returns>
        /// If wait is false, always returns 0. Otherwise returns process exit code;
        /// 0 indicates success, and nonzero value indicates a program failure.
        /// </returns>
        /// <exception cref="ScriptRunException">Working directory does not exist.</exception>
        int RunProcess(string[] args = null, bool wait = true);

        /// <summary>
        /// Runs this instance asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The <see cref="Task" /> object representing the asynchronous operation.
        /// </returns>
        Task RunAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs the specified function by its name.
        /// </summary>
        /// <param name="functionName">The name of global function in a script.</param>
        /// <param name="args">Function arguments.</param>
        /// <returns>The value returned by the function.</returns>
        object? RunFunction(string functionName, object[] args = null);

        /// <summary>
        /// Asynchronously runs the specified function by its name.
        /// </summary>
        /// <param name="functionName">The name of global function in a script.</param>
        /// <param name="args">Function arguments.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The <see cref="Task" /> object representing the asynchronous operation
        /// that returns the value returned by the function.
        /// </returns>
        Task<object?> RunFunctionAsync(string functionName, object[] args = null, CancellationToken cancellationToken = default);
    }
}
