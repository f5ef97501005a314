/*
 * Carries the syntax node of a double-clicked outline item to navigation handlers.
 */
using System;

namespace Veldevik.Editor.IronPython.Wpf
{
    public class NavigateToNodeRequestedEventArgs : EventArgs
    {
        public NavigateToNodeRequestedEventArgs(object node)
        {
            Node = node;
        }

        public object Node { get; }
    }
}
