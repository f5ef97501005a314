/*
 * Flat button that paints only its image, centred and square, over a system-coloured background.
 * The background lightens while the cursor is over the button and the left mouse button is up.
 */
using Veldevik.Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    [DesignerCategory("Code")]
    class ImageButton : Button
    {
        public ImageButton()
        {
            // AllPaintingInWmPaint keeps background erasing inside the paint cycle, so OnPaint's
            // full fill avoids flicker.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var mouseEntered = ClientRectangle.Contains(PointToClient(Cursor.Position));

            // While the left button is held down, hovering shows the normal Control colour, so a
            // press looks different from a hover.
            var backgroundBrush =
                (mouseEntered && (Control.MouseButtons & MouseButtons.Left) == 0) ? SystemBrushes.ControlLight : SystemBrushes.Control;
            e.Graphics.FillRectangle(backgroundBrush, ClientRectangle);
            if (Image == null)
                return;

            // The image is a square sized to the shorter client side minus a scaled inset of 5.
            // For a 24×20 button with an inset of 5, it is 15×15 drawn at (4, 2).
            int imageSize = Math.Min(ClientRectangle.Width, ClientRectangle.Height) - 5.AutoScale();
            e.Graphics.DrawImage(Image, new Rectangle((Width - imageSize) / 2, (Height - imageSize) / 2, imageSize, imageSize));
        }
    }
}
