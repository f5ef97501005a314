#nullable disable annotations // Imported from Nullable Reference Types project
namespace Veldevik.Scripter.Debugger.TypeScript
{
    /// <summary>
    /// Contains error messages.
    /// </summary>
    public class ErrorMessages
    {
        /// <summary>
        /// Returns string "Unable to evaluate expression while running.".
        /// </summary>
        public const string UnableToEvaluteExpressionWhileRunning =
            "Unable to evaluate expression while running.";

        /// <summary>
        /// Returns string "Unable to evaluate expression: debugging not started.".
        /// </summary>
        public const string UnableToEvaluteExpressionWhenNotStarted =
            "Unable to evaluate expression: debugging not started.";
    }
}
