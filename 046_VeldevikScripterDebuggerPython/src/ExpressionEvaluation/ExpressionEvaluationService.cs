/*
 * Evaluates watch expressions in the paused Python frame and turns values and their children into
 * display results, in the shape of the IronPython debugger's service. EvaluateExpression and
 * EvaluateChildren are the entry points; each asks EvaluationProviderFactory for a provider, which
 * calls back through IEvaluationProviderSite. Expressions run with Python's eval in the frame's
 * globals and locals; this runs on the script thread inside the trace callback, which holds the
 * GIL. A Python object lists its __dict__ attributes, a .NET object its fields and properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Python.Runtime;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Python;

namespace Veldevik.Scripter.Debugger.Python.ExpressionEvaluation
{
    internal class ExpressionEvaluationService :
        IEvaluationProviderSite,
        IMemberAccessExpressionBuilder
    {
        private const string CurrentExceptionVariableName = "__debugger_current_exception";
        private readonly Func<object> getCurrentFrame;
        private readonly Func<object> getCurrentException;
        private readonly IScriptRun script;

        /// <summary>
        /// Blocks a second evaluation from starting while one runs.
        /// </summary>
        private volatile bool evaluationInProgress;
        private CancellationToken cancellationToken;
        private EvaluationProviderFactory evaluationProviderFactory;

        public ExpressionEvaluationService(IScriptRun script, Func<object> getCurrentFrame, Func<object> getCurrentException)
        {
            this.script = script;
            this.getCurrentFrame = getCurrentFrame;
            this.getCurrentException = getCurrentException;
        }

        public EvaluationProviderFactory EvaluationProviderFactory =>
            evaluationProviderFactory ?? (evaluationProviderFactory = new EvaluationProviderFactory(this));

        private string NullStringValue => "None";

        Result<DebuggerValue> IEvaluationProviderSite.EvaluateExpression(string expression)
        {
            cancellationToken.ThrowIfCancellationRequested();
            bool isExceptionEvaluation = TryPreprocessExceptionEvaluationExpression(ref expression);
            dynamic frame = getCurrentFrame();
            if (frame == null)
                return Result.Fail<DebuggerValue>("No frame is active.");

            PyObject globals = frame.f_globals;
            PyObject locals = frame.f_locals;
            if (isExceptionEvaluation)
            {
                // The exception is published in the frame's globals under the name the rewritten
                // expression refers to.
                var exception = getCurrentException();
                globals.SetItem(CurrentExceptionVariableName, exception as PyObject ?? exception.ToPython());
            }

            try
            {
                using (var builtins = Py.Import("builtins"))
                {
                    var result = builtins.InvokeMethod("eval", new PyString(expression), globals, locals);
                    return Result.Ok<DebuggerValue>(new ObjectValue(ToValue(result), expression));
                }
            }
            catch (PythonException e)
            {
                return Result.Fail<DebuggerValue>(e.Message);
            }
        }

        public void EnsureAssemblyLoadedToProcess(AssemblyName assemblyName)
        {
            // Loaded into the process and made known to Python's clr module, so evaluated
            // expressions can import its namespaces.
            var assembly = Assembly.Load(assemblyName);
            using (var clr = Py.Import("clr"))
                clr.InvokeMethod("AddReference", new PyString(assembly.FullName));
        }

        public EvaluationResult EvaluateExpression(string expression, CancellationToken cancellationToken)
        {
            if (evaluationInProgress)
                throw new Exception("Process is already evaluating some expression");

            evaluationInProgress = true;
            this.cancellationToken = cancellationToken;
            try
            {
                var provider = EvaluationProviderFactory.CreateProvider(expression, EvaluationOptions.Default);
                return provider.Evaluate(expression);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new Exception("Cannot evaluate expression.", exc);
            }
            finally
            {
                evaluationInProgress = false;
                this.cancellationToken = CancellationToken.None;
            }
        }

        public IEnumerable<EvaluationResult> EvaluateChildren(string expression, CancellationToken cancellationToken)
        {
            return EvaluateChildren(expression, EvaluationOptions.Default, cancellationToken);
        }

        public IEnumerable<EvaluationResult> EvaluateChildren(string expression, EvaluationOptions options, CancellationToken cancellationToken)
        {
            if (evaluationInProgress)
                throw new Exception("Process is already evaluating some expression");

            evaluationInProgress = true;
            this.cancellationToken = cancellationToken;
            try
            {
                var provider = EvaluationProviderFactory.CreateProvider(expression, options);
                // Read now, on the script thread that holds the GIL.
                return provider.EvaluateChildren(expression).ToArray();
            }
            finally
            {
                evaluationInProgress = false;
                this.cancellationToken = CancellationToken.None;
            }
        }

        public IEnumerable<EvaluationResult> EvaluateMembersOrArrayElements(
            string expression,
            DebuggerValue valueBase,
            EvaluatedMemberAttributes allowedAttributes,
            Func<FieldInfo, bool> fieldPredicate = null,
            Func<MethodInfo, bool> methodPredicate = null)
        {
            var value = (ObjectValue)valueBase;
            if (value.IsArrayType)
                return EvaluateArrayElements(expression, value);

            var members = EvaluateMembers(value.Value, allowedAttributes, fieldPredicate, methodPredicate);
            return members.Select(x => GetEvaluationResult(expression, x)).ToArray();
        }

        EvaluationResult IEvaluationProviderSite.GetExpressionEvaluationResult(string expression, Result<DebuggerValue> mv)
        {
            if (mv.IsFailure)
                return new ErrorEvaluationResult(expression, expression, mv.ErrorMessage);
            return GetExpressionEvaluationResult(expression, mv.Value);
        }

        public Type GetValueType(DebuggerValue valueBase)
        {
            var value = ((ObjectValue)valueBase).Value;
            // A Python object has no .NET type to offer list or enumerable views for.
            return value is PyObject ? null : value?.GetType();
        }

        public bool HasMembers(DebuggerValue valueBase, EvaluatedMemberAttributes allowedAttributes)
        {
            var value = ((ObjectValue)valueBase).Value;
            if (value == null)
                return false;
            if (DynamicMembersEvaluator.TryCheckHasMembers(value, allowedAttributes, out var result))
                return result;
            return ReflectionMembersEvaluator.HasMembers(value, allowedAttributes);
        }

        /// <summary>
        /// For example, "arr" with indices {2} gives "arr[2]".
        /// </summary>
        public string MakeArrayElementAccessExpression(string arrayExpression, int[] indices)
            => arrayExpression + "[" + string.Join(",", indices) + "]";

        public string MakeMemberAccessExpression(string left, string right)
            => left + "." + right;

        string IEvaluationProviderSite.GetObjectCreationExpression(string className, string parameterList)
            => className + "(" + parameterList + ")";

        /// <summary>
        /// "$exception" names the current exception, as in C#.
        /// </summary>
        private static bool TryPreprocessExceptionEvaluationExpression(ref string expression)
        {
            if (expression.Contains("$exception"))
            {
                expression = expression.Replace("$exception", CurrentExceptionVariableName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A Python object that wraps a .NET object is evaluated as that object; None is null.
        /// </summary>
        private static object ToValue(PyObject result)
        {
            if (result == null || result.IsNone())
                return null;
            try
            {
                var managed = result.AsManagedObject(typeof(object));
                return managed is PyObject || managed == null ? result : managed;
            }
            catch (InvalidCastException)
            {
                return result;
            }
        }

        private EvaluationResult GetExpressionEvaluationResult(string expression, DebuggerValue valueBase, EvaluatedMemberMetadata metadata = null)
        {
            var value = (ObjectValue)valueBase;
            metadata = metadata ?? new EvaluatedMemberMetadata(
                DynamicMembersEvaluator.GetTypeName(value?.Value), EvaluatedMemberKind.None, EvaluatedMemberVisibility.None, false);

            if (value == null)
                return new ValueEvaluationResult(expression, expression, metadata, NullStringValue, false);

            return new ValueEvaluationResult(expression, value.Name, metadata, ObjectToString(value.Value), ValueHasChildren(value.Value));
        }

        private bool ValueHasChildren(object value)
        {
            if (value == null)
                return false;
            if (value is PyObject)
                return ((IEvaluationProviderSite)this).HasMembers(new ObjectValue(value, null), EvaluatedMemberAttributes.Default);
            var type = value.GetType();
            return type.IsArray || (!type.IsPrimitive && !(value is string)
                && ((IEvaluationProviderSite)this).HasMembers(new ObjectValue(value, null), EvaluatedMemberAttributes.Default));
        }

        /// <summary>
        /// A Python object shows as its repr (5, 'abc', [1, 2]); a .NET string in quotes, a
        /// primitive as is, any other .NET object as its ToString in braces.
        /// </summary>
        private string ObjectToString(object obj)
        {
            if (obj == null)
                return NullStringValue;
            if (obj is PyObject py)
                return py.Repr();
            if (obj is string s)
                return "\"" + s + "\"";
            if (obj.GetType().IsPrimitive)
                return obj.ToString();
            return "{" + obj + "}";
        }

        private IEnumerable<EvaluationResult> EvaluateArrayElements(string expression, ObjectValue value)
        {
            var array = (Array)value.Value;
            if (array.Rank != 1)
                throw new NotSupportedException();

            var results = new List<EvaluationResult>();
            for (int i = 0; i < array.Length; i++)
            {
                var item = new ObjectValue(array.GetValue(i), string.Format("[{0}]", i));
                results.Add(GetExpressionEvaluationResult(MakeArrayElementAccessExpression(expression, new[] { i }), item));
            }

            return results;
        }

        private static IEnumerable<MemberValue> EvaluateMembers(object value, EvaluatedMemberAttributes allowedAttributes,
            Func<FieldInfo, bool> fieldPredicate, Func<MethodInfo, bool> methodPredicate)
        {
            if (DynamicMembersEvaluator.TryEvaluateMembers(value, out var result))
                return result;
            return ReflectionMembersEvaluator.EvaluateMembers(value, allowedAttributes, fieldPredicate, methodPredicate);
        }

        private EvaluationResult GetEvaluationResult(string parentExpression, MemberValue childValue)
        {
            string expression = MakeMemberAccessExpression(parentExpression, childValue.Name);
            var metadata = new EvaluatedMemberMetadata(childValue.TypeName, childValue.Kind, childValue.Visibility, false);
            var value = childValue.Value is PyObject py ? ToValue(py) : childValue.Value;
            return GetExpressionEvaluationResult(expression, new ObjectValue(value, childValue.Name), metadata);
        }
    }
}
