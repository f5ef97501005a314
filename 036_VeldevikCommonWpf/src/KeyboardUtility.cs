using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Veldevik.Common.Wpf
{
    public static class KeyboardUtility
    {
        /// <summary>
        /// The character a key gives with the keyboard's current state and layout ('\0' for none).
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            var keyboardState = new byte[256];
            GetKeyboardState(keyboardState);
            uint scanCode = MapVirtualKey((uint)virtualKey, 0);
            var sb = new StringBuilder(2);
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, sb, sb.Capacity, 0);
            return result > 0 ? sb[0] : '\0';
        }

        /// <summary>
        /// Raises a key press of the key at the element having keyboard focus.
        /// </summary>
        public static void SendKey(Key key)
        {
            var target = Keyboard.FocusedElement;
            var source = target is System.Windows.Media.Visual visual ? PresentationSource.FromVisual(visual) : null;
            if (target == null || source == null)
                return;
            target.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
            target.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key) { RoutedEvent = Keyboard.KeyDownEvent });
        }

        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, StringBuilder pwszBuff, int cchBuff, uint wFlags);
    }
}
