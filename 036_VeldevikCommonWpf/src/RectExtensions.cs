using System.Windows;

namespace Veldevik.Common.Wpf
{
    public static class RectExtensions
    {
        /// <summary>
        /// The same size at another location.
        /// </summary>
        public static Rect WithLocation(this Rect rect, Point location)
        {
            return new Rect(location, rect.Size);
        }

        /// <summary>
        /// The rectangle grown by the padding on each side.
        /// </summary>
        public static Rect InflatedWithPadding(this Rect rect, Thickness padding)
        {
            return new Rect(rect.X - padding.Left, rect.Y - padding.Top,
                rect.Width + padding.Left + padding.Right, rect.Height + padding.Top + padding.Bottom);
        }

        /// <summary>
        /// The rectangle grown by the same amount on each side.
        /// </summary>
        public static Rect Inflated(this Rect rect, double size)
        {
            return rect.InflatedWithPadding(new Thickness(size));
        }
    }
}
