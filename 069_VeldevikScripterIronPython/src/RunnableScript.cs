/*
 * Abstract base that lets the host run a script in a scope and lets the error checker get the
 * script's sources, whether the script comes from files or from memory.
 */
using System.Collections.Generic;

using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public abstract class RunnableScript
    {
        public abstract object Execute(ScriptEngine engine, ScriptScope scope);

        public abstract IEnumerable<Microsoft.Scripting.Hosting.ScriptSource> GetSources(ScriptEngine engine);
    }
}
