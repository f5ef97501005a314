/*
 * Scrolling of an editor and the marks beside its vertical scroll bar: lines carrying a line
 * style that has an annotation appearance are marked in a strip at the scroll bar's height.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Editor
{
    public enum ScrollBarAnnotationHorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch,
    }

    public enum ScrollBarAnnotationVerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>
    /// How the lines of one kind are marked beside the scroll bar.
    /// </summary>
    public class ScrollBarAnnotationTypeAppearance
    {
        public ScrollBarAnnotationTypeAppearance(ScrollBarAnnotationHorizontalAlignment horizontalAlignment, ScrollBarAnnotationVerticalAlignment verticalAlignment, Color color, int size)
        {
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            Color = color;
            Size = size;
        }

        public ScrollBarAnnotationHorizontalAlignment HorizontalAlignment { get; }

        public ScrollBarAnnotationVerticalAlignment VerticalAlignment { get; }

        public Color Color { get; }

        /// <summary>Height of a mark in pixels.</summary>
        public int Size { get; }
    }

    /// <summary>
    /// The marks beside the vertical scroll bar.
    /// </summary>
    public class ScrollBarAnnotations
    {
        private readonly SyntaxEdit owner;
        private readonly Dictionary<int, ScrollBarAnnotationTypeAppearance> lineStyleAppearances = new Dictionary<int, ScrollBarAnnotationTypeAppearance>();

        public ScrollBarAnnotations(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        /// <summary>Width of the strip the marks are drawn in (0 while no appearance is set).</summary>
        public int StripWidth => lineStyleAppearances.Count > 0 ? 8 : 0;

        /// <summary>Marks the lines carrying line style <paramref name="lineStyleIndex"/> (null: no marks).</summary>
        public void SetLineStyleAnnotationAppearance(int lineStyleIndex, ScrollBarAnnotationTypeAppearance appearance)
        {
            if (appearance == null)
                lineStyleAppearances.Remove(lineStyleIndex);
            else
                lineStyleAppearances[lineStyleIndex] = appearance;
            owner.Invalidate();
        }

        public ScrollBarAnnotationTypeAppearance GetLineStyleAnnotationAppearance(int lineStyleIndex)
        {
            lineStyleAppearances.TryGetValue(lineStyleIndex, out var result);
            return result;
        }

        internal void Paint(Graphics g, Rectangle strip)
        {
            if (strip.Width <= 0)
                return;
            using (var back = new SolidBrush(SystemColors.ControlLight))
                g.FillRectangle(back, strip);
            int count = System.Math.Max(1, owner.Lines.Count);
            foreach (var item in owner.Source.LineStyles.Items)
            {
                var a = GetLineStyleAnnotationAppearance(item.Style);
                if (a == null)
                    continue;
                int y = strip.Top + (int)((long)strip.Height * item.Line / count);
                if (a.VerticalAlignment == ScrollBarAnnotationVerticalAlignment.Center)
                    y += strip.Height / count / 2 - a.Size / 2;
                else if (a.VerticalAlignment == ScrollBarAnnotationVerticalAlignment.Bottom)
                    y += strip.Height / count - a.Size;
                int w = a.HorizontalAlignment == ScrollBarAnnotationHorizontalAlignment.Stretch ? strip.Width : strip.Width - 2;
                int x = a.HorizontalAlignment == ScrollBarAnnotationHorizontalAlignment.Left ? strip.Left
                    : a.HorizontalAlignment == ScrollBarAnnotationHorizontalAlignment.Right ? strip.Right - w
                    : strip.Left + (strip.Width - w) / 2;
                using (var brush = new SolidBrush(a.Color))
                    g.FillRectangle(brush, x, y, w, System.Math.Max(1, a.Size));
            }
        }
    }

    /// <summary>
    /// Scrolling of an editor.
    /// </summary>
    public class Scrolling
    {
        public Scrolling(SyntaxEdit owner)
        {
            Annotations = new ScrollBarAnnotations(owner);
        }

        public ScrollBarAnnotations Annotations { get; }
    }
}
