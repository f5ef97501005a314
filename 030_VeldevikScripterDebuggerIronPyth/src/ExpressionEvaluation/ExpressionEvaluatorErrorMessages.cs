/*
 * Compile-time constants, so callers embed these exact texts.
 */
namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
    internal static class ExpressionEvaluatorErrorMessages
    {
        /// <summary>
        /// Ends with a colon and space, so the unresolved type name goes after it.
        /// </summary>
        public const string CannotResolveType = "Cannot resolve type: ";
        public const string CannotReferenceThisInStaticContext
            = "Cannot reference 'this' in static context.";
    }
}
