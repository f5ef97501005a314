using System;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common.TypeScript.HostObjects;

namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// Compiles the source of a script run to JavaScript and runs it.
    /// </summary>
    public interface IScriptHost : IDisposable
    {
        IScriptRun ScriptRun { get; }

        /// <summary>
        /// Gets the compiled script of the last successful compile (null before it).
        /// </summary>
        RunnableScript RunnableScript { get; }

        ScriptCompilationDiagnostic[] CompilerErrors { get; }

        bool CompileFailed { get; }

        /// <summary>
        /// Gets a value indicating whether the current source is compiled.
        /// </summary>
        bool Compiled { get; }

        string ModulesDirectoryPath { get; set; }

        string OutputFileName { get; set; }

        /// <summary>
        /// Gets the host items (.NET objects, types and assemblies) the script sees.
        /// </summary>
        HostItemsConfiguration HostItemsConfiguration { get; }

        bool Compile();

        void Reset();

        void Run();

        Task RunAsync(CancellationToken cancellationToken = default);

        object RunFunction(string functionName, object[] args = null);

        Task<object> RunFunctionAsync(string function, object[] args = null, CancellationToken cancellationToken = default);

        object EvaluateExpression(string expression);

        Task<object> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs code against the compiled script without changing the source.
        /// </summary>
        object Evaluate(string code);
    }
}
