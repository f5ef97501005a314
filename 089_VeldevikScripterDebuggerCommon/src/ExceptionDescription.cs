namespace Veldevik.Scripter.Debugger
{
    /// <summary>
    /// The exception the debuggee paused on, and the expression that evaluates it.
    /// </summary>
    public class ExceptionDescription
    {
        public string ExceptionType { get; set; }

        public string Message { get; set; }

        public string ExceptionEvaluationExpression { get; set; }
    }
}
