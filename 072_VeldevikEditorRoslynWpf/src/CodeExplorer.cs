/*
 * Builds a WPF TreeView outline of a Roslyn document's syntax tree and raises a navigation event
 * when an item is double-clicked. UpdateExplorer rebuilds the whole tree in a fixed order:
 * BeforeRefresh records the dot-joined header paths of expanded items, the first top-level item
 * and the selected item; the items are cleared and refilled from the syntax root by BuildNode;
 * AfterRefresh re-expands and reselects the rebuilt items whose paths match. The fields
 * selectedNode and topNode carry the recorded paths across the rebuild. Each item's Tag holds its
 * SyntaxNode, which the double-click handler passes on to NavigateToNodeRequested subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Editor.Roslyn.Wpf;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using VBSyntaxKind = Microsoft.CodeAnalysis.VisualBasic.SyntaxKind;

namespace Veldevik.Editor.Roslyn.Wpf
{
    /// <summary>
    /// Explores of code in the tree view.
    /// </summary>
    public class CodeExplorer
    {
        internal const int NameSpaceImage = 2;

        internal const int StructImage = 12;

        const int ImageDelta = 30;

        TreeView explorer = null;

        /// <summary>
        /// Full path of the item that was selected before the last rebuild, or empty when nothing
        /// was selected; AfterRefresh compares it with each rebuilt item's full path.
        /// </summary>
        string selectedNode = string.Empty;

        /// <summary>
        /// Path of the first top-level item before the last rebuild; the rebuilt item with the same
        /// path is expanded afterwards.
        /// </summary>
        string topNode = string.Empty;

        /// <summary>
        /// Bubbles when go to a code item.
        /// </summary>
        public event EventHandler<NavigateToNodeRequestedEventArgs> NavigateToNodeRequested;

        /// <summary>
        /// Gets or sets tree view control for code exploration.
        /// </summary>
        public TreeView ExplorerTree
        {
            get { return explorer; }
            set
            {
                // The handler is unhooked from the previous tree before the new one is hooked, so
                // replacing the tree leaves neither a stale nor a doubled subscription; assigning
                // null just detaches.
                if (explorer != null)
                    explorer.PreviewMouseLeftButtonDown -= OnCodeItemPreviewMouseLeftButtonDown;
                explorer = value;
                if (explorer != null)
                    explorer.PreviewMouseLeftButtonDown += OnCodeItemPreviewMouseLeftButtonDown;
            }
        }

        public CodeExplorer()
        {
        }

        /// <summary>
        /// Returns image index.
        /// </summary>
        public static int ScopeImageIndex(SyntaxNode node, bool isScopedImage)
        {
            // Gives 0 for an unscoped image and the ImageDelta offset of 30 for a scoped one.
            if (isScopedImage == false)
                return 0;
            return ImageDelta;
        }

        /// <summary>
        /// Updates tree structure.
        /// </summary>
        public void UpdateExplorer(object document)
        {
            // With no tree assigned there is nothing to build.
            if (explorer == null)
                return;
            BuildSyntaxTree(document, explorer);
        }

        private void OnCodeItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks navigate. The item used is whatever is already selected when the
            // button goes down, and the event carries its Tag, the SyntaxNode stored by BuildNode.
            if (e.ClickCount == 2)
            {
                if (explorer.SelectedItem != null
                    && explorer.SelectedItem is TreeViewItem)
                {
                    object tag = ((TreeViewItem)(explorer.SelectedItem)).Tag;
                    if (NavigateToNodeRequested != null)
                        NavigateToNodeRequested(this,
                            new NavigateToNodeRequestedEventArgs(tag));
                }
            }
        }

        private TreeViewItem GetParentItem(TreeViewItem item)
        {
            // Climbs the logical tree past any non-TreeViewItem containers and returns null once
            // the TreeView itself is reached, which is the case for top-level items.
            DependencyObject parent = LogicalTreeHelper.GetParent(item);
            while (parent != null)
            {
                if (parent is TreeViewItem)
                    return (TreeViewItem)parent;
                parent = LogicalTreeHelper.GetParent(parent);
            }
            return null;
        }

        private string GetNodePath(TreeViewItem node)
        {
            if (node == null)
            {
                throw new ArgumentNullException();
            }
            return Convert.ToString(node.Header);
        }

        /// <summary>
        /// Joins the headers of the item and all its ancestor items with dots, outermost first.
        /// Example: "MethodDeclaration : Run" under "ClassDeclaration : A" under
        /// "NamespaceDeclaration : N" gives "NamespaceDeclaration : N.ClassDeclaration :
        /// A.MethodDeclaration : Run".
        /// </summary>
        private string GetFullPath(TreeViewItem node)
        {
            if (node == null)
                throw new ArgumentNullException();
            string path = Convert.ToString(node.Header);
            TreeViewItem parent = GetParentItem(node);
            while (parent != null)
            {
                path = parent.Header?.ToString() + "." + path;
                parent = GetParentItem(parent);
            }
            return path;
        }

        /// <summary>
        /// Matches items by reference. The direct children are checked first; only then does a
        /// depth-first pass expand each container that has children, so that its items can be
        /// searched, and restore its previous expanded state when the target is not below it.
        /// </summary>
        private bool ExpandAndSelectItem(ItemsControl container, object itemToSelect)
        {
            // shortcut
            foreach (object item in container.Items)
            {
                if (item == itemToSelect)
                {
                    TreeViewItem treeViewItem =
                        container.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    if (treeViewItem != null)
                    {
                        treeViewItem.IsSelected = true;
                        treeViewItem.BringIntoView();
                        treeViewItem.Focus();
                        return true;
                    }
                }
            }

            // depth-first search
            foreach (object item in container.Items)
            {
                TreeViewItem subContainer =
                    container.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (subContainer != null && subContainer.Items.Count > 0)  // only expand if there are sub-items
                {
                    bool oldExpanded = subContainer.IsExpanded;
                    subContainer.IsExpanded = true;
                    if (!ExpandAndSelectItem(subContainer, itemToSelect))
                    {
                        subContainer.IsExpanded = oldExpanded;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        private void BeforeRefresh(IList<string> list, ItemCollection nodes, string parentPath)
        {
            // Descends only into expanded items, so an expanded item under a collapsed parent is
            // not recorded.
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

        private void BeforeRefresh(IList<string> list)
        {
            // Must run before Items.Clear, because it reads the old containers and the old
            // selection.
            TreeViewItem top = explorer.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            topNode = top != null ? GetFullPath(top) : string.Empty;
            selectedNode = explorer.SelectedItem != null ? 
                GetFullPath((TreeViewItem)explorer.SelectedItem) : string.Empty;
            list.Clear();
            BeforeRefresh(list, explorer.Items, string.Empty);
        }

        /// <summary>
        /// Visits every rebuilt item. Through the ref parameters only the first item matching the
        /// saved selection and the first matching the saved top path are kept.
        /// </summary>
        private void AfterRefresh(IList<string> list, ItemCollection nodes,
            ref TreeViewItem selNode, ref TreeViewItem treeNode, string parentPath)
        {
            foreach (TreeViewItem node in nodes)
            {
                string path = string.IsNullOrEmpty(parentPath) ?
                    GetNodePath(node) : parentPath + "." + GetNodePath(node);
                if (selNode == null && GetFullPath(node) == selectedNode)
                    selNode = node;
                if (treeNode == null && path == topNode)
                    treeNode = node;
                // Items without children are never expanded, even when their path was recorded.
                if (node.Items.Count > 0 && list.IndexOf(path) >= 0)
                    node.IsExpanded = true;
                AfterRefresh(list, node.Items, ref selNode, ref treeNode, path);
            }
        }

        private void AfterRefresh(IList<string> list)
        {
            TreeViewItem topNode = null;
            TreeViewItem selNode = null;
            AfterRefresh(list, explorer.Items, ref selNode, ref topNode, string.Empty);
            if (selNode != null)
                ExpandAndSelectItem(explorer, selNode);
            if (topNode != null)
                topNode.IsExpanded = true;
        }

        private bool IsNodeExist(ItemCollection nodes, string nodeName)
        {
            foreach (TreeViewItem node in nodes)
            {
                if (node.Header.ToString() == nodeName)
                    return true;
                if(IsNodeExist(node.Items, nodeName))
                    return true;
            }
            return false;
        }

        private bool IsCSharpNode(SyntaxNode snode)
        {
            return Microsoft.CodeAnalysis.CSharp.CSharpExtensions.Kind(snode) != SyntaxKind.None;
        }
        
        /// <summary>
        /// Adds one item for each node that IsValidNode accepts. Children of a rejected node go
        /// into the collection the rejected node would have joined, so rejected levels are
        /// flattened out rather than their subtrees being lost. The header is the syntax kind name,
        /// " : ", and the name from GetNodeName.
        /// </summary>
        private void BuildNode(ItemCollection nodes, SyntaxNode snode)
        {
            TreeViewItem node = null;
            int imageIndex = -1;
            // IsCSharpNode is false for any node that is not C#, and such nodes are handled as
            // Visual Basic.
            bool isCSharp = IsCSharpNode(snode);
            bool isValid = isCSharp ? CSUtils.IsValidNode(snode, out imageIndex) :
                VBUtils.IsValidNode(snode, out imageIndex);
            if (isValid)
            {
                string nodeName = isCSharp ? CSUtils.GetNodeName(snode) : VBUtils.GetNodeName(snode);
                string nodeHeader = isCSharp ? ((SyntaxKind)snode.RawKind).ToString() + " : " + nodeName
                    : ((VBSyntaxKind)snode.RawKind).ToString() + " : " + nodeName;
                node = new TreeViewItem();
                // Strips every character other than letters, digits and underscores before the
                // text is used as the element Name; for example "Foo<T>" becomes "FooT".
                Regex regex = new Regex(@"[^a-zA-Z0-9_]");
                node.Name = regex.Replace(nodeName, string.Empty);
                nodes.Add(node);
                node.Header = nodeHeader;
                // DataContext carries the image index produced by IsValidNode, and Tag carries the
                // SyntaxNode that double-click navigation reports.
                node.DataContext = imageIndex;
                node.Tag = snode;
            }
            foreach (SyntaxNode c in snode.ChildNodes())
                BuildNode(node != null ? node.Items : nodes, c);
        }

        private void BuildSyntaxTree(object document, TreeView treeView)
        {
            IList<string> list = new List<string>();
            BeforeRefresh(list);
            // The finally block runs AfterRefresh even on the early return when the model cannot
            // be loaded; in that case the tree is left empty.
            try
            {
                treeView.Items.Clear();
                Microsoft.CodeAnalysis.Document doc = document as Microsoft.CodeAnalysis.Document;
                if (doc != null)
                {
                    SemanticModel smodel;
                    SyntaxTree tree;
                    if (!GetModel(doc, out smodel, out tree))
                        return;

                    if (tree != null)
                    {
                        SyntaxNode root = tree.GetRoot(CancellationToken.None);
                        BuildNode(treeView.Items, root);
                    }
                }
            }
            finally
            {
                AfterRefresh(list);
            }
        }
 
        private bool GetModel(Microsoft.CodeAnalysis.Document document,
            out SemanticModel model, out SyntaxTree tree)
        {
            bool result = false;
            model = null;
            tree = null;
            if (document != null)
            {
                // Waits synchronously on both async calls. Success needs both results to be
                // non-null, and a failure is only traced.
                model = document.GetSemanticModelAsync(CancellationToken.None).Result;
                tree = document.GetSyntaxTreeAsync(CancellationToken.None).Result;
                result = model != null && tree != null;
            }
            if (!result)
                Trace.TraceError("Failed try to get semantic model and syntax tree");
            return result;
        }

    }
}
