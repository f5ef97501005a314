using System;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Toolbox
{
    /// <summary>
    /// Paints the toolbox in the Visual Studio style: bold category headers with an expand glyph, items with
    /// their 16x16 image, a framed highlight for the hovered and selected item.
    /// </summary>
    public class VisualStudioToolboxPainter : IToolboxPainter
    {
        private static readonly Color HoverColor = Color.FromArgb(201, 222, 245);
        private static readonly Color SelectedColor = Color.FromArgb(51, 153, 255);
        private static readonly Color PressedColor = Color.FromArgb(153, 204, 255);

        public virtual Color BackgroundColor => SystemColors.Control;

        public virtual int CategoryImageWidth => DisplayScaling.AutoScale(24);

        public virtual int GetCategoryHeaderHeight(ToolboxCategoryHeaderPaintData data)
        {
            return Math.Max(DisplayScaling.AutoScale(20), (data.Font ?? Control.DefaultFont).Height + DisplayScaling.AutoScale(6));
        }

        public virtual void PaintCategoryHeader(ToolboxCategoryHeaderPaintData data)
        {
            var g = data.Graphics;
            var bounds = data.Bounds;
            using (var background = new SolidBrush(GetBackColor(data.State, data.IsSelected)))
                g.FillRectangle(background, bounds);

            var glyph = GetCategoryGlyph(data.IsCollapsed, data.IsSelected);
            var glyphSize = DisplayScaling.AutoScale(16);
            if (glyph != null)
                g.DrawImage(glyph, new Rectangle(bounds.Left + DisplayScaling.AutoScale(4), bounds.Top + (bounds.Height - glyphSize) / 2, glyphSize, glyphSize));

            using (var font = new Font(data.Font ?? Control.DefaultFont, FontStyle.Bold))
            {
                var textBounds = new Rectangle(bounds.Left + CategoryImageWidth, bounds.Top, Math.Max(0, bounds.Width - CategoryImageWidth), bounds.Height);
                TextRenderer.DrawText(g, data.CategoryName, font, textBounds, GetTextColor(data.State, data.IsSelected),
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }

        public virtual int GetItemHeight(ToolboxItemPaintData data)
        {
            return Math.Max(DisplayScaling.AutoScale(20), (data.Font ?? Control.DefaultFont).Height + DisplayScaling.AutoScale(4));
        }

        public virtual void PaintToolboxItem(ToolboxItemPaintData data)
        {
            var g = data.Graphics;
            var bounds = data.Bounds;
            using (var background = new SolidBrush(GetBackColor(data.State, data.IsSelected)))
                g.FillRectangle(background, bounds);

            if (data.IsSelected || data.State == ToolboxItemPaintState.Hovered)
            {
                using (var pen = new Pen(SelectedColor))
                    g.DrawRectangle(pen, new Rectangle(bounds.Left, bounds.Top, bounds.Width - 1, bounds.Height - 1));
            }

            var imageSize = DisplayScaling.AutoScale(16);
            if (data.Image != null)
                g.DrawImage(data.Image, new Rectangle(bounds.Left + DisplayScaling.AutoScale(4), bounds.Top + (bounds.Height - imageSize) / 2, imageSize, imageSize));

            var textBounds = new Rectangle(bounds.Left + CategoryImageWidth, bounds.Top, Math.Max(0, bounds.Width - CategoryImageWidth), bounds.Height);
            TextRenderer.DrawText(g, data.Item?.DisplayName, data.Font ?? Control.DefaultFont, textBounds, GetTextColor(data.State, data.IsSelected),
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }

        public virtual void PaintNoResultsFound(Graphics graphics, Rectangle bounds, Font font)
        {
            TextRenderer.DrawText(graphics, "No results found.", font, bounds, SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.WordBreak);
        }

        public virtual void PaintSearchButton(Graphics graphics, Rectangle bounds, ControlState state, ToolboxSearchButtonImage image)
        {
            var color = (state & ControlState.Pressed) != 0 ? PressedColor
                : (state & ControlState.Hovered) != 0 ? HoverColor
                : SystemColors.Window;
            using (var background = new SolidBrush(color))
                graphics.FillRectangle(background, bounds);

            var picture = image == ToolboxSearchButtonImage.Clear
                ? (DisplayScaling.NeedsScaling ? KnownDesignerImages.ToolboxSearchClearButtonHighDpi : KnownDesignerImages.ToolboxSearchClearButton)
                : (DisplayScaling.NeedsScaling ? KnownDesignerImages.ToolboxSearchFocusButtonHighDpi : KnownDesignerImages.ToolboxSearchFocusButton);
            var size = DisplayScaling.AutoScale(16);
            graphics.DrawImage(picture, new Rectangle(bounds.Left + (bounds.Width - size) / 2, bounds.Top + (bounds.Height - size) / 2, size, size));
        }

        protected virtual Image GetCategoryGlyph(bool collapsed, bool selected)
        {
            var highDpi = DisplayScaling.NeedsScaling;
            if (collapsed)
                return selected
                    ? (highDpi ? KnownDesignerImages.ToolboxCategoryCollapsedSelectedVSHighDpi : KnownDesignerImages.ToolboxCategoryCollapsedSelectedVS)
                    : (highDpi ? KnownDesignerImages.ToolboxCategoryCollapsedVSHighDpi : KnownDesignerImages.ToolboxCategoryCollapsedVS);

            return selected
                ? (highDpi ? KnownDesignerImages.ToolboxCategoryExpandedSelectedVSHighDpi : KnownDesignerImages.ToolboxCategoryExpandedSelectedVS)
                : (highDpi ? KnownDesignerImages.ToolboxCategoryExpandedVSHighDpi : KnownDesignerImages.ToolboxCategoryExpandedVS);
        }

        private Color GetBackColor(ToolboxItemPaintState state, bool selected)
        {
            if (selected)
                return SelectedColor;
            switch (state)
            {
                case ToolboxItemPaintState.Hovered:
                    return HoverColor;
                case ToolboxItemPaintState.Pressed:
                    return PressedColor;
                default:
                    return BackgroundColor;
            }
        }

        private static Color GetTextColor(ToolboxItemPaintState state, bool selected)
        {
            if (state == ToolboxItemPaintState.Disabled)
                return SystemColors.GrayText;
            return selected ? Color.White : SystemColors.ControlText;
        }
    }
}
