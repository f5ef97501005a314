#if NETFRAMEWORK
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common.Controls.TreeView
{
    /// <summary>
    /// A tree view whose owner paints the nodes: with <see cref="NodePartHitTestEnabled"/> a mouse press asks
    /// the owner (<see cref="NodePartHitTest"/>) which painted part of the node was hit, toggles the node on
    /// its expand button and selects it elsewhere.
    /// </summary>
    [DesignerCategory("Code")]
    public class CustomDrawnTreeView : System.Windows.Forms.TreeView
    {
        public CustomDrawnTreeView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        public event EventHandler<NodePartHitTestEventArgs> NodePartHitTest;

        [DefaultValue(false)]
        public bool NodePartHitTestEnabled { get; set; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            var node = NodePartHitTestEnabled ? GetNodeAt(e.Location) : null;
            if (node == null)
            {
                base.OnMouseDown(e);
                return;
            }

            var args = new NodePartHitTestEventArgs(node, new Point(e.X, e.Y - node.Bounds.Top));
            NodePartHitTest?.Invoke(this, args);
            if (args.NodePart == NodePart.NodeExpandButton && e.Button == MouseButtons.Left && node.Nodes.Count > 0)
                node.Toggle();
            else
                SelectedNode = node;

            base.OnMouseDown(e);
        }
    }

    /// <summary>
    /// A part of a custom drawn node.
    /// </summary>
    public enum NodePart
    {
        NodeContent,
        NodeExpandButton,
    }

    /// <summary>
    /// Asks which part of <see cref="Node"/> lies at <see cref="LocationInNode"/> (relative to the node's row).
    /// </summary>
    public class NodePartHitTestEventArgs : EventArgs
    {
        public NodePartHitTestEventArgs(TreeNode node, Point locationInNode)
        {
            Node = node;
            LocationInNode = locationInNode;
        }

        public TreeNode Node { get; }

        public Point LocationInNode { get; }

        public NodePart NodePart { get; set; } = NodePart.NodeContent;
    }
}
#endif
