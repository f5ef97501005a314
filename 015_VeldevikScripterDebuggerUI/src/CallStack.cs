/*
 * A WinForms user control that shows a debugger's call stack as a single-column list view. Each
 * item holds its StackFrame in Tag. SetFrames fills the list, and GetCallStackString builds each
 * item's text from the frame name, parameters from the debugger's scope resolution service, and
 * the line number, as allowed by the showCallStack flags that the three check menu items toggle.
 * Frames that pass CanSwitchToFrame are drawn in normal text and can be opened by double-click or
 * the context menu; the others are grayed. The Debugger setter subscribes to the resumed and
 * stopped events, and both clear the list on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Drawing.Design;
using System.ComponentModel;
using Veldevik.Common;
using Veldevik.Scripter;
using Veldevik.Scripter.Debugger;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Represents a call stack control.
    /// </summary>
    [ToolboxBitmap(typeof(CallStack), "Images.CallStack.Icon.bmp")]
    public class CallStack : UserControl
    {
        /// <summary>
        /// Each bit turns on one part of an item's text on its own, so values are combined with |
        /// and tested with &amp;.
        /// </summary>
        [Flags]
        enum CallStackVisibility
        {
            ParameterTypes = 0x1,
            ParameterNames = 0x2,
            LineNumbers = 0x4
        }

        private IScriptDebuggerBase debugger;
        /// <summary>
        /// All three parts start enabled, matching the designer's checked menu items. The click
        /// handlers set or clear each bit from the item's Checked state, so the two must stay in
        /// step.
        /// </summary>
        private CallStackVisibility showCallStack =
            CallStackVisibility.ParameterTypes | CallStackVisibility.ParameterNames | CallStackVisibility.LineNumbers;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ColumnHeader chName;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem miShowParameterTypes;
        private ToolStripMenuItem miShowParameterNames;
        private ToolStripMenuItem miShowLineNumbers;
        private ToolStripMenuItem cmiCopy;
        private ToolStripSeparator clearToolStripMenuItem;
        private ToolStripMenuItem cmiSwitchToFrame;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem cmiGoToSourceCode;
        /// <summary>
        /// Specifies a call stack list view control.
        /// </summary>
        public System.Windows.Forms.ListView lvCallStack;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallStack"/> class.
        /// </summary>
        public CallStack()
        {
            InitializeComponent();
            // Must follow InitializeComponent so lvCallStack exists. UpdateCallStack relies on
            // image index 0 for the top frame and 1 for a switched-to frame.
            ScalingHelper.InitializeScaledImageList(this.lvCallStack, "CallStackImageList");
        }

        /// <summary>
        /// Occurs when a call stack frame is selected for navigation.
        /// </summary>
        public event EventHandler<CallStackClickEventArgs> CallStackClick;

        /// <summary>
        /// Occurs after call stack frames are changed.
        /// </summary>
        public event EventHandler FramesChanged;

        /// <summary>
        /// Gets or sets the debugger for which to show the call stack.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get { return debugger; }
            set
            {
                // Assigning the same debugger again does nothing, so the handlers are never
                // attached twice.
                if (debugger != value)
                {
                    if (debugger != null)
                    {
                        // Detach from the old debugger first so its events no longer clear this
                        // list.
                        debugger.ExecutionResumed -= debugger_ExecutionResumed;
                        debugger.DebuggingStopped -= debugger_DebuggingStopped;
                    }

                    IScriptDebuggerBase oldValue = debugger;
                    debugger = value;

                    if (debugger != null)
                    {
                        debugger.ExecutionResumed += debugger_ExecutionResumed;
                        debugger.DebuggingStopped += debugger_DebuggingStopped;
                    }

                    // Either argument may be null, for example when a debugger is first assigned
                    // or later removed.
                    OnDebuggerChanged(oldValue, debugger);
                }
            }
        }

        /// <summary>
        /// Gets the selected call stack item.
        /// </summary>
        [Browsable(false)]
        public StackFrame SelectedFrame
        {
            get
            {
                // With several items selected, only the first selected item counts.
                if (lvCallStack.SelectedItems.Count > 0)
                    return lvCallStack.SelectedItems[0].Tag as StackFrame;
                return null;
            }
        }

        /// <summary>
        /// Switches to the top user frame in the call stack.
        /// </summary>
        public virtual void TrySwitchToTopUserStackFrame()
        {
            if (Debugger == null)
                return;

            // Scroll down the stack until a call to the user's source code is found, then switch to this call
            foreach (ListViewItem item in lvCallStack.Items)
            {
                StackFrame frame = (StackFrame)item.Tag;
                if (CanSwitchToFrame(frame))
                {
                    Debugger.SwitchToStackFrame(frame);
                    break;
                }
            }
        }

        /// <summary>
        /// Set frames to callstack.
        /// </summary>
        /// <param name="frames">Array of StackFrame's.</param>
        public virtual void SetFrames(StackFrame[] frames)
        {
            this.lvCallStack.BeginUpdate();
            try
            {
                lvCallStack.Items.Clear();
                bool first = true;
                foreach (StackFrame frame in frames)
                {
                    ListViewItem item = new ListViewItem(new string[] { GetCallStackString(frame) });
                    // Frames that cannot be switched to are grayed; the menu and double-click
                    // still check CanSwitchToFrame before acting.
                    item.ForeColor = CanSwitchToFrame(frame) ? SystemColors.ControlText : SystemColors.GrayText;
                    // Only the first item gets image 0; -1 shows no image.
                    item.ImageIndex = first ? 0 : -1;
                    item.Tag = frame;
                    this.lvCallStack.Items.Add(item);
                    first = false;
                }
            }
            finally
            {
                this.lvCallStack.EndUpdate();
                // Raised in the finally block after EndUpdate, so listeners are told even if
                // building an item throws.
                if (this.FramesChanged != null)
                    this.FramesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sync localized strings with controls
        /// </summary>
        public void Localize()
        {
            this.LoadFromResource();
        }

        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
        }

        protected void OnShowCallStackChanged()
        {
            UpdateCallStack();
        }

        /// <summary>
        /// Setter only. A real change re-renders every item's text through UpdateCallStack; setting
        /// the same flags does nothing.
        /// </summary>
        private CallStackVisibility ShowCallStack
        {
            set
            {
                if (showCallStack != value)
                {
                    showCallStack = value;
                    OnShowCallStackChanged();
                }
            }
        }

        private string GetCallStackString(StackFrame frame)
        {
            string result = string.Empty;
            string name = frame.Name;
            // A name with a parameter list is cut before the opening bracket and trimmed. For
            // example, "Run (int a)" has the bracket at 4, so Substring(0, 4) trimmed gives
            // "Run".
            int openBracket = frame.Name.IndexOf('(');
            int closeBracket = frame.Name.IndexOf(')');
            // If there is no '(' or the first ')' comes before it, the whole name is kept.
            if (openBracket >= 0 && openBracket < closeBracket)
                name = frame.Name.Substring(0, openBracket).Trim();

            string lineNum = frame.Line.HasValue ? frame.Line.ToString() : string.Empty;
            result = name;
            if (frame.File != null)
            {
                // Parameters and the line number are added only when the frame has both a file and
                // a line. Otherwise the text is just the bare name.
                if (frame.Line.HasValue)
                {
                    IList<string> names = new List<string>();
                    // With no debugger or no service, names stays empty and no parentheses are
                    // added.
                    IScopeResolutionService service = debugger?.ScopeResolutionService;
                    if (service != null)
                    {
                        // The service fills names for the file position built from the line. The
                        // last two arguments pass whether the ParameterNames and ParameterTypes
                        // bits are set.
                        service.GetMethodName(
                            frame.File,
                            new Point(0, frame.Line.Value - 1),
                            names,
                            (showCallStack & CallStackVisibility.ParameterNames) == CallStackVisibility.ParameterNames,
                            (showCallStack & CallStackVisibility.ParameterTypes) == CallStackVisibility.ParameterTypes);
                    }
                    string methodParameters = string.Empty;
                    foreach (string parameter in names)
                        methodParameters += (methodParameters != string.Empty ? string.Format(", {0}", parameter) : parameter);

                    if (methodParameters != string.Empty)
                        result += string.Format("({0})", methodParameters);
                    
                    if ((showCallStack & CallStackVisibility.LineNumbers) == CallStackVisibility.LineNumbers && lineNum != string.Empty)
                        result += string.Format(" Line {0}", lineNum);
                }
            }
            return result;
        }

        private bool CanSwitchToFrame(StackFrame frame)
        {
            // A frame is switchable only when it is user code, managed, and has a line and a file
            // that exists on disk at the time of the check.
            if (frame.IsMyCode && frame.IsManaged && (frame.Line.HasValue && frame.File != null))
                return File.Exists(frame.File);
            return false;
        }

        private void ClearCallStackList()
        {
            // BeginInvoke needs a window handle, so without one the clear is skipped. When a
            // handle exists, the clear is posted to the UI thread without waiting.
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(new Action(() =>
                {
                    lvCallStack.Items.Clear();
                }));
            }
        }

        private void debugger_ExecutionResumed(object sender, ExecutionResumedEventArgs e)
        {
            ClearCallStackList();
        }

        private void debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            if (this.IsHandleCreated)
            {
                // Invoke blocks the debugger's thread until the UI thread runs this lambda, which
                // in turn only posts the clear through BeginInvoke.
                this.Invoke(new Action(() =>
                {
                    ClearCallStackList();
                }));
            }
        }

        private void UpdateCallStack()
        {
            UpdateCallStack(false);
        }

        /// <summary>
        /// When onlyImages is true, item texts stay as they are and only the frame markers are
        /// refreshed.
        /// </summary>
        private void UpdateCallStack(bool onlyImages)
        {
            lvCallStack.BeginUpdate();
            try
            {
                bool first = true;
                foreach (ListViewItem item in lvCallStack.Items)
                {
                    StackFrame frame = (StackFrame)item.Tag;
                    // Items without a frame are skipped and do not count as the first item.
                    if (frame != null)
                    {
                        if (!onlyImages)
                            item.Text = GetCallStackString(frame);
                        item.ImageIndex = first ? 0 : -1;

                        // Apart from the top frame, which always keeps image 0, the selected item
                        // gets image 1 and every other item gets none.
                        if (lvCallStack.SelectedItems.Count > 0 && !first)
                        {
                            if (item.Equals(lvCallStack.SelectedItems[0]))
                                item.ImageIndex = 1;
                            else
                                item.ImageIndex = -1;
                        }

                        first = false;
                    }
                }
            }
            finally
            {
                lvCallStack.EndUpdate();
            }
        }

        private void lvCallStack_DoubleClick(object sender, EventArgs e)
        {
            SwitchToFrame();
        }

        /// <summary>
        /// Raises only CallStackClick for a switchable selected frame. Unlike SwitchToFrame, it
        /// leaves the debugger's current frame and the markers unchanged.
        /// </summary>
        private void NavigateToCallstack()
        {
            var frame = SelectedFrame;
            if (frame != null && CanSwitchToFrame(frame))
            {
                if (this.CallStackClick != null)
                {
                    this.CallStackClick(this, new CallStackClickEventArgs() { StackFrame = frame });
                }
            }
        }

        /// <summary>
        /// Order matters: listeners are told first, then markers are redrawn for the selection,
        /// then the debugger switches frames if one is attached.
        /// </summary>
        private void SwitchToFrame()
        {
            var frame = SelectedFrame;
            if (frame != null && CanSwitchToFrame(frame))
            {
                if (this.CallStackClick != null)
                {
                    this.CallStackClick(this, new CallStackClickEventArgs() { StackFrame = frame });
                }

                UpdateCallStack(true);

                if (this.debugger != null)
                {
                    this.Debugger.SwitchToStackFrame(frame);
                }
            }
        }


        private void miShowParameterTypes_Click(object sender, EventArgs e)
        {
            // The bit follows the item's Checked state, set when checked and cleared with & ~
            // otherwise. ShowCallStack re-renders only if the flags change.
            ShowCallStack = miShowParameterTypes.Checked ?
              (showCallStack | CallStackVisibility.ParameterTypes) : (showCallStack & ~CallStackVisibility.ParameterTypes);
        }

        private void miShowParameterNames_Click(object sender, EventArgs e)
        {
            ShowCallStack = miShowParameterNames.Checked ?
              (showCallStack | CallStackVisibility.ParameterNames) : (showCallStack & ~CallStackVisibility.ParameterNames);
        }

        private void miShowLineNumbers_Click(object sender, EventArgs e)
        {
            ShowCallStack = miShowLineNumbers.Checked ?
              (showCallStack | CallStackVisibility.LineNumbers) : (showCallStack & ~CallStackVisibility.LineNumbers);
        }

        private void lvCallStack_Resize(object sender, EventArgs e)
        {
            // Keeps the only column as wide as the list, replacing the designer's 1200-pixel width
            // once a resize occurs.
            if (lvCallStack.Columns.Count > 0)
                lvCallStack.Columns[0].Width = lvCallStack.Width;
        }

        private void cmiCopy_Click(object sender, EventArgs e)
        {
            // Copies each selected frame's raw Name, not the displayed text, one per line. With no
            // selection the clipboard is left untouched.
            StringBuilder sb = new StringBuilder();
            if (this.lvCallStack.SelectedItems.Count > 0)
            {
                for (int i = 0; i < this.lvCallStack.SelectedItems.Count; i++)
                {
                    StackFrame frame = this.lvCallStack.SelectedItems[i].Tag as StackFrame;
                    if (frame != null)
                    {
                        // The line break goes only between entries, so there is no trailing
                        // newline.
                        if (sb.Length > 0)
                            sb.AppendLine();
                        sb.Append(frame.Name);
                    }
                }
                Clipboard.SetText(sb.ToString());
            }
        }

        private void cmiSwitchToFrame_Click(object sender, EventArgs e)
        {
            SwitchToFrame();
        }

        private void cmiGoToSourceCode_Click(object sender, EventArgs e)
        {
            NavigateToCallstack();
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Copy works with any selection. Switching and navigating need exactly one selected
            // item, since both act only on the first selected frame.
            var enabled = SelectedFrame != null;
            cmiCopy.Enabled = enabled;
            cmiSwitchToFrame.Enabled = enabled && this.lvCallStack.SelectedItems.Count == 1;
            cmiGoToSourceCode.Enabled = enabled && this.lvCallStack.SelectedItems.Count == 1;
        }

        private void CallStack_Load(object sender, EventArgs e)
        {
            // The resource captions replace the designer's default texts on Load; Localize applies
            // them again later.
            this.LoadFromResource();
        }

        private void LoadFromResource()
        {
            this.chName.Text = StringConsts.ColumnHeaderName;
            this.cmiCopy.Text = StringConsts.CopyCaption;
            this.cmiSwitchToFrame.Text = StringConsts.SwitchToFrameCaption;
            this.cmiGoToSourceCode.Text = StringConsts.GoToSourceCodeCaption;
            this.miShowParameterTypes.Text = StringConsts.ShowParameterTypesCaption;
            this.miShowParameterNames.Text = StringConsts.ShowParameterNamesCaption;
            this.miShowLineNumbers.Text = StringConsts.ShowLineNumbersCaption;
        }


        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the context menu strip, so it is disposed here along with the
            // container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the source code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lvCallStack = new System.Windows.Forms.ListView();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmiCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.cmiSwitchToFrame = new System.Windows.Forms.ToolStripMenuItem();
            this.cmiGoToSourceCode = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miShowParameterTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.miShowParameterNames = new System.Windows.Forms.ToolStripMenuItem();
            this.miShowLineNumbers = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvCallStack
            // 
            this.lvCallStack.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName});
            this.lvCallStack.ContextMenuStrip = this.contextMenuStrip1;
            this.lvCallStack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvCallStack.FullRowSelect = true;
            this.lvCallStack.GridLines = true;
            this.lvCallStack.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvCallStack.Location = new System.Drawing.Point(0, 0);
            this.lvCallStack.Name = "lvCallStack";
            this.lvCallStack.Size = new System.Drawing.Size(486, 188);
            this.lvCallStack.TabIndex = 7;
            this.lvCallStack.UseCompatibleStateImageBehavior = false;
            this.lvCallStack.View = System.Windows.Forms.View.Details;
            this.lvCallStack.DoubleClick += new System.EventHandler(this.lvCallStack_DoubleClick);
            this.lvCallStack.Resize += new System.EventHandler(this.lvCallStack_Resize);
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 1200;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmiCopy,
            this.clearToolStripMenuItem,
            this.cmiSwitchToFrame,
            this.cmiGoToSourceCode,
            this.toolStripMenuItem1,
            this.miShowParameterTypes,
            this.miShowParameterNames,
            this.miShowLineNumbers});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(201, 148);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // cmiCopy
            // 
            this.cmiCopy.Name = "cmiCopy";
            this.cmiCopy.Size = new System.Drawing.Size(200, 22);
            this.cmiCopy.Text = "Copy";
            this.cmiCopy.Click += new System.EventHandler(this.cmiCopy_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(197, 6);
            // 
            // cmiSwitchToFrame
            // 
            this.cmiSwitchToFrame.Name = "cmiSwitchToFrame";
            this.cmiSwitchToFrame.Size = new System.Drawing.Size(200, 22);
            this.cmiSwitchToFrame.Text = "Switch To Frame";
            this.cmiSwitchToFrame.Click += new System.EventHandler(this.cmiSwitchToFrame_Click);
            // 
            // cmiGoToSourceCode
            // 
            this.cmiGoToSourceCode.Name = "cmiGoToSourceCode";
            this.cmiGoToSourceCode.Size = new System.Drawing.Size(200, 22);
            this.cmiGoToSourceCode.Text = "Go To Source Code";
            this.cmiGoToSourceCode.Click += new System.EventHandler(this.cmiGoToSourceCode_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(197, 6);
            // 
            // miShowParameterTypes
            // 
            this.miShowParameterTypes.Checked = true;
            this.miShowParameterTypes.CheckOnClick = true;
            this.miShowParameterTypes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.miShowParameterTypes.Name = "miShowParameterTypes";
            this.miShowParameterTypes.Size = new System.Drawing.Size(200, 22);
            this.miShowParameterTypes.Text = "Show Parameter Types";
            this.miShowParameterTypes.Click += new System.EventHandler(this.miShowParameterTypes_Click);
            // 
            // miShowParameterNames
            // 
            this.miShowParameterNames.Checked = true;
            this.miShowParameterNames.CheckOnClick = true;
            this.miShowParameterNames.CheckState = System.Windows.Forms.CheckState.Checked;
            this.miShowParameterNames.Name = "miShowParameterNames";
            this.miShowParameterNames.Size = new System.Drawing.Size(200, 22);
            this.miShowParameterNames.Text = "Show Parameter Names";
            this.miShowParameterNames.Click += new System.EventHandler(this.miShowParameterNames_Click);
            // 
            // miShowLineNumbers
            // 
            this.miShowLineNumbers.Checked = true;
            this.miShowLineNumbers.CheckOnClick = true;
            this.miShowLineNumbers.CheckState = System.Windows.Forms.CheckState.Checked;
            this.miShowLineNumbers.Name = "miShowLineNumbers";
            this.miShowLineNumbers.Size = new System.Drawing.Size(200, 22);
            this.miShowLineNumbers.Text = "Show Line Numbers";
            this.miShowLineNumbers.Click += new System.EventHandler(this.miShowLineNumbers_Click);
            // 
            // CallStack
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvCallStack);
            this.Name = "CallStack";
            this.Size = new System.Drawing.Size(486, 188);
            this.Load += new System.EventHandler(this.CallStack_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
