using System;
using System.Windows.Controls;

namespace Veldevik.FormDesigner.Wpf.Outline
{
    /// <summary>
    /// The designer's items as a tree; selecting a node selects its item in the designer and the other way round.
    /// </summary>
    public class OutlineControl : UserControl
    {
        readonly TreeView tree = new TreeView();
        FormDesignerControl formDesigner;
        bool updatingSelection;

        public OutlineControl()
        {
            tree.SelectedItemChanged += Tree_SelectedItemChanged;
            Content = tree;
        }

        /// <summary>
        /// The designer whose items are shown.
        /// </summary>
        public FormDesignerControl FormDesigner
        {
            get => formDesigner;
            set
            {
                if (formDesigner != null)
                {
                    formDesigner.ItemsChanged -= FormDesigner_ItemsChanged;
                    formDesigner.DesignedContentChanged -= FormDesigner_ItemsChanged;
                    formDesigner.SelectionChanged -= FormDesigner_SelectionChanged;
                }

                formDesigner = value;
                if (formDesigner != null)
                {
                    formDesigner.ItemsChanged += FormDesigner_ItemsChanged;
                    formDesigner.DesignedContentChanged += FormDesigner_ItemsChanged;
                    formDesigner.SelectionChanged += FormDesigner_SelectionChanged;
                }

                RefreshTree();
            }
        }

        /// <summary>
        /// Builds the nodes anew from the designer's items.
        /// </summary>
        public void RefreshTree()
        {
            updatingSelection = true;
            try
            {
                tree.Items.Clear();
                if (formDesigner?.RootItem != null)
                    tree.Items.Add(CreateNode(formDesigner.RootItem));
            }
            finally
            {
                updatingSelection = false;
            }

            FormDesigner_SelectionChanged(this, EventArgs.Empty);
        }

        TreeViewItem CreateNode(DesignItem item)
        {
            var node = new TreeViewItem { Header = item.ToString(), Tag = item, IsExpanded = true };
            foreach (var child in item.Children)
                node.Items.Add(CreateNode(child));
            return node;
        }

        void FormDesigner_ItemsChanged(object sender, EventArgs e)
        {
            RefreshTree();
        }

        void FormDesigner_SelectionChanged(object sender, EventArgs e)
        {
            var selected = formDesigner?.SelectedItem;
            updatingSelection = true;
            try
            {
                foreach (TreeViewItem node in tree.Items)
                    Select(node, selected);
            }
            finally
            {
                updatingSelection = false;
            }
        }

        static bool Select(TreeViewItem node, DesignItem item)
        {
            if (node.Tag == item)
            {
                node.IsSelected = true;
                return true;
            }

            foreach (TreeViewItem child in node.Items)
            {
                if (Select(child, item))
                    return true;
            }

            return false;
        }

        void Tree_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (!updatingSelection && formDesigner != null && (e.NewValue as TreeViewItem)?.Tag is DesignItem item)
                formDesigner.SelectedItem = item;
        }
    }
}
