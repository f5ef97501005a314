using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Builds and inspects tree items for evaluation results; each item's Tag holds its
    /// EvaluationResult, or a marker string for the expansion placeholder.
    /// </summary>
    internal static class EvaluationResultsTreeHelper
    {
        private const string ExpansionDummyNode = "ExpansionDummy";

        /// <summary>
        /// Joins expressions along the ancestor chain into a path, e.g. a root "x" with a child
        /// "x.Y" gives "x&lt;#&gt;x.Y".
        /// </summary>
        private const string NodePathExpressionSeparator = "<#>";

        private static readonly Dictionary<string, ImageSource> images = new Dictionary<string, ImageSource>();

        public static EvaluationResult GetResultFromNode(TreeViewItem node)
        {
            return node?.Tag as EvaluationResult;
        }

        public static TreeViewItem MakeResultNode(EvaluationResult result, bool isRootNode)
        {
            var node = new TreeViewItemWithImage();
            ChangeResultNode(node, result, isRootNode);
            return node;
        }

        public static void ChangeResultNode(TreeViewItem node, EvaluationResult result, bool isRootNode)
        {
            GetNodeData(result, isRootNode, out string text, out string imageName, out bool hasChildren);
            if (node is TreeViewItemWithImage nodeWithImage)
            {
                nodeWithImage.Text = text;
                nodeWithImage.Image = GetImage(imageName);
            }
            else
            {
                node.Header = text;
            }

            node.Tag = result;
            node.Items.Clear();
            if (hasChildren)
                MakeNodeToBeEvaluatedOnExpand(node);
        }

        /// <summary>
        /// A single child tagged with the marker string gives the item an expander without
        /// evaluating its children; it is replaced on first expand.
        /// </summary>
        public static void MakeNodeToBeEvaluatedOnExpand(TreeViewItem node)
        {
            node.Items.Clear();
            node.Items.Add(new TreeViewItem { Tag = ExpansionDummyNode });
            node.IsExpanded = false;
        }

        public static bool IsNodeToBeEvaluatedOnExpand(TreeViewItem node)
        {
            return node.Items.Count == 1 && (node.Items[0] as TreeViewItem)?.Tag as string == ExpansionDummyNode;
        }

        public static void ClearAndAddEvaluationInProgressNode(ItemCollection items)
        {
            items.Clear();
            items.Add(new TreeViewItemWithImage
            {
                Text = "Evaluation in progress...",
                Image = GetImage(EvaluationResultsTreeImageNames.Evaluating),
            });
        }

        public static string GetNodePath(TreeViewItem node)
        {
            EvaluationResult result = GetResultFromNode(node);
            if (result == null)
                return null;

            // A node whose parent is the tree itself is a root; its path is its expression alone.
            if (!(node.Parent is TreeViewItem parentNode))
                return result.Expression;

            return GetNodePath(parentNode) + NodePathExpressionSeparator + result.Expression;
        }

        public static string GetImageName(EvaluationResult result)
        {
            if (result is ValueEvaluationResult valueResult)
                return GetMemberImageName(valueResult.Metadata?.MemberKind ?? EvaluatedMemberKind.None, valueResult.Metadata?.Visibility ?? EvaluatedMemberVisibility.None);
            if (result is ErrorEvaluationResult)
                return EvaluationResultsTreeImageNames.Error;
            if (result is GroupEvaluationResult groupResult)
                return groupResult.Tag == EvaluationResultsTreeImageNames.StaticMembers ? EvaluationResultsTreeImageNames.StaticMembers : EvaluationResultsTreeImageNames.FieldPublic;
            return string.Empty;
        }

        private static ImageSource GetImage(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
                return null;
            if (!images.TryGetValue(imageName, out var image))
            {
                image = ScaledImageLoader.GetImage(typeof(EvaluationResultsTreeHelper), "Veldevik.Scripter.Debugger.UI.Wpf.Resources.Evaluation.", imageName);
                images.Add(imageName, image);
            }

            return image;
        }

        /// <summary>
        /// Root items show the typed expression, child items the member name:
        /// "name (type) = value", or the value alone without a name.
        /// </summary>
        private static void GetNodeData(EvaluationResult result, bool isRootNode, out string text, out string imageName, out bool hasChildren)
        {
            imageName = GetImageName(result);
            string typeFullName = null;
            string valueString;
            hasChildren = false;

            if (result is ValueEvaluationResult valueResult)
            {
                typeFullName = valueResult.Metadata?.TypeFullName;
                valueString = valueResult.ValueString;
                hasChildren = valueResult.HasChildren;
            }
            else if (result is ErrorEvaluationResult errorResult)
            {
                valueString = "Error: " + errorResult.ErrorMessage;
            }
            else if (result is GroupEvaluationResult groupResult)
            {
                valueString = groupResult.Description;
                hasChildren = true;
            }
            else
            {
                throw new ArgumentException("Unsupported evaluation result.", nameof(result));
            }

            var textBuilder = new StringBuilder();
            string name = isRootNode ? result.Expression : result.Name;
            if (name != null)
            {
                textBuilder.Append(name);
                if (typeFullName != null)
                    textBuilder.AppendFormat(" ({0})", typeFullName);
                if (valueString != null)
                    textBuilder.Append(" = ");
            }

            if (valueString != null)
                textBuilder.Append(valueString);
            text = textBuilder.ToString();
        }

        private static string GetMemberImageName(EvaluatedMemberKind kind, EvaluatedMemberVisibility visibility)
        {
            switch (kind)
            {
                case EvaluatedMemberKind.None:
                case EvaluatedMemberKind.Variable:
                    return EvaluationResultsTreeImageNames.PropertyPublic;
                case EvaluatedMemberKind.Property:
                    switch (visibility)
                    {
                        case EvaluatedMemberVisibility.Internal:
                            return EvaluationResultsTreeImageNames.PropertyInternal;
                        case EvaluatedMemberVisibility.Private:
                            return EvaluationResultsTreeImageNames.PropertyPrivate;
                        case EvaluatedMemberVisibility.Protected:
                            return EvaluationResultsTreeImageNames.PropertyProtected;
                        default:
                            return EvaluationResultsTreeImageNames.PropertyPublic;
                    }

                case EvaluatedMemberKind.Field:
                    switch (visibility)
                    {
                        case EvaluatedMemberVisibility.Internal:
                            return EvaluationResultsTreeImageNames.FieldInternal;
                        case EvaluatedMemberVisibility.Private:
                            return EvaluationResultsTreeImageNames.FieldPrivate;
                        case EvaluatedMemberVisibility.Protected:
                            return EvaluationResultsTreeImageNames.FieldProtected;
                        default:
                            return EvaluationResultsTreeImageNames.FieldPublic;
                    }

                default:
                    throw Check.GetEnumValueNotSupportedException(kind);
            }
        }
    }
}
