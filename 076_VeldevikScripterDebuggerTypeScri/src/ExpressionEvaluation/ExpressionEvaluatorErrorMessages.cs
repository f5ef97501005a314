/*
 * Error texts for evaluation failures; the type message expects the type name after its colon.
 */
namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal static class ExpressionEvaluatorErrorMessages
    {
        public const string CannotResolveType = "Cannot resolve type: ";

        public const string CannotReferenceThisInStaticContext = "Cannot reference 'this' in static context.";
    }
}
