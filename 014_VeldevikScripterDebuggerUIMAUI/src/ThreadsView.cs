/*
 * Shows the debugger's threads in a single-selection MAUI CollectionView, with a context menu that
 * copies or activates the selected thread. Each row shows an image, the name, the thread id and
 * the method scope. SetThreads clears the static ThreadList and refills it from ThreadInfo values.
 * When a debugger is set, its scope resolution service turns file paths into relative names and
 * builds a method name with parameters. Setting Debugger moves the ExecutionResumed and
 * DebuggingStopped subscriptions to the new debugger, and both events empty the list. Selection
 * reaches SelectedItem through a binding and SelectedIndex through the SelectionChanged handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Veldevik.Common;
using Veldevik.Scripter.Common;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Microsoft.Maui.Controls;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Represents the panel for displaying threads during debugging.
    /// </summary>
    public class ThreadsView : ContentView, IDebuggerThreadsPanel
    {
        /// <summary>
        /// Gets the list of threads.
        /// </summary>
        /// <value>A list of threads.</value>
        public static ObservableCollection<ThreadData> ThreadList { get; private set; } = new();

        /// <summary>
        /// Stays null until Debugger is set. While it is null, SetThreads uses raw file paths or
        /// titles as names, and GetMethodName returns an empty scope.
        /// </summary>
        private IScriptDebuggerBase? debugger;

        private readonly CollectionView ThreadsCollectionView;
        /// <summary>
        /// Backing fields for SelectedItem and SelectedIndex. Each is changed only through its
        /// property, so that PropertyChanged is raised.
        /// </summary>
        private ThreadData? selectedItem;
        private int? selectedIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadsView"/> class.
        /// </summary>
        public ThreadsView()
        {
            var menuFlyout = new MenuFlyout();
            menuFlyout.Add(new MenuFlyoutItem
            {
                Text = "Copy",
                Command = new Command(() =>
                {
                    CopyCommand();
                }),
            });

            menuFlyout.Add(new MenuFlyoutItem
            {
                Text = "Activate Thread",
                Command = new Command(() =>
                {
                    ActivateThreadCommand();
                }),
            });

            // A secondary-button tap selects the row under the pointer, so that the context menu's
            // Copy and Activate Thread act on the row that was right-clicked rather than on an
            // earlier selection.
            var tapGesture = new TapGestureRecognizer { Buttons = ButtonsMask.Secondary };
            // The handler reads ThreadsCollectionView only when a tap happens, and the constructor
            // has assigned the field by then.
            tapGesture.Tapped += (sender, e) =>
            {
                // The sender is the row's grid, whose binding context is the row's ThreadData. A
                // context of any other type leaves the selection unchanged.
                if (sender is View view)
                {
                    var threadData = view.BindingContext as ThreadData;
                    if (threadData != null)
                    {
                        ThreadsCollectionView.SelectedItem = threadData;
                    }
                }
            };

            // ItemsSource is the static ThreadList, so every ThreadsView instance shows the same
            // collection, and SetThreads or a clear on any instance changes all of them.
            ThreadsCollectionView = new CollectionView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var grid = new Grid
                    {
                        Padding = 5,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                        },
                    };

                    var idLabel = new Label { FontAttributes = FontAttributes.Bold };
                    idLabel.SetBinding(Label.TextProperty, static (ThreadData item) => item.Id);

                    var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
                    nameLabel.SetBinding(Label.TextProperty, static (ThreadData item) => item.Name);

                    var scopeLabel = new Label { FontAttributes = FontAttributes.Bold };
                    scopeLabel.SetBinding(Label.TextProperty, static (ThreadData item) => item.Scope);

                    var image = new Image
                    {
                        HeightRequest = 16,
                        WidthRequest = 16,
                        Aspect = Aspect.AspectFill,
                    };

                    image.SetBinding(Image.SourceProperty, static (ThreadData item) => item.ImageUrl);

                    // The image goes in column 0, followed by the name, id and scope labels in
                    // columns 1 to 3.
                    grid.Add(image);
                    grid.Add(nameLabel, 1, 0);
                    grid.Add(idLabel, 2, 0);
                    grid.Add(scopeLabel, 3, 0);

                    // The same recognizer instance is added to every row that the template
                    // creates.
                    grid.GestureRecognizers.Add(tapGesture);

                    return grid;
                }),
                ItemsSource = ThreadList,
            };

            FlyoutBase.SetContextFlyout(ThreadsCollectionView, menuFlyout);

            // Binds the list's selection to this view's SelectedItem property, with the property
            // named by path and this view as the binding source.
            ThreadsCollectionView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", source: this));
            ThreadsCollectionView.SelectionChanged += OnSelectionChanged;
            ThreadsCollectionView.SelectionMode = SelectionMode.Single;

            var grid = new Grid();
            grid.Children.Add(ThreadsCollectionView);
            this.Content = grid;
        }

        /// <summary>
        /// Occurs when a user clicks the thread.
        /// </summary>
        public event EventHandler<ThreadClickEventArgs>? ThreadClick;

        /// <summary>
        /// Gets or sets the debugger used in this control.
        /// </summary>
        /// <value>The debugger.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                // Assigning the same instance does nothing: the subscriptions stay as they are and
                // OnDebuggerChanged is not called.
                if (debugger != value)
                {
                    // Unsubscribe from the previous debugger events
                    if (debugger is not null)
                    {
                        // Unsubscribing first stops a replaced debugger from clearing the list
                        // after it is no longer in use.
                        debugger.ExecutionResumed -= Debugger_ExecutionResumed;
                        debugger.DebuggingStopped -= Debugger_DebuggingStopped;
                    }

                    var oldValue = debugger;
                    debugger = value;

                    // Subscribe to new debugger events
                    if (debugger is not null)
                    {
                        debugger.ExecutionResumed += Debugger_ExecutionResumed;
                        debugger.DebuggingStopped += Debugger_DebuggingStopped;
                    }

                    // Called after the new subscriptions are in place, with both the old and the
                    // new debugger.
                    OnDebuggerChanged(oldValue, debugger);
                }
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        public ThreadInfo? SelectedThread
        {
            get
            {
                // Reads the list control directly rather than the selectedItem field. It returns
                // null when nothing is selected or when the selection is not a ThreadData.
                if (ThreadsCollectionView.SelectedItem is
                    ThreadData selectedItem)
                    return selectedItem.Thread;
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the index of the currently selected item in the threads list.
        /// </summary>
        /// <value>
        /// The index of the current selected item.
        /// </value>
        public int? SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                // The change check keeps PropertyChanged from being raised for repeated
                // assignments of the same value.
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the current selected item of the threads list.
        /// </summary>
        /// <value>
        /// The current selected item.
        /// </value>
        public ThreadData? SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Sets the thread list.
        /// </summary>
        /// <param name="threads">The list of threads to set.</param>
        public virtual void SetThreads(ThreadInfo[] threads)
        {
            // Clearing first makes the list hold exactly the given threads, so an empty array
            // leaves it empty.
            ClearThreadsList();

            var scopeResolutionService = this.debugger?.ScopeResolutionService;

            foreach (var t in threads)
            {
                // The name is the file made relative when possible, the raw file otherwise, and
                // the thread title when there is no file. ImageUrl is not set here.
                var threadData = new ThreadData
                {
                    Thread = t,
                    Name = t.File != null ? scopeResolutionService != null ? scopeResolutionService.GetRelativeFilePath(
                        t.File)
                    : t.File :
                        t.Title,
                    Id = t.ThreadId,
                    Scope = GetMethodName(t),
                };
                // Threads are added one at a time, so the collection raises a change notification
                // for each one.
                ThreadList.Add(threadData);
            }
        }

        /// <summary>
        /// Localizes strings used in this control using the default string localizer.
        /// </summary>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// This method is called when <see cref="Debugger"/> has been changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldValue, IScriptDebuggerBase? newValue)
        {
        }

        private void ClearThreadsList()
        {
            ThreadList.Clear();
        }

        /// <summary>
        /// The list is emptied whenever debugging stops or execution resumes, and only the next
        /// SetThreads call fills it again.
        /// </summary>
        private void Debugger_DebuggingStopped(object? sender, DebuggingStoppedEventArgs e)
        {
            ClearThreadsList();
        }

        private void Debugger_ExecutionResumed(object? sender, ExecutionResumedEventArgs e)
        {
            ClearThreadsList();
        }

        private string GetMethodName(ThreadInfo thread)
        {
            // Returns an empty string when the thread has no file or no line, when no debugger or
            // scope resolution service is set, or when that service returns null.
            string methodName = string.Empty;

            if (thread.File != null)
            {
                if (thread.Line != null)
                {
                    IList<string> parameters = new List<string>();

                    var scopeResolutionService = this.debugger?.ScopeResolutionService;
                    // The line number is passed as the Y of a point whose X is 0. The parameters
                    // list starts empty and receives whatever the service adds to it.
                    methodName = scopeResolutionService?.GetMethodName(thread.File, new System.Drawing.Point(0, (int)thread.Line), parameters, true, true) ?? string.Empty;

                    // The parameters are joined with ", " and appended in parentheses only if
                    // there are any. For example, "Run" with "int a" and "string b" gives "Run(int
                    // a, string b)", while "Run" with no parameters stays "Run".
                    var parameterText = string.Empty;
                    foreach (var parameter in parameters)
                        parameterText += parameterText != string.Empty ?
                            string.Format(", {0}", parameter) : parameter;
                    if (parameterText != string.Empty)
                        methodName += string.Format("({0})", parameterText);
                }
            }

            return methodName;
        }

        private bool CanActivateThread(ThreadInfo thread)
        {
            // Threads flagged as having no managed frames cannot be activated, and the Activate
            // Thread menu item then does nothing.
            return !thread.HasNoManagedFrames;
        }

        private void CopyCommand()
        {
            var copyText = new System.Text.StringBuilder();
            // Nothing is put on the clipboard when there is no selection; items that are not
            // ThreadData, or have no Thread, are skipped.
            // The list is in single selection mode, where SelectedItems stays empty: the selection is SelectedItem.
            IList<object> selectedItems = ThreadsCollectionView.SelectedItem is null ? new List<object>() : new List<object> { ThreadsCollectionView.SelectedItem };
            if (selectedItems.Count > 0)
            {
                for (var i = 0; i < selectedItems.Count; i++)
                {
                    var threadData = selectedItems[i] as ThreadData;
                    if (threadData != null)
                    {
                        var thread = threadData.Thread;
                        if (thread != null)
                        {
                            // Each line is StringConsts.ThreadCode filled with the thread title,
                            // the thread id and the scope that GetMethodName builds.
                            var s = string.Format(StringConsts.ThreadCode, thread.Title, thread.ThreadId, GetMethodName(thread));
                            // A line break is added only between entries, so the copied text never
                            // ends with one.
                            if (copyText.Length > 0)
                            {
                                copyText.AppendLine();
                            }

                            copyText.Append(s);
                        }
                    }
                }

                global::MitaVo.Clipboard.SetText(copyText.ToString());
            }
        }

        private void ActivateThreadCommand()
        {
            var thread = SelectedThread;
            if (thread is not null)
            {
                if (CanActivateThread(thread))
                {
                    // ThreadClick is raised before the debugger is asked to switch, so its
                    // handlers run even if ActivateThread then throws.
                    ThreadClick?.Invoke(
                        this,
                        new ThreadClickEventArgs()
                        {
                            Thread = thread,
                        });
                    // Any exception from ActivateThread is caught and discarded, so it never
                    // leaves the menu command.
                    try
                    {
                        Debugger?.ActivateThread(thread.ThreadId);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void LoadFromResource()
        {
        }

        private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Keeps SelectedIndex in step with the list. For example, selecting the third thread
            // gives 2, and clearing the selection or selecting a non-ThreadData item gives null.
            var selectedItem = e.CurrentSelection.FirstOrDefault() as ThreadData;
            if (selectedItem != null)
                SelectedIndex = ThreadList.IndexOf(selectedItem);
            else
                SelectedIndex = null;
        }
    }
}
