/*
 * Lists and detects the instance fields and readable properties of CLR objects through reflection,
 * for the debugger's member views. Allowed member attributes are turned into binding flags with
 * Static removed, and into visibility predicates that reject private and assembly-scoped members
 * before applying the rules from MemberEvaluationService. Property values come first, then field
 * values, and members whose read throws are logged and left out rather than failing the whole
 * listing.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.Python.ExpressionEvaluation
{
    internal static class ReflectionMembersEvaluator
    {
        public static IEnumerable<MemberValue> EvaluateMembers(
        object value,
        EvaluatedMemberAttributes allowedAttributes,
        Func<FieldInfo, bool> fieldPredicate,
        Func<MethodInfo, bool> methodPredicate)
        {
            var bindingFlags = GetBindingFlags(allowedAttributes);
            var fieldVisibilityPredicate = GetFieldVisibilityPredicate(allowedAttributes);

            // An optional caller predicate narrows the set further; a null predicate accepts every
            // member that passes the visibility check.
            var fieldConditions = new Func<FieldInfo, bool>(field =>
            {
                return (fieldPredicate == null || fieldPredicate(field)) &&
                   fieldVisibilityPredicate(field);
            });

            var methodVisibilityPredicate = GetMethodVisibilityPredicate(allowedAttributes);
            var methodConditions = new Func<MethodInfo, bool>(method =>
            {
                return (methodPredicate == null || methodPredicate(method)) &&
                   methodVisibilityPredicate(method);
            });

            var propertyValues = GetPropertyValues(value, bindingFlags, methodConditions);
            var fieldValues = GetFieldValues(value, bindingFlags, fieldConditions);

            return propertyValues.Concat(fieldValues);
        }

        /// <summary>
        /// Null values and arrays report no members; fields are checked before property getters so
        /// the first visible one ends the search.
        /// </summary>
        public static bool HasMembers(object value, EvaluatedMemberAttributes allowedAttributes)
        {
            if (value == null) 
                return false;
            Type type = value.GetType();
            if (type.IsArray) 
                return false;

            var bindingFlags = GetBindingFlags(allowedAttributes);
            var fieldVisibilityPredicate = GetFieldVisibilityPredicate(allowedAttributes);
            var hasVisibleField =
               GetFields(value, bindingFlags).Any(fieldVisibilityPredicate);
            if (hasVisibleField)
                return hasVisibleField;
            var methodVisibilityPredicate = GetMethodVisibilityPredicate(allowedAttributes);
            var hasVisibleProperty =
               GetPropertyGetters(value, bindingFlags).Any(methodVisibilityPredicate);
            if (hasVisibleProperty)
                return hasVisibleProperty;
            return false;
        }

        private static Func<MethodInfo, bool> GetMethodVisibilityPredicate(
        EvaluatedMemberAttributes allowedAttributes)
        {
            var predicate = MemberEvaluationService.GetMethodPredicateForMemberAttributes(allowedAttributes);

            return method =>
            {
                // Private, internal, private protected and protected internal methods are
                // rejected, so only public and protected getters reach the service predicate.
                if (method.IsPrivate || method.IsAssembly || method.IsFamilyAndAssembly || method.IsFamilyOrAssembly)
                    return false;
                return predicate(method);
            };
        }

        private static Func<FieldInfo, bool> GetFieldVisibilityPredicate(EvaluatedMemberAttributes allowedAttributes)
        {
            var predicate = MemberEvaluationService.GetFieldPredicateForMemberAttributes(allowedAttributes);

            return field =>
            {
                // Applies the same access rule to fields as the method predicate does to getters.
                if (field.IsPrivate || field.IsAssembly || field.IsFamilyAndAssembly || field.IsFamilyOrAssembly)
                    return false;
                return predicate(field);
            };
        }

        private static IEnumerable<PropertyInfo> GetProperties(
        object value,
            BindingFlags bindingFlags)
        {
            if (value == null)
                yield break;

            var properties = value.GetType().GetProperties(bindingFlags | BindingFlags.FlattenHierarchy);

            foreach (var property in properties)
            {
                var getter = property.GetGetMethod();

                // GetGetMethod() without arguments returns only a public getter, so write-only
                // properties and those with non-public getters are skipped, and indexers are
                // dropped because their getters take parameters.
                if (getter == null || getter.GetParameters().Any())
                    continue;

                yield return property;
            }
        }

        private static BindingFlags GetBindingFlags(EvaluatedMemberAttributes allowedAttributes)
        {
            var bindingFlags = MemberEvaluationService.GetBindingFlagsForMemberAttributes(allowedAttributes);

            // Static members are removed from every lookup, whatever the allowed attributes
            // request.
            return bindingFlags & ~(BindingFlags.Static);
        }

        private static IEnumerable<MethodInfo> GetPropertyGetters(
            object value,
            BindingFlags bindingFlags)
        {
            return GetProperties(value, bindingFlags)
                .Select(p => p.GetGetMethod());
        }

        private static MemberValue[] GetPropertyValues(
            object value,
            BindingFlags bindingFlags,
            Func<MethodInfo, bool> predicate = null)
        {
            var valuesList = new List<MemberValue>();
            var added = new HashSet<string>();
            var properties = GetProperties(value, bindingFlags);
            foreach (var property in properties)
            {
                var getter = property.GetGetMethod();
                if (predicate != null && !predicate(getter))
                    continue;

                var name = property.Name;
                // When two properties share a name, for example one hidden with new in a derived
                // class, only the first one returned by reflection is kept.
                if (added.Contains(name)) continue;
                added.Add(name);
                try
                {
                    // A static property is read with a null target; for instance members the
                    // inspected object is passed.
                    var propertyValue = property.GetValue(property.IsStatic() ? null : value);
                    var memberValue = new MemberValue(propertyValue, name, property.PropertyType.FullName,
                        EvaluatedMemberKind.Property, MemberEvaluationService.GetMethodVisibility(getter));
                    valuesList.Add(memberValue);
                }
                catch (Exception ex)
                {
                    // A getter that throws is only written to debug output and its property is
                    // omitted.
                    Debug.WriteLine(ex.Message);
                }
            }

            return valuesList.ToArray();
        }

        /// <summary>
        /// Looks only at public accessors unless nonPublic is true; a property counts as static if
        /// any of them is static.
        /// </summary>
        private static bool IsStatic(this PropertyInfo source, bool nonPublic = false) =>
        source.GetAccessors(nonPublic).Any(x => x.IsStatic);

        private static IEnumerable<FieldInfo> GetFields(
            object value,
            BindingFlags bindingFlags =
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
            bool includeCompilerGenerated = false)
        {
            if (value == null)
                yield break;

            var fields = value.GetType().GetFields(bindingFlags | BindingFlags.FlattenHierarchy);

            foreach (var field in fields)
            {
                if (!includeCompilerGenerated && IsCompilerGenerated(field))
                    continue;
                yield return field;
            }
        }

        private static MemberValue[] GetFieldValues(
            object value,
            BindingFlags bindingFlags =
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public,
            Func<FieldInfo, bool> fieldPredicate = null,
            bool includeCompilerGenerated = false)
        {
            var valuesList = new List<MemberValue>();
            var fields = GetFields(value, bindingFlags, includeCompilerGenerated);
            foreach (var field in fields)
            {
                if (fieldPredicate == null || fieldPredicate(field))
                {
                    try
                    {
                        // Static fields are read with a null target, and a failing read omits the
                        // field as for properties.
                        var fieldValue = field.GetValue(field.IsStatic ? null : value);
                        var memberValue = new MemberValue(fieldValue, field.Name, field.FieldType.FullName,
                            EvaluatedMemberKind.Field, MemberEvaluationService.GetFieldVisibility(field));
                        valuesList.Add(memberValue);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }
            }

            return valuesList.ToArray();
        }

        internal static bool IsCompilerGenerated(FieldInfo fi)
        {
            var name = fi.Name;
            // Decides by name alone: any field whose name contains '<', '>' or '$' counts as
            // generated.
            return name.Contains("<") || name.Contains(">") || name.Contains("$");
        }
    }
}
