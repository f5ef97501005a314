using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Output pane.
    /// </summary>
    public partial class Output : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Console writer event raised when console data received.
        /// </summary>
        internal class ConsoleWriterEventArgs : EventArgs
        {
            public ConsoleWriterEventArgs(string value) => Value = value;

            public string Value { get; private set; }
        }

        /// <summary>
        /// Console writer object that raises event when any data is written.
        /// </summary>
        internal class ConsoleWriter : TextWriter
        {
            public event EventHandler<ConsoleWriterEventArgs> WriteEvent;

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char[] buffer, int index, int count)
            {
                // Raises the event with only the written slice of the buffer. The base call is
                // left out: it passes each character on to Write(char), which would raise it again.
                WriteEvent?.Invoke(this, new ConsoleWriterEventArgs(
                    new string(buffer, index, count)));
            }

            public override void Write(char value)
            {
                WriteEvent?.Invoke(this, new ConsoleWriterEventArgs(value.ToString()));
            }
        }

        private IScriptDebuggerBase debugger;
        private readonly StringBuilder receivedText = new StringBuilder();

        // General text (CustomLog) waiting for the dispatcher, under the same lock.
        private readonly StringBuilder receivedGeneralText = new StringBuilder();
        private ConsoleWriter consoleOut;
        private bool showGeneral = true;
        private bool showDebug = true;

        IList<string> generalMessages = new List<string>();
        IList<string> debugMessages = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Output"/> class.
        /// </summary>
        public Output()
        {
            InitializeComponent();

            consoleOut = new ConsoleWriter();
            consoleOut.WriteEvent += Debugger_ConsoleMessageReceived;
            // Console.SetOut is process-wide: all console output now goes to this pane, and each
            // new Output instance replaces the earlier redirect. Console wraps the writer as
            // synchronized, so writes can come from any thread.
            Console.SetOut(consoleOut);
            debugButton.Background = SystemColors.InfoBrush;
            generalButton.Background = SystemColors.InfoBrush;
            // Once the dispatcher shuts down, the UI can no longer be updated, so console output
            // must go somewhere else.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Gets or sets a debugger that is being tracked.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get => debugger;

            set
            {
                // This guard stops the same debugger being subscribed twice and skips a change
                // notice when nothing changed.
                if (debugger != value)
                {
                    // Unsubscribes first so the old debugger stops sending log text to this pane.
                    if (debugger != null)
                    {
                        debugger.LogMessageReceived -= Debugger_LogMessageReceived;
                    }

                    debugger = value;

                    if (debugger != null)
                    {
                        debugger.LogMessageReceived += Debugger_LogMessageReceived;
                    }

                    RaisePropertyChanged(nameof(Debugger));
                }
            }
        }

        /// <summary>
        /// Gets currently selected message.
        /// </summary>
        public string SelectedMessage => outputTextBox.SelectedText;

        /// <summary>
        /// Reads the content from the app's UI queue for processing and then returns.
        /// </summary>
        public static void DoEvents()
        {
            // Invokes an empty delegate at Background priority, so work queued at higher priority,
            // such as the Normal-priority text appends, runs before this returns.
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Background,
                new Action(delegate { }));
        }

        /// <summary>
        /// Clears all messages in currently selected output box.
        /// </summary>
        public void Clear()
        {
            // Empties both stored lists, so turning a filter back on later does not bring old text
            // back.
            debugMessages.Clear();
            generalMessages.Clear();
            outputTextBox.Clear();
        }

        /// <summary>
        /// Localizes the control in runtime.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Writes the specified string value to the output pane.
        /// </summary>
        /// <param name="message">Message to write.</param>
        public void CustomLog(string message)
        {
            ReceiveText(message, true);
        }

        private void DisplayReceivedText()
        {
            // Text can arrive on any thread, so the UI update is posted to the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The first queued callback takes all the buffered text, and later ones find it
                // empty and skip it. For example, "a" and "b" received before any callback runs
                // become a single entry "ab".
                lock (receivedText)
                {
                    foreach (var (received, messages, show) in new[] { (receivedText, debugMessages, showDebug), (receivedGeneralText, generalMessages, showGeneral) })
                    {
                        string text = received.ToString();
                        if (text == string.Empty)
                            continue;
                        // Stored even while hidden, so the filter can show it again later.
                        messages.Add(text);
                        if (show)
                        {
                            outputTextBox.AppendText(text);
                            outputTextBox.ScrollToEnd();
                            outputTextBox.SelectionStart = outputTextBox.Text.Length;
                            outputTextBox.SelectionLength = 0;
                        }

                        // Cleared under the same lock as the read, so no append can slip in
                        // between and be lost.
                        received.Clear();
                    }
                }
            }));
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            StreamWriter writer = new StreamWriter(Console.OpenStandardOutput());
            // Without AutoFlush, console writes after shutdown could stay in the buffer and never
            // appear.
            writer.AutoFlush = true;
            Console.SetOut(writer);
        }

        private void ReceiveText(string text, bool general = false)
        {
            lock (receivedText)
            {
                // Shares this lock with the UI callback that drains the buffer.
                (general ? receivedGeneralText : receivedText).Append(text);
            }

            DisplayReceivedText();
        }

        private void Debugger_LogMessageReceived(object sender, LogMessageReceivedEventArgs e)
        {
            ReceiveText(e.Message);
        }

        private void Debugger_ConsoleMessageReceived(object sender, ConsoleWriterEventArgs e)
        {
            ReceiveText(e.Value);
        }

        private void DebugButton_Click(object sender, RoutedEventArgs e)
        {
            showDebug = !showDebug;
            // The background shows the filter state: InfoBrush means shown, ControlBrush means
            // hidden.
            debugButton.Background = showDebug
                ? SystemColors.InfoBrush : SystemColors.ControlBrush;
            PopulateListbox();
        }

        private void GeneralButton_Click(object sender, RoutedEventArgs e)
        {
            showGeneral = !showGeneral;
            generalButton.Background = showGeneral
                ? SystemColors.InfoBrush : SystemColors.ControlBrush;
            PopulateListbox();
        }

        /// <summary>
        /// Rebuilds all the text from the stored lists. Debug entries always come before general
        /// ones, whatever order they arrived in.
        /// </summary>
        private void PopulateListbox()
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (showDebug)
            {
                foreach (string item in debugMessages)
                    stringBuilder.Append(item);
            }

            if (showGeneral)
            {
                foreach (string item in generalMessages)
                    stringBuilder.Append(item);
            }

            outputTextBox.Text = stringBuilder.ToString();
            outputTextBox.SelectionLength = 0;
        }

        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string selectedMessage = SelectedMessage;
            if (!string.IsNullOrEmpty(selectedMessage))
                Clipboard.SetText(selectedMessage);
        }

        private void ClearAllContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void OutputTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool enabled = !string.IsNullOrEmpty(SelectedMessage);
            copyContextMenuItem.IsEnabled = enabled;
            // Clear All is enabled only when the box has text.
            clearAllContextMenuItem.IsEnabled = outputTextBox.Text.Length > 0;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFromResource();
        }

        private void LoadFromResource()
        {
            copyContextMenuItem.Header = StringConsts.CopyCaption;
            clearAllContextMenuItem.Header = StringConsts.ClearAllCaption;
            debugButton.Content = StringConsts.DebugCaption;
            generalButton.Content = StringConsts.GeneralCaption;
        }
    }
}
