// Stand-in for the maker's Veldevik.Maui.DefaultColors: the colours the MAUI views take by default.
using Veldevik.Drawing;

namespace Veldevik.Maui
{
    public static class DefaultColors
    {
        public static LightDarkColor ControlForeColor { get; } = new(Color.FromRgb(0x1E, 0x1E, 0x1E), Color.FromRgb(0xDC, 0xDC, 0xDC));

        public static LightDarkColor ControlBackColor { get; } = new(Color.White, Color.FromRgb(0x1E, 0x1E, 0x1E));

        public static LightDarkColor BorderColor { get; } = new(Color.FromRgb(0xCC, 0xCE, 0xDB), Color.FromRgb(0x3F, 0x3F, 0x46));

        public static Color GetBorderColor(bool isDark) => BorderColor.Get(isDark);
    }
}
