/*
 * Lists the attributes of Python class instances (IPythonObject; IronPython 3 has no old-style
 * OldInstance), which plain reflection cannot show, by driving IronPython's internal
 * UserTypeDebugView through reflection. Both Try methods return false for any other value, so
 * the caller falls back to the reflection evaluator, and return true when they handled the value.
 * The nested accessor resolves the internal types and members once. It then constructs a debug
 * view per instance, reads its Members, and unpacks each entry into a MemberValue.
 */
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using IronPython.Hosting;
using IronPython.Runtime.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
	static class DynamicMembersEvaluator
	{
		public static bool TryCheckHasMembers(object value, EvaluatedMemberAttributes allowedAttributes, out bool result)
		{
			result = default(bool);

			if (!(value is IPythonObject pythonObject))
				return false;

			bool hasMembers = false;
			// Attributes are counted only when both Instance and ReturnsValue are allowed;
			// otherwise a Python instance is still treated as handled and reported as having no
			// members.
			if (((allowedAttributes & EvaluatedMemberAttributes.Instance) != 0) && ((allowedAttributes & EvaluatedMemberAttributes.ReturnsValue) != 0))
			{
				var members = IronPythonInternalsAccessor.GetMembers(pythonObject);
				hasMembers = members.Any();
			}

			result = hasMembers;
			return true;
		}

		public static bool TryEvaluateMembers(object value, out IEnumerable<MemberValue> result)
		{
			result = default(IEnumerable<MemberValue>);
			
			if (!(value is IPythonObject pythonObject))
				return false;

			// Unlike the reflection path, no allowed attributes or predicates are applied, so
			// every attribute the debug view exposes is listed.
			var members = IronPythonInternalsAccessor.GetMembers(pythonObject);

			List<MemberValue> memberValues = new List<MemberValue>();

			foreach (object member in members)
			{
				memberValues.Add(IronPythonInternalsAccessor.GetMemberValue(member));
			}

			result = memberValues;
			return true;
		}

		internal static class IronPythonInternalsAccessor
		{

			private static readonly Type DebugViewType;
			private static readonly ConstructorInfo DebugViewConstructor;
			private static readonly PropertyInfo MembersProperty;

			private static readonly Type ObjectDebugViewType;
			private static readonly PropertyInfo ObjectValueProperty;
			private static readonly MethodInfo ObjectGetNameMethod;

			/// <summary>
			/// This runs once before first use. Both type lookups pass throwOnError true, so a
			/// missing internal type makes this constructor fail, and every later use then throws
			/// TypeInitializationException.
			/// </summary>
			static IronPythonInternalsAccessor()
			{
				// Internal classes
				DebugViewType = typeof(Python).Assembly.GetType("IronPython.Runtime.Operations.UserTypeDebugView", true);
				DebugViewConstructor = DebugViewType.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(IPythonObject) }, null);
				MembersProperty = DebugViewType.GetProperty("Members", BindingFlags.Instance | BindingFlags.NonPublic);

				ObjectDebugViewType = DebugViewType.Assembly.GetType("IronPython.Runtime.ObjectDebugView", true);
				ObjectValueProperty = ObjectDebugViewType.GetProperty("Value", BindingFlags.Instance | BindingFlags.Public);
				ObjectGetNameMethod = ObjectDebugViewType.GetMethod("GetName", BindingFlags.Instance | BindingFlags.Public);
			}

			public static IEnumerable<object> GetMembers(IPythonObject value)
			{
				var debugView = DebugViewConstructor.Invoke(new object[] { value });
				return (IEnumerable<object>)MembersProperty.GetValue(debugView);
			}

			public static MemberValue GetMemberValue(object member)
			{
				var value = ObjectValueProperty.GetValue(member);
				var name = (string)ObjectGetNameMethod.Invoke(member, new object[0]);
				// A null attribute value gives a null type name. Kind is always None and
				// visibility is always Public.
				var typeName = value?.GetType()?.FullName;
				return new MemberValue(value, name, typeName, EvaluatedMemberKind.None, EvaluatedMemberVisibility.Public);
			}
		}
	}
}
