/*
 * Keeps an outline of a parsed Python syntax tree in a WPF TreeView and raises a navigation
 * request when an outline item is double-clicked. UpdateExplorer rebuilds the whole tree. First
 * BeforeRefresh records the expanded, top and selected items as dotted header paths. Then the
 * items are rebuilt from the syntax root, and AfterRefresh re-expands and reselects the items
 * whose paths match. Each item keeps its syntax node in Tag, and the event carries that node.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Veldevik.Syntax;

namespace Veldevik.Editor.IronPython.Wpf
{
    public class CodeExplorer
    {
        /// <summary>
        /// Offset that ScopeImageIndex returns when its argument is true, so image index 10 becomes
        /// 40.
        /// </summary>
        private const int ImageDelta = 30;
        internal const int NameSpaceImage = 2;

        private TreeView explorerTreeView;
        private string selectedNode = string.Empty;
        private string topNode = string.Empty;
        private volatile bool buildSyntaxTreeInProgress;

        public event EventHandler<NavigateToNodeRequestedEventArgs> NavigateToNodeRequested;

        public TreeView ExplorerTree
        {
            get => explorerTreeView;

            set
            {
                if (explorerTreeView != null)
                    explorerTreeView.PreviewMouseLeftButtonDown -= OnCodeItemPreviewMouseLeftButtonDown;

                explorerTreeView = value;

                if (explorerTreeView != null)
                    explorerTreeView.PreviewMouseLeftButtonDown += OnCodeItemPreviewMouseLeftButtonDown;
            }
        }

        public static int ScopeImageIndex(bool isScopedImage)
        {
            return isScopedImage ? ImageDelta : 0;
        }

        public void UpdateExplorer(ISyntaxTree tree)
        {
            if (explorerTreeView == null)
                return;
            BuildSyntaxTree(tree, explorerTreeView);
        }

        /// <summary>
        /// Reacts only to the second click of a double click and uses the current selection, which
        /// the first click has already made. If the selection is not a TreeViewItem, nothing is
        /// raised.
        /// </summary>
        private void OnCodeItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (explorerTreeView.SelectedItem != null &&
                    explorerTreeView.SelectedItem is TreeViewItem)
                {
                    object node = ((TreeViewItem)explorerTreeView.SelectedItem).Tag;
                    NavigateToNodeRequested?.Invoke(
                        this,
                        new NavigateToNodeRequestedEventArgs(node));
                }
            }
        }

        private TreeViewItem GetParentItem(TreeViewItem item)
        {
            for (DependencyObject dp = LogicalTreeHelper.GetParent(item);
                dp != null;
                dp = LogicalTreeHelper.GetParent(dp))
            {
                if (dp is TreeViewItem)
                    return (TreeViewItem)dp;
            }

            return null;
        }

        private string GetNodePath(TreeViewItem node)
        {
            if (node == null)
                throw new ArgumentNullException();
            return Convert.ToString(node.Header);
        }

        /// <summary>
        /// Joins the headers of the item and all its TreeViewItem ancestors with dots, outermost
        /// first: an item A under B under C gives C.B.A.
        /// </summary>
        private string GetFullPath(TreeViewItem node)
        {
            if (node == null)
                throw new ArgumentNullException();
            string path = Convert.ToString(node.Header);
            for (TreeViewItem item = GetParentItem(node);
                item != null;
                item = GetParentItem(item))
            {
                path = item.Header?.ToString() + "." + path;
            }

            return path;
        }

        //
        // Expand all nodes under the ItemsControl
        // until the ItemToSelect is located and selected (if found, return true).
        //
        private bool ExpandAndSelectItem(ItemsControl container, object itemToSelect)
        {
            // The direct children are checked before any recursion, so a match at this level is
            // selected without expanding anything. Each item here is a TreeViewItem added
            // directly, so it is its own container.
            foreach (object item in container.Items)
            {
                if (item == itemToSelect)
                {
                    TreeViewItem treeItem = container.ItemContainerGenerator.ContainerFromItem(item)
                        as TreeViewItem;
                    if (treeItem != null)
                    {
                        treeItem.IsSelected = true;
                        treeItem.BringIntoView();
                        treeItem.Focus();
                        return true;
                    }
                }
            }

            foreach (object item in container.Items)
            {
                TreeViewItem treeItem = container.ItemContainerGenerator.ContainerFromItem(item)
                    as TreeViewItem;
                if (treeItem != null && treeItem.Items.Count > 0)
                {
                    // The earlier expansion state is restored when this branch does not hold the
                    // item, so only the path to the found item is left expanded.
                    bool wasExpanded = treeItem.IsExpanded;
                    treeItem.IsExpanded = true;
                    if (!ExpandAndSelectItem(treeItem, itemToSelect))
                        treeItem.IsExpanded = wasExpanded;
                    else
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Records a key for every expanded item and descends only into expanded branches. A key is
        /// the item's header, prefixed by the parent key and a dot. AfterRefresh builds keys the
        /// same way, so the two sides compare equal.
        /// </summary>
        private void BeforeRefresh(
            IList<string> list,
            ItemCollection nodes,
            string parentPath)
        {
            foreach (TreeViewItem node in nodes)
            {
                if (node.IsExpanded)
                {
                    string path = string.IsNullOrEmpty(parentPath) ?
                        GetNodePath(node) : parentPath + "." + GetNodePath(node);
                    list.Add(path);
                    BeforeRefresh(list, node.Items, path);
                }
            }
        }

        /// <summary>
        /// Must run before the items are cleared. It stores the first top-level item and the
        /// selection as full dotted paths in fields, and fills the list with the expanded keys.
        /// </summary>
        private void BeforeRefresh(IList<string> list)
        {
            var topItem = explorerTreeView.ItemContainerGenerator
                .ContainerFromIndex(0) as TreeViewItem;

            topNode = topItem != null ? GetFullPath(topItem) : string.Empty;
            selectedNode = explorerTreeView.SelectedItem != null ?
                GetFullPath((TreeViewItem)explorerTreeView.SelectedItem) : string.Empty;

            list.Clear();
            BeforeRefresh(list, explorerTreeView.Items, string.Empty);
        }

        /// <summary>
        /// Walks the rebuilt items in the same order and key format as BeforeRefresh. Items that
        /// have children and a recorded key are expanded. The first items matching the saved
        /// selection path and the saved top path are captured, and earlier matches win.
        /// </summary>
        private void AfterRefresh(
            IList<string> list,
            ItemCollection nodes,
            ref TreeViewItem selNode,
            ref TreeViewItem treeNode,
            string parentPath)
        {
            foreach (TreeViewItem node in nodes)
            {
                string path = string.IsNullOrEmpty(parentPath) ?
                    GetNodePath(node) : parentPath + "." + GetNodePath(node);

                if (selNode == null && path == selectedNode)
                    selNode = node;
                if (treeNode == null && path == topNode)
                    treeNode = node;

                if (node.Items.Count > 0 && list.IndexOf(path) >= 0)
                    node.IsExpanded = true;

                AfterRefresh(
                    list, node.Items, ref selNode, ref treeNode, path);
            }
        }

        /// <summary>
        /// The ref arguments put the selection match in selectedItem and the top match in topItem.
        /// The selection is then brought into view and selected, and the top item is expanded.
        /// </summary>
        private void AfterRefresh(IList<string> list)
        {
            TreeViewItem topItem = null;
            TreeViewItem selectedItem = null;

            AfterRefresh(
                list, explorerTreeView.Items, ref selectedItem, ref topItem, string.Empty);

            if (selectedItem != null)
                ExpandAndSelectItem(explorerTreeView, selectedItem);
            if (topItem != null)
                topItem.IsExpanded = true;
        }

        private bool IsNodeExist(ItemCollection nodes, string nodeName)
        {
            foreach (TreeViewItem node in nodes)
            {
                if (node.Header.ToString() == nodeName)
                    return true;

                if (IsNodeExist(node.Items, nodeName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one item for each node that IsValidNode accepts and stores the node in Tag. The
        /// children of a rejected node go into the collection that node would have joined, so they
        /// appear one level higher instead of being dropped.
        /// </summary>
        private void BuildNode(ItemCollection nodes, ISyntaxNode snode)
        {
            TreeViewItem parent = null;
            int index = -1;
            bool shouldAdd = CodeUtils.IsValidNode(snode.NodeType, out index);

            if (shouldAdd)
            {
                string nodeName = snode.Name;
                string dispName = ((Syntax.Parsers.Python.PythonNodeType)snode.NodeType) + " : " + nodeName;
                parent = new TreeViewItem();

                // Strips every character outside ASCII letters, digits and underscore before
                // assigning Name, which accepts only identifier-like text.
                Regex reg = new Regex(@"[^a-zA-Z0-9_]");  // Note the ^!
                parent.Name = reg.Replace(nodeName, string.Empty);

                nodes.Add(parent);

                parent.Header = dispName;

                // Indices above 2 get the scope offset. A class (3) becomes 33 and a method (10)
                // becomes 40, while 0 and 2 are unchanged, giving image33.png, image40.png,
                // image0.png and image2.png.
                index += ScopeImageIndex(index > 2);

                string imageFileName = string.Format("image{0}.png", index);

                if (imageFileName != string.Empty)
                {
                    parent.DataContext = new BitmapImage(
                        new Uri(string.Format("Images/{0}", imageFileName), UriKind.Relative));
                }

                parent.Tag = snode;
            }

            if (snode.HasChildren)
            {
                foreach (ISyntaxNode n in snode.ChildList)
                    BuildNode(parent != null ? parent.Items : nodes, n);
            }
        }

        private void BuildSyntaxTree(ISyntaxTree tree, TreeView treeView)
        {
            if (buildSyntaxTreeInProgress)
                return;

            buildSyntaxTreeInProgress = true;

            IList<string> list = new List<string>();

            // The snapshot is taken before clearing, so it reflects the tree as the user left it.
            BeforeRefresh(list);

            try
            {
                treeView.Items.Clear();

                if (tree != null)
                    BuildNode(treeView.Items, tree.Root);
            }
            finally
            {
                // The restore step is in finally, so it runs even when building the items throws.
                // The flag is cleared afterwards so that later updates are accepted again.
                AfterRefresh(list);

                buildSyntaxTreeInProgress = false;
            }
        }
    }
}
