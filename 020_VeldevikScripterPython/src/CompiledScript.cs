using Python.Runtime;

namespace Veldevik.Scripter.Python
{
    /// <summary>
    /// Class that represents an already compiled script.
    /// </summary>
    public class CompiledScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompiledScript"/> class.
        /// </summary>
        /// <param name="script">Compiled Python script.</param>
        public CompiledScript(PyObject script)
        {
            // The compiled Python code object is stored as given. It can be run again in any
            // ScriptScope through ScriptEngine.Execute.
            Script = script;
        }

        /// <summary>
        /// Gets or sets compiled Python script.
        /// </summary>
        internal PyObject Script { get; set; }
    }
}
