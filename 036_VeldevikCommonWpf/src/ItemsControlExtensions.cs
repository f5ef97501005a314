using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Veldevik.Common.Wpf
{
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// The container of type T under the point (in the control's coordinates), or null.
        /// </summary>
        public static T GetItemAtPoint<T>(this ItemsControl control, Point point) where T : DependencyObject
        {
            for (var element = control.InputHitTest(point) as DependencyObject; element != null && element != control; element = VisualTreeHelper.GetParent(element))
            {
                if (element is T item)
                    return item;
            }

            return null;
        }
    }
}
