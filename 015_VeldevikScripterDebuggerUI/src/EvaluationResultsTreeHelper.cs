using System.Text;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Builds and reads the tree nodes of evaluation results; a node's Tag holds its
    /// EvaluationResult, or a marker string for the expansion placeholder.
    /// </summary>
    public static class EvaluationResultsTreeHelper
    {
        private const string ExpansionDummyNode = "ExpansionDummy";

        /// <summary>
        /// Joins the expressions along the ancestor chain, e.g. "x&lt;#&gt;x.Y".
        /// </summary>
        private const string NodePathExpressionSeparator = "<#>";

        public static EvaluationResult GetResultFromNode(TreeNode node)
        {
            return node.Tag as EvaluationResult;
        }

        public static TreeNode MakeResultNode(EvaluationResult result, EvaluationResultsTreeImages images, bool isRootNode)
        {
            var node = new TreeNode();
            ChangeResultNode(node, result, isRootNode, images);
            return node;
        }

        public static void ChangeResultNode(TreeNode node, EvaluationResult result, bool isRootNode)
        {
            ChangeResultNode(node, result, isRootNode, null);
        }

        /// <summary>
        /// A single child tagged with the marker gives the node an expand button; its children are
        /// evaluated on the first expand.
        /// </summary>
        public static void MakeNodeToBeEvaluatedOnExpand(TreeNode node)
        {
            node.Nodes.Clear();
            node.Nodes.Add(new TreeNode { Tag = ExpansionDummyNode });
            node.Collapse();
        }

        public static bool IsNodeToBeEvaluatedOnExpand(TreeNode node)
        {
            return node.Nodes.Count == 1 && node.Nodes[0].Tag as string == ExpansionDummyNode;
        }

        public static void ClearAndAddEvaluationInProgressNode(TreeNodeCollection nodes, EvaluationResultsTreeImages images)
        {
            nodes.Clear();
            int imageIndex = images?.GetImageIndex("Evaluating") ?? -1;
            nodes.Add(new TreeNode("Evaluation in progress...") { ImageIndex = imageIndex, SelectedImageIndex = imageIndex });
        }

        public static string GetNodePath(TreeNode node)
        {
            var result = GetResultFromNode(node);
            if (result == null)
                return null;
            if (node.Parent == null)
                return result.Expression;
            return GetNodePath(node.Parent) + NodePathExpressionSeparator + result.Expression;
        }

        public static string GetImageName(EvaluationResult result)
        {
            switch (result)
            {
                case ValueEvaluationResult valueResult:
                    return GetMemberImageName(valueResult.Metadata?.MemberKind ?? EvaluatedMemberKind.None,
                        valueResult.Metadata?.Visibility ?? EvaluatedMemberVisibility.None);
                case ErrorEvaluationResult _:
                    return "Error";
                case GroupEvaluationResult groupResult:
                    return groupResult.Tag == "StaticMembers" ? "StaticMembers" : "FieldPublic";
                default:
                    return string.Empty;
            }
        }

        private static void ChangeResultNode(TreeNode node, EvaluationResult result, bool isRootNode, EvaluationResultsTreeImages images)
        {
            string typeFullName = null;
            string valueString = null;
            bool hasChildren = false;

            switch (result)
            {
                case ValueEvaluationResult valueResult:
                    typeFullName = valueResult.Metadata?.TypeFullName;
                    valueString = valueResult.ValueString;
                    hasChildren = valueResult.HasChildren;
                    break;
                case ErrorEvaluationResult errorResult:
                    valueString = "Error: " + errorResult.ErrorMessage;
                    break;
                case GroupEvaluationResult groupResult:
                    valueString = groupResult.Description;
                    hasChildren = true;
                    break;
                default:
                    throw Check.GetEnumValueNotSupportedException(result?.GetType());
            }

            // Root nodes show the typed expression, children their member name.
            var text = new StringBuilder();
            string name = isRootNode ? result.Expression : result.Name;
            if (name != null)
            {
                text.Append(name);
                if (!string.IsNullOrEmpty(typeFullName))
                    text.AppendFormat(" ({0})", typeFullName);
                if (valueString != null)
                    text.Append(" = ");
            }

            if (valueString != null)
                text.Append(valueString);

            node.Text = text.ToString();
            node.Tag = result;
            if (images != null)
                node.ImageIndex = node.SelectedImageIndex = images.GetImageIndex(GetImageName(result));

            if (hasChildren)
                MakeNodeToBeEvaluatedOnExpand(node);
            else
                node.Nodes.Clear();
        }

        private static string GetMemberImageName(EvaluatedMemberKind kind, EvaluatedMemberVisibility visibility)
        {
            string prefix = kind == EvaluatedMemberKind.Field ? "Field" : "Property";
            switch (visibility)
            {
                case EvaluatedMemberVisibility.Internal:
                    return prefix + "Internal";
                case EvaluatedMemberVisibility.Private:
                    return prefix + "Private";
                case EvaluatedMemberVisibility.Protected:
                    return prefix + "Protected";
                default:
                    return prefix + "Public";
            }
        }
    }
}
