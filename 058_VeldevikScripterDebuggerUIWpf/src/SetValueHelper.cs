/*
 * Runs the set-value flow for a node in an evaluation results tree. It opens a modal
 * SetValueDialog filled with the node's expression and current value, asks the tree controller to
 * assign the edited right-hand side, and then either shows an error box or updates the node in
 * place. Nodes whose tag is not a ValueEvaluationResult are ignored.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;

using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    internal static class SetValueHelper
    {
        public async static Task ShowSetValueUIAsync(
            TreeViewItem node,
            Window ownerWindow,
            EvaluationResultsTreeController treeController)
        {
            if (ownerWindow == null)
            {
                throw new ArgumentNullException("ownerWindow");
            }

            // A null node or a tag of another type ends the call quietly; only a null ownerWindow
            // throws.
            var valueResult = node?.Tag as ValueEvaluationResult;
            if (valueResult == null)
            {
                return;
            }

            SetValueDialog setValueDialog = new SetValueDialog
            {
                LeftSideExpression = valueResult.Expression,
                RightSideExpression = valueResult.ValueString,
                Owner = ownerWindow
            };

            bool? dialogResult = setValueDialog.ShowDialog();


            if (dialogResult == true)
            {
                // Shows a wait cursor during the asynchronous assignment, then restores whatever
                // override was in effect before.
                var oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                EvaluationResult newValue = await treeController.SetExpressionValueAsync(
                    valueResult.Expression, setValueDialog.RightSideExpression);

                Mouse.OverrideCursor = oldCursor;

                if (newValue is ErrorEvaluationResult errorResult)
                {
                    MessageBoxWpfHandler.Show(ownerWindow, @"Error while evaluating expression '" + errorResult.Expression + "': " +
                        errorResult.ErrorMessage, "Set Value Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // The node is updated in place with the returned result; the last argument is
                    // whether the node has no parent.
                    EvaluationResultsTreeHelper.ChangeResultNode(node, newValue, node.Parent == null);
                }
            }
        }
    }
}
