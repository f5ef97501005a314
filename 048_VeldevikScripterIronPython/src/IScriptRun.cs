using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common.Python;

namespace Veldevik.Scripter.IronPython
{
    /// <summary>
    /// The script run a host and a debugger work for: its source, global items and host, and the
    /// notifications the host raises through it.
    /// </summary>
    public interface IScriptRun : IScriptRunBase
    {
        /// <summary>
        /// Occurs when an assembly reference needs to be resolved.
        /// </summary>
        event EventHandler<ResolveReferenceEventArgs> ReferenceResolve;

        /// <summary>
        /// Gets or sets the script host.
        /// </summary>
        IScriptHost ScriptHost { get; set; }

        /// <summary>
        /// Gets the script source.
        /// </summary>
        new IScriptSource ScriptSource { get; }

        /// <summary>
        /// Gets the global variables (objects) of the script.
        /// </summary>
        IList<IScriptGlobalItem> GlobalItems { get; }

        void OnScriptCompiled();

        void OnScriptRunning();

        void OnScriptExecuted();

        void OnScriptError(ScriptErrorEventArgs e);

        /// <summary>
        /// Gets the text of a script file (from the FileLoad event or from the disk).
        /// </summary>
        string LoadScript(string fileName);

        /// <summary>
        /// Asks the ReferenceResolve handlers for the location of an assembly reference.
        /// </summary>
        bool OnResolveReference(string reference, out string assemblyLocation);

        int RunProcess(string[] args = null, bool wait = true);

        Task RunAsync(CancellationToken cancellationToken = default);

        object RunFunction(string function, object[] args = null);

        Task<object> RunFunctionAsync(string function, object[] args = null, CancellationToken cancellationToken = default);

        object EvaluateExpression(string expression);

        Task<object> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates the script host.
        /// </summary>
        IScriptHost CreateScriptHost();
    }
}
