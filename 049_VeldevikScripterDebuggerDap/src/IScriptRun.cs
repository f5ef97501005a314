using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Scripter;

namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Interface to script engine implementation. This interface actually may
    /// run the code in script.
    /// </summary>
    public interface IScriptRun : IScriptRunBase
    {
        /// <summary>
        /// Called when the script engine needs to search an assembly to resolve
        /// a reference, e.g. if the search was previously unsuccessful.
        /// </summary>
        event EventHandler<ResolveReferenceEventArgs> ReferenceResolve;

        /// <summary>
        /// Raises the ScriptCompiled event (the script host calls this after a compile).
        /// </summary>
        void OnScriptCompiled();

        /// <summary>
        /// Raises the ScriptRunning event.
        /// </summary>
        void OnScriptRunning();

        /// <summary>
        /// Raises the ScriptExecuted event.
        /// </summary>
        void OnScriptExecuted();

        /// <summary>
        /// Raises the ScriptError event.
        /// </summary>
        void OnScriptError(ScriptErrorEventArgs e);

        /// <summary>
        /// Gets or sets the script host.
        /// </summary>
        IScriptHost ScriptHost { get; set; }

        /// <summary>
        /// Gets the script source.
        /// </summary>
        IScriptSource ScriptSource { get; }

        /// <summary>
        /// The collection of the global variables(objects) for the script.
        /// </summary>
        IList<IScriptGlobalItem> GlobalItems { get; }

        /// <summary>
        /// Runs the script engine asynchronously.
        /// </summary>
        /// <param name="cancellationToken">
        /// Cancellation token is undefined for <see cref="Main" /> mode.
        /// </param>
        /// <returns>
        /// The <see cref="Task" /> object representing the asynchronous operation.
        /// </returns>
        /// <remarks>
        /// This function always creates a separate task for this function.
        /// </remarks>
        Task RunAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs the specified function by its name
        /// (proper run mode must be set in engine run options).
        /// </summary>
        /// <param name="function">The name of global function in a script.</param>
        /// <param name="args">Function arguments.</param>
        /// <returns>The value returned by the function.</returns>
        /// <exception cref="ArgumentException"><paramref name="function"/> must not be null or empty string.</exception>
        object? RunFunction(string function, object[] args = null);

        /// <summary>
        /// Asynchronously runs the specified function (proper run mode must be set in engine run options).
        /// </summary>
        /// <param name="function">The name of global function in a script.</param>
        /// <param name="args">Function arguments.</param>
        /// <param name="cancellationToken">
        /// Cancellation token is undefined for <see cref="Main" /> mode.
        /// </param>
        /// <returns>
        /// The <see cref="Task" /> object representing the asynchronous operation.
        /// </returns>
        /// <remarks>
        /// This function always creates a separate task for this function.
        /// </remarks>
        Task<object?> RunFunctionAsync(string function, object[] args = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Evaluates the specified expression in a script. User can
        /// override global variables in <see cref="GlobalItems" /> collection.
        /// </summary>
        /// <param name="expression">
        /// The expression that will be evaluated in a script.
        /// </param>
        /// <param name="cancellationToken">
        /// Cancellation token is undefined for <see cref="Main" /> mode.
        /// </param>
        /// <returns>
        /// The <see cref="Task" /> object representing the asynchronous operation
        /// that returns the evaluated expression.
        /// </returns>
        Task<object?> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a script host.
        /// </summary>
        /// <returns>The script host.</returns>
        /// <remarks>
        /// If script engine fully supports dynamic compilation and loading of assemblies,
        /// this function should return the new instance of the script host.
        /// Otherwise this function must return null.
        /// </remarks>
        new IScriptHost CreateScriptHost();

        /// <summary>
        /// Called when need to resolve the assembly address, containing the referenced type or namespace.
        /// </summary>
        /// <param name="reference">The class, object, type, or namespace name that might need a reference.</param>
        /// <param name="assemblyLocation">The address of the assembly.</param>
        /// <returns><c>True</c> to indicate that the reference is resolved. <c>False</c> otherwise.</returns>
        bool OnResolveReference(string reference, out string assemblyLocation);
    }
}
