/*
 * Drives a tree control that shows the results of evaluating debugger expressions, and fills nodes
 * on demand as the user expands them. Each evaluation runs inside PerformEvaluationTransaction,
 * whether it covers the root expressions or one node's children. That method first cancels and
 * waits out any running evaluation, then owns the in-progress flag and a fresh cancellation source
 * until it finishes. EvaluateRecursivelyAsync replaces a node's children with a progress
 * placeholder, awaits the results, builds nodes through EvaluationResultsTreeHelper and re-expands
 * those whose paths were recorded. Expand and collapse events keep that recorded set current, so a
 * later root evaluation can restore the same expansion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Drawing;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public class EvaluationResultsTreeController : DisposableObject
    {
        /// <summary>
        /// Invoked when a transaction starts and ends, and before and after a cancellation
        /// completes, so the host can re-read IsEvaluationInProgress and IsCancellationRequested.
        /// </summary>
        private readonly Action onStateChanged;
        private readonly IExpressionEvaluator evaluator;

        private VirtualTreeControl treeView;

        /// <summary>
        /// Volatile because CancelEvaluationAsync polls it in a loop across awaits, while the
        /// running transaction clears it in its finally block.
        /// </summary>
        private volatile bool evaluationInProgress;

        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Holds paths, as built by EvaluationResultsTreeHelper.GetNodePath, of the nodes that were
        /// expanded at the last expand or collapse. It is read only when PreserveExpandedNodes is
        /// requested.
        /// </summary>
        private HashSet<string> expandedNodePaths = new HashSet<string>();

        public EvaluationResultsTreeController(
            IExpressionEvaluator evaluator,
            VirtualTreeControl treeView,
            Action onStateChanged)
        {
            this.evaluator = evaluator;
            this.treeView = treeView;
            this.onStateChanged = onStateChanged;

            treeView.BeforeExpand += TreeView_BeforeExpand;
            treeView.AfterExpand += TreeView_AfterExpand;
            treeView.AfterCollapse += TreeView_AfterCollapse;

            // Any scale factor above 1 selects the large images, so 1.25 already gets the large
            // set (32 pixels by default) rather than the 16-pixel one.
            treeView.ImageList = EvaluationResultsTreeImages.GetImages(treeView.IsDarkBackground, treeView.ScaleFactor > 1);
        }

        public bool IsEvaluationInProgress => evaluationInProgress;

        public bool IsCancellationRequested => cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested;

        internal CancellationTokenSource CancellationTokenSource
        {
            // Creates a source on first access if none exists, so the evaluator always receives a
            // token. Inside a transaction this returns the source that
            // PerformEvaluationTransaction created.
            get { return cancellationTokenSource ?? (cancellationTokenSource = new CancellationTokenSource()); }
        }

        public EvaluationResult GetResultFromNode(TreeControlItem node)
        {
            EvaluationResult result = null;

            result = EvaluationResultsTreeHelper.GetResultFromNode(node);

            return result;
        }

        public async Task<EvaluationResult> SetExpressionValueAsync(string leftSideExpression, string rightSideExpression)
        {
            return await evaluator.SetExpressionValueAsync(leftSideExpression, rightSideExpression, default(CancellationToken));
        }

        public async Task EvaluateExpressionsAsync(IEnumerable<string> exprList, EvaluationResultsTreeControllerOptions options)
        {
            if (treeView is null)
            {
                return;
            }

            string[] rootExpressions = exprList.ToArray();

            // An empty list just empties the tree; no transaction is started and onStateChanged is
            // not called.
            if (rootExpressions.Length == 0)
            {
                treeView.RootItem.Clear();
                return;
            }

            // Evaluates the root expressions one after another with the transaction's token, so
            // results come back in list order.
            async Task<IEnumerable<EvaluationResult>> GetResults()
            {
                List<EvaluationResult> results = new List<EvaluationResult>();

                foreach (string rootExpr in rootExpressions)
                {
                    if (!evaluationInProgress)
                    {
                        break;
                    }

                    EvaluationResult result = await evaluator.EvaluateExpressionAsync(
                        rootExpr,
                        CancellationTokenSource.Token);

                    results.Add(result);
                }

                return results;
            }

            try
            {
                bool preserveExpandedNodes = options.HasFlag(
                    EvaluationResultsTreeControllerOptions.PreserveExpandedNodes);

                EvaluationResultsTreeHelper.ClearAndAddEvaluationInProgressNode(treeView.RootItem);

                // With PreserveExpandedNodes the stored set itself is passed, and
                // EvaluateRecursivelyAsync removes each path it matches from it. Otherwise a new
                // empty set is passed, so every root result appears collapsed.
                await PerformEvaluationTransaction(
                    () => EvaluateRecursivelyAsync(
                        GetResults,
                        treeView.RootItem,
                        preserveExpandedNodes ? expandedNodePaths : new HashSet<string>(),
                        isRootNode: true));
            }
            catch (OperationCanceledException)
            {
                // A cancelled root evaluation leaves the tree empty, showing neither the progress
                // placeholder nor partial results.
                treeView.Clear();
            }
        }

        public async Task CancelEvaluationAsync()
        {
            if (!IsEvaluationInProgress)
            {
                return;
            }

            // Cancelling only signals the token. The loop below then polls every 10 ms until the
            // transaction's finally block resets the flag, so callers resume only after the
            // previous evaluation has fully unwound.
            cancellationTokenSource?.Cancel();
            onStateChanged();

            while (IsEvaluationInProgress)
            {
                await Task.Delay(10);
            }

            onStateChanged();
        }

        protected override void DisposeManaged()
        {
            if (treeView is not null)
            {
                treeView.BeforeExpand -= TreeView_BeforeExpand;
                treeView.AfterExpand -= TreeView_AfterExpand;
                treeView.AfterCollapse -= TreeView_AfterCollapse;
                treeView = null;
            }
        }

        private IEnumerable<string> GetExpandedNodePaths()
        {
            if (treeView is null)
            {
                return Array.Empty<string>();
            }

            List<string> result = new List<string>();

            GetExpandedNodePathsRecursive(treeView.RootItem.Items, result);

            return result;
        }

        /// <summary>
        /// Descends only into expanded nodes, so a node left expanded under a collapsed parent is
        /// not recorded and will not be restored.
        /// </summary>
        private void GetExpandedNodePathsRecursive(IEnumerable<TreeControlItem> nodes, List<string> result)
        {
            foreach (TreeControlItem node in nodes)
            {
                if (node.IsExpanded)
                {
                    string path = EvaluationResultsTreeHelper.GetNodePath(node);

                    if (path is not null)
                    {
                        result.Add(path);
                    }

                    GetExpandedNodePathsRecursive(node.Items, result);
                }
            }
        }

        private void UpdateExpandedNodePaths()
        {
            IEnumerable<string> paths = GetExpandedNodePaths();

            expandedNodePaths = new HashSet<string>(paths);
        }

        private async void TreeView_BeforeExpand(object sender, TreeControlCancelEventArgs e)
        {
            TreeControlItem node = e.Item;

            if (!EvaluationResultsTreeHelper.IsNodeToBeEvaluatedOnExpand(node))
            {
                return;
            }

            // Cancels the control's own expansion so the placeholder child is never shown open.
            // The node is expanded programmatically once real children replace the placeholder,
            // and at that point the check above no longer matches.
            e.Cancel = true;

            try
            {
                await PerformEvaluationTransaction(
                    () => EvaluateRecursivelyAsync(
                        () =>
                        {
                            string expression = EvaluationResultsTreeHelper.GetResultFromNode(node)?.Expression;

                            return evaluator.EvaluateChildrenAsync(expression, CancellationTokenSource.Token);
                        },
                        node,
                        new HashSet<string>(),
                        isRootNode: false));

                node.Expand();
            }
            catch (OperationCanceledException)
            {
                // Puts the placeholder back so the next expand attempt evaluates the children
                // again.
                EvaluationResultsTreeHelper.MakeNodeToBeEvaluatedOnExpand(node);
            }
        }

        private void TreeView_AfterCollapse(object sender, TreeControlEventArgs e)
        {
            UpdateExpandedNodePaths();
        }

        private void TreeView_AfterExpand(object sender, TreeControlEventArgs e)
        {
            UpdateExpandedNodePaths();
        }

        /// <summary>
        /// getResults supplies the children of resultRoot, and expandedNodePaths lists the paths
        /// that should end up expanded. isRootNode selects whether labels show the expression or
        /// the member name.
        /// </summary>
        private async Task EvaluateRecursivelyAsync(
            Func<Task<IEnumerable<EvaluationResult>>> getResults,
            TreeControlItem resultRoot,
            HashSet<string> expandedNodePaths,
            bool isRootNode)
        {
            EvaluationResultsTreeHelper.ClearAndAddEvaluationInProgressNode(resultRoot);

            IEnumerable<EvaluationResult> results = await getResults();

            resultRoot.Clear();

            List<TreeControlItem> expandedResultNodes = new List<TreeControlItem>();

            foreach (EvaluationResult result in results)
            {
                TreeControlItem resultNode = EvaluationResultsTreeHelper.MakeResultNode(result, isRootNode);
                // The node must be attached before its path is taken, because GetNodePath walks up
                // through Parent.
                resultRoot.Add(resultNode);

                string resultNodePath = EvaluationResultsTreeHelper.GetNodePath(resultNode);

                bool nodeHasToBeDisplayedExpanded = resultNodePath is not null && expandedNodePaths.Contains(resultNodePath);

                if (nodeHasToBeDisplayedExpanded)
                {
                    expandedResultNodes.Add(resultNode);
                    // Removing the path means only the first node with a given path is
                    // re-expanded, for example when two siblings produce the same path.
                    expandedNodePaths.Remove(resultNodePath);
                }
            }

            foreach (TreeControlItem childNode in expandedResultNodes)
            {
                Task<IEnumerable<EvaluationResult>> GetChildNodes()
                {
                    EvaluationResult resultChildNode = EvaluationResultsTreeHelper.GetResultFromNode(childNode);

                    return evaluator.EvaluateChildrenAsync(
                        resultChildNode?.Expression,
                        CancellationTokenSource.Token);
                }

                await EvaluateRecursivelyAsync(
                    GetChildNodes,
                    childNode,
                    expandedNodePaths,
                    isRootNode: false);

                // Expanding after the children exist means BeforeExpand finds no placeholder and
                // lets the expansion through.
                childNode.Expand();
            }
        }

        private async Task PerformEvaluationTransaction(Func<Task> action)
        {
            // Only one transaction runs at a time: a running one is cancelled and awaited before
            // the flag and token source are taken over.
            if (evaluationInProgress)
            {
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
                evaluationInProgress = false;
                // The finally block clears the flag even on cancellation or failure, and
                // CancelEvaluationAsync's wait loop depends on that to end.
                Utilities.Dispose(ref cancellationTokenSource);
                onStateChanged();
            }
        }
    }
}
