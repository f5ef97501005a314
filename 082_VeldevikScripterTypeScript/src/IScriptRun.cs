using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;

namespace Veldevik.Scripter.TypeScript
{
    /// <summary>
    /// The script run a host and a debugger work for: its source, language, type definition
    /// settings (the compiler's <see cref="ITypeDefinitionsLocator"/>), file loading (the
    /// compiler's <see cref="IScriptFileLoader"/>) and the notifications the host raises through it.
    /// </summary>
    public interface IScriptRun : IScriptRunBase, ITypeDefinitionsLocator, IScriptFileLoader
    {
        /// <summary>
        /// Gets or sets the script host.
        /// </summary>
        IScriptHost ScriptHost { get; set; }

        /// <summary>
        /// Gets the script source.
        /// </summary>
        new IScriptSource ScriptSource { get; }

        ScriptLanguage ScriptLanguage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the script waits for a debugger when it starts.
        /// </summary>
        bool WaitForDebuggerOnStart { get; set; }

        bool Executed { get; }

        new IEnumerable<string> TypeDefinitionsSearchPaths { get; set; }

        new string ProjectDirectory { get; set; }

        IEnumerable<EmbeddedTypeDefitionsLocation> EmbeddedTypeDefitionsLocations { get; set; }

        void OnScriptCompiled();

        void OnScriptRunning();

        void OnScriptExecuted();

        void OnScriptError(ScriptErrorEventArgs e);

        void OnScriptReset();

        /// <summary>
        /// Gets the text of a script file (from the FileLoad event or from the disk).
        /// </summary>
        string LoadScript(string fileName);

        Task RunAsync(CancellationToken cancellationToken = default);

        object RunFunction(string function, object[] args = null);

        Task<object> RunFunctionAsync(string function, object[] args = null, CancellationToken cancellationToken = default);

        object EvaluateExpression(string expression);

        Task<object> EvaluateExpressionAsync(string expression, CancellationToken cancellationToken = default);

        void Reset();

        /// <summary>
        /// Creates the script host.
        /// </summary>
        IScriptHost CreateScriptHost();
    }
}
