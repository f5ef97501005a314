/*
 * The line styles set on a text: each entry puts one of the editor's EditLineStyles (by its index)
 * on a line, or on a range of it. A line may carry several; the one with the lowest index shows on
 * top. Entries move with the lines when lines are inserted or deleted above them and go away with
 * deleted lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Range = Veldevik.Common.Range;

namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// One line style set on a line.
    /// </summary>
    public class LineStyle
    {
        /// <summary>The line (from 0).</summary>
        public int Line { get; set; }

        /// <summary>Index of the style in the editor's <see cref="SyntaxEdit.LineStyles"/>.</summary>
        public int Index { get; set; }

        /// <summary>The styled range (null: the whole line).</summary>
        public IRange Range { get; set; }
    }

    /// <summary>
    /// The line styles set on a text.
    /// </summary>
    public interface ILineStyles : IEnumerable<LineStyle>
    {
        int Count { get; }

        /// <summary>Sets <paramref name="style"/> on a whole line.</summary>
        void SetLineStyle(int index, int style);

        /// <summary>Sets <paramref name="style"/> on a whole line over <paramref name="lowerStyle"/> (kept when set; -1 for none).</summary>
        void SetLineStyle(int index, int lowerStyle, int style);

        /// <summary>Sets <paramref name="style"/> on a range over <paramref name="lowerStyle"/> (kept when set; -1 for none).</summary>
        void SetLineStyle(IRange range, int lowerStyle, int style);

        void RemoveLineStyle(int index, int style);

        /// <summary>The entry of <paramref name="style"/> on a line, or null.</summary>
        LineStyle GetLineStyle(int index, int style);

        /// <summary>The entries of a line, the one on top first.</summary>
        IList<LineStyle> GetLineStyles(int index);

        void Clear();
    }

    /// <summary>
    /// The line styles set on a text.
    /// </summary>
    public class LineStyles : ILineStyles
    {
        private readonly List<LineStyle> items = new List<LineStyle>();
        private readonly TextSource owner;

        public LineStyles(TextSource owner)
        {
            this.owner = owner;
        }

        public int Count => items.Count;

        public void SetLineStyle(int index, int style)
        {
            SetLineStyle(index, -1, style);
        }

        public void SetLineStyle(int index, int lowerStyle, int style)
        {
            Set(new LineStyle { Line = index, Index = style });
        }

        public void SetLineStyle(IRange range, int lowerStyle, int style)
        {
            if (range == null)
                return;
            Set(new LineStyle { Line = range.StartPoint.Y, Index = style, Range = new Range(range.StartPoint, range.EndPoint) });
        }

        public void RemoveLineStyle(int index, int style)
        {
            if (items.RemoveAll(x => x.Line == index && x.Index == style) > 0)
                owner?.RaiseLineStylesChanged(index);
        }

        public LineStyle GetLineStyle(int index, int style)
        {
            return items.FirstOrDefault(x => x.Line == index && x.Index == style);
        }

        public IList<LineStyle> GetLineStyles(int index)
        {
            return items.Where(x => x.Line == index).OrderBy(x => x.Index).ToList();
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<LineStyle> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Moves the entries after an edit at <paramref name="start"/> that changed the line count by
        /// <paramref name="deltaY"/>.
        /// </summary>
        internal void Shift(Point start, int deltaY)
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
                    item.Range = new Range(new Point(item.Range.StartPoint.X, item.Range.StartPoint.Y + deltaY),
                        new Point(item.Range.EndPoint.X, item.Range.EndPoint.Y + deltaY));
            }
        }

        private void Set(LineStyle item)
        {
            if (item.Line < 0)
                return;
            items.RemoveAll(x => x.Line == item.Line && x.Index == item.Index);
            items.Add(item);
            owner?.RaiseLineStylesChanged(item.Line);
        }
    }
}
