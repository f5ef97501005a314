#if NETFRAMEWORK
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Shows the application's mouse input to listeners before the window it is meant for: a message filter
    /// of the application's message loop, installed while any listener is registered. A listener returning
    /// true keeps the message from its window.
    /// </summary>
    public static class InputSpy
    {
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_MBUTTONUP = 0x0208;
        private const int WM_MOUSEWHEEL = 0x020A;

        private static readonly List<IInputSpyMouseListener> listeners = new List<IInputSpyMouseListener>();
        private static readonly Filter filter = new Filter();

        public static void RegisterListener(IInputSpyMouseListener listener)
        {
            if (listener == null || listeners.Contains(listener))
                return;

            listeners.Add(listener);
            if (listeners.Count == 1)
                Application.AddMessageFilter(filter);
        }

        public static void UnregisterListener(IInputSpyMouseListener listener)
        {
            if (!listeners.Remove(listener))
                return;

            if (listeners.Count == 0)
                Application.RemoveMessageFilter(filter);
        }

        private static bool Dispatch(ref Message m)
        {
            MouseButtons button;
            Func<IInputSpyMouseListener, InputSpyMouseEventArgs, bool> call;
            switch (m.Msg)
            {
                case WM_MOUSEMOVE:
                    button = MouseButtons.None;
                    call = (l, e) => l.OnInputSpyMouseMove(e);
                    break;
                case WM_LBUTTONDOWN:
                case WM_RBUTTONDOWN:
                case WM_MBUTTONDOWN:
                    button = GetButton(m.Msg);
                    call = (l, e) => l.OnInputSpyMouseDown(e);
                    break;
                case WM_LBUTTONUP:
                case WM_RBUTTONUP:
                case WM_MBUTTONUP:
                    button = GetButton(m.Msg);
                    call = (l, e) => l.OnInputSpyMouseUp(e);
                    break;
                case WM_MOUSEWHEEL:
                    button = MouseButtons.None;
                    call = (l, e) => l.OnInputSpyMouseWheel(e);
                    break;
                default:
                    return false;
            }

            var delta = m.Msg == WM_MOUSEWHEEL ? (short)((long)m.WParam >> 16) : 0;
            var position = Control.MousePosition;
            var args = new InputSpyMouseEventArgs(button, m.Msg == WM_MOUSEMOVE ? 0 : 1, position.X, position.Y, delta, m.HWnd);
            var handled = false;
            foreach (var listener in listeners.ToArray())
                handled |= call(listener, args);

            return handled;
        }

        private static MouseButtons GetButton(int msg)
        {
            switch (msg)
            {
                case WM_RBUTTONDOWN:
                case WM_RBUTTONUP:
                    return MouseButtons.Right;
                case WM_MBUTTONDOWN:
                case WM_MBUTTONUP:
                    return MouseButtons.Middle;
                default:
                    return MouseButtons.Left;
            }
        }

        /// <summary>
        /// Receives the application's mouse input; returning true keeps the message from its window.
        /// </summary>
        public interface IInputSpyMouseListener
        {
            bool OnInputSpyMouseDown(InputSpyMouseEventArgs e);

            bool OnInputSpyMouseMove(InputSpyMouseEventArgs e);

            bool OnInputSpyMouseUp(InputSpyMouseEventArgs e);

            bool OnInputSpyMouseWheel(InputSpyMouseEventArgs e);
        }

        /// <summary>
        /// A mouse message (position in screen coordinates) and the window it was sent to.
        /// </summary>
        public class InputSpyMouseEventArgs : MouseEventArgs
        {
            public InputSpyMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, IntPtr windowHandle)
                : base(button, clicks, x, y, delta)
            {
                WindowHandle = windowHandle;
            }

            public IntPtr WindowHandle { get; }
        }

        private class Filter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m) => Dispatch(ref m);
        }
    }
}
#endif
