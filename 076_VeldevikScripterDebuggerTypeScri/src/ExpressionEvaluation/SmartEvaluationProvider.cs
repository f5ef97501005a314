/*
 * The default way a value is expanded into debugger children. A value whose type implements IList
 * is handed to ListProvider. Otherwise, the public and protected instance members or array
 * elements are listed, followed by collapsed groups for non-public instance members, static
 * members and the Results View, each where it applies. The groups only carry specifier-tagged
 * expressions, and expanding them returns through the factory to the matching provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using BaristaLabs.ChromeDevTools.Runtime.Debugger;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class SmartEvaluationProvider : EvaluationProvider
    {
        [Flags]
        public enum EvaluateChildrenOptions
        {
            /// <summary>
            /// IgnoreLists skips the ListProvider hand-off and IgnoreEnumerables skips the Results
            /// View group. Together they show a collection as a plain object.
            /// </summary>
            None = 0,
            IgnoreLists = 1,
            IgnoreEnumerables = 2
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
            IEnumerable<EvaluationResult> errorResult;
            ExpressionValue? value = GetParentValue(expression, out errorResult);
            if (value == null)
            {
                return errorResult;
            }

            // A list returns here, so no member or group nodes are added for it.
            if (!options.HasFlag(EvaluateChildrenOptions.IgnoreLists) && ListProvider.IsValueSupported(Site, value))
            {
                return new ListProvider(Site).EvaluateChildren(expression);
            }

            var results = new List<EvaluationResult>();

            results.AddRange(Site.EvaluateMembersOrArrayElements(expression, value,
                EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.PublicAndProtected));

            // Non-public instance members are not listed inline; a group node is added only when
            // at least one exists.
            if (Site.HasMembers(value, EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.PrivateAndInternal))
            {
                results.Add(MakeNonPublicInstanceMembersNode(expression));
            }

            // The static group appears for any static member, public or not; StaticMembersProvider
            // later splits off the non-public ones.
            if (Site.HasMembers(value, EvaluatedMemberAttributes.Static | EvaluatedMemberAttributes.PublicAndProtected | EvaluatedMemberAttributes.PrivateAndInternal))
            {
                results.Add(MakeStaticMembersNode(expression));
            }

            if (!options.HasFlag(EvaluateChildrenOptions.IgnoreEnumerables))
            {
                var resultsNode = EnumerableProvider.TryMakeEnumerableResultsNode(Site, expression, value);
                // Null, for an array or a type without IEnumerable, adds nothing.
                if (resultsNode != null)
                {
                    results.Add(resultsNode);
                }
            }

            return results;
        }

        private static bool IsTypeDerivedFrom(Type type, string baseTypeName)
        {
            // Only ancestors are compared, never the type itself. Example: for a class deriving
            // directly from Form, the first base checked is Form, giving true.
            var baseType = type.BaseType;
            if (baseType == null)
            {
                return false;
            }

            if (baseType.FullName == baseTypeName)
            {
                return true;
            }

            return IsTypeDerivedFrom(baseType, baseTypeName);
        }

        private static EvaluationResult MakeNonPublicInstanceMembersNode(string expression)
        {
            var expressionForNonPublicMembers = NonPublicInstanceMembersProvider.AddFormatSpecifierToExpression(expression);

            return new GroupEvaluationResult(expressionForNonPublicMembers, "Non-Public members", null, "NonPublicMembers");
        }

        private IEnumerable<EvaluationResult> GetPrivateWinFormsControlFields(string expression, ExpressionValue value)
        {
            // Only Form subclasses contribute, listing their private and internal fields whose
            // type derives from Control.
            var isForm = IsTypeDerivedFrom(Site.GetValueType(value), "System.Windows.Forms.Form");
            if (!isForm)
            {
                return Enumerable.Empty<EvaluationResult>();
            }

            return Site.EvaluateMembersOrArrayElements(expression, value, EvaluatedMemberAttributes.Instance | EvaluatedMemberAttributes.PrivateAndInternal,
                 field => IsTypeDerivedFrom(field.FieldType, "System.Windows.Forms.Control"));
        }

        private EvaluationResult MakeStaticMembersNode(string expression)
        {
            var expressionForStaticMembers = StaticMembersProvider.AddFormatSpecifierToExpression(expression);

            return new GroupEvaluationResult(expressionForStaticMembers, "Static members", null, "StaticMembers");
        }
    }
}
