using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The outline: the designed components as a tree.
    /// </summary>
    public interface IOutlineControl
    {
        IFormDesignerControl FormDesignerControl { get; set; }

        IToolboxControl Toolbox { get; set; }

        TreeView TreeView { get; }

        OutlineControlTypeNameDisplayStyle TypeNameDisplayStyle { get; set; }

        bool CanMoveDown();

        bool CanMoveUp();

        bool CanMoveIn();

        bool CanMoveOut();

        void MoveDown();

        void MoveUp();

        void MoveIn();

        void MoveOut();

        void ShowRenameSelectedNodeUI();
    }

    /// <summary>
    /// How the outline shows a component's type after its name.
    /// </summary>
    public enum OutlineControlTypeNameDisplayStyle
    {
        None,
        Short,
        Full,
    }
}
