/*
 * Builds and expands the "Results View" node for values whose type implements IEnumerable.
 * SmartEvaluationProvider calls TryMakeEnumerableResultsNode to add a collapsed group whose
 * expression carries the "results" specifier. When that group is expanded, the factory sees the
 * specifier and creates this provider. EvaluateChildren then strips the specifiers, wraps the bare
 * expression in the System.Core enumerable debug view and lists the public and protected instance
 * members of its Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class EnumerableProvider : EvaluationProvider
    {
        private const string FormatSpecifier = "results";

        public EnumerableProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static bool IsFormatSupported(string expression)
        {
            return EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, FormatSpecifier);
        }

        public static EvaluationResult TryMakeEnumerableResultsNode(IEvaluationProviderSite site, string expression, ExpressionValue value)
        {
            // Arrays never get a Results View; null tells the caller to add no node.
            if (value.IsArrayType)
            {
                return null!;
            }

            var valueType = site.GetValueType(value);
            // The type counts as enumerable only if one of its interfaces has exactly this full
            // name, so the match is by name and not by Type identity.
            var isIEnumerable = valueType.GetInterfaces().Any(x => x.FullName == "System.Collections.IEnumerable");
            if (isIEnumerable)
            {
                return new GroupEvaluationResult(AddFormatSpecifierToExpression(expression), "Results View", "Expanding the Results View will enumerate the IEnumerable", "ResultsView");
            }

            return null!;
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            // The debug view type lives in the System.Core assembly named here, so that assembly
            // is requested in the debugged process before the wrapped expression is evaluated.
            Site.EnsureAssemblyLoadedToProcess(new System.Reflection.AssemblyName("System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            // Example: "list, results" becomes "list" and then "new
            // System.Linq.SystemCore_EnumerableDebugView(list).Items".
            var debugViewExpression = string.Format("new System.Linq.SystemCore_EnumerableDebugView({0}).Items", expressionToEvaluate);
            IEnumerable<EvaluationResult> errorResult;
            ExpressionValue? value = GetParentValue(debugViewExpression, out errorResult);
            if (value == null)
            {
                return errorResult;
            }

            return Site.EvaluateMembersOrArrayElements(debugViewExpression, value, EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.PublicAndProtected);
        }

        private static string AddFormatSpecifierToExpression(string expression)
        {
            return EvaluationFormatSpecifiersService.AddSpecifier(expression, FormatSpecifier);
        }
    }
}
