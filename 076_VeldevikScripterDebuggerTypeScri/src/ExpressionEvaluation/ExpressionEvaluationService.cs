/*
 * Implements the site interface that the evaluation providers call back into, and the
 * member-access expression builder, holding the script run it is constructed with. Through
 * IEvaluationProviderSite, providers evaluate expression text and turn the outcome into result
 * nodes. They also list members or array elements filtered by EvaluatedMemberAttributes, test
 * whether such members exist, get a value's runtime type and request assemblies in the debugged
 * process.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Veldevik.Common;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.TypeScript;
using BaristaLabs.ChromeDevTools.Runtime;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;

// ReSharper disable ExceptionNotDocumented
namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class ExpressionEvaluationService :
        IEvaluationProviderSite, IMemberAccessExpressionBuilder
    {
        private IScriptRun script;

        public ExpressionEvaluationService(IScriptRun script)
        {
            this.script = script;
        }

        public void EnsureAssemblyLoadedToProcess(AssemblyName assemblyName)
        {
                throw new NotImplementedException();
        }

        /// <summary>
        /// GetParentValue reads IsFailure on this result and passes failures to
        /// GetExpressionEvaluationResult to build an error node.
        /// </summary>
        public Result<ExpressionValue> EvaluateExpression(string expression)
        {
                throw new NotImplementedException();
        }

        public EvaluationResult EvaluateExpression(string expression, CancellationToken cancellationToken)
        {
                throw new NotImplementedException();
        }

        public IEnumerable<EvaluationResult> EvaluateMembersOrArrayElements(string expression, ExpressionValue value,
            EvaluatedMemberAttributes allowedAttributes, System.Func<FieldInfo, bool>? fieldPredicate = null,
            Func<MethodInfo, bool>? methodPredicate = null)
        {
                throw new NotImplementedException();
        }

        public EvaluationResult GetExpressionEvaluationResult(string expression, Result<ExpressionValue> mv)
        {
                throw new NotImplementedException();
        }

        /// <summary>
        /// The providers' type checks compare interface and base-type full names on the Type
        /// returned here.
        /// </summary>
        public Type GetValueType(ExpressionValue value)
        {
                throw new NotImplementedException();
        }

        /// <summary>
        /// Providers use this to decide whether to add a collapsed group node rather than list
        /// those members inline.
        /// </summary>
        public bool HasMembers(ExpressionValue value, EvaluatedMemberAttributes allowedAttributes)
        {
                throw new NotImplementedException();
        }

        public string MakeArrayElementAccessExpression(string arrayExpression, int index)
        {
                throw new NotImplementedException();
        }

        public string MakeMemberAccessExpression(string left, string right)
        {
                throw new NotImplementedException();
        }

        public IEnumerable<EvaluationResult> EvaluateChildren(string expression,
            EvaluationOptions options, CancellationToken cancellationToken)
        {
                throw new NotImplementedException();
        }
    }
}
