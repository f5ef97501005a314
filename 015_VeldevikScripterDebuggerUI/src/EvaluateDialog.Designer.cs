namespace Veldevik.Scripter.Debugger.UI
{
    public partial class EvaluateDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button evaluateButton;
        private System.Windows.Forms.TextBox expressionTextBox;
        private System.Windows.Forms.TreeView resultsTreeView;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button addWatchButton;
        private System.Windows.Forms.Button cancelEvaluationButton;
        private System.Windows.Forms.ContextMenuStrip treeViewContextMenu;
        private System.Windows.Forms.ToolStripMenuItem setValueMenuItem;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.evaluateButton = new System.Windows.Forms.Button();
            this.expressionTextBox = new System.Windows.Forms.TextBox();
            this.resultsTreeView = new System.Windows.Forms.TreeView();
            this.treeViewContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.setValueMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeButton = new System.Windows.Forms.Button();
            this.addWatchButton = new System.Windows.Forms.Button();
            this.cancelEvaluationButton = new System.Windows.Forms.Button();
            this.treeViewContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // evaluateButton
            // 
            this.evaluateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.evaluateButton.Enabled = false;
            this.evaluateButton.Location = new System.Drawing.Point(339, 11);
            this.evaluateButton.Name = "evaluateButton";
            this.evaluateButton.Size = new System.Drawing.Size(99, 23);
            this.evaluateButton.TabIndex = 1;
            this.evaluateButton.Text = "&Evaluate";
            this.evaluateButton.UseVisualStyleBackColor = true;
            this.evaluateButton.Click += new System.EventHandler(this.EvaluateButton_Click);
            // 
            // expressionTextBox
            // 
            this.expressionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.expressionTextBox.Location = new System.Drawing.Point(13, 13);
            this.expressionTextBox.Name = "expressionTextBox";
            this.expressionTextBox.Size = new System.Drawing.Size(322, 20);
            this.expressionTextBox.TabIndex = 0;
            this.expressionTextBox.TextChanged += new System.EventHandler(this.ExpressionTextBox_TextChanged);
            this.expressionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ExpressionTextBox_KeyDown);
            // 
            // resultsTreeView
            // 
            this.resultsTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.resultsTreeView.ContextMenuStrip = this.treeViewContextMenu;
            this.resultsTreeView.Location = new System.Drawing.Point(10, 79);
            this.resultsTreeView.Name = "resultsTreeView";
            this.resultsTreeView.Size = new System.Drawing.Size(428, 299);
            this.resultsTreeView.TabIndex = 2;
            this.resultsTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.ResultsTreeView_BeforeExpand);
            this.resultsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ResultsTreeView_AfterSelect);
            // 
            // treeViewContextMenu
            // 
            this.treeViewContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setValueMenuItem});
            this.treeViewContextMenu.Name = "treeViewContextMenu";
            this.treeViewContextMenu.Size = new System.Drawing.Size(131, 26);
            this.treeViewContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.TreeViewContextMenu_Opening);
            // 
            // setValueMenuItem
            // 
            this.setValueMenuItem.Name = "setValueMenuItem";
            this.setValueMenuItem.Size = new System.Drawing.Size(130, 22);
            this.setValueMenuItem.Text = "Set Value...";
            this.setValueMenuItem.Click += new System.EventHandler(this.SetValueMenuItem_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(339, 384);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(99, 23);
            this.closeButton.TabIndex = 3;
            this.closeButton.Text = "&Close";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // addWatchButton
            // 
            this.addWatchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addWatchButton.Enabled = false;
            this.addWatchButton.Location = new System.Drawing.Point(339, 40);
            this.addWatchButton.Name = "addWatchButton";
            this.addWatchButton.Size = new System.Drawing.Size(99, 23);
            this.addWatchButton.TabIndex = 4;
            this.addWatchButton.Text = "&Add Watch";
            this.addWatchButton.UseVisualStyleBackColor = true;
            this.addWatchButton.Click += new System.EventHandler(this.AddWatchButton_Click);
            // 
            // cancelEvaluationButton
            // 
            this.cancelEvaluationButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelEvaluationButton.Location = new System.Drawing.Point(339, 11);
            this.cancelEvaluationButton.Name = "cancelEvaluationButton";
            this.cancelEvaluationButton.Size = new System.Drawing.Size(99, 23);
            this.cancelEvaluationButton.TabIndex = 5;
            this.cancelEvaluationButton.Text = "Cancel";
            this.cancelEvaluationButton.UseVisualStyleBackColor = true;
            this.cancelEvaluationButton.Click += new System.EventHandler(this.CancelEvaluationButton_Click);
            // 
            // EvaluateDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(450, 415);
            this.Controls.Add(this.addWatchButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.resultsTreeView);
            this.Controls.Add(this.expressionTextBox);
            this.Controls.Add(this.evaluateButton);
            this.Controls.Add(this.cancelEvaluationButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EvaluateDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Evaluate Expression";
            this.treeViewContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
