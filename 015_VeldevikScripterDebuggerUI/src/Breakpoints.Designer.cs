namespace Veldevik.Scripter.Debugger.UI
{
    public partial class Breakpoints
    {
        private System.ComponentModel.IContainer? components;
        private System.Windows.Forms.ColumnHeader chName;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem miDeleteBreakpoint;
        private System.Windows.Forms.ToolStripMenuItem miDisableBreakpoint;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem miGoToSourceCode;
        public BreakpointListView lvBreakpoints;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDeleteBreakpoint = new System.Windows.Forms.ToolStripMenuItem();
            this.miDisableBreakpoint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miGoToSourceCode = new System.Windows.Forms.ToolStripMenuItem();
            this.lvBreakpoints = new BreakpointListView();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDeleteBreakpoint,
            this.miDisableBreakpoint,
            this.toolStripMenuItem1,
            this.miGoToSourceCode});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(176, 76);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // miDeleteBreakpoint
            // 
            this.miDeleteBreakpoint.Name = "miDeleteBreakpoint";
            this.miDeleteBreakpoint.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miDeleteBreakpoint.Size = new System.Drawing.Size(175, 22);
            this.miDeleteBreakpoint.Text = "Delete";
            this.miDeleteBreakpoint.Click += new System.EventHandler(this.miDeleteBreakpoint_Click);
            // 
            // miDisableBreakpoint
            // 
            this.miDisableBreakpoint.Name = "miDisableBreakpoint";
            this.miDisableBreakpoint.Size = new System.Drawing.Size(175, 22);
            this.miDisableBreakpoint.Text = "Disable";
            this.miDisableBreakpoint.Click += new System.EventHandler(this.miDisableBreakpoint_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(172, 6);
            // 
            // miGoToSourceCode
            // 
            this.miGoToSourceCode.Name = "miGoToSourceCode";
            this.miGoToSourceCode.Size = new System.Drawing.Size(175, 22);
            this.miGoToSourceCode.Text = "Go To Source Code";
            this.miGoToSourceCode.Click += new System.EventHandler(this.miGoToSourceCode_Click);
            // 
            // lvBreakpoints
            // 
            this.lvBreakpoints.CheckBoxes = true;
            this.lvBreakpoints.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName});
            this.lvBreakpoints.ContextMenuStrip = this.contextMenuStrip1;
            this.lvBreakpoints.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvBreakpoints.FullRowSelect = true;
            this.lvBreakpoints.GridLines = true;
            this.lvBreakpoints.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvBreakpoints.Location = new System.Drawing.Point(0, 0);
            this.lvBreakpoints.Name = "lvBreakpoints";
            this.lvBreakpoints.Size = new System.Drawing.Size(355, 201);
            this.lvBreakpoints.TabIndex = 4;
            this.lvBreakpoints.UseCompatibleStateImageBehavior = false;
            this.lvBreakpoints.View = System.Windows.Forms.View.Details;
            this.lvBreakpoints.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvBreakpoints_ItemChecked);
            this.lvBreakpoints.DoubleClick += new System.EventHandler(this.lvBreakpoints_DoubleClick);
            this.lvBreakpoints.Resize += new System.EventHandler(this.lvBreakpoints_Resize);
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 1200;
            // 
            // Breakpoints
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvBreakpoints);
            this.Name = "Breakpoints";
            this.Size = new System.Drawing.Size(355, 201);
            this.Load += new System.EventHandler(this.Breakpoints_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
