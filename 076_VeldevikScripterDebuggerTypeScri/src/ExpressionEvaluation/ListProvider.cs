/*
 * Expands values whose type implements IList. SmartEvaluationProvider asks IsValueSupported and,
 * when it returns true, hands the expression here. The children are the enumerated items from
 * EnumerableProvider, followed by a "Raw View" group. That group's expression carries the "raw"
 * specifier, which RawListViewProvider later expands into plain members without list or Results
 * View handling.
 */
using System.Collections.Generic;
using System.Linq;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class ListProvider : EvaluationProvider
    {
        private const string FormatSpecifier = "results";

        public ListProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static bool IsValueSupported(IEvaluationProviderSite site, ExpressionValue value)
        {
            // Arrays are left to the plain member-or-element listing.
            if (value.IsArrayType)
            {
                return false;
            }

            var valueType = site.GetValueType(value);
            var isIList = valueType.GetInterfaces().Any(x => x.FullName == "System.Collections.IList");

            return isIList;
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            var results = new List<EvaluationResult>();

            results.AddRange(new EnumerableProvider(Site).EvaluateChildren(expression));
            // The raw group comes last, after every item node.
            results.Add(MakeRawViewNode(expression));

            return results;
        }

        private EvaluationResult MakeRawViewNode(string expression)
        {
            var expressionForRawView = RawListViewProvider.AddFormatSpecifierToExpression(expression);

            return new GroupEvaluationResult(expressionForRawView, "Raw View", null, "RawView");
        }
    }
}
