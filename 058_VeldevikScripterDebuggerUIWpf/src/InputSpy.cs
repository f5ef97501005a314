using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// Tells listeners about the mouse and keyboard input of the application's WPF windows before
    /// the windows get it (the thread's message loop, through ComponentDispatcher). The input always
    /// goes on to its window; a listener's return value only reports whether it acted.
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
            if (listeners.Count == 1)
                ComponentDispatcher.ThreadPreprocessMessage += ComponentDispatcher_ThreadPreprocessMessage;
        }

        public static void UnregisterListener(IInputSpyListener listener)
        {
            if (listener == null || !listeners.Remove(listener))
                return;

            if (listeners.Count == 0)
                ComponentDispatcher.ThreadPreprocessMessage -= ComponentDispatcher_ThreadPreprocessMessage;
        }

        private static void ComponentDispatcher_ThreadPreprocessMessage(ref MSG msg, ref bool handled)
        {
            Dispatch(msg.message, msg.wParam);
        }

        private static void Dispatch(int message, IntPtr wParam)
        {
            foreach (var listener in listeners.ToArray())
            {
                switch (message)
                {
                    case WM_KEYDOWN:
                    case WM_SYSKEYDOWN:
                        (listener as IInputSpyKeyboardListener)?.OnInputSpyKeyDown(new InputSpyKeyEventArgs((int)wParam));
                        break;
                    case WM_KEYUP:
                    case WM_SYSKEYUP:
                        (listener as IInputSpyKeyboardListener)?.OnInputSpyKeyUp(new InputSpyKeyEventArgs((int)wParam));
                        break;
                    case WM_MOUSEMOVE:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseMove(MouseArgs(0));
                        break;
                    case WM_LBUTTONDOWN:
                    case WM_RBUTTONDOWN:
                    case WM_MBUTTONDOWN:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseDown(MouseArgs(0));
                        break;
                    case WM_LBUTTONUP:
                    case WM_RBUTTONUP:
                    case WM_MBUTTONUP:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseUp(MouseArgs(0));
                        break;
                    case WM_MOUSEWHEEL:
                        (listener as IInputSpyMouseListener)?.OnInputSpyMouseWheel(MouseArgs((short)((long)wParam >> 16)));
                        break;
                }
            }
        }

        private static InputSpyMouseEventArgs MouseArgs(int delta)
        {
            GetCursorPos(out POINT p);
            return new InputSpyMouseEventArgs(new System.Drawing.Point(p.X, p.Y), delta);
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Mouse input; Location is in screen coordinates (device pixels).
        /// </summary>
        public class InputSpyMouseEventArgs : EventArgs
        {
            public InputSpyMouseEventArgs(System.Drawing.Point location, int delta)
            {
                Location = location;
                Delta = delta;
            }

            public System.Drawing.Point Location { get; }

            /// <summary>
            /// Wheel rotation: positive away from the user.
            /// </summary>
            public int Delta { get; }
        }

        public class InputSpyKeyEventArgs : EventArgs
        {
            public InputSpyKeyEventArgs(int virtualKey)
            {
                VirtualKey = virtualKey;
            }

            public int VirtualKey { get; }
        }
    }
}
