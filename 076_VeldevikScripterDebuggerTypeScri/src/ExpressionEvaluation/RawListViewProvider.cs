/*
 * Expands the "Raw View" group of a list. The "raw" specifier is removed, and the bare expression
 * is expanded by SmartEvaluationProvider with list and Results View handling turned off. The list
 * object's own members are therefore shown instead of its items.
 */
using System.Collections.Generic;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class RawListViewProvider : EvaluationProvider
    {
        private const string FormatSpecifier = "raw";

        public RawListViewProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static string AddFormatSpecifierToExpression(string expression)
        {
            return EvaluationFormatSpecifiersService.AddSpecifier(expression, FormatSpecifier);
        }

        public static bool IsFormatSupported(string expression)
        {
            return EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, FormatSpecifier);
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            // Without IgnoreLists, the smart provider would detect IList again and return the
            // items plus another Raw View group.
            var evaluationOptions = SmartEvaluationProvider.EvaluateChildrenOptions.IgnoreLists
                | SmartEvaluationProvider.EvaluateChildrenOptions.IgnoreEnumerables;
            var innerProvider = new SmartEvaluationProvider(Site);
            return innerProvider.EvaluateChildren(expressionToEvaluate, evaluationOptions);
        }
    }
}
