namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// Strings of error messages used in the <see cref="ScriptDebugger"/> class.
    /// </summary>
    public class ErrorMessages
    {
        /// <summary>
        /// A message that can appear when the debugger cannot evaluate expression.
        /// </summary>
        public const string UnableToEvaluteExpressionWhileRunning =
            "Unable to evaluate expression while running.";

        /// <summary>
        /// A message that can appear when the debugger cannot evaluate expression.
        /// </summary>
        public const string UnableToEvaluteExpressionWhenNotStarted =
            "Unable to evaluate expression: debugging not started.";
    }
}
