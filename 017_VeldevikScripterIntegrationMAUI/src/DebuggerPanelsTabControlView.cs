/*
 * Shows the debugger panels as tabs in a simple tab control. The constructor builds all eight
 * panel views once through the virtual Create methods. It publishes their debugger-facing parts
 * through the interface properties and keeps each view as a Panel record in a fixed array.
 * UpdatePages clears the tabs and adds one for each panel whose kind flag overlaps VisiblePanels,
 * tagging the tab with its Panel under a constant key. IsPanelActive and FocusPanel read that tag
 * to map tabs back to panel kinds. Setting Debugger forwards the new debugger to the panels, and
 * clicking a tab button raises ActivePanelChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Veldevik.Maui;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Integration.MitaVo;

using IDebuggerBreakpointsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerBreakpointsPanel;
using IDebuggerWatchesPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerWatchesPanel;
using IDebuggerLocalsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerLocalsPanel;
using IDebuggerCallStackPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerCallStackPanel;
using IDebuggerOutputPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerOutputPanel;
using IDebuggerErrorsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerErrorsPanel;
using IDebuggerFindResultsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerFindResultsPanel;
using IDebuggerThreadsPanel = Veldevik.Scripter.Debugger.UI.MitaVo.IDebuggerThreadsPanel;

namespace Veldevik.Scripter.Integration.MAUI;

/// <summary>
/// Represents a tab control that displays the standard debugger panels, such as output, locals,
/// watches, breakpoints, call stack, threads, errors, and find results, allowing users to switch
/// between different debugging information views.
/// </summary>
public class DebuggerPanelsTabControlView : SimpleTabControlView, IDebuggerPanels
{
    /// <summary>
    /// Built once in the constructor and never replaced; UpdatePages walks it in order, so its
    /// order is the tab order.
    /// </summary>
    private readonly Panel[] panels;

    /// <summary>
    /// Backing field for Debugger; panels receive it only through OnDebuggerChanged.
    /// </summary>
    private IScriptDebuggerBase? debugger;

    /// <summary>
    /// Raised when the currently active panel in the debugger view changes.
    /// </summary>
    public event EventHandler? ActivePanelChanged;

    /// <inheritdoc/>
    public IDebuggerBreakpointsPanel? Breakpoints { get; private set; }

    /// <inheritdoc/>
    public IDebuggerWatchesPanel? Watches { get; private set; }

    /// <inheritdoc/>
    public IDebuggerLocalsPanel? Locals { get; private set; }

    /// <inheritdoc/>
    public IDebuggerCallStackPanel? CallStack { get; private set; }

    /// <inheritdoc/>
    public IDebuggerOutputPanel? Output { get; private set; }

    /// <inheritdoc/>
    public IDebuggerErrorsPanel? Errors { get; private set; }

    /// <inheritdoc/>
    public IDebuggerFindResultsPanel? FindResults { get; private set; }

    /// <inheritdoc/>
    public IDebuggerThreadsPanel? Threads { get; private set; }

    /// <inheritdoc />
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DebuggerPanelKinds VisiblePanels
    {
        get
        {
            return visiblePanels;
        }

        set
        {
            // Unchanged values return early, because every real change clears and re-adds all
            // tabs.
            if (visiblePanels == value)
                return;

            visiblePanels = value;
            UpdatePages();
        }
    }

    /// <inheritdoc />
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IScriptDebuggerBase? Debugger
    {
        get
        {
            return debugger;
        }

        set
        {
            // Interfaces cannot overload ==, so this is a reference comparison; assigning the same
            // debugger again does not push it to the panels a second time.
            if (debugger == value)
                return;

            // The previous value is captured before the field is overwritten, so overrides of
            // OnDebuggerChanged receive both the old and new debugger.
            var oldDebugger = debugger;
            debugger = value;
            OnDebuggerChanged(oldDebugger, debugger);
        }
    }

    /// <summary>
    /// Creats the Breakpoints panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.BreakpointsView CreateBreakpointsPanel()
    {
        // These factories run from the constructor through CreatePanels, so an override executes
        // before a derived class's constructor body and cannot rely on that class's fields being
        // initialised.
        return new Debugger.UI.MAUI.BreakpointsView();
    }

    /// <summary>
    /// Creats the CallStack panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.CallStackView CreateCallStackPanel()
    {
        return new Debugger.UI.MAUI.CallStackView();
    }

    /// <summary>
    /// Creats the Watches panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.WatchesView CreateWatchesPanel()
    {
        return new Debugger.UI.MAUI.WatchesView();
    }

    /// <summary>
    /// Creats the Locals panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.LocalsView CreateLocalsPanel()
    {
        return new Debugger.UI.MAUI.LocalsView();
    }

    /// <summary>
    /// Creats the Output panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.OutputView CreateOutputPanel()
    {
        return new Debugger.UI.MAUI.OutputView();
    }

    /// <summary>
    /// Creats the Errors panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.ErrorsView CreateErrorsPanel()
    {
        return new Debugger.UI.MAUI.ErrorsView();
    }

    /// <summary>
    /// Creats the Find Results panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.FindResultsView CreateFindResultsPanel()
    {
        return new Debugger.UI.MAUI.FindResultsView();
    }

    /// <summary>
    /// Creats the Threads panel.
    /// </summary>
    protected virtual Debugger.UI.MAUI.ThreadsView CreateThreadsPanel()
    {
        return new Debugger.UI.MAUI.ThreadsView();
    }

    /// <summary>
    /// Called by <see cref="Debugger" /> when value has been changed.
    /// </summary>
    protected virtual void OnDebuggerChanged(
        IScriptDebuggerBase? oldValue,
        IScriptDebuggerBase? newValue)
    {
        // Each panel property is nullable, so only panels that exist are given the new debugger,
        // which may itself be null.
        if (Breakpoints is not null)
            Breakpoints.Debugger = newValue;

        if (CallStack is not null)
            CallStack.Debugger = newValue;

        if (Output is not null)
            Output.Debugger = newValue;

        if (Locals is not null)
            Locals.Debugger = newValue;

        if (Watches is not null)
            Watches.Debugger = newValue;

        if (Errors is not null)
            Errors.Debugger = newValue;

        if (Threads is not null)
            Threads.Debugger = newValue;
    }

    private Panel[] CreatePanels()
    {
        var result = new List<Panel>();

        // Creation order here does not affect the display; the MakePanelReady calls below fix the
        // tab order.
        var localsPanel = CreateLocalsPanel();
        var watchesPanel = CreateWatchesPanel();
        var outputPanel = CreateOutputPanel();
        var breakPointsPanel = CreateBreakpointsPanel();
        var callStackPanel = CreateCallStackPanel();
        var threadsPanel = CreateThreadsPanel();
        var errorsPanel = CreateErrorsPanel();
        var findResultsPanel = CreateFindResultsPanel();

        // Locals, Watches and CallStack expose an inner panel object from their views, while
        // Output, Breakpoints, Threads, Errors and FindResults are assigned the views themselves.
        Locals = localsPanel.LocalsPanel;
        Watches = watchesPanel.WatchesPanel;
        Output = outputPanel;

        Breakpoints = breakPointsPanel;
        CallStack = callStackPanel.CallStackPanel;
        Threads = threadsPanel;
        Errors = errorsPanel;
        FindResults = findResultsPanel;

        // Tabs appear in this order: Output, Breakpoints, Call Stack, Locals, Watches, Threads,
        // Errors, Find Results.
        MakePanelReady("Output", DebuggerPanelKinds.Output, outputPanel);
        MakePanelReady("Breakpoints", DebuggerPanelKinds.Breakpoints, breakPointsPanel);
        MakePanelReady("Call Stack", DebuggerPanelKinds.CallStack, callStackPanel);
        MakePanelReady("Locals", DebuggerPanelKinds.Locals, localsPanel);
        MakePanelReady("Watches", DebuggerPanelKinds.Watches, watchesPanel);
        MakePanelReady("Threads", DebuggerPanelKinds.Threads, threadsPanel);
        MakePanelReady("Errors", DebuggerPanelKinds.Errors, errorsPanel);
        MakePanelReady("Find Results", DebuggerPanelKinds.FindResults, findResultsPanel);

        // Local helper that wraps a view in a Panel record and appends it to the captured result
        // list.
        void MakePanelReady(
            string name,
            DebuggerPanelKinds kind,
            Microsoft.Maui.Controls.View control)
        {
            result.Add(new(name, kind, control));
        }

        // The collection expression copies the list into a fixed-length array.
        return [.. result];
    }

    /// <summary>
    /// Immutable record that pairs a tab caption, the panel's kind flag and the view it shows.
    /// </summary>
    private class Panel
    {
        public Panel(string name, DebuggerPanelKinds kind, Microsoft.Maui.Controls.View control)
        {
            Name = name;
            Kind = kind;
            Control = control;
        }

        public string Name { get; }

        public DebuggerPanelKinds Kind { get; }

        public Microsoft.Maui.Controls.View Control { get; }
    }

    /// <summary>
    /// Key under which each tab's CustomAttr stores its Panel; UpdatePages writes it, and
    /// IsPanelActive and FocusPanel read it.
    /// </summary>
    private const string PanelKindGUID = "417FCAB1-E60E-43CF-8C06-B448E6D45FD4";
    /// <summary>
    /// Defaults to All, so the constructor's first UpdatePages adds a tab for every panel.
    /// </summary>
    private DebuggerPanelKinds visiblePanels = DebuggerPanelKinds.All;

    public DebuggerPanelsTabControlView()
    {
        // Panels must exist before UpdatePages runs, because it iterates this array.
        panels = CreatePanels();

        UpdatePages();
    }

    private void DebuggerPanelsTabControl_SelectedPageChanged(
        object? sender,
        EventArgs e)
    {
        // Reports only that the active panel may have changed; listeners query IsPanelActive to
        // learn which panel it is.
        ActivePanelChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdatePages()
    {
        // The rebuild is full rather than incremental: every tab is dropped and the visible set is
        // added again in array order.
        RemoveAllPages();
        AddPagesForVisiblePanels();

        void RemoveAllPages()
        {
            Tabs.Clear();
        }

        void AddPagesForVisiblePanels()
        {
            foreach(var panel in panels)
            {
                // Bitwise flag test. With VisiblePanels = Output | Locals, the Watches panel gives
                // Watches & (Output | Locals) = None and gets no tab.
                if ((panel.Kind & VisiblePanels) != DebuggerPanelKinds.None)
                {
                    // The factory returns the already created control, so the same view instance
                    // is reused across rebuilds and keeps its state while hidden.
                    var item = Add(panel.Name, () => panel.Control);

                    // Only tabs that carry CustomAttr are tagged and wired to the click handler;
                    // an untagged tab is never matched by IsPanelActive or FocusPanel.
                    if(item is not null && item.CustomAttr is not null)
                    {
                        item.CustomAttr[PanelKindGUID] = panel;
                        if(item.Button is not null)
                            item.Button.Clicked += (s, e) => DebuggerPanelsTabControl_SelectedPageChanged(s, e);
                    }
                }
            }
        }
    }

    /// <inheritdoc/>
    public bool IsPanelActive(DebuggerPanelKinds kind)
    {
        // With no selected tab, no panel counts as active.
        if (SelectedTab != null)
        {
            Panel? panel = null;

            if (SelectedTab.CustomAttr is not null)
                panel = SelectedTab.CustomAttr[PanelKindGUID] as Panel;

            // The kind argument may combine flags; the result is true if the selected panel's kind
            // matches any one of them.
            return panel is not null && (panel.Kind & kind) != DebuggerPanelKinds.None;
        }

        return false;
    }

    /// <inheritdoc/>
    public void FocusPanel(DebuggerPanelKinds kind)
    {
        // Tabs are scanned in order and the first tab whose panel matches any requested flag is
        // selected. Hidden kinds have no tab, so asking for one leaves the selection unchanged.
        for (var i = 0; i < TabCount; i++)
        {
            var tab = GetTab(i);
            if(tab is not null)
            {
                var panel = tab?.CustomAttr?[PanelKindGUID] as Panel;

                if (panel is not null && (panel.Kind & kind) != DebuggerPanelKinds.None)
                {
                    SelectTab(tab!);
                    return;
                }
            }
        }
    }
}
