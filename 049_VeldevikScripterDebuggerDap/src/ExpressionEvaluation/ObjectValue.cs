/*
 * Wraps a raw object with a display name as a DebuggerValue; IsArrayType is true only for a
 * non-null value whose runtime type is an array.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation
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
