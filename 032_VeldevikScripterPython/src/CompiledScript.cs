/*
 * Wraps a compiled Python code object so ScriptEngine.Execute can run it later.
 */
using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    public class CompiledScript
    {
        public CompiledScript(PyObject script)
        {
            Script = script;
        }

        internal PyObject Script { get; set; }
    }
}
