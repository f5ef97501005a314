/*
 * Holds script code as a string, runs it in a given scope and returns the value the engine gives
 * back, and supplies it as a single source for syntax checking.
 */
using System.Collections.Generic;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public class InMemoryRunnableScript : RunnableScript
    {
        public InMemoryRunnableScript(string scriptCode)
        {
            this.ScriptCode = scriptCode;
        }

        public string ScriptCode { get; private set; }

        public override object Execute(ScriptEngine engine, ScriptScope scope)
        {
            return engine.Execute(this.ScriptCode, scope);
        }

        public override IEnumerable<Microsoft.Scripting.Hosting.ScriptSource> GetSources(ScriptEngine engine)
        {
            // Exactly one source is yielded, created from the code with no path given.
            yield return engine.CreateScriptSourceFromString(this.ScriptCode);
        }
    }
}
