/*
 * Extends the designer's menu command service so that right-clicks on a selection or on the design
 * surface show context menus from a lazily created ContextMenuHostControl. Each menu item carries
 * a CommandID in its Tag and is matched to the registered MenuCommand. Before a menu is shown,
 * SynchronizeToolStrip copies that command's enabled and visible state onto the items, recursing
 * into submenus. It then hides separators that would lead, repeat or trail. Clicking a
 * synchronized item runs its command through GlobalInvoke.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    public sealed class ExtendedMenuCommandService : MenuCommandService
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IServiceContainer serviceContainer;

        /// <summary>
        /// Created on first access of ContextMenuHostControl, and disposed and cleared in Dispose.
        /// </summary>
        private ContextMenuHostControl cachedContextMenuHostControl;

        /// <summary>
        /// Backing delegate for the custom event accessors, so that InvokeUpdateMenuCommands can
        /// raise the event.
        /// </summary>
        private EventHandler updateMenuCommands;

        public ExtendedMenuCommandService(IServiceProvider serviceProvider, IServiceContainer serviceContainer)
            : base(serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            this.serviceContainer = serviceContainer;
        }

        public event EventHandler UpdateMenuCommands
        {
            add { updateMenuCommands += value; }
            remove { updateMenuCommands -= value; }
        }

        public ContextMenuHostControl ContextMenuHostControl
        {
            get
            {
                if (cachedContextMenuHostControl == null)
                {
                    cachedContextMenuHostControl = new ContextMenuHostControl();
                    cachedContextMenuHostControl.Initialize(serviceProvider);
                }
                return cachedContextMenuHostControl;
            }
        }

        public override void ShowContextMenu(CommandID menuID, int x, int y)
        {
            var toolboxService = serviceProvider.TryResolve<IToolboxService>();
            // While a toolbox item is selected, a right-click only clears that selection and shows
            // no menu.
            if (toolboxService != null && toolboxService.GetSelectedToolboxItem() != null)
            {
                toolboxService.SetSelectedToolboxItem(null);
                return;
            }

            if (menuID.Equals(MenuCommands.SelectionMenu))
            {
                var menuPurpose = ContextMenuHostControl.MenuPurpose.SingleObject;

                // Two or more selected components choose the MultipleObjects menu; zero or one
                // keeps SingleObject.
                if (serviceProvider.Resolve<ISelectionService>().SelectionCount > 1) // >1 selection active
                    menuPurpose = ContextMenuHostControl.MenuPurpose.MultipleObjects;

                var contextMenuStrip = ContextMenuHostControl.GetContextMenuStrip(menuPurpose);

                // Synchronizing right before Show makes the items reflect the command state at the
                // moment the menu opens.
                SynchronizeToolStrip(contextMenuStrip);

                contextMenuStrip.Show(x, y);
            }
            else if (menuID.Equals(MenuCommands.ContainerMenu))
            {
                var contextMenuStrip = ContextMenuHostControl.GetContextMenuStrip(ContextMenuHostControl.MenuPurpose.Surface);

                SynchronizeToolStrip(contextMenuStrip);

                contextMenuStrip.Show(x, y);
            }
            else
            {
                // Menu IDs other than the selection and container menus get the base behavior.
                base.ShowContextMenu(menuID, x, y);
            }
        }

        public void SynchronizeToolStrip(ToolStrip toolStrip)
        {
            // Cleanup runs second because it reads Available, and Available depends on the
            // visibility that synchronization has just set.
            SynchronizeToolStripCore(toolStrip.Items);
            CleanupToolStrip(toolStrip.Items);
        }

        public void SynchronizeToolStripItem(ToolStripItem item)
        {
            if (item is ToolStripSeparator)
                return;

            var menuItem = item as ToolStripMenuItem;
            // Parent items with submenus are not bound to a command; SynchronizeToolStripCore sets
            // their Enabled from their children.
            if (menuItem != null && menuItem.HasDropDownItems)
                return;

            var commandID = item.Tag as CommandID;
            if (commandID == null)
            {
                // An item without a CommandID tag, or whose command is not registered, stays
                // visible but disabled.
                item.Enabled = false;
                return;
            }

            var command = FindCommand(commandID);
            if (command == null)
            {
                item.Enabled = false;
                return;
            }

            // Removing the handler before adding it keeps repeated synchronizations from attaching
            // it more than once.
            item.Click -= ToolStripMenuItem_Click;
            item.Click += ToolStripMenuItem_Click;
            // Enabled only when the command is both enabled and supported.
            item.Enabled = command.Enabled && command.Supported;
            item.Visible = command.Visible;
        }

        public override bool GlobalInvoke(CommandID commandID)
        {
            return base.GlobalInvoke(commandID);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && cachedContextMenuHostControl != null)
            {
                cachedContextMenuHostControl.Dispose();
                cachedContextMenuHostControl = null;
            }

            base.Dispose(disposing);
        }

        internal void InvokeUpdateMenuCommands()
        {
            // With no subscribers, nothing happens.
            if (updateMenuCommands != null)
                updateMenuCommands(this, EventArgs.Empty);
        }

        /// <summary>
        /// A separator stays visible only if the last available non-separator item came after the
        /// previous separator. Unavailable items are skipped. For [Sep1, A, Sep2, Sep3, B, Sep4],
        /// Sep1 is hidden because nothing precedes it, Sep2 is shown, Sep3 is hidden because it
        /// follows Sep2, and Sep4 is hidden afterward as trailing, leaving A, Sep2, B.
        /// </summary>
        private void CleanupToolStrip(ToolStripItemCollection toolStripItems)
        {
            ToolStripItem lastMeaningful = null;

            foreach (var item in toolStripItems.Cast<ToolStripItem>())
            {
                if (item is ToolStripSeparator)
                {
                    item.Visible = lastMeaningful != null && !(lastMeaningful is ToolStripSeparator);

                    lastMeaningful = item;
                    continue;
                }

                if (!item.Available)
                    continue;

                lastMeaningful = item;

                var childDropDownItem = item as ToolStripDropDownItem;
                if (childDropDownItem != null)
                    CleanupToolStrip(childDropDownItem.DropDownItems);
            }

            // A separator that ends the list is hidden.
            if (lastMeaningful is ToolStripSeparator)
                lastMeaningful.Visible = false;
        }

        /// <summary>
        /// Returns true if any available, enabled non-separator item exists at this level or in an
        /// available submenu. A parent item is enabled only if one of its children is, except where
        /// noted for a MenuStrip.
        /// </summary>
        private bool SynchronizeToolStripCore(ToolStripItemCollection toolStripItems)
        {
            var anyPresents = false;

            foreach (var item in toolStripItems.Cast<ToolStripItem>())
            {
                SynchronizeToolStripItem(item);

                if (!anyPresents && !(item is ToolStripSeparator)
                    && item.Available && item.Enabled)
                    anyPresents = true;
                var container = item as ToolStripDropDownItem;
                if (container != null && container.HasDropDownItems && container.Available)
                {
                    var childPresent = SynchronizeToolStripCore(container.DropDownItems);

                    // Items placed directly on a MenuStrip stay enabled even when none of their
                    // children can be used.
                    if (container.GetCurrentParent() is MenuStrip)
                    {
                        container.Enabled = true;
                    }
                    else
                    {
                        container.Enabled = childPresent;
                    }

                    anyPresents |= childPresent;
                }
            }

            return anyPresents;
        }

        private void ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Tag is read at click time; an item whose Tag is no longer a CommandID does
            // nothing.
            var commandID = ((ToolStripItem)sender).Tag as CommandID;
            if (commandID == null)
                return;

            GlobalInvoke(commandID);
        }
    }
}
