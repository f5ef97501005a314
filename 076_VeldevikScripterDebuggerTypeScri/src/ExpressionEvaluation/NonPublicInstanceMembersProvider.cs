/*
 * Expands the "Non-Public members" group that SmartEvaluationProvider adds to an object. The
 * group's expression carries the "hidden" specifier, and the factory routes it here. The
 * specifiers are stripped, the bare expression is evaluated again, and its private and internal
 * instance members are listed.
 */
using System.Collections.Generic;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class NonPublicInstanceMembersProvider : EvaluationProvider
    {
        private const string FormatSpecifier = "hidden";

        public NonPublicInstanceMembersProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static string AddFormatSpecifierToExpression(string expression)
        {
            return EvaluationFormatSpecifiersService.AddSpecifier(expression, FormatSpecifier);
        }

        public static bool IsFormatSupported(string expression)
        {
            // When "static" appears alongside "hidden", the factory catches the expression earlier
            // for the non-public static provider.
            return EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, FormatSpecifier);
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            IEnumerable<EvaluationResult> errorResult;
            ExpressionValue? value = GetParentValue(expressionToEvaluate, out errorResult);
            if (value == null)
            {
                return errorResult;
            }

            return Site.EvaluateMembersOrArrayElements(expressionToEvaluate, value, EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.PrivateAndInternal);
        }
    }
}
