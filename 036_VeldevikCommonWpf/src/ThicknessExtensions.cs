/*
 * Sums opposite sides of a Thickness: Left 4 and Right 6 give Horizontal 10, and Size packs both
 * totals into one Size value.
 */
using System.Windows;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// <see cref="Thickness"/> type utility class.
    /// </summary>
    public static class ThicknessExtensions
    {
        public static double Horizontal(this Thickness t)
        {
            return t.Left + t.Right;
        }

        public static double Vertical(this Thickness t)
        {
            return t.Top + t.Bottom;
        }

        public static Size Size(this Thickness t)
        {
            return new Size(t.Horizontal(), t.Vertical());
        }
    }
}
