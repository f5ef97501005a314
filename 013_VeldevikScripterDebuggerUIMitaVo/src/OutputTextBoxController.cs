/*
 * Buffers writes in a concurrent queue and later drains them into the text box, split by kind into
 * debug and general text. Each drained piece is also stored in its kind's history collection, so
 * toggling `ShowDebugMessages` or `ShowGeneralMessages` can rebuild the box from history through
 * `ReloadText`. `Write` and `WriteLine` schedule the drain with `App.AddBackgroundInvokeAction`,
 * while `WriteLineAndWait` uses `BaseObject.Invoke`.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public class OutputTextBoxController : BaseObject
    {
        /// <summary>
        /// One queued write with its kind. Only `OutputMessageKind.Debug` counts as debug; every
        /// other kind goes to the general history.
        /// </summary>
        private class ReceivedTextItem
        {
            public string Text;

            public OutputMessageKind Kind;

            public ReceivedTextItem(string text, OutputMessageKind kind)
            {
                Text = text;
                Kind = kind;
            }

            public bool IsDebug
            {
                get
                {
                    return Kind == OutputMessageKind.Debug;
                }
            }
        }

        private readonly IOutputTextBox textBox;
        /// <summary>
        /// Pending writes not yet drained. Any drain empties the whole queue, including items left
        /// by earlier calls.
        /// </summary>
        private readonly BaseConcurrentQueue<ReceivedTextItem> receivedText = new ();
        private readonly BaseBlockingCollection<string> generalMessages = new ();
        private readonly BaseBlockingCollection<string> debugMessages = new ();
        private bool showGeneral = true;
        private bool showDebug = true;

        public OutputTextBoxController(IOutputTextBox textBox)
        {
            this.textBox = textBox;
        }

        public bool ShowGeneralMessages
        {
            get
            {
                return showGeneral;
            }

            set
            {
                // Returns early on an unchanged value to avoid a needless rebuild of the text. The
                // same rule holds in the Debug setter.
                if (showGeneral == value)
                    return;
                showGeneral = value;
                ReloadText();
            }
        }

        public bool ShowDebugMessages
        {
            get
            {
                return showDebug;
            }

            set
            {
                if (showDebug == value)
                    return;
                showDebug = value;
                ReloadText();
            }
        }

        /// <summary>
        /// The pending queue is emptied too, so a drain already scheduled finds it empty and
        /// returns without adding text.
        /// </summary>
        public virtual void Clear()
        {
            debugMessages.Clear();
            generalMessages.Clear();
            receivedText.Clear();
            textBox.Clear();
        }

        public virtual void WriteLine(string text, OutputMessageKind kind)
        {
            WriteInternal(text + Environment.NewLine, kind, false);
        }

        public virtual void WriteLineAndWait(string text, OutputMessageKind kind)
        {
            WriteInternal(text + Environment.NewLine, kind, true);
        }

        public virtual void Write(string text, OutputMessageKind kind)
        {
            WriteInternal(text, kind, false);
        }

        /// <summary>
        /// Concatenates all queued text per kind before splitting, so two debug chunks such as
        /// "Hel" and "lo", queued before one drain, are split as the single string "Hello". Empty
        /// pieces from `StringUtils.Split` are not stored or shown.
        /// </summary>
        private void OnTextReceived()
        {
            void Internal(StringBuilder builder, BaseBlockingCollection<string> collection, bool show)
            {
                foreach (string s in StringUtils.Split(builder.ToString(), true))
                {
                    if (s != string.Empty)
                    {
                        collection.Add(s);
                        if (show)
                            textBox.Add(s);
                    }
                }
            }

            // When any guard returns early, queued items stay in place for a later drain.
            if (DisposingOrDisposed)
                return;
            if (receivedText.Count == 0)
                return;
            if (textBox == null)
                return;
            if (textBox is IDisposableObject d && d.DisposingOrDisposed)
                return;

            StringBuilder debugSb = new StringBuilder();
            StringBuilder sb = new StringBuilder();

            while (true)
            {
                if (!receivedText.TryDequeue(out var item))
                    break;

                if (item.IsDebug)
                    debugSb.Append(item.Text);
                else
                    sb.Append(item.Text);
            }

            // Debug text is processed before general text, so within one drain the debug lines
            // appear above the general ones whatever their arrival order.
            Internal(debugSb, debugMessages, showDebug);
            Internal(sb, generalMessages, showGeneral);
        }

        private void WriteInternal(string text, OutputMessageKind kind, bool wait)
        {
            receivedText.Enqueue(new ReceivedTextItem(text, kind));

            if (wait)
            {
                BaseObject.Invoke(new Action(OnTextReceived));
            }
            else
            {
                App.AddBackgroundInvokeAction(new Action(OnTextReceived));
            }
        }

        /// <summary>
        /// Rebuilds from history with all debug lines first, then all general lines, each ending
        /// with a newline. The arrival order between the two kinds is therefore not kept, and with
        /// both hidden the box is emptied.
        /// </summary>
        private void ReloadText()
        {
            var sb = new StringBuilder();
            if (showDebug)
            {
                foreach (var s in debugMessages)
                    sb.AppendLine(s);
            }

            if (showGeneral)
            {
                foreach (var s in generalMessages)
                    sb.AppendLine(s);
            }

            textBox.SetText(sb.ToString());
        }
    }
}
