/*
 * Lists, and tests for the presence of, an object's properties and fields through reflection.
 * Binding flags come from MemberEvaluationService with Static cleared. Visibility filters reject
 * private, internal, private protected and protected internal members, and they also apply the
 * attribute predicate. Properties come first and are deduplicated by name, then fields follow,
 * with compiler-generated names skipped. A member whose getter or field read throws is left out
 * without any error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation
{
    internal static class ReflectionMembersEvaluator
    {
        /// <summary>
        /// Evaluates all members.
        /// </summary>
        public static IEnumerable<MemberValue> EvaluateMembers(
            object value,
            EvaluatedMemberAttributes allowedAttributes,
            Func<FieldInfo, bool> fieldPredicate,
            Func<MethodInfo, bool> methodPredicate)
        {
            // Static is already cleared here, so only instance members are requested.
            BindingFlags flags = GetBindingFlags(allowedAttributes);

            Func<FieldInfo, bool> fieldVisibilityPredicate = GetFieldVisibilityPredicate(allowedAttributes);
            // The caller's predicate is optional; when given, a field must pass it and the
            // visibility filter.
            Func<FieldInfo, bool> fieldPredicateWithVisibility = (field) =>
                (fieldPredicate == null || fieldPredicate(field)) && fieldVisibilityPredicate(field);

            Func<MethodInfo, bool> methodVisibilityPredicate = GetMethodVisibilityPredicate(allowedAttributes);
            Func<MethodInfo, bool> methodPredicateWithVisibility = (method) =>
                (methodPredicate == null || methodPredicate(method)) && methodVisibilityPredicate(method);

            // Properties are listed before fields in the combined result.
            var properties = GetPropertyValues(value, flags, methodPredicateWithVisibility);
            var fields = GetFieldValues(value, flags, fieldPredicateWithVisibility);

            return properties.Concat(fields);
        }

        /// <summary>
        /// Gets value for flag, whether it has members.
        /// </summary>
        /// <returns>True if object has members, false otherwise.</returns>
        public static bool HasMembers(object value, EvaluatedMemberAttributes allowedAttributes)
        {
            if(value == null)
            {
                return false;
            }

            var type = value.GetType();
            // Arrays report no members here; their elements are expanded by the service's array
            // path instead.
            if(type.IsArray)
            {
                return false;
            }
            else
            {
                BindingFlags flags = GetBindingFlags(allowedAttributes);

                // HasMembers ignores caller predicates and checks fields first; Any stops at the
                // first visible match.
                if (GetFields(value, flags).Any(GetFieldVisibilityPredicate(allowedAttributes)))
                {
                    return true;
                }

                if (GetPropertyGetters(value, flags).Any(GetMethodVisibilityPredicate(allowedAttributes)))
                {
                    return true;
                }
            }

            return false;
        }

        private static Func<MethodInfo, bool> GetMethodVisibilityPredicate(
            EvaluatedMemberAttributes allowedAttributes)
        {
            var predicate = MemberEvaluationService.GetMethodPredicateForMemberAttributes(allowedAttributes);
            // Public and protected (family) getters pass, and the rest are rejected before the
            // attribute predicate runs.
            return (method) => !method.IsPrivate
                && !method.IsAssembly
                && !method.IsFamilyAndAssembly
                && !method.IsFamilyOrAssembly
                && predicate(method);
        }

        private static Func<FieldInfo, bool> GetFieldVisibilityPredicate(
            EvaluatedMemberAttributes allowedAttributes)
        {
            var predicate = MemberEvaluationService.GetFieldPredicateForMemberAttributes(allowedAttributes);
            // Applies the same visibility rule as for methods, here to fields.
            return (field) => !field.IsPrivate
                && !field.IsAssembly
                && !field.IsFamilyAndAssembly
                && !field.IsFamilyOrAssembly
                && predicate(field);
        }

        /// <summary>
        /// Gets the properties from the instance.
        /// </summary>
        /// <param name="value">The value. Any object.</param>
        /// <param name="bindingFlags">The binding flags.</param>
        /// <returns>The sequence of the properties.</returns>
        private static IEnumerable<PropertyInfo> GetProperties(
            object value,
            BindingFlags bindingFlags)
        {
            if (value == null)
            {
                yield break;
            }

            var type = value.GetType();

            var runtimeProperties = type.GetProperties(bindingFlags | BindingFlags.FlattenHierarchy);
            foreach (var p in runtimeProperties)
            {
                // GetGetMethod() with no arguments returns only a public get accessor, so
                // properties whose getter is not public are skipped.
                var getmethod = p.GetGetMethod();
                if (getmethod != null)
                {
                    var indexParams = getmethod.GetParameters();
                    // Indexers are skipped because their getters take parameters and cannot be
                    // read without arguments.
                    if (!indexParams.Any())
                    {
                        yield return p;
                    }
                }
            }
        }

        private static BindingFlags GetBindingFlags(
            EvaluatedMemberAttributes allowedAttributes)
        {
            var flags = MemberEvaluationService.GetBindingFlagsForMemberAttributes(allowedAttributes);

            // do not include static fields from hierarcy to avoid duplicates
            flags = flags & ~BindingFlags.Static;

            return flags;
        }

        /// <summary>
        /// Gets property getter method info.
        /// </summary>
        private static IEnumerable<MethodInfo> GetPropertyGetters(object value, BindingFlags bindingFlags)
        {
            // GetProperties only yields properties with a public getter, so no getter here is
            // null.
            return GetProperties(value, bindingFlags).Select(x => x.GetGetMethod());
        }

        private static MemberValue[] GetPropertyValues(
            object value,
            BindingFlags bindingFlags,
            Func<MethodInfo, bool> predicate = null)
        {
            var list = new List<MemberValue>();

            // Reflection can return several properties with one name, e.g. a base property hidden
            // by a derived one; only the first returned is kept.
            var existingNames = new HashSet<string>();

            var properties = GetProperties(value, bindingFlags);

            foreach (var property in properties)
            {
                var getMethodInfo = property.GetGetMethod();
                if (predicate == null || predicate(getMethodInfo))
                {
                    string name = property.Name;
                    if (!existingNames.Contains(name))
                    {
                        existingNames.Add(name);

                        try
                        {
                            // A static getter is invoked with a null target; otherwise the
                            // inspected object is the target.
                            var propertyValue = property.GetValue(getMethodInfo.IsStatic ? null : value);

                            var item = new MemberValue(
                               propertyValue,
                               name,
                               property.PropertyType.FullName,
                                EvaluatedMemberKind.Property,
                              MemberEvaluationService.GetMethodVisibility(getMethodInfo));

                            list.Add(item);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return list.ToArray();
        }

        private static IEnumerable<FieldInfo> GetFields(
            object value,
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
            bool includeCompilerGenerated = false)
        {
            if (value == null)
            {
                yield break;
            }

            var type = value.GetType();
            var fields = type.GetFields(bindingFlags | BindingFlags.FlattenHierarchy);

            foreach (var f in fields)
            {
                // By default, fields whose names mark them as compiler-generated are dropped.
                if (includeCompilerGenerated || !IsCompilerGeneratedMemberHelper(f))
                {
                    yield return f;
                }
            }
        }

        private static MemberValue[] GetFieldValues(
            object value,
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
            Func<FieldInfo, bool> fieldPredicate = null,
            bool includeCompilerGenerated = false)
        {
            var list = new List<MemberValue>();

            var fields = GetFields(value, bindingFlags, includeCompilerGenerated);

            foreach(var field in fields)
            { 

            // A field must pass the combined caller and visibility predicate before it is read.
            if (fieldPredicate == null || fieldPredicate(field))
            {
                try
                {
                    var fieldValue = field.GetValue(field.IsStatic ? null : value);

                    var item = new MemberValue(
                       fieldValue,
                       field.Name,
                       field.FieldType.FullName,
                            EvaluatedMemberKind.Field,
                       MemberEvaluationService.GetFieldVisibility(field));

                    list.Add(item);
                
                }
                catch (Exception)
                {
                }
            }
             }

            return list.ToArray();
        }

        /// <summary>
        /// Names containing '&lt;', '&gt;' or '$' are treated as compiler-generated, e.g. the
        /// auto-property backing field "&lt;Name&gt;k__BackingField".
        /// </summary>
        internal static bool IsCompilerGeneratedMemberHelper(FieldInfo fi)
        {
            var name = fi.Name;
            return name.Contains("<") || name.Contains(">") || name.Contains("$");
        }

    }
}
