/*
 * A button that paints its own flat face and draws its image as a centred square. The face is
 * lighter while the cursor is over the button and the left mouse button is up. The image side is
 * the smaller client dimension minus a display-scaled margin.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    [DesignerCategory("Code")]
    internal class ImageButton : Button
    {
        public ImageButton()
        {
            // With AllPaintingInWmPaint set, background erasing is skipped, and OnPaint fills the
            // entire client area itself.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Hover is detected from the current cursor position at paint time. Holding the left
            // button down returns the face to the normal control colour, which serves as pressed
            // feedback.
            Brush brush = ClientRectangle.Contains(PointToClient(Cursor.Position)) &&
                        (MouseButtons & MouseButtons.Left) == 0 ?
                        SystemBrushes.ControlLight : SystemBrushes.Control;

            e.Graphics.FillRectangle(brush, ClientRectangle);

            if(Image is null)
            {
                return;
            }

            // For example, on a 24 by 20 button, if AutoScale(5) yields 5, the side is 15 and the
            // image is drawn at (4, 2).
            int imageSize = Math.Min(ClientRectangle.Width, ClientRectangle.Height) - DisplayScaling.AutoScale(5);
            e.Graphics.DrawImage(
                Image,
                new Rectangle(
                    (Width - imageSize) / 2,
                    (Height - imageSize) / 2,
                    imageSize,
                    imageSize));
        }
    }
}
