/*
 * Holds one evaluated member, its value, name, type name, kind and visibility, as produced by the
 * Python dictionary and reflection member evaluators; all properties are set once in the
 * constructor.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.Python.ExpressionEvaluation
{
    public class MemberValue
    {
        public MemberValue(
        object value,
        string name,
        string typeName,
            EvaluatedMemberKind kind,
            EvaluatedMemberVisibility visibility)
        {
            Value = value;
            Name = name;
            TypeName = typeName;
            Kind = kind;
            Visibility = visibility;
        }

        public object Value { get; }

        public string Name { get; }

        /// <summary>
        /// May be null: the dynamic evaluator passes null as the type name of a null attribute
        /// value.
        /// </summary>
        public string TypeName { get; }

        public EvaluatedMemberKind Kind { get; }

        public EvaluatedMemberVisibility Visibility { get; }
    }
}
