using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation
{
    /// <summary>
    /// Chooses the provider that expands a value from the format specifiers appended to the
    /// expression ("x, static", "x, hidden", "x, results", "x, raw").
    /// </summary>
    public class EvaluationProviderFactory
    {
        private readonly IEvaluationProviderSite site;

        public EvaluationProviderFactory(IEvaluationProviderSite site)
        {
            this.site = site;
        }

        public EvaluationProvider CreateProvider(string expression, EvaluationOptions options)
        {
            if ((options & EvaluationOptions.LegacyAllMembersMode) != 0)
                return new AllMembersProvider(site);
            if (RawListViewProvider.IsFormatSupported(expression))
                return new RawListViewProvider(site);
            if (EnumerableProvider.IsFormatSupported(expression))
                return new EnumerableProvider(site);
            // Before the single-specifier checks: "x, static, hidden" matches both of them.
            if (NonPublicStaticMembersProvider.IsFormatSupported(expression))
                return new NonPublicStaticMembersProvider(site);
            if (NonPublicInstanceMembersProvider.IsFormatSupported(expression))
                return new NonPublicInstanceMembersProvider(site);
            if (StaticMembersProvider.IsFormatSupported(expression))
                return new StaticMembersProvider(site);
            return new SmartEvaluationProvider(site);
        }
    }

    /// <summary>
    /// Base of the ways a value expands into child rows.
    /// </summary>
    public abstract class EvaluationProvider
    {
        /// <summary>
        /// The member kinds that hold a value.
        /// </summary>
        protected const EvaluatedMemberAttributes ValueMembers = EvaluatedMemberAttributes.Field | EvaluatedMemberAttributes.ReturnsValue;

        protected EvaluationProvider(IEvaluationProviderSite site)
        {
            Site = site;
        }

        protected IEvaluationProviderSite Site { get; }

        public abstract IEnumerable<EvaluationResult> EvaluateChildren(string expression);

        public virtual EvaluationResult Evaluate(string expression)
        {
            var evaluation = Site.EvaluateExpression(expression);
            return Site.GetExpressionEvaluationResult(expression, evaluation);
        }

        /// <summary>
        /// On failure returns null and sets errorResult to the single row describing the error.
        /// </summary>
        protected DebuggerValue GetParentValue(string expression, out IEnumerable<EvaluationResult> errorResult)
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

        /// <summary>
        /// The members of the expression's value that have the attributes, or the single row describing the error.
        /// </summary>
        protected IEnumerable<EvaluationResult> EvaluateMembers(string expression, EvaluatedMemberAttributes attributes)
        {
            var value = GetParentValue(expression, out var errorResult);
            if (value == null)
                return errorResult;
            return Site.EvaluateMembersOrArrayElements(expression, value, attributes);
        }
    }

    /// <summary>
    /// The format specifiers: the comma-separated words after an expression.
    /// </summary>
    public static class EvaluationFormatSpecifiersService
    {
        public static bool IsSpecifierPresent(string expression, string specifier)
        {
            return expression.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Select(x => x.Trim()).Any(x => x == specifier);
        }

        public static string AddSpecifier(string expression, string specifier) => expression + ", " + specifier;

        public static string RemoveAllSpecifiers(string expression)
        {
            var index = expression.IndexOf(',');
            return index == -1 ? expression : expression.Substring(0, index);
        }
    }

    /// <summary>
    /// All members at once.
    /// </summary>
    public class AllMembersProvider : EvaluationProvider
    {
        public AllMembersProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            return EvaluateMembers(expression, EvaluatedMemberAttributes.All);
        }
    }

    /// <summary>
    /// Public instance members, then group rows for non-public members, static members and the
    /// results of an enumerable; a list expands to its items and a raw view.
    /// </summary>
    public class SmartEvaluationProvider : EvaluationProvider
    {
        [Flags]
        public enum EvaluateChildrenOptions
        {
            None = 0,
            IgnoreLists = 1,
            IgnoreEnumerables = 2,
        }

        public SmartEvaluationProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            return EvaluateChildren(expression, EvaluateChildrenOptions.None);
        }

        public IEnumerable<EvaluationResult> EvaluateChildren(string expression, EvaluateChildrenOptions options)
        {
            var value = GetParentValue(expression, out var errorResult);
            if (value == null)
                return errorResult;

            if ((options & EvaluateChildrenOptions.IgnoreLists) == 0 && ListProvider.IsValueSupported(Site, value))
                return new ListProvider(Site).EvaluateChildren(expression);

            var results = new List<EvaluationResult>();
            results.AddRange(Site.EvaluateMembersOrArrayElements(expression, value,
                EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.Public | ValueMembers));

            if (!value.IsArrayType)
            {
                if (Site.HasMembers(value, EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.Internal | ValueMembers))
                {
                    results.Add(new GroupEvaluationResult(NonPublicInstanceMembersProvider.AddFormatSpecifierToExpression(expression),
                        "Non-Public members", null, "NonPublicMembers"));
                }

                if (Site.HasMembers(value, EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.Public | EvaluatedMemberAttributes.Internal | ValueMembers))
                {
                    results.Add(new GroupEvaluationResult(StaticMembersProvider.AddFormatSpecifierToExpression(expression),
                        "Static members", null, "StaticMembers"));
                }

                if ((options & EvaluateChildrenOptions.IgnoreEnumerables) == 0)
                {
                    var resultsNode = EnumerableProvider.TryMakeEnumerableResultsNode(Site, expression, value);
                    if (resultsNode != null)
                        results.Add(resultsNode);
                }
            }

            return results;
        }
    }

    /// <summary>
    /// The items of an IList, then a raw view.
    /// </summary>
    public class ListProvider : EvaluationProvider
    {
        public ListProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static bool IsValueSupported(IEvaluationProviderSite site, DebuggerValue value)
        {
            if (value.IsArrayType)
                return false;
            var valueType = site.GetValueType(value);
            return valueType != null && valueType.GetInterfaces().Any(x => x.FullName == "System.Collections.IList");
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            var results = new List<EvaluationResult>();
            results.AddRange(new EnumerableProvider(Site).EvaluateChildren(expression));
            results.Add(new GroupEvaluationResult(RawListViewProvider.AddFormatSpecifierToExpression(expression), "Raw View", null, "RawView"));
            return results;
        }
    }

    /// <summary>
    /// The items an IEnumerable yields ("x, results").
    /// </summary>
    public class EnumerableProvider : EvaluationProvider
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

        public static EvaluationResult TryMakeEnumerableResultsNode(IEvaluationProviderSite site, string expression, DebuggerValue value)
        {
            if (value.IsArrayType)
                return null;
            var valueType = site.GetValueType(value);
            if (valueType == null || valueType == typeof(string))
                return null;
            if (valueType.GetInterfaces().Any(x => x.FullName == "System.Collections.IEnumerable"))
            {
                return new GroupEvaluationResult(EvaluationFormatSpecifiersService.AddSpecifier(expression, FormatSpecifier),
                    "Results View", "Expanding the Results View will enumerate the IEnumerable", "ResultsView");
            }

            return null;
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            Site.EnsureAssemblyLoadedToProcess(new System.Reflection.AssemblyName("System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            // The items are those of the enumerable debug view, created in the debuggee's language.
            var itemsExpression = Site.GetObjectCreationExpression("System.Linq.SystemCore_EnumerableDebugView", expressionToEvaluate) + ".Items";
            return EvaluateMembers(itemsExpression, EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.Public | ValueMembers);
        }
    }

    /// <summary>
    /// A list's members without the list view ("x, raw").
    /// </summary>
    public class RawListViewProvider : EvaluationProvider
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
            return new SmartEvaluationProvider(Site).EvaluateChildren(expressionToEvaluate,
                SmartEvaluationProvider.EvaluateChildrenOptions.IgnoreLists | SmartEvaluationProvider.EvaluateChildrenOptions.IgnoreEnumerables);
        }
    }

    /// <summary>
    /// Non-public instance members ("x, hidden").
    /// </summary>
    public class NonPublicInstanceMembersProvider : EvaluationProvider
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
            return EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, FormatSpecifier);
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            return EvaluateMembers(expressionToEvaluate, EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.Internal | ValueMembers);
        }
    }

    /// <summary>
    /// Public static members, then a group row for the non-public ones ("x, static").
    /// </summary>
    public class StaticMembersProvider : EvaluationProvider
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
            return EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, FormatSpecifier);
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            var value = GetParentValue(expressionToEvaluate, out var errorResult);
            if (value == null)
                return errorResult;

            var results = new List<EvaluationResult>();
            results.AddRange(Site.EvaluateMembersOrArrayElements(expressionToEvaluate, value,
                EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.Public | ValueMembers));
            if (Site.HasMembers(value, EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.Internal | ValueMembers))
            {
                results.Add(new GroupEvaluationResult(NonPublicStaticMembersProvider.AddFormatSpecifierToExpression(expressionToEvaluate),
                    "Non-Public members", null, "NonPublicMembers"));
            }

            return results;
        }
    }

    /// <summary>
    /// Non-public static members ("x, static, hidden").
    /// </summary>
    public class NonPublicStaticMembersProvider : EvaluationProvider
    {
        private const string StaticFormatSpecifier = "static";
        private const string NonPublicFormatSpecifier = "hidden";

        public NonPublicStaticMembersProvider(IEvaluationProviderSite site)
            : base(site)
        {
        }

        public static string AddFormatSpecifierToExpression(string expression)
        {
            return EvaluationFormatSpecifiersService.AddSpecifier(
                EvaluationFormatSpecifiersService.AddSpecifier(expression, StaticFormatSpecifier), NonPublicFormatSpecifier);
        }

        public static bool IsFormatSupported(string expression)
        {
            return EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, StaticFormatSpecifier)
                && EvaluationFormatSpecifiersService.IsSpecifierPresent(expression, NonPublicFormatSpecifier);
        }

        public override IEnumerable<EvaluationResult> EvaluateChildren(string expression)
        {
            var expressionToEvaluate = EvaluationFormatSpecifiersService.RemoveAllSpecifiers(expression);
            return EvaluateMembers(expressionToEvaluate, EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.Internal | ValueMembers);
        }
    }
}
