/*
 * Fixed error texts for expression evaluation; CannotResolveType ends with ": " so a type name can
 * follow.
 */
namespace Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation
{
    internal static class ExpressionEvaluatorErrorMessages
    {
        public const string CannotResolveType = "Cannot resolve type: ";
        public const string CannotReferenceThisInStaticContext = "Cannot reference 'this' in static context.";
    }
}
