namespace Veldevik.Scripter.Python
{
    using global::Python.Runtime;

    /// <summary>
    /// Represents an expression script contained in memory.
    /// </summary>
    public class ExpressionRunnableScript : InMemoryRunnableScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionRunnableScript"/> class.
        /// </summary>
        /// <param name="scriptCode">The script code.</param>
        public ExpressionRunnableScript(string scriptCode)
        : base(scriptCode)
        {
        }

        /// <summary>
        /// Gets the script mode.
        /// </summary>
        public override RunFlagType ScriptMode
        {
            // Eval mode compiles the code as a single Python expression, so statements such as
            // assignments or imports are rejected.
            get => RunFlagType.Eval;
        }
    }
}
