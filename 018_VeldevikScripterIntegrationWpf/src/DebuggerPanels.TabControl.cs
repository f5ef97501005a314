namespace Veldevik.Scripter.Integration.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;

    using Errors = Veldevik.Scripter.Debugger.UI.Wpf.Errors;
    using FindResults = Veldevik.Editor.Common.Wpf.FindResults;
    using Output = Veldevik.Scripter.Debugger.UI.Wpf.Output;
    using Threads = Veldevik.Scripter.Debugger.UI.Wpf.Threads;
    using VariablesEvaluationControlBase = Veldevik.Scripter.Debugger.UI.Wpf.VariablesEvaluationControlBase;
    using Watches = Veldevik.Scripter.Debugger.UI.Wpf.Watches;

    /// <summary>
    /// Provides a TabControl implementation of <see cref="IDebuggerPanels"/>.
    /// </summary>
    [DesignerCategory("Code")]
    public class DebuggerPanelsTabControl : TabControl, IDebuggerPanels
    {
        private readonly Panel[] panels;

        private DebuggerPanelKinds visiblePanels = DebuggerPanelKinds.All;

        private Veldevik.Scripter.Debugger.IScriptDebuggerBase debugger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebuggerPanelsTabControl" /> class.
        /// </summary>
        public DebuggerPanelsTabControl()
        {
            // The virtual Create*Panel factories run here from the base constructor, before any
            // derived constructor body, so an override must not depend on state the derived class
            // sets up itself.
            this.panels = this.CreatePanels();
            this.UpdatePages();
        }

        /// <inheritdoc/>
        public event EventHandler ActivePanelsChanged;

        /// <inheritdoc/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DebuggerPanelKinds VisiblePanels
        {
            get => this.visiblePanels;

            set
            {
                // An equal value returns early, which avoids rebuilding every tab for no change.
                if (this.visiblePanels == value)
                {
                    return;
                }

                this.visiblePanels = value;
                this.UpdatePages();
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Veldevik.Scripter.Debugger.IScriptDebuggerBase Debugger
        {
            get => this.debugger;

            set
            {
                // Reference equality means an identical instance skips the notification, while a
                // distinct object that compares equal is still passed on to every panel.
                if (ReferenceEquals(this.debugger, value))
                {
                    return;
                }

                var oldValue = this.debugger;
                this.debugger = value;

                this.OnDebuggerChanged(oldValue, this.debugger);
            }
        }

        /// <inheritdoc/>
        public Output Output { get; private set; }

        /// <inheritdoc/>
        public Errors Errors { get; private set; }

        /// <inheritdoc/>
        public FindResults FindResults { get; private set; }

        /// <inheritdoc/>
        public Threads Threads { get; private set; }

        /// <inheritdoc/>
        public Watches Watches { get; private set; }

        /// <inheritdoc/>
        public Debugger.UI.Wpf.Locals Locals { get; private set; }

        /// <inheritdoc/>
        public Debugger.UI.Wpf.CallStack CallStack { get; private set; }

        /// <inheritdoc/>
        public Debugger.UI.Wpf.Breakpoints Breakpoints { get; private set; }

        private TabItem SelectedTab
        {
            get => this.SelectedItem as TabItem;

            set => this.SelectedItem = value;
        }

        /// <inheritdoc/>
        public bool IsPanelActive(DebuggerPanelKinds panel)
        {
            var item = this.SelectedTab?.Tag as Panel;
            // This is a flag test, so passing several kinds ORed together returns true when any
            // one of them is the selected panel. A value of zero always gives false, as does an
            // empty selection.
            return item != null && (item.Kind & panel) != 0;
        }

        /// <inheritdoc/>
        public void FocusPanel(DebuggerPanelKinds panelKind)
        {
            // Uses First, so this throws InvalidOperationException when no panel's Kind equals
            // panelKind exactly, including a combined flag value. A panel that VisiblePanels hides
            // has a null TabPage, and selecting null clears the selection instead of showing it.
            this.SelectedTab = this.panels.First(x => x.Kind == panelKind).TabPage;
        }

        /// <summary>
        /// Creates the panel that reflects the debugger's output.
        /// </summary>
        /// <returns>A panel that reflects the debugger's output.</returns>
        protected virtual Output CreateOutputPanel()
        {
            return new Output();
        }

        /// <summary>
        /// Creates the panel that shows script engine errors.
        /// </summary>
        /// <returns>A panel that shows script engine errors.</returns>
        protected virtual Errors CreateErrorsPanel()
        {
            return new Errors();
        }

        /// <summary>
        /// Creates the panel that shows find results.
        /// </summary>
        /// <returns>A panel that shows find results.</returns>
        protected virtual FindResults CreateFindResultsPanel()
        {
            return new FindResults();
        }

        /// <summary>
        /// Creates the panel that shows current debugger threads.
        /// </summary>
        /// <returns>A panel that shows current debugger threads.</returns>
        protected virtual Threads CreateThreadsPanel()
        {
            return new Threads();
        }

        /// <summary>
        /// Creates the panel that shows watched values.
        /// </summary>
        /// <returns>A panel that shows watched values.</returns>
        protected virtual Watches CreateWatchesPanel()
        {
            return new Watches();
        }

        /// <summary>
        /// Creates the panel that shows local variable values.
        /// </summary>
        /// <returns>A panel that shows local variable values.</returns>
        protected virtual Debugger.UI.Wpf.Locals CreateLocalsPanel()
        {
            return new Debugger.UI.Wpf.Locals();
        }

        /// <summary>
        /// Creates the panel that shows the current call stack.
        /// </summary>
        /// <returns>A panel that shows the current call stack.</returns>
        protected virtual Debugger.UI.Wpf.CallStack CreateCallStackPanel()
        {
            return new Debugger.UI.Wpf.CallStack();
        }

        /// <summary>
        /// Creates the panel that shows the current breakpoints.
        /// </summary>
        /// <returns>A panel that shows the current breakpoints.</returns>
        protected virtual Debugger.UI.Wpf.Breakpoints CreateBreakpointsPanel()
        {
            return new Debugger.UI.Wpf.Breakpoints();
        }

        /// <inheritdoc/>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Listeners are told before the base raises SelectionChanged, and SelectedItem already
            // holds the new tab, so IsPanelActive answers for the new selection.
            this.ActivePanelsChanged?.Invoke(this, EventArgs.Empty);
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="Debugger"/> property change event.
        /// </summary>
        /// <param name="oldValue">The old value of the <see cref="Debugger"/> property.</param>
        /// <param name="newValue">The new value of the <see cref="Debugger"/> property.</param>
        protected virtual void OnDebuggerChanged(Veldevik.Scripter.Debugger.IScriptDebuggerBase oldValue, Veldevik.Scripter.Debugger.IScriptDebuggerBase newValue)
        {
            // FindResults gets no debugger, so every other panel is updated but that one is left
            // as it is.
            this.Breakpoints.Debugger = newValue;
            this.CallStack.Debugger = newValue;
            this.Output.Debugger = newValue;
            this.Locals.Debugger = newValue;
            this.Watches.Debugger = newValue;
            this.Errors.Debugger = newValue;
            this.Threads.Debugger = newValue;
        }

        private void UpdatePages()
        {
            void RemoveAllPages()
            {
                // This enumerates Items without changing it and clears only once the loop is done,
                // because editing the collection mid-loop would break the enumeration.
                foreach (var page in this.Items.Cast<TabItem>())
                {
                    // Each page's Tag always holds the Panel that CreatePage put there, so this
                    // cast holds for every item this control added.
                    var panel = (DebuggerPanelsTabControl.Panel)page.Tag;
                    // Clearing TabPage lets FocusPanel on a hidden panel select nothing, and
                    // clearing Content detaches the panel control so a new TabItem can host it
                    // later.
                    panel.TabPage = null;
                    page.Content = null;
                }

                this.Items.Clear();
            }

            void AddPagesForVisiblePanels()
            {
                foreach (var panel in this.panels)
                {
                    // Any overlap with the mask counts, so with VisiblePanels of Locals | Watches
                    // only those two pages are added, and with zero the control ends up with no
                    // tabs.
                    if ((panel.Kind & this.VisiblePanels) != 0)
                    {
                        var page = CreatePage(panel);
                        panel.TabPage = page;
                        // Pages follow the order of the panels array, not the order of the flags
                        // in VisiblePanels.
                        this.Items.Add(page);
                    }
                }
            }

            TabItem CreatePage(Panel panel)
            {
                return new TabItem()
                {
                    Header = panel.Name,
                    Tag = panel,
                    Content = panel.Control,
                };
            }

            // Every change rebuilds the full set of tabs, so the tab that was selected before a
            // change is not kept.
            RemoveAllPages();
            AddPagesForVisiblePanels();
        }

        /// <summary>
        /// Panels are built once for the lifetime of the control. Hiding a panel removes only its
        /// tab, so each panel keeps its state while hidden.
        /// </summary>
        private Panel[] CreatePanels()
        {
            var panels = new List<Panel>();
            void AddPanel(string name, DebuggerPanelKinds kind, Control control) => panels.Add(new Panel(name, kind, control));

            // Each assignment sets the public property and yields the new control in one step, so
            // each property and its entry in the array refer to the same instance.
            AddPanel("Output", DebuggerPanelKinds.Output, this.Output = this.CreateOutputPanel());
            AddPanel("Breakpoints", DebuggerPanelKinds.Breakpoints, this.Breakpoints = this.CreateBreakpointsPanel());
            AddPanel("Call Stack", DebuggerPanelKinds.CallStack, this.CallStack = this.CreateCallStackPanel());
            AddPanel("Locals", DebuggerPanelKinds.Locals, this.Locals = this.CreateLocalsPanel());
            AddPanel("Watches", DebuggerPanelKinds.Watches, this.Watches = this.CreateWatchesPanel());
            AddPanel("Threads", DebuggerPanelKinds.Threads, this.Threads = this.CreateThreadsPanel());
            AddPanel("Errors", DebuggerPanelKinds.Errors, this.Errors = this.CreateErrorsPanel());
            AddPanel("Find Results", DebuggerPanelKinds.FindResults, this.FindResults = this.CreateFindResultsPanel());

            return panels.ToArray();
        }

        /// <summary>
        /// This pairs a panel's control with its header text and kind. TabPage is non-null only
        /// while that panel's kind is included in VisiblePanels.
        /// </summary>
        private class Panel
        {
            public Panel(string name, DebuggerPanelKinds kind, Control control)
            {
                this.Name = name;
                this.Kind = kind;
                this.Control = control;
            }

            public string Name { get; }

            public DebuggerPanelKinds Kind { get; }

            public Control Control { get; }

            public TabItem TabPage { get; set; }
        }
    }
}
