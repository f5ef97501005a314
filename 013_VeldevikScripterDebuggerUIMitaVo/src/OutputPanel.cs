/*
 * Hosts an output text box below a toolbar whose two sticky buttons switch the display of debug
 * and of general messages. All text goes through an `OutputTextBoxController`, which queues it and
 * fills the box. The constructor replaces `Console.Out` with a `ConsoleWriter`, so later console
 * writes reach the controller, as do log messages from the assigned `Debugger`. Both sources are
 * written as Debug kind. The text box comes from the static `CreateOutputTextBox` factory when
 * that yields a `Control`, otherwise a default `OutputTextBox` is used.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;

using Veldevik.Common;
using MitaVo;
using Veldevik.Drawing;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents a panel that paints the output pane.
    /// </summary>
    public class OutputPanel : Panel, IDebuggerOutputPanel
    {
        /// <summary>
        /// Carries one chunk of text written through `ConsoleWriter`.
        /// </summary>
        public class ConsoleWriterEventArgs : EventArgs
        {
            public ConsoleWriterEventArgs(string value)
            {
                Value = value;
            }

            public string Value { get; private set; }
        }

        /// <summary>
        /// This writer captures console text and raises WriteEvent for each chunk written through
        /// the char-array overload and for each single character, so no text is kept here.
        /// </summary>
        public class ConsoleWriter : TextWriter
        {
            /// <summary>
            /// Only reported to callers; the writer passes characters on as strings and produces no
            /// bytes.
            /// </summary>
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public override void Write(char[] buffer, int index, int count)
            {
                // When no handler is attached the chunk is dropped.
                if (WriteEvent != null)
                    WriteEvent(this, new ConsoleWriterEventArgs(new string(buffer, index, count)));
            }

            public override void Write(char value)
            {
                if (WriteEvent != null)
                    WriteEvent(this, new ConsoleWriterEventArgs(value.ToString()));
            }

            public event EventHandler<ConsoleWriterEventArgs> WriteEvent;
        }

        /// <summary>
        /// Static, so it is shared by every panel. The factory's result must be a `Control` that
        /// also implements `IOutputTextBox`. A null result or a non-`Control` falls back to the
        /// default box, but a `Control` without the interface makes the `OutputTextBox` cast throw
        /// in the constructor.
        /// </summary>
        public static Func<IOutputTextBox> CreateOutputTextBox;

        private readonly ObjectUniqueId buttonIdDebugger;
        private readonly ObjectUniqueId buttonIdGeneral;
        private readonly ToolBar toolBar = new ToolBar() { TextVisible = true, ItemSize = 32 };
        private readonly Control outputControl;
        private readonly OutputTextBoxController controller;
        private readonly ContextMenuStrip contextMenu = new ContextMenuStrip();
        private readonly MenuItem cmiCopy = new MenuItem();
        private readonly MenuItem cmiClearAll = new MenuItem();
        private readonly ConsoleWriter consoleOut;
        private IScriptDebuggerBase debugger;

        public OutputPanel()
        {
            this.outputControl = (CreateOutputTextBox?.Invoke() as Control) ?? new OutputTextBox();
            // Must follow the assignment above, because `OutputTextBox` casts `outputControl`.
            this.controller = new OutputTextBoxController(this.OutputTextBox);

            Layout = LayoutStyle.Vertical;
            toolBar.Padding = 1;
            toolBar.SetVisibleBorders(false, false, false, true);
            buttonIdDebugger = toolBar.AddStickyBtn("Debugger", null, string.Empty, DebugButton_Click);
            buttonIdGeneral = toolBar.AddStickyBtn("General", null, string.Empty, GeneralButton_Click);
            // Both sticky states are seeded from the controller's flags, which start true, so the
            // buttons begin in step with the filters.
            toolBar.SetToolSticky(buttonIdGeneral, controller.ShowGeneralMessages);
            toolBar.SetToolSticky(buttonIdDebugger, controller.ShowDebugMessages);

            toolBar.Parent = this;

            outputControl.VerticalAlignment = VerticalAlignment.Fill;
            outputControl.Parent = this;
            // The strip is assigned before items are added through the property.
            outputControl.ContextMenuStrip = contextMenu;
            outputControl.ContextMenuStrip.Add(cmiCopy);
            outputControl.ContextMenuStrip.Add(cmiClearAll);

            cmiCopy.Click += CopyMenuItem_Click;
            cmiClearAll.Click += ClearAllMenuItem_Click;
            // The handler recomputes which items are enabled each time the menu opens.
            contextMenu.Opening += OutputMenuItem_Opening;

            consoleOut = new ConsoleWriter();
            consoleOut.WriteEvent += Debugger_ConsoleMessageReceived;
            // `Console.SetOut` is process-wide. Every later `Console.Write` lands here, and a
            // panel constructed afterwards takes the console over from this one.
            Console.SetOut(consoleOut);

            LoadFromResource();
        }

        public ToolBar ToolBar
        {
            get { return toolBar; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IScriptDebuggerBase Debugger
        {
            get
            {
                return debugger;
            }

            set
            {
                // Setting the same instance again does nothing, which avoids a double
                // subscription. A replaced debugger is unsubscribed before the new one is hooked,
                // and null simply detaches.
                if (debugger != value)
                {
                    if (debugger != null)
                        debugger.LogMessageReceived -= Debugger_LogMessageReceived;

                    debugger = value;

                    if (debugger != null)
                        debugger.LogMessageReceived += Debugger_LogMessageReceived;
                }
            }
        }

        /// <summary>
        /// Throws `InvalidCastException` if the factory's control does not implement
        /// `IOutputTextBox`.
        /// </summary>
        public IOutputTextBox OutputTextBox => (IOutputTextBox)this.outputControl;

        public Control OutputControl => this.outputControl;

        [Browsable(false)]
        public string SelectedMessage
        {
            get
            {
                return this.OutputTextBox.SelectedText;
            }
        }

        public virtual void Clear()
        {
            controller.Clear();
        }

        /// <summary>
        /// Adds a newline and asks the controller to drain through `BaseObject.Invoke` rather than
        /// the background action queue.
        /// </summary>
        public virtual void WriteLineAndWait(string text, OutputMessageKind kind = OutputMessageKind.Debug)
        {
            controller.WriteLineAndWait(text, kind);
        }

        /// <summary>
        /// The item is added after Copy and Clear All, and the `Opening` handler does not change
        /// its enabled state.
        /// </summary>
        public void AddContextMenuAction(string title, Action action)
        {
            OutputControl.ContextMenuStrip.Add(title, action);
        }

        public virtual void Localize()
        {
            LoadFromResource();
        }

        private void Debugger_LogMessageReceived(object sender, LogMessageReceivedEventArgs e)
        {
            // Log messages are tagged Debug, so they are hidden while the Debugger button is off.
            controller.Write(e.Message, OutputMessageKind.Debug);
        }

        private void Debugger_ConsoleMessageReceived(object sender, OutputPanel.ConsoleWriterEventArgs e)
        {
            controller.Write(e.Value, OutputMessageKind.Debug);
        }

        /// <summary>
        /// Flipping the filter makes the controller rebuild the text. The sticky state is then set
        /// from the controller's new value.
        /// </summary>
        private void DebugButton_Click(object sender, EventArgs e)
        {
            controller.ShowDebugMessages = !controller.ShowDebugMessages;

            toolBar.SetToolSticky(buttonIdDebugger, controller.ShowDebugMessages);
        }

        private void GeneralButton_Click(object sender, EventArgs e)
        {
            controller.ShowGeneralMessages = !controller.ShowGeneralMessages;

            toolBar.SetToolSticky(buttonIdGeneral, controller.ShowGeneralMessages);
        }

        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            var s = this.SelectedMessage;
            if (!string.IsNullOrEmpty(s))
                Clipboard.SetText(s);
        }

        private void ClearAllMenuItem_Click(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Copy is enabled only with a non-empty selection, and Clear All only while the box has
        /// text.
        /// </summary>
        private void OutputMenuItem_Opening(object sender, CancelEventArgs e)
        {
            bool hasSelection = !string.IsNullOrEmpty(this.SelectedMessage);
            this.cmiCopy.Enabled = hasSelection;
            this.cmiClearAll.Enabled = this.OutputTextBox.HasText;
        }

        private void LoadFromResource()
        {
            cmiCopy.Text = StringConsts.CopyCaption;
            cmiClearAll.Text = StringConsts.ClearAllCaption;

            // Replaces the "Debugger" and "General" captions given in the constructor.
            toolBar.SetToolText(buttonIdDebugger, StringConsts.DebugCaption);
            toolBar.SetToolText(buttonIdGeneral, StringConsts.GeneralCaption);
        }
    }
}
