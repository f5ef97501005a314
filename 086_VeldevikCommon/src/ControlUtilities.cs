#if NETFRAMEWORK
using System;
using System.Windows.Forms;

namespace Veldevik.Common
{
    public static class ControlUtilities
    {
        private const int WM_SETREDRAW = 0x000B;

        /// <summary>
        /// Stops the control from redrawing until <see cref="ResumeDrawing"/>.
        /// </summary>
        public static void SuspendDrawing(Control parent)
        {
            if (parent.IsHandleCreated)
                SendSetRedraw(parent, false);
        }

        /// <summary>
        /// Lets the control redraw again and repaints it.
        /// </summary>
        public static void ResumeDrawing(Control parent)
        {
            if (parent.IsHandleCreated)
                SendSetRedraw(parent, true);
            parent.Refresh();
        }

        private static void SendSetRedraw(Control control, bool redraw)
        {
            var message = Message.Create(control.Handle, WM_SETREDRAW, (IntPtr)(redraw ? 1 : 0), IntPtr.Zero);
            NativeWindow.FromHandle(control.Handle)?.DefWndProc(ref message);
        }
    }
}
#endif
