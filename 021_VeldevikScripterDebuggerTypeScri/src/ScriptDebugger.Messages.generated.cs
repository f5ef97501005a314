/*
 * Holds fixed error texts for refusing expression evaluation, one for a running script and one for
 * when debugging has not started.
 */
namespace Veldevik.Scripter.Debugger.TypeScript
{
    using Veldevik.Scripter;

    // #GeneratedCode# #ScriptDebugger#
    public class ErrorMessages
    {
        public const string UnableToEvaluteExpressionWhileRunning = "Unable to evaluate expression while running.";

        public const string UnableToEvaluteExpressionWhenNotStarted = "Unable to evaluate expression: debugging not started.";
    }
}
