#if NETFRAMEWORK
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common.Controls.TreeView
{
    /// <summary>
    /// Drags the nodes of a tree view within it: the service says what may be dragged and dropped where and
    /// carries out the drop. While dragging, a marker shows the drop place: a line above or below the node
    /// under the mouse (its top or bottom quarter) or a frame around it (dropped inside).
    /// </summary>
    public class TreeViewDragAndDropManager : IDisposable
    {
        private readonly System.Windows.Forms.TreeView treeView;
        private readonly ITreeViewDragAndDropService service;
        private TreeNode draggedNode;
        private Rectangle? marker;

        public TreeViewDragAndDropManager(System.Windows.Forms.TreeView treeView, ITreeViewDragAndDropService service)
        {
            this.treeView = treeView;
            this.service = service;
            treeView.ItemDrag += TreeView_ItemDrag;
            treeView.DragOver += TreeView_DragOver;
            treeView.DragDrop += TreeView_DragDrop;
            treeView.DragLeave += TreeView_DragLeave;
        }

        /// <summary>
        /// Asks the owner for the bounds (screen coordinates) the marker of a node is drawn in.
        /// </summary>
        public event EventHandler<DropMarkerNodeBoundsRequiredEventArgs> CustomDropMarkerNodeBoundsRequired;

        public bool DragAndDropEnabled
        {
            get => treeView.AllowDrop;
            set => treeView.AllowDrop = value;
        }

        public void Dispose()
        {
            treeView.ItemDrag -= TreeView_ItemDrag;
            treeView.DragOver -= TreeView_DragOver;
            treeView.DragDrop -= TreeView_DragDrop;
            treeView.DragLeave -= TreeView_DragLeave;
        }

        /// <summary>
        /// Where a drop on <paramref name="node"/> at the client point <paramref name="location"/> goes.
        /// </summary>
        public static DropPosition GetDropPosition(TreeNode node, Point location)
        {
            var bounds = node.Bounds;
            var quarter = Math.Max(1, bounds.Height / 4);
            if (location.Y < bounds.Top + quarter)
                return DropPosition.Before;
            if (location.Y >= bounds.Bottom - quarter)
                return DropPosition.After;
            return DropPosition.Inside;
        }

        private void TreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (!DragAndDropEnabled || !(e.Item is TreeNode node) || !service.CanDrag(node))
                return;

            draggedNode = node;
            try
            {
                treeView.DoDragDrop(node, DragDropEffects.Move);
            }
            finally
            {
                draggedNode = null;
                SetMarker(null);
            }
        }

        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (!TryGetDropTarget(e, out var target, out var position))
            {
                SetMarker(null);
                return;
            }

            e.Effect = DragDropEffects.Move;
            var bounds = GetMarkerNodeBounds(target);
            switch (position)
            {
                case DropPosition.Before:
                    SetMarker(new Rectangle(bounds.Left, bounds.Top, bounds.Width, 2));
                    break;
                case DropPosition.After:
                    SetMarker(new Rectangle(bounds.Left, bounds.Bottom - 2, bounds.Width, 2));
                    break;
                default:
                    SetMarker(bounds);
                    break;
            }
        }

        private void TreeView_DragDrop(object sender, DragEventArgs e)
        {
            SetMarker(null);
            if (TryGetDropTarget(e, out var target, out var position))
                service.Drop(draggedNode, target, position);
        }

        private void TreeView_DragLeave(object sender, EventArgs e)
        {
            SetMarker(null);
        }

        private bool TryGetDropTarget(DragEventArgs e, out TreeNode target, out DropPosition position)
        {
            position = DropPosition.Inside;
            var location = treeView.PointToClient(new Point(e.X, e.Y));
            target = treeView.GetNodeAt(location);
            if (draggedNode == null || target == null)
                return false;

            position = GetDropPosition(target, location);
            return service.CanDrop(draggedNode, target, position);
        }

        private Rectangle GetMarkerNodeBounds(TreeNode node)
        {
            var args = new DropMarkerNodeBoundsRequiredEventArgs(node, treeView.RectangleToScreen(node.Bounds));
            CustomDropMarkerNodeBoundsRequired?.Invoke(this, args);
            return treeView.RectangleToClient(args.NodeBounds);
        }

        private void SetMarker(Rectangle? bounds)
        {
            if (marker == bounds)
                return;

            marker = bounds;
            treeView.Refresh();
            if (marker.HasValue)
            {
                using (var g = treeView.CreateGraphics())
                using (var pen = new Pen(SystemColors.Highlight, 2))
                {
                    var r = marker.Value;
                    if (r.Height <= 2)
                        g.DrawLine(pen, r.Left, r.Top + 1, r.Right, r.Top + 1);
                    else
                        g.DrawRectangle(pen, r.Left + 1, r.Top + 1, r.Width - 2, r.Height - 2);
                }
            }
        }

        /// <summary>
        /// Carries the node a drop marker is drawn for and its bounds in screen coordinates.
        /// </summary>
        public class DropMarkerNodeBoundsRequiredEventArgs : EventArgs
        {
            public DropMarkerNodeBoundsRequiredEventArgs(TreeNode node, Rectangle nodeBounds)
            {
                Node = node;
                NodeBounds = nodeBounds;
            }

            public TreeNode Node { get; }

            public Rectangle NodeBounds { get; set; }
        }
    }

    /// <summary>
    /// Where a dragged node goes relative to the node it is dropped on.
    /// </summary>
    public enum DropPosition
    {
        Before,
        After,
        Inside,
    }

    /// <summary>
    /// Decides what a <see cref="TreeViewDragAndDropManager"/> may drag and drop, and carries out the drop.
    /// </summary>
    public interface ITreeViewDragAndDropService
    {
        bool CanDrag(TreeNode node);

        bool CanDrop(TreeNode draggedNode, TreeNode targetNode, DropPosition position);

        void Drop(TreeNode draggedNode, TreeNode targetNode, DropPosition position);
    }
}
#endif
