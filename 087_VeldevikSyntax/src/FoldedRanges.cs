using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// An outlining region: its nesting level and the text shown when it is collapsed.
    /// </summary>
    public interface IOutlineRange : IRange
    {
        int Level { get; set; }

        string Text { get; set; }
    }

    /// <summary>
    /// An outlining region.
    /// </summary>
    public class OutlineRange : Veldevik.Common.Range, IOutlineRange
    {
        public OutlineRange()
        {
        }

        public OutlineRange(Point startPoint, Point endPoint, int level, string text = SyntaxConsts.OutlineText)
            : base(startPoint, endPoint)
        {
            Level = level;
            Text = text;
        }

        public int Level { get; set; }

        /// <summary>
        /// Text shown in place of the collapsed region.
        /// </summary>
        public string Text { get; set; } = SyntaxConsts.OutlineText;
    }

    /// <summary>
    /// A foldable region found by the parser; its level is 1 for an outermost region.
    /// </summary>
    public class FoldedRange : OutlineRange
    {
        public FoldedRange()
        {
        }

        public FoldedRange(Point startPoint, Point endPoint, int level)
            : base(startPoint, endPoint, level)
        {
        }
    }

    /// <summary>
    /// The foldable regions of a text. Changes between <see cref="BeginUpdate"/> and
    /// <see cref="EndUpdate"/> raise one <see cref="Changed"/> event.
    /// </summary>
    public class FoldedRanges : List<IRange>, IRangeList
    {
        private int updateCount;
        private bool changed;

        public event System.EventHandler Changed;

        public int UpdateCount => updateCount;

        public void BeginUpdate()
        {
            updateCount++;
        }

        public void EndUpdate()
        {
            if (updateCount > 0)
                updateCount--;
            if (updateCount == 0 && changed)
            {
                changed = false;
                Changed?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public new void Add(IRange range)
        {
            base.Add(range);
            OnChanged();
        }

        public new void Clear()
        {
            base.Clear();
            OnChanged();
        }

        /// <summary>
        /// Finds the innermost region the line lies in below its first line (the line a region
        /// starts on belongs to the enclosing region).
        /// </summary>
        public IRange FindRange(int line)
        {
            IRange result = null;
            foreach (IRange range in this)
            {
                if (range.StartPoint.Y < line && line <= range.EndPoint.Y)
                {
                    if (result == null || Inner(range, result))
                        result = range;
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the region that starts on the line.
        /// </summary>
        public IRange FindRangeStartingAt(int line)
        {
            IRange result = null;
            foreach (IRange range in this)
            {
                if (range.StartPoint.Y == line && range.EndPoint.Y > line && (result == null || Inner(result, range)))
                    result = range;
            }

            return result;
        }

        private static bool Inner(IRange a, IRange b)
        {
            if (a is IOutlineRange fa && b is IOutlineRange fb && fa.Level != fb.Level)
                return fa.Level > fb.Level;
            return a.StartPoint.Y > b.StartPoint.Y || (a.StartPoint.Y == b.StartPoint.Y && a.StartPoint.X > b.StartPoint.X);
        }

        private void OnChanged()
        {
            if (updateCount > 0)
                changed = true;
            else
                Changed?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
