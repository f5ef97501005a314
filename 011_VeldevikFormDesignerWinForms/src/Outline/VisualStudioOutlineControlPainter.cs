using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Outline
{
    /// <summary>
    /// Paints outline nodes in the Visual Studio style: one indent per level holding the expand triangle,
    /// the component's toolbox image, then "name Type".
    /// </summary>
    public class VisualStudioOutlineControlPainter : IOutlineControlPainter
    {
        private static readonly Color SelectedColor = Color.FromArgb(51, 153, 255);

        public virtual Color BackgroundColor => SystemColors.Window;

        public virtual Font Font => Control.DefaultFont;

        protected virtual int Indent => DisplayScaling.AutoScale(16);

        protected virtual int ImageSize => DisplayScaling.AutoScale(16);

        public virtual void PaintTreeNode(OutlineTreeNodePaintData data)
        {
            var g = data.Graphics;
            var bounds = data.NodeBounds;
            using (var background = new SolidBrush(data.IsSelected ? SelectedColor : BackgroundColor))
                g.FillRectangle(background, bounds);

            var x = bounds.Left + data.NestingLevel * Indent;
            if (data.HasChildren)
                PaintExpandButton(g, new Rectangle(x, bounds.Top, Indent, bounds.Height), data.IsExpanded, data.IsSelected);
            x += Indent;

            if (data.Image != null)
                g.DrawImage(data.Image, new Rectangle(x, bounds.Top + (bounds.Height - ImageSize) / 2, ImageSize, ImageSize));
            x += ImageSize + DisplayScaling.AutoScale(3);

            if (!data.IsEditing)
            {
                TextRenderer.DrawText(g, data.Text, Font, new Rectangle(x, bounds.Top, bounds.Right - x, bounds.Height),
                    data.IsSelected ? Color.White : SystemColors.WindowText,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }

        public virtual Rectangle GetNodeDropMarkerBounds(OutlineTreeNodePaintData data, int clientWidth)
        {
            var left = data.NestingLevel * Indent + Indent;
            return new Rectangle(left, data.NodeBounds.Top, clientWidth - left, data.NodeBounds.Height);
        }

        public virtual TreeNodePart NodeExpandButtonHitTest(int nestingLevel, Point locationInNode)
        {
            var left = nestingLevel * Indent;
            return locationInNode.X >= left && locationInNode.X < left + Indent ? TreeNodePart.ExpandButton : TreeNodePart.Content;
        }

        protected virtual void PaintExpandButton(Graphics g, Rectangle bounds, bool expanded, bool selected)
        {
            var cx = bounds.Left + bounds.Width / 2;
            var cy = bounds.Top + bounds.Height / 2;
            var s = DisplayScaling.AutoScale(4);
            var points = expanded
                ? new[] { new Point(cx - s, cy - s / 2), new Point(cx + s, cy - s / 2), new Point(cx, cy + s / 2 + 1) }
                : new[] { new Point(cx - s / 2, cy - s), new Point(cx - s / 2, cy + s), new Point(cx + s / 2 + 1, cy) };
            using (var brush = new SolidBrush(selected ? Color.White : SystemColors.ControlDarkDark))
                g.FillPolygon(brush, points);
        }
    }
}
