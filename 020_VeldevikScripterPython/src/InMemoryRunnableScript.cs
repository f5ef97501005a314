using System.Collections.Generic;
using Veldevik.Scripter.Python.License;
using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Represents the script code to run.
    /// </summary>
    public class InMemoryRunnableScript : RunnableScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryRunnableScript"/> class.
        /// </summary>
        /// <param name="scriptCode">The script code (Python code) to run.</param>
        public InMemoryRunnableScript(string scriptCode)
        {
            ScriptCode = scriptCode;
        }

        /// <summary>
        /// Gets the script code (Python code) to run.
        /// </summary>
        /// <value>
        /// The script code (Python code) to run.
        /// </value>
        public string ScriptCode { get; private set; }

        /// <summary>
        /// Gets the script mode.
        /// </summary>
        /// <value>
        /// The script mode.
        /// </value>
        public virtual RunFlagType ScriptMode => RunFlagType.File;

        /// <inheritdoc />
        public override object Execute(ScriptEngine engine, ScriptScope scope)
        {
            // The mode comes from the virtual ScriptMode, so a derived class can run the same text
            // in another mode.
            return engine.Execute(ScriptCode, scope, ScriptMode);
        }

        /// <inheritdoc />
        public override int RunProcess(ScriptEngine engine, object[] args, bool wait)
        {
            // The arguments and wait flag are not passed to the process here; only the code text
            // is.
            return engine.RunCodeInProcess(ScriptCode);
        }

        /// <inheritdoc />
        public override IReadOnlyList<ScriptCompilationDiagnostic> CheckErrors(
            ScriptEngine engine)
        {
            // A null file name is passed because in-memory code has no file for diagnostics to
            // point at.
            return ScriptErrorChecker.CheckErrors(engine, ScriptCode, null, ScriptMode);
        }
    }
}
