/*
 * Hosts a LocalsPanel's results tree as a MAUI view with a context menu of Copy, Copy Value, Add
 * to Watch and Set Value commands. The constructor takes the panel's tree view as this view's
 * control and builds the menu items, whose commands forward to the panel's Run and CanRun members.
 * It then attaches the menu to this view. Each selection change in the tree view calls
 * UpdateCommands, which makes every item re-query its can-execute check. Debugger and
 * SelectedWatch are read through the same panel.
 */
using System.ComponentModel;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Microsoft.Maui.Controls;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Represents the panel for displaying local variables during debugging.
    /// </summary>
    public class LocalsView : BaseEvaluationView
    {
        private readonly MenuFlyoutItem copyMenuItem;
        private readonly MenuFlyoutItem copyValueMenuItem;
        private readonly MenuFlyoutItem addToWatchMenuItem;
        private readonly MenuFlyoutItem setValueMenuItem;
        /// <summary>
        /// Created once in the constructor and never replaced; it holds the tree view, the debugger
        /// and the command logic that this view forwards to.
        /// </summary>
        private readonly LocalsPanel localsPanel;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalsView"/> class.
        /// </summary>
        public LocalsView()
        {
            localsPanel = new LocalsPanel();

            localsPanel.ResultsTreeView.Parent = null;

            // Fills the base class's Control directly, because the override below ignores
            // assignments and always returns this same tree view.
            base.Control = localsPanel.ResultsTreeView;

            var menuFlyout = new MenuFlyout();
            // Copy and Copy Value share the panel's CanRunCopyCommand check, so the two items are
            // always enabled or disabled together.
            copyMenuItem = new MenuFlyoutItem
            {
                Text = "Copy",
                Command = new Command(() =>
                    localsPanel.RunCopyCommand(), () => localsPanel.CanRunCopyCommand()),
            };
            menuFlyout.Add(copyMenuItem);

            copyValueMenuItem = new MenuFlyoutItem
            {
                Text = "Copy Value",
                Command = new Command(() =>
                    localsPanel.RunCopyValueCommand(), () => localsPanel.CanRunCopyCommand()),
            };
            menuFlyout.Add(copyValueMenuItem);

            // Add to Watch reads the CanRunAddToWatch property, and the value is re-read only when
            // ChangeCanExecute is called on this command.
            addToWatchMenuItem = new MenuFlyoutItem
            {
                Text = "Add to Watch",
                Command = new Command(() =>
                    localsPanel.RunAddToWatchCommand(), () => localsPanel.CanRunAddToWatch),
            };
            menuFlyout.Add(addToWatchMenuItem);

            menuFlyout.Add(new MenuFlyoutSeparator());

            setValueMenuItem = new MenuFlyoutItem
            {
                Text = "Set Value...",
                Command = new Command(() =>
                    localsPanel.RunSetValueCommand(), () => localsPanel.CanRunSetValueCommand()),
            };
            menuFlyout.Add(setValueMenuItem);

            FlyoutBase.SetContextFlyout(this, menuFlyout);

            // A MAUI Command re-checks its can-execute delegate only after ChangeCanExecute, so
            // without this handler the items would keep the enabled state they had when first
            // queried.
            LocalsPanel.ResultsTreeView.SelectionChanged += (s, e) => UpdateCommands();
        }

        /// <summary>
        /// Gets the locals panel.
        /// </summary>
        /// <value>
        /// Panel with locals.
        /// </value>
        public LocalsPanel LocalsPanel => localsPanel;

        /// <summary>
        /// Gets or sets the debugger used in this control.
        /// </summary>
        /// <value>
        /// The debugger.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase? Debugger
        {
            get => localsPanel.Debugger;
            set => localsPanel.Debugger = value;
        }

        /// <inheritdoc/>
        public override global::MitaVo.Control Control
        {
            get
            {
                // The override always returns the panel's tree view, whatever was assigned.
                return localsPanel.ResultsTreeView;
            }

            set
            {
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        public string SelectedWatch => LocalsPanel.SelectedWatch;

        /// <summary>
        /// Updates command target states.
        /// </summary>
        public virtual void UpdateCommands()
        {
            ((Command?)copyMenuItem.Command)?.ChangeCanExecute();
            ((Command?)addToWatchMenuItem.Command)?.ChangeCanExecute();
            ((Command?)copyValueMenuItem.Command)?.ChangeCanExecute();
            ((Command?)setValueMenuItem.Command)?.ChangeCanExecute();
        }
    }
}
