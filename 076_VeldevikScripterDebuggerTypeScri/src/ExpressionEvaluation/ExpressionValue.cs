/*
 * Evaluated value; providers check IsArrayType to skip list and Results View handling.
 */
namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    public class ExpressionValue
    {
        public bool IsArrayType { get; internal set; }
        
    }
}
