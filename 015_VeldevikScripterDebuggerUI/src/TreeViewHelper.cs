using System.Windows.Forms;

namespace Veldevik.Scripter.Debugger.UI
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// The node under the mouse cursor, or null.
        /// </summary>
        public static TreeNode GetNodeAtMouseCursor(TreeView treeView)
        {
            return treeView.GetNodeAt(treeView.PointToClient(Control.MousePosition));
        }
    }
}
