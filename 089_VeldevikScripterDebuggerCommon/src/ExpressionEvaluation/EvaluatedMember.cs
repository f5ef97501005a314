using System;

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation
{
    /// <summary>
    /// What kind of member an evaluated value is.
    /// </summary>
    public enum EvaluatedMemberKind
    {
        None,
        Variable,
        Field,
        Property,
    }

    /// <summary>
    /// The visibility of an evaluated member.
    /// </summary>
    public enum EvaluatedMemberVisibility
    {
        None,
        Public,
        Protected,
        Internal,
        Private,
    }

    /// <summary>
    /// Which members of a value to evaluate: a scope (Instance, Static), a visibility (Public
    /// for public and protected, Internal for private and internal) and the member kinds that
    /// hold a value.
    /// </summary>
    [Flags]
    public enum EvaluatedMemberAttributes
    {
        None = 0,
        Instance = 1 << 0,
        Static = 1 << 1,
        Public = 1 << 2,
        Internal = 1 << 3,

        /// <summary>
        /// Fields (dynamic attributes of script objects count as fields).
        /// </summary>
        Field = 1 << 4,

        /// <summary>
        /// Members that return a value (fields and property getters).
        /// </summary>
        ReturnsValue = 1 << 5,

        Default = Instance | Public | Internal | Field | ReturnsValue,
        All = Instance | Static | Public | Internal | Field | ReturnsValue,
    }

    /// <summary>
    /// Type, kind and visibility of an evaluated member.
    /// </summary>
    public class EvaluatedMemberMetadata
    {
        public EvaluatedMemberMetadata(string typeFullName)
            : this(typeFullName, EvaluatedMemberKind.None, EvaluatedMemberVisibility.None, false)
        {
        }

        public EvaluatedMemberMetadata(string typeFullName, EvaluatedMemberKind memberKind, EvaluatedMemberVisibility visibility, bool isStatic)
        {
            TypeFullName = typeFullName;
            MemberKind = memberKind;
            Visibility = visibility;
            IsStatic = isStatic;
        }

        public string TypeFullName { get; }

        public EvaluatedMemberKind MemberKind { get; }

        public EvaluatedMemberVisibility Visibility { get; }

        public bool IsStatic { get; }
    }

    /// <summary>
    /// How a value's children are listed.
    /// </summary>
    [Flags]
    public enum EvaluationOptions
    {
        /// <summary>
        /// Grouped expansion chosen by the format specifiers of the expression.
        /// </summary>
        Default = 0,

        /// <summary>
        /// All members at once, whatever the specifiers.
        /// </summary>
        LegacyAllMembersMode = 1,
    }

    /// <summary>
    /// A value the debugger evaluated, as the evaluation providers see it.
    /// </summary>
    public abstract class DebuggerValue
    {
        public abstract string Name { get; }

        public abstract bool IsArrayType { get; }
    }
}
