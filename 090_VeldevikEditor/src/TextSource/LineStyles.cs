/*
 * The line styles set on a text: each entry puts one of the editor's EditLineStyles (by its index)
 * on a line, or on a column range of it. A line may carry several; the one with the lowest index
 * paints the line, the gutter shows the image of each. Entries move with the lines when text is
 * inserted or deleted above them and go away with deleted lines.
 * 093 (Veldevik.Editor.Wpf) compiles this file too, with WPF defined: namespace Veldevik.Editor.Wpf.
 * LineStyleItem.Range and GetLineStyle: 028's DebugCodeEdit reads a breakpoint style's range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;

#if WPF
namespace Veldevik.Editor.Wpf
#else
namespace Veldevik.Editor.TextSource
#endif
{
    /// <summary>
    /// One line style set on a line (<see cref="StartColumn"/> -1: the whole line).
    /// </summary>
    public class LineStyleItem
    {
        public int Line { get; set; }

        public int Style { get; set; }

        public int StartColumn { get; set; } = -1;

        public int EndColumn { get; set; } = -1;

        public bool WholeLine => StartColumn < 0;

        /// <summary>The range the style was set on (null: set on a whole line); moves with the lines.</summary>
        public IRange Range { get; set; }
    }

    /// <summary>
    /// The line styles set on a text.
    /// </summary>
    public interface ILineStyles
    {
        int Count { get; }

        /// <summary>Sets <paramref name="style"/> on a whole line.</summary>
        void SetLineStyle(int index, int style);

        /// <summary>Sets <paramref name="style"/> on a whole line over <paramref name="lowerStyle"/> (kept when set; -1 for none).</summary>
        void SetLineStyle(int index, int lowerStyle, int style);

        /// <summary>Sets <paramref name="style"/> on a range of a line over <paramref name="lowerStyle"/> (kept when set; -1 for none).</summary>
        void SetLineStyle(IRange range, int lowerStyle, int style);

        void RemoveLineStyle(int index, int style);

        bool HasLineStyle(int index, int style);

        IList<LineStyleItem> GetLineStyles(int index);

        /// <summary>The entry of <paramref name="style"/> on a line, or null.</summary>
        LineStyleItem GetLineStyle(int index, int style);

        IEnumerable<LineStyleItem> Items { get; }

        void Clear();
    }

    /// <summary>
    /// The line styles set on a text.
    /// </summary>
    public class LineStyles : ILineStyles
    {
        private readonly List<LineStyleItem> items = new List<LineStyleItem>();
        private readonly TextSource owner;

        public LineStyles(TextSource owner)
        {
            this.owner = owner;
        }

        public int Count => items.Count;

        public IEnumerable<LineStyleItem> Items => items;

        public void SetLineStyle(int index, int style)
        {
            SetLineStyle(index, -1, style);
        }

        public void SetLineStyle(int index, int lowerStyle, int style)
        {
            Set(new LineStyleItem { Line = index, Style = style });
        }

        public void SetLineStyle(IRange range, int lowerStyle, int style)
        {
            if (range == null)
                return;
            var item = new LineStyleItem { Line = range.StartPoint.Y, Style = style, Range = new Veldevik.Common.Range(range.StartPoint, range.EndPoint) };
            if (range.StartPoint.Y == range.EndPoint.Y && range.EndPoint.X > range.StartPoint.X)
            {
                item.StartColumn = Math.Max(0, range.StartPoint.X);
                item.EndColumn = range.EndPoint.X;
            }

            Set(item);
        }

        public void RemoveLineStyle(int index, int style)
        {
            if (items.RemoveAll(x => x.Line == index && x.Style == style) > 0)
                owner?.RaiseLineStylesChanged(index);
        }

        public bool HasLineStyle(int index, int style)
        {
            return items.Any(x => x.Line == index && x.Style == style);
        }

        public LineStyleItem GetLineStyle(int index, int style)
        {
            return items.FirstOrDefault(x => x.Line == index && x.Style == style);
        }

        public IList<LineStyleItem> GetLineStyles(int index)
        {
            return items.Where(x => x.Line == index).OrderBy(x => x.Style).ToList();
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Moves the entries after an edit that replaced the text from <paramref name="start"/> to
        /// <paramref name="end"/> and changed the line count by <paramref name="deltaY"/>.
        /// </summary>
        internal void Shift(Point start, Point end, int deltaY)
        {
            if (deltaY == 0)
                return;
            // Lines wholly inside a deleted block lose their styles; a style on the first line
            // stays when the edit starts after its first column.
            int firstGone = start.X == 0 ? start.Y : start.Y + 1;
            if (deltaY < 0)
                items.RemoveAll(x => x.Line >= firstGone && x.Line < firstGone - deltaY);
            int from = deltaY > 0 && start.X == 0 ? start.Y : start.Y + 1;
            foreach (var item in items)
            {
                if (item.Line < from)
                    continue;
                item.Line += deltaY;
                if (item.Range != null)
                    item.Range = new Veldevik.Common.Range(new Point(item.Range.StartPoint.X, item.Range.StartPoint.Y + deltaY),
                        new Point(item.Range.EndPoint.X, item.Range.EndPoint.Y + deltaY));
            }
        }

        private void Set(LineStyleItem item)
        {
            if (item.Line < 0)
                return;
            items.RemoveAll(x => x.Line == item.Line && x.Style == item.Style);
            items.Add(item);
            owner?.RaiseLineStylesChanged(item.Line);
        }
    }
}
