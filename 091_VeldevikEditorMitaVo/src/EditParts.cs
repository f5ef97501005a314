/*
 * The parts of the MitaVo SyntaxEdit that callers set up: the line styles it knows, the gutter
 * (line numbers, clickable markers), scrolling and outlining options, the selection, and the
 * visual theme. Nothing here draws: each part keeps its state for the control.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing;
using Veldevik.Editor.TextSource;
using Color = Veldevik.Drawing.Color;

namespace Veldevik.Editor
{
    /// <summary>
    /// How a line carrying the style is shown.
    /// </summary>
    public class EditLineStyle
    {
        public EditLineStyle()
        {
        }

        public EditLineStyle(SyntaxEdit owner)
        {
            Owner = owner;
        }

        public SyntaxEdit Owner { get; }

        public string Name { get; set; } = string.Empty;

        /// <summary>Colour the line (or the styled range) is filled with.</summary>
        public Color ForeColor { get; set; }

        /// <summary>Colour of the text on the styled line.</summary>
        public Color BackColor { get; set; }

        /// <summary>Colour of a frame around the line.</summary>
        public Color PenColor { get; set; }

        /// <summary>Image shown in the gutter (-1: none).</summary>
        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>
    /// The line styles an editor knows; a text's line styles name them by index.
    /// </summary>
    public class EditLineStyles : Collection<EditLineStyle>, IEditLineStyles
    {
    }

    [Flags]
    public enum GutterOptions
    {
        None = 0,
        /// <summary>Line numbers are shown.</summary>
        Lines = 1,
        /// <summary>A click on the gutter's marker area raises <see cref="Gutter.Click"/>.</summary>
        ClickableMarker = 2,
    }

    /// <summary>
    /// The margin left of the text: line-style images and line numbers.
    /// </summary>
    public class Gutter : IGutter
    {
        private readonly SyntaxEdit owner;

        public Gutter(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        /// <summary>Raised when the marker area is clicked (the caret is on the clicked line by then).</summary>
        public event EventHandler Click;

        public GutterOptions Options { get; set; } = GutterOptions.Lines;

        /// <summary>Width of the marker area, in pixels.</summary>
        public int Width { get; set; } = 20;

        /// <summary>Width of the line numbers, in pixels (none unless <see cref="GutterOptions.Lines"/> is set).</summary>
        public int LineNumbersWidth => (Options & GutterOptions.Lines) != 0
            ? (Math.Max(owner.Lines.Count, 1).ToString().Length + 1) * SyntaxEdit.CharWidth : 0;

        public int TotalWidth => Visible ? Width + LineNumbersWidth : 0;

        public bool Visible { get; set; } = true;

        public Color BrushColor { get; set; }

        public Color PenColor { get; set; }

        public Color UserMarginBackColor { get; set; }

        public Color UserMarginForeColor { get; set; }

        internal void OnClick(EventArgs e)
        {
            Click?.Invoke(owner, e);
        }
    }

    [Flags]
    public enum ScrollingOptions
    {
        None = 0,
        /// <summary>Scrolling stops when the last line reaches the bottom, not when it reaches the top.</summary>
        PixelBasedScrollLimit = 1,
        /// <summary>Scroll bars are hidden while not scrolling.</summary>
        AutoHideScrollbars = 2,
    }

    /// <summary>
    /// Scrolling of the text: the first line shown.
    /// </summary>
    public class Scrolling : IScrolling
    {
        private readonly SyntaxEdit owner;
        private int topLine;

        public Scrolling(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        public ScrollingOptions Options { get; set; }

        /// <summary>The first line shown.</summary>
        public int TopLine
        {
            get
            {
                return topLine;
            }

            set
            {
                int last = owner.Lines.Count - 1;
                if ((Options & ScrollingOptions.PixelBasedScrollLimit) != 0)
                    last = owner.Lines.Count - owner.VisibleRows;
                value = Math.Max(0, Math.Min(value, last));
                if (topLine == value)
                    return;
                topLine = value;
                owner.OnVerticalScroll(EventArgs.Empty);
            }
        }

        /// <summary>The first column shown.</summary>
        public int LeftPos { get; set; }

        /// <summary>Scrolls the text sideways: to the first or last column, by one or a page, or to <paramref name="position"/>.</summary>
        public void DoHorizontalScroll(MitaVo.ScrollEventType type, int position)
        {
            int page = Math.Max(1, (int)(owner.Width / SyntaxEdit.CharWidth));
            int left = type switch
            {
                MitaVo.ScrollEventType.First => 0,
                MitaVo.ScrollEventType.SmallDecrement => LeftPos - 1,
                MitaVo.ScrollEventType.SmallIncrement => LeftPos + 1,
                MitaVo.ScrollEventType.LargeDecrement => LeftPos - page,
                MitaVo.ScrollEventType.LargeIncrement => LeftPos + page,
                MitaVo.ScrollEventType.Last => owner.Lines.Count > 0 ? owner.Lines.Max(l => l.Length) : 0,
                _ => position,
            };
            left = Math.Max(0, left);
            if (left == LeftPos)
                return;
            LeftPos = left;
            owner.OnHorizontalScroll(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Outlining (folding) of the text's blocks.
    /// </summary>
    public class Outlining : IOutlining
    {
        public bool AllowOutlining { get; set; }
    }

    /// <summary>
    /// The selected text: from the anchor to the caret.
    /// </summary>
    public class Selection : ISelection
    {
        private readonly SyntaxEdit owner;
        private Point anchor;

        public Selection(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        public event EventHandler SelectionChanged;

        public SelectionOptions Options { get; set; }

        public SelectionState SelectionState { get; set; }

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        public Color InActiveBackColor { get; set; }

        public Color InActiveForeColor { get; set; }

        /// <summary>Where the selection starts (the anchor); it ends at the caret.</summary>
        public Point Anchor => anchor;

        public Point SelectionStart => Less(anchor, owner.Position) ? anchor : owner.Position;

        public Point SelectionEnd => Less(anchor, owner.Position) ? owner.Position : anchor;

        public bool IsEmpty => anchor == owner.Position;

        public string SelectedText => owner.Source.GetText(SelectionStart, SelectionEnd);

        /// <summary>Characters selected (line breaks count as one); setting it selects from the start on.</summary>
        public int SelectionLength
        {
            get
            {
                if (IsEmpty)
                    return 0;
                var s = owner.Source.GetText(SelectionStart, SelectionEnd);
                return s.Replace("\r\n", "\n").Length;
            }

            set
            {
                var start = SelectionStart;
                var end = start;
                var lines = owner.Lines;
                int left = Math.Max(0, value);
                while (left > 0 && end.Y < lines.Count)
                {
                    int rest = lines[end.Y].Length - end.X;
                    if (left <= rest)
                    {
                        end.X += left;
                        left = 0;
                    }
                    else if (end.Y + 1 < lines.Count)
                    {
                        left -= rest + 1;
                        end = new Point(0, end.Y + 1);
                    }
                    else
                    {
                        end.X = lines[end.Y].Length;
                        left = 0;
                    }
                }

                Select(start, end);
            }
        }

        public void Select(Point start, Point end)
        {
            owner.MoveCaret(end);
            anchor = owner.Source.ValidatePosition(start);
            OnSelectionChanged();
        }

        /// <summary>Selects the caret's line, line break included.</summary>
        public void SelectLine()
        {
            int y = owner.Position.Y;
            if (y + 1 < owner.Lines.Count)
                Select(new Point(0, y), new Point(0, y + 1));
            else
                Select(new Point(0, y), new Point(owner.Lines.Count > 0 ? owner.Lines[y].Length : 0, y));
        }

        /// <summary>Selects the word at the caret (letters, digits and '_').</summary>
        public void SelectWord()
        {
            var p = owner.Position;
            if (p.Y >= owner.Lines.Count)
                return;
            string line = owner.Lines[p.Y];
            int start = Math.Min(p.X, line.Length);
            int end = start;
            while (start > 0 && IsWordChar(line[start - 1]))
                start--;
            while (end < line.Length && IsWordChar(line[end]))
                end++;
            Select(new Point(start, p.Y), new Point(end, p.Y));
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        public void SelectAll()
        {
            int last = Math.Max(0, owner.Lines.Count - 1);
            Select(Point.Empty, new Point(owner.Lines.Count > 0 ? owner.Lines[last].Length : 0, last));
        }

        /// <summary>Leaves no selection (the anchor goes to the caret).</summary>
        public void Clear()
        {
            if (IsEmpty)
                return;
            anchor = owner.Position;
            OnSelectionChanged();
        }

        /// <summary>Replaces the selection (or inserts at the caret) with <paramref name="text"/>.</summary>
        public void InsertText(string text)
        {
            owner.ReplaceText(SelectionStart, SelectionEnd, text, UpdateReason.Insert);
        }

        internal void Extend(bool extend)
        {
            if (!extend)
                anchor = owner.Position;
            OnSelectionChanged();
        }

        internal void Follow()
        {
            anchor = owner.Position;
        }

        private void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(owner, EventArgs.Empty);
        }

        private static bool Less(Point a, Point b) => a.Y < b.Y || (a.Y == b.Y && a.X < b.X);
    }

    /// <summary>
    /// The look the editor takes its colours from.
    /// </summary>
    public enum VisualThemeType
    {
        System,
        Light,
        Dark,
        Xamarin,
        Standard,
    }

    /// <summary>
    /// Colours an editor takes (see <see cref="SyntaxEdit.ApplyTheme"/>).
    /// </summary>
    public interface IVisualTheme
    {
        Color ForeColor { get; }

        Color BackColor { get; }
    }
}
