namespace Veldevik.Scripter.Debugger.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using Veldevik.Common;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation;

    /// <summary>
    /// Represents the control that displays the local variables of the current stack frame.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(Locals), @"Images.Locals.Icon.bmp")]
    public class Locals : VariablesEvaluationControlBase
    {
        private ContextMenuStrip localsContextMenu;
        private ToolStripMenuItem cmiCopy;
        private ToolStripMenuItem cmiCopyValue;
        private ToolStripMenuItem addToWatchMenuItem;
        private ToolStripSeparator setValueSeparator;
        private ToolStripMenuItem setValueMenuItem;

        /// <summary>
        /// The tree of local variables.
        /// </summary>
        public TreeView localsTreeView;

        public Locals()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when the user asks to add the selected variable to the watches.
        /// </summary>
        public event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;

        /// <summary>
        /// The expression of the selected node, or null.
        /// </summary>
        [Browsable(false)]
        public string SelectedExpression
        {
            get
            {
                var node = localsTreeView.SelectedNode;
                return node == null ? null : EvaluationResultsTreeHelper.GetResultFromNode(node)?.Expression;
            }
        }

        protected override TreeView ResultsTreeView => localsTreeView;

        /// <summary>
        /// Evaluates the variables and shows them; nodes expanded before stay expanded.
        /// Does nothing outside a debugging session.
        /// </summary>
        public virtual async Task EvaluateVariables(IEnumerable<string> variableNames)
        {
            if (Debugger == null || !Debugger.IsStarted || TreeController == null)
                return;

            await TreeController.EvaluateExpressionsAsync(variableNames, EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);
        }

        public void Localize()
        {
            LoadFromResource();
        }

        protected override void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            base.OnDebuggerChanged(oldValue, newValue);

            if (oldValue != null)
                oldValue.DebuggingStopped -= Debugger_DebuggingStopped;

            if (newValue != null)
                newValue.DebuggingStopped += Debugger_DebuggingStopped;
        }

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            if (IsHandleCreated)
                Invoke(new Action(() => localsTreeView.Nodes.Clear()));
        }

        private void LocalsContextMenu_Opening(object sender, CancelEventArgs e)
        {
            cmiCopy.Enabled = cmiCopyValue.Enabled = addToWatchMenuItem.Enabled = !string.IsNullOrEmpty(SelectedExpression);

            // Set Value acts on the node under the cursor, kept in Tag for the click.
            TreeNode node = TreeViewHelper.GetNodeAtMouseCursor(localsTreeView);
            setValueMenuItem.Enabled = node?.Tag is ValueEvaluationResult;
            setValueSeparator.Visible = setValueMenuItem.Visible =
                Debugger != null && (Debugger.Capabilities & DebuggerCapabilities.SetValue) != 0;
            localsContextMenu.Tag = node;
        }

        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            string expression = SelectedExpression;
            if (!string.IsNullOrEmpty(expression))
                Clipboard.SetText(expression);
        }

        private void CopyValueMenuItem_Click(object sender, EventArgs e)
        {
            var node = localsTreeView.SelectedNode;
            if (node?.Tag is ValueEvaluationResult valueResult && !string.IsNullOrEmpty(valueResult.ValueString))
                Clipboard.SetText(valueResult.ValueString);
        }

        private void AddToWatchMenuItem_Click(object sender, EventArgs e)
        {
            string expression = SelectedExpression;
            if (!string.IsNullOrEmpty(expression))
                AddToWatchClick?.Invoke(this, new AddToWatchClickEventArgs { Expression = expression });
        }

        private async void SetValueMenuItem_Click(object sender, EventArgs e)
            => await SetValueHelper.ShowSetValueUIAsync(localsContextMenu.Tag as TreeNode, ParentForm, TreeController);

        private void LoadFromResource()
        {
            cmiCopy.Text = StringConsts.CopyCaption;
            cmiCopyValue.Text = StringConsts.CopyValueCaption;
            addToWatchMenuItem.Text = StringConsts.AddToWatchCaption;
        }

        private void InitializeComponent()
        {
            localsTreeView = new TreeView();
            localsContextMenu = new ContextMenuStrip();
            cmiCopy = new ToolStripMenuItem("Copy", null, CopyMenuItem_Click) { Name = "cmiCopy" };
            cmiCopyValue = new ToolStripMenuItem("Copy Value", null, CopyValueMenuItem_Click) { Name = "cmiCopyValue" };
            addToWatchMenuItem = new ToolStripMenuItem("Add to Watch", null, AddToWatchMenuItem_Click) { Name = "addToWatchMenuItem" };
            setValueSeparator = new ToolStripSeparator();
            setValueMenuItem = new ToolStripMenuItem("Set Value...", null, SetValueMenuItem_Click) { Name = "setValueMenuItem" };
            localsContextMenu.Items.AddRange(new ToolStripItem[] { cmiCopy, cmiCopyValue, addToWatchMenuItem, setValueSeparator, setValueMenuItem });
            localsContextMenu.Opening += LocalsContextMenu_Opening;

            localsTreeView.ContextMenuStrip = localsContextMenu;
            localsTreeView.Dock = DockStyle.Fill;
            localsTreeView.Name = "localsTreeView";

            Controls.Add(localsTreeView);
            Name = "Locals";
            Size = new Size(426, 248);
            Load += (s, e) => LoadFromResource();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                localsContextMenu.Dispose();
            base.Dispose(disposing);
        }
    }
}
