/*
 * Declares what an expression evaluator needs from its host when it inspects values in the
 * debugged process. EvaluateExpression returns a Result<ExpressionValue>, and
 * GetExpressionEvaluationResult accepts exactly that type together with the expression text, so
 * one call's output can go straight into the other. HasMembers and EvaluateMembersOrArrayElements
 * work on a value's children, both filtered by EvaluatedMemberAttributes. Members, types and
 * assemblies are described with .NET reflection types.
 */
using System;
using System.Collections.Generic;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    /// <summary>
    /// It has no access modifier, so as a top-level type it is internal to its assembly. The two
    /// reflection predicates of EvaluateMembersOrArrayElements default to null, so callers may
    /// leave them out.
    /// </summary>
    interface IEvaluationProviderSite
    {
        /// <summary>
        /// Indicates if an expression result has the child members that match the given member attributes.
        /// </summary>
        bool HasMembers(ExpressionValue value, EvaluatedMemberAttributes allowedAttributes);

        /// <summary>
        /// Enumerates the results of evaluating all children of a given value.
        /// </summary>
        IEnumerable<EvaluationResult> EvaluateMembersOrArrayElements(string expression,
            ExpressionValue value, EvaluatedMemberAttributes allowedAttributes,
            Func<System.Reflection.FieldInfo, bool> fieldPredicate = null, Func<System.Reflection.MethodInfo, bool> methodPredicate = null);

        /// <summary>
        /// Evaluates an expression.
        /// </summary>
        Result<ExpressionValue> EvaluateExpression(string expression);

        /// <summary>
        /// Gets the evaluation result of a given expression.
        /// </summary>
        /// <param name="expression">The evaluated expression.</param>
        /// <param name="mv">The result of the evaluation.</param>
        /// <returns>
        /// An <see cref="EvaluationResult"/> corresponding to a given expression and its evaluation result.
        /// </returns>
        EvaluationResult GetExpressionEvaluationResult(string expression, Result<ExpressionValue> mv);

        /// <summary>
        /// Gets the <see cref="Type"/> of a given expression result, if available.
        /// </summary>
        Type GetValueType(ExpressionValue value);

        /// <summary>
        /// Ensures that a given assembly is loaded to the process under debug.
        /// </summary>
        void EnsureAssemblyLoadedToProcess(System.Reflection.AssemblyName assemblyName);
    }

}
