using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// The "Set Value..." command of the evaluation trees.
    /// </summary>
    internal static class SetValueHelper
    {
        /// <summary>
        /// Asks for the new value of the node's expression, sets it through the tree controller and
        /// shows the result in the node. Nodes without a value result are ignored.
        /// </summary>
        public static async Task ShowSetValueUIAsync(TreeNode node, Form ownerForm, EvaluationResultsTreeController treeController)
        {
            var valueResult = node?.Tag as ValueEvaluationResult;
            if (valueResult == null || treeController == null)
                return;

            string rightSide;
            using (var dialog = new SetValueDialog(valueResult.Expression, valueResult.ValueString))
            {
                if (dialog.ShowDialog(ownerForm) != DialogResult.OK)
                    return;
                rightSide = dialog.Value;
            }

            var oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            EvaluationResult newValue;
            try
            {
                newValue = await treeController.SetExpressionValueAsync(valueResult.Expression, rightSide);
            }
            finally
            {
                Cursor.Current = oldCursor;
            }

            if (newValue is ErrorEvaluationResult errorResult)
            {
                MessageBoxHandler.Show(string.Format(StringConsts.EvaluateExpressionError, errorResult.Expression, errorResult.ErrorMessage),
                    StringConsts.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (newValue != null)
            {
                EvaluationResultsTreeHelper.ChangeResultNode(node, newValue, node.Parent == null);
            }
        }

        /// <summary>
        /// "expression = [value]" with OK and Cancel.
        /// </summary>
        private class SetValueDialog : Form
        {
            private readonly TextBox valueTextBox;

            public SetValueDialog(string expression, string value)
            {
                Text = "Set Value";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = MaximizeBox = ShowInTaskbar = false;
                ClientSize = new Size(360, 90);

                var label = new Label { Text = expression + " =", AutoSize = true, Location = new Point(10, 10) };
                valueTextBox = new TextBox { Text = value, Location = new Point(10, 30), Width = 340 };
                var ok = new Button { Text = StringConsts.OKCaptionWatchDlg, DialogResult = DialogResult.OK, Location = new Point(194, 60) };
                var cancel = new Button { Text = StringConsts.CancelCaptionWatchDlg, DialogResult = DialogResult.Cancel, Location = new Point(275, 60) };
                Controls.AddRange(new Control[] { label, valueTextBox, ok, cancel });
                AcceptButton = ok;
                CancelButton = cancel;
            }

            public string Value => valueTextBox.Text;
        }
    }
}
