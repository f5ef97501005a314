/*
 * Expands the "Static members" group that SmartEvaluationProvider adds. The "static" specifier
 * routes the expression here, and the bare expression is evaluated again. Its public and protected
 * static members are listed, and a further "Non-Public members" group is added when private or
 * internal static members exist.
 */
using System.Collections.Generic;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class StaticMembersProvider : EvaluationProvider
    {
        private const string FormatSpecifier = "static";

        public StaticMembersProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static string AddFormatSpecifierToExpression(string expression)
        {
            return EvaluationFormatSpecifiersService.AddSpecifier(expression, FormatSpecifier);
        }

        public static bool IsFormatSupported(string expression)
        {
            // "obj, static, hidden" also matches here, which is why the factory tests the combined
            // non-public static case first.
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

            var results = new List<EvaluationResult>();

            results.AddRange(Site.EvaluateMembersOrArrayElements(expressionToEvaluate, value,
                EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.PublicAndProtected));

            // The group is added only when non-public static members exist.
            if (Site.HasMembers(value, EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.PrivateAndInternal))
            {
                results.Add(MakeNonPublicMembersNode(expression));
            }

            return results;
        }

        private EvaluationResult MakeNonPublicMembersNode(string expression)
        {
            // Specifiers are stripped before both are appended, so expanding from "obj, static"
            // yields "obj, static, hidden" and not "obj, static, static, hidden".
            var expressionForNonPublicMembers = NonPublicStaticMembersProvider.AddFormatSpecifierToExpression(EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression));

            return new GroupEvaluationResult(expressionForNonPublicMembers, "Non-Public members", null, "NonPublicMembers");
        }
    }
}
