using System;
using System.Collections.Generic;
using System.Reflection;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation
{
    /// <summary>
    /// What the evaluation providers need from a debugger's evaluation service: evaluate an
    /// expression, turn a value into a result row, list a value's members or array elements.
    /// </summary>
    public interface IEvaluationProviderSite
    {
        /// <summary>
        /// Indicates whether a value has members that match the given attributes.
        /// </summary>
        bool HasMembers(DebuggerValue value, EvaluatedMemberAttributes allowedAttributes);

        /// <summary>
        /// Evaluates the members (or array elements) of a value.
        /// </summary>
        IEnumerable<EvaluationResult> EvaluateMembersOrArrayElements(string expression, DebuggerValue value,
            EvaluatedMemberAttributes allowedAttributes,
            Func<FieldInfo, bool> fieldPredicate = null, Func<MethodInfo, bool> methodPredicate = null);

        /// <summary>
        /// Evaluates an expression in the paused debuggee.
        /// </summary>
        Result<DebuggerValue> EvaluateExpression(string expression);

        /// <summary>
        /// Gets the result row of an expression and its evaluation.
        /// </summary>
        EvaluationResult GetExpressionEvaluationResult(string expression, Result<DebuggerValue> value);

        /// <summary>
        /// Gets the .NET type of a value, if available.
        /// </summary>
        Type GetValueType(DebuggerValue value);

        /// <summary>
        /// Ensures an assembly is loaded into the debugged process.
        /// </summary>
        void EnsureAssemblyLoadedToProcess(AssemblyName assemblyName);

        /// <summary>
        /// Gets the expression that creates an object of a class in the debuggee's language.
        /// </summary>
        string GetObjectCreationExpression(string className, string parameterList);
    }

    /// <summary>
    /// Builds child expressions in the debuggee's language.
    /// </summary>
    public interface IMemberAccessExpressionBuilder
    {
        string MakeArrayElementAccessExpression(string arrayExpression, int[] indices);

        string MakeMemberAccessExpression(string left, string right);
    }
}
