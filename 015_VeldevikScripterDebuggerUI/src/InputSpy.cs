using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// Tells listeners about the mouse and keyboard input of the application's windows, before
    /// the windows get it (an application message filter, so it works on Mono too). The input
    /// always goes on to its window; a listener's return value only reports whether it acted.
    /// </summary>
    public static class InputSpy
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_MBUTTONUP = 0x0208;
        private const int WM_MOUSEWHEEL = 0x020A;

        private static readonly List<IInputSpyListener> listeners = new List<IInputSpyListener>();
        private static MessageFilter filter;

        /// <summary>
        /// A listener also implements <see cref="IInputSpyMouseListener"/> and/or
        /// <see cref="IInputSpyKeyboardListener"/>.
        /// </summary>
        public interface IInputSpyListener
        {
        }

        public interface IInputSpyMouseListener : IInputSpyListener
        {
            bool OnInputSpyMouseDown(InputSpyMouseEventArgs e);

            bool OnInputSpyMouseUp(InputSpyMouseEventArgs e);

            bool OnInputSpyMouseMove(InputSpyMouseEventArgs e);

            bool OnInputSpyMouseWheel(InputSpyMouseEventArgs e);
        }

        public interface IInputSpyKeyboardListener : IInputSpyListener
        {
            bool OnInputSpyKeyDown(InputSpyKeyEventArgs e);

            bool OnInputSpyKeyUp(InputSpyKeyEventArgs e);
        }

        public static void RegisterListener(IInputSpyListener listener)
        {
            if (listener == null || listeners.Contains(listener))
                return;
            listeners.Add(listener);
            if (filter == null)
            {
                filter = new MessageFilter();
                Application.AddMessageFilter(filter);
            }
        }

        public static void UnregisterListener(IInputSpyListener listener)
        {
            if (listener == null)
                return;
            listeners.Remove(listener);
            if (listeners.Count == 0 && filter != null)
            {
                Application.RemoveMessageFilter(filter);
                filter = null;
            }
        }

        /// <summary>
        /// Passes one window message to the listeners (the filter calls it for each message).
        /// </summary>
        internal static void Dispatch(int msg, IntPtr wParam)
        {
            // A copy: a listener may unregister (close its popup) while being told.
            foreach (var listener in listeners.ToArray())
            {
                switch (msg)
                {
                    case WM_KEYDOWN:
                    case WM_SYSKEYDOWN:
                        (listener as IInputSpyKeyboardListener)?.OnInputSpyKeyDown(new InputSpyKeyEventArgs((Keys)(int)(long)wParam | Control.ModifierKeys));
                        break;
                    case WM_KEYUP:
                    case WM_SYSKEYUP:
                        (listener as IInputSpyKeyboardListener)?.OnInputSpyKeyUp(new InputSpyKeyEventArgs((Keys)(int)(long)wParam | Control.ModifierKeys));
                        break;
                    case WM_MOUSEMOVE:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseMove(MouseArgs(MouseButtons.None, 0));
                        break;
                    case WM_LBUTTONDOWN:
                    case WM_RBUTTONDOWN:
                    case WM_MBUTTONDOWN:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseDown(MouseArgs(Button(msg), 0));
                        break;
                    case WM_LBUTTONUP:
                    case WM_RBUTTONUP:
                    case WM_MBUTTONUP:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseUp(MouseArgs(Button(msg), 0));
                        break;
                    case WM_MOUSEWHEEL:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseWheel(MouseArgs(MouseButtons.None, (short)(((long)wParam >> 16) & 0xFFFF)));
                        break;
                }
            }
        }

        private static MouseButtons Button(int msg)
        {
            switch (msg)
            {
                case WM_LBUTTONDOWN:
                case WM_LBUTTONUP:
                    return MouseButtons.Left;
                case WM_RBUTTONDOWN:
                case WM_RBUTTONUP:
                    return MouseButtons.Right;
                default:
                    return MouseButtons.Middle;
            }
        }

        private static InputSpyMouseEventArgs MouseArgs(MouseButtons button, int delta)
        {
            return new InputSpyMouseEventArgs(button, Control.MousePosition, delta);
        }

        /// <summary>
        /// Mouse input; Location is in screen coordinates.
        /// </summary>
        public class InputSpyMouseEventArgs : EventArgs
        {
            public InputSpyMouseEventArgs(MouseButtons button, Point location, int delta)
            {
                Button = button;
                Location = location;
                Delta = delta;
            }

            public MouseButtons Button { get; }

            public Point Location { get; }

            /// <summary>
            /// Wheel rotation: positive away from the user.
            /// </summary>
            public int Delta { get; }
        }

        public class InputSpyKeyEventArgs : EventArgs
        {
            public InputSpyKeyEventArgs(Keys keyData)
            {
                KeyData = keyData;
            }

            public Keys KeyData { get; }
        }

        private class MessageFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                Dispatch(m.Msg, m.WParam);
                return false;
            }
        }
    }
}
