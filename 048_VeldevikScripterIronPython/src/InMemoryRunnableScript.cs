/*
 * Wraps one string of Python code. Execute runs it directly and returns its value, while
 * GetSources returns it unnamed for parsing.
 */
using System.Collections.Generic;
using Microsoft.Scripting.Hosting;

namespace Veldevik.Scripter.IronPython
{
    public class InMemoryRunnableScript : RunnableScript
    {
        public InMemoryRunnableScript(string scriptCode)
        {
            ScriptCode = scriptCode;
        }

        public string ScriptCode { get; private set; }

        public override object? Execute(ScriptEngine engine, ScriptScope scope) => engine.Execute(ScriptCode, scope);

        public override IEnumerable<Microsoft.Scripting.Hosting.ScriptSource> GetSources(ScriptEngine engine)
        {
            // The source has no path, so parser diagnostics for it carry no file name.
            yield return engine.CreateScriptSourceFromString(ScriptCode);
        }
    }
}
