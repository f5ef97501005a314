/*
 * Base for the providers that turn an expression into debugger result nodes. Each provider keeps
 * the site it was built with and calls it to evaluate text. Subclasses implement EvaluateChildren,
 * and most of them begin with GetParentValue. That method returns either the evaluated value or
 * null, and on failure it also fills in a one-item error list that the caller returns as is.
 */
using System.Collections.Generic;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal abstract class EvaluationProvider
    {
        protected EvaluationProvider(IEvaluationProviderSite site)
        {
            this.Site = site;
        }

        protected IEvaluationProviderSite Site { get; private set; }

        public abstract IEnumerable<EvaluationResult> EvaluateChildren(string expression);

        public virtual EvaluationResult Evaluate(string expression)
        {
            var evaluation = Site.EvaluateExpression(expression);

            return Site.GetExpressionEvaluationResult(expression, evaluation);
        }

        protected virtual ExpressionValue? GetParentValue(string expression, out IEnumerable<EvaluationResult> errorResult)
        {
            errorResult = null;
            var parentValue = Site.EvaluateExpression(expression);
            if (parentValue.IsFailure)
            {
                errorResult = new[] { Site.GetExpressionEvaluationResult(expression, parentValue) };
                return null;
            }

            return parentValue.Value;
        }
    }
}
