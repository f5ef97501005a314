/*
 * Common contract for anything ScriptEngine can run in a scope, check for compile errors, or
 * launch as a separate process.
 */
using System.Collections.Generic;

namespace Veldevik.Scripter.Python
{
    public abstract class RunnableScript
    {
        public abstract object Execute(ScriptEngine engine, ScriptScope scope);

        public abstract IReadOnlyList<ScriptCompilationDiagnostic> CheckErrors(ScriptEngine engine);

        public abstract int RunProcess(ScriptEngine engine, object[] args, bool wait);
    }
}
