/*
 * Builds and inspects the nodes of the evaluation results tree used by
 * EvaluationResultsTreeController. Each result node carries its EvaluationResult in Tag and a
 * label combining name, type and value. A node that can have children gets a single placeholder
 * child instead, which marks it for evaluation on first expand. A node's path joins the
 * expressions of its ancestors and itself, and is used to recognise the same node again after
 * re-evaluation. Image names are chosen from the result kind and member metadata, then turned into
 * indices through EvaluationResultsTreeImages.
 */
using System;
using System.Text;
using Veldevik.Common;
using Veldevik.Drawing;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    internal static class EvaluationResultsTreeHelper
    {
        /// <summary>
        /// Tag of the placeholder child; IsNodeToBeEvaluatedOnExpand recognises a lazy node by it.
        /// </summary>
        private const string ExpansionDummyNode = "ExpansionDummy";

        private const string NodePathExpressionSeparator = "<#>";

        /// <summary>
        /// Casts Tag directly, so it suits only nodes whose Tag is an EvaluationResult or null; the
        /// string-tagged placeholder would fail the cast.
        /// </summary>
        public static EvaluationResult GetResultFromNode(TreeControlItem node)
        {
            return (EvaluationResult)node.Tag;
        }

        public static TreeControlItem MakeResultNode(EvaluationResult result, bool isRootNode)
        {
            GetNodeData(result, isRootNode, out string text, out int imageIndex, out bool childsCanBeAdded);

            var node = new TreeControlItem
            {
                Text = text,
                Tag = result,
                ImageIndex = imageIndex,
                LabelFlags = DrawLabelFlags.TextHasBold,
            };

            if (childsCanBeAdded)
            {
                MakeNodeToBeEvaluatedOnExpand(node);
            }

            return node;
        }

        /// <summary>
        /// Unlike MakeResultNode, this clears existing children when the new result has none, so an
        /// updated node does not keep children of its previous value.
        /// </summary>
        public static void ChangeResultNode(TreeControlItem node, EvaluationResult result, bool isRootNode)
        {
            GetNodeData(result, isRootNode, out string text, out int imageIndex, out bool childsCanBeAdded);
            node.Text = text;
            node.Tag = result;
            node.ImageIndex = imageIndex;

            if (childsCanBeAdded)
            {
                MakeNodeToBeEvaluatedOnExpand(node);
            }
            else
            {
                node.Clear();
            }
        }

        public static void MakeNodeToBeEvaluatedOnExpand(TreeControlItem node)
        {
            // Clearing first guarantees the placeholder is the only child, which is exactly what
            // IsNodeToBeEvaluatedOnExpand tests for. Collapsing leaves the node closed with its
            // expander showing.
            node.Clear();
            node.Add(new TreeControlItem { Tag = ExpansionDummyNode });
            node.Collapse();
        }

        public static bool IsNodeToBeEvaluatedOnExpand(TreeControlItem node)
        {
            // The as-string cast yields null for non-string tags, so real result children never
            // match. A node holding the placeholder plus any other child does not count either.
            return node.ItemCount == 1 && node.GetItem(0)?.Tag as string == ExpansionDummyNode;
        }

        public static void ClearAndAddEvaluationInProgressNode(TreeControlItem rootNode)
        {
            void InvokeAction()
            {
                int imageIndex = EvaluationResultsTreeImages.GetImageIndex("Evaluating");

                rootNode.Clear();

                rootNode.Add(new TreeControlItemNoChilds
                {
                    Text = "Evaluation in progress...",
                    ImageIndex = imageIndex,
                });
            }

            BaseObject.Invoke(new Action(InvokeAction), null);
        }

        /// <summary>
        /// Joins expressions from the top down with &lt;#&gt;: a node with expression y whose
        /// parent's path is x gets x&lt;#&gt;y. A node without a result gives null. A parent path
        /// of null is concatenated as an empty string, giving &lt;#&gt;y.
        /// </summary>
        public static string GetNodePath(TreeControlItem node)
        {
            TreeControlItem parentNode = node.Parent;
            EvaluationResult result = GetResultFromNode(node);

            if (result is null)
            {
                return null;
            }

            if (parentNode is null)
            {
                return result.Expression;
            }

            string parentPath = GetNodePath(parentNode);
            string compositeExpr = parentPath + NodePathExpressionSeparator + result.Expression;

            return compositeExpr;
        }

        public static string GetImageName(EvaluationResult result)
        {
            string imageName;

            if (result is ValueEvaluationResult valueResult)
            {
                EvaluatedMemberMetadata metadata = valueResult.Metadata;

                imageName = GetMemberImageName(metadata.MemberKind, metadata.Visibility);
            }
            else if (result is ErrorEvaluationResult)
            {
                imageName = "Error";
            }
            else if (result is GroupEvaluationResult groupResult)
            {
                imageName = GetGroupImageName(groupResult.Tag);
            }
            else
            {
                // Any other result kind gets an empty name, which GetImageIndex maps to -1.
                imageName = string.Empty;
            }

            return imageName;
        }

        private static void GetResultData(
            EvaluationResult result,
            out string typeFullName,
            out string valueString,
            out bool hasChildren,
            out int imageIndex)
        {
            string imageName = GetImageName(result);
            imageIndex = EvaluationResultsTreeImages.GetImageIndex(imageName);

            typeFullName = null;
            valueString = null;
            // These defaults cover error results, which have no type and no children.
            hasChildren = false;

            if (result is ValueEvaluationResult valueResult)
            {
                typeFullName = valueResult.Metadata.TypeFullName;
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
                // Only value, error and group results are supported; any other kind throws.
                throw new Exception();
            }
        }

        private static void GetNodeData(
            EvaluationResult result,
            bool isRootNode,
            out string text,
            out int imageIndex,
            out bool hasChildren)
        {
            GetResultData(
                result,
                out string typeFullName,
                out string valueString,
                out hasChildren,
                out imageIndex);

            var textBuilder = new StringBuilder();
            // Root nodes are labelled with the expression the user entered, and nested ones with
            // the member name.
            string name = isRootNode ? result.Expression : result.Name;

            // For example, name x.Count, type System.Int32 and value 3 give x.Count (System.Int32)
            // = 3. An error result named foo gives foo = Error: message. With no name, only the
            // value string remains.
            if (name is not null)
            {
                textBuilder.Append(name);

                if (typeFullName is not null)
                {
                    textBuilder.AppendFormat(" ({0})", typeFullName);
                }

                if (valueString is not null)
                {
                    textBuilder.Append(" = ");
                }
            }

            if (valueString is not null)
            {
                textBuilder.Append(valueString);
            }

            text = textBuilder.ToString();
        }

        private static string GetMemberImageName(
            EvaluatedMemberKind kind,
            EvaluatedMemberVisibility visibility)
        {
            string imageName;

            switch (kind)
            {
                // A missing member kind is shown as a public property, and a missing visibility as
                // public.
                case EvaluatedMemberKind.None:
                    imageName = "PropertyPublic";
                    break;
                case EvaluatedMemberKind.Property:
                    switch (visibility)
                    {
                        case EvaluatedMemberVisibility.None:
                        case EvaluatedMemberVisibility.Public:
                            imageName = "PropertyPublic";
                            break;
                        case EvaluatedMemberVisibility.Internal:
                            imageName = "PropertyInternal";
                            break;
                        case EvaluatedMemberVisibility.Private:
                            imageName = "PropertyPrivate";
                            break;
                        case EvaluatedMemberVisibility.Protected:
                            imageName = "PropertyProtected";
                            break;
                        default:
                            throw Check.GetEnumValueNotSupportedException(kind);
                    }

                    break;
                case EvaluatedMemberKind.Field:
                    switch (visibility)
                    {
                        case EvaluatedMemberVisibility.None:
                        case EvaluatedMemberVisibility.Public:
                            imageName = "FieldPublic";
                            break;
                        case EvaluatedMemberVisibility.Internal:
                            imageName = "FieldInternal";
                            break;
                        case EvaluatedMemberVisibility.Private:
                            imageName = "FieldPrivate";
                            break;
                        case EvaluatedMemberVisibility.Protected:
                            imageName = "FieldProtected";
                            break;
                        default:
                            throw Check.GetEnumValueNotSupportedException(kind);
                    }

                    break;
                default:
                    throw Check.GetEnumValueNotSupportedException(kind);
            }

            return imageName;
        }

        private static string GetGroupImageName(string tag)
            => tag == "StaticMembers" ? "StaticMembers" : "FieldPublic";

        /// <summary>
        /// Child type for the progress node: it reports no items and ignores Insert, so nothing can
        /// be placed under it.
        /// </summary>
        private class TreeControlItemNoChilds : TreeControlItem
        {
            public override System.Collections.Generic.IReadOnlyList<TreeControlItem> Items =>
                Array.Empty<TreeControlItem>();

            public override void Insert(int index, TreeControlItem item)
            {
                // No children
            }
        }
    }
}
