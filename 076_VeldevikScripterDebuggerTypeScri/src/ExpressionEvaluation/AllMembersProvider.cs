/*
 * Expands an expression into all of its value's members, instance and static, of any visibility,
 * as one flat list. The factory chooses it before any other provider whenever the legacy
 * all-members option is set.
 */
using System.Collections.Generic;
using System.Linq;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class AllMembersProvider : EvaluationProvider
    {
        public AllMembersProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            IEnumerable<EvaluationResult> errorResult;
            ExpressionValue? value = GetParentValue(expression, out errorResult);
            if (value == null)
            {
                // A failed evaluation yields a single error node in place of children.
                return errorResult;
            }

            return Site.EvaluateMembersOrArrayElements(expression, value, EvaluatedMemberAttributes.All);
        }
    }
}
