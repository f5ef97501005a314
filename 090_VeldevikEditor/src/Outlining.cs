/*
 * Folding of the text: the ranges the parser outlines, of which each may be collapsed to its
 * first line. Lines inside a collapsed range are not shown.
 * 093 (Veldevik.Editor.Wpf) compiles this file too, with WPF defined: namespace Veldevik.Editor.Wpf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;
#if WPF
using SyntaxEdit = Veldevik.Editor.Wpf.TextEditor;
#endif

#if WPF
namespace Veldevik.Editor.Wpf
#else
namespace Veldevik.Editor
#endif
{
    /// <summary>
    /// Folding of an editor's text.
    /// </summary>
    public class Outlining
    {
        private readonly SyntaxEdit owner;
        private readonly List<IRange> ranges = new List<IRange>();
        private readonly HashSet<int> collapsed = new HashSet<int>();
        private bool allowOutlining;

        public Outlining(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        public bool AllowOutlining
        {
            get
            {
                return allowOutlining;
            }

            set
            {
                if (allowOutlining == value)
                    return;
                allowOutlining = value;
                if (value)
                    owner.UpdateOutlining();
                else
                    UnOutline();
                owner.OutliningChanged();
            }
        }

        /// <summary>The outlined ranges (several lines each).</summary>
        public IList<IRange> Ranges => ranges;

        /// <summary>Sets the outlined ranges; collapsed ranges that start on the same line stay collapsed.</summary>
        public void SetRanges(IEnumerable<IRange> value)
        {
            ranges.Clear();
            ranges.AddRange(value.Where(r => r.EndPoint.Y > r.StartPoint.Y).OrderBy(r => r.StartPoint.Y));
            collapsed.RemoveWhere(line => !ranges.Any(r => r.StartPoint.Y == line));
            owner.OutliningChanged();
        }

        public void UnOutline()
        {
            ranges.Clear();
            collapsed.Clear();
        }

        public IRange GetRangeAt(int line)
        {
            return ranges.FirstOrDefault(r => r.StartPoint.Y == line);
        }

        public bool IsCollapsed(int line) => collapsed.Contains(line);

        public void Collapse(int line)
        {
            if (GetRangeAt(line) != null && collapsed.Add(line))
                owner.OutliningChanged();
        }

        public void Expand(int line)
        {
            if (collapsed.Remove(line))
                owner.OutliningChanged();
        }

        public void Toggle(int line)
        {
            if (IsCollapsed(line))
                Expand(line);
            else
                Collapse(line);
        }

        /// <summary>Whether a line is hidden in a collapsed range.</summary>
        public bool IsHidden(int line)
        {
            foreach (var r in ranges)
            {
                if (collapsed.Contains(r.StartPoint.Y) && line > r.StartPoint.Y && line <= r.EndPoint.Y)
                    return true;
            }

            return false;
        }

        /// <summary>The lines shown, in order.</summary>
        internal List<int> GetVisibleLines(int count)
        {
            var result = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                if (collapsed.Count == 0 || !IsHidden(i))
                    result.Add(i);
            }

            return result;
        }
    }
}
