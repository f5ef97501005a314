/*
 * Wraps a named value as a DebuggerValue; IsArrayType is true only when the runtime value's type
 * is an array, so a null value is not.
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

        public override bool IsArrayType => Value?.GetType()?.IsArray == true;

        public override string Name { get; }
    }
}
