using System;

using Veldevik.Drawing;
using MitaVo;

namespace Veldevik.Common
{
    public static class GraphicsExtensions
    {
        /// <summary>
        /// Draws the specified rectangle, with inner-edge line alignment.
        /// </summary>
        public static void DrawRectangleAlignedInside(
            this Graphics graphics,
            Pen pen,
            RectD rect)
        {
            // Insets the rectangle so the stroke stays inside it; a 3px pen shifts the origin by 1
            // and shrinks each side by 3.
            var innerRect = rect;
            var halfPenWidth = (int)(pen.Width / 2.0);
            var penWidth = (int)pen.Width;
            innerRect.X += halfPenWidth;
            innerRect.Y += halfPenWidth;
            innerRect.Width -= penWidth;
            innerRect.Height -= penWidth;
            graphics.DrawRectangle(pen, innerRect);
        }

        /// <summary>
        /// Draws an image aligned within a bounding rectangle. Unlike drawing functions that modify an image, this method doesn't scale the image.
        /// </summary>
        public static void DrawAlignedImage(
            this Graphics graphics,
            Image image,
            RectD bounds,
            ContentAlignment alignment = ContentAlignment.MiddleCenter)
        {
            // Only centred alignment is supported; any other value throws.
            if (alignment != ContentAlignment.MiddleCenter)
                throw new NotSupportedException();

            // Offsets can be fractional or negative; an image larger than the bounds overhangs
            // both sides equally.
            graphics.DrawImage(
                image,
                new PointD(
                    bounds.Left + (bounds.Width - image.Width) / 2.0,
                    bounds.Top + (bounds.Height - image.Height) / 2.0));
        }
    }
}
