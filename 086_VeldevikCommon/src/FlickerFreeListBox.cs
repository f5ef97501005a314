#if NETFRAMEWORK
using System.ComponentModel;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// A list box painted through a back buffer, so owner-drawn items do not flicker while it repaints.
    /// </summary>
    [DesignerCategory("Code")]
    public class FlickerFreeListBox : ListBox
    {
        public FlickerFreeListBox()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
#endif
