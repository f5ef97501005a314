namespace Veldevik.Scripter.Debugger.Python
{
    /// <summary>
    /// The error messages that are set in <see cref="ScriptDebugger.LastError"/>
    /// when the script debugger is unable to perform specific actions.
    /// </summary>
    public class ErrorMessages
    {
        /// <summary>
        /// Unable to evaluate expression while running.
        /// </summary>
        public const string UnableToEvaluteExpressionWhileRunning = "Unable to evaluate expression while running.";

        /// <summary>
        /// Unable to evaluate expression: debugging not started.
        /// </summary>
        public const string UnableToEvaluteExpressionWhenNotStarted = "Unable to evaluate expression: debugging not started.";

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessages"/> class.
        /// </summary>
        public ErrorMessages()
        {
        }
    }
}
