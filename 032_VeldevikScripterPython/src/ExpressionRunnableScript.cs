namespace Veldevik.Scripter.Python
{
    using global::Python.Runtime;
    #nullable enable
    /// <summary>
    /// Defines specific runnable script for Python script engine that can be used
    /// to calculate value of the Python expression.
    /// </summary>
    public class ExpressionRunnableScript : InMemoryRunnableScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionRunnableScript"/> class.
        /// </summary>
        /// <param name="scriptCode">Source code for the expression.</param>
        public ExpressionRunnableScript(string scriptCode)
            : base(scriptCode)
        {
        }

        /// <inheritdoc/>
        public override RunFlagType ScriptMode => RunFlagType.Eval;
    }
}
