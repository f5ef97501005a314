/*
 * Gets the native handle behind a WPF Window through WindowInteropHelper and passes it to OSUtils
 * routines that change the window icon and caption buttons. The handle is IntPtr.Zero until the
 * native window exists, which IsHandleCreated tests. The three OSUtils wrappers pass that zero
 * handle if they are called before then.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;

namespace Veldevik.Common.Wpf
{
    public static class WindowHelper
    {
        public static IntPtr GetHandle(this Window wnd)
        {
            var interopHelper = new WindowInteropHelper(wnd);
            return interopHelper.Handle;
        }

        public static bool IsHandleCreated(this Window wnd)
        {
            return wnd.GetHandle() != IntPtr.Zero;
        }

        public static void RemoveIcon(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            IntPtr hWnd = interopHelper.Handle;
            OSUtils.RemoveIcon(hWnd);
        }

        public static void DisableCloseButton(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            IntPtr hWnd = interopHelper.Handle;
            OSUtils.DisableCloseButton(hWnd);
        }

        public static void HideMinimizeAndMaximizeButtons(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            IntPtr hWnd = interopHelper.Handle;
            OSUtils.HideMinimizeAndMaximizeButtons(hWnd);
        }
    }
}
