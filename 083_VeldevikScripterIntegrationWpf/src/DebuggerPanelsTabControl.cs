/*
 * Hosts the debugger's panels as tabs of a WPF TabControl. The constructor builds every panel once
 * through overridable factory methods and keeps them in a fixed array. UpdatePages then rebuilds
 * the tab items from that array, showing only the panels whose kind overlaps VisiblePanels.
 * Setting Debugger hands the same debugger to each panel. Every change of the selected tab is
 * reported through ActivePanelsChanged, so a listener can refresh whichever panel is now shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.Wpf;

namespace Veldevik.Scripter.Integration.Wpf
{
    [DesignerCategory("Code")]
    public class DebuggerPanelsTabControl : TabControl, IDebuggerPanels
    {
        /// <summary>
        /// Built once in the constructor and never replaced. Its order, with Output first and Find
        /// Results last, is the tab order, and hidden panels stay here with TabPage set to null.
        /// </summary>
        private readonly Panel[] panels;
        private IScriptDebuggerBase debugger;
        /// <summary>
        /// Starts as All, so a new control shows every tab.
        /// </summary>
        private DebuggerPanelKinds visiblePanels = DebuggerPanelKinds.All;

        public DebuggerPanelsTabControl()
        {
            // CreatePanels must run before UpdatePages, which reads the panels array. The
            // Create*Panel methods are virtual and called from here, so an override runs before a
            // derived class's constructor body and cannot rely on fields that body sets.
            panels = CreatePanels();
            UpdatePages();
        }

        public event EventHandler ActivePanelsChanged;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DebuggerPanelKinds VisiblePanels
        {
            get => visiblePanels;
            set
            {
                // Skipping an equal value avoids tearing down and recreating every tab item.
                if (visiblePanels == value)
                    return;
                visiblePanels = value;
                UpdatePages();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (ReferenceEquals(debugger, value))
                    return;

                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue, debugger);
            }
        }

        public Output Output { get; private set; }

        public Errors Errors { get; private set; }

        public Editor.Common.Wpf.FindResults FindResults { get; private set; }

        public Threads Threads { get; private set; }

        public Watches Watches { get; private set; }

        public Locals Locals { get; private set; }

        public CallStack CallStack { get; private set; }

        public Breakpoints Breakpoints { get; private set; }

        private TabItem SelectedTab
        {
            get => SelectedItem as TabItem;
            set => SelectedItem = value;
        }

        /// <summary>
        /// Tests the selected tab's panel kind against a flag mask, so passing several kinds ORed
        /// together returns true if any one of them is the selected tab. A tab must be selected.
        /// </summary>
        public bool IsPanelActive(DebuggerPanelKinds panel) =>
            (((Panel)SelectedTab.Tag).Kind & panel) != 0;

        public void FocusPanel(DebuggerPanelKinds panelKind)
        {
            // Matches Kind exactly, so panelKind must be a single kind. First throws
            // InvalidOperationException when no panel has that exact value, for example when given
            // a combined mask.
            SelectedTab = panels.First(x => x.Kind == panelKind).TabPage;
        }

        protected virtual Output CreateOutputPanel() => new Output();

        protected virtual Errors CreateErrorsPanel() => new Errors();

        protected virtual Editor.Common.Wpf.FindResults CreateFindResultsPanel() => 
            new Editor.Common.Wpf.FindResults();

        protected virtual Threads CreateThreadsPanel() => new Threads();

        protected virtual Watches CreateWatchesPanel() => new Watches();

        protected virtual Locals CreateLocalsPanel() => new Locals();

        protected virtual CallStack CreateCallStackPanel() => new CallStack();

        protected virtual Breakpoints CreateBreakpointsPanel() => new Breakpoints();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Raised before the base handler, so listeners hear about every selection change,
            // whether the user made it or FocusPanel did.
            ActivePanelsChanged?.Invoke(this, EventArgs.Empty);
            base.OnSelectionChanged(e);
        }

        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue,
            IScriptDebuggerBase newValue)
        {
            Breakpoints.Debugger = newValue;
            CallStack.Debugger = newValue;
            Output.Debugger = newValue;
            Locals.Debugger = newValue;
            Watches.Debugger = newValue;
            Errors.Debugger = newValue;
            Threads.Debugger = newValue;
        }

        private void UpdatePages()
        {
            void RemoveAllPages()
            {
                // Each control is detached from its old TabItem before the items are cleared, so
                // the same control can become the Content of a new TabItem, since a WPF element
                // has only one logical parent. TabPage is reset so that no panel keeps pointing at
                // a removed page.
                foreach (var page in Items.Cast<TabItem>())
                {
                    ((Panel)page.Tag).TabPage = null;
                    page.Content = null;
                }
                Items.Clear();
            }

            void AddPagesForVisiblePanels()
            {
                foreach (var panel in panels)
                {
                    // Kind is treated as a flag. With VisiblePanels = Output | Errors, only the
                    // Output and Errors panels get pages, in array order.
                    if ((panel.Kind & VisiblePanels) != 0)
                    {
                        var page = CreatePage(panel);
                        panel.TabPage = page;
                        Items.Add(page);
                    }
                }
            }

            TabItem CreatePage(Panel panel)
            {
                var page = new TabItem
                {
                    Header = panel.Name,
                    Tag = panel
                };
                page.Content = panel.Control;
                return page;
            }

            RemoveAllPages();
            AddPagesForVisiblePanels();
        }

        private Panel[] CreatePanels()
        {
            var panels = new List<Panel>();
            void AddPanel(string name, DebuggerPanelKinds kind, Control control)
            {
                panels.Add(new Panel(name, kind, control));
            }
            // Each call also stores the new control in the matching public property, so all those
            // properties are set once the constructor returns.
            AddPanel("Output", DebuggerPanelKinds.Output, Output = CreateOutputPanel());
            AddPanel("Breakpoints", DebuggerPanelKinds.Breakpoints, Breakpoints = CreateBreakpointsPanel());
            AddPanel("Call Stack", DebuggerPanelKinds.CallStack, CallStack = CreateCallStackPanel());
            AddPanel("Locals", DebuggerPanelKinds.Locals, Locals = CreateLocalsPanel());
            AddPanel("Watches", DebuggerPanelKinds.Watches, Watches = CreateWatchesPanel());
            AddPanel("Threads", DebuggerPanelKinds.Threads, Threads = CreateThreadsPanel());
            AddPanel("Errors", DebuggerPanelKinds.Errors, Errors = CreateErrorsPanel());
            AddPanel("Find Results", DebuggerPanelKinds.FindResults, FindResults = CreateFindResultsPanel());
            return panels.ToArray();
        }

        /// <summary>
        /// Pairs a panel control with its tab header text and its kind. TabPage points at the tab
        /// currently hosting the control, or is null while the panel is hidden.
        /// </summary>
        private class Panel
        {
            public Panel(string name, DebuggerPanelKinds kind, Control control)
            {
                Name = name;
                Kind = kind;
                Control = control;
            }

            public string Name { get; }

            public DebuggerPanelKinds Kind { get; }

            public Control Control { get; }

            public TabItem TabPage { get; set; }
        }
    }
}
