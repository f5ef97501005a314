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

        /// <summary>
        /// Whether the window <paramref name="handle"/> belongs to a control inside <paramref name="parent"/>.
        /// </summary>
        public static bool IsChildHandle(Control parent, IntPtr handle)
        {
            for (var control = Control.FromChildHandle(handle); control != null; control = control.Parent)
            {
                if (control.Parent == parent)
                    return true;
            }

            return false;
        }

        private static void SendSetRedraw(Control control, bool redraw)
        {
            var message = Message.Create(control.Handle, WM_SETREDRAW, (IntPtr)(redraw ? 1 : 0), IntPtr.Zero);
            NativeWindow.FromHandle(control.Handle)?.DefWndProc(ref message);
        }
    }
}
#endif
