using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.DataTips.Painting
{
    /// <summary>
    /// Measures and paints the parts of a data tip. A subclass can change colours, fonts and
    /// paddings; <see cref="DataTip.DefaultPainter"/> is used when a tip has no custom painter.
    /// </summary>
    public class DataTipPainter : IDisposable
    {
        private Font font;
        private EvaluationResultsTreeImages images;

        public virtual Font Font => font ?? (font = new Font(SystemFonts.MessageBoxFont.FontFamily, 9f));

        public virtual Color BackColor => SystemColors.Info;

        public virtual Color HoverBackColor => SystemColors.Highlight;

        public virtual Color TextColor => SystemColors.InfoText;

        public virtual Color HoverTextColor => SystemColors.HighlightText;

        public virtual Color ValueTextColor => Color.Navy;

        public virtual Color BorderColor => SystemColors.ControlDarkDark;

        public virtual Padding PopupPadding => new Padding(DisplayScaling.AutoScale(1));

        public virtual int PopupBorderThickness => 1;

        public virtual int ScrollButtonHeight => DisplayScaling.AutoScale(10);

        public virtual Padding ExpandArrowPadding => new Padding(DisplayScaling.AutoScale(2));

        public virtual Padding ItemImagePadding => new Padding(DisplayScaling.AutoScale(2));

        public virtual Padding ItemNameTextPadding => new Padding(DisplayScaling.AutoScale(2));

        public virtual Padding ItemValueTextPadding => new Padding(DisplayScaling.AutoScale(2));

        protected EvaluationResultsTreeImages Images => images ?? (images = new EvaluationResultsTreeImages());

        public virtual Size GetExpandArrowSize() => DisplayScaling.AutoScale(new Size(9, 9));

        public virtual Size GetItemImageSize() => Images.ImageList.ImageSize;

        public virtual int GetColumnSeparatorWidth() => 1;

        public virtual int GetItemTextHeight() => Math.Max(Font.Height, GetItemImageSize().Height);

        public virtual Size MeasureItemNameText(EvaluationResult item, string text)
        {
            return TextRenderer.MeasureText(text ?? string.Empty, Font, Size.Empty, TextFormatFlags.NoPadding);
        }

        public virtual Size MeasureItemValueText(EvaluationResult item, string text)
        {
            return TextRenderer.MeasureText(text ?? string.Empty, Font, Size.Empty, TextFormatFlags.NoPadding);
        }

        public virtual void PaintPopupBackground(Graphics g, Region region, IDataTip dataTip)
        {
            using (var brush = new SolidBrush(BackColor))
                g.FillRegion(brush, region);
        }

        public virtual void PaintPopupBorder(Graphics g, Rectangle bounds, IDataTip dataTip)
        {
            using (var pen = new Pen(BorderColor, PopupBorderThickness))
                g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }

        public virtual void PaintItemBackground(Graphics g, Rectangle bounds, IDataTip dataTip, bool hovered)
        {
            using (var brush = new SolidBrush(hovered ? HoverBackColor : BackColor))
                g.FillRectangle(brush, bounds);
        }

        /// <summary>
        /// A triangle pointing right, or down when the item's children are shown.
        /// </summary>
        public virtual void PaintItemExpandArrow(Graphics g, Rectangle bounds, IDataTip dataTip, EvaluationResult item, bool expanded)
        {
            Point[] points = expanded
                ? new[] { new Point(bounds.Left, bounds.Top), new Point(bounds.Right, bounds.Top), new Point(bounds.Left + bounds.Width / 2, bounds.Bottom) }
                : new[] { new Point(bounds.Left, bounds.Top), new Point(bounds.Right, bounds.Top + bounds.Height / 2), new Point(bounds.Left, bounds.Bottom) };
            var mode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var brush = new SolidBrush(TextColor))
                g.FillPolygon(brush, points);
            g.SmoothingMode = mode;
        }

        public virtual void PaintItemImage(Graphics g, Rectangle bounds, IDataTip dataTip, EvaluationResult item)
        {
            int index = Images.GetImageIndex(EvaluationResultsTreeHelper.GetImageName(item));
            if (index >= 0)
                g.DrawImage(Images.ImageList.Images[index], bounds);
        }

        public virtual void PaintItemNameText(Graphics g, Rectangle bounds, IDataTip dataTip, EvaluationResult item, string text)
        {
            TextRenderer.DrawText(g, text, Font, bounds, TextColor, TextFormatFlags.NoPadding);
        }

        public virtual void PaintItemValueText(Graphics g, Rectangle bounds, IDataTip dataTip, EvaluationResult item, string text)
        {
            var color = item is ErrorEvaluationResult ? Color.Red : ValueTextColor;
            TextRenderer.DrawText(g, text, Font, bounds, color, TextFormatFlags.NoPadding);
        }

        public virtual void PaintColumnSeparator(Graphics g, Point start, Point end, IDataTip dataTip)
        {
            using (var pen = new Pen(BorderColor, GetColumnSeparatorWidth()))
                g.DrawLine(pen, start, end);
        }

        /// <summary>
        /// A small triangle in the middle of the button, grey when there is nothing to scroll to.
        /// </summary>
        public virtual void PaintScrollButton(Graphics g, Rectangle bounds, IDataTip dataTip, bool up, bool enabled)
        {
            using (var brush = new SolidBrush(BackColor))
                g.FillRectangle(brush, bounds);
            int w = Math.Min(bounds.Height, DisplayScaling.AutoScale(8));
            int cx = bounds.Left + bounds.Width / 2;
            int top = bounds.Top + (bounds.Height - w / 2) / 2;
            Point[] points = up
                ? new[] { new Point(cx - w / 2, top + w / 2), new Point(cx + w / 2, top + w / 2), new Point(cx, top) }
                : new[] { new Point(cx - w / 2, top), new Point(cx + w / 2, top), new Point(cx, top + w / 2) };
            using (var brush = new SolidBrush(enabled ? TextColor : SystemColors.GrayText))
                g.FillPolygon(brush, points);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Utilities.Dispose(ref font);
                Utilities.Dispose(ref images);
            }
        }
    }
}
