/*
 * Hosts a watches panel inside a MAUI view and gives it a context menu. The constructor detaches
 * the panel's results tree view and makes it this view's control, then builds flyout items that
 * forward to the panel's commands. Most items have a can-execute check that asks the panel. Each
 * selection change in the tree view calls UpdateCommands, so the menu re-queries those checks.
 */
using System;
using System.ComponentModel;
using MitaVo.Maui;

using Microsoft.Maui.Controls;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <summary>
    /// Represents a watches view that allows to watch for expressions.
    /// Please refer to <see cref="IEvaluationPanel"/>
    /// for more information about this class.
    /// </summary>
    public class WatchesView : BaseEvaluationView
    {
        /// <summary>
        /// Menu items are kept in fields so UpdateCommands can reach their commands after
        /// construction.
        /// </summary>
        private readonly MenuFlyoutItem copyMenuItem;

        private readonly MenuFlyoutItem copyValueMenuItem;

        private readonly MenuFlyoutItem clearAllMenuItem;

        private readonly MenuFlyoutItem addToWatchMenuItem;

        private readonly MenuFlyoutItem editWatchMenuItem;

        private readonly MenuFlyoutItem deleteWatchMenuItem;

        private readonly MenuFlyoutItem setValueMenuItem;

        /// <summary>
        /// Owns the tree view and all watch logic; this view only delegates to it.
        /// </summary>
        private readonly MitaVo.WatchesPanel watchesPanel;

        public WatchesView()
        {
            watchesPanel = new MitaVo.WatchesPanel();
            // Clears the tree view's parent before it becomes this view's control.
            watchesPanel.ResultsTreeView.Parent = null;
            // Calls the base setter directly, since this class's own Control setter discards its
            // value.
            base.Control = watchesPanel.ResultsTreeView;

            var menu = new MenuFlyout();
            menu.Add(copyMenuItem = new MenuFlyoutItem
            {
                Text = $"Copy",
                Command = new Command(() => watchesPanel.RunCopyCommand(), () => watchesPanel.CanRunCopyCommand()),
            });
            menu.Add(copyValueMenuItem = new MenuFlyoutItem
            {
                Text = $"Copy Value",
                Command = new Command(() => watchesPanel.RunCopyValueCommand(), () => watchesPanel.CanRunCopyCommand()),
            });
            menu.Add(clearAllMenuItem = new MenuFlyoutItem
            {
                Text = $"Clear All",
                Command = new Command(() => watchesPanel.Clear(), () => watchesPanel.CanClear()),
            });
            menu.Add(addToWatchMenuItem = new MenuFlyoutItem
            {
                Text = $"Add to Watch",
                Command = new Command(() => watchesPanel.RunAddWatchCommand()),
            });
            menu.Add(editWatchMenuItem = new MenuFlyoutItem
            {
                Text = $"Edit Watch",
                Command = new Command(() => watchesPanel.RunEditWatchCommand(), () => watchesPanel.CanEditWatch()),
            });
            menu.Add(deleteWatchMenuItem = new MenuFlyoutItem
            {
                Text = $"Delete Watch",
                Command = new Command(() => watchesPanel?.DeleteSelectedWatch(), () => watchesPanel.CanDeleteWatch()),
            });
            menu.Add(new MenuFlyoutSeparator());
            menu.Add(setValueMenuItem = new MenuFlyoutItem
            {
                Text = $"Set Value...",
                Command = new Command(() => watchesPanel.RunSetValueCommand(), () => watchesPanel.CanRunSetValueCommand()),
            });

            // The flyout is attached to this whole view rather than to the tree view itself.
            FlyoutBase.SetContextFlyout(this, menu);

            // Without this subscription, item enablement would not follow the current selection.
            watchesPanel.ResultsTreeView.SelectionChanged += WatchesTreeView_SelectionChanged;
        }

        /// <summary>
        /// Gets or sets debugger instance.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get
            {
                // Goes through the WatchesPanel property, which returns the same field, so the
                // debugger lives only on the panel.
                return WatchesPanel.Debugger;
            }

            set
            {
                WatchesPanel.Debugger = value;
            }
        }

        /// <summary>
        /// Gets watches panel control.
        /// </summary>
        public MitaVo.WatchesPanel WatchesPanel => watchesPanel;

        /// <inheritdoc/>
        public override global::MitaVo.Control Control
        {
            get
            {
                // Reads the panel's tree view directly instead of any stored value.
                return watchesPanel.ResultsTreeView;
            }

            // Ignores the assigned value, so outside code cannot replace the control.
            set
            {
            }
        }

        /// <inheritdoc/>
        public virtual void UpdateCommands()
        {
            (copyMenuItem.Command as Command)?.ChangeCanExecute();
            (addToWatchMenuItem.Command as Command)?.ChangeCanExecute();
            (editWatchMenuItem.Command as Command)?.ChangeCanExecute();
            (copyValueMenuItem.Command as Command)?.ChangeCanExecute();
            (clearAllMenuItem.Command as Command)?.ChangeCanExecute();
            (deleteWatchMenuItem.Command as Command)?.ChangeCanExecute();
            (setValueMenuItem.Command as Command)?.ChangeCanExecute();
        }

        /// <summary>
        /// Uses neither sender nor event data; any selection change triggers a full refresh.
        /// </summary>
        private void WatchesTreeView_SelectionChanged(object? sender, EventArgs e)
        {
            // Raises CanExecuteChanged on every item's command so MAUI re-evaluates each
            // can-execute check against the new selection.
            UpdateCommands();
        }
    }
}
