/*
 * Shows a list of debugger threads, one row per thread with a name or file column, the thread id
 * and a method scope. SetThreads rebuilds the rows from an array. Assigning Debugger subscribes to
 * its resume and stop events, and both clear the list. Double-clicking a thread that can be
 * activated raises ThreadClick and then asks the debugger to activate that thread. The context
 * menu's Copy puts the selected threads on the clipboard. Captions come from StringConsts on Load
 * or when Localize is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Represents a control displaying a list of threads.
    /// </summary>
    [ToolboxBitmap(typeof(Threads), "Images.Threads.Icon.bmp")]
    public class Threads : UserControl
    {
        /// <summary>
        /// Created on first use by GetBoldFont and disposed in Dispose.
        /// </summary>
        private Font boldFont;
        private IScriptDebuggerBase debugger;
        private IContainer components;
        private ColumnHeader chName;
        private ColumnHeader chID;
        private ColumnHeader chScope;
        private System.Windows.Forms.ContextMenuStrip cmThreads;
        private System.Windows.Forms.ToolStripMenuItem cmiCopy;
        public ListView lvThreads;

        /// <summary>
        /// Initializes a new instance of the Threads class.
        /// </summary>
        public Threads()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a debugger object.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Unsubscribes from the old debugger before subscribing to the new one, so only
                // the current debugger can clear the list. Assigning null detaches the handlers.
                if (debugger != value)
                {
                    if (debugger != null)
                    {
                        debugger.ExecutionResumed -= Debugger_ExecutionResumed;
                        debugger.DebuggingStopped -= Debugger_DebuggingStopped;
                    }

                    debugger = value;

                    if (debugger != null)
                    {
                        debugger.ExecutionResumed += Debugger_ExecutionResumed;
                        debugger.DebuggingStopped += Debugger_DebuggingStopped;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the selected thread.
        /// </summary>
        [Browsable(false)]
        public ThreadInfo SelectedThread
        {
            get
            {
                // Only the first selected row counts. It returns null when nothing is selected or
                // when the Tag is not a ThreadInfo.
                if (lvThreads.SelectedItems.Count > 0)
                {
                    return lvThreads.SelectedItems[0].Tag as ThreadInfo;
                }

                return null;
            }
        }

        /// <summary>
        /// Occurs when mouse is clicked on a thread.
        /// </summary>
        public event EventHandler<ThreadClickEventArgs> ThreadClick;

        /// <summary>
        /// Sets the collection of threads.
        /// </summary>
        public virtual void SetThreads(ThreadInfo[] threads)
        {
            lvThreads.BeginUpdate();
            // The finally block makes sure EndUpdate runs even if building a row throws, so the
            // list does not stay in update mode.
            try
            {
                ClearThreadsList();
                var scopeResolver = debugger?.ScopeResolutionService;

                foreach (var thread in threads)
                {
                    // The first column shows the title when there is no file. Otherwise it shows
                    // the resolver's relative path, or the raw file path when no resolver is
                    // available. The list sorts ascending by this text, so rows may not appear in
                    // array order.
                    ListViewItem item = new ListViewItem(
                        new string[] {
                                thread.File == null ? thread.Title :
                                scopeResolver != null ?
                                scopeResolver.GetRelativeFilePath(thread.File) : thread.File,
                                thread.ThreadId.ToString(),
                                GetMethodName(thread) });
                    // The active thread is shown in bold, and threads that cannot be activated are
                    // shown in grey.
                    item.Font = thread.IsActive ? GetBoldFont() : Font;
                    item.ImageIndex = -1;
                    item.Tag = thread;
                    item.ForeColor = CanActivateThread(thread) ? SystemColors.ControlText : SystemColors.GrayText;
                    lvThreads.Items.Add(item);
                }
            }
            finally
            {
                lvThreads.EndUpdate();
            }
        }

        /// <summary>
        /// Localizes the control.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        private void ClearThreadsList()
        {
            lvThreads.Items.Clear();
        }

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            // Invoke needs a window handle, so nothing is cleared before the handle exists. The
            // clearing itself runs on the control's thread.
            if (IsHandleCreated)
            {
                Invoke(new Action(() => { ClearThreadsList(); }));
            }
        }

        private void Debugger_ExecutionResumed(object sender, ExecutionResumedEventArgs e)
        {
            ClearThreadsList();
        }

        /// <summary>
        /// Returns an empty string unless the thread has both a file and a line and a scope
        /// resolver is available. Parameters filled in by the resolver are joined with ", " and
        /// added in parentheses; for example, "Run" with a and b gives "Run(a, b)". With no
        /// parameters, no parentheses are added.
        /// </summary>
        private string GetMethodName(ThreadInfo thread)
        {
            string result = string.Empty;
            if (thread.File != null)
            {
                if (thread.Line != null)
                {
                    IList<string> parameters = new List<string>();
                    var scopeResolver = debugger?.ScopeResolutionService;
                    result = scopeResolver != null ? scopeResolver.GetMethodName(thread.File, new Point(0,
                        thread.Line.Value), parameters, true, true) : string.Empty;
                    string methodParameters = string.Empty;
                    foreach (string p in parameters)
                    {
                        methodParameters += methodParameters != string.Empty ?
                            string.Format(", {0}", p) : p;
                    }

                    if (methodParameters != string.Empty)
                    {
                        result += string.Format("({0})", methodParameters);
                    }
                }
            }

            return result;
        }

        private Font GetBoldFont()
        {
            // Built from the control's Font at first use and reused for every active-thread row.
            return boldFont != null ? boldFont : (boldFont = new Font(Font, FontStyle.Bold));
        }

        private bool CanActivateThread(ThreadInfo thread)
        {
            // Threads with no managed frames cannot be activated: they are drawn grey, and
            // double-clicking them does nothing.
            return !thread.HasNoManagedFrames;
        }

        private void lvThreads_DoubleClick(object sender, EventArgs e)
        {
            var thread = SelectedThread;
            if (thread != null)
            {
                if (CanActivateThread(thread))
                {
                    // Listeners are told about the click before the debugger is asked to switch
                    // threads.
                    ThreadClick?.Invoke(this, new ThreadClickEventArgs
                    {
                        Thread = thread
                    });

                    if (Debugger != null)
                        Debugger.ActivateThread(thread.ThreadId);
                }
            }
        }

        private void cmiCopy_Click(object sender, EventArgs e)
        {
            // Each selected thread becomes one line formatted with StringConsts.ThreadCode, using
            // the title rather than the file path. Lines are joined with no trailing newline, and
            // the clipboard is left unchanged when nothing is selected.
            StringBuilder resultSB = new StringBuilder();
            if (lvThreads.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lvThreads.SelectedItems.Count; i++)
                {
                    var thread = (ThreadInfo)lvThreads.SelectedItems[i].Tag;
                    if (thread != null)
                    {
                        string row = string.Format(StringConsts.ThreadCode, thread.Title,
                            thread.ThreadId, GetMethodName(thread));

                        // Append line:
                        if (resultSB.Length > 0)
                            resultSB.AppendLine();
                        resultSB.Append(row);
                    }
                }

                System.Windows.Forms.Clipboard.SetText(resultSB.ToString());
            }
        }

        private void cmThreads_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Copy is enabled only while a thread is selected.
            bool enabled = SelectedThread != null;
            cmiCopy.Enabled = enabled;
        }

        private void Threads_Load(object sender, EventArgs e)
        {
            // Replaces the fixed captions set in InitializeComponent with the text from
            // StringConsts.
            LoadFromResource();
        }

        private void LoadFromResource()
        {
            chName.Text = StringConsts.ColumnHeaderName;
            chID.Text = StringConsts.ColumnHeaderID;
            chScope.Text = StringConsts.ColumnHeaderScope;
            cmiCopy.Text = StringConsts.CopyCaption;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Assigning null here unsubscribes the event handlers, so the debugger's events no
                // longer reach a disposed control.
                Debugger = null;

                if (boldFont != null)
                {
                    boldFont.Dispose();
                    boldFont = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the list as a sorted, full-row-select details view with three fixed-width
        /// columns. It also wires the double-click handler and attaches the context menu, whose
        /// Copy item has Ctrl+C as its shortcut.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lvThreads = new System.Windows.Forms.ListView();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chID = new System.Windows.Forms.ColumnHeader();
            this.chScope = new System.Windows.Forms.ColumnHeader();
            this.cmThreads = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmiCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.cmThreads.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvThreads
            // 
            this.lvThreads.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName,
            this.chID,
            this.chScope});
            this.lvThreads.ContextMenuStrip = this.cmThreads;
            this.lvThreads.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvThreads.FullRowSelect = true;
            this.lvThreads.GridLines = true;
            this.lvThreads.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvThreads.Location = new System.Drawing.Point(0, 0);
            this.lvThreads.Name = "lvThreads";
            this.lvThreads.Size = new System.Drawing.Size(486, 188);
            this.lvThreads.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvThreads.TabIndex = 7;
            this.lvThreads.UseCompatibleStateImageBehavior = false;
            this.lvThreads.View = System.Windows.Forms.View.Details;
            this.lvThreads.DoubleClick += new System.EventHandler(this.lvThreads_DoubleClick);
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 800;
            // 
            // chID
            // 
            this.chID.Text = "Id";
            this.chID.Width = 300;
            // 
            // chScope
            // 
            this.chScope.Text = "Scope";
            this.chScope.Width = 1200;
            // 
            // cmThreads
            // 
            this.cmThreads.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmiCopy});
            this.cmThreads.Name = "cmFindResults";
            this.cmThreads.Size = new System.Drawing.Size(145, 26);
            this.cmThreads.Opening += new System.ComponentModel.CancelEventHandler(this.cmThreads_Opening);
            // 
            // cmiCopy
            // 
            this.cmiCopy.Name = "cmiCopy";
            this.cmiCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.cmiCopy.Size = new System.Drawing.Size(144, 22);
            this.cmiCopy.Text = "Copy";
            this.cmiCopy.Click += new System.EventHandler(this.cmiCopy_Click);
            // 
            // Threads
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvThreads);
            this.Name = "Threads";
            this.Size = new System.Drawing.Size(486, 188);
            this.Load += new System.EventHandler(this.Threads_Load);
            this.cmThreads.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
