using System.Windows.Media;

namespace Veldevik.Common.Wpf
{
    public static class ColorHelper
    {
        /// <summary>
        /// 0xRRGGBB to an opaque WPF colour.
        /// </summary>
        public static Color FromRgb(int rgb)
        {
            return Color.FromRgb((byte)((rgb >> 16) & 0xFF), (byte)((rgb >> 8) & 0xFF), (byte)(rgb & 0xFF));
        }
    }
}
