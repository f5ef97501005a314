/*
 * Lists the readable instance fields and properties of a .NET object through reflection for the
 * watch view, and reports whether an object has any. EvaluateMembers builds binding flags and
 * visibility filters from the allowed attributes, then collects property values before field
 * values. HasMembers applies the same flags and visibility tests but stops at the first match.
 * Both paths share GetBindingFlags, which always removes static members, and GetProperties, which
 * keeps only properties with a parameterless getter. A member whose read throws is dropped rather
 * than failing the whole listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Microsoft.Scripting.Utils;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
	static class ReflectionMembersEvaluator
	{
		/// <summary>
		/// Caller predicates and visibility tests are combined with AND, and a null caller
		/// predicate lets everything through, so only visibility and the attribute rules from
		/// MemberEvaluationService decide. Properties are judged by their getter MethodInfo. The
		/// result lists all properties first, then all fields.
		/// </summary>
		public static IEnumerable<MemberValue> EvaluateMembers(object value, EvaluatedMemberAttributes allowedAttributes, Func<FieldInfo, bool> fieldPredicate, Func<MethodInfo, bool> methodPredicate)
		{
			var bindingFlags = GetBindingFlags(allowedAttributes);
			Func<FieldInfo, bool> fieldVisibilityPredicate = GetFieldVisibilityPredicate(allowedAttributes);
			Func<FieldInfo, bool> fieldFilter = fld => (fieldPredicate == null || fieldPredicate(fld)) && fieldVisibilityPredicate(fld);
			Func<MethodInfo, bool> methodVisibilityPredicate = GetMethodVisibilityPredicate(allowedAttributes);
			Func<MethodInfo, bool> methodFilter = method => (methodPredicate == null || methodPredicate(method)) && methodVisibilityPredicate(method);
			var properties = GetPropertyValues(value, bindingFlags, methodFilter);
			var fields = GetFieldValues(value, bindingFlags, fieldFilter);
			return properties.Concat(fields);
		}

		static Func<MethodInfo, bool> GetMethodVisibilityPredicate(EvaluatedMemberAttributes allowedAttributes)
		{
			Func<MethodInfo, bool> predicate = MemberEvaluationService.GetMethodPredicateForMemberAttributes(allowedAttributes);
			// Private, internal, private protected and protected internal getters are always
			// rejected, leaving public and protected ones for the attribute predicate to judge.
			return method => !(method.IsPrivate ||
							   method.IsAssembly ||
							   method.IsFamilyAndAssembly ||
							   method.IsFamilyOrAssembly) && predicate(method);
		}

		static Func<FieldInfo, bool> GetFieldVisibilityPredicate(EvaluatedMemberAttributes allowedAttributes)
		{
			Func<FieldInfo, bool> predicate = MemberEvaluationService.GetFieldPredicateForMemberAttributes(allowedAttributes);
			// Fields follow the same visibility rule as getters.
			return field =>
				   !(field.IsPrivate ||
					 field.IsAssembly ||
					 field.IsFamilyAndAssembly ||
					 field.IsFamilyOrAssembly) && predicate(field);
		}

		public static bool HasMembers(object value, EvaluatedMemberAttributes allowedAttributes)
		{
			if (value == null)
				return false;

			Type type = value.GetType();

			// Arrays report no members here, because the caller lists their elements through a
			// separate array path.
			if (type.IsArray)
				return false;

			BindingFlags bindingFlags = GetBindingFlags(allowedAttributes);
			// Fields are checked before property getters, and Any stops at the first visible one,
			// so a type with a public field never enumerates its properties. Fields named with <,
			// > or $ do not count.
			if (GetFields(value, bindingFlags).Any(GetFieldVisibilityPredicate(allowedAttributes)))
			{
				return true;
			}

			if (GetPropertyGetters(value, bindingFlags).Any(GetMethodVisibilityPredicate(allowedAttributes)))
			{
				return true;
			}

			return false;
		}

		static BindingFlags GetBindingFlags(EvaluatedMemberAttributes allowedAttributes)
		{
			// The flags from MemberEvaluationService are masked below; for example, Instance |
			// Public | Static becomes Instance | Public.
			BindingFlags bindingFlags = MemberEvaluationService.GetBindingFlagsForMemberAttributes(allowedAttributes);

			// We never use static members of instance.
			return bindingFlags & ~BindingFlags.Static;
		}

		static IEnumerable<MethodInfo> GetPropertyGetters(object value, BindingFlags bindingFlags)
			=> GetProperties(value, bindingFlags).Select(x => x.GetGetMethod());

		static MemberValue[] GetPropertyValues(object value, BindingFlags bindingFlags, Func<MethodInfo, bool> predicate = null)
		{
			List<MemberValue> valueList = new List<MemberValue>();
			// Reflection can return more than one property with the same name across a hierarchy,
			// and this set keeps only the first one seen.
			var names = new HashSet<string>();

			var properties = GetProperties(value, bindingFlags);

			foreach (PropertyInfo property in properties)
			{
				MethodInfo method = property.GetGetMethod();
				if (predicate != null && !predicate(method))
				{
					continue;
				}

				var name = property.Name;
				if (!names.Contains(name))
				{
					// The name is recorded before the getter runs, so if the first property of
					// that name throws, later ones with the same name are also skipped.
					names.Add(name);

					try
					{
						// Static getters are read with a null target and instance getters on the
						// inspected object. Any exception from the getter silently drops this
						// property.
						object childValue = property.GetValue(property.IsStatic() ? null : value);
						MemberValue debugValue = new MemberValue(
							childValue,
							name,
							property.PropertyType.FullName,
							EvaluatedMemberKind.Property,
							MemberEvaluationService.GetMethodVisibility(method));

						valueList.Add(debugValue);
					}
					catch (Exception) { }
				}
			}

			return valueList.ToArray();
		}

		static IEnumerable<PropertyInfo> GetProperties(object value, BindingFlags bindingFlags)
		{
			if (value == null)
			{
				yield break;
			}

			// FlattenHierarchy adds inherited static members only when Static is in the flags,
			// which the public entry points strip.
			var properties = value.GetType().GetProperties(bindingFlags | BindingFlags.FlattenHierarchy);

			foreach (var p in properties)
			{
				var getter = p.GetGetMethod();
				// Indexers and write-only properties are skipped because they cannot be read
				// without arguments.
				if (getter == null || getter.GetParameters().Any())
				{
					continue;
				}

				yield return p;
			}
		}

		internal static bool IsDebuggerClassName(FieldInfo fi) => fi.Name.Contains("<") || fi.Name.Contains(">") || fi.Name.Contains("$");

		static IEnumerable<FieldInfo> GetFields(
			object value,
			BindingFlags bindingFlags =
				BindingFlags.Instance |
				BindingFlags.Static |
				BindingFlags.Public |
				BindingFlags.NonPublic,
			bool includeCompilerGenerated = false)
		{
			if (value == null)
			{
				yield break;
			}

			var fields = value.GetType().GetFields(bindingFlags | BindingFlags.FlattenHierarchy);

			foreach (var field in fields)
			{
				if (!includeCompilerGenerated && IsDebuggerClassName(field))
				{
					continue;
				}

				yield return field;
			}
		}

		static MemberValue[] GetFieldValues(
			object value,
			BindingFlags bindingFlags =
				BindingFlags.Instance 
				| BindingFlags.Static 
				| BindingFlags.Public 
				| BindingFlags.NonPublic,
			Func<FieldInfo, bool> fieldPredicate = null,
            bool includeCompilerGenerated = false)
		{
			List<MemberValue> valueList = new List<MemberValue>();
			
			var fields = GetFields(value, bindingFlags, includeCompilerGenerated);

			foreach (FieldInfo field in fields)
			{
				if (fieldPredicate != null && !fieldPredicate(field))
				{
					continue;
				}

				try
				{
					// As with properties, a field that cannot be read is left out rather than
					// ending the listing.
					object childValue = field.GetValue(field.IsStatic ? null : value);
					MemberValue debugValue = new MemberValue(
						childValue,
						field.Name,
						field.FieldType.FullName,
						EvaluatedMemberKind.Field,
						MemberEvaluationService.GetFieldVisibility(field));

					valueList.Add(debugValue);
				}
				catch (Exception) { }
			}

			return valueList.ToArray();
		}
	}
}
