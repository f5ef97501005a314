namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// An expression to evaluate.
    /// </summary>
    public class ExpressionEvaluationRequest
    {
        public ExpressionEvaluationRequest(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; }
    }

    /// <summary>
    /// The value of an evaluated expression.
    /// </summary>
    public class ExpressionEvaluationResultItem
    {
        public string Expression { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The result of an <see cref="ExpressionEvaluationRequest"/>.
    /// </summary>
    public class ExpressionEvaluationResult
    {
        public string Expression { get; set; }

        public ExpressionEvaluationResultItem Result { get; set; }
    }
}
