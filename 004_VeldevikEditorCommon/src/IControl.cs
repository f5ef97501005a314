using System.Windows.Forms;

namespace Veldevik.Editor.Common
{
    /// <summary>
    /// The control behind an editor, as a container places it.
    /// </summary>
    public interface IControl
    {
        Control Parent { get; set; }

        DockStyle Dock { get; set; }

        bool Visible { get; set; }

        bool Focus();
    }
}
