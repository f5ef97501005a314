using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// Contains some methods that work with visual tree.
    /// </summary>
    public static class VisualTreeUtility
    {
        /// <summary>
        /// Follows visual parents to the topmost ancestor; for a Button in a Grid in a Window the
        /// result is the Window. A control with no visual parent gives null, not itself.
        /// </summary>
        public static DependencyObject GetVisualTreeRoot(DependencyObject control)
        {
            if(control == null)
                return null;
            DependencyObject par = control;
            DependencyObject prevPar = null;
            while ((par = VisualTreeHelper.GetParent(par)) != null)
            {
                prevPar = par;
            }
            return prevPar;
        }

        /// <summary>
        /// Searches for the child of type T with the specified name.
        /// </summary>
        /// <typeparam name="T">Requested child type.</typeparam>
        /// <param name="reference">The parent.</param>
        /// <param name="childName">Name of the child.</param>
        /// <returns>Child that has the specified parameters or null if not found.</returns>
        public static T FindChild<T>(this DependencyObject reference, string childName) where T : DependencyObject
        {
            // Depth-first search that matches elements of type T or of a type derived from T.
            T childControl = null;
            if (reference != null)
            {
                int numChildren = VisualTreeHelper.GetChildrenCount(reference);
                for (int i = 0; i < numChildren; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(reference, i);

                    // A child whose type is not T is searched into, and the first match found
                    // below it ends the whole search.
                    if (!(child is T))
                    {
                        // recursively drill down the tree
                        childControl = FindChild<T>(child, childName);
                        if (childControl != null)
                            break;
                    }
                    else if (!string.IsNullOrEmpty(childName))
                    {
                        // A child of type T whose name differs is passed over, and its own subtree
                        // is searched.
                        FrameworkElement frameworkElement = child as FrameworkElement;
                        // If the child's name is set for search
                        if (frameworkElement == null || frameworkElement.Name != childName)
                        {
                            childControl = FindChild<T>(child, childName);
                            if (childControl != null)
                                break;
                            continue;
                        }
                        // if the child's name is of the request name
                        childControl = (T)child;
                        break;
                    }
                    else
                    {
                        // child element found.
                        childControl = (T)child;
                        break;
                    }
                }
            }
            // An empty or null childName returns the first element of type T found; when nothing
            // matches, the result is null.
            return childControl;
        }
    }
}
