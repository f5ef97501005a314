namespace Veldevik.Scripter.Debugger.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using Veldevik.Common;

    /// <summary>
    /// Represents the control that displays the list of debugger log messages.
    /// </summary>
    [ToolboxBitmap(typeof(Output), @"Images.Output.Icon.bmp")]
    public partial class Output : UserControl
    {
        /// <summary>
        /// Stores <see cref="ConsoleWriterEventArgs"/> instance.
        /// </summary>
        internal class ConsoleWriterEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ConsoleWriterEventArgs"/> class.
            /// </summary>
            /// <param name="value">Value to write.</param>
            public ConsoleWriterEventArgs(string value)
            {
                this.Value = value;
            }

            /// <summary>
            /// Gets value to write.
            /// </summary>
            public string Value { get; private set; }
        }

        /// <summary>
        /// Redirects console output to the <see cref="Output"/> window.
        /// </summary>
        internal class ConsoleWriter : System.IO.TextWriter
        {
            /// <summary>
            /// Occurs on write to console.
            /// </summary>
            public event EventHandler<ConsoleWriterEventArgs> WriteEvent;

            /// <inheritdoc />
            public override Encoding Encoding => Encoding.UTF8;

            /// <inheritdoc />
            public override void Write(char[] buffer, int index, int count)
            {
                // Subscribers get each chunk exactly as written, with no line splitting.
                this.WriteEvent?.Invoke(this, new ConsoleWriterEventArgs(new string(buffer, index, count)));
            }

            /// <inheritdoc />
            public override void Write(char value)
            {
                this.WriteEvent?.Invoke(this, new ConsoleWriterEventArgs(value.ToString()));
            }
        }

        private IScriptDebuggerBase debugger;

        private ConsoleWriter consoleOut;

        private static ConsoleWriter activeConsoleOut;

        /// <summary>
        /// Text waiting for the UI thread. Writers on any thread append to it under a lock on the
        /// builder itself.
        /// </summary>
        private readonly StringBuilder receivedText = new StringBuilder();

        /// <summary>
        /// General text (<see cref="CustomLog"/>) waiting for the UI thread, under the same lock.
        /// </summary>
        private readonly StringBuilder receivedGeneralText = new StringBuilder();

        private bool showGeneral = true;

        private bool showDebug = true;

        private IList<string> generalMessages = new List<string>();

        private IList<string> debugMessages = new List<string>();

        private readonly object messageListsLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="Output"/> class.
        /// </summary>
        public Output()
        {
            this.InitializeComponent();
            this.consoleOut = new ConsoleWriter();
            this.consoleOut.WriteEvent += this.Debugger_ConsoleMessageReceived;
            // Console output is process-wide. Every Console write now lands in the instance
            // constructed last.
            Console.SetOut(this.consoleOut);
            activeConsoleOut = this.consoleOut;
            this.Disposed += this.Output_Disposed;
        }

        /// <inheritdoc />
        ~Output()
        {
            // Runs on the finalizer thread at a time chosen by the garbage collector, not when the
            // control is disposed.
            this.ReleaseConsole();
        }

        /// <summary>
        /// Gives the console back to standard output, unless another instance has taken it since.
        /// </summary>
        private void ReleaseConsole()
        {
            if (Interlocked.CompareExchange(ref activeConsoleOut, null, this.consoleOut) == this.consoleOut)
                Console.SetOut(new System.IO.StreamWriter(Console.OpenStandardOutput())
                { AutoFlush = true });
        }

        /// <summary>
        /// Gets or sets debugger.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                return this.debugger;
            }

            set
            {
                // Reassigning the same debugger keeps a single subscription.
                if (this.debugger != value)
                {
                    if (this.debugger != null)
                        this.debugger.LogMessageReceived -= this.Debugger_LogMessageReceived;
                    this.debugger = value;
                    if (this.debugger != null)
                        this.debugger.LogMessageReceived += this.Debugger_LogMessageReceived;
                }
            }
        }

        /// <summary>
        /// Gets selected message.
        /// </summary>
        [Browsable(false)]
        public string SelectedMessage => this.lbOutput.SelectedText;

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Text still buffered in receivedText is not discarded and can appear after the clear.
            this.debugMessages.Clear();
            this.generalMessages.Clear();
            this.lbOutput.Clear();
        }

        /// <summary>
        /// Writes custom message to output.
        /// </summary>
        /// <param name="message">Message.</param>
        public void CustomLog(string message)
        {
            this.ReceiveText(message, true);
        }

        /// <summary>
        /// Localize the entire control.
        /// </summary>
        public void Localize()
        {
            this.LoadFromResource();
        }

        private void DisplayReceivedText()
        {
            // Without a handle the text stays buffered and is shown by the first call after the
            // handle exists.
            if (!this.IsHandleCreated)
                return;

            // BeginInvoke keeps writers from blocking on the UI thread. With "a" and "b" received
            // before it runs, the first callback stores "ab" as one message and the second finds
            // the buffer empty and skips it.
            this.BeginInvoke(() =>
            {
                lock (this.receivedText)
                {
                    foreach (var (received, messages, show) in new[] { (this.receivedText, this.debugMessages, this.showDebug), (this.receivedGeneralText, this.generalMessages, this.showGeneral) })
                    {
                        string content = received.ToString();
                        if (content == string.Empty)
                            continue;
                        // Stored as received; PopulateListbox joins the entries as they came.
                        messages.Add(content);
                        if (show)
                        {
                            this.lbOutput.AppendText(content);
                            // Moves the caret to the end so the box scrolls to the newest text.
                            this.lbOutput.SelectionStart = this.lbOutput.Text.Length;
                            this.lbOutput.SelectionLength = 0;
                        }

                        // Cleared while still holding the lock, so text appended meanwhile waits
                        // and is not lost.
                        received.Clear();
                    }
                }
            });
        }

        private void RunUiActionAndDoEvents(Action action)
        {
            Task.Run(() => this.Invoke(() =>
            {
                action.Invoke();
                Application.DoEvents();
            }));
        }

        private void ReceiveText(string text, bool general = false)
        {
            lock (this.receivedText)
            {
                (general ? this.receivedGeneralText : this.receivedText).Append(text);
            }

            this.DisplayReceivedText();
        }

        private void Debugger_LogMessageReceived(
            object sender,
            LogMessageReceivedEventArgs e)
        {
            this.ReceiveText(e.Message);
        }

        private void Debugger_ConsoleMessageReceived(
            object sender,
            ConsoleWriterEventArgs e)
        {
            this.ReceiveText(e.Value);
        }

        private void Output_Disposed(object sender, EventArgs e)
        {
            this.consoleOut.WriteEvent -= this.Debugger_ConsoleMessageReceived;
            this.ReleaseConsole();
        }

        private void DebugStatusLabel_Click(object sender, EventArgs e)
        {
            this.showDebug = !this.showDebug;
            this.sslDebug.BackColor = this.showDebug
                ? SystemColors.Info : SystemColors.Control;
            // The view is rebuilt from the stored lists, so hiding a source loses nothing.
            this.PopulateListbox();
        }

        private void GeneralStatusLabel_Click(object sender, EventArgs e)
        {
            this.showGeneral = !this.showGeneral;
            this.sslGeneral.BackColor = this.showGeneral
                ? SystemColors.Info : SystemColors.Control;
            this.PopulateListbox();
        }

        /// <summary>
        /// index is a line number. -1 places the caret at the start. Debug messages always come
        /// before general ones.
        /// </summary>
        private void PopulateListbox(int index = -1)
        {
            var sb = new StringBuilder();
            if (this.showDebug)
            {
                foreach (var m in this.debugMessages)
                    sb.Append(m);
            }

            if (this.showGeneral)
            {
                foreach (var m in this.generalMessages)
                    sb.Append(m);
            }

            this.lbOutput.Text = sb.ToString();
            this.lbOutput.SelectionLength = 0;
            this.lbOutput.SelectionStart = index >= 0
                ? this.lbOutput.GetFirstCharIndexFromLine(index) : 0;
        }

        private void CopyMenuItem_Click(object sender, EventArgs e)
        {
            string message = this.SelectedMessage;
            if (!string.IsNullOrEmpty(message))
                Clipboard.SetText(message);
        }

        private void ClearAllMenuItem_Click(object sender, EventArgs e)
            => this.Clear();

        private void OutputMenuItem_Opening(object sender, CancelEventArgs e)
        {
            this.cmiCopy.Enabled = !string.IsNullOrEmpty(this.SelectedMessage);
            // Based on displayed text, so it stays disabled when every source is hidden even if
            // messages are stored.
            this.cmiClearAll.Enabled = this.lbOutput.Text.Length > 0;
        }

        private void Output_Load(object sender, EventArgs e)
        {
            this.LoadFromResource();
            // Shows the text received before the handle existed.
            this.DisplayReceivedText();
        }

        private void LoadFromResource()
        {
            this.cmiCopy.Text = StringConsts.CopyCaption;
            this.cmiClearAll.Text = StringConsts.ClearAllCaption;
            this.sslDebug.Text = StringConsts.DebugCaption;
            this.sslGeneral.Text = StringConsts.GeneralCaption;
        }
    }
}
