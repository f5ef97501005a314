/*
 * Evaluates debugger expressions and their children for display, turning raw objects into result
 * entries. An evaluation provider comes from EvaluationProviderFactory, which gets this object as
 * its site and calls back into it for results, member lists and expression text. Non-array objects
 * are expanded through ReflectionMembersEvaluator. Arrays are expanded element by element, and
 * each child gets an expression such as "obj.Name" or "arr[2]". A flag set under a lock stops a
 * second evaluation from starting while one is running, and the cancellation token is kept only
 * for the duration of a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Veldevik.Common;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;


namespace Veldevik.Scripter.Debugger.Dap.ExpressionEvaluation
{
    internal class ExpressionEvaluationService :
        IEvaluationProviderSite,
        IMemberAccessExpressionBuilder
    {
        /// <summary>
        /// Name that TryPreprocessExceptionEvaluationExpression puts in place of "$exception" in an
        /// expression.
        /// </summary>
        private const string CurrentExceptionVariableName = "__debugger_current_exception";

        /// <summary>
        /// Set inside evaluationLock and cleared in each evaluation's finally block; while it is
        /// true, another EvaluateExpression or EvaluateChildren call throws.
        /// </summary>
        private volatile bool evaluationInProgress;
        private readonly object evaluationLock = new object();
        /// <summary>
        /// Holds the caller's token only while an evaluation runs, and is reset to default
        /// afterwards.
        /// </summary>
        private CancellationToken cancellationToken;
        private EvaluationProviderFactory evaluationProviderFactory;
        /// <summary>
        /// Created on first access and given this object as the site for the providers it creates.
        /// </summary>
        public EvaluationProviderFactory EvaluationProviderFactory
        {
            get
            {
                if (evaluationProviderFactory == null)
                {
                    evaluationProviderFactory = new EvaluationProviderFactory(this);
                }

                return evaluationProviderFactory;
            }
        }

        private string NullStringValue
        {
            get { return "null"; }
        }

        Result<DebuggerValue> IEvaluationProviderSite.EvaluateExpression(string expression)
        {
            throw new Exception();
        }

        public EvaluationResult EvaluateExpression(string expression, CancellationToken cancellationToken)
        {
            // Test and set happen together under the lock, so two callers cannot both see false
            // and start at once.
            lock (evaluationLock)
            {
                if (evaluationInProgress)
                {
                    throw new Exception();
                }

                evaluationInProgress = true;
            }

            this.cancellationToken = cancellationToken;
            try
            {
                // No caller options reach this path; the provider is created with default
                // EvaluationOptions.
                var provider = EvaluationProviderFactory.CreateProvider(expression, default(EvaluationOptions));
                return provider.Evaluate(expression);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unchanged so that callers can tell it apart from the
                // wrapped failures below.
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure is wrapped with a fixed message and the original is kept as
                // the inner exception.
                throw new Exception("Cannot evaluate expression.", ex);
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the next evaluation is not
                // blocked.
                this.cancellationToken = default(CancellationToken);
                evaluationInProgress = false;
            }
        }

        public IEnumerable<EvaluationResult> EvaluateChildren(string expression, EvaluationOptions options, CancellationToken cancellationToken)
        {
            lock (evaluationLock)
            {
                if (evaluationInProgress)
                {
                    throw new Exception();
                }

                evaluationInProgress = true;
            }

            this.cancellationToken = cancellationToken;
            try
            {
                var provider = EvaluationProviderFactory.CreateProvider(expression, options);
                // Unlike EvaluateExpression, exceptions from this call are not wrapped.
                return provider.EvaluateChildren(expression);
            }
            finally
            {
                this.cancellationToken = default(CancellationToken);
                evaluationInProgress = false;
            }
        }

        public IEnumerable<EvaluationResult> EvaluateMembersOrArrayElements(
            string expression,
            DebuggerValue valueBase,
            EvaluatedMemberAttributes allowedAttributes,
            Func<FieldInfo, bool> fieldPredicate = null,
            Func<MethodInfo, bool> methodPredicate = null)
        {
            // The cast assumes every DebuggerValue reaching here is an ObjectValue.
            ObjectValue value = (ObjectValue)valueBase;
            if (value.IsArrayType)
            {
                return EvaluateArrayElements(expression, value);
            }
            else
            {
                // Null predicates mean no extra filtering; only the visibility and attribute rules
                // in ReflectionMembersEvaluator apply.
                var members = EvaluateMembers(value.Value, allowedAttributes, fieldPredicate, methodPredicate);
                // Select is lazy, so result objects are built only when the caller enumerates.
                return members.Select(x => this.GetEvaluationResult(expression, x));
            }
        }

        EvaluationResult IEvaluationProviderSite.GetExpressionEvaluationResult(string expression, Result<DebuggerValue> mv)
        {
            if (mv.IsFailure)
            {
                // A failed result becomes an error entry whose name and expression are both the
                // original expression text.
                return GetErrorResult(expression, mv.ErrorMessage);
            }
            else
            {
                return GetExpressionEvaluationResult(expression, mv.Value);
            }
        }

        /// <summary>
        /// Gets the type of values stored in specified data.
        /// </summary>
        public Type GetValueType(DebuggerValue valueBase)
        {
            var value = ((ObjectValue)valueBase).Value;
            // A wrapped null gives a null type rather than an exception.
            return value?.GetType();
        }

        /// <summary>
        /// Gets value for flag, whether it has members.
        /// </summary>
        /// <returns>True if object has members, false otherwise.</returns>
        public bool HasMembers(DebuggerValue valueBase, EvaluatedMemberAttributes allowedAttributes)
        {
            var value = ((ObjectValue)valueBase).Value;
            if (value == null)
            {
                // Null has nothing to expand, so reflection is skipped.
                return false;
            }

            return ReflectionMembersEvaluator.HasMembers(value, allowedAttributes);
        }

        public string MakeArrayElementAccessExpression(string arrayExpression, int[] indices)
        {
            // Indices are joined by commas: "arr" with {3} gives "arr[3]", and "m" with {1, 2}
            // gives "m[1,2]".
            return arrayExpression + "[" + string.Join(",", indices) + "]";
        }

        public string MakeMemberAccessExpression(string left, string right)
        {
            // For example "obj" and "Name" give "obj.Name"; no escaping is done on either side.
            return left + "." + right;
        }

        public void EnsureAssemblyLoadedToProcess(AssemblyName assemblyName)
        {
            throw new NotSupportedException();
        }

        string IEvaluationProviderSite.GetObjectCreationExpression(
            string className,
            string parameterList)
        {
            // For example "Point" and "1, 2" give "Point(1, 2)".
            return className + "(" + parameterList + ")";
        }

        private bool TryPreprocessExceptionEvaluationExpression(ref string expression)
        {
            // Every occurrence is replaced, so "$exception.Message" becomes
            // "__debugger_current_exception.Message"; the return value tells whether any
            // replacement happened.
            if (expression.Contains("$exception"))
            {
                expression = expression.Replace("$exception", CurrentExceptionVariableName);
                return true;
            }

            return false;
        }

        private EvaluationResult GetExpressionEvaluationResult(
            string expression,
            DebuggerValue valueBase,
            EvaluatedMemberMetadata metadata = null)
        {
            ObjectValue value = (ObjectValue)valueBase;
            if (metadata == null)
            {
                // Default metadata holds only the runtime type's full name, which is null when the
                // value or its wrapped object is null.
                metadata = new EvaluatedMemberMetadata(value?.Value?.GetType()?.FullName);
            }

            if (value == null)
            {
                // A null value is shown under its expression text, with the "null" text and no
                // children.
                return new ValueEvaluationResult(expression, expression, metadata, this.NullStringValue, false);
            }

            // The display name comes from ObjectValue.Name, e.g. "[0]" for an array element or a
            // member name for a member.
            return new ValueEvaluationResult(expression, value.Name, metadata, this.ObjectToString(value.Value), this.ValueHasChildren(value.Value));
        }

        private bool ValueHasChildren(object value)
        {
            if (value == null)
            {
                return false;
            }

            var type = value.GetType();
            // Arrays always report children and primitives never do; any other type depends on
            // whether it has visible members under the default attributes.
            return type.IsArray || (!type.IsPrimitive && HasMembers(new ObjectValue(value, null), EvaluatedMemberAttributes.Default));
        }

        private string ObjectToString(object obj)
        {
            if (obj == null)
            {
                return this.NullStringValue;
            }

            // Strings are quoted and primitives use ToString, so "abc" shows as "\"abc\"" and 5 as
            // "5".
            if (obj.GetType().IsPrimitive || obj is string)
            {
                if (obj is string)
                {
                    // Quotes inside the string are not escaped.
                    return $"\"{obj}\"";
                }

                return obj.ToString();
            }
            else
            {
                // Other objects are braced around their ToString, e.g. a List<int> shows as
                // "{System.Collections.Generic.List`1[System.Int32]}".
                return $"{{{obj}}}";
            }
        }

        private EvaluationResult GetErrorResult(string expression, string errorMessage)
        {
            return new ErrorEvaluationResult(expression, expression, errorMessage);
        }

        private IEnumerable<ObjectValue> GetArrayItems(ObjectValue value)
        {
            var array = (Array)value.Value;
            // Only single-dimension arrays are supported; because this is an iterator, the
            // exception surfaces on the first enumeration, not at the call.
            if (array.Rank != 1)
            {
                throw new NotSupportedException();
            }

            for (int i = 0; i < array.Length; i++)
            {
                // Element names are "[0]", "[1]", and so on.
                yield return new ObjectValue(array.GetValue(i), $"[{i}]");
            }
        }

        private IEnumerable<EvaluationResult> EvaluateArrayElements(string expression, ObjectValue value)
        {
            // The list is filled eagerly, so an unsupported rank throws here during the foreach
            // and not later in the caller.
            var result = new List<EvaluationResult>();

            var children = GetArrayItems(value);

            int n = 0;
            foreach (var element in children)
            {
                // n advances in step with the iterator's index, so element i gets the expression
                // "expression[i]".
                string childExpression = MakeArrayElementAccessExpression(expression, new int[] { n++ });
                EvaluationResult item = GetExpressionEvaluationResult(childExpression, element);
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Evaluate all members.
        /// </summary>
        private IEnumerable<MemberValue> EvaluateMembers(
            object value,
            EvaluatedMemberAttributes allowedAttributes,
            Func<FieldInfo, bool> fieldPredicate,
            Func<MethodInfo, bool> methodPredicate)
        {
            return ReflectionMembersEvaluator.EvaluateMembers(value, allowedAttributes, fieldPredicate, methodPredicate);
        }

        private EvaluationResult GetEvaluationResult(
            string parentExpression,
            MemberValue childValue)
        {
            // The child's expression appends the member name to the parent's expression, e.g.
            // "a.b" plus "C" gives "a.b.C".
            string childExpression = MakeMemberAccessExpression(parentExpression, childValue.Name);
            // Type name, kind and visibility come from reflection, and the last flag is passed as
            // false.
            EvaluatedMemberMetadata memberMetadata = new EvaluatedMemberMetadata(
                childValue.TypeName,
                childValue.Kind,
                childValue.Visibility,
                false);

            return GetExpressionEvaluationResult(
                childExpression,
                new ObjectValue(childValue.Value, childValue.Name),
                memberMetadata);
        }
    }
}
