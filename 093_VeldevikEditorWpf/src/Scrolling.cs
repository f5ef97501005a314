/*
 * Scroll bar annotations: lines carrying a line style with an appearance set here are marked
 * beside the vertical scroll bar, at the height of their place in the text.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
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

    public class ScrollBarAnnotationTypeAppearance
    {
        public ScrollBarAnnotationTypeAppearance(ScrollBarAnnotationHorizontalAlignment horizontalAlignment, ScrollBarAnnotationVerticalAlignment verticalAlignment, Color color, double width)
        {
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            Color = color;
            Width = width;
        }

        public ScrollBarAnnotationHorizontalAlignment HorizontalAlignment { get; }

        public ScrollBarAnnotationVerticalAlignment VerticalAlignment { get; }

        public Color Color { get; }

        public double Width { get; }
    }

    public class ScrollBarAnnotations
    {
        private readonly TextEditor owner;
        private readonly Dictionary<int, ScrollBarAnnotationTypeAppearance> lineStyleAppearances = new Dictionary<int, ScrollBarAnnotationTypeAppearance>();

        public ScrollBarAnnotations(TextEditor owner)
        {
            this.owner = owner;
        }

        public IReadOnlyDictionary<int, ScrollBarAnnotationTypeAppearance> LineStyleAppearances => lineStyleAppearances;

        /// <summary>Marks the lines of line style <paramref name="lineStyle"/> (an index in TextEditor.LineStyles); null removes the marks.</summary>
        public void SetLineStyleAnnotationAppearance(int lineStyle, ScrollBarAnnotationTypeAppearance appearance)
        {
            if (appearance == null)
                lineStyleAppearances.Remove(lineStyle);
            else
                lineStyleAppearances[lineStyle] = appearance;
            owner.View.InvalidateVisual();
        }
    }

    public class Scrolling
    {
        public Scrolling(TextEditor owner)
        {
            Annotations = new ScrollBarAnnotations(owner);
        }

        public ScrollBarAnnotations Annotations { get; }
    }
}
