/*
 * Builds a WPF TreeView outline from a Roslyn Document's syntax tree and raises
 * NavigateToNodeRequested with the syntax node behind a double-clicked entry. UpdateExplorer
 * rebuilds the whole tree on every call. BeforeRefresh first records the dotted header paths of
 * the expanded, selected and first root entries in fields and a list. BuildNode then recreates the
 * items, and AfterRefresh matches the new items against those paths to restore expansion and
 * selection. Paths are made only from item headers, so state survives a rebuild only for entries
 * whose header text and ancestry are unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.CodeAnalysis;
using Veldevik.Editor.Common.Wpf;
using System.Windows.Input;
using Microsoft.CodeAnalysis.CSharp;
using System.Text.RegularExpressions;
using System.Windows;

namespace Veldevik.Editor.Roslyn.Wpf
{
    /// <summary>
    /// Code explorer utilities.
    /// </summary>
    public class CodeExplorer
    {
        internal const int NameSpaceImage = 2;
        internal const int StructImage = 12;
        /// <summary>
        /// Offset returned by ScopeImageIndex when a scoped image is requested.
        /// </summary>
        private const int ImageDelta = 30;
        private TreeView explorer;
        /// <summary>
        /// Full dotted paths captured by BeforeRefresh and read by AfterRefresh; they carry state
        /// across a single rebuild and are empty when nothing was selected or the tree had no
        /// items.
        /// </summary>
        private string selectedNode = string.Empty;
        private string topNode = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeExplorer"/> class.
        /// </summary>
        public CodeExplorer()
        {
        }

        /// <summary>
        /// Occurs when NavigateToNode is requested.
        /// </summary>
        public event EventHandler<NavigateToNodeRequestedEventArgs> NavigateToNodeRequested;

        /// <summary>
        /// Gets or sets the current <see cref="TreeView"/>
        /// </summary>
        public TreeView ExplorerTree
        {
            get
            {
                return this.explorer;
            }

            // Moves the double-click handler from the old tree to the new one, so only the current
            // tree raises navigation; assigning the same tree again unsubscribes before
            // subscribing, leaving one handler.
            set
            {
                if (this.explorer != null)
                {
                    explorer.PreviewMouseLeftButtonDown -= OnCodeItemPreviewMouseLeftButtonDown;
                }

                this.explorer = value;
                if (this.explorer != null)
                {
                    explorer.PreviewMouseLeftButtonDown += OnCodeItemPreviewMouseLeftButtonDown;
                }
            }
        }

        /// <summary>
        /// Gets index of image for scoped image.
        /// </summary>
        /// <param name="node">Syntax node.</param>
        /// <param name="isScopedImage">
        /// A value indicating whether is scope image.
        /// </param>
        /// <returns>Index of image.</returns>
        public static int ScopeImageIndex(SyntaxNode node, bool isScopedImage)
        {
            // The node is not consulted; the result is 0 or ImageDelta (30), decided only by the
            // flag.
            if (!isScopedImage)
            {
                return 0;
            }

            return ImageDelta;
        }

        /// <summary>
        /// Updates explorer tree.
        /// </summary>
        /// <param name="document">Current document.</param>
        public void UpdateExplorer(object document)
        {
            // Without an assigned tree there is nowhere to build, so the call does nothing.
            if (this.explorer == null)
            {
                return;
            }

            this.BuildSyntaxTree(document, explorer);
        }

        private void OnCodeItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount of 2 limits navigation to double-clicks on a selected TreeViewItem; its
            // Tag is the SyntaxNode stored by BuildNode and is passed to subscribers unchanged.
            if (e.ClickCount == 2 && explorer.SelectedItem != null && explorer.SelectedItem is TreeViewItem item)
            {
                object tag = item.Tag;
                NavigateToNodeRequested?.Invoke(
                    this,
                    new NavigateToNodeRequestedEventArgs(tag));
            }
        }

        /// <summary>
        /// Walks logical parents, skipping elements that are not tree items, until the nearest
        /// enclosing TreeViewItem; a root item yields null.
        /// </summary>
        private TreeViewItem GetParentItem(TreeViewItem item)
        {
            DependencyObject dep = LogicalTreeHelper.GetParent(item);
            while (dep != null)
            {
                if (dep is TreeViewItem)
                {
                    return (TreeViewItem)dep;
                }

                dep = LogicalTreeHelper.GetParent(dep);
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
        /// Prefixes each ancestor's header with a dot, e.g. a class item under a namespace item
        /// gives "NamespaceDeclaration : N.ClassDeclaration : C", the same format the recursive
        /// BeforeRefresh and AfterRefresh build top-down.
        /// </summary>
        private string GetFullPath(TreeViewItem node)
        {
            if (node == null)
                throw new ArgumentNullException();
            string path = Convert.ToString(node.Header);
            TreeViewItem item = GetParentItem(node);
            while (item != null)
            {
                path = item.Header?.ToString() + "." + path;
                item = GetParentItem(item);
            }

            return path;
        }

        /// <summary>
        /// Depth-first search for the container of itemToSelect, which is selected, scrolled into
        /// view and focused when found. Branches are expanded on the way down and put back to their
        /// earlier state when they don't contain the item, so only the path to the found item stays
        /// open.
        /// </summary>
        private bool ExpandAndSelectItem(ItemsControl container, object itemToSelect)
        {
            // First try find item itself in children
            // This will find item in root as well
            foreach (object item in container.Items)
            {
                if (item == itemToSelect)
                {
                    var treeViewItem = container.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    if (treeViewItem != null)
                    {
                        treeViewItem.IsSelected = true;
                        treeViewItem.BringIntoView();
                        treeViewItem.Focus();
                        return true;
                    }
                }
            }

            // Item is not in root
            // Now try find it in childrens's childrens
            foreach (object item in container.Items)
            {
                var ti = container.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (ti != null && ti.Items.Count > 0)
                {
                    // This is weird but ItemContainerGenerator only works if tree items are expanded.
                    bool oldState = ti.IsExpanded;
                    ti.IsExpanded = true;

                    if (!ExpandAndSelectItem(ti, itemToSelect))
                    {
                        ti.IsExpanded = oldState;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Recurses only into expanded items, so an item left expanded beneath a collapsed parent
        /// is not remembered.
        /// </summary>
        private void BeforeRefresh(IList<string> list, ItemCollection nodes, string parentPath)
        {
            foreach (TreeViewItem node in nodes)
            {
                if (node.IsExpanded)
                {
                    string path = string.IsNullOrEmpty(parentPath) ? GetNodePath(node)
                        : parentPath + "." + GetNodePath(node);
                    list.Add(path);
                    BeforeRefresh(list, node.Items, path);
                }
            }
        }

        private void BeforeRefresh(IList<string> list)
        {
            // ContainerFromIndex(0) gives the first root entry; its path lets AfterRefresh
            // re-expand it after the rebuild.
            TreeViewItem treeNode = explorer.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            topNode = treeNode != null ? GetFullPath(treeNode) : string.Empty;
            // The tree's items are TreeViewItems themselves, so SelectedItem is cast directly to
            // get its path.
            selectedNode = explorer.SelectedItem != null ?
                GetFullPath((TreeViewItem)explorer.SelectedItem) : string.Empty;
            // Clearing first keeps only paths from this snapshot.
            list.Clear();
            BeforeRefresh(
            list, this.explorer.Items, string.Empty);
        }

        /// <summary>
        /// Rebuilds each new item's path as BeforeRefresh did and compares it with the saved ones.
        /// selNode and treeNode are passed by ref and set only while still null, so when several
        /// items share a path the first in depth-first order wins.
        /// </summary>
        private void AfterRefresh(IList<string> list, ItemCollection nodes, ref TreeViewItem selNode,
            ref TreeViewItem treeNode, string parentPath)
        {
            foreach (TreeViewItem node in nodes)
            {
                string path = string.IsNullOrEmpty(parentPath) ? GetNodePath(node)
                        : parentPath + "." + GetNodePath(node);
                if (selNode == null && path == selectedNode)
                {
                    selNode = node;
                }

                if (treeNode == null && path == topNode)
                {
                    treeNode = node;
                }

                // Only items with children are re-expanded; a remembered path that now leads to a
                // leaf is ignored. Recursion goes into every branch, expanded or not, so nested
                // matches are still found.
                if (node.Items.Count > 0 && list.IndexOf(path) >= 0)
                {
                    node.IsExpanded = true;
                }

                AfterRefresh(list, node.Items, ref selNode, ref treeNode, path);
            }
        }

        private void AfterRefresh(IList<string> list)
        {
            TreeViewItem treeNode = null;
            TreeViewItem selNode = null;
            AfterRefresh(list, this.explorer.Items, ref selNode, ref treeNode, string.Empty);
            // Selection goes through ExpandAndSelectItem because the item may sit inside collapsed
            // parents whose containers are generated only once expanded.
            if (selNode != null)
            {
                this.ExpandAndSelectItem(this.explorer, selNode);
            }

            if (treeNode != null)
            {
                treeNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Compares headers across the whole subtree and stops at the first match.
        /// </summary>
        private bool IsNodeExist(ItemCollection nodes, string nodeName)
        {
            foreach (TreeViewItem node in nodes)
            {
                if (node.Header.ToString() == nodeName)
                {
                    return true;
                }

                if (IsNodeExist(node.Items, nodeName))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsCSharpNode(SyntaxNode snode)
        {
            // The C# Kind() extension yields None for nodes of another language, so anything else
            // is treated as Visual Basic.
            return snode.Kind() != Microsoft.CodeAnalysis.CSharp.SyntaxKind.None;
        }

        private void BuildNode(ItemCollection nodes, SyntaxNode snode)
        {
            TreeViewItem node = null;
            int imageIndex = -1;
            var isCSharp = IsCSharpNode(snode);
            // The helper decides whether the node gets an entry and supplies its image index.
            bool valid = isCSharp ? CSUtils.IsValidNode(snode, out imageIndex) :
                VBUtils.IsValidNode(snode, out imageIndex);

            if (valid)
            {
                string nsName = isCSharp ? CSUtils.GetNodeName(snode) : VBUtils.GetNodeName(snode);
                string name = isCSharp ? snode.Kind().ToString() + " : " + nsName :
                    ((Microsoft.CodeAnalysis.VisualBasic.SyntaxKind)snode.RawKind).ToString()
                    + " : " + nsName;
                node = new TreeViewItem();
                // Removing every character other than letters, digits and underscore turns the
                // node name into the item's Name, e.g. "System.Collections" becomes
                // "SystemCollections".
                Regex reg = new Regex("[^a-zA-Z0-9_]");

                node.Name = reg.Replace(nsName, string.Empty);
                nodes.Add(node);
                node.Header = name;
                // DataContext carries the image index for bindings on the item; Tag keeps the
                // syntax node for navigation.
                node.DataContext = imageIndex;
                node.Tag = snode;
            }

            // Children of a rejected node are added to the current collection instead, so skipped
            // wrapper nodes flatten out of the outline while their accepted descendants remain.
            foreach (SyntaxNode child in snode.ChildNodes())
            {
                BuildNode(node != null ? node.Items : nodes, child);
            }
        }

        private void BuildSyntaxTree(object document, TreeView treeView)
        {
            // State is captured before Items.Clear discards the old containers; the finally block
            // restores it even when reading the document or building throws.
            IList<string> list = new List<string>();
            BeforeRefresh(list);
            try
            {
                treeView.Items.Clear();
                // Anything other than a Document, or one whose model or tree can't be obtained,
                // leaves the tree empty.
                if (document is Document doc
                    && this.GetModel(doc, out SemanticModel model, out SyntaxTree tree))
                {
                    if (tree != null)
                        this.BuildNode(treeView.Items, tree.GetRoot());
                }
            }
            finally
            {
                AfterRefresh(list);
            }
        }

        private bool GetModel(Document document, out SemanticModel model, out SyntaxTree tree)
        {
            bool valid = false;
            model = null;
            tree = null;
            if (document != null)
            {
                // Result blocks until each task completes; success needs both the semantic model
                // and the tree, and any failure is traced.
                model = document.GetSemanticModelAsync().Result;
                tree = document.GetSyntaxTreeAsync().Result;
                valid = model != null && tree != null;
            }

            if (!valid)
            {
                System.Diagnostics.Trace.TraceError("Failed try to get semantic model and syntax tree");
            }

            return valid;
        }
    }
}
