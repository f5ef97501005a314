using System.Drawing.Design;
using System.Windows.Forms;
using Veldevik.FormDesigner.WinForms.Toolbox;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// What the toolbox content (category headers and item lists) asks of the toolbox that hosts it.
    /// </summary>
    public interface IToolboxContentControlSite
    {
        IToolboxPainter Painter { get; }

        IToolboxControl ToolboxControl { get; }

        bool CategoryExpandToggleByMouseAllowed { get; }

        void OnContentPreferredSizeChanged(Control controlToScrollTo, int scrollToVerticalOffset);

        void PlaceItemAtDefaultLocation(ToolboxItem item);

        DataObject SerializeItemForDragAndDrop(ToolboxItem item);
    }
}
