// Stand-in for OmniSharp's DebugAdapter client (OmniSharp.Extensions.DebugAdapter.Protocol.Models),
// which NuGet does not serve: the DAP model types the Veldevik DAP debuggers read and write.
namespace OmniSharp.Extensions.DebugAdapter.Protocol.Models
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// A list sent as a JSON array.
    /// </summary>
    public class Container<T> : List<T>
    {
        public Container()
        {
        }

        public Container(IEnumerable<T> items)
            : base(items)
        {
        }

        public Container(params T[] items)
            : base(items)
        {
        }
    }

    /// <summary>
    /// A DAP value that is a string with well-known values, compared by its text.
    /// </summary>
    public abstract class StringValue<T> : IEquatable<T>
        where T : StringValue<T>
    {
        private readonly string value;

        protected StringValue(string value)
        {
            this.value = value;
        }

        public static bool operator ==(StringValue<T> a, StringValue<T> b) => Equals(a, b);

        public static bool operator !=(StringValue<T> a, StringValue<T> b) => !Equals(a, b);

        public bool Equals(T other) => other != null && other.value == value;

        public override bool Equals(object obj) => obj is T other && Equals(other);

        public override int GetHashCode() => value?.GetHashCode() ?? 0;

        public override string ToString() => value;
    }

    /// <summary>
    /// Writes a <see cref="StringValue{T}"/> as its text and reads it back through the type's string constructor.
    /// </summary>
    internal class StringValueConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : Activator.CreateInstance(objectType, reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    [JsonConverter(typeof(StringValueConverter))]
    public sealed class PathFormat : StringValue<PathFormat>
    {
        public static readonly PathFormat Path = new PathFormat("path");

        public PathFormat(string value)
            : base(value)
        {
        }

        public static implicit operator PathFormat(string value) => new PathFormat(value);
    }

    [JsonConverter(typeof(StringValueConverter))]
    public sealed class VariablePresentationHintKind : StringValue<VariablePresentationHintKind>
    {
        public static readonly VariablePresentationHintKind Property = new VariablePresentationHintKind("property");
        public static readonly VariablePresentationHintKind Data = new VariablePresentationHintKind("data");

        public VariablePresentationHintKind(string value)
            : base(value)
        {
        }

        public static implicit operator VariablePresentationHintKind(string value) => new VariablePresentationHintKind(value);
    }

    [JsonConverter(typeof(StringValueConverter))]
    public sealed class VariableVisibility : StringValue<VariableVisibility>
    {
        public static readonly VariableVisibility Public = new VariableVisibility("public");
        public static readonly VariableVisibility Private = new VariableVisibility("private");
        public static readonly VariableVisibility Protected = new VariableVisibility("protected");
        public static readonly VariableVisibility Internal = new VariableVisibility("internal");

        public VariableVisibility(string value)
            : base(value)
        {
        }

        public static implicit operator VariableVisibility(string value) => new VariableVisibility(value);
    }

    [JsonConverter(typeof(StringValueConverter))]
    public sealed class VariableAttributes : StringValue<VariableAttributes>
    {
        public static readonly VariableAttributes Static = new VariableAttributes("static");

        public VariableAttributes(string value)
            : base(value)
        {
        }

        public static implicit operator VariableAttributes(string value) => new VariableAttributes(value);
    }

    public class Source
    {
        public string Name { get; set; }

        public string Path { get; set; }
    }

    public class SourceBreakpoint
    {
        public int Line { get; set; }
    }

    public class StackFrame
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public Source Source { get; set; }

        public int Line { get; set; }
    }

    public class Scope
    {
        public string Name { get; set; }

        public string PresentationHint { get; set; }

        public long VariablesReference { get; set; }
    }

    public class VariablePresentationHint
    {
        public VariablePresentationHintKind Kind { get; set; }

        public Container<VariableAttributes> Attributes { get; set; }

        public VariableVisibility Visibility { get; set; }
    }

    public class Variable
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }

        public VariablePresentationHint PresentationHint { get; set; }

        public string EvaluateName { get; set; }

        public long VariablesReference { get; set; }
    }

    public class ValueFormat
    {
    }

    public class GotoTarget
    {
        public long Id { get; set; }

        public int Line { get; set; }
    }

    public class ExceptionDetails
    {
        public string Message { get; set; }

        public string TypeName { get; set; }

        public string EvaluateName { get; set; }
    }
}
