/*
 * Shows the tracked debugger's threads in a list view and lets the user switch threads. SetThreads
 * turns each ThreadInfo into a row and stores the ThreadInfo in the row's Tag. SelectedThread,
 * double-click activation and the copy command all read it back from there. The Debugger setter
 * subscribes to resume and stop events, and both of them empty the list through the dispatcher.
 * Column and menu captions are applied on Loaded and again whenever Localize is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Threads pane.
    /// </summary>
    public partial class Threads : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when user clicks on thread.
        /// </summary>
        public event EventHandler<ThreadClickEventArgs> ThreadClick;

        private IScriptDebuggerBase debugger;

        /// <summary>
        /// Initializes a new instance of the <see cref="Threads"/> class.
        /// </summary>
        public Threads()
        {
            InitializeComponent();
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
                // Assigning the same debugger again does nothing, so handlers are never attached
                // twice and no change notification is raised.
                if (debugger != value)
                {
                    // Detaches from the previous debugger first, so its resume and stop events no
                    // longer clear this list.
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

                    RaisePropertyChanged(nameof(Debugger));
                }
            }
        }

        /// <summary>
        /// Gets information about the selected thread or null
        /// if no thread is selected.
        /// </summary>
        public ThreadInfo SelectedThread
        {
            get
            {
                // With several rows selected, SelectedItem is the first row in the selection, so
                // this describes only that row.
                var selected = lvThreads.SelectedItem;
                if (selected != null && selected is ListViewItemData)
                {
                    var tag = ((ListViewItemData)selected).Tag;
                    if (tag != null && tag is ThreadInfo)
                        return (ThreadInfo)tag;
                }

                // Returns null when nothing is selected or when the row's Tag does not hold a
                // ThreadInfo.
                return null;
            }
        }

        /// <summary>
        /// Sets the threads to display.
        /// </summary>
        /// <param name="threads">Array of threads to display.</param>
        public virtual void SetThreads(ThreadInfo[] threads)
        {
            // Read once per call, this is null when no debugger is set, and rows then show the
            // file path unchanged.
            var scopeResolutionService = debugger?.ScopeResolutionService;
            var data = new ObservableCollection<ListViewItemData>();
            // An empty array leaves an empty list bound, unlike ClearThreadsList, which unbinds
            // the list completely.
            foreach (ThreadInfo thread in threads)
            {
                ListViewItemData itemData = new ListViewItemData();
                // A thread with a file shows a relative path when a scope service exists, or else
                // the file as given. A thread without a file shows its Title instead.
                itemData.Name = thread.File != null ? scopeResolutionService != null
                    ? scopeResolutionService.GetRelativeFilePath(thread.File)
                    : thread.File : thread.Title;
                itemData.Id = thread.ThreadId.ToString();
                itemData.Scope = GetMethodName(thread);
                // Keeps the ThreadInfo itself so that selection, double-click and copy can get
                // back to the thread.
                itemData.Tag = thread;
                itemData.FontWeight = thread.IsActive ? FontWeights.Bold : FontWeights.Normal;
                // Threads without managed frames are grayed out, and the same CanActivateThread
                // test makes double-click ignore them.
                itemData.Foreground = CanActivateThread(thread) ? SystemColors.ControlTextBrush
                    : SystemColors.GrayTextBrush;
                data.Add(itemData);
            }

            // Each call binds a new collection, which replaces every earlier row instead of
            // merging with it.
            lvThreads.ItemsSource = data;
        }

        /// <summary>
        /// Localizes the control in runtime.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Clears the threads list.
        /// </summary>
        private void ClearThreadsList()
        {
            // Posted to the dispatcher so callers on any thread can use it, which means the list
            // is emptied later, not at once.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lvThreads.ItemsSource = null;
            }));
        }

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ClearThreadsList();
            }));
        }

        private void Debugger_ExecutionResumed(object sender, ExecutionResumedEventArgs e)
        {
            ClearThreadsList();
        }

        /// <summary>
        /// Returns an empty string when the thread has no file, no line or no scope service.
        /// Otherwise the service reports the method at that line and fills the argument list. For
        /// example, a method "Run" with arguments "a" and "b" becomes "Run(a, b)", and a method
        /// with no arguments stays "Run" without parentheses.
        /// </summary>
        private string GetMethodName(ThreadInfo thread)
        {
            var name = string.Empty;
            if (thread.File != null)
            {
                if (thread.Line != null)
                {
                    IList<string> arguments = new List<string>();
                    IScopeResolutionService scopeResolutionService = debugger?.ScopeResolutionService;
                    // The position passed uses X = 0 and Y = the thread's line number.
                    name = scopeResolutionService != null ? scopeResolutionService.GetMethodName(thread.File,
                        new System.Drawing.Point(0, thread.Line.Value), arguments, true,
                        true) : string.Empty;
                    string argumentString = string.Empty;
                    for (int i = 0; i < arguments.Count; i++)
                    {
                        // The first argument goes in bare, and each later one is prefixed with ",
                        // ".
                        argumentString += argumentString != string.Empty
                            ? string.Format(", {0}", arguments[i])
                            : arguments[i];
                    }

                    if (argumentString != string.Empty)
                        name += string.Format("({0})", argumentString);
                }
            }

            return name;
        }

        private void ThreadsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var thread = SelectedThread;
            // Rows that were grayed out by SetThreads cannot be activated.
            if (thread != null && CanActivateThread(thread))
            {
                // Listeners are notified before the debugger is asked to switch to the thread.
                if (ThreadClick != null)
                {
                    ThreadClick(this, new ThreadClickEventArgs { Thread = thread });
                }

                if (this.Debugger != null)
                {
                    this.Debugger.ActivateThread(thread.ThreadId);
                }
            }
        }

        private bool CanActivateThread(ThreadInfo thread)
        {
            return !thread.HasNoManagedFrames;
        }

        /// <summary>
        /// Row model for the list. SetThreads fills every property, and Tag carries the ThreadInfo
        /// back out.
        /// </summary>
        protected class ListViewItemData
        {
            public string Name { get; set; }

            public string Id { get; set; }

            public string Scope { get; set; }

            public FontWeight FontWeight { get; set; }

            public object Tag { get; set; }

            public System.Windows.Media.Brush Foreground { get; set; }
        }

        private void CopyContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Every selected row becomes a three-line block of title, ID and method, and a line
            // break separates the blocks. The clipboard is left untouched when nothing is
            // selected.
            if (lvThreads.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lvThreads.SelectedItems.Count; i++)
                {
                    ListViewItemData data = lvThreads.SelectedItems[i] as ListViewItemData;
                    if (data != null)
                    {
                        ThreadInfo threadInfo = (ThreadInfo)data.Tag;
                        if (threadInfo != null)
                        {
                            string str = string.Format("Title: {0} \r\n ID: {1} \r\n Method: {2}",
                                threadInfo.Title, threadInfo.ThreadId,
                                GetMethodName(threadInfo));
                            if (stringBuilder.Length > 0)
                                stringBuilder.AppendLine();
                            stringBuilder.Append(str);
                        }
                    }
                }

                Clipboard.SetText(stringBuilder.ToString());
            }
        }

        private void ThreadsListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Copy is enabled only when the first selected row holds a ThreadInfo.
            var b = SelectedThread != null;
            cmiCopy.IsEnabled = b;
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
            // Runs on Loaded and from Localize, so captions can be applied again after a change of
            // language.
            chName.Header = StringConsts.ColumnHeaderName;
            chID.Header = StringConsts.ColumnHeaderID;
            chScope.Header = StringConsts.ColumnHeaderScope;
            cmiCopy.Header = StringConsts.CopyCaption;                  
        }
    }
}
