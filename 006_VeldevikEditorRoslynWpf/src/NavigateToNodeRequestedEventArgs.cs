/*
 * Carries the syntax node of a double-clicked code explorer item to navigation handlers.
 */
using System;

namespace Veldevik.Editor.Roslyn.Wpf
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
