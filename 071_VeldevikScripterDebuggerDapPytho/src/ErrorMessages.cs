/*
 * Holds the fixed messages reported when an expression is evaluated while running or before
 * debugging has started.
 */
namespace Veldevik.Scripter.Debugger.Dap.Python
{
    public class ErrorMessages
    {
        public const string UnableToEvaluteExpressionWhileRunning = "Unable to evaluate expression while running.";
        public const string UnableToEvaluteExpressionWhenNotStarted = "Unable to evaluate expression: debugging not started.";
    }
}
