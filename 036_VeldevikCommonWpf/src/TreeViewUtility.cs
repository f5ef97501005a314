/*
 * Finds and selects TreeView items by walking their TreeViewItem containers. The hit test climbs
 * the visual tree from the element under the mouse. Selection and clearing recurse through each
 * ItemContainerGenerator. Only containers the generator has already created are visited, so items
 * in branches that are not generated are neither found nor cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// Contains some methods to work with <see cref="TreeView"/>.
    /// </summary>
    public static class TreeViewUtility
    {
        /// <summary>
        /// Gets treeview item at mouse cursor.
        /// </summary>
        /// <param name="treeView">Tree view.</param>
        public static TreeViewItem GetItemAtMouseCursor(TreeView treeView)
        {
            // InputHitTest expects a point relative to the tree view itself, so the mouse position
            // is taken in that element's coordinates.
            Point p = Mouse.GetPosition(treeView);
            DependencyObject obj = treeView.InputHitTest(p) as DependencyObject;
            // The hit usually lands on an inner element such as a text block, so parents are
            // followed up to the enclosing TreeViewItem. The result is null when the pointer is
            // over no item.
            while (obj != null && !(obj is TreeViewItem))
                obj = VisualTreeHelper.GetParent(obj);
            return obj as TreeViewItem;
        }

        ///<summary> 
        ///Sets the selected item in a TreeView. 
        ///</summary> 
        ///<param name="treeView">Tree view.</param>
        ///<param name="item">The item to select, or null to select nothing.</param> 
        public static bool SetSelectedItem(TreeView treeView, object item)
        {
            if (item == null)
            {
                // Clearing always reports success, even if no item was selected.
                ClearItemsControlSelection(treeView.Items, treeView.ItemContainerGenerator);
                return true;
            }

            return SetSelected(treeView, item);
        }

        static void ClearItemsControlSelection(ItemCollection ic, ItemContainerGenerator icg)
        {
            if (ic != null && icg != null)
            {
                for (int i = 0; i < ic.Count; i++)
                {
                    // ContainerFromIndex gives null for items whose container is not generated,
                    // and those items are skipped.
                    TreeViewItem tvi = icg.ContainerFromIndex(i) as TreeViewItem;
                    if (tvi != null)
                    {
                        ClearItemsControlSelection(
                            tvi.Items,
                            tvi.ItemContainerGenerator);
                        tvi.IsSelected = false;
                    }
                }
            }
        }

        private static bool SetSelected(ItemsControl parent, object child)
        {
            if (parent == null || child == null)
                return false;

            // The item is first looked for among this level's direct containers. On a match it
            // gets focus and is selected.
            TreeViewItem childNode = parent.ItemContainerGenerator
                .ContainerFromItem(child) as TreeViewItem;
            if (childNode != null)
            {
                childNode.Focus();
                childNode.IsSelected = true;
                return true;
            }

            if (parent.Items.Count > 0)
            {
                // Otherwise the search goes depth-first through each child container. A child with
                // no generated container is null, and the null check at the top returns false for
                // it.
                foreach (object childItem in parent.Items)
                {
                    ItemsControl childControl = parent.ItemContainerGenerator
                        .ContainerFromItem(childItem) as ItemsControl;

                    if (SetSelected(childControl, child))
                        return true;
                }
            }
            return false;
        }

    }
}
