using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Syntax.Parsers.TypeScript.Helpers
{
    /// <summary>
    /// Resolves position in lines.
    /// </summary>
    public class TextResolver
    {
        /// <summary>
        /// Start and End are absolute character offsets. End is exclusive and includes two
        /// line-ending characters.
        /// </summary>
        private struct LineSpan
        {
            public int Line;
            public int Start;
            public int End;
            public LineSpan(int line, int start, int end)
            {
                Line = line;
                Start = start;
                End = end;
            }
        }
        
        private SortList<LineSpan> lines = new SortList<LineSpan>();
        
        private IComparer<LineSpan> spanComparer = new SpanComparer();
        
        private LineSpan lastSpan;

        /// <summary>
        /// A span comparer.
        /// </summary>
        class SpanComparer : IComparer<LineSpan>
        {
            /// <summary>
            /// Compares two objects and returns a value indicating whether one is
            /// less than, equal to, or greater than the other.
            /// </summary>
            /// <param name="x">The first object to compare.</param>
            /// <param name="y">The second object to compare.</param>
            /// <returns></returns>
            public int Compare(LineSpan x, LineSpan y)
            {
                // Two spans compare equal when y's Start falls in [x.Start, x.End). This lets a
                // lookup key with only Start set find the line that contains that position.
                if (x.Start <= y.Start && x.End > y.Start)
                    return 0;
                return x.Start - y.Start;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextResolver"/> class.
        /// </summary>
        /// <param name="text">Text to process.</param>
        public TextResolver(string text) : this(new StringList() { Text = text } )
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextResolver"/> class.
        /// </summary>
        /// <param name="text">Text to process.</param>
        public TextResolver(IList<string> text)
        {
            int start = 0;
            for (int i = 0; i < text.Count; i++)
            {
                string line = text[i];
                // Every line is assumed to end with two characters, so offsets match text joined
                // with CRLF. For example, lines "ab" and "c" get the spans [0,4) and [4,7).
                int end = start + line.Length + 2; // couple of line ending chars
                this.lines.Add(new LineSpan(i, start, end));
                start = end;
            }
            Strings = text;
        }

        /// <summary>
        /// Gets the list of strings that are used in this instance.
        /// </summary>
        public IList<string> Strings { get; private set; }

        /// <summary>
        /// Converts text position to point.
        /// </summary>
        /// <param name="pos">Text position.</param>
        /// <returns>Point.</returns>
        public Point TextToPoint(int pos)
        {
            // For a position past the last line, X is measured from the start of the last line and
            // may be greater than that line's length.
            LineSpan ls = FindLineSpan(pos);
            return new Point(pos - ls.Start, ls.Line);
        }

        /// <summary>
        /// Gets start line position.
        /// </summary>
        /// <param name="line">Line index.</param>
        /// <returns></returns>
        public int GetLineSpanStart(int line)
        {
            // An index outside the line range returns -1 and does not throw.
            if (line < 0 || line >= lines.Count)
                return -1;
            return this.lines[line].Start;
        }

        /// <summary>
        /// Gets end line position.
        /// </summary>
        /// <param name="line">Line index.</param>
        /// <returns></returns>
        public int GetLineSpanEnd(int line)
        {
            if (line < 0 || line >= lines.Count)
                return -1;
            return this.lines[line].End;
        }

        private LineSpan FindLineSpan(int position)
        {
            var key = new LineSpan(0, position, 0);
            // The last line found is cached, because consecutive lookups usually fall on the same
            // line.
            if (spanComparer.Compare(lastSpan, key) == 0)
                return lastSpan;
            int index;
            if (lines.FindFirst(key, out index, spanComparer))
            {
                lastSpan = lines[index];
                return lastSpan;
            }
            else if (lines.Count > 0)
            {
                // A position not found in any line falls back to the last line.
                lastSpan = lines[lines.Count - 1];
                return lastSpan;
            }
            // With no lines at all, every position maps to line 0 and counts from offset 0.
            return new LineSpan(0, 0, int.MaxValue);
        }
    }
}
