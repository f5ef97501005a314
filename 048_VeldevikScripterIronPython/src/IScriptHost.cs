using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IronPython.Runtime.Exceptions;

namespace Veldevik.Scripter.IronPython
{
    /// <summary>
    /// Compiles and runs the source of a script run.
    /// </summary>
    public interface IScriptHost : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether Compile skips the syntax check.
        /// </summary>
        bool SkipSyntaxErrorCheck { get; set; }

        /// <summary>
        /// Gets a value indicating whether the current source is compiled.
        /// </summary>
        bool Compiled { get; }

        /// <summary>
        /// Gets a value indicating whether the last compile failed.
        /// </summary>
        bool CompileFailed { get; }

        ScriptCompilationDiagnostic[] CompilerErrors { get; }

        IScriptRun ScriptRun { get; }

        /// <summary>
        /// Gets or sets the Python recursion limit; 0 or less keeps Python's own.
        /// </summary>
        int RecursionLimit { get; set; }

        /// <summary>
        /// Gets or sets the directory the host's output modules go to (null: a folder in TEMP).
        /// </summary>
        string ModulesDirectoryPath { get; set; }

        /// <summary>
        /// Gets or sets the output module name (empty: the project name or a generated name).
        /// </summary>
        string OutputFileName { get; set; }

        /// <summary>
        /// Gets or sets the trace function installed while the script runs (IronPython's sys.settrace; used by the debugger).
        /// </summary>
        TracebackDelegate TraceCallback { get; set; }

        /// <summary>
        /// Gets or sets the receiver of the script's standard output and error.
        /// </summary>
        TextOutputDelegate TextOutputCallback { get; set; }

        IList<string> ResolveReferences(IList<string> unresolvedReferences);

        bool Compile();

        void Reset();

        void Run();

        int RunProcess(string[] args = null, bool wait = true);

        Task RunAsync(CancellationToken cancellationToken = default);

        object RunFunction(string functionName, object[] args = null);

        Task<object> RunFunctionAsync(string functionName, object[] args = null, CancellationToken cancellationToken = default);

        object EvaluateExpression(string expression);

        Task<object> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default);
    }
}
