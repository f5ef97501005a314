using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Local variables of the current stack frame in a tree; a variable can be copied, added to
    /// the watches or (when the debugger can) set.
    /// </summary>
    public class Locals : VariablesEvaluationControlBase
    {
        private readonly ContextMenu localsContextMenu = new ContextMenu();
        private readonly MenuItem cmiCopy;
        private readonly MenuItem cmiCopyValue;
        private readonly MenuItem addToWatchMenuItem;
        private readonly MenuItem setValueMenuItem;

        public Locals()
        {
            cmiCopy = AddMenuItem(localsContextMenu, "cmiCopy", StringConsts.CopyCaption, CopyMenuItem_Click);
            cmiCopyValue = AddMenuItem(localsContextMenu, "cmiCopyValue", StringConsts.CopyValueCaption, CopyValueMenuItem_Click);
            addToWatchMenuItem = AddMenuItem(localsContextMenu, "addToWatchMenuItem", StringConsts.AddToWatchCaption, AddToWatchMenuItem_Click);
            setValueMenuItem = AddMenuItem(localsContextMenu, "setValueMenuItem", "Set Value...", (o, e) => ShowSetValueUI(localsContextMenu));

            localsTreeView = new TreeView { Name = "localsTreeView", ContextMenu = localsContextMenu };
            localsTreeView.ContextMenuOpening += LocalsTreeView_ContextMenuOpening;
            Content = localsTreeView;
        }

        /// <summary>
        /// Occurs when the user asks to add the selected variable to the watches.
        /// </summary>
        public event EventHandler<AddToWatchClickEventArgs> AddToWatchClick;

        /// <summary>
        /// The tree of local variables.
        /// </summary>
        public TreeView localsTreeView { get; }

        /// <summary>
        /// The expression of the selected item, or null.
        /// </summary>
        public string SelectedExpression => EvaluationResultsTreeHelper.GetResultFromNode(localsTreeView.SelectedItem as TreeViewItem)?.Expression;

        protected override TreeView ResultsTreeView => localsTreeView;

        /// <summary>
        /// Evaluates the variables and shows them; items expanded before stay expanded. Does
        /// nothing outside a debugging session.
        /// </summary>
        public virtual async Task EvaluateVariables(IEnumerable<string> variableNames)
        {
            if (Debugger == null || !Debugger.IsStarted || TreeController == null)
                return;

            await TreeController.EvaluateExpressionsAsync(variableNames, EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);
        }

        protected override void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            base.OnDebuggerChanged(oldValue, newValue);
            ClearResultsOnDebuggingStopped(oldValue, newValue);
        }

        private void LocalsTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            cmiCopy.IsEnabled = cmiCopyValue.IsEnabled = addToWatchMenuItem.IsEnabled = !string.IsNullOrEmpty(SelectedExpression);
            UpdateSetValueMenuItem(localsContextMenu, setValueMenuItem);
        }

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string expression = SelectedExpression;
            if (!string.IsNullOrEmpty(expression))
                Clipboard.SetText(expression);
        }

        private void CopyValueMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if ((localsTreeView.SelectedItem as TreeViewItem)?.Tag is ValueEvaluationResult valueResult && !string.IsNullOrEmpty(valueResult.ValueString))
                Clipboard.SetText(valueResult.ValueString);
        }

        private void AddToWatchMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string expression = SelectedExpression;
            if (!string.IsNullOrEmpty(expression))
                AddToWatchClick?.Invoke(this, new AddToWatchClickEventArgs { Expression = expression });
        }
    }
}
