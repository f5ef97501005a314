/*
 * Carries the Tag of a double-clicked explorer node to NavigateToNodeRequested handlers;
 * CodeExplorer raises it only for nodes whose Tag is not null.
 */
using System;

namespace Veldevik.Editor.TypeScript
{
    /// <summary>
    /// Provides data for the CodeExplorer.NavigateToNodeRequested event.
    /// </summary>
    public class NavigateToNodeRequestedEventArgs : EventArgs
    {
        public NavigateToNodeRequestedEventArgs(object node)
        {
            this.Node = node;
        }

        /// <summary>
        /// A node which is a NavigationTree.
        /// </summary>
        public object Node
        {
            get;
        }
    }
}
