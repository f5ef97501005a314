/*
 * The base for scripts that an IronPython host can run, or turn into sources for parsing.
 */
using System.Collections.Generic;
using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public abstract class RunnableScript
    {
        public abstract object? Execute(ScriptEngine engine, ScriptScope scope);

        public abstract IEnumerable<Microsoft.Scripting.Hosting.ScriptSource> GetSources(ScriptEngine engine);
    }
}
