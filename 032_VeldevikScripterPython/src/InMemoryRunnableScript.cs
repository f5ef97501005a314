/*
 * Runs a script held as a string. Execute compiles and runs it in the given scope, CheckErrors
 * compiles it without a file name, and RunProcess hands the text to a separate process.
 */
using System.Collections.Generic;
using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    public class InMemoryRunnableScript : RunnableScript
    {
        public InMemoryRunnableScript(string scriptCode) => ScriptCode = scriptCode;

        public string ScriptCode { get; private set; }

        /// <summary>
        /// Compile mode used by both Execute and CheckErrors; derived classes can override it, for
        /// example to compile an expression.
        /// </summary>
        public virtual RunFlagType ScriptMode => RunFlagType.File;

        public override object Execute(ScriptEngine engine, ScriptScope scope)
        {
            return engine.Execute(ScriptCode, scope, ScriptMode);
        }

        public override int RunProcess(ScriptEngine engine, object[] args, bool wait)
        {
            // The arguments and the wait flag are not forwarded.
            return engine.RunCodeInProcess(ScriptCode);
        }

        public override IReadOnlyList<ScriptCompilationDiagnostic> CheckErrors(ScriptEngine engine)
        {
            return ScriptErrorChecker.CheckErrors(engine, ScriptCode, null, ScriptMode);
        }
    }
}
