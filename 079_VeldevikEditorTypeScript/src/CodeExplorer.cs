/*
 * Rebuilds a TreeView from the navigation tree a V8Parser returns for one open file, and keeps the
 * user's view across rebuilds. Before clearing, it records the full paths of expanded nodes, the
 * selected node and the top visible node; afterwards it re-expands, reselects and scrolls to nodes
 * whose paths match. Each node carries its NavigationTree in Tag, and a left double-click hands
 * that tag to NavigateToNodeRequested subscribers. A volatile flag drops a rebuild request that
 * arrives while one is still running instead of queueing it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

using Veldevik.Common;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Common.TypeScript.Compiler;

namespace Veldevik.Editor.TypeScript
{
    public class CodeExplorer
    {
        /// <summary>
        /// Index of the namespace image.
        /// </summary>
        internal const int NameSpaceImage = 2;
        /// <summary>
        /// Same value as CodeUtils.ImageDelta, so the tree and the drop-downs show the same icon
        /// for a kind.
        /// </summary>
        private const int ImageDelta = 30;

        /// <summary>
        /// A tree view to show the project code structure.
        /// </summary>
        private TreeView? explorerTreeView;

        /// <summary>
        /// Whether the nodes are currently building.
        /// </summary>
        private volatile bool buildSyntaxTreeInProgress;

        /// <summary>
        /// Currently selected node in the tree.
        /// </summary>
        private string selectedNode = string.Empty;

        /// <summary>
        /// The top node (node expanded as the first one).
        /// </summary>
        private string topNode = string.Empty;

        public event EventHandler<NavigateToNodeRequestedEventArgs> NavigateToNodeRequested;

        public TreeView? ExplorerTree
        {
            get => explorerTreeView;
            // The double-click handler moves from the old tree to the new one, so only the
            // assigned tree raises navigation, and assigning null detaches it.
            set
            {
                if (explorerTreeView is not null)
                {
                    explorerTreeView.NodeMouseDoubleClick -= ExplorerTreeView_NodeMouseDoubleClick;
                }

                explorerTreeView = value;

                if (explorerTreeView is not null)
                {
                    explorerTreeView.NodeMouseDoubleClick += ExplorerTreeView_NodeMouseDoubleClick;
                }
            }
        }

        public static int ScopeImageIndex(bool isScopedImage) => isScopedImage ? ImageDelta : 0;

        public async Task UpdateExplorerAsync(object document, V8Parser? parser)
        {
            if (explorerTreeView is null)
                return;

            await BuildSyntaxTreeAsync(document, explorerTreeView, parser);
        }

        private void ExplorerTreeView_NodeMouseDoubleClick(object? sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            TreeNode? node = e.Node;

            // Right- and middle-button double clicks, and nodes without a tag, raise nothing.
            if (node is not null && node.Tag is not null)
                NavigateToNodeRequested?.Invoke(this, new NavigateToNodeRequestedEventArgs(node.Tag));
        }

        /// <summary>
        /// Descends only into expanded nodes, so an expanded node inside a collapsed parent is not
        /// recorded and comes back collapsed.
        /// </summary>
        private void BeforeRefresh(IList<string> list, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.IsExpanded)
                {
                    list.Add(node.FullPath);
                    BeforeRefresh(list, node.Nodes);
                }
            }
        }

        private void BeforeRefresh(IList<string> list)
        {
            // Paths are kept rather than TreeNode references because Nodes.Clear discards every
            // node; matching later is by text, so an item whose text changes loses its state.
            topNode = explorerTreeView!.TopNode is not null ?
                explorerTreeView.TopNode.FullPath : string.Empty;
            selectedNode = explorerTreeView.SelectedNode is not null ?
                explorerTreeView.SelectedNode.FullPath : string.Empty;
            list.Clear();
            BeforeRefresh(list, explorerTreeView.Nodes);
        }

        private void AfterRefresh(
            IList<string> list,
            TreeNodeCollection nodes,
            ref TreeNode? selNode,
            ref TreeNode? treeNode)
        {
            foreach (TreeNode node in nodes)
            {
                string path = node.FullPath;
                // The null checks keep the first node in tree order when several nodes share a
                // full path.
                if (selNode is null && path == selectedNode)
                    selNode = node;
                if (treeNode is null && path == topNode)
                    treeNode = node;
                if (node.Nodes.Count > 0 && list.IndexOf(path) >= 0)
                    node.Expand();
                AfterRefresh(list, node.Nodes, ref selNode, ref treeNode);
            }
        }

        private void AfterRefresh(IList<string> list)
        {
            TreeNode? topNodex = null, selNode = null;
            AfterRefresh(list, explorerTreeView!.Nodes, ref selNode, ref topNodex);
            if (selNode is not null)
                explorerTreeView.SelectedNode = selNode;
            if (topNodex is not null)
                topNodex.EnsureVisible();
        }

        private void BuildNode(TreeNodeCollection? nodes, NavigationTree tree)
        {
            TreeNode? node = null;
            int index = -1;
            // Kinds that IsValidKind rejects, such as "var", get no node of their own, but their
            // children are still built into the current collection and so appear one level up.
            bool valid = CodeUtils.IsValidKind(tree.Kind, out index);
            if (valid)
            {
                string text = tree.Text;
                node = nodes!.Add(text);
                node.Text = text;
                // For a class, IsValidKind gives 3, which becomes 33; the script kind's 2 is not
                // above NameSpaceImage and stays 2.
                index += ScopeImageIndex(index > NameSpaceImage);
                node.ImageIndex = index;
                node.SelectedImageIndex = index;
                node.Tag = tree;
            }
            if (tree.ChildItems is not null)
            {
                foreach (NavigationTree item in tree.ChildItems)
                {
                    BuildNode(node is not null ? node.Nodes : nodes, item);
                }
            }
        }

        private async Task BuildSyntaxTreeAsync(
            object document,
            TreeView treeView,
            V8Parser? parser)
        {
            // A call made while an earlier build is still awaiting the parser returns at once,
            // leaving the tree as that earlier build produces it.
            if (buildSyntaxTreeInProgress)
                return;

            buildSyntaxTreeInProgress = true;
            try
            {
                IList<string> list = new List<string>();
                treeView.BeginUpdate();
                // Must run before Nodes.Clear, which sits inside the inner try so that
                // AfterRefresh and EndUpdate run even if fetching the tree throws.
                BeforeRefresh(list);
                try
                {
                    treeView.Nodes.Clear();
                    if (parser is not null)
                    {
                        // Anything but a non-empty file name that the parser already holds leaves
                        // the tree empty.
                        if (document is string fileName && !string.IsNullOrEmpty(fileName) && parser.HasDocument(fileName))
                        {
                            NavigationTree tree = await parser.GetNavigationTreeAsync(fileName);

                            BuildNode(treeView.Nodes, tree);
                        }
                    }

                    return;
                }
                finally
                {
                    // Runs before EndUpdate, so the re-expansion and reselection are painted in
                    // one pass.
                    AfterRefresh(list);
                    treeView.EndUpdate();
                }
            }
            finally
            {
                // Cleared last, so the next request is accepted even after an exception.
                buildSyntaxTreeInProgress = false;
            }
        }
    }
}
