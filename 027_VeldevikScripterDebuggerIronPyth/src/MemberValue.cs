/*
 * Holds one member as shown by the debugger: its value, name, type name, kind and visibility, all
 * set once in the constructor through get-only properties. The reflection and dynamic member
 * evaluators both produce these.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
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
