namespace Veldevik.Scripter.Debugger.IronPython
{
    /// <summary>
    /// Error messages.
    /// </summary>
    public class ErrorMessages
    {
        /// <summary>
        /// The UnableToEvaluteExpressionWhileRunning value.
        /// </summary>
        public const string UnableToEvaluteExpressionWhileRunning = "Unable to evaluate expression while running.";

        /// <summary>
        /// The UnableToEvaluteExpressionWhenNotStarted value.
        /// </summary>
        public const string UnableToEvaluteExpressionWhenNotStarted = "Unable to evaluate expression: debugging not started.";
    }
}
