/*
 * Immutable record of one child member read from an object: its value, name, type name, kind and
 * visibility, used when building watch results.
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
