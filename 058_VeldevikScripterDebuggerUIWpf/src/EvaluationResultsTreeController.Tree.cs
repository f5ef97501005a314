using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Evaluates expressions into a tree view: one item per root expression, children evaluated
    /// when an item is first expanded. One evaluation runs at a time (a new one cancels the old);
    /// with PreserveExpandedNodes the branches expanded before are evaluated and expanded again.
    /// </summary>
    public class EvaluationResultsTreeController : IDisposable
    {
        private readonly IExpressionEvaluator evaluator;
        private readonly IHost host;
        private TreeView treeView;
        private volatile bool evaluationInProgress;
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Paths of the expanded items, recorded after every expand and collapse.
        /// </summary>
        private HashSet<string> expandedNodePaths = new HashSet<string>();

        public EvaluationResultsTreeController(IExpressionEvaluator evaluator, TreeView treeView, IHost host)
        {
            this.evaluator = evaluator;
            this.treeView = treeView;
            this.host = host;

            treeView.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(TreeView_Expanded));
            treeView.AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler(TreeView_Collapsed));
        }

        /// <summary>
        /// The panel or dialog that shows the tree.
        /// </summary>
        public interface IHost
        {
            /// <summary>
            /// An evaluation started, ended or was asked to cancel.
            /// </summary>
            void OnStateChanged();

            /// <summary>
            /// The user expanded the item and its children are in place.
            /// </summary>
            void OnNodeExpanded(TreeViewItem node);
        }

        public bool IsEvaluationInProgress => evaluationInProgress;

        public bool IsCancellationRequested => cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested;

        public EvaluationResult GetResultFromNode(TreeViewItem node)
        {
            return EvaluationResultsTreeHelper.GetResultFromNode(node);
        }

        public Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression)
        {
            return evaluator.SetExpressionValueAsync(leftSideExpression, rightSideExpression);
        }

        public async Task EvaluateExpressionsAsync(IEnumerable<string> rootExpressions, EvaluationResultsTreeControllerOptions options)
        {
            var preserveExpandedNodes = (options & EvaluationResultsTreeControllerOptions.PreserveExpandedNodes) != 0;
            try
            {
                async Task<IEnumerable<EvaluationResult>> GetResultsAsync()
                {
                    var results = new List<EvaluationResult>();
                    foreach (var expression in rootExpressions)
                    {
                        // Once a cancellation finished, no further roots are evaluated.
                        if (!evaluationInProgress)
                            break;

                        results.Add(await evaluator.EvaluateExpressionAsync(expression, cancellationTokenSource.Token));
                    }

                    return results;
                }

                await PerformEvaluationTransaction(() => EvaluateRecursivelyAsync(
                    GetResultsAsync,
                    treeView.Items,
                    preserveExpandedNodes ? new HashSet<string>(expandedNodePaths) : new HashSet<string>(),
                    true));
            }
            catch (OperationCanceledException)
            {
                // Partial results and the in-progress item are cleared instead of being shown.
                treeView.Items.Clear();
            }
        }

        public async Task CancelEvaluationAsync()
        {
            if (!IsEvaluationInProgress)
                return;

            cancellationTokenSource.Cancel();
            host?.OnStateChanged();

            // Waits until the running transaction's cleanup cleared the flag.
            while (IsEvaluationInProgress)
                await Task.Delay(10);

            host?.OnStateChanged();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && treeView != null)
            {
                treeView.RemoveHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(TreeView_Expanded));
                treeView.RemoveHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler(TreeView_Collapsed));
                treeView = null;
            }
        }

        private void GetExpandedNodePathsRecursive(ItemCollection items, HashSet<string> result)
        {
            foreach (var item in items)
            {
                if (item is TreeViewItem node && node.IsExpanded && GetResultFromNode(node) != null)
                {
                    result.Add(EvaluationResultsTreeHelper.GetNodePath(node));
                    GetExpandedNodePathsRecursive(node.Items, result);
                }
            }
        }

        private void UpdateExpandedNodePaths()
        {
            if (treeView == null)
                return;
            var paths = new HashSet<string>();
            GetExpandedNodePathsRecursive(treeView.Items, paths);
            expandedNodePaths = paths;
        }

        private async void TreeView_Expanded(object sender, RoutedEventArgs e)
        {
            var node = e.OriginalSource as TreeViewItem;
            if (node == null)
                return;

            if (EvaluationResultsTreeHelper.IsNodeToBeEvaluatedOnExpand(node))
            {
                try
                {
                    await PerformEvaluationTransaction(
                        () => EvaluateRecursivelyAsync(
                            () => evaluator.EvaluateChildrenAsync(GetResultFromNode(node).Expression, cancellationTokenSource.Token),
                            node.Items, new HashSet<string>(), false));
                    node.IsExpanded = true;
                    host?.OnNodeExpanded(node);
                }
                catch (OperationCanceledException)
                {
                    // Evaluated again the next time it is expanded.
                    EvaluationResultsTreeHelper.MakeNodeToBeEvaluatedOnExpand(node);
                }
            }

            UpdateExpandedNodePaths();
        }

        private void TreeView_Collapsed(object sender, RoutedEventArgs e)
        {
            UpdateExpandedNodePaths();
        }

        private async Task EvaluateRecursivelyAsync(
            Func<Task<IEnumerable<EvaluationResult>>> getResults,
            ItemCollection resultNodes,
            HashSet<string> expandedPaths,
            bool isRootNode)
        {
            EvaluationResultsTreeHelper.ClearAndAddEvaluationInProgressNode(resultNodes);

            var results = await getResults();

            // Results replace the placeholder only after they all arrived.
            resultNodes.Clear();
            var expandingNodes = new List<TreeViewItem>();
            foreach (var result in results)
            {
                var node = EvaluationResultsTreeHelper.MakeResultNode(result, isRootNode);
                resultNodes.Add(node);

                var path = EvaluationResultsTreeHelper.GetNodePath(node);
                if (path != null && expandedPaths.Remove(path) && EvaluationResultsTreeHelper.IsNodeToBeEvaluatedOnExpand(node))
                    expandingNodes.Add(node);
            }

            foreach (var node in expandingNodes)
            {
                await EvaluateRecursivelyAsync(
                    () => evaluator.EvaluateChildrenAsync(GetResultFromNode(node).Expression, cancellationTokenSource.Token),
                    node.Items, expandedPaths, false);
                node.IsExpanded = true;
            }
        }

        private async Task PerformEvaluationTransaction(Func<Task> action)
        {
            if (evaluationInProgress)
                await CancelEvaluationAsync();

            evaluationInProgress = true;
            cancellationTokenSource = new CancellationTokenSource();
            host?.OnStateChanged();

            try
            {
                await action();
            }
            finally
            {
                evaluationInProgress = false;
                Utilities.Dispose(ref cancellationTokenSource);
                host?.OnStateChanged();
            }
        }
    }
}
