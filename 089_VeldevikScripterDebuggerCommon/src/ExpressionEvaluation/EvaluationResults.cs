namespace Veldevik.Scripter.Debugger.ExpressionEvaluation
{
    /// <summary>
    /// One row of an evaluation tree: a value, an error or a group of children.
    /// </summary>
    public abstract class EvaluationResult
    {
        protected EvaluationResult(string expression, string name)
        {
            Expression = expression;
            Name = name;
        }

        /// <summary>
        /// Gets the expression that evaluates this row (and whose children are its children).
        /// </summary>
        public string Expression { get; }

        /// <summary>
        /// Gets the name shown for this row.
        /// </summary>
        public string Name { get; }

        public override string ToString() => Name ?? Expression;
    }

    /// <summary>
    /// A value: its text, its member metadata and whether it has children.
    /// </summary>
    public class ValueEvaluationResult : EvaluationResult
    {
        public ValueEvaluationResult(string expression, string name, EvaluatedMemberMetadata metadata, string valueString, bool hasChildren)
            : base(expression, name)
        {
            Metadata = metadata ?? new EvaluatedMemberMetadata(null);
            ValueString = valueString;
            HasChildren = hasChildren;
        }

        public EvaluatedMemberMetadata Metadata { get; }

        public string ValueString { get; }

        public bool HasChildren { get; }
    }

    /// <summary>
    /// An expression that could not be evaluated.
    /// </summary>
    public class ErrorEvaluationResult : EvaluationResult
    {
        public ErrorEvaluationResult(string expression, string name, string errorMessage)
            : base(expression, name)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }

    /// <summary>
    /// A group row (static members, non-public members, results view, raw view) whose children
    /// are evaluated from its expression.
    /// </summary>
    public class GroupEvaluationResult : EvaluationResult
    {
        public GroupEvaluationResult(string expression, string name, string description, string tag)
            : base(expression, name)
        {
            Description = description;
            Tag = tag;
        }

        public string Description { get; }

        /// <summary>
        /// Gets the group kind ("StaticMembers", "NonPublicMembers", "ResultsView", "RawView").
        /// </summary>
        public string Tag { get; }
    }
}
