namespace Veldevik.Scripter.Debugger.UI
{
    using System.Windows.Forms;

    /// <summary>
    /// Represents the control that displays the list of watches.
    /// </summary>
    public partial class Watches
    {
        private System.ComponentModel.IContainer components;

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            watchesTreeView = new TreeView();
            watchesContextMenu = new ContextMenuStrip(components);
            cmiCopy = new ToolStripMenuItem();
            cmiCopyValue = new ToolStripMenuItem();
            cmiClearAll = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            addWatchMenuItem = new ToolStripMenuItem();
            editWatchMenuItem = new ToolStripMenuItem();
            deleteWatchMenuItem = new ToolStripMenuItem();
            setValueSeparator = new ToolStripSeparator();
            setValueMenuItem = new ToolStripMenuItem();
            watchesContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // watchesTreeView
            // 
            this.watchesTreeView.ContextMenuStrip = this.watchesContextMenu;
            this.watchesTreeView.Dock = DockStyle.Fill;
            this.watchesTreeView.Location = new System.Drawing.Point(0, 0);
            this.watchesTreeView.Name = "watchesTreeView";
            this.watchesTreeView.Size = new System.Drawing.Size(426, 248);
            this.watchesTreeView.TabIndex = 7;
            this.watchesContextMenu.Items.AddRange(new ToolStripItem[] { cmiCopy, cmiCopyValue, cmiClearAll, toolStripMenuItem1, addWatchMenuItem, editWatchMenuItem, deleteWatchMenuItem, setValueSeparator, setValueMenuItem });
            this.watchesContextMenu.Name = "cmWatches";
            this.watchesContextMenu.Size = new System.Drawing.Size(181, 192);
            this.watchesContextMenu.Opening += WatchesContentMenu_Opening;
            this.cmiCopy.Name = "cmiCopy";
            this.cmiCopy.ShortcutKeys = ((Keys)(Keys.Control | Keys.C));
            this.cmiCopy.Size = new System.Drawing.Size(180, 22);
            this.cmiCopy.Text = "Copy";
            this.cmiCopy.Click += CopyMenuItem_Click;
            this.cmiCopyValue.Name = "cmiCopyValue";
            this.cmiCopyValue.Size = new System.Drawing.Size(180, 22);
            this.cmiCopyValue.Text = "Copy Value";
            this.cmiCopyValue.Click += CopyValueMenuItem_Click;
            this.cmiClearAll.Name = "cmiClearAll";
            this.cmiClearAll.Size = new System.Drawing.Size(180, 22);
            this.cmiClearAll.Text = "Clear All";
            this.cmiClearAll.Click += ClearAllMenuItem_Click;
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(177, 6);
            this.addWatchMenuItem.Name = "addWatchMenuItem";
            this.addWatchMenuItem.Size = new System.Drawing.Size(180, 22);
            this.addWatchMenuItem.Text = "Add Watch...";
            this.addWatchMenuItem.Click += AddWatchMenuItem_Click;
            // 
            // editWatchMenuItem
            // 
            this.editWatchMenuItem.Name = "editWatchMenuItem";
            this.editWatchMenuItem.Size = new System.Drawing.Size(180, 22);
            this.editWatchMenuItem.Text = "Edit Watch...";
            this.editWatchMenuItem.Click += EditWatchMenuItem_Click;
            this.editWatchMenuItem.Enabled = false;
            // 
            // deleteWatchMenuItem
            // 
            this.deleteWatchMenuItem.Name = "deleteWatchMenuItem";
            this.deleteWatchMenuItem.Size = new System.Drawing.Size(180, 22);
            this.deleteWatchMenuItem.Text = "Delete Watch";
            this.deleteWatchMenuItem.Click += DeleteWatchMenuItem_Click;
            this.deleteWatchMenuItem.Enabled = false;
            this.setValueSeparator.Name = "setValueSeparator";
            this.setValueSeparator.Size = new System.Drawing.Size(177, 6);
            this.setValueMenuItem.Name = "setValueMenuItem";
            this.setValueMenuItem.Size = new System.Drawing.Size(180, 22);
            this.setValueMenuItem.Text = "Set Value...";
            this.setValueMenuItem.Click += SetValueMenuItem_Click;
            // 
            // Watches
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.watchesTreeView);
            this.Name = "Watches";
            this.Size = new System.Drawing.Size(426, 248);
            Load += Watches_Load;
            watchesContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ContextMenuStrip watchesContextMenu;
        private ToolStripMenuItem cmiCopy;
        private ToolStripMenuItem cmiCopyValue;
        private ToolStripMenuItem cmiClearAll;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem addWatchMenuItem;
        private ToolStripMenuItem editWatchMenuItem;
        private ToolStripMenuItem deleteWatchMenuItem;
        public TreeView watchesTreeView;
        private ToolStripSeparator setValueSeparator;
        private ToolStripMenuItem setValueMenuItem;
    }
}
