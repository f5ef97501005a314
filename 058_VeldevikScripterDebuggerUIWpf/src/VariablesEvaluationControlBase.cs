using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Base of the panels that show evaluation results in a tree (Locals, Watches): holds the
    /// debugger and the tree controller that evaluates into <see cref="ResultsTreeView"/>, and the
    /// Set Value command of the tree's context menu.
    /// </summary>
    [ToolboxItem(false)]
    public class VariablesEvaluationControlBase : UserControl, EvaluationResultsTreeController.IHost
    {
        private IScriptDebuggerBase debugger;
        private EvaluationResultsTreeController treeController;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScriptDebuggerBase Debugger
        {
            get => debugger;
            set
            {
                if (debugger == value)
                    return;
                var oldValue = debugger;
                debugger = value;
                OnDebuggerChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Evaluates into <see cref="ResultsTreeView"/>; null while there is no debugger.
        /// </summary>
        [Browsable(false)]
        public EvaluationResultsTreeController TreeController => treeController;

        /// <summary>
        /// The tree the results are shown in.
        /// </summary>
        protected virtual TreeView ResultsTreeView => null;

        /// <summary>
        /// Cancels a running evaluation.
        /// </summary>
        public Task CancelEvaluationAsync()
        {
            return treeController?.CancelEvaluationAsync() ?? Task.CompletedTask;
        }

        void EvaluationResultsTreeController.IHost.OnStateChanged()
        {
        }

        void EvaluationResultsTreeController.IHost.OnNodeExpanded(TreeViewItem node)
        {
        }

        /// <summary>
        /// Rebuilds the tree controller for the new debugger's evaluator.
        /// </summary>
        protected virtual void OnDebuggerChanged(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            Utilities.Dispose(ref treeController);
            if (newValue != null && ResultsTreeView != null)
                treeController = new EvaluationResultsTreeController(newValue.ExpressionEvaluator, ResultsTreeView, this);
        }

        /// <summary>
        /// Clears the tree when the session ends (on the tree's thread).
        /// </summary>
        protected void ClearResultsOnDebuggingStopped(IScriptDebuggerBase oldValue, IScriptDebuggerBase newValue)
        {
            if (oldValue != null)
                oldValue.DebuggingStopped -= Debugger_DebuggingStopped;
            if (newValue != null)
                newValue.DebuggingStopped += Debugger_DebuggingStopped;
        }

        /// <summary>
        /// The context menu's Set Value: enabled for a value under the mouse when the debugger can
        /// set values; the item is kept in the menu's Tag for the click.
        /// </summary>
        protected void UpdateSetValueMenuItem(ContextMenu contextMenu, MenuItem setValueMenuItem)
        {
            var node = TreeViewUtility.GetItemAtMouseCursor(ResultsTreeView);
            setValueMenuItem.IsEnabled = node?.Tag is ValueEvaluationResult;
            setValueMenuItem.Visibility = Debugger != null && (Debugger.Capabilities & DebuggerCapabilities.SetValue) != 0
                ? Visibility.Visible : Visibility.Collapsed;
            contextMenu.Tag = node;
        }

        protected async void ShowSetValueUI(ContextMenu contextMenu)
        {
            await SetValueHelper.ShowSetValueUIAsync(contextMenu.Tag as TreeViewItem, Window.GetWindow(this), TreeController);
        }

        protected static MenuItem AddMenuItem(ContextMenu menu, string name, string header, RoutedEventHandler click)
        {
            var item = new MenuItem { Name = name, Header = header };
            item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        private void Debugger_DebuggingStopped(object sender, DebuggingStoppedEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(() => ResultsTreeView?.Items.Clear()));
        }
    }
}
