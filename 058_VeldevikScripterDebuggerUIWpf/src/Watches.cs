using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Watch expressions evaluated into a tree while a session runs: added from the context menu
    /// (WatchDialog), by drag and drop or by other panels, edited by double-click, deleted with Del.
    /// The list is kept between sessions; the tree is cleared when a session stops.
    /// </summary>
    public class Watches : VariablesEvaluationControlBase
    {
        private readonly List<string> watches = new List<string>();
        private readonly ContextMenu watchesContextMenu = new ContextMenu();
        private readonly MenuItem cmiCopy;
        private readonly MenuItem cmiCopyValue;
        private readonly MenuItem cmiClearAll;
        private readonly MenuItem editWatchMenuItem;
        private readonly MenuItem deleteWatchMenuItem;
        private readonly MenuItem setValueMenuItem;

        /// <summary>
        /// Expression to select after the next evaluation; empty when none is pending.
        /// </summary>
        private string currentExpression = string.Empty;

        public Watches()
        {
            AddMenuItem(watchesContextMenu, "addWatchMenuItem", StringConsts.AddWatchCaption, (o, e) => ShowWatchDialog(null, true));
            editWatchMenuItem = AddMenuItem(watchesContextMenu, "editWatchMenuItem", StringConsts.EditWatchCaption, (o, e) => ShowWatchDialog(SelectedWatch, false));
            deleteWatchMenuItem = AddMenuItem(watchesContextMenu, "deleteWatchMenuItem", StringConsts.DeleteWatchCaption, (o, e) => DeleteSelectedWatch());
            watchesContextMenu.Items.Add(new Separator());
            cmiCopy = AddMenuItem(watchesContextMenu, "cmiCopy", StringConsts.CopyCaption, CopyMenuItem_Click);
            cmiCopyValue = AddMenuItem(watchesContextMenu, "cmiCopyValue", StringConsts.CopyValueCaption, CopyValueMenuItem_Click);
            cmiClearAll = AddMenuItem(watchesContextMenu, "cmiClearAll", StringConsts.ClearAllCaption, (o, e) => Clear());
            setValueMenuItem = AddMenuItem(watchesContextMenu, "setValueMenuItem", "Set Value...", (o, e) => ShowSetValueUI(watchesContextMenu));

            watchesTreeView = new TreeView { Name = "watchesTreeView", ContextMenu = watchesContextMenu, AllowDrop = true };
            watchesTreeView.ContextMenuOpening += WatchesTreeView_ContextMenuOpening;
            watchesTreeView.MouseDoubleClick += (o, e) => ShowWatchDialog(SelectedWatch, false);
            watchesTreeView.KeyDown += (o, e) =>
            {
                if (e.Key == Key.Delete)
                    DeleteSelectedWatch();
            };
            watchesTreeView.DragOver += (o, e) =>
            {
                e.Effects = Debugger != null && Debugger.IsStarted && e.Data.GetDataPresent(typeof(string)) ? DragDropEffects.Copy : DragDropEffects.None;
                e.Handled = true;
            };
            watchesTreeView.Drop += (o, e) =>
            {
                if (Debugger != null && Debugger.IsStarted && e.Data.GetData(typeof(string)) is string expression)
                    AddWatch(expression);
            };
            Content = watchesTreeView;
        }

        /// <summary>
        /// The tree of watches.
        /// </summary>
        public TreeView watchesTreeView { get; }

        /// <summary>
        /// The expression of the selected root or child item, or null.
        /// </summary>
        public string SelectedWatch => EvaluationResultsTreeHelper.GetResultFromNode(watchesTreeView.SelectedItem as TreeViewItem)?.Expression;

        protected override TreeView ResultsTreeView => watchesTreeView;

        /// <summary>
        /// Adds the watch (unless checkIfExists and it is there) and selects it after evaluation
        /// when selectAdded.
        /// </summary>
        public void AddWatch(string expression, bool checkIfExists, bool selectAdded)
        {
            if (selectAdded)
                currentExpression = expression;

            if (!checkIfExists || !watches.Contains(expression))
            {
                watches.Add(expression);
                EvaluateWatchExpressions();
            }
        }

        public void AddWatch(string expression)
        {
            watches.Add(expression);
            EvaluateWatchExpressions();
        }

        /// <summary>
        /// Evaluates the watch expressions (only while a session runs).
        /// </summary>
        public virtual async void EvaluateWatchExpressions()
        {
            if (Debugger == null || !Debugger.IsStarted || TreeController == null)
                return;

            await TreeController.EvaluateExpressionsAsync(watches.ToArray(), EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);
            SelectCurrent();
        }

        public void Clear()
        {
            watches.Clear();
            watchesTreeView.Items.Clear();
        }

        /// <summary>
        /// Selects the root item of the pending expression; the request applies to one evaluation.
        /// </summary>
        protected virtual void SelectCurrent()
        {
            if (string.IsNullOrEmpty(currentExpression))
                return;

            foreach (var item in watchesTreeView.Items)
            {
                if (item is TreeViewItem node && EvaluationResultsTreeHelper.GetResultFromNode(node)?.Expression == currentExpression)
                {
                    node.IsSelected = true;
                    break;
                }
            }

            currentExpression = string.Empty;
        }

        protected override void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            base.OnDebuggerChanged(oldValue, newValue);
            ClearResultsOnDebuggingStopped(oldValue, newValue);
        }

        private void ShowWatchDialog(string expression, bool addWatch)
        {
            if (expression == null && !addWatch)
                return;

            var dialog = new WatchDialog { Owner = Window.GetWindow(this) };
            dialog.expressionTextBox.Text = expression ?? string.Empty;
            if (dialog.ShowDialog() != true)
                return;

            string newExpression = dialog.expressionTextBox.Text;
            if (addWatch)
            {
                AddWatch(newExpression);
                return;
            }

            int index = watches.IndexOf(expression);
            if (index < 0)
                return;
            watches[index] = newExpression;
            EvaluateWatchExpressions();
        }

        private void DeleteSelectedWatch()
        {
            string expression = SelectedWatch;
            if (expression == null || !watches.Remove(expression))
                return;
            EvaluateWatchExpressions();
        }

        private void WatchesTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool selected = !string.IsNullOrEmpty(SelectedWatch);
            deleteWatchMenuItem.IsEnabled = editWatchMenuItem.IsEnabled = cmiCopy.IsEnabled = selected;
            cmiCopyValue.IsEnabled = (watchesTreeView.SelectedItem as TreeViewItem)?.Tag is ValueEvaluationResult;
            cmiClearAll.IsEnabled = watches.Count > 0;
            UpdateSetValueMenuItem(watchesContextMenu, setValueMenuItem);
        }

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string expression = SelectedWatch;
            if (!string.IsNullOrEmpty(expression))
                Clipboard.SetText(expression);
        }

        private void CopyValueMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if ((watchesTreeView.SelectedItem as TreeViewItem)?.Tag is ValueEvaluationResult valueResult && !string.IsNullOrEmpty(valueResult.ValueString))
                Clipboard.SetText(valueResult.ValueString);
        }
    }
}
