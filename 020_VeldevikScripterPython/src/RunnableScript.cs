using Veldevik.Scripter.Python.License;
using System.Collections.Generic;
using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Represents the script code to run.
    /// </summary>
    public abstract class RunnableScript
    {
        /// <summary>
        /// Executes the current script code.
        /// </summary>
        /// <param name="engine">Current script engine.</param>
        /// <param name="scope">Current running scope.</param>
        /// <returns>Script execution result or null.</returns>
        public abstract object Execute(ScriptEngine engine, ScriptScope scope);

        /// <summary>
        /// Checks errors in the script.
        /// </summary>
        /// <param name="engine">Current running script engine.</param>
        public abstract IReadOnlyList<ScriptCompilationDiagnostic> CheckErrors(
            ScriptEngine engine);

        /// <summary>
        /// Runs the script code as an external process.
        /// </summary>
        /// <param name="engine">Current script engine.</param>
        /// <param name="args">Process <c>sys.argv</c> value.</param>
        /// <param name="wait">
        /// If the process is asynchronous, whether to wait for the process
        /// or return immediately.
        /// </param>
        public abstract int RunProcess(ScriptEngine engine, object[] args, bool wait);
    }
}
