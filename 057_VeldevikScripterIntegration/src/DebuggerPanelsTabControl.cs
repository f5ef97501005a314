/*
 * Shows the debugger's tool windows as tab pages of this TabControl. The constructor builds one
 * Panel record per tool window through overridable factory methods. UpdatePages then rebuilds the
 * tabs so that only the kinds set in VisiblePanels appear, always in a fixed order. Each page
 * holds its Panel in Tag and each Panel points back to its current page, which is how
 * IsPanelActive and FocusPanel find them. Setting Debugger passes the same debugger to the panels,
 * and changing the selected tab raises ActivePanelsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Veldevik.Common;
using Veldevik.Editor.Common;
using Veldevik.Scripter.Debugger.UI;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Integration;

namespace Veldevik.Scripter.Integration
{
    [DesignerCategory("Code")]
    public class DebuggerPanelsTabControl : TabControl, IDebuggerPanels
    {
        /// <summary>
        /// Created once and never replaced; pages come and go when VisiblePanels changes, but the
        /// panel controls stay.
        /// </summary>
        private readonly Panel[] panels;
        
        private IScriptDebuggerBase debugger;
        
        /// <summary>
        /// Bit flags; a panel is shown when its kind overlaps this value.
        /// </summary>
        private DebuggerPanelKinds visiblePanels = DebuggerPanelKinds.All;

        public DebuggerPanelsTabControl()
        {
            // The virtual factory methods run inside this constructor, so an override runs before
            // a derived class's constructor body. The panels must exist before UpdatePages reads
            // them.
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
                if (visiblePanels == value)
                {
                    return;
                }

                visiblePanels = value;
                UpdatePages();
            }
        }

        [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                {
                    return;
                }

                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue, debugger);
            }
        }

        public Output Output { get; private set; }

        public Errors Errors { get; private set; }

        public FindResults FindResults { get; private set; }

        public Threads Threads { get; private set; }

        public Watches Watches { get; private set; }

        public Locals Locals { get; private set; }

        public CallStack CallStack { get; private set; }

        public Breakpoints Breakpoints { get; private set; }

        public bool IsPanelActive(DebuggerPanelKinds panel)
        {
            // Uses a flag test, so passing several kinds returns true if any of them is selected.
            // SelectedTab must not be null, so at least one page has to be visible.
            return (((Panel)SelectedTab.Tag).Kind & panel) != 0;
        }

        public void FocusPanel(DebuggerPanelKinds panelKind)
        {
            // Compares kinds for equality, so a combined flag value matches no panel and First
            // throws InvalidOperationException.
            SelectedTab = panels.First(x => x.Kind == panelKind).TabPage;
        }
        
        protected virtual Output CreateOutputPanel()
        {
            return new Output();
        }
        
        protected virtual Errors CreateErrorsPanel()
        {
            return new Errors();
        }

        protected virtual FindResults CreateFindResultsPanel()
        {
            return new FindResults();
        }

        protected virtual Threads CreateThreadsPanel()
        {
            return new Threads();
        }

        protected virtual Watches CreateWatchesPanel()
        {
            return new Watches();
        }

        protected virtual Locals CreateLocalsPanel()
        {
            return new Locals();
        }

        protected virtual CallStack CreateCallStackPanel()
        {
            return new CallStack();
        }

        protected virtual Breakpoints CreateBreakpointsPanel()
        {
            return new Breakpoints();
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Raised before the base call, so these handlers run before SelectedIndexChanged
            // subscribers.
            ActivePanelsChanged?.Invoke(this, EventArgs.Empty);
            base.OnSelectedIndexChanged(e);
        }

        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            // Panels get the new debugger whether or not they are shown, because they outlive
            // their pages.
            Breakpoints.Debugger = newValue;
            CallStack.Debugger = newValue;
            Output.Debugger = newValue;
            ((VariablesEvaluationControlBase)Locals).Debugger = newValue;
            ((VariablesEvaluationControlBase)Watches).Debugger = newValue;
            Errors.Debugger = newValue;
            Threads.Debugger = newValue;
        }

        private void UpdatePages()
        {
            void RemoveAllPages()
            {
                // Controls.Clear detaches the panel control from the old page so it can be placed
                // on a new one, and the control itself is kept. TabPages is cleared only after the
                // loop, so the collection is not changed while it is being enumerated.
                var oldPages = TabPages.Cast<TabPage>().ToArray();
                foreach (var page in oldPages)
                {
                    ((Panel)page.Tag).TabPage = null;
                    page.Controls.Clear();
                }

                TabPages.Clear();
                foreach (var page in oldPages)
                {
                    page.Dispose();
                }
            }

            void AddPagesForVisiblePanels()
            {
                foreach (var panel in panels)
                {
                    // Example: with VisiblePanels = Locals | Output, only the Output and Locals
                    // tabs are added, in that order, because the order comes from the panels array
                    // and not from the flags.
                    if ((panel.Kind & VisiblePanels) != 0)
                    {
                        var page = CreatePage(panel);
                        panel.TabPage = page;
                        TabPages.Add(page);
                    }
                }
            }

            TabPage CreatePage(Panel panel)
            {
                // The tab title is the display name given in CreatePanels.
                var result = new TabPage(panel.Name)
                {
                    Tag = panel,
                };
                result.Controls.Add(panel.Control);
                panel.Control.Dock = DockStyle.Fill;
                return result;
            }
            
            // Removing all pages first clears every back-reference, so panels that stay hidden end
            // up with a null TabPage.
            RemoveAllPages();
            AddPagesForVisiblePanels();
        }

        private Panel[] CreatePanels()
        {
            var panels = new List<Panel>();
            void Add(string name, DebuggerPanelKinds kind, Control control)
            {
                panels.Add(new Panel(name, kind, control));
            }

            // The order of these calls sets the tab order. Each call also stores the created
            // control in its public property.
            Add("Output", DebuggerPanelKinds.Output, Output = CreateOutputPanel());
            Add("Breakpoints", DebuggerPanelKinds.Breakpoints, Breakpoints = CreateBreakpointsPanel());
            Add("Call Stack", DebuggerPanelKinds.CallStack, CallStack = CreateCallStackPanel());
            Add("Locals", DebuggerPanelKinds.Locals, Locals = CreateLocalsPanel());
            Add("Watches", DebuggerPanelKinds.Watches, Watches = CreateWatchesPanel());
            Add("Threads", DebuggerPanelKinds.Threads, Threads = CreateThreadsPanel());
            Add("Errors", DebuggerPanelKinds.Errors, Errors = CreateErrorsPanel());
            Add("Find Results", DebuggerPanelKinds.FindResults, FindResults = CreateFindResultsPanel());

            return panels.ToArray();
        }

        /// <summary>
        /// Links a tool window's display name, kind flag and control to the page that currently
        /// shows it.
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
            
            /// <summary>
            /// Null while the panel is hidden.
            /// </summary>
            public TabPage TabPage { get; set; }
        }
    }
}
