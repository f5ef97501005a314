namespace Veldevik.Scripter.Debugger.UI
{
    using System.Windows.Forms;

    /// <summary>
    /// Represents the control that displays the list of debugger log messages.
    /// </summary>
    public partial class Output
    {
        private System.ComponentModel.IContainer components;

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            statusStrip1 = new StatusStrip();
            sslDebug = new ToolStripStatusLabel();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            sslGeneral = new ToolStripStatusLabel();
            lbOutput = new TextBox();
            cmOutput = new ContextMenuStrip(components);
            cmiCopy = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            cmiClearAll = new ToolStripMenuItem();
            columnHeader1 = new ColumnHeader();
            statusStrip1.SuspendLayout();
            cmOutput.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = DockStyle.Top;
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { sslDebug, toolStripStatusLabel1, sslGeneral });
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(150, 24);
            this.statusStrip1.TabIndex = 11;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // sslDebug
            // 
            this.sslDebug.BackColor = System.Drawing.SystemColors.Info;
            this.sslDebug.BorderSides = ((ToolStripStatusLabelBorderSides)((((ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Top)
            | ToolStripStatusLabelBorderSides.Right)
            | ToolStripStatusLabelBorderSides.Bottom)));
            this.sslDebug.Name = "sslDebug";
            this.sslDebug.Size = new System.Drawing.Size(63, 19);
            this.sslDebug.Text = "Debugger";
            this.sslDebug.Click += this.DebugStatusLabel_Click;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.BorderSides = ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabel1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.ForeColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(4, 19);
            // 
            // sslGeneral
            // 
            this.sslGeneral.BackColor = System.Drawing.SystemColors.Info;
            this.sslGeneral.BorderSides = ((ToolStripStatusLabelBorderSides)((((ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Top)
            | ToolStripStatusLabelBorderSides.Right)
            | ToolStripStatusLabelBorderSides.Bottom)));
            this.sslGeneral.Name = "sslGeneral";
            this.sslGeneral.Size = new System.Drawing.Size(51, 19);
            this.sslGeneral.Text = "General";
            this.sslGeneral.Click += this.GeneralStatusLabel_Click;
            // 
            // lbOutput
            // 
            this.lbOutput.ContextMenuStrip = this.cmOutput;
            this.lbOutput.BorderStyle = BorderStyle.None;
            this.lbOutput.Dock = DockStyle.Fill;
            this.lbOutput.Location = new System.Drawing.Point(0, 24);
            this.lbOutput.Multiline = true;
            this.lbOutput.Name = "lbOutput";
            this.lbOutput.ReadOnly = true;
            this.lbOutput.ScrollBars = ScrollBars.Vertical;
            this.lbOutput.Size = new System.Drawing.Size(150, 126);
            this.lbOutput.TabIndex = 12;
            // 
            // cmOutput
            // 
            this.cmOutput.Items.AddRange(new ToolStripItem[] {cmiCopy, toolStripMenuItem1, cmiClearAll});
            this.cmOutput.Name = "cmFindResults";
            this.cmOutput.Size = new System.Drawing.Size(145, 54);
            this.cmOutput.Opening += this.OutputMenuItem_Opening;
            // 
            // cmiCopy
            // 
            this.cmiCopy.Name = "cmiCopy";
            this.cmiCopy.ShortcutKeys = ((Keys)(Keys.Control | Keys.C));
            this.cmiCopy.Size = new System.Drawing.Size(144, 22);
            this.cmiCopy.Text = "Copy";
            this.cmiCopy.Click += CopyMenuItem_Click;
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(141, 6);
            // 
            // cmiClearAll
            // 
            this.cmiClearAll.Name = "cmiClearAll";
            this.cmiClearAll.Size = new System.Drawing.Size(144, 22);
            this.cmiClearAll.Text = "Clear All";
            cmiClearAll.Click += this.ClearAllMenuItem_Click;
            // 
            // Output
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbOutput);
            this.Controls.Add(this.statusStrip1);
            this.Name = "Output";
            this.Load += new System.EventHandler(this.Output_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.cmOutput.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ContextMenuStrip cmOutput;
        private ToolStripMenuItem cmiCopy;
        private ToolStripMenuItem cmiClearAll;
        private ToolStripSeparator toolStripMenuItem1;
        private ColumnHeader columnHeader1;
        public StatusStrip statusStrip1;
        public ToolStripStatusLabel sslDebug;
        public ToolStripStatusLabel toolStripStatusLabel1;
        public ToolStripStatusLabel sslGeneral;
        public TextBox lbOutput;
    }
}
