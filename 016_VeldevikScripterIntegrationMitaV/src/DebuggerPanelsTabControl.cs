using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using MitaVo;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using OutputPanel = Veldevik.Scripter.Debugger.UI.MitaVo.OutputPanel;
using ErrorsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.ErrorsPanel;
using FindResultsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.FindResultsPanel;
using ThreadsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.ThreadsPanel;
using WatchesPanel = Veldevik.Scripter.Debugger.UI.MitaVo.WatchesPanel;
using LocalsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.LocalsPanel;
using CallStackPanel = Veldevik.Scripter.Debugger.UI.MitaVo.CallStackPanel;
using BreakpointsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.BreakpointsPanel;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// A tab control that contains debugger panels as tabs(or pages).
    /// </summary>
    /// <remarks>
    /// <see cref="DebuggerPanelsTabControl"/> is designer-friendly. It contains a set of <see
    /// cref="DebuggerPanelKinds.All"/> panels that are set visible by default. You can change
    /// this behavior by setting different value to <see cref="VisiblePanels"/> property.
    /// Type the desired flags separated by comma(e.g. Output|Breakpoint) in order to have a
    /// corresponding values set.
    /// </remarks>
    [DesignerCategory("Code")]
    public class DebuggerPanelsTabControl : TabControl, IDebuggerPanels
    {
        /// <summary>
        /// The panel list is built once in the constructor and never rebuilt; changing the visible
        /// flags only detaches and reattaches these same controls to new tab pages.
        /// </summary>
        private readonly Panel[] panels;
        /// <summary>
        /// Held so the setter can skip repeated assignments and hand the old value to
        /// OnDebuggerChanged.
        /// </summary>
        private IScriptDebuggerBase? debugger;
        private OutputPanel? outputPanel;
        private ErrorsPanel? errorsPanel;
        private FindResultsPanel? findResultsPanel;
        private ThreadsPanel? threadsPanel;
        private WatchesPanel? watchesPanel;
        private LocalsPanel? localsPanel;
        private CallStackPanel? callStackPanel;
        private BreakpointsPanel? breakpointsPanel;

        /// <summary>
        /// The output text box factory is static, so it is assigned once for the type and applies
        /// to every output panel created afterwards, including those made by other hosts.
        /// </summary>
        static DebuggerPanelsTabControl()
        {
            OutputPanel.CreateOutputTextBox = () =>
            {
                return new OutputSyntaxEdit();
            };
        }
        /// <summary>
        /// The initializer runs before the constructor body, so the first UpdatePages call already
        /// sees All and adds a page for every panel.
        /// </summary>
        private DebuggerPanelKinds visiblePanels = DebuggerPanelKinds.All;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebuggerPanelsTabControl"/> class.
        /// </summary>
        public DebuggerPanelsTabControl()
        {
            // CreatePanels must run before UpdatePages, which iterates the array, and it also
            // calls the virtual factory methods, so an override runs before a derived constructor
            // has set its own fields.
            panels = CreatePanels();
            UpdatePages();

            SuggestedHeight = 200;

            // Subscribed after the initial pages are added, so building the first pages does not
            // raise ActivePanelChanged.
            SelectedPageChanged += DebuggerPanelsTabControl_SelectedPageChanged;
        }

        /// <summary>
        /// Adds an item to the context menu for all output panels that are part of current <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        /// <param name="title">A title for the context menu item.</param>
        /// <param name="action">An action that is called when user selects the context menu
        /// item.</param>
        public void AddOutputContextMenuAction(string title, Action? action = null)
        {
            // Does nothing when no output panel exists.
            Output?.AddContextMenuAction(title, action);
        }

        /// <summary>
        /// Adds a "Developer Tools" item to the context menu for all output panels that are part
        /// of current <see cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        public void AddDeveloperToolsToContextMenu()
        {
            AddOutputContextMenuAction("Developer Tools", DialogFactory.ShowDeveloperTools);
        }

        /// <summary>
        /// Returns <c>true</c> if a tab with specified <see cref="DebuggerPanelKinds"/> is
        /// considered active for this <see cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        /// <param name="panel">A panel to check.</param>
        public bool IsPanelActive(DebuggerPanelKinds panel)
        {
            // Only pages built by UpdatePages carry a Panel in Tag; a page added another way, or
            // no selection, counts as inactive.
            var p = SelectedPage?.Tag as Panel;
            // The kind is tested with a bitwise AND, so a combined mask such as Output|Errors
            // matches if either page is selected.
            return p != null && (p.Kind & panel) != 0;
        }

        /// <summary>
        /// Sets focus to the panel with the specified <see cref="DebuggerPanelKinds"/>.
        /// </summary>
        /// <param name="panelKind">A panel to focus.</param>
        public void FocusPanel(DebuggerPanelKinds panelKind)
        {
            // Needs an exact kind match, so a combined mask finds nothing and First throws. A
            // panel that is hidden by VisiblePanels has a null TabPage, which clears the
            // selection.
            SelectedPage = panels
                .First(x => x.Kind == panelKind)
                .TabPage;
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="OutputPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual OutputPanel CreateOutputPanel()
        {
            return new OutputPanel();
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="ErrorsPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual ErrorsPanel CreateErrorsPanel()
        {
            return new ErrorsPanel();
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="FindResultsPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual FindResultsPanel CreateFindResultsPanel()
        {
            return new FindResultsPanel();
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="ThreadsPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual ThreadsPanel CreateThreadsPanel()
        {
            return new ThreadsPanel();
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="WatchesPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual WatchesPanel CreateWatchesPanel()
        {
            return new WatchesPanel();
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="LocalsPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual LocalsPanel CreateLocalsPanel()
        {
            return new LocalsPanel();
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="CallStackPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual CallStackPanel CreateCallStackPanel()
        {
            return new CallStackPanel();
        }

        /// <summary>
        /// Instructs to create an instance of <see cref="BreakpointsPanel"/> for this <see
        /// cref="DebuggerPanelsTabControl"/>.
        /// </summary>
        protected virtual BreakpointsPanel CreateBreakpointsPanel()
        {
            return new BreakpointsPanel();
        }

        /// <summary>
        /// Gets or sets panels.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DebuggerPanelKinds VisiblePanels
        {
            get => visiblePanels;

            set
            {
                // Unchanged flags return early so pages are not torn down and rebuilt for nothing.
                if (visiblePanels == value)
                    return;
                visiblePanels = value;
                UpdatePages();
            }
        }

        /// <summary>
        /// Gets or sets debugger (see <see cref="IDebuggerPanels.Debugger"/>).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get => debugger;
            set
            {
                // Reference equality check; assigning the same debugger again does not reach the
                // panels.
                if (debugger == value)
                    return;
                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue, debugger);
            }
        }

        /// <summary>
        /// Called when a debugger has changed. Occurs when <see cref="Debugger" /> property
        /// value has changed.
        /// </summary>
        /// <param name="oldValue">Old value of the debugger.</param>
        /// <param name="newValue">New value of the debugger.</param>
        protected virtual void OnDebuggerChanged(
            IScriptDebuggerBase? oldValue, IScriptDebuggerBase? newValue)
        {
            // The find results panel is not given the debugger here.
            if (Breakpoints != null)
                Breakpoints.Debugger = newValue;
            if (CallStack != null)
                CallStack.Debugger = newValue;
            if (Output != null)
                Output.Debugger = newValue;
            if (Locals != null)
                Locals.Debugger = newValue;
            if (Watches != null)
                Watches.Debugger = newValue;
            if (Errors != null)
                Errors.Debugger = newValue;
            if (Threads != null)
                Threads.Debugger = newValue;
        }

        /// <summary>
        /// Occurs when the panel has changed. See <see cref="IDebuggerPanels.ActivePanelChanged"
        /// />.
        /// </summary>
        public event EventHandler? ActivePanelChanged;

        /// <summary>
        /// See <see cref="IDebuggerPanels.Output" />.
        /// </summary>
        public IDebuggerOutputPanel? Output => outputPanel;

        /// <summary>
        /// See <see cref="IDebuggerPanels.Errors" />.
        /// </summary>
        public IDebuggerErrorsPanel? Errors => errorsPanel;

        /// <summary>
        /// See <see cref="IDebuggerPanels.FindResults" />.
        /// </summary>
        public IDebuggerFindResultsPanel? FindResults => findResultsPanel;

        /// <summary>
        /// See <see cref="IDebuggerPanels.Threads" />.
        /// </summary>
        public IDebuggerThreadsPanel? Threads => threadsPanel;

        /// <summary>
        /// See <see cref="IDebuggerPanels.Watches" />.
        /// </summary>
        public IDebuggerWatchesPanel? Watches => watchesPanel;

        /// <summary>
        /// See <see cref="IDebuggerPanels.Locals" />.
        /// </summary>
        public IDebuggerLocalsPanel? Locals => localsPanel;

        /// <summary>
        /// See <see cref="IDebuggerPanels.CallStack" />.
        /// </summary>
        public IDebuggerCallStackPanel? CallStack => callStackPanel;

        /// <summary>
        /// See <see cref="IDebuggerPanels.Breakpoints" />.
        /// </summary>
        public IDebuggerBreakpointsPanel? Breakpoints => breakpointsPanel;

        private void UpdatePages()
        {
            // The Tag link is cleared first so no panel keeps pointing at a discarded page;
            // clearing the page's controls detaches the panel control so it can be added to a
            // fresh page.
            void RemoveAllPages()
            {
                foreach (TabPage page in Pages.Cast<TabPage>())
                {
                    var panel = page.Tag as Panel;
                    if (panel != null)
                    {
                        panel.TabPage = null;
                    }

                    page.Controls.Clear();
                }

                Pages.Clear();
            }

            void AddPagesForVisiblePanels()
            {
                foreach (var panel in panels)
                {
                    // Any overlapping bit makes a panel visible; pages keep the order of the
                    // panels array, not the order of the flags.
                    if ((panel.Kind & VisiblePanels) != 0)
                    {
                        var tabPage = CreateTabPage(panel);
                        panel.TabPage = tabPage;
                        Pages.Add(tabPage);
                    }
                }
            }

            RemoveAllPages();

            AddPagesForVisiblePanels();
        }

        /// <summary>
        /// Sets up the toolbar for this debugger panel. It is internally tracking the panel
        /// size and changes the size accordingly.
        /// </summary>
        /// <param name="toolbars">The tool bars.</param>
        private void SetupToolbar(AbstractControl[] toolbars)
        {
            // With no height given the whole group is set to its largest height, so all toolbars
            // share one minimum height.
            void SetUniformToolbarButtonSize(double? height = null)
            {
                var group = Group(toolbars);
                group.MinHeight(height ?? group.MaxHeight);
            }

            foreach (var toolbar in toolbars)
            {
                // Whenever any of the toolbars is resized, its new height becomes the minimum for
                // all of them; the handlers are never removed and live as long as the toolbars.
                toolbar.SizeChanged += (sender, e) =>
                {
                    // A sender that is not an AbstractControl is ignored rather than cast.
                    if (!(sender is AbstractControl control)) return;
                    SetUniformToolbarButtonSize(control.Height);
                };
            }
        }

        /// <summary>
        /// Links one debugger panel control to its title, its kind flag and the tab page currently
        /// showing it; TabPage is null while the panel is hidden.
        /// </summary>
        class Panel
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

            public TabPage? TabPage { get; set; }
        }

        private Panel[] CreatePanels()
        {
            var panels = new List<Panel>();

            void Add(string name, DebuggerPanelKinds kind, Control control)
            {
                panels.Add(new Panel(name, kind, control));
            }

            // Every factory result is stored before any of them is used, because the typed
            // properties and OnDebuggerChanged read these fields.
            outputPanel = CreateOutputPanel();
            breakpointsPanel = CreateBreakpointsPanel();
            callStackPanel = CreateCallStackPanel();
            localsPanel = CreateLocalsPanel();
            watchesPanel = CreateWatchesPanel();
            threadsPanel = CreateThreadsPanel();
            errorsPanel = CreateErrorsPanel();
            findResultsPanel = CreateFindResultsPanel();


            // The order of these calls sets the order of the tabs.
            Add("Output", DebuggerPanelKinds.Output, outputPanel);
            Add("Breakpoints", DebuggerPanelKinds.Breakpoints, breakpointsPanel);
            Add("Call Stack", DebuggerPanelKinds.CallStack, callStackPanel);
            Add("Locals", DebuggerPanelKinds.Locals, localsPanel);
            Add("Watches", DebuggerPanelKinds.Watches, watchesPanel);
            Add("Threads", DebuggerPanelKinds.Threads, threadsPanel);
            Add("Errors", DebuggerPanelKinds.Errors, errorsPanel);
            Add("Find Results", DebuggerPanelKinds.FindResults, findResultsPanel);

            // Only the output, errors and find results toolbars are sized together.
            SetupToolbar(new AbstractControl[]
            {
                outputPanel.ToolBar,
                errorsPanel.ToolBar,
                findResultsPanel.ToolBar
            });

            return panels.ToArray();
        }

        private static TabPage CreateTabPage(Panel panel)
        {
            // Tag holds the panel so IsPanelActive and RemoveAllPages can find it from the page.
            var result = new TabPage(panel.Name) { Tag = panel };
            result.Controls.Add(panel.Control);
            panel.Control.Dock = DockStyle.Fill;
            return result;
        }

        private void DebuggerPanelsTabControl_SelectedPageChanged(object? sender, EventArgs e)
        {
            ActivePanelChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
