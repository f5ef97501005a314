/*
 * Shows the attached debugger's breakpoints as a checkable list sorted by file and line. Each
 * row's Tag holds its Breakpoint and its checkbox and image mirror Enabled. The control rebuilds
 * the list whenever the debugger's breakpoint collection raises Changed. The updateCount counter
 * is raised while the control itself fills the list or edits breakpoints, and both ItemChecked and
 * Changed return early while it is above zero, so those handlers do not feed back into each other.
 * Checkbox edits, context-menu commands and double-clicks change the breakpoints and raise
 * BreakpointStateChanged, BreakpointDeleted or BreakpointClick for the host.
 */
namespace Veldevik.Scripter.Debugger.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using Veldevik.Common;
    using System.Linq;

    [ToolboxBitmap(typeof(Breakpoints), "Images.Breakpoints.Icon.bmp")]
    public partial class Breakpoints : UserControl
    {
        /// <summary>
        /// Nesting counter rather than a flag, so overlapping updates only re-enable the handlers
        /// once every one of them has finished.
        /// </summary>
        protected int updateCount;
        private IScriptDebuggerBase? debugger;
        private bool shownOnce;

        public Breakpoints()
        {
            InitializeComponent();

            ScalingHelper.InitializeScaledImageList(
                this.lvBreakpoints,
                "BreakpointsImageList");
        }

        public event EventHandler<BreakpointClickEventArgs>? BreakpointClick;

        public event EventHandler<BreakpointChangedEventArgs>? BreakpointStateChanged;

        public event EventHandler<BreakpointChangedEventArgs>? BreakpointDeleted;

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
                // Returning on the same instance avoids subscribing Breakpoints_Changed twice.
                if (debugger == value)
                    return;
                // The handler is detached from the old collection before the swap, so a replaced
                // debugger no longer rebuilds this list.
                if (debugger != null)
                    debugger.Breakpoints.Changed -= Breakpoints_Changed;
                IScriptDebuggerBase? oldValue = debugger;
                debugger = value;
                if (debugger != null)
                    debugger.Breakpoints.Changed += Breakpoints_Changed;
                else
                    lvBreakpoints.Items.Clear();
                UpdateList();
                OnDebuggerChanged(oldValue, debugger);
            }
        }

        [Browsable(false)]
        public Breakpoint? SelectedBreakpoint
        {
            // Only the first selected row counts; this is null when nothing is selected or that
            // row's Tag is not a Breakpoint.
            get
            {
                return lvBreakpoints.SelectedItems.Count > 0
                    ? lvBreakpoints.SelectedItems[0].Tag as Breakpoint
                    : null;
            }
        }

        public void Clear()
        {
            // The breakpoints are copied before the collection is cleared, because afterwards
            // there is nothing left to report. With no debugger the copy stays empty, and
            // DeleteBreakpoints raises no event.
            IList<Breakpoint?> removed = new List<Breakpoint?>();
            if (Debugger != null)
            {
                foreach (Breakpoint breakpoint in Debugger.Breakpoints.Breakpoints)
                    removed.Add(breakpoint);
                Debugger.Breakpoints.Clear();
            }

            lvBreakpoints.Items.Clear();
            DeleteBreakpoints(removed);
        }

        public virtual void UpdateList()
        {
            // Without a window handle nothing is built; OnVisibleChanged fills the list once the
            // control is first shown.
            if (Debugger == null || !IsHandleCreated)
                return;
            IScopeResolutionService? scopeResolutionService =
                Debugger.ScopeResolutionService;
            lvBreakpoints.BeginUpdate();
            ++updateCount;
            try
            {
                lvBreakpoints.Items.Clear();

                List<Breakpoint?> items = Debugger.Breakpoints.Breakpoints.ToList();
                items = items.OrderBy(x => x?.FilePath).ThenBy(x => x?.LineNumber).ToList();

                foreach (Breakpoint? breakpoint in items)
                {
                    string relativePath = scopeResolutionService != null
                        ? scopeResolutionService.GetRelativeFilePath(breakpoint.FilePath)
                        : breakpoint.FilePath;
                    ListViewItem listViewItem = new ListViewItem(new string[1]
                    {
                        string.Format("file: {0} line: {1}", relativePath, (breakpoint.LineNumber))
                    });
                    // Image 0 marks an enabled breakpoint and image 1 a disabled one; the same
                    // mapping is used wherever the check state changes.
                    listViewItem.ImageIndex = !breakpoint.Enabled ? 1 : 0;
                    listViewItem.Tag = breakpoint;
                    // Setting Checked raises ItemChecked, which the raised updateCount makes a
                    // no-op, so filling the list does not write back to the breakpoint.
                    listViewItem.Checked = breakpoint.Enabled;
                    lvBreakpoints.Items.Add(listViewItem);
                }
            }
            finally
            {
                lvBreakpoints.EndUpdate();
                --updateCount;
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Only the first time the control becomes visible, covering an UpdateList that
            // returned early for lack of a handle.
            if (!Visible || shownOnce)
                return;
            shownOnce = true;
            UpdateList();
        }

        public void Toggle(string file, int line)
        {
            if (Debugger == null)
                return;
            // A breakpoint matches only on an exact file path and line number; otherwise a new one
            // is added at that position.
            Breakpoint? breakpoint = Debugger.Breakpoints.Breakpoints.
                FirstOrDefault(x => x.FilePath == file && x.LineNumber == line);
            if (breakpoint != null)
                Debugger.Breakpoints.RemoveBreakpoint(breakpoint);
            else
                Debugger.Breakpoints.AddBreakpoint(file, line);
            UpdateList();
        }

        public void Localize() => LoadFromResource();

        protected virtual void OnDebuggerChanged(
          IScriptDebuggerBase? oldValue,
          IScriptDebuggerBase? newValue)
        {

        }

        private void NavigateToBreakpoint()
        {
            if (BreakpointClick == null)
                return;
            Breakpoint? selectedBreakpoint = SelectedBreakpoint;
            if (selectedBreakpoint == null)
                return;
            BreakpointClick(this, new BreakpointClickEventArgs {
                Breakpoint = selectedBreakpoint });
        }

        private void lvBreakpoints_DoubleClick(object sender, EventArgs e) =>
          NavigateToBreakpoint();

        private void lvBreakpoints_ItemChecked(
          object sender,
          ItemCheckedEventArgs e)
        {
            // Check changes made by UpdateList or the Disable command are ignored here.
            if (updateCount > 0)
                return;
            e.Item.ImageIndex = !e.Item.Checked ? 1 : 0;
            // Held while Enabled is set, so if that raises Changed, Breakpoints_Changed does not
            // rebuild the list in the middle of this event.
            ++updateCount;
            try
            {
                UpdateBreakpoint((Breakpoint?)e.Item.Tag, e.Item.Checked);
            }
            finally
            {
                --updateCount;
            }
        }

        private void UpdateBreakpoint(Breakpoint? breakpoint, bool enabled)
        {
            if (breakpoint == null)
                return;
            // Enabled is written even when no one listens to BreakpointStateChanged.
            breakpoint.Enabled = enabled;
            if (BreakpointStateChanged == null)
                return;
            BreakpointStateChanged(this, new BreakpointChangedEventArgs {
                Breakpoint = breakpoint });
        }

        /// <summary>
        /// Only notifies listeners; removing the breakpoint from the debugger is left to the
        /// caller.
        /// </summary>
        private void DeleteBreakpoint(Breakpoint? breakpoint)
        {
            if (breakpoint == null || BreakpointDeleted == null)
                return;

            BreakpointDeleted(this, new BreakpointChangedEventArgs {
                Breakpoint = breakpoint });
        }

        private void DeleteBreakpoints(IList<Breakpoint?> breakpoints)
        {
            if (breakpoints.Count == 0 || BreakpointDeleted == null)
                return;

            // A batch is reported in one event through the Breakpoints property, while the
            // single-item overload uses Breakpoint.
            BreakpointDeleted(this, new BreakpointChangedEventArgs {
                Breakpoints = breakpoints });
        }

        private void lvBreakpoints_Resize(object sender, EventArgs e)
        {
            if (lvBreakpoints.Columns.Count <= 0)
                return;
            // Keeps the one column as wide as the control, in place of the fixed designer width.
            lvBreakpoints.Columns[0].Width = lvBreakpoints.Width;
        }

        private void miDeleteBreakpoint_Click(object sender, EventArgs e)
        {
            if (Debugger == null)
                return;
            // Several selected rows are collected and removed from the debugger in one
            // RemoveBreakpoints call and reported in one event.
            if (lvBreakpoints.SelectedItems.Count > 1)
            {
                lvBreakpoints.BeginUpdate();
                try
                {
                    IList<Breakpoint?> breakpoints = new List<Breakpoint?>();
                    foreach (ListViewItem selectedItem in lvBreakpoints.SelectedItems)
                    {
                        Breakpoint? tag = selectedItem.Tag as Breakpoint;
                        if (tag != null)
                        {
                            breakpoints.Add(tag);
                            lvBreakpoints.Items.Remove(selectedItem);
                        }
                    }
                    Debugger.Breakpoints.RemoveBreakpoints(breakpoints);
                    DeleteBreakpoints(breakpoints);
                }
                finally
                {
                    lvBreakpoints.EndUpdate();
                }
            }
            else
            {
                Breakpoint? selectedBreakpoint = SelectedBreakpoint;
                if (selectedBreakpoint == null)
                    return;
                // When the debugger refuses the removal, an error is shown and the row and
                // listeners are left unchanged.
                if (!Debugger.Breakpoints.RemoveBreakpoint(selectedBreakpoint))
                {
                    MessageBoxHandler.Show(StringConsts.BreakpointRemoveError, StringConsts.ErrorCaption);
                    return;
                }
                if (lvBreakpoints.SelectedItems.Count > 0)
                    lvBreakpoints.Items.Remove(lvBreakpoints.SelectedItems[0]);
                DeleteBreakpoint(selectedBreakpoint);
            }
        }

        private void miDisableBreakpoint_Click(object sender, EventArgs e)
        {
            ++updateCount;
            lvBreakpoints.BeginUpdate();
            try
            {
                // The new state is the inverse of the first selected breakpoint's state and is
                // applied to all selected rows. If the first is enabled and the second disabled,
                // both end up disabled.
                bool check = SelectedBreakpoint != null ? !SelectedBreakpoint.Enabled : false;
                // Returning inside try still runs finally, so the counter and EndUpdate are
                // balanced.
                if (lvBreakpoints.SelectedItems.Count <= 0)
                    return;
                for (int index = 0; index < lvBreakpoints.SelectedItems.Count; ++index)
                {
                    Breakpoint? tag = lvBreakpoints.SelectedItems[index].Tag as Breakpoint;
                    if (tag != null)
                    {
                        // Because updateCount is raised, this Checked change is ignored by
                        // ItemChecked, so UpdateBreakpoint is called explicitly below.
                        lvBreakpoints.SelectedItems[index].Checked = check;
                        lvBreakpoints.SelectedItems[index].ImageIndex = !check ? 1 : 0;
                        UpdateBreakpoint(tag, check);
                    }
                }
            }
            finally
            {
                lvBreakpoints.EndUpdate();
                --updateCount;
            }
        }

        private void miGoToSourceCode_Click(object sender, EventArgs e) =>
          NavigateToBreakpoint();

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            Breakpoint? selectedBreakpoint = SelectedBreakpoint;
            bool hasSelection = selectedBreakpoint != null;
            miDeleteBreakpoint.Enabled = hasSelection;
            miDisableBreakpoint.Enabled = hasSelection;
            // Navigation needs exactly one row, while Delete and Disable work on several rows.
            miGoToSourceCode.Enabled = lvBreakpoints.SelectedItems.Count == 1;
            if (selectedBreakpoint == null)
                return;
            // The caption follows the first selected breakpoint, matching the state
            // miDisableBreakpoint_Click toggles from.
            miDisableBreakpoint.Text =
              selectedBreakpoint.Enabled ? StringConsts.DisableBreakpointCaption : StringConsts.EnableBreakpointCaption;
        }

        private void Breakpoints_Load(object sender, EventArgs e) =>
          LoadFromResource();

        private void LoadFromResource()
        {
            chName.Text = StringConsts.ColumnHeaderName;
            miDeleteBreakpoint.Text = StringConsts.DeleteBreakpointCaption;
            miDisableBreakpoint.Text = StringConsts.DisableBreakpointCaption;
            miGoToSourceCode.Text = StringConsts.GoToSourceCodeCaption;
        }

        private void Breakpoints_Changed(object? sender, EventArgs e)
        {
            // Changes made by this control's own updates are skipped; external changes rebuild the
            // whole list.
            if (updateCount > 0)
                return;
            UpdateList();
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching from the debugger's collection stops it from calling into a disposed
            // control.
            if (disposing && debugger != null)
                debugger.Breakpoints.Changed -= Breakpoints_Changed;
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
