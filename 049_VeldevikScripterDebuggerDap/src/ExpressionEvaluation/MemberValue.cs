/*
 * Immutable record of one evaluated member: its current value, name, full type name, and whether
 * it is a property or field, with its visibility. ReflectionMembersEvaluator fills it and the
 * evaluation service turns it into child results.
 */
namespace Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation
{
    using Veldevik.Scripter.Debugger.ExpressionEvaluation;

    public class MemberValue
    {
        public MemberValue(object value, string name, string typeName, EvaluatedMemberKind kind, EvaluatedMemberVisibility visibility)
        {
            Value = value;
            Name = name;
            TypeName = typeName;
            Kind = kind;
            Visibility = visibility;
        }

        public object Value { get; }

        public string Name { get; }

        public string TypeName { get; }

        public EvaluatedMemberKind Kind { get; }

        public EvaluatedMemberVisibility Visibility { get; }
    }
}
