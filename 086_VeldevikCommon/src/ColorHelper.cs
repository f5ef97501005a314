/*
 * Colour conversions. ColorToHtml writes "#RRGGBB" (023). HexToColor reads the "#RRGGBB" / "#RRGGBBAA" / "#RGB" colours of TextMate themes (025).
 */
using System.Drawing;
using System.Globalization;

namespace Veldevik.Common
{
    public static class ColorHelper
    {
        /// <summary>
        /// 0xRRGGBB to an opaque colour (001's painter resources give colours this way).
        /// </summary>
        public static Color FromRgb(int rgb)
        {
            return Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        /// <summary>
        /// The colour as "#RRGGBB" for HTML-formatted text (023's member descriptions).
        /// </summary>
        public static string ColorToHtml(Color color)
        {
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// Converts "#RGB", "#RRGGBB" or "#RRGGBBAA" (alpha last) to a colour; anything else gives Color.Empty.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return Color.Empty;
            string s = hex[0] == '#' ? hex.Substring(1) : hex;
            if (s.Length == 3)
                s = new string(new[] { s[0], s[0], s[1], s[1], s[2], s[2] });
            if ((s.Length != 6 && s.Length != 8) ||
                !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                return Color.Empty;
            if (s.Length == 6)
                return Color.FromArgb(255, (int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF, (int)value & 0xFF);
            return Color.FromArgb((int)value & 0xFF, (int)(value >> 24) & 0xFF, (int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF);
        }
    }
}
