using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Veldevik.Common.Controls.TreeView;

namespace Veldevik.FormDesigner.WinForms.Outline.DragAndDrop
{
    /// <summary>
    /// Moves controls by dragging their outline nodes: dropped before or after a sibling node the control
    /// takes that place in the sibling's parent, dropped onto a node it becomes that control's first child.
    /// The root component does not move, a control does not go into itself or its children, and the new
    /// parent's designer must accept it.
    /// </summary>
    public class OutlineControlDragAndDropService : ITreeViewDragAndDropService
    {
        private readonly Func<IDesignerHost> getDesignerHost;

        public OutlineControlDragAndDropService(Func<IDesignerHost> getDesignerHost)
        {
            this.getDesignerHost = getDesignerHost;
        }

        public bool CanDrag(TreeNode node)
        {
            var host = getDesignerHost();
            return host != null && node?.Tag is Control control && control != host.RootComponent;
        }

        public bool CanDrop(TreeNode draggedNode, TreeNode targetNode, DropPosition position)
        {
            return GetDropTarget(draggedNode, targetNode, position, out _, out _);
        }

        public void Drop(TreeNode draggedNode, TreeNode targetNode, DropPosition position)
        {
            if (GetDropTarget(draggedNode, targetNode, position, out var newParent, out var newIndex))
                ParentControlDesignerHelper.MoveControlToParent(getDesignerHost(), (Control)draggedNode.Tag, newParent, newIndex);
        }

        private bool GetDropTarget(TreeNode draggedNode, TreeNode targetNode, DropPosition position, out Control newParent, out int newIndex)
        {
            newParent = null;
            newIndex = 0;
            var host = getDesignerHost();
            if (!CanDrag(draggedNode) || !(targetNode?.Tag is Control target) || draggedNode == targetNode)
                return false;

            var control = (Control)draggedNode.Tag;
            if (position == DropPosition.Inside)
                newParent = target;
            else
            {
                if (target == host.RootComponent)
                    return false;
                newParent = target.Parent;
                var targetIndex = newParent.Controls.GetChildIndex(target);
                var movesDown = control.Parent == newParent && newParent.Controls.GetChildIndex(control) < targetIndex;
                newIndex = position == DropPosition.After ? (movesDown ? targetIndex : targetIndex + 1) : (movesDown ? targetIndex - 1 : targetIndex);
            }

            for (var parent = newParent; parent != null; parent = parent.Parent)
            {
                if (parent == control)
                    return false;
            }

            return ParentControlDesignerHelper.CanParent(host, control, newParent);
        }
    }
}
