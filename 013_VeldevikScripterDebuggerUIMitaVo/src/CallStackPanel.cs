using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Veldevik.Common;
using MitaVo;
using PanelClass = MitaVo.Panel;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents a panel for the script debugger's call stack.
    /// </summary>
    public class CallStackPanel : PanelClass, IDebuggerCallStackPanel
    {
        private IScriptDebuggerBase debugger;
        private readonly VirtualTreeControl view = new VirtualTreeControl
        {
            HasBorder = false,
        };

        private readonly MenuItem miShowParameterTypes = new();
        private readonly MenuItem miShowParameterNames = new();
        private readonly MenuItem miShowLineNumbers = new();
        private readonly MenuItem miSwitchToFrame = new();
        private readonly MenuItem miGoToSourceCode = new();
        private readonly MenuItem miCopy = new();
        private readonly ContextMenuStrip contextMenu = new();
        private CallStackOptions options =
            CallStackOptions.ParameterTypes | CallStackOptions.ParameterNames | CallStackOptions.LineNumbers;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CallStackPanel"/> class.
        /// </summary>
        public CallStackPanel()
        {
            Layout = LayoutStyle.Vertical;

            view.VerticalAlignment = VerticalAlignment.Fill;
            view.Parent = this;

            // The captions are loaded here and again by Localize, so both paths set the same six
            // texts.
            LoadFromResource();

            // These check states match the initial value of the options field, where all three
            // flags are set.
            miShowParameterTypes.Checked = true;
            miShowParameterNames.Checked = true;
            miShowLineNumbers.Checked = true;

            view.ContextMenuStrip = contextMenu;
            view.ListBox.MouseDoubleClick += OnCallStackViewDoubleClick;

            contextMenu.Opening += OnContextMenuOpening;

            view.ContextMenuStrip.Add(miCopy);
            view.ContextMenuStrip.Add("-");
            view.ContextMenuStrip.Add(miSwitchToFrame);
            view.ContextMenuStrip.Add(miGoToSourceCode);
            view.ContextMenuStrip.Add("-");
            view.ContextMenuStrip.Add(miShowParameterTypes);
            view.ContextMenuStrip.Add(miShowParameterNames);
            view.ContextMenuStrip.Add(miShowLineNumbers);

            miCopy.Click += OnCopyClick;
            miGoToSourceCode.Click += OnGoToSourceCodeClick;
            miSwitchToFrame.Click += OnSwitchToFrameClick;
            miShowParameterTypes.Click += OnShowParameterTypesClick;
            miShowParameterNames.Click += OnShowParameterNamesClick;
            miShowLineNumbers.Click += OnShowLineNumbersClick;
        }

        /// <summary>
        /// Specifies options to use when generating the call stack.
        /// </summary>
        [Flags]
        public enum CallStackOptions
        {
            /// <summary>
            /// Parameter types.
            /// </summary>
            ParameterTypes = 1,

            /// <summary>
            /// Parameter names.
            /// </summary>
            ParameterNames = 2,

            /// <summary>
            /// Line numbers.
            /// </summary>
            LineNumbers = 4,
        }

        /// <summary>
        /// Occurs when a call stack item is clicked.
        /// </summary>
        public event EventHandler<CallStackClickEventArgs>? CallStackClick;

        /// <summary>
        /// Occurs when the call stack frames list changes.
        /// </summary>
        public event EventHandler? FramesChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the line number is visible.
        /// </summary>
        /// <value>
        /// A bool value indicating whether the line number is visible.
        /// </value>
        public virtual bool IsLineNumberVisible
        {
            get => Options.HasFlag(CallStackOptions.LineNumbers);
            // The setter goes through Options rather than the field, so a change triggers
            // OnOptionsChanged and the text is rebuilt.
            set => Options = value ? options | CallStackOptions.LineNumbers : options & ~CallStackOptions.LineNumbers;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter types are visible.
        /// </summary>
        /// <value>
        /// A bool value indicating whether the parameter types are visible.
        /// </value>
        public virtual bool IsParameterTypeVisible
        {
            get => Options.HasFlag(CallStackOptions.ParameterTypes);
            set => Options = value ? options | CallStackOptions.ParameterTypes : options & ~CallStackOptions.ParameterTypes;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter names are visible.
        /// </summary>
        /// <value>
        /// A bool value indicating whether the parameter names are visible.
        /// </value>
        public virtual bool IsParameterNameVisible
        {
            get => Options.HasFlag(CallStackOptions.ParameterNames);
            set => Options = value ? options | CallStackOptions.ParameterNames : options & ~CallStackOptions.ParameterNames;
        }

        /// <summary>
        /// Gets the results tree view control.
        /// </summary>
        /// <value>
        /// A reference to the tree view control.
        /// </value>
        public VirtualTreeControl ResultsTreeView => view;

        #region IDebuggerCallStackPanel Implementation

        /// <summary>
        /// Gets or sets the script debugger.
        /// </summary>
        /// <value>
        /// A reference to the script debugger.
        /// </value>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                // The handlers are removed from the old debugger before they are added to the new
                // one. This keeps a debugger from raising into this panel twice and stops a
                // replaced debugger from clearing the list.
                if (debugger != value)
                {
                    if (debugger != null)
                    {
                        debugger.ExecutionResumed -= Debugger_ExecutionResumed;
                        debugger.DebuggingStopped -= Debugger_DebuggingStopped;
                    }

                    var oldVal = debugger;
                    debugger = value;

                    if (debugger != null)
                    {
                        debugger.ExecutionResumed += Debugger_ExecutionResumed;
                        debugger.DebuggingStopped += Debugger_DebuggingStopped;
                    }

                    // This runs only on an actual change, after the event wiring already points at
                    // the new value.
                    OnDebuggerChanged(oldVal, debugger);
                }
            }
        }

        /// <summary>
        /// Gets the currently selected call stack frame.
        /// </summary>
        /// <value>
        /// A reference to the selected call stack frame.
        /// </value>
        [System.ComponentModel.Browsable(false)]
        public StackFrame? SelectedFrame => view.SelectedItem?.Tag as StackFrame;

        #endregion

        /// <summary>
        /// Gets or sets the current call stack options.
        /// </summary>
        /// <value>
        /// A <see cref="CallStackOptions"/> value specifying the call stack options.
        /// </value>
        public CallStackOptions Options
        {
            get => options;
            set
            {
                // Assigning the same flags does nothing, which avoids rebuilding every item's
                // text.
                if (options != value)
                {
                    options = value;
                    OnOptionsChanged();
                }
            }
        }

        /// <summary>
        /// Tries to switch to the topmost user stack frame in the call stack.
        /// </summary>
        public virtual void TrySwitchToTopUserStackFrame()
        {
            // Without a debugger there is nothing to switch, so the call is ignored.
            if (Debugger is null)
                return;

            // Items are scanned in display order, so the first navigable frame nearest the top is
            // the one chosen.
            foreach (var item in view.RootItem.Items)
            {
                var frame = item.Tag as StackFrame;
                if (CanSwitchToFrame(frame))
                {
                    Debugger.SwitchToStackFrame(frame);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs the Go To Source Code command to switch to in the selected call stack frame.
        /// </summary>
        public virtual void RunGoToSourceCodeCommand()
        {
            StackFrame? frame = SelectedFrame;
            if (CanSwitchToFrame(frame))
                CallStackClick?.Invoke(this, new CallStackClickEventArgs { StackFrame = frame });
        }

        /// <summary>
        /// Sets the call stack frames to display in this panel.
        /// </summary>
        /// <param name="frames">The frames to set.</param>
        public virtual void SetFrames(StackFrame[] frames)
        {
            // Clearing and refilling happen inside one update batch, and EndUpdate in finally
            // always ends that batch.
            view.BeginUpdate();
            try
            {
                view.Clear();
                var isFirst = true;
                foreach (var frame in frames)
                {
                    // Image 0 marks only the first frame, the top of the stack. All other frames
                    // start with no image.
                    var item = new TreeControlItem(GetCallStackString(frame))
                    {
                        Tag = frame,
                        ImageIndex = isFirst ? 0 : -1,
                    };
                    // Frames that cannot be switched to are shown in grey and do not show a
                    // selection highlight.
                    if (!CanSwitchToFrame(frame))
                    {
                        item.ForegroundColor = Veldevik.Drawing.SystemColors.GrayText;
                        item.HideSelection = true;
                    }

                    view.Add(item, false);
                    isFirst = false;
                }
            }
            finally
            {
                view.EndUpdate();
                // This is raised in finally, so listeners are notified even if building the list
                // throws partway.
                FramesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs the SwitchToFrame command to switch to the selected call stack frame.
        /// </summary>
        public virtual void RunSwitchToFrameCommand()
        {
            StackFrame? frame = SelectedFrame;
            if (CanSwitchToFrame(frame))
            {
                // Listeners get the click before the images are refreshed and the debugger
                // switches frames.
                CallStackClick?.Invoke(this, new CallStackClickEventArgs { StackFrame = frame });
                // Only the images are refreshed, so the selected frame gets the marker without
                // rebuilding any text.
                UpdateCallStack(true);
                // CanSwitchToFrame returned true, which guarantees the frame is not null.
                debugger?.SwitchToStackFrame(frame!);
            }
        }

        /// <inheritdoc cref="IDebuggerPanel.Localize"/>
        public void Localize() => LoadFromResource();

        /// <summary>
        /// Runs the Copy command to copy the selected call stack frames to the clipboard.
        /// </summary>
        public virtual void RunCopyCommand()
        {
            StringBuilder sb = new();
            // The selection is copied into an array before it is iterated. Frame names are written
            // one per line, and items without a frame are skipped. An empty selection puts an
            // empty string on the clipboard.
            foreach (ListControlItem item in view.ListBox.SelectedItems.ToArray())
            {
                StackFrame? frame = item.Tag as StackFrame;
                if (frame != null)
                {
                    if (sb.Length > 0)
                        sb.AppendLine();
                    // The raw frame name is copied, not the formatted display text, so the display
                    // options do not affect what is copied.
                    sb.Append(frame.Name);
                }
            }

            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Called when the <see cref="Debugger"/> property value changes.
        /// </summary>
        /// <param name="oldVal">The old value.</param>
        /// <param name="newVal">The new value.</param>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldVal, IScriptDebuggerBase? newVal)
        {
        }

        /// <summary>
        /// Called when the <see cref="Options"/> property value changes.
        /// </summary>
        protected virtual void OnOptionsChanged()
        {
            // By default every row's text is rebuilt from the current flags, not just its image.
            UpdateCallStack();
        }

        private string GetCallStackString(StackFrame frame)
        {
            string text = string.Empty;
            string methodName = frame.Name;

            int indexOfParen = frame.Name.IndexOf('(');
            int indexOfCloseParen = frame.Name.IndexOf(')');

            // The parameter list is cut off only when a '(' appears before the first ')'.
            // Otherwise the full frame name is kept as the method name.
            if (indexOfParen >= 0 && indexOfParen < indexOfCloseParen)
            {
                methodName = frame.Name.Substring(0, indexOfParen).Trim();
            }

            string line = frame.Line is not null ? frame.Line.ToString()! : string.Empty;

            text = methodName;

            // Without both a file and a line, only the method name is shown, even when the line
            // number option is on.
            if (frame.File is not null && frame.Line is not null)
            {
                var parameters = new List<string>();
                // The frame line is treated as one-based and passed as a zero-based row with
                // column 0. If there is no debugger or no scope resolution service, the list stays
                // empty and no parentheses are added.
                debugger?.ScopeResolutionService?.GetMethodName(
                    frame.File,
                    new Point(0, frame.Line.Value - 1),
                    parameters,
                    (options & CallStackOptions.ParameterNames) != 0,
                    (options & CallStackOptions.ParameterTypes) != 0);

                string parameterString = string.Empty;

                // Parameters are joined with ", ", so ["int a", "string b"] becomes "int a, string
                // b".
                foreach (string parameter in parameters)
                {
                    parameterString += parameterString != string.Empty
                        ? string.Format("{0}{1}", ", ", parameter)
                        : parameter;
                }

                if (parameterString != string.Empty)
                {
                    text += string.Format("({0})", parameterString);
                }

                // This relies on the line string built above, which is empty when the frame has no
                // line.
                if ((options & CallStackOptions.LineNumbers) != 0 && line != string.Empty)
                {
                    text += string.Format(" Line {0}", line);
                }
            }

            return text;
        }

        /// <summary>
        /// A frame counts as navigable only when it is user code, managed, has both a line and a
        /// file, and that file exists on disk. The file check touches the file system, and it runs
        /// once per frame in SetFrames.
        /// </summary>
        private bool CanSwitchToFrame(StackFrame? frame)
        {
            if (frame is not null)
            {
                if (frame.IsMyCode && frame.IsManaged)
                {
                    if (frame.Line is not null && frame.File != null)
                    {
                        return File.Exists(frame.File);
                    }
                }
            }

            return false;
        }

        private void ClearCallStackList()
        {
            // The clear is run through BaseObject.Invoke, and the view is cleared only once the
            // handle exists.
            BaseObject.Invoke(() =>
            {
                if (IsHandleCreated)
                {
                    view.Clear();
                }
            });
        }

        private void Debugger_ExecutionResumed(object? sender, ExecutionResumedEventArgs e)
        {
            ClearCallStackList();
        }

        private void Debugger_DebuggingStopped(object? sender, DebuggingStoppedEventArgs e)
        {
            // The handle is checked before queuing the clear, and ClearCallStackList checks it
            // again when it runs.
            if (IsHandleCreated)
            {
                BaseObject.Invoke(() => ClearCallStackList());
            }
        }

        private void UpdateCallStack()
        {
            UpdateCallStack(false);
        }

        private void UpdateCallStack(bool onlyImages)
        {
            // Text and images for all rows are changed inside one update batch.
            view.BeginUpdate();
            try
            {
                var isFirst = true;
                foreach (var item in view.RootItem.Items)
                {
                    var frame = item.Tag as StackFrame;
                    // Items without a StackFrame tag are skipped and do not use up the "first"
                    // position.
                    if (frame is not null)
                    {
                        if (!onlyImages)
                            item.Text = GetCallStackString(frame);
                        item.ImageIndex = isFirst ? 0 : -1;
                        // The top frame keeps image 0 even when it is selected. Any other selected
                        // frame gets image 1, and the rest are cleared.
                        if (view.SelectedItem != null && !isFirst)
                        {
                            if (item.Equals(view.SelectedItem))
                                item.ImageIndex = 1;
                            else
                                item.ImageIndex = -1;
                        }

                        isFirst = false;
                    }
                }
            }
            finally
            {
                view.EndUpdate();
            }
        }

        private void OnCallStackViewDoubleClick(object? sender, EventArgs e)
        {
            RunSwitchToFrameCommand();
        }

        private void OnShowLineNumbersClick(object? sender, EventArgs e)
        {
            // The check mark is toggled first because the property is set from the new checked
            // state.
            miShowLineNumbers.Checked = !miShowLineNumbers.Checked;
            IsLineNumberVisible = miShowLineNumbers.Checked;
        }

        private void OnShowParameterNamesClick(object? sender, EventArgs e)
        {
            miShowParameterNames.Checked = !miShowParameterNames.Checked;
            IsParameterNameVisible = miShowParameterNames.Checked;
        }

        private void OnShowParameterTypesClick(object? sender, EventArgs e)
        {
            miShowParameterTypes.Checked = !miShowParameterTypes.Checked;
            IsParameterTypeVisible = miShowParameterTypes.Checked;
        }

        private void OnCopyClick(object? sender, EventArgs e)
        {
            RunCopyCommand();
        }

        private void OnSwitchToFrameClick(object? sender, EventArgs e)
        {
            RunSwitchToFrameCommand();
        }

        private void OnGoToSourceCodeClick(object? sender, EventArgs e)
        {
            RunGoToSourceCodeCommand();
        }

        private void OnContextMenuOpening(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // SelectedFrame is null when the selected item has no StackFrame tag, and copying is
            // disabled in that case as well.
            bool frameSelected = SelectedFrame != null;
            miCopy.Enabled = frameSelected;
            // Switching and going to source act on one frame, so both are enabled only when
            // exactly one item is selected.
            miSwitchToFrame.Enabled = frameSelected && view.ListBox.SelectedItems.Count == 1;
            miGoToSourceCode.Enabled = frameSelected && view.ListBox.SelectedItems.Count == 1;
        }

        private void LoadFromResource()
        {
            miCopy.Text = StringConsts.CopyCaption;
            miSwitchToFrame.Text = StringConsts.SwitchToFrameCaption;
            miGoToSourceCode.Text = StringConsts.GoToSourceCodeCaption;
            miShowParameterTypes.Text = StringConsts.ShowParameterTypesCaption;
            miShowParameterNames.Text = StringConsts.ShowParameterNamesCaption;
            miShowLineNumbers.Text = StringConsts.ShowLineNumbersCaption;
        }
    }
}
