/*
 * Wraps an evaluated object with the name shown for it; a null Value is never treated as an array.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
	public class ObjectValue : DebuggerValue
	{
		public ObjectValue(object value, string name)
		{
			Value = value;
			Name = name;
		}

		public object Value { get; }

		public override bool IsArrayType => Value?.GetType()?.IsArray ?? false;

		public override string Name { get; }
	}
}
