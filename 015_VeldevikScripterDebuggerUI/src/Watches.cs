namespace Veldevik.Scripter.Debugger.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Veldevik.Common;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation;

    /// <summary>
    /// Represents the control that displays the list of watches.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(Watches), @"Images.Watches.Icon.bmp")]
    public partial class Watches : VariablesEvaluationControlBase
    {
        /// <summary>
        /// Watch expressions in evaluation order. Duplicates are possible because only the
        /// three-argument AddWatch checks for them, and removal takes the first match only.
        /// </summary>
        private List<string> watches = new List<string>();

        /// <summary>
        /// Expression to select after the next evaluation. An empty string means no selection is
        /// pending. SelectCurrent consumes it.
        /// </summary>
        private string currentExpression = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Watches"/> class.
        /// </summary>
        public Watches()
        {
            this.InitializeComponent();

            this.watchesTreeView.NodeMouseDoubleClick += this.WatchesTreeView_NodeMouseDoubleClick;
            this.watchesTreeView.KeyDown += this.WatchesTreeView_KeyDown;

            this.watchesTreeView.DragEnter +=
                delegate(object o, DragEventArgs e)
                {
                    // Drops are accepted only while debugging. Outside a session
                    // EvaluateWatchExpressions returns early, so a dropped watch would show no
                    // node.
                    e.Effect = this.Debugger.IsStarted ? DragDropEffects.Copy : DragDropEffects.None;
                };
            this.watchesTreeView.DragOver +=
                delegate(object o, DragEventArgs e)
                {
                    // The effect is recomputed on every move, so it follows a session that starts
                    // or stops mid-drag.
                    e.Effect = this.Debugger.IsStarted ? DragDropEffects.Copy : DragDropEffects.None;
                };
            this.watchesTreeView.DragDrop += delegate(object o, DragEventArgs e)
            {
                if (!this.Debugger.IsStarted)
                    return;
                // Only string data is taken. Other drag formats are ignored.
                string expr = e.Data.GetData(typeof(string)) as string;
                if (expr is null)
                    return;
                this.AddWatch(expr);
            };
            this.watchesTreeView.AllowDrop = true;
        }

        /// <summary>
        /// Gets the selected watch.
        /// </summary>
        /// <value>The selected watch.</value>
        [Browsable(false)]
        public string SelectedWatch
        {
            get
            {
                TreeNode node = this.watchesTreeView.SelectedNode;
                if (node is null)
                    return null;
                EvaluationResult result = this.TreeController.GetResultFromNode(node);
                return result is null ? null : result.Expression;
            }
        }

        /// <summary>
        /// Gets <see cref="Veldevik.Scripter.Debugger.ExpressionEvaluation.EvaluationResult"/>
        /// of a selected tree node.
        /// </summary>
        /// <value>The selected result.</value>
        protected EvaluationResult SelectedResult
        {
            get
            {
                TreeNode node = this.watchesTreeView.SelectedNode;
                if (node is null)
                    return null;
                return EvaluationResultsTreeHelper.GetResultFromNode(node);
            }
        }

        ///<inheritdoc/>
        protected override TreeView ResultsTreeView => this.watchesTreeView;

        /// <summary>
        /// Adds the watch with specified <paramref name="expression"/>.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="checkIfExists">if set to <c>true</c> then function will only add specified
        /// <paramref name="expression"/> when it does not yet exists in internal collection.</param>
        /// <param name="selectAdded">if set to <c>true</c> then added watch will be selected in
        /// watches list.</param>
        public void AddWatch(string expression, bool checkIfExists, bool selectAdded)
        {
            // When the expression already exists, nothing is re-evaluated. The pending selection
            // set below then waits until some later evaluation runs SelectCurrent.
            if (!checkIfExists || !this.watches.Contains(expression))
            {
                this.watches.Add(expression);
                this.EvaluateWatchExpressions();
            }

            if (selectAdded)
                this.currentExpression = expression;
        }

        /// <summary>
        /// Adds the watch with specified <paramref name="expression"/>.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public void AddWatch(string expression)
        {
            // This overload adds without a duplicate check, so the same expression can be
            // evaluated twice.
            this.watches.Add(expression);
            this.EvaluateWatchExpressions();
        }

        /// <summary>
        /// Evaluates the watch expressions.
        /// </summary>
        public virtual async void EvaluateWatchExpressions()
        {
            // List edits made while not debugging are kept. The tree catches up on the next
            // evaluation in a session.
            if (this.Debugger is null || !this.Debugger.IsStarted)
                return;

            // Drawing stays suspended across the await, so the tree is rebuilt and reselected
            // before it repaints. ResumeDrawing runs in the continuation.
            ControlUtilities.SuspendDrawing(this);

            await this.TreeController.EvaluateExpressionsAsync(
                this.watches,
                EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);

            // Must follow evaluation because the tree nodes are rebuilt, and a selection made
            // earlier would point at a discarded node.
            this.SelectCurrent();

            ControlUtilities.ResumeDrawing(this);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Does not reset currentExpression, so a pending selection survives a clear.
            this.watches.Clear();
            this.watchesTreeView.Nodes.Clear();
        }

        /// <summary>
        /// Localizes this control.
        /// </summary>
        public void Localize()
        {
            this.LoadFromResource();
        }

        /// <summary>
        /// Processes current expression: selects tree node with the specified expression.
        /// </summary>
        protected virtual void SelectCurrent()
        {
            if (!string.IsNullOrEmpty(this.currentExpression))
            {
                // Only top-level nodes are searched. With duplicate expressions the first node
                // wins.
                foreach (TreeNode node in this.watchesTreeView.Nodes)
                {
                    EvaluationResult result = this.TreeController.GetResultFromNode(node);
                    if (result != null && result.Expression == this.currentExpression)
                    {
                        this.watchesTreeView.SelectedNode = node;
                        break;
                    }
                }

                // Reset whether or not a node matched, so a pending selection applies to one
                // evaluation only.
                this.currentExpression = string.Empty;
            }
        }

        ///<inheritdoc/>
        protected override void OnDebuggerChanged(
            IScriptDebuggerBase oldValue,
            IScriptDebuggerBase newValue)
        {
            base.OnDebuggerChanged(oldValue, newValue);

            // Detach from the old debugger first, so a replaced debugger can no longer clear this
            // tree.
            if (oldValue is not null)
                oldValue.DebuggingStopped -= this.Debugger_DebuggingStopped;

            if (newValue is not null)
                newValue.DebuggingStopped += this.Debugger_DebuggingStopped;
        }

        /// <summary>
        /// Processes the Click event of the AddWatchMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void AddWatchMenuItem_Click(object sender, EventArgs e)
            => this.ShowWatchDialog(null, true);

        private void ChangeWatch(string oldExpression, string newExpression)
        {
            int index = this.watches.IndexOf(oldExpression);

            // -1 means oldExpression is not in the list. With duplicates only the first occurrence
            // is replaced.
            if (index == -1)
            {
                this.watches.Add(newExpression);
                return;
            }

            // Does not re-evaluate. Callers must call EvaluateWatchExpressions afterwards.
            this.watches[index] = newExpression;
        }

        /// <summary>
        /// Processes the Click event of the DeleteWatchMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DeleteWatchMenuItem_Click(object sender, EventArgs e)
            => this.DeleteSelectedWatch();

        /// <summary>
        /// Deletes the selected watch.
        /// </summary>
        private void DeleteSelectedWatch()
        {
            string oldExpression = this.SelectedWatch;
            if (oldExpression is null)
                return;
            // List.Remove drops only the first equal entry.
            this.watches.Remove(oldExpression);
            this.EvaluateWatchExpressions();
        }

        /// <summary>
        /// Processes the Click event of the EditWatchMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void EditWatchMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowWatchDialog(this.SelectedWatch, false);
        }

        /// <summary>
        /// Displays the watch dialog window.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="addWatch">if set to <c>true</c> then new watch will be displayed.</param>
        private void ShowWatchDialog(string expression, bool addWatch)
        {
            // Editing with nothing selected is a no-op. Adding passes null, which opens the dialog
            // with an empty text box.
            if (expression is null && !addWatch)
                return;

            WatchDialog watchUI = new WatchDialog();
            watchUI.expressionTextBox.Text = expression;

            if (watchUI.ShowDialog() != DialogResult.OK)
                return;

            string newExpression = watchUI.expressionTextBox.Text;

            if (addWatch)
            {
                // Goes through the overload without a duplicate check.
                this.AddWatch(newExpression);
                return;
            }

            this.ChangeWatch(expression, newExpression);
            this.EvaluateWatchExpressions();
        }

        /// <summary>
        /// Processes the KeyDown event of the WatchesTreeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void WatchesTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                this.DeleteSelectedWatch();
        }

        /// <summary>
        /// Processes the NodeMouseDoubleClick event of the WatchesTreeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TreeNodeMouseClickEventArgs"/> instance containing the event data.</param>
        private void WatchesTreeView_NodeMouseDoubleClick(
            object sender,
            TreeNodeMouseClickEventArgs e)
            => this.ShowWatchDialog(this.SelectedWatch, false);

        /// <summary>
        /// Processes the Click event of the CopyMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            string expression = this.SelectedWatch;
            if (!string.IsNullOrEmpty(expression))
                Clipboard.SetText(expression);
        }

        /// <summary>
        /// Processes the Click event of the CopyValueMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CopyValueMenuItem_Click(object sender, EventArgs e)
        {
            EvaluationResult result = this.SelectedResult;
            if (result is not null)
            {
                ValueEvaluationResult valueResult = result as ValueEvaluationResult;
                if (valueResult is not null && !string.IsNullOrEmpty(valueResult.ValueString))
                    Clipboard.SetText(valueResult.ValueString);
            }
        }

        /// <summary>
        /// Processes the Click event of the ClearAllMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ClearAllMenuItem_Click(object sender, EventArgs e)
            => this.Clear();

        /// <summary>
        /// Handles the Load event of the Watches control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Watches_Load(object sender, EventArgs e)
            => this.LoadFromResource();

        private void LoadFromResource()
        {
            this.cmiCopy.Text = StringConsts.CopyCaption;
            this.cmiCopyValue.Text = StringConsts.CopyValueCaption;
            this.cmiClearAll.Text = StringConsts.ClearAllCaption;
            this.addWatchMenuItem.Text = StringConsts.AddWatchCaption;
            this.editWatchMenuItem.Text = StringConsts.EditWatchCaption;
            this.deleteWatchMenuItem.Text = StringConsts.DeleteWatchCaption;
        }

        private void WatchesContentMenu_Opening(object sender, CancelEventArgs e)
        {
            // Delete, Copy and Edit share one condition: a selected node with a non-empty
            // expression.
            bool hasWatch = this.deleteWatchMenuItem.Enabled =
                this.cmiCopy.Enabled = !string.IsNullOrEmpty(this.SelectedWatch);
            this.editWatchMenuItem.Enabled = hasWatch;
            // Counts tree nodes, not stored watches. After DebuggingStopped empties the tree, this
            // stays disabled while expressions remain stored.
            this.cmiClearAll.Enabled = this.watchesTreeView.Nodes.Count > 0;

            // Set Value acts on the node under the cursor, which may differ from the selected
            // node.
            TreeNode node = TreeViewHelper.GetNodeAtMouseCursor(this.watchesTreeView);
            ValueEvaluationResult result = node?.Tag as ValueEvaluationResult;
            this.setValueMenuItem.Enabled = result is not null;

            this.setValueSeparator.Visible = this.setValueMenuItem.Visible =
                    (this.Debugger.Capabilities & DebuggerCapabilities.SetValue) != 0;

            // Stored here because by the time Click fires the cursor is over the menu, not the
            // node.
            watchesContextMenu.Tag = node;
        }

        private async void SetValueMenuItem_Click(object sender, EventArgs e)
            => await SetValueHelper.ShowSetValueUIAsync(
                watchesContextMenu.Tag as TreeNode,
                this.ParentForm,
                this.TreeController);

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            // Invoke marshals the clear onto the UI thread and needs a window handle. Only the
            // nodes are cleared, so the watches re-evaluate in the next session.
            if (this.IsHandleCreated)
                this.Invoke(() => this.watchesTreeView.Nodes.Clear());
        }
    }
}
