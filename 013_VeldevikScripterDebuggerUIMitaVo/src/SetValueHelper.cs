/*
 * Runs the "Set Value" flow for a node in an evaluation results tree. A dialog is prefilled with
 * the node's expression and current value, and on confirm the assignment runs as a background
 * action. The node is then updated on the UI thread, and an error result is also reported in a
 * message box from an idle task. One dialog instance is kept static and reused.
 */
using MitaVo;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// A helper class for SetExpressionValueAsync method of <see cref="IDebugger" /> debuggers.
    /// </summary>
    internal static class SetValueHelper
    {
        /// <summary>
        /// Created on first use and reused by every later call; its two expression fields are
        /// overwritten each time.
        /// </summary>
        private static EditValueDialog? dialog;

        /// <summary>
        /// Opens "Set Value" dialog, and sets the value for selected <paramref name="node"/>.
        /// </summary>
        /// <param name="node">Current selected node.</param>
        /// <param name="ownerWindow">Owner window for "Set Value" dialog.</param>
        /// <param name="treeController">Evaluation results tree controller.</param>
        public static void ShowSetValueDialog(TreeControlItem node, Window ownerWindow, EvaluationResultsTreeController treeController)
        {
            // Only nodes tagged with a ValueEvaluationResult can be edited; a null node or any
            // other tag returns without showing the dialog.
            ValueEvaluationResult? valueResult = node?.Tag as ValueEvaluationResult;
            if (valueResult == null)
                return;

            string expression = valueResult.Expression;
            dialog ??= new EditValueDialog();
            dialog.LeftSideExpression = expression;
            dialog.RightSideExpression = valueResult.ValueString;
            dialog.ShowDialogAsync(ownerWindow, (dlgResult) =>
            {
                if (!dlgResult) return;
                // Read once the dialog is confirmed and before the background work starts, so the
                // background code uses this captured string.
                string rightSideExpression = dialog.RightSideExpression;
                App.AddBackgroundAction(() =>
                {
                    EvaluationResult? result = null;

                    // The busy cursor is started and ended through BaseObject.Invoke. Ending it in
                    // finally keeps the cursor from staying busy if waiting on Result throws.
                    // Result blocks this background action until the set operation completes.
                    BaseObject.Invoke(App.BeginBusyCursor);

                    try
                    {
                        result = treeController.SetExpressionValueAsync(expression, rightSideExpression).Result;
                    }
                    finally
                    {
                        BaseObject.Invoke(App.EndBusyCursor);
                    }

                    // The window may be closed while evaluation runs, so the tree update is
                    // skipped once it is disposing. A node without a parent is treated as a root
                    // node.
                    if (node != null && result != null)
                        BaseObject.Invoke(() =>
                        {
                            if (ownerWindow.DisposingOrDisposed)
                                return;

                            EvaluationResultsTreeHelper.ChangeResultNode(
                                node,
                                result,
                                isRootNode: node.Parent == null);
                        });

                    // An error result has already replaced the node above; this additionally shows
                    // the error text in a message box, unless the window has gone by then.
                    if (result is ErrorEvaluationResult errorResult)
                    {
                        // Show error:
                        App.AddIdleTask(() =>
                        {
                            if (ownerWindow.DisposingOrDisposed)
                                return;

                            Veldevik.Common.MessageBoxHandler.Show(
                                    owner: ownerWindow,
                                    message: string.Format(Veldevik.Common.StringConsts.EvaluateExpressionError, errorResult.Expression, errorResult.ErrorMessage),
                                    caption: Veldevik.Common.StringConsts.EvaluateExpressionError,
                                    buttons: MessageBoxButtons.OK,
                                    icon: MessageBoxIcon.Error);
                        });
                    }
                });
            });
        }
    }
}
