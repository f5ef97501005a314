/*
 * Builds the right-click menu of a data tip popup, with three copy commands, a separator, then
 * Edit Value and Add Watch. Each time the menu opens it records the popup list's selected row, and
 * only in Children mode. The copy commands use that row when it is valid and otherwise use every
 * result of the popup, putting one line per result on the clipboard. Add Watch climbs the chain of
 * owner data tips to the nearest one not in Children mode and asks that popup to add the watch.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using Veldevik.Common.Wpf;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation;

    internal class DataTipPopupContextMenu : ContextMenu
    {
        private readonly DataTipPopup popup;
        private readonly MenuItem copyMenuItem;
        private readonly MenuItem copyExpressionMenuItem;
        private readonly MenuItem copyValueMenuItem;
        private readonly MenuItem editValueMenuItem;
        private readonly MenuItem addWatchMenuItem;
        /// <summary>
        /// Row captured when the menu last opened, or -1 for none, so commands act on the row
        /// selected at opening even if the list selection changes while the menu is shown.
        /// </summary>
        private int selectedIndex = -1;

        public DataTipPopupContextMenu(DataTipPopup popup)
        {
            this.popup = popup;

            this.copyMenuItem = new MenuItem();
            this.copyMenuItem.Header = "Copy";
            this.copyMenuItem.Command = new RelayCommand(this.DoCopy);
            this.copyMenuItem.Name = "cmiCopy";

            this.copyExpressionMenuItem = new MenuItem();
            this.copyExpressionMenuItem.Header = "Copy Expression";
            this.copyExpressionMenuItem.Command = new RelayCommand(this.DoCopyExpression);
            this.copyExpressionMenuItem.Name = "cmiCopyExpression";

            this.copyValueMenuItem = new MenuItem();
            this.copyValueMenuItem.Header = "Copy Value";
            this.copyValueMenuItem.Command = new RelayCommand(this.DoCopyValue);
            this.copyValueMenuItem.Name = "cmiCopyValue";

            this.editValueMenuItem = new MenuItem();
            this.editValueMenuItem.Header = "Edit Value";
            this.editValueMenuItem.Command = new RelayCommand(this.DoEditValue);
            this.editValueMenuItem.Name = "cmiEditValue";

            this.addWatchMenuItem = new MenuItem();
            this.addWatchMenuItem.Header = "Add Watch";
            this.addWatchMenuItem.Command = new RelayCommand(this.DoAddWatch);
            this.addWatchMenuItem.Name = "cmiAddWatch";

            // Item order fixes the menu layout, with the copy commands above the separator and the
            // other two below it.
            this.Items.Add(this.copyMenuItem);
            this.Items.Add(this.copyExpressionMenuItem);
            this.Items.Add(this.copyValueMenuItem);

            this.Items.Add(new Separator());

            this.Items.Add(this.editValueMenuItem);
            this.Items.Add(this.addWatchMenuItem);

            // Opening the menu must refresh selectedIndex before any command runs, because
            // GetCurrentResult reads only that stored value.
            this.Opened += this.ContextMenu_Opened;
        }

        /// <summary>
        /// Copies Name=Value lines, with the value picked by GetValue. For example, a selected row
        /// named x whose ValueString is 5 copies "x=5" followed by a newline. With no valid row,
        /// every result gives its own line.
        /// </summary>
        private void DoCopy()
        {
            var sb = new StringBuilder();
            EvaluationResult res = this.GetCurrentResult();

            if (res != null)
            {
                sb.AppendLine(string.Format(
                    "{0}={1}", res.Name, this.GetValue(res)));
            }
            else if (this.popup != null && this.popup.Results != null)
            {
                foreach (var result in this.popup.Results)
                {
                    sb.AppendLine(string.Format(
                        "{0}={1}", result.Name, this.GetValue(result)));
                }
            }

            string text = sb.ToString();
            // Leaves the clipboard untouched when nothing was appended, such as when there is no
            // row and Results is null or empty.
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// Copies each result's Name, not its Expression property, one per line.
        /// </summary>
        private void DoCopyExpression()
        {
            var sb = new StringBuilder();
            EvaluationResult res = this.GetCurrentResult();

            if (res != null)
            {
                sb.AppendLine(res.Name);
            }
            else if (this.popup != null && this.popup.Results != null)
            {
                foreach (var result in this.popup.Results)
                {
                    sb.AppendLine(result.Name);
                }
            }

            string text = sb.ToString();
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// Copies only the text from GetValue, one line per result.
        /// </summary>
        private void DoCopyValue()
        {
            var sb = new StringBuilder();
            EvaluationResult res = this.GetCurrentResult();

            if (res != null)
            {
                sb.AppendLine(this.GetValue(res));
            }
            else if (this.popup != null && this.popup.Results != null)
            {
                foreach (var result in this.popup.Results)
                {
                    sb.AppendLine(this.GetValue(result));
                }
            }

            string text = sb.ToString();
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        private void DoEditValue()
        {
        }

        private void DoAddWatch()
        {
            // Without show parameters there is no mode or expression to work from, so the command
            // does nothing.
            if (this.popup.Parameters == null)
            {
                return;
            }

            string expression = string.Empty;
            switch (this.popup.Parameters.EvaluationMode)
            {
                // A Value-mode popup is the top of its chain, so it takes its own expression.
                case DataTipEvaluationMode.Value:
                    this.popup.RequestAddWatch(this.popup.Parameters.Expression);
                    break;
                case DataTipEvaluationMode.Children:
                    IDataTip ownerDataTip = this.popup.Parameters.OwnerDataTip;
                    // Example: a Children tip opened from another Children tip, which was opened
                    // from a Value tip, climbs two steps and stops at the Value tip. The loop also
                    // stops at a null owner or one without parameters.
                    while (ownerDataTip != null && ownerDataTip.Parameters != null
                        && ownerDataTip.Parameters.EvaluationMode == DataTipEvaluationMode.Children)
                    {
                        ownerDataTip = ownerDataTip.Parameters.OwnerDataTip;
                    }

                    EvaluationResult res = this.GetCurrentResult();
                    // Prefers the selected row's full Expression and falls back to the expression
                    // this popup was shown for.
                    expression = res != null ? res.Expression : this.popup.Parameters.Expression;
                    // Only a DataTipPopup owner can take the request, so with no owner or another
                    // IDataTip type nothing is added.
                    if (ownerDataTip != null && ownerDataTip is DataTipPopup)
                    {
                        ((DataTipPopup)ownerDataTip).RequestAddWatch(expression);
                    }

                    break;
            }
        }

        /// <summary>
        /// Only Children mode has a selected row. The index counts list rows, and the list leaves
        /// out the results that DataTipListBox.CreateItem hides, so the same results are left out
        /// here. An index outside the rows gives null.
        /// </summary>
        private EvaluationResult GetCurrentResult()
        {
            if (this.popup != null && this.popup.Results != null
                && this.popup.Parameters.EvaluationMode == DataTipEvaluationMode.Children)
            {
                // Example: results [a, error "Unable to evaluate expression.", b] give rows [a,
                // b], so selected index 1 returns b and not the hidden error.
                var rows = this.popup.Results.Where(x => !(x is ErrorEvaluationResult error
                    && string.Compare("Unable to evaluate expression.", error.ErrorMessage) == 0)).ToList();
                if (this.selectedIndex < 0 || this.selectedIndex >= rows.Count)
                {
                    return null;
                }

                return rows[this.selectedIndex];
            }

            return null;
        }

        /// <summary>
        /// Chooses the copied text by result type: ValueString for a value, ErrorMessage for an
        /// error, Tag for a group, and the Expression for any other result.
        /// </summary>
        private string GetValue(EvaluationResult value)
        {
            if (value is ValueEvaluationResult)
            {
                return ((ValueEvaluationResult)value).ValueString;
            }

            if (value is ErrorEvaluationResult)
            {
                return ((ErrorEvaluationResult)value).ErrorMessage;
            }

            if (value is GroupEvaluationResult)
            {
                return ((GroupEvaluationResult)value).Tag;
            }

            return value.Expression;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Outside Children mode, or with no list content, the index stays -1, so the copy
            // commands fall back to all results.
            this.selectedIndex = this.popup.Content != null && this.popup.Parameters.EvaluationMode == DataTipEvaluationMode.Children
                ? this.popup.Content.SelectedIndex : -1;
        }
    }
}
