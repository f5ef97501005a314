using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Veldevik.Common;
using Veldevik.Common.Wpf;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// The debugger's breakpoints, sorted by file and line: a check box enables or disables one,
    /// the context menu deletes, toggles or navigates, double-click navigates. The list follows
    /// the debugger's breakpoint collection.
    /// </summary>
    public class Breakpoints : UserControl
    {
        private readonly ListView lvBreakpoints = new ListView { Name = "lvBreakpoints" };
        private readonly GridViewColumn chName = new GridViewColumn { Width = 500 };
        private readonly MenuItem miDeleteBreakpoint;
        private readonly MenuItem miDisableBreakpoint;
        private readonly MenuItem miGoToSourceCode;

        /// <summary>
        /// While above zero, changes come from this control itself and do not refill the list.
        /// </summary>
        private int updateCount;
        private IScriptDebuggerBase debugger;

        public Breakpoints()
        {
            chName.Header = StringConsts.ColumnHeaderName;
            chName.CellTemplate = CreateCellTemplate();
            lvBreakpoints.View = new GridView { Columns = { chName } };

            var menu = new ContextMenu();
            miDeleteBreakpoint = AddMenuItem(menu, StringConsts.DeleteBreakpointCaption, (o, e) => DeleteSelectedBreakpoints());
            miDisableBreakpoint = AddMenuItem(menu, StringConsts.DisableBreakpointCaption, (o, e) => ToggleSelectedBreakpoints());
            miGoToSourceCode = AddMenuItem(menu, StringConsts.GoToSourceCodeCaption, (o, e) => NavigateToBreakpoint());
            lvBreakpoints.ContextMenu = menu;
            lvBreakpoints.ContextMenuOpening += LvBreakpoints_ContextMenuOpening;
            lvBreakpoints.MouseDoubleClick += (o, e) => NavigateToBreakpoint();
            lvBreakpoints.KeyDown += (o, e) =>
            {
                if (e.Key == Key.Delete)
                    DeleteSelectedBreakpoints();
            };
            Content = lvBreakpoints;
        }

        public event EventHandler<BreakpointClickEventArgs> BreakpointClick;

        public event EventHandler<BreakpointChangedEventArgs> BreakpointStateChanged;

        public event EventHandler<BreakpointChangedEventArgs> BreakpointDeleted;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                    return;
                if (debugger != null)
                    debugger.Breakpoints.Changed -= Breakpoints_Changed;
                debugger = value;
                if (debugger != null)
                    debugger.Breakpoints.Changed += Breakpoints_Changed;
                UpdateList();
            }
        }

        [Browsable(false)]
        public Breakpoint SelectedBreakpoint => (lvBreakpoints.SelectedItem as BreakpointItem)?.Breakpoint;

        public void Clear()
        {
            if (Debugger == null)
                return;
            var removed = Debugger.Breakpoints.Breakpoints.ToList();
            ++updateCount;
            try
            {
                Debugger.Breakpoints.Clear();
            }
            finally
            {
                --updateCount;
            }

            UpdateList();
            if (removed.Count > 0)
                BreakpointDeleted?.Invoke(this, new BreakpointChangedEventArgs { Breakpoints = removed });
        }

        /// <summary>
        /// Refills the list from the debugger: path first, then numeric line.
        /// </summary>
        public virtual void UpdateList()
        {
            var items = new ObservableCollection<BreakpointItem>();
            if (Debugger != null)
            {
                var scopeResolutionService = Debugger.ScopeResolutionService;
                foreach (var breakpoint in Debugger.Breakpoints.Breakpoints.OrderBy(x => x.FilePath).ThenBy(x => x.LineNumber))
                {
                    string path = scopeResolutionService != null ? scopeResolutionService.GetRelativeFilePath(breakpoint.FilePath) : breakpoint.FilePath;
                    items.Add(new BreakpointItem(this, breakpoint, string.Format("file: {0} line: {1}", path, breakpoint.LineNumber)));
                }
            }

            lvBreakpoints.ItemsSource = items;
        }

        /// <summary>
        /// Removes the breakpoint at the line, or adds one there.
        /// </summary>
        public void Toggle(string file, int line)
        {
            if (Debugger == null)
                return;
            var breakpoint = Debugger.Breakpoints.Breakpoints.FirstOrDefault(x => x.FilePath == file && x.LineNumber == line);
            if (breakpoint != null)
                Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
            else
                Debugger.Breakpoints.AddBreakpoint(file, line);
            UpdateList();
        }

        public void Localize()
        {
            chName.Header = StringConsts.ColumnHeaderName;
            miDeleteBreakpoint.Header = StringConsts.DeleteBreakpointCaption;
            miDisableBreakpoint.Header = StringConsts.DisableBreakpointCaption;
            miGoToSourceCode.Header = StringConsts.GoToSourceCodeCaption;
        }

        private static MenuItem AddMenuItem(ContextMenu menu, string header, RoutedEventHandler click)
        {
            var item = new MenuItem { Header = header };
            item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        private static DataTemplate CreateCellTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(BreakpointItem.Enabled)) { Mode = BindingMode.TwoWay });
            check.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(BreakpointItem.Text)));
            panel.AppendChild(check);
            panel.AppendChild(text);
            return new DataTemplate { VisualTree = panel };
        }

        private void SetEnabled(Breakpoint breakpoint, bool enabled)
        {
            ++updateCount;
            try
            {
                breakpoint.Enabled = enabled;
            }
            finally
            {
                --updateCount;
            }

            BreakpointStateChanged?.Invoke(this, new BreakpointChangedEventArgs { Breakpoint = breakpoint });
        }

        private void NavigateToBreakpoint()
        {
            var breakpoint = SelectedBreakpoint;
            if (breakpoint != null)
                BreakpointClick?.Invoke(this, new BreakpointClickEventArgs { Breakpoint = breakpoint });
        }

        private void DeleteSelectedBreakpoints()
        {
            if (Debugger == null)
                return;
            var selected = lvBreakpoints.SelectedItems.OfType<BreakpointItem>().Select(x => x.Breakpoint).ToList();
            if (selected.Count == 0)
                return;

            if (selected.Count > 1)
            {
                Debugger.Breakpoints.RemoveBreakpoints(selected);
            }
            else if (!Debugger.Breakpoints.RemoveBreakpoint(selected[0]))
            {
                MessageBoxWpfHandler.Show(Window.GetWindow(this), StringConsts.BreakpointRemoveError, StringConsts.ErrorCaption);
                return;
            }

            UpdateList();
            BreakpointDeleted?.Invoke(this, selected.Count == 1
                ? new BreakpointChangedEventArgs { Breakpoint = selected[0] }
                : new BreakpointChangedEventArgs { Breakpoints = selected });
        }

        /// <summary>
        /// One new state for the whole selection: the inverse of the first selected breakpoint's.
        /// </summary>
        private void ToggleSelectedBreakpoints()
        {
            var selected = lvBreakpoints.SelectedItems.OfType<BreakpointItem>().ToList();
            if (selected.Count == 0)
                return;
            bool enable = !selected[0].Breakpoint.Enabled;
            foreach (var item in selected)
                item.Enabled = enable;
        }

        private void LvBreakpoints_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var breakpoint = SelectedBreakpoint;
            miDeleteBreakpoint.IsEnabled = miDisableBreakpoint.IsEnabled = breakpoint != null;
            miGoToSourceCode.IsEnabled = lvBreakpoints.SelectedItems.Count == 1;
            if (breakpoint != null)
                miDisableBreakpoint.Header = breakpoint.Enabled ? StringConsts.DisableBreakpointCaption : StringConsts.EnableBreakpointCaption;
        }

        private void Breakpoints_Changed(object sender, EventArgs e)
        {
            if (updateCount > 0)
                return;
            Dispatcher.BeginInvoke(new Action(UpdateList));
        }

        /// <summary>
        /// A row: the breakpoint's text and its Enabled state (bound to the row's check box).
        /// </summary>
        protected class BreakpointItem : INotifyPropertyChanged
        {
            private readonly Breakpoints owner;

            public BreakpointItem(Breakpoints owner, Breakpoint breakpoint, string text)
            {
                this.owner = owner;
                Breakpoint = breakpoint;
                Text = text;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public Breakpoint Breakpoint { get; }

            public string Text { get; }

            public bool Enabled
            {
                get => Breakpoint.Enabled;
                set
                {
                    if (Breakpoint.Enabled == value)
                        return;
                    owner.SetEnabled(Breakpoint, value);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
                }
            }
        }
    }
}
