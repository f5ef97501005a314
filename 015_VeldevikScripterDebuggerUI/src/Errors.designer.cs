using System;
using System.Windows.Forms;

namespace Veldevik.Scripter.Debugger.UI
{
	public partial class Errors : UserControl
	{
		private global::System.ComponentModel.IContainer components;
		private global::System.Windows.Forms.ColumnHeader chCode;
		private global::System.Windows.Forms.ColumnHeader chDescription;
		private global::System.Windows.Forms.ColumnHeader chFile;
		private global::System.Windows.Forms.ColumnHeader chLine;
		private global::System.Windows.Forms.ContextMenuStrip cmErrors;
		private global::System.Windows.Forms.ToolStripMenuItem cmiCopy;
		private global::System.Windows.Forms.ToolStripMenuItem cmiClearAll;
		private global::System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private global::System.Windows.Forms.ToolStripMenuItem cmiNextError;
		private global::System.Windows.Forms.ToolStripMenuItem cmiPreviousError;
		public global::System.Windows.Forms.ToolStripStatusLabel sslErrors;
		public global::System.Windows.Forms.ToolStripStatusLabel sslWarning;
		public global::System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		public global::System.Windows.Forms.StatusStrip statusStrip1;
		public global::System.Windows.Forms.ListView lvErrorList;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>        
		/// Required method for Designer support - don't modify
		///  the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			this.statusStrip1 = new global::System.Windows.Forms.StatusStrip();
			this.sslErrors = new global::System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel1 = new global::System.Windows.Forms.ToolStripStatusLabel();
			this.sslWarning = new global::System.Windows.Forms.ToolStripStatusLabel();
			this.lvErrorList = new global::System.Windows.Forms.ListView();
			this.chCode = new global::System.Windows.Forms.ColumnHeader();
			this.chDescription = new global::System.Windows.Forms.ColumnHeader();
			this.chFile = new global::System.Windows.Forms.ColumnHeader();
			this.chLine = new global::System.Windows.Forms.ColumnHeader();
			this.cmErrors = new global::System.Windows.Forms.ContextMenuStrip(this.components);
			this.cmiCopy = new global::System.Windows.Forms.ToolStripMenuItem();
			this.cmiClearAll = new global::System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new global::System.Windows.Forms.ToolStripSeparator();
			this.cmiNextError = new global::System.Windows.Forms.ToolStripMenuItem();
			this.cmiPreviousError = new global::System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1.SuspendLayout();
			this.cmErrors.SuspendLayout();
			this.SuspendLayout();

			//
			//  statusStrip1
			//
			this.statusStrip1.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.statusStrip1.Enabled = false;
			this.statusStrip1.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] {
                                                                               this.sslErrors,
                                                                               this.toolStripStatusLabel1,
                                                                               this.sslWarning});
			this.statusStrip1.Location = new global::System.Drawing.Point(0, 0);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new global::System.Drawing.Size(150, 24);
			this.statusStrip1.TabIndex = 10;
			this.statusStrip1.Text = "statusStrip1";

			//
			//  sslErrors
			//
			this.sslErrors.BackColor = global::System.Drawing.SystemColors.Info;
			this.sslErrors.BorderSides = ToolStripStatusLabelBorderSides.All;
			this.sslErrors.Name = "sslErrors";
			this.sslErrors.Size = new global::System.Drawing.Size(50, 19);
			this.sslErrors.Text = "0 Errors";
			this.sslErrors.Click += new global::System.EventHandler(this.sslErrors_Click);

			//
			//  toolStripStatusLabel1
			//
			this.toolStripStatusLabel1.BorderSides = ToolStripStatusLabelBorderSides.Right;
			this.toolStripStatusLabel1.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripStatusLabel1.ForeColor = global::System.Drawing.SystemColors.Control;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new global::System.Drawing.Size(4, 19);

			//
			//  sslWarning
			//
			this.sslWarning.BackColor = global::System.Drawing.SystemColors.Info;
			this.sslWarning.BorderSides = ToolStripStatusLabelBorderSides.All;
			this.sslWarning.Name = "sslWarning";
			this.sslWarning.Size = new global::System.Drawing.Size(70, 19);
			this.sslWarning.Text = "0 Warnings";
			this.sslWarning.Click += new global::System.EventHandler(this.sslWarning_Click);

			//
			//  lvErrorList
			//
			this.lvErrorList.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] 
            {
                                      this.chCode,
                                      this.chDescription,
                                      this.chFile,
                                      this.chLine});
			this.lvErrorList.ContextMenuStrip = this.cmErrors;
			this.lvErrorList.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.lvErrorList.FullRowSelect = true;
			this.lvErrorList.GridLines = true;
			this.lvErrorList.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvErrorList.Location = new global::System.Drawing.Point(0, 24);
			this.lvErrorList.Name = "lvErrorList";
			this.lvErrorList.Size = new global::System.Drawing.Size(150, 126);
			this.lvErrorList.TabIndex = 11;
			this.lvErrorList.UseCompatibleStateImageBehavior = false;
			this.lvErrorList.View = global::System.Windows.Forms.View.Details;
			this.lvErrorList.DoubleClick += new global::System.EventHandler(this.lvErrorList_DoubleClick);

			//
			//  chCode
			//
			this.chCode.Text = "Code";
			this.chCode.Width = 80;

			//
			//  chDescription
			//
			this.chDescription.Text = "Description";
			this.chDescription.Width = 620;

			//
			//  chFile
			//
			this.chFile.Text = "File";
			this.chFile.Width = 600;

			//
			//  chLine
			//
			this.chLine.Text = "Line";
			this.chLine.Width = 100;

			//
			//  cmErrors
			//
			this.cmErrors.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] {
                                                                   this.cmiCopy,
                                                                   this.cmiClearAll,
                                                                   this.toolStripMenuItem1,
                                                                   this.cmiNextError,
                                                                   this.cmiPreviousError});
			this.cmErrors.Name = "cmFindResults";
			this.cmErrors.Size = new global::System.Drawing.Size(148, 98);
			this.cmErrors.Opening += new global::System.ComponentModel.CancelEventHandler(this.cmErrors_Opening);

			//
			//  cmiCopy
			//
			this.cmiCopy.Name = "cmiCopy";
			this.cmiCopy.ShortcutKeys = global::System.Windows.Forms.Keys.C | global::System.Windows.Forms.Keys.Control;
			this.cmiCopy.Size = new global::System.Drawing.Size(147, 22);
			this.cmiCopy.Text = "Copy";
			this.cmiCopy.Click += new global::System.EventHandler(this.cmiCopy_Click);

			//
			//  cmiClearAll
			//
			this.cmiClearAll.Name = "cmiClearAll";
			this.cmiClearAll.Size = new global::System.Drawing.Size(147, 22);
			this.cmiClearAll.Text = "Clear All";
			this.cmiClearAll.Click += new global::System.EventHandler(this.cmiClearAll_Click);

			//
			//  toolStripMenuItem1
			//
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new global::System.Drawing.Size(144, 6);

			//
			//  cmiNextError
			//
			this.cmiNextError.Name = "cmiNextError";
			this.cmiNextError.Size = new global::System.Drawing.Size(147, 22);
			this.cmiNextError.Text = "Next Error";
			this.cmiNextError.Click += new global::System.EventHandler(this.cmiNextError_Click);

			//
			//  cmiPreviousError
			//
			this.cmiPreviousError.Name = "cmiPreviousError";
			this.cmiPreviousError.Size = new global::System.Drawing.Size(147, 22);
			this.cmiPreviousError.Text = "Previous Error";
			this.cmiPreviousError.Click += new global::System.EventHandler(this.cmiPreviousError_Click);

			//
			//  Errors
			//
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lvErrorList);
			this.Controls.Add(this.statusStrip1);
			this.Name = "Errors";
			this.Load += new global::System.EventHandler(this.Errors_Load);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.cmErrors.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
