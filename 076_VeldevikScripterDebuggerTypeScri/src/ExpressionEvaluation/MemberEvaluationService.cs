/*
 * Translates an EvaluatedMemberAttributes mask into reflection filters, and maps reflection
 * members back to a visibility label. Static versus instance selection goes into BindingFlags,
 * which always include both public and non-public. Narrowing by visibility is left to the field
 * and method predicates. The two visibility methods classify one member and throw when none of the
 * access checks match.
 */
using System;
using System.Reflection;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal static class MemberEvaluationService
    {
        public static BindingFlags GetBindingFlagsForMemberAttributes(EvaluatedMemberAttributes attributes)
        {
            // With neither Instance nor Static in the mask, reflection returns no members at all.
            // Example: Static | PrivateAndInternal gives Public | NonPublic | Static.
            var bindingAttributes = BindingFlags.Public | BindingFlags.NonPublic;

            if ((attributes & EvaluatedMemberAttributes.Instance) != 0)
            {
                bindingAttributes |= BindingFlags.Instance;
            }

            if ((attributes & EvaluatedMemberAttributes.Static) != 0)
            {
                bindingAttributes |= BindingFlags.Static;
            }

            return bindingAttributes;
        }

        public static Func<FieldInfo, bool> GetFieldPredicateForMemberAttributes(EvaluatedMemberAttributes attributes)
        {
            // Asking for both visibility groups, or for neither (the final fallback), accepts
            // every field.
            if ((attributes & EvaluatedMemberAttributes.PrivateAndInternal) != 0
             && (attributes & EvaluatedMemberAttributes.PublicAndProtected) != 0)
            {
                return field => true;
            }
            else
            if ((attributes & EvaluatedMemberAttributes.PublicAndProtected) != 0)
            {
                // IsFamily is plain protected only, so protected internal and private protected
                // fall into the other group.
                return field => field.IsPublic || field.IsFamily;
            }
            else
            if ((attributes & EvaluatedMemberAttributes.PrivateAndInternal) != 0)
            {
                // Example: a protected internal field has IsFamilyOrAssembly set, so it is shown
                // only when PrivateAndInternal is requested.
                return field => field.IsPrivate || field.IsAssembly || field.IsFamilyAndAssembly || field.IsFamilyOrAssembly;
            }

            return field => true;
        }

        public static Func<MethodInfo, bool> GetMethodPredicateForMemberAttributes(EvaluatedMemberAttributes attributes)
        {
            // Same rules as the field predicate, applied to methods.
            if ((attributes & EvaluatedMemberAttributes.PrivateAndInternal) != 0
             && (attributes & EvaluatedMemberAttributes.PublicAndProtected) != 0)
            {
                return method => true;
            }
            else
            if ((attributes & EvaluatedMemberAttributes.PublicAndProtected) != 0)
            {
                return method => method.IsPublic || method.IsFamily;
            }
            else
            if ((attributes & EvaluatedMemberAttributes.PrivateAndInternal) != 0)
            {
                return method => method.IsPrivate || method.IsAssembly || method.IsFamilyAndAssembly || method.IsFamilyOrAssembly;
            }

            return method => true;
        }

        public static EvaluatedMemberVisibility GetFieldVisibility(FieldInfo field)
        {
            // The checks run in the order public, protected, private, then the three internal
            // forms, so protected internal is labelled Internal.
            if (field.IsPublic)
            {
                return EvaluatedMemberVisibility.Public;
            }
            if (field.IsFamily)
            {
                return EvaluatedMemberVisibility.Protected;
            }
            if (field.IsPrivate)
            {
                return EvaluatedMemberVisibility.Private;
            }
            if (field.IsAssembly || field.IsFamilyAndAssembly || field.IsFamilyOrAssembly)
            {
                return EvaluatedMemberVisibility.Internal;
            }

            // Reached only when reflection reports none of the access flags.
            throw new Exception("Unable to determine visibility for field: " + field);
        }

        public static EvaluatedMemberVisibility GetMethodVisibility(MethodInfo method)
        {
            // Mirrors GetFieldVisibility for methods, including the exception when no check
            // matches.
            if (method.IsPublic)
            {
                return EvaluatedMemberVisibility.Public;
            }
            if (method.IsFamily)
            {
                return EvaluatedMemberVisibility.Protected;
            }
            if (method.IsPrivate)
            {
                return EvaluatedMemberVisibility.Private;
            }
            if (method.IsAssembly || method.IsFamilyAndAssembly || method.IsFamilyOrAssembly)
            {
                return EvaluatedMemberVisibility.Internal;
            }

            throw new Exception("Unable to determine visibility for method: " + method);
        }
    }
}
