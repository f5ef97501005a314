#if NETFRAMEWORK
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Rectangle helpers of the WinForms parts (001 has the MitaVo flavour's).
    /// </summary>
    public static class RectangleExtensions
    {
        public static Rectangle WithX(this Rectangle rectangle, int x)
        {
            rectangle.X = x;
            return rectangle;
        }

        public static Rectangle WithY(this Rectangle rectangle, int y)
        {
            rectangle.Y = y;
            return rectangle;
        }

        public static Rectangle WithOffset(this Rectangle rectangle, int offsetX, int offsetY)
        {
            rectangle.Offset(offsetX, offsetY);
            return rectangle;
        }

        /// <summary>
        /// Grows the rectangle by the same amount on every side.
        /// </summary>
        public static Rectangle Inflated(this Rectangle rectangle, int amount)
        {
            rectangle.Inflate(amount, amount);
            return rectangle;
        }

        /// <summary>
        /// Grows the rectangle by the padding of each side.
        /// </summary>
        public static Rectangle InflatedWithPadding(this Rectangle rectangle, Padding padding)
        {
            return new Rectangle(rectangle.Left - padding.Left, rectangle.Top - padding.Top,
                rectangle.Width + padding.Horizontal, rectangle.Height + padding.Vertical);
        }

        /// <summary>
        /// Shrinks the rectangle by the padding of each side.
        /// </summary>
        public static Rectangle DeflatedWithPadding(this Rectangle rectangle, Padding padding)
        {
            return new Rectangle(rectangle.Left + padding.Left, rectangle.Top + padding.Top,
                rectangle.Width - padding.Horizontal, rectangle.Height - padding.Vertical);
        }
    }
}
#endif
