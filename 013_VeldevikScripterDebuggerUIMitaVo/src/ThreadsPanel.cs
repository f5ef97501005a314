using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Veldevik.Common;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Lists the threads of the debugged script; double-clicking a thread raises ThreadClick and
    /// asks the debugger to make it the active thread.
    /// </summary>
    public class ThreadsPanel : Panel, IDebuggerThreadsPanel
    {
        private readonly ListView threadsListView = new()
        {
            View = ListViewView.Details,
            HasBorder = false,
        };

        private readonly ListViewColumn columnName = new(StringConsts.ColumnHeaderName)
        {
            WidthMode = ListViewColumnWidthMode.FixedInPercent,
            Width = 35,
        };

        private readonly ListViewColumn columnId = new(StringConsts.ColumnHeaderID)
        {
            WidthMode = ListViewColumnWidthMode.FixedInPercent,
            Width = 15,
        };

        private readonly ListViewColumn columnScope = new(StringConsts.ColumnHeaderScope)
        {
            WidthMode = ListViewColumnWidthMode.FixedInPercent,
            Width = 50,
        };

        private readonly ContextMenuStrip contextMenu = new();
        private readonly MenuItem cmiCopy = new();
        private IScriptDebuggerBase? debugger;

        public ThreadsPanel()
        {
            Layout = LayoutStyle.Vertical;
            threadsListView.VerticalAlignment = VerticalAlignment.Fill;
            threadsListView.Parent = this;
            threadsListView.Columns.Add(columnName);
            threadsListView.Columns.Add(columnId);
            threadsListView.Columns.Add(columnScope);
            threadsListView.ContextMenuStrip = contextMenu;
            contextMenu.Add(cmiCopy);
            contextMenu.Opening += OnContextMenuOpening;
            cmiCopy.Click += OnCopyClick;
            threadsListView.MouseDoubleClick += OnThreadsListViewDoubleClick;
            LoadFromResource();
        }

        public event EventHandler<ThreadClickEventArgs>? ThreadClick;

        public ListView ThreadsListView => threadsListView;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                    return;

                if (debugger != null)
                {
                    debugger.ExecutionResumed -= OnDebuggerExecutionResumed;
                    debugger.DebuggingStopped -= OnDebuggerDebuggingStopped;
                }

                debugger = value;

                if (debugger != null)
                {
                    debugger.ExecutionResumed += OnDebuggerExecutionResumed;
                    debugger.DebuggingStopped += OnDebuggerDebuggingStopped;
                }
            }
        }

        [Browsable(false)]
        public ThreadInfo? SelectedThread
        {
            get
            {
                if (threadsListView.SelectedItems.Count > 0)
                    return threadsListView.SelectedItems[0].Tag as ThreadInfo;
                return null;
            }
        }

        public virtual void SetThreads(ThreadInfo[] threads)
        {
            threadsListView.BeginUpdate();
            try
            {
                threadsListView.Items.Clear();
                var scopeResolver = debugger?.ScopeResolutionService;
                foreach (var thread in threads)
                {
                    // The first column shows the title when the thread has no file, else the file
                    // path, made relative when a scope resolver is there.
                    var item = new ListViewItem(new[]
                    {
                        thread.File == null ? thread.Title :
                            scopeResolver != null ? scopeResolver.GetRelativeFilePath(thread.File) : thread.File,
                        thread.ThreadId.ToString(),
                        GetMethodName(thread),
                    })
                    {
                        // The active thread is marked with the first image.
                        ImageIndex = thread.IsActive ? 0 : -1,
                        Tag = thread,
                    };
                    threadsListView.Items.Add(item);
                }
            }
            finally
            {
                threadsListView.EndUpdate();
            }
        }

        public virtual void RunActivateThreadCommand()
        {
            var thread = SelectedThread;

            // Threads without managed frames can't be activated.
            if (thread == null || thread.HasNoManagedFrames)
                return;

            // ThreadClick is raised before the debugger is asked to activate the thread.
            ThreadClick?.Invoke(this, new ThreadClickEventArgs { Thread = thread });
            Debugger?.ActivateThread(thread.ThreadId);
        }

        public virtual void RunCopyCommand()
        {
            var sb = new StringBuilder();
            foreach (var item in threadsListView.SelectedItems)
            {
                if (item.Tag is ThreadInfo thread)
                {
                    if (sb.Length > 0)
                        sb.AppendLine();
                    sb.Append(string.Format(StringConsts.ThreadCode, thread.Title, thread.ThreadId, GetMethodName(thread)));
                }
            }

            if (sb.Length > 0)
                Clipboard.SetText(sb.ToString());
        }

        public void Localize() => LoadFromResource();

        private string GetMethodName(ThreadInfo thread)
        {
            var scopeResolver = debugger?.ScopeResolutionService;
            if (thread.File == null || thread.Line == null || scopeResolver == null)
                return string.Empty;

            var parameters = new List<string>();
            string result = scopeResolver.GetMethodName(thread.File, new Point(0, thread.Line.Value), parameters, true, true);
            if (parameters.Count > 0)
                result += string.Format("({0})", string.Join(", ", parameters));
            return result;
        }

        private void ClearThreadsList()
        {
            BaseObject.Invoke(() => threadsListView.Items.Clear());
        }

        private void OnDebuggerExecutionResumed(object? sender, ExecutionResumedEventArgs e)
        {
            ClearThreadsList();
        }

        private void OnDebuggerDebuggingStopped(object? sender, DebuggingStoppedEventArgs e)
        {
            ClearThreadsList();
        }

        private void OnThreadsListViewDoubleClick(object? sender, EventArgs e)
        {
            RunActivateThreadCommand();
        }

        private void OnCopyClick(object? sender, EventArgs e)
        {
            RunCopyCommand();
        }

        private void OnContextMenuOpening(object? sender, CancelEventArgs e)
        {
            cmiCopy.Enabled = SelectedThread != null;
        }

        private void LoadFromResource()
        {
            columnName.Title = StringConsts.ColumnHeaderName;
            columnId.Title = StringConsts.ColumnHeaderID;
            columnScope.Title = StringConsts.ColumnHeaderScope;
            cmiCopy.Text = StringConsts.CopyCaption;
        }
    }
}
