namespace Veldevik.Scripter.Debugger.Dap
{
    /// <summary>
    /// Provides constant strings for error messages that are communicated to the debugger client.
    /// </summary>
    public class ErrorMessages
    {
        // Message strings used when communicating an evaluation error to the debugger client.

        /// <summary>
        /// Message sent when the client attempts to evaluate an expression while the service is running.
        /// </summary>
        public const string UnableToEvaluteExpressionWhileRunning
            = "Unable to evaluate expression while running.";

        /// <summary>
        /// Message sent when the client attempts to evaluate an expression without having started debugging.
        /// </summary>
        public const string UnableToEvaluteExpressionWhenNotStarted
            = "Unable to evaluate expression: debugging not started.";
    }
}
