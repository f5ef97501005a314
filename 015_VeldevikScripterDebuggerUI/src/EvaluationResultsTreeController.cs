/*
 * Evaluates expressions on an IExpressionEvaluator and shows the results in a TreeView, loading a
 * node's children only when it is expanded. Each root or child evaluation runs inside
 * PerformEvaluationTransaction, which first cancels and awaits any running evaluation, creates a
 * fresh CancellationTokenSource, sets evaluationInProgress and calls onStateChanged at the start
 * and end. Paths of expanded nodes are recomputed after every expand and collapse, so a later root
 * evaluation with PreserveExpandedNodes can re-expand the same paths. Tree events are hooked in
 * the constructor and unhooked in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using System.Threading;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI
{
    public class EvaluationResultsTreeController : IDisposable
    {
        private readonly IExpressionEvaluator evaluator;
        private readonly Action onStateChanged;
        private TreeView treeView;
        /// <summary>
        /// Volatile because CancelEvaluationAsync polls it across awaits while the transaction's
        /// finally block clears it.
        /// </summary>
        private volatile bool evaluationInProgress = false;
        /// <summary>
        /// Null outside a transaction; it is disposed and nulled when each transaction ends.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private EvaluationResultsTreeImages images;

        /// <summary>
        /// Replaced as a whole set after each expand or collapse, never edited in place.
        /// </summary>
        private HashSet<string> expandedNodePaths = new HashSet<string>();

        public EvaluationResultsTreeController(IExpressionEvaluator evaluator, TreeView treeView, Action onStateChanged)
        {
            this.evaluator = evaluator;
            this.treeView = treeView;
            this.onStateChanged = onStateChanged;

            treeView.BeforeExpand += TreeView_BeforeExpand;
            treeView.AfterExpand += TreeView_AfterExpand;
            treeView.AfterCollapse += TreeView_AfterCollapse;

            InitializeImages(treeView);
        }

        public bool IsEvaluationInProgress => evaluationInProgress;

        /// <summary>
        /// False when no transaction is running, because the source is null then.
        /// </summary>
        public bool IsCancellationRequested => cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested;

        public EvaluationResult GetResultFromNode(TreeNode node)
        {
            return EvaluationResultsTreeHelper.GetResultFromNode(node);
        }

        public async Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression)
        {
            return await evaluator.SetExpressionValueAsync(leftSideExpression, rightSideExpression);
        }

        public async Task EvaluateExpressionsAsync(IEnumerable<string> rootExpressions, EvaluationResultsTreeControllerOptions options)
        {
            try
            {
                var preserveExpandedNodes = options.HasFlag(EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);

                // The placeholder appears immediately, before any older evaluation is cancelled.
                EvaluationResultsTreeHelper.ClearAndAddEvaluationInProgressNode(treeView.Nodes, images);

                async Task<IEnumerable<EvaluationResult>> GetResultsAsync()
                {
                    var results = new List<EvaluationResult>();
                    foreach (var i in rootExpressions)
                    {
                        if (!evaluationInProgress)
                        {
                            break;
                        }

                        // Expressions are evaluated one after another; the token is read on each
                        // pass, so it belongs to the transaction currently running.
                        results.Add(await evaluator.EvaluateExpressionAsync(i, cancellationTokenSource.Token));
                    }
                    return results;
                };

                await PerformEvaluationTransaction(async () =>
                {
                    await EvaluateRecursivelyAsync(GetResultsAsync,
                        treeView.Nodes,
                        preserveExpandedNodes ? new HashSet<string>(expandedNodePaths) : new HashSet<string>(), true);
                }
                );
            }
            catch (OperationCanceledException)
            {
                // Cancellation clears the whole tree, including the placeholder.
                treeView.Nodes.Clear();
            }
        }

        public async Task CancelEvaluationAsync()
        {
            // Does nothing when idle.
            if (!IsEvaluationInProgress)
            {
                return;
            }

            // cancel evaluation
            cancellationTokenSource.Cancel();
            // The first callback runs right after the cancel request, while
            // IsCancellationRequested is true, so the dialog can disable its Cancel button.
            onStateChanged();

            // wait until evaluation is interrupted
            while (IsEvaluationInProgress)
            {
                // Polls every 10 ms until the transaction's finally block clears the flag.
                await Task.Delay(10);
            }

            // The second callback reports the finished state.
            onStateChanged();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (treeView != null)
                {
                    treeView.BeforeExpand -= TreeView_BeforeExpand;
                    treeView.AfterExpand -= TreeView_AfterExpand;
                    treeView.AfterCollapse -= TreeView_AfterCollapse;
                    // Nulling the tree makes a repeated Dispose do nothing.
                    treeView = null;
                }
            }
        }

        private void InitializeImages(TreeView treeView)
        {
            images = new EvaluationResultsTreeImages();
            treeView.ImageList = images.ImageList;
        }

        private IEnumerable<string> GetExpandedNodePaths()
        {
            var result = new List<string>();

            GetExpandedNodePathsRecursive(treeView.Nodes, result);

            return result;
        }

        private void GetExpandedNodePathsRecursive(TreeNodeCollection nodes, List<string> result)
        {
            foreach (TreeNode i in nodes)
            {
                // Only expanded nodes are descended into, so expanded children under a collapsed
                // parent are not recorded.
                if (i.IsExpanded)
                {
                    result.Add(EvaluationResultsTreeHelper.GetNodePath(i));

                    GetExpandedNodePathsRecursive(i.Nodes, result);
                }
            }
        }

        private void UpdateExpandedNodePaths()
        {
            expandedNodePaths = new HashSet<string>(GetExpandedNodePaths());
        }

        private async void TreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var node = e.Node;

            // Only nodes still marked for lazy loading are evaluated; nodes already loaded expand
            // normally.
            if (EvaluationResultsTreeHelper.IsNodeToBeEvaluatedOnExpand(node))
            {
                try
                {
                    // The expansion itself is not cancelled, so the placeholder shows first;
                    // starting this transaction also cancels any evaluation already running.
                    await PerformEvaluationTransaction(
                        () => EvaluateRecursivelyAsync(
                            () => evaluator.EvaluateChildrenAsync(EvaluationResultsTreeHelper.GetResultFromNode(node).Expression, cancellationTokenSource.Token), node.Nodes, new HashSet<string>(), false));
                    node.Expand();
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the node is marked for lazy loading again, so the next
                    // expand retries.
                    EvaluationResultsTreeHelper.MakeNodeToBeEvaluatedOnExpand(node);
                }
            }
        }

        private void TreeView_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            UpdateExpandedNodePaths();
        }

        private void TreeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            UpdateExpandedNodePaths();
        }

        private async Task EvaluateRecursivelyAsync(Func<Task<IEnumerable<EvaluationResult>>> getResults,
            TreeNodeCollection resultNodes,
            HashSet<string> expandedNodePaths, bool isRootNode)
        {
            EvaluationResultsTreeHelper.ClearAndAddEvaluationInProgressNode(resultNodes, images);

            var results = await getResults();

            // The placeholder is removed only after all results have arrived.
            resultNodes.Clear();
            var expandingNodes = new List<TreeNode>();
            foreach (var i in results)
            {
                var node = EvaluationResultsTreeHelper.MakeResultNode(i, images, isRootNode);
                resultNodes.Add(node);

                var path = EvaluationResultsTreeHelper.GetNodePath(node);
                if (expandedNodePaths.Contains(path))
                {
                    expandingNodes.Add(node);
                    // A matched path is removed from the working set, which is shared with the
                    // nested calls below.
                    expandedNodePaths.Remove(path);
                }
            }

            // Children are loaded sequentially after all siblings are added. For example, if root
            // X and its child Y were both expanded, X's children are evaluated, then Y's children
            // inside that call, and then each node is expanded.
            foreach (var i in expandingNodes)
            {
                await EvaluateRecursivelyAsync(() => evaluator.EvaluateChildrenAsync(EvaluationResultsTreeHelper.GetResultFromNode(i).Expression, cancellationTokenSource.Token), i.Nodes, expandedNodePaths, false);
                i.Expand();
            }
        }

        private async Task PerformEvaluationTransaction(Func<Task> action)
        {
            // A new transaction waits for the old one to stop, so at most one runs at a time.
            if (evaluationInProgress)
            {
                // cancel all old background work
                await CancelEvaluationAsync();
            }

            evaluationInProgress = true;
            cancellationTokenSource = new CancellationTokenSource();
            onStateChanged();

            try
            {
                await action();
            }
            finally
            {
                // Runs also on cancellation or failure, so the flag and token source are always
                // reset before the exception reaches the caller.
                evaluationInProgress = false;
                Utilities.Dispose(ref cancellationTokenSource);
                onStateChanged();
            }
        }

    }
}
