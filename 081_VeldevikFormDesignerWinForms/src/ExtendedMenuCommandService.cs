/*
 * Extends the design-time menu command service so that the selection and container context menus
 * come from ContextMenuStrips supplied by a lazily created ContextMenuHostControl, while other
 * menus use the base handling. Before a strip is shown, each item is matched to a registered
 * command through the CommandID in its Tag. Its enabled state and visibility are copied from that
 * command, and its clicks are routed to GlobalInvoke. Submenu parents are then enabled according
 * to their children, and separators are hidden where they would lead, trail or repeat. The host
 * control lives until the service is disposed.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Hosts design-time menu commands.
    /// </summary>
    /// <remarks>
    /// Replaces standard MenuCommandService, adding custom ContextMenuStrip feature.
    /// </remarks>
    public sealed class ExtendedMenuCommandService : MenuCommandService
    {
        #region Fields
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Created on the first read of the ContextMenuHostControl property; disposed and cleared
        /// in Dispose.
        /// </summary>
        private ContextMenuHostControl cachedContextMenuHostControl;
        /// <summary>
        /// Backing delegate for UpdateMenuCommands; it is raised only through
        /// InvokeUpdateMenuCommands.
        /// </summary>
        private EventHandler updateMenuCommands;
        #endregion

        #region Constructors
        public ExtendedMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }
        #endregion

        /// <summary>
        /// Fires when dynamic menu items need updating
        /// </summary>
        public event EventHandler UpdateMenuCommands
        {
            add
            {
                this.updateMenuCommands += value;
            }

            remove
            {
                this.updateMenuCommands -= value;
            }
        }

        /// <summary>
        /// Hidden control for ContextMenus
        /// </summary>
        /// <remarks>
        /// The control is created and initialized the first time it is asked for.
        /// </remarks>
        public ContextMenuHostControl ContextMenuHostControl
        {
            get
            {
                if (this.cachedContextMenuHostControl == null)
                {
                    this.cachedContextMenuHostControl = new ContextMenuHostControl();
                    this.cachedContextMenuHostControl.Initialize(this.serviceProvider);
                }

                return this.cachedContextMenuHostControl;
            }
        }

        /// <summary>
        /// Shows a context menu at a point.
        /// </summary>
        /// <param name="menuID">The <see cref="CommandID">CommandID</see> of the context menu to display.</param>
        /// <param name="x">Horizontal coordinate at which to show the menu.</param>
        /// <param name="y">Vertical coordinate at which to show the menu.</param>
        public override void ShowContextMenu(CommandID menuID, int x, int y)
        {
            // A right click while a toolbox item is selected only cancels that selection, and no
            // menu is shown. The toolbox service is optional, so without it this check is skipped.
            var toolboxService =
                this.serviceProvider.TryResolve<IToolboxService>();
            if (toolboxService != null)
            {
                if (toolboxService.GetSelectedToolboxItem() != null)
                {
                    toolboxService.SetSelectedToolboxItem(null);
                    return;
                }
            }

            if (menuID.Equals(MenuCommands.SelectionMenu))
            {
                var selectionService =
                    this.serviceProvider.Resolve<ISelectionService>();
                // Two or more selected objects pick the multiple-objects menu; zero or one pick
                // the single-object menu.
                var purpose = selectionService.SelectionCount > 1
                    ? ContextMenuHostControl.MenuPurpose.MultipleObjects
                    : ContextMenuHostControl.MenuPurpose.SingleObject;
                var contextMenuStrip =
                    this.ContextMenuHostControl.GetContextMenuStrip(purpose);

                // Synchronizing right before showing makes the items reflect the commands' current
                // state.
                SynchronizeToolStrip(contextMenuStrip);
                contextMenuStrip.Show(x, y);
            }
            else if (menuID.Equals(MenuCommands.ContainerMenu))
            {
                var contextMenuStrip =
                    this.ContextMenuHostControl.GetContextMenuStrip(ContextMenuHostControl.MenuPurpose.Surface);

                SynchronizeToolStrip(contextMenuStrip);
                contextMenuStrip.Show(x, y);
            }
            else
            {
                base.ShowContextMenu(menuID, x, y);
            }
        }

        public void SynchronizeToolStrip(ToolStrip toolStrip)
        {
            this.SynchronizeToolStripCore(toolStrip.Items);

            this.CleanupToolStrip(toolStrip.Items);
        }

        public void SynchronizeToolStripItem(ToolStripItem item)
        {
            if (item is ToolStripSeparator)
            {
                return;
            }

            // Submenu parents are not bound to a command. SynchronizeToolStripCore sets their
            // enabled state from their children.
            if (item is ToolStripMenuItem menuItem && menuItem.HasDropDownItems)
            {
                return;
            }

            // An item whose Tag is not a CommandID, or whose command is not registered, is
            // disabled but keeps its visibility.
            if (!(item.Tag is CommandID id))
            {
                item.Enabled = false;
                return;
            }

            var command = this.FindCommand(id);
            if (command == null)
            {
                item.Enabled = false;
                return;
            }

            // Removing before adding keeps exactly one handler attached, so repeated
            // synchronizations of the same strip don't fire the command several times per click.
            item.Click -= this.ToolStripMenuItem_Click;
            item.Click += this.ToolStripMenuItem_Click;
            // The item is enabled only when its command is both enabled and supported.
            item.Enabled = command.Enabled && command.Supported;
            item.Visible = command.Visible;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.cachedContextMenuHostControl != null)
            {
                // The host control is disposed only on explicit disposal, not from a finalizer.
                this.cachedContextMenuHostControl.Dispose();
                this.cachedContextMenuHostControl = null;
            }

            base.Dispose(disposing);
        }

        internal void InvokeUpdateMenuCommands()
        {
            this.updateMenuCommands?.Invoke(this, EventArgs.Empty);
        }

        private void CleanupToolStrip(ToolStripItemCollection toolStripItems)
        {
            // Holds the last separator or available item seen. Unavailable items are skipped and
            // don't count.
            ToolStripItem lastSizeableItem = null;
            foreach (var item in toolStripItems
                .Cast<ToolStripItem>())
            {
                if (item is ToolStripSeparator)
                {
                    // A separator is shown only when the previous counted entry is a
                    // non-separator. For example, in [Sep, A, Sep, Sep, B, Sep] the first and
                    // third separators are hidden here, the second is shown, and the last is
                    // hidden after the loop.
                    var visible = lastSizeableItem != null &&
                        !(lastSizeableItem is ToolStripSeparator);
                    item.Visible = visible;

                    lastSizeableItem = item;
                }
                else if (item.Available)
                {
                    lastSizeableItem = item;

                    if (item is ToolStripDropDownItem toolDropDownItem)
                    {
                        // Each available submenu is cleaned independently with the same rules.
                        this.CleanupToolStrip(toolDropDownItem.DropDownItems);
                    }
                }
            }

            // A separator left as the final counted entry would trail the menu, so it is hidden.
            if (lastSizeableItem is ToolStripSeparator)
            {
                lastSizeableItem.Visible = false;
            }
        }

        /// <summary>
        /// Returns true if any available, enabled non-separator item exists at this level or inside
        /// an available submenu below it.
        /// </summary>
        private bool SynchronizeToolStripCore(ToolStripItemCollection toolStripItems)
        {
            var atLeastOneEnabled = false;
            foreach (var item in toolStripItems
                .Cast<ToolStripItem>())
            {
                this.SynchronizeToolStripItem(item);

                if (!atLeastOneEnabled && !(item is ToolStripSeparator) &&
                    item.Available && item.Enabled)
                {
                    atLeastOneEnabled = true;
                }

                if (item is ToolStripDropDownItem parent &&
                    parent.HasDropDownItems && parent.Available)
                {
                    var loopAtLeastOneEnabled = this.SynchronizeToolStripCore(parent.DropDownItems);
                    // Items directly on a MenuStrip stay enabled even when no child is enabled.
                    // Other drop-down parents are disabled when none of their children are
                    // enabled.
                    if (parent.GetCurrentParent() is MenuStrip)
                    {
                        parent.Enabled = true;
                    }
                    else
                    {
                        parent.Enabled = loopAtLeastOneEnabled;
                    }

                    // A submenu with an enabled child makes the enclosing level count as having
                    // one too.
                    atLeastOneEnabled |= loopAtLeastOneEnabled;
                }
            }

            return atLeastOneEnabled;
        }

        private void ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The CommandID is read from the Tag again at click time; a click on an item without
            // one does nothing.
            if (!(((ToolStripItem)sender).Tag is CommandID commandId))
            {
                return;
            }

            this.GlobalInvoke(commandId);
        }
    }
}
