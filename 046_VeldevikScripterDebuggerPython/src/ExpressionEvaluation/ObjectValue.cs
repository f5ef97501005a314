/*
 * Wraps a raw value with its display name; IsArrayType is false for null and true only when the
 * CLR type is an array.
 */
namespace Veldevik.Scripter.Debugger.Python.ExpressionEvaluation
{
    public class ObjectValue : Veldevik.Scripter.Debugger.ExpressionEvaluation.DebuggerValue
    {
        public ObjectValue(object value, string name)
        {
            this.Value = value;
            this.Name = name;
        }

        public object Value { get; }

        public override string Name { get; }

        public override bool IsArrayType => Value?.GetType()?.IsArray ?? false;
    }
}
