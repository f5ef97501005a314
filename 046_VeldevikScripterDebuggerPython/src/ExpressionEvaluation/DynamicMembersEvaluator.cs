/*
 * Inspects Python objects for the debugger's variable views by reading their __dict__: one method
 * reports whether an object has visible attributes, another turns them into MemberValue entries,
 * and a third names a value's type. Both Try methods return false for anything that is not a
 * PyObject, so a caller can fall back to another evaluator. Keys starting with a double underscore
 * are hidden by a shared filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Microsoft.CSharp.RuntimeBinder;
using Python.Runtime;

namespace Veldevik.Scripter.Debugger.Python.ExpressionEvaluation
{
    internal static class DynamicMembersEvaluator
    {
        private const string DictKey = "__dict__";
        private const string ClassKey = "__class__";

        public static bool TryCheckHasMembers(object value, EvaluatedMemberAttributes allowedAttributes, out bool result)
        {
            if (!(value is PyObject pyObj))
            {
                result = false;
                return false;
            }

            // Python attributes are treated only as public fields, so a request lacking either
            // flag yields no members; true is still returned because the value was handled here.
            if (!allowedAttributes.IsFlagSet(EvaluatedMemberAttributes.Public) ||
                !allowedAttributes.IsFlagSet(EvaluatedMemberAttributes.Field))
            {
                result = false;
                return true;
            }

            if (!pyObj.HasAttr(DictKey))
            {
                result = false;
                return true;
            }

            var dict = new PyDict(((dynamic)value).__dict__);
            result = dict.Keys().Any(KeyFilter);
            return true;
        }

        public static bool KeyFilter(PyObject pyObject)
        {
            // The key is converted to a .NET string first; "__module__" is rejected while "_count"
            // or "x" passes.
            return !pyObject.As<string>().StartsWith("__");
        }

        public static string GetTypeName(object value)
        {
            if (value == null)
                return null;

            // A class string such as <class 'mod.Point'> becomes mod.Point; values that are not
            // PyObject instances fall back to their CLR full name.
            if (value is PyObject pyObj && pyObj.HasAttr(ClassKey))
            {
                return ExtractTypeName(pyObj.GetAttr(ClassKey).ToString());
            }

            return value?.GetType()?.FullName;
        }

        public static bool TryEvaluateMembers(
        object value, out IEnumerable<MemberValue> result)
        {
            if (!(value is PyObject pyObj))
            {
                result = null;
                return false;
            }

            if (!pyObj.HasAttr(DictKey))
            {
                result = null;
                return false;
            }

            var dic = new PyDict(((dynamic)value).__dict__);
            // Every kept attribute is reported as a public property whatever it holds, and ToArray
            // builds the list once rather than rereading the dict on each enumeration.
            result = dic.Keys().Where(KeyFilter).Select(x => new MemberValue(dic[x], x.As<string>(),
                GetTypeName(dic[x]),
                EvaluatedMemberKind.Property,
                EvaluatedMemberVisibility.Public)).ToArray();
            return true;
        }

        private static string ExtractTypeName(string name)
        {
            return name.TrimStart("<class '").TrimEnd("'>").TrimStart('.');
        }
    }
}
