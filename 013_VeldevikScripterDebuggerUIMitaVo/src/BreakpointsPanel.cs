/*
 * Shows the breakpoints of an attached script debugger as a sorted list. The user can delete them,
 * enable or disable them, and jump to them through a context menu, a double-click or an item
 * check. Setting Debugger subscribes the panel to the debugger's breakpoint Changed event, so any
 * change there rebuilds the list through UpdateList unless the list view is in an update. Each
 * list item carries its Breakpoint in Tag, and every selection-based action reads the breakpoint
 * back from there. The panel itself removes, clears and toggles breakpoints in the debugger's
 * collection, and it reports state changes and deletions to listeners through its events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Veldevik.Common;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public class BreakpointsPanel : Panel, IDebuggerBreakpointsPanel
    {
        /// <summary>
        /// Each item's Tag holds the Breakpoint it displays; SelectedBreakpoint and the menu
        /// handlers rely on this to map a selection back to a breakpoint.
        /// </summary>
        private readonly VirtualListBox breakpointsListView = new()
        {
            HasBorder = false,
        };
        
        private readonly MenuItem miDeleteBreakpoint = new();
        private readonly MenuItem miDisableBreakpoint = new();
        private readonly MenuItem miGoToSourceCode = new();
        private readonly ContextMenuStrip contextMenu = new();
        private IScriptDebuggerBase? debugger;

        public BreakpointsPanel()
        {
            Layout = LayoutStyle.Vertical;

            breakpointsListView.VerticalAlignment = VerticalAlignment.Fill;
            breakpointsListView.Parent = this;
            breakpointsListView.CheckBoxVisible = false;
            // The handler acts on the selected item rather than on the event arguments, inside
            // DoInsideUpdate. It passes that item's check state to UpdateBreakpoint, which sets
            // Enabled and raises BreakpointStateChanged.
            breakpointsListView.CheckedChanged += (s, e) =>
            {
                breakpointsListView.DoInsideUpdate(() =>
                {
                    var selectedItem = breakpointsListView.SelectedItem;

                    if (selectedItem is null)
                        return;

                    UpdateBreakpoint(selectedItem.Tag as Breakpoint, selectedItem.IsChecked);
                });
            };

            // Sets the menu captions; Localize calls the same method later to refresh them.
            LoadFromResource();

            breakpointsListView.ContextMenuStrip = contextMenu;
            // Menu item states and the enable/disable caption are recomputed from the current
            // selection each time the menu opens.
            contextMenu.Opening += OnContextMenuOpening;
            breakpointsListView.ContextMenuStrip.Add(miDeleteBreakpoint);
            breakpointsListView.ContextMenuStrip.Add(miDisableBreakpoint);
            breakpointsListView.ContextMenuStrip.Add(miGoToSourceCode);
            miDeleteBreakpoint.Click += new EventHandler(OnDeleteBreakpointClick);
            miDisableBreakpoint.Click += new EventHandler(OnDisableBreakpointClick);
            miGoToSourceCode.Click += new EventHandler(OnGoToSourceCodeClick);
            breakpointsListView.MouseDoubleClick += BreakpointsListView_DoubleClick;
        }
        
        public event EventHandler<BreakpointClickEventArgs>? BreakpointClick;
        public event EventHandler<BreakpointChangedEventArgs>? BreakpointStateChanged;
        public event EventHandler<BreakpointChangedEventArgs>? BreakpointDeleted;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IScriptDebuggerBase? Debugger
        {
            get
            {
                return debugger;
            }
            set
            {
                // Returning early on the same instance keeps the handler from being subscribed
                // twice to one debugger.
                if (debugger == value)
                    return;

                // The panel detaches from the previous debugger first, so that debugger's
                // breakpoint changes no longer rebuild this list.
                if (debugger != null)
                {
                    debugger.Breakpoints.Changed -= OnBreakpointsChanged;
                }

                var oldDebugger = debugger;

                debugger = value;

                if (debugger != null)
                {
                    debugger.Breakpoints.Changed += OnBreakpointsChanged;
                }

                // Derived panels receive both the old and the new debugger after the subscription
                // has moved; either may be null.
                OnDebuggerChanged(oldDebugger, debugger);
            }
        }

        [Browsable(false)]
        public virtual Breakpoint? SelectedBreakpoint 
        {
            get
            {
                // When several rows are selected, only the first row's breakpoint is returned. The
                // result is null when nothing is selected or when the Tag is not a Breakpoint.
                if (breakpointsListView.SelectedItems.Count <= 0)
                    return null;

                return breakpointsListView.SelectedItems[0].Tag as Breakpoint;
            }
        }

        public virtual void Clear()
        {
            // The breakpoints are copied before the debugger's collection is cleared, so the
            // deletion event can still report them. Without a debugger the copy stays empty and
            // DeleteBreakpoints raises nothing.
            var breakpoints = new List<Breakpoint>();

            if (Debugger != null)
            {
                foreach (var bp in Debugger.Breakpoints.Breakpoints)
                {
                    breakpoints.Add(bp);
                }

                Debugger.Breakpoints.Clear();
            }

            breakpointsListView.Items.Clear();

            DeleteBreakpoints(breakpoints);
        }

        public virtual void UpdateList()
        {
            if (Debugger is null)
                return;

            var scopeResolutionService = Debugger.ScopeResolutionService;

            // The finally block makes sure the list leaves update mode even if building a row
            // throws.
            breakpointsListView.BeginUpdate();

            try
            {
                breakpointsListView.Items.Clear();

                foreach (var bp in Debugger.Breakpoints.Breakpoints
                             .ToList()
                             .OrderBy(x => x.FilePath)
                             .ThenBy(x => x.LineNumber)
                             .ToList())
                {
                    // When the debugger provides a scope resolution service, the row shows the
                    // path it returns for the file; otherwise the stored path is shown unchanged.
                    string filePath = scopeResolutionService != null ? scopeResolutionService.GetRelativeFilePath(bp.FilePath) : bp.FilePath;

                    // Image index 0 marks an enabled breakpoint and 1 a disabled one; the same
                    // flag sets the check state.
                    var item = new ListControlItem(string.Format(
                            "{0} (line: {1})", filePath, bp.LineNumber))
                    {
                        ImageIndex = bp.Enabled ? 0 : 1,
                        Tag = bp,
                        IsChecked = bp.Enabled,
                    };

                    breakpointsListView.Items.Add(item);
                }
            }
            finally
            {
                breakpointsListView.EndUpdate();
            }
        }
        
        public virtual void Toggle(string file, int line)
        {
            if (Debugger == null)
                return;

            // Matching uses the exact path string and line number. Toggle("a.cs", 5) removes a
            // breakpoint there if one exists and adds one otherwise, so calling it twice restores
            // the original state.
            var bp = Debugger.Breakpoints.Breakpoints.FirstOrDefault(x => x.FilePath == file && x.LineNumber == line);

            if (bp != null)
            {
                Debugger.Breakpoints.RemoveBreakpoint(bp);
            }
            else
            {
                Debugger.Breakpoints.AddBreakpoint(file, line);
            }

            // The list is rebuilt here directly, not only through the Changed subscription.
            UpdateList();
        }

        public virtual void Localize()
        {
           LoadFromResource();
        }

        /// <summary>
        /// This is an empty hook for subclasses, called from the Debugger setter after the event
        /// subscriptions have been switched.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase? oldValue, IScriptDebuggerBase? newValue)
        {
        }
        
        private void NavigateToBreakpoint() 
        {
            // Nothing happens unless a listener is attached and a breakpoint is selected; the
            // event carries the first selected breakpoint.
            if (this.BreakpointClick != null)
            {
                var breakpoint = SelectedBreakpoint;
                if (breakpoint != null)
                {
                    this.BreakpointClick(this, new BreakpointClickEventArgs() { Breakpoint = breakpoint });
                }
            }
        }

        private void BreakpointsListView_DoubleClick(object? sender, EventArgs e)
        {
            NavigateToBreakpoint();
        }
        
        private void UpdateBreakpoint(Breakpoint? breakpoint, bool enabled)
        {
            if (breakpoint != null)
            {
                breakpoint.Enabled = enabled;

                // The event is raised after Enabled has been set, so listeners already see the new
                // state.
                BreakpointStateChanged?.Invoke(this, new BreakpointChangedEventArgs()
                {
                    Breakpoint = breakpoint
                });
            }
        }

        private void DeleteBreakpoint(Breakpoint? breakpoint) 
        {
            if (breakpoint != null)
            {
                // A single deletion is reported through the Breakpoint property, while
                // DeleteBreakpoints below uses the Breakpoints list for batches.
                BreakpointDeleted?.Invoke(this, new BreakpointChangedEventArgs()
                {
                    Breakpoint = breakpoint
                });
            }
        }

        private void DeleteBreakpoints(IList<Breakpoint> breakpoints)
        {
            // An empty list raises no event.
            if (breakpoints.Count > 0)
            {
                BreakpointDeleted?.Invoke(this, new BreakpointChangedEventArgs()
                {
                    Breakpoints = breakpoints
                });
            }
        }

        private void OnDeleteBreakpointClick(object? sender, EventArgs e)
        {
            if (Debugger == null)
                return;

            // With more than one row selected, the breakpoints are collected and their rows
            // removed. The debugger then removes them in one batch call, followed by a single
            // deletion event.
            if (breakpointsListView.SelectedItems.Count > 1)
            {
                breakpointsListView.BeginUpdate();

                try
                {
                    IList<Breakpoint> breakpoints = new List<Breakpoint>();

                    foreach (var item in breakpointsListView.SelectedItems)
                    {
                        var breakpoint = item.Tag as Breakpoint;

                        if (breakpoint != null)
                        {
                            breakpoints.Add(breakpoint);
                            breakpointsListView.Items.Remove(item);
                        }
                    }

                    Debugger.Breakpoints.RemoveBreakpoints(breakpoints);

                    DeleteBreakpoints(breakpoints);
                }
                finally
                {
                    breakpointsListView.EndUpdate();
                }
            }
            else
            {
                // A single deletion checks the debugger's result. On failure an error box is shown
                // and the row stays; on success the selected row is removed and BreakpointDeleted
                // is raised.
                var breakpoint = SelectedBreakpoint;

                if (breakpoint != null)
                {
                    if (!Debugger.Breakpoints.RemoveBreakpoint(breakpoint))
                    {
                        MessageBoxHandler.Show(StringConsts.BreakpointRemoveError, StringConsts.ErrorCaption);
                    }
                    else
                    {
                        if (breakpointsListView.SelectedItems.Count > 0)
                        {
                            breakpointsListView.Items.Remove(
                                breakpointsListView.SelectedItems[0]);
                        }

                        DeleteBreakpoint(breakpoint);
                    }
                }
            }
        }

        private void OnDisableBreakpointClick(object? sender, EventArgs e)
        {
            breakpointsListView.BeginUpdate();

            try
            {
                // The target state is the opposite of the first selected breakpoint's state, and
                // every selected breakpoint gets that same value. If the first is enabled and the
                // second disabled, both end up disabled.
                bool newValue = this.SelectedBreakpoint != null && !this.SelectedBreakpoint.Enabled;

                if (breakpointsListView.SelectedItems.Count > 0)
                {
                    for (int i = 0; i < breakpointsListView.SelectedItems.Count; i++)
                    {
                        var breakpoint = breakpointsListView.SelectedItems[i].Tag as Breakpoint;

                        if (breakpoint != null)
                        {
                            // Only the row image changes here; UpdateBreakpoint changes the
                            // breakpoint itself and raises the event.
                            breakpointsListView.SelectedItems[i].ImageIndex = newValue ? 0 : 1;

                            UpdateBreakpoint(breakpoint, newValue);
                        }
                    }
                }
            }
            finally
            {
                breakpointsListView.EndUpdate();
            }
        }
        
        private void OnGoToSourceCodeClick(object? sender, EventArgs e)
        {
            NavigateToBreakpoint();
        }
        
        private void OnContextMenuOpening(object? sender, CancelEventArgs e)
        {
            var breakpoint = SelectedBreakpoint;
            var breakpointSelected = breakpoint != null;

            miDeleteBreakpoint.Enabled = breakpointSelected;
            miDisableBreakpoint.Enabled = breakpointSelected;
            // Go to source needs exactly one selected row, while delete and enable/disable are
            // available whenever SelectedBreakpoint finds a breakpoint.
            miGoToSourceCode.Enabled = breakpointsListView.SelectedItems.Count == 1;

            if (breakpoint != null)
            {
                // The caption offers the opposite of the first selected breakpoint's current
                // state.
                miDisableBreakpoint.Text = breakpoint.Enabled ?
                    StringConsts.DisableBreakpointCaption : StringConsts.EnableBreakpointCaption;
            }
        }
        
        private void LoadFromResource()
        {
            miDeleteBreakpoint.Text = StringConsts.DeleteBreakpointCaption;
            // This resets the toggle caption to its disable form; OnContextMenuOpening adjusts it
            // to the selection when the menu opens.
            miDisableBreakpoint.Text = StringConsts.DisableBreakpointCaption;
            miGoToSourceCode.Text = StringConsts.GoToSourceCodeCaption;
        }
        
        private void OnBreakpointsChanged(object? sender, EventArgs e)
        {
            // The rebuild is skipped while the list view reports an update in progress, so changes
            // made inside this panel's own update blocks do not rebuild the list under them.
            if (breakpointsListView.InUpdates)
                return;

            UpdateList();
        }
    }
}
