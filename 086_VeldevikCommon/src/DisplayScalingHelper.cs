#if NETFRAMEWORK
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Applies display scaling to WinForms controls.
    /// </summary>
    public static class DisplayScalingHelper
    {
        /// <summary>
        /// Gives the control the font; WinForms font scaling then sizes the layout for the display.
        /// </summary>
        public static void SetFont(Control control, Font font)
        {
            control.Font = font;
        }

        /// <summary>
        /// Tool strip images are drawn at their own (already display-scaled) size.
        /// </summary>
        public static void SetToolStripImageScaling(ToolStrip toolStrip)
        {
            toolStrip.ImageScalingSize = DisplayScaling.AutoScale(new Size(16, 16));
            foreach (ToolStripItem item in toolStrip.Items)
                item.ImageScaling = ToolStripItemImageScaling.None;
        }
    }
}
#endif
