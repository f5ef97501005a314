using MitaVo;

namespace Veldevik.Common
{
    public static class KeysExtensions
    {
        public static bool IsNavigationOrSystemKey(
            this Keys key)
        {
            switch (key)
            {
                case Keys.ShiftKey or Keys.LShiftKey or Keys.RShiftKey:
                case Keys.ControlKey or Keys.LControlKey or Keys.RControlKey:
                case Keys.Menu:
                // The when guard is always true for these four keys and changes nothing.
                case Keys.Left or Keys.Up or Keys.Right or Keys.Down when key <= Keys.Down:
                case Keys.PageUp or Keys.Next:
                case Keys.F1 or Keys.F2 or Keys.F3 or Keys.F4 or Keys.F5 or Keys.F6 or Keys.F7 or Keys.F8 or Keys.F9 or Keys.F10:
                    return true;
                default:
                    return false;
            }
        }
    }
}
