/*
 * Context menu for a data tip popup that copies names, values or name=value lines to the clipboard
 * and asks for a watch to be added. In Children mode, the list's selected row is captured when the
 * menu opens. Each copy command then acts on that row alone, or on every result of the popup when
 * no row applies. Opening and closing set the popup's ContextMenuOpened flag, which the popup's
 * input listener checks before closing on mouse movement. The menu also closes itself when its
 * popup closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    [DesignerCategory("Code")]
    internal class DataTipPopupContextMenu : ContextMenuStrip
    {
        private DataTipPopup popup;
        private ToolStripMenuItem copyContextMenuItem;
        private ToolStripMenuItem copyExpressionContextMenuItem;
        private ToolStripMenuItem copyValueContextMenuItem;
        private ToolStripMenuItem editValueContextMenuItem;
        private ToolStripMenuItem addWatchContextMenuItem;

        /// <summary>
        /// Row index captured in Opening; -1 means that no row applies.
        /// </summary>
        private int selectedIndex = -1;

        public DataTipPopupContextMenu(DataTipPopup popup)
        {
            this.popup = popup;
            // Subscribed only when a popup is given, so that the menu closes together with it.
            if(popup != null)
            {
                this.popup.Closed += Popup_Closed;
            }
            this.copyContextMenuItem = new ToolStripMenuItem("Copy", null, DoCopy) { Name = "cmiCopy" };
            this.copyExpressionContextMenuItem = new ToolStripMenuItem("Copy Expression", null, DoCopyExpression) { Name = "cmiCopyExpression" };
            this.copyValueContextMenuItem = new ToolStripMenuItem("Copy Value", null, DoCopyValue) { Name = "cmiCopyValue" };
            this.editValueContextMenuItem = new ToolStripMenuItem("Edit Value", null, DoEditValue) { Name = "cmiEditValue" };
            this.addWatchContextMenuItem = new ToolStripMenuItem("Add Watch", null, DoAddWatch) { Name = "cmiAddWatch" };

            this.Items.Add(copyContextMenuItem);
            this.Items.Add(copyExpressionContextMenuItem);
            this.Items.Add(copyValueContextMenuItem);
            this.Items.Add("-");
            this.Items.Add(editValueContextMenuItem);
            this.Items.Add(addWatchContextMenuItem);

            this.Opening += ContextMenu_Opening;
            this.Opened += ContextMenu_Opened;
            this.Closed += ContextMenu_Closed;
        }

        private void Popup_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            this.Close();
        }

        private void DoCopy(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            var result = this.GetCurrentResult();
            if (result != null)
            {
                // Example: a row named count with value 3 yields the line count=3. Without a
                // selected row, every result contributes one such line.
                sb.AppendLine($"{result.Name}={GetValue(result)}");
            }
            else if(this.popup != null && this.popup.Results != null)
            {
                foreach (var item in this.popup.Results)
                {
                    sb.AppendLine($"{item.Name}={GetValue(item)}");
                }
            }
            var text = sb.ToString();
            // When nothing was collected, the clipboard is left unchanged.
            if(!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        private void DoCopyExpression(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            var result = this.GetCurrentResult();
            if (result != null)
            {
                sb.AppendLine(result.Name);
            }
            else if (this.popup != null && this.popup.Results != null)
            {
                foreach (var item in this.popup.Results)
                {
                    sb.AppendLine(item.Name);
                }
            }
            var text = sb.ToString();
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        private void DoCopyValue(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            var result = this.GetCurrentResult();
            if (result != null)
            {
                sb.AppendLine(GetValue(result));
            }
            else if (this.popup != null && this.popup.Results != null)
            {
                foreach (var item in this.popup.Results)
                {
                    sb.AppendLine(GetValue(item));
                }
            }
            var text = sb.ToString();
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        private void DoEditValue(object sender, EventArgs e)
        {
        }

        private void DoAddWatch(object sender, EventArgs e)
        {
            if (this.popup.Parameters == null)
                return;
            
            string exp = string.Empty;
            switch (this.popup.Parameters.EvaluationMode)
            {
                case DataTipEvaluationMode.Value:
                    // In Value mode, the watch is requested on this popup itself.
                    this.popup.RequestAddWatch(this.popup.Parameters.Expression);
                    break;
                case DataTipEvaluationMode.Children:
                    // Climbs past every Children-mode owner to the nearest ancestor in another
                    // mode, which then raises AddWatchRequested. Example: given a top-level Value
                    // popup for obj, a child listing its members and a grandchild below that,
                    // adding from the grandchild reaches the top-level popup.
                    IDataTip owner = popup.Parameters.OwnerDataTip;
                    while (owner != null && owner.Parameters != null && owner.Parameters.EvaluationMode == DataTipEvaluationMode.Children)
                        owner = owner.Parameters.OwnerDataTip;
                    var result = GetCurrentResult();
                    // The selected row's expression is used if there is one; otherwise the
                    // expression whose children this popup lists.
                    if (result != null)
                        exp = result.Expression;
                    else
                        exp = popup.Parameters.Expression;
                    // If no such ancestor exists, or it is not a DataTipPopup, no request is made.
                    if (owner != null && owner is DataTipPopup ownerPopup)
                    {
                        ownerPopup.RequestAddWatch(exp);
                    }


                    break;
            }

        }

        /// <summary>
        /// Captured at Opening, so commands act on the row selected when the menu appeared. In
        /// Value mode it stays -1.
        /// </summary>
        private void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.selectedIndex = this.popup.Content != null 
                && this.popup.Parameters.EvaluationMode == DataTipEvaluationMode.Children 
                && this.popup.Content is DataTipPopupContentControl c ? 
                c.SelectedIndex : -1;
        }

        /// <summary>
        /// Only Children mode maps the index to a result. Otherwise, or when the index is out of
        /// range, null is returned and the copy commands fall back to the whole result list.
        /// </summary>
        private EvaluationResult GetCurrentResult()
        {
            if (this.popup != null && 
                this.popup.Results != null && 
                this.popup.Parameters.EvaluationMode == DataTipEvaluationMode.Children)
            {
                // The index counts list rows, and the list leaves out the results that
                // DataTipListBox.CreateItem hides, so the same results are left out here.
                var rows = this.popup.Results.Where(x => !(x is ErrorEvaluationResult error
                    && string.Compare("Unable to evaluate expression.", error.ErrorMessage) == 0)).ToList();
                if (this.selectedIndex < 0 || this.selectedIndex >= rows.Count)
                    return null;
                return rows[selectedIndex];
            }
            return null;
        }

        /// <summary>
        /// Picks the text shown for each result kind: the value string, the error message or the
        /// group tag, falling back to the expression.
        /// </summary>
        private string GetValue(EvaluationResult value)
        {
            if (value is ValueEvaluationResult valueResult)
                return valueResult.ValueString;
            if (value is ErrorEvaluationResult errorResult)
                return errorResult.ErrorMessage;
            if (value is GroupEvaluationResult groupResult)
                return groupResult.Tag;

            return value.Expression;
        }

        private void ContextMenu_Opened(object sender, EventArgs e)
        {
            // This flag lets the popup's mouse-move handling keep the popup open while this menu
            // is shown.
            this.popup.ContextMenuOpened = true;
        }

        private void ContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            this.popup.ContextMenuOpened = false;
        }
    }
}
