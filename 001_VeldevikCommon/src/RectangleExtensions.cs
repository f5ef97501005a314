using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// Contains set of extension methods for working with <see cref="Rectangle"/>.
    /// </summary>
    public static class RectangleExtensions
    {
        /// <summary>
        /// Returns new <see cref="Rectangle"/> which <see cref="Rectangle.X"/> is set to specified value.
        /// </summary>
        public static Rectangle WithX(this Rectangle rectangle, int x)
        {
            // Rectangle is a value type, so the parameter is a copy and assigning to it never
            // changes the caller's rectangle.
            rectangle.X = x;
            return rectangle;
        }

        /// <summary>
        /// Returns new <see cref="Rectangle"/> which <see cref="Rectangle.Y"/> is set to specified value.
        /// </summary>
        public static Rectangle WithY(this Rectangle rectangle, int y)
        {
            rectangle.Y = y;
            return rectangle;
        }

        /// <summary>
        /// Returns a new rectangle translated by given amount of dimensions.
        /// </summary>
        public static Rectangle WithOffset(this Rectangle rectangle, int offsetX, int offsetY)
        {
            // The two offsets become a Size so both overloads share one translation path.
            return WithOffset(rectangle, new Size(offsetX, offsetY));
        }

        /// <summary>
        /// Returns a new rectangle translated by given amount of dimensions.
        /// </summary>
        public static Rectangle WithOffset(this Rectangle rectangle, Size offset)
        {
            // Offset mutates in place, so it is applied to a local copy and the input is returned
            // unchanged to the caller.
            Rectangle result = rectangle;
            // Offset moves the location only; width and height stay the same, e.g. (10, 20, 30,
            // 40) offset by (5, -5) gives (15, 15, 30, 40).
            result.Offset(new Point(offset));
            return result;
        }

        /// <summary>
        /// Returns new <see cref="Rectangle"/> which <see cref="Rectangle.Width"/> is set to specified value.
        /// </summary>
        public static Rectangle WithWidth(this Rectangle rectangle, int width)
        {
            rectangle.Width = width;
            return rectangle;
        }

        /// <summary>
        /// Returns new <see cref="Rectangle"/> which <see cref="Rectangle.Height"/> is set to specified value.
        /// </summary>
        public static Rectangle WithHeight(this Rectangle rectangle, int height)
        {
            rectangle.Height = height;
            return rectangle;
        }

        /// <summary>
        /// Returns new <see cref="Rectangle"/> which <see cref="Rectangle.Size"/> is set to specified value.
        /// </summary>
        public static Rectangle WithSize(this Rectangle rectangle, Size size)
        {
            rectangle.Size = size;
            return rectangle;
        }

        /// <summary>
        /// Returns new <see cref="Rectangle"/> which <see cref="Rectangle.Location"/> is set to specified value.
        /// </summary>
        public static Rectangle WithLocation(this Rectangle rectangle, Point location)
        {
            rectangle.Location = location;
            return rectangle;
        }

        /// <summary>
        /// Gets left-top corner of given <see cref="Rectangle" />
        /// </summary>
        public static Point LeftTop(this Rectangle r) => new(r.Left, r.Top);

        /// <summary>
        /// Gets right-top corner of given <see cref="Rectangle" />
        /// </summary>
        public static Point RightTop(this Rectangle r) => new(r.Right, r.Top);

        /// <summary>
        /// Gets right-bottom corner of given <see cref="Rectangle" />
        /// </summary>
        public static Point RightBottom(this Rectangle r) => new(r.Right, r.Bottom);

        /// <summary>
        /// Gets left-bottom corner of given <see cref="Rectangle" />
        /// </summary>
        public static Point LeftBottom(this Rectangle r) => new(r.Left, r.Bottom);

        /// <summary>
        /// Returns a copy grown by the given size on every side, so each dimension grows by twice
        /// the amount.
        /// </summary>
        public static Rectangle Inflated(this Rectangle rectangle, Size size)
        {
            Rectangle result = rectangle;
            // Inflate pushes the left and top edges out by size and widens by twice size, e.g.
            // (10, 10, 20, 20) inflated by (2, 3) gives (8, 7, 24, 26).
            result.Inflate(size);
            return result;
        }

        /// <summary>
        /// Grows the rectangle by the same amount horizontally and vertically; a negative amount
        /// shrinks it.
        /// </summary>
        public static Rectangle Inflated(this Rectangle rectangle, int amount)
        {
            return Inflated(rectangle, new Size(amount, amount));
        }
    }
}
