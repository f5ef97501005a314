/*
 * Holds a variable's name, its evaluation result, an error message and child results.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    internal class VariableEvalInfo
    {
        public string Name { get; set; }

        public ExpressionEvaluationResult Value  { get; set; }

        public string ErrorMessage { get; set; }

        public ExpressionEvaluationResult[] Children { get; set; }

    }
}
