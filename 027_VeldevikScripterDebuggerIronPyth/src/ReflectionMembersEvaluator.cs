/*
 * Lists an object's instance properties and fields through .NET reflection, reading each into a
 * MemberValue. Binding flags and attribute predicates come from MemberEvaluationService; static
 * members are removed, and members that are private, internal, private protected or protected
 * internal are excluded. EvaluateMembers adds optional caller predicates and returns properties
 * before fields, while HasMembers applies the same filtering only to answer whether any member
 * exists, without reading values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Microsoft.Scripting.Utils;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
    internal static class ReflectionMembersEvaluator
    {
        /// <summary>
        /// Each caller predicate is combined with the visibility predicate by AND; a null caller
        /// predicate leaves only the visibility check. Properties are filtered through their getter
        /// method.
        /// </summary>
        public static IEnumerable<MemberValue> EvaluateMembers(object value, EvaluatedMemberAttributes allowedAttributes, Func<FieldInfo, bool> fieldPredicate, Func<MethodInfo, bool> methodPredicate)
        {
            var bindingFlags = GetBindingFlags(allowedAttributes);

            var fieldVisibilityPredicate = GetFieldVisibilityPredicate(allowedAttributes);
            bool FieldPredicate(FieldInfo field) => (fieldPredicate == null || fieldPredicate(field)) && fieldVisibilityPredicate(field);

            var methodVisibilityPredicate = GetMethodVisibilityPredicate(allowedAttributes);
            bool MethodPredicate(MethodInfo method) => (methodPredicate == null || methodPredicate(method)) && methodVisibilityPredicate(method);

            var propertyValues = GetPropertyValues(value, bindingFlags, MethodPredicate);
            var fieldValues = GetFieldValues(value, bindingFlags, FieldPredicate);

            return propertyValues.Concat(fieldValues);
        }

        /// <summary>
        /// Returns false for null and for arrays; it checks fields first, then property getters. No
        /// value is read, so a property whose getter throws still counts here even though
        /// EvaluateMembers would leave it out.
        /// </summary>
        public static bool HasMembers(object value, EvaluatedMemberAttributes allowedAttributes)
        {
            if (value == null)
            {
                return false;
            }

            var type = value.GetType();

            if (type.IsArray)
            {
                return false;
            }

            var bindingFlags = GetBindingFlags(allowedAttributes);
            var fieldPredicate = GetFieldVisibilityPredicate(allowedAttributes);

            if (GetFields(value, bindingFlags).Any(fieldPredicate))
            {
                return true;
            }

            var methodPredicate = GetMethodVisibilityPredicate(allowedAttributes);

            if (GetPropertyGetters(value, bindingFlags).Any(methodPredicate))
            {
                return true;
            }

            return false;
        }

        private static Func<MethodInfo, bool> GetMethodVisibilityPredicate(EvaluatedMemberAttributes allowedAttributes)
        {
            var predicate = MemberEvaluationService.GetMethodPredicateForMemberAttributes(allowedAttributes);
            // Only public and protected members pass these checks; the service predicate then
            // applies the allowed attributes.
            return method => !method.IsPrivate && !method.IsAssembly && !method.IsFamilyAndAssembly && !method.IsFamilyOrAssembly && predicate(method);
        }

        private static Func<FieldInfo, bool> GetFieldVisibilityPredicate(EvaluatedMemberAttributes allowedAttributes)
        {
            var predicate = MemberEvaluationService.GetFieldPredicateForMemberAttributes(allowedAttributes);
            return field => !field.IsPrivate && !field.IsAssembly && !field.IsFamilyAndAssembly && !field.IsFamilyOrAssembly && predicate(field);
        }

        private static IEnumerable<PropertyInfo> GetProperties(object value, BindingFlags bindingFlags)
        {
            if (value == null)
            {
                yield break;
            }

            var properties = value.GetType().GetProperties(bindingFlags | BindingFlags.FlattenHierarchy);

            foreach (var property in properties)
            {
                // GetGetMethod without arguments returns only a public getter, so properties with
                // a non-public getter or no getter are skipped whatever the binding flags say.
                var method = property.GetGetMethod();

                if (method == null)
                {
                    continue;
                }

                var parameters = method.GetParameters();

                // Indexers, such as an Item property taking an int, have parameters and are
                // skipped because they cannot be read without arguments.
                if (parameters.Any())
                {
                    continue;
                }

                yield return property;
            }
        }

        private static BindingFlags GetBindingFlags(EvaluatedMemberAttributes allowedAttributes)
        {
            var bindingFlags = MemberEvaluationService.GetBindingFlagsForMemberAttributes(allowedAttributes);

            // Static is cleared whatever the service returns, so only instance members are listed.
            return bindingFlags & ~BindingFlags.Static;
        }

        private static IEnumerable<MethodInfo> GetPropertyGetters(object value, BindingFlags bindingFlags)
        {
            return GetProperties(value, bindingFlags).Select(x => x.GetGetMethod());
        }

        private static MemberValue[] GetPropertyValues(object value, BindingFlags bindingFlags, Func<MethodInfo, bool> predicate = null)
        {
            var members = new List<MemberValue>();
            // A property hidden by a same-named property in a derived type can be returned twice;
            // only the first one reflection returns is kept.
            var names = new HashSet<string>();

            var properties = GetProperties(value, bindingFlags);

            foreach (var property in properties)
            {
                var method = property.GetGetMethod();

                if (predicate != null && !predicate(method))
                {
                    continue;
                }

                var name = property.Name;

                if (names.Contains(name))
                {
                    continue;
                }

                names.Add(name);

                // A getter that throws skips that property without failing the whole listing.
                try
                {
                    var newvalue = property.GetValue(property.IsStatic() ? null : value);
                    var member = new MemberValue(newvalue, name, property.PropertyType.FullName, EvaluatedMemberKind.Property, MemberEvaluationService.GetMethodVisibility(method));

                    members.Add(member);
                }
                catch (Exception)
                {
                }
            }

            return members.ToArray();
        }

        private static IEnumerable<FieldInfo> GetFields(object value, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, bool includeCompilerGenerated = false)
        {
            if (value == null)
            {
                yield break;
            }

            var fields = value.GetType().GetFields(bindingFlags | BindingFlags.FlattenHierarchy);

            foreach (var field in fields)
            {
                if (!includeCompilerGenerated && IsFieldCompilerGenerated(field))
                {
                    continue;
                }

                yield return field;
            }
        }

        private static MemberValue[] GetFieldValues(object value, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, Func<FieldInfo, bool> fieldPredicate = null, bool includeCompilerGenerated = false)
        {
            var members = new List<MemberValue>();
            var fields = GetFields(value, bindingFlags, includeCompilerGenerated);

            foreach (var field in fields)
            {
                // Fields are not de-duplicated by name, so a hidden base field and the derived
                // field can both appear.
                if (fieldPredicate == null || fieldPredicate(field))
                {
                    try
                    {
                        var newValue = field.GetValue(field.IsStatic ? null : value);
                        var member = new MemberValue(newValue, field.Name, field.FieldType.FullName, EvaluatedMemberKind.Field, MemberEvaluationService.GetFieldVisibility(field));

                        members.Add(member);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return members.ToArray();
        }

        /// <summary>
        /// A field counts as compiler-generated when its name contains &lt;, &gt; or $, as in a
        /// backing field named &lt;Name&gt;k__BackingField.
        /// </summary>
        internal static bool IsFieldCompilerGenerated(FieldInfo fi)
        {
            var name = fi.Name;
            if (name.Contains("<") || name.Contains(">") || name.Contains("$"))
                return true;

            return false;
        }
    }
}
