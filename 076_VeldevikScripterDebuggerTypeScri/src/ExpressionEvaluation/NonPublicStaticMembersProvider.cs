/*
 * Expands the non-public static members group. StaticMembersProvider builds that group's
 * expression by appending both "static" and "hidden", and the factory recognizes the pair. This
 * provider then evaluates the bare expression and lists its private and internal static members.
 */
using System.Collections.Generic;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class NonPublicStaticMembersProvider : EvaluationProvider
    {
        private const string StaticFormatSpecifier = "static";
        private const string NonPublicFormatSpecifier = "hidden";

        public NonPublicStaticMembersProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static string AddFormatSpecifierToExpression(string expression)
        {
            // Example: "obj" becomes "obj, static, hidden". Order does not matter to
            // IsFormatSupported, which looks for each specifier anywhere after the first comma.
            var tmpExpression = EvaluationFormatSpecifiersService.AddSpecifier(expression, StaticFormatSpecifier);
            return EvaluationFormatSpecifiersService.AddSpecifier(tmpExpression, NonPublicFormatSpecifier);
        }

        public static bool IsFormatSupported(string expression)
        {
            // Both specifiers are required; either one alone routes to a different provider.
            return EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, StaticFormatSpecifier)
                && EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, NonPublicFormatSpecifier);
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            // Cutting at the first comma removes both specifiers at once.
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            IEnumerable<EvaluationResult> errorResult;
            ExpressionValue? value = GetParentValue(expressionToEvaluate, out errorResult);
            if (value == null)
            {
                return errorResult;
            }

            return Site.EvaluateMembersOrArrayElements(expressionToEvaluate, value, EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.PrivateAndInternal);
        }
    }
}
