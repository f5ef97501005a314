using System;
using System.Reflection;

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation
{
    /// <summary>
    /// Maps <see cref="EvaluatedMemberAttributes"/> to reflection binding flags and visibility
    /// predicates, and reflection members to <see cref="EvaluatedMemberVisibility"/>.
    /// </summary>
    public static class MemberEvaluationService
    {
        /// <summary>
        /// Public and NonPublic are always included; visibility is filtered by the predicates.
        /// </summary>
        public static BindingFlags GetBindingFlagsForMemberAttributes(EvaluatedMemberAttributes attributes)
        {
            var bindingAttributes = BindingFlags.Public | BindingFlags.NonPublic;

            if ((attributes & EvaluatedMemberAttributes.Instance) != 0)
                bindingAttributes |= BindingFlags.Instance;

            if ((attributes & EvaluatedMemberAttributes.Static) != 0)
                bindingAttributes |= BindingFlags.Static;

            return bindingAttributes;
        }

        /// <summary>
        /// Public passes public and protected fields, Internal the others; both or neither pass all.
        /// </summary>
        public static Func<FieldInfo, bool> GetFieldPredicateForMemberAttributes(EvaluatedMemberAttributes attributes)
        {
            bool isPublic = (attributes & EvaluatedMemberAttributes.Public) != 0;
            bool isInternal = (attributes & EvaluatedMemberAttributes.Internal) != 0;
            if (isPublic && !isInternal)
                return field => field.IsPublic || field.IsFamily;
            if (isInternal && !isPublic)
                return field => field.IsPrivate || field.IsAssembly || field.IsFamilyAndAssembly || field.IsFamilyOrAssembly;
            return field => true;
        }

        /// <summary>
        /// The same rule as <see cref="GetFieldPredicateForMemberAttributes"/>, for methods (property getters).
        /// </summary>
        public static Func<MethodInfo, bool> GetMethodPredicateForMemberAttributes(EvaluatedMemberAttributes attributes)
        {
            bool isPublic = (attributes & EvaluatedMemberAttributes.Public) != 0;
            bool isInternal = (attributes & EvaluatedMemberAttributes.Internal) != 0;
            if (isPublic && !isInternal)
                return method => method.IsPublic || method.IsFamily;
            if (isInternal && !isPublic)
                return method => method.IsPrivate || method.IsAssembly || method.IsFamilyAndAssembly || method.IsFamilyOrAssembly;
            return method => true;
        }

        /// <summary>
        /// Protected internal and private protected map to Internal.
        /// </summary>
        public static EvaluatedMemberVisibility GetFieldVisibility(FieldInfo field)
        {
            if (field.IsPublic)
                return EvaluatedMemberVisibility.Public;
            if (field.IsFamily)
                return EvaluatedMemberVisibility.Protected;
            if (field.IsPrivate)
                return EvaluatedMemberVisibility.Private;
            if (field.IsAssembly || field.IsFamilyAndAssembly || field.IsFamilyOrAssembly)
                return EvaluatedMemberVisibility.Internal;
            throw new Exception("Unable to determine visibility for field: " + field);
        }

        /// <summary>
        /// Uses the same order and mapping as <see cref="GetFieldVisibility"/>.
        /// </summary>
        public static EvaluatedMemberVisibility GetMethodVisibility(MethodInfo method)
        {
            if (method.IsPublic)
                return EvaluatedMemberVisibility.Public;
            if (method.IsFamily)
                return EvaluatedMemberVisibility.Protected;
            if (method.IsPrivate)
                return EvaluatedMemberVisibility.Private;
            if (method.IsAssembly || method.IsFamilyAndAssembly || method.IsFamilyOrAssembly)
                return EvaluatedMemberVisibility.Internal;
            throw new Exception("Unable to determine visibility for method: " + method);
        }
    }
}
