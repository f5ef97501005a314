/*
 * A locals tree panel that adds an "add to watch" item to the shared context menu. The item is
 * enabled only while an expression is selected, and clicking it raises AddToWatchClick carrying
 * that expression.
 */
using System;
using MitaVo;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Represents a panel with a tree that displays local varaibles.
    /// </summary>
    public class LocalsPanel : BaseEvaluationPanel, IDebuggerLocalsPanel
    {
        private readonly MenuItem addToWatchMenuItem = new();

        public LocalsPanel()
        {
            // Enabled state is recomputed each time the menu opens, so it follows the current
            // selection.
            ResultsTreeView.ContextMenu.Opening += (s, e) =>
            {
                addToWatchMenuItem.Enabled = CanRunAddToWatch;
            };

            ResultsTreeView.ContextMenu.Add(CopyMenuItem);
            ResultsTreeView.ContextMenu.Add(CopyValueMenuItem);
            ResultsTreeView.ContextMenu.Add(addToWatchMenuItem);
            ResultsTreeView.ContextMenu.Add(SetValueSeparator);
            ResultsTreeView.ContextMenu.Add(SetValueMenuItem);

            addToWatchMenuItem.Click += (s, e) =>
            {
                RunAddToWatchCommand();
            };

            // Called after the menu items exist, so the new item gets its caption.
            Localize();
        }

        public event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;

        public virtual bool CanRunAddToWatch => !string.IsNullOrEmpty(SelectedWatch);

        public override void Localize()
        {
            addToWatchMenuItem.Text = Veldevik.Common.StringConsts.AddToWatchCaption;
            base.Localize();
        }

        /// <summary>
        /// Repeats the CanRunAddToWatch check, so a call from outside the menu does nothing when
        /// there is no selection. The event is raised only if a handler is attached.
        /// </summary>
        public virtual void RunAddToWatchCommand()
        {
            string? expr = SelectedWatch;
            if (string.IsNullOrEmpty(expr)) return;
            AddToWatchClick?.Invoke(this, new AddToWatchClickEventArgs()
            {
                Expression = expr
            });
        }
    }
}
