using System.ComponentModel;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// Scrolls the toolbox content vertically; the toolbox forwards the mouse wheel turned over any of its parts.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class ToolboxScrollingPanel : Panel
    {
        public ToolboxScrollingPanel(ToolboxContentControl contentControl)
        {
            ContentControl = contentControl;
            AutoScroll = true;
            contentControl.Dock = DockStyle.Top;
            Controls.Add(contentControl);
        }

        public ToolboxContentControl ContentControl { get; }

        public void RaiseMouseWheel(MouseEventArgs e)
        {
            OnMouseWheel(e);
        }
    }
}
