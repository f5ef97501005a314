/*
 * Lists the attributes of IronPython old-style class instances (OldInstance) for the debugger by
 * reaching, through reflection, the debug-view types inside the IronPython assembly. Both Try
 * methods return false for any value that is not an OldInstance, which signals that the value was
 * not handled here; when they return true, the out result holds the answer. The member list comes
 * from the old-instance debug view's non-public Members property, and each entry is turned into a
 * MemberValue through the ObjectDebugView Value property and GetName method. The reflection
 * handles are looked up once, in the nested accessor's static constructor, and then shared by
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using IronPython.Hosting;
using IronPython.Runtime.Types;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
    internal static class DynamicMembersEvaluator
    {
        /// <summary>
        /// Returns true when the value was handled; result then says whether it has at least one
        /// listable attribute.
        /// </summary>
        public static bool TryCheckHasMembers(object value, EvaluatedMemberAttributes allowedAttributes, out bool result)
        {
            result = false;

            if (!(value is OldInstance oldInstance))
            {
                return false;
            }

            // Old-instance attributes are listed only when both instance members and public
            // visibility are allowed; otherwise the instance reports no members.
            if (allowedAttributes.HasFlag(EvaluatedMemberAttributes.Instance) == false ||
                allowedAttributes.HasFlag(EvaluatedMemberAttributes.Public) == false)
            {
                result = false;
            }
            else if (oldInstance != null)
            {
                var list = IronPythonInternalsAccessor.GetMembers(oldInstance);

                // A null list, which means the reflection lookups found nothing, counts the same
                // as an empty one: no members.
                result = list != null && list.Any();
            }

            return true;
        }

        /// <summary>
        /// Returns true with a list, possibly empty, for an old instance whose debug view yields
        /// members; returns false with a null result for other values or when the debug view cannot
        /// be reached.
        /// </summary>
        public static bool TryEvaluateMembers(object value, out IEnumerable<MemberValue> result)
        {
            result = null;

            if (value is OldInstance oldInstance)
            {
                var members = IronPythonInternalsAccessor.GetMembers(oldInstance);

                if (members != null)
                {
                    var list = new List<MemberValue>();

                    foreach (var member in members)
                    {
                        var x = IronPythonInternalsAccessor.GetMemberValue(member);

                        // Entries whose details cannot be read through reflection come back null
                        // and are left out rather than shown as blanks.
                        if (x != null)
                        {
                            list.Add(x);
                        }
                    }

                    result = list;

                    return true;
                }
            }

            result = null;

            return false;
        }

        internal static class IronPythonInternalsAccessor
        {
            private static readonly Type DebugViewType;
            private static readonly ConstructorInfo DebugViewConstructor;
            private static readonly Type ObjectDebugViewType;
            private static readonly PropertyInfo ObjectValueProperty;
            private static readonly MethodInfo ObjectGetNameMethod;
            private static readonly PropertyInfo MembersProperty;

            /// <summary>
            /// GetType with throwOnError set throws when a type is absent, so the first use of this
            /// class then fails with a TypeInitializationException; constructor, property or method
            /// lookups that find nothing leave null, which GetMembers and GetMemberValue check
            /// before use.
            /// </summary>
            static IronPythonInternalsAccessor()
            {
                DebugViewType = typeof(Python).Assembly.GetType("IronPython.Runtime.Types.OldInstance+OldInstanceDebugView", throwOnError: true);
                DebugViewConstructor = DebugViewType?.GetConstructor(BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, new[] { typeof(OldInstance) }, null);
                MembersProperty = DebugViewType?.GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance);
                ObjectDebugViewType = typeof(Python).Assembly.GetType("IronPython.Runtime.ObjectDebugView", throwOnError: true);
                ObjectValueProperty = ObjectDebugViewType?.GetProperty("Value", BindingFlags.Instance | BindingFlags.Public);
                ObjectGetNameMethod = ObjectDebugViewType?.GetMethod("GetName", BindingFlags.Instance | BindingFlags.Public);
            }

            /// <summary>
            /// Builds a fresh debug view over the instance on each call and reads its Members
            /// property; returns null if the constructor or property could not be found.
            /// </summary>
            public static IEnumerable<object> GetMembers(OldInstance value)
            {
                if (MembersProperty == null || DebugViewConstructor == null)
                {
                    return null;
                }

                var debugView = DebugViewConstructor.Invoke(new[] { value });

                // The cast requires Members to hold something enumerable as objects; any other
                // type raises InvalidCastException here.
                return (IEnumerable<object>)MembersProperty.GetValue(debugView);
            }

            /// <summary>
            /// Each entry is read as an ObjectDebugView: it is reported as a public variable, and
            /// its type name comes from the runtime value, so it is null when the value is null.
            /// </summary>
            public static MemberValue GetMemberValue(object member)
            {
                if (ObjectValueProperty == null || ObjectGetNameMethod == null)
                {
                    return null;
                }

                var newValue = ObjectValueProperty.GetValue(member);
                var value = newValue;
                var name = (string)ObjectGetNameMethod.Invoke(member, new object[] { });
                var typeName = newValue?.GetType()?.FullName;
                var result = new MemberValue(value, name, typeName, EvaluatedMemberKind.Variable, EvaluatedMemberVisibility.Public);

                return result;
            }
        }
    }
}
