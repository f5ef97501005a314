/*
 * Draws a TextEditor's text: gutter (line numbers, outlining buttons, changed-line bar), each
 * visible line in the lexer's style colours, line styles, selection and caret. It measures to
 * the whole text; TextEditorContentArea scrolls it and only the rows in view are drawn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Common.Wpf;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Point = System.Drawing.Point;

namespace Veldevik.Editor.Wpf
{
    public class TextEditorView : FrameworkElement
    {
        private readonly TextEditor owner;
        private readonly HashSet<int> changedLines = new HashSet<int>();
        private List<int> visibleLines;
        private Typeface typeface;
        private double charWidth;
        private double lineHeight;
        private bool lineModificatorsVisible;
        private bool gutterVisible = true;
        private bool lineNumbersVisible = true;
        private double wideSpaceWidth;
        private SeparatorOptions separatorOptions;

        public TextEditorView(TextEditor owner)
        {
            this.owner = owner;
            Cursor = System.Windows.Input.Cursors.IBeam;
            owner.SourceStateChanged += (s, e) => InvalidateVisual();
        }

        public double LineHeight
        {
            get
            {
                EnsureFont();
                return lineHeight;
            }
        }

        public double CharWidth
        {
            get
            {
                EnsureFont();
                return charWidth;
            }
        }

        public bool LineModificatorsVisible
        {
            get { return lineModificatorsVisible; }
            set { lineModificatorsVisible = value; Refresh(); }
        }

        public double WideSpaceWidth
        {
            get
            {
                EnsureFont();
                return wideSpaceWidth;
            }
        }

        public bool LineNumbersVisible
        {
            get { return lineNumbersVisible; }
            set { lineNumbersVisible = value; Refresh(); }
        }

        public bool GutterVisible
        {
            get { return gutterVisible; }
            set { gutterVisible = value; Refresh(); }
        }

        public SeparatorOptions SeparatorOptions
        {
            get { return separatorOptions; }
            set { separatorOptions = value; InvalidateVisual(); }
        }

        public double FoldingWidth => 12;

        /// <summary>The x where the text starts (after the gutter).</summary>
        public double TextLeft
        {
            get
            {
                if (!gutterVisible)
                    return 4;
                int digits = lineNumbersVisible ? Math.Max(3, owner.Lines.Count.ToString(CultureInfo.InvariantCulture).Length) + 1 : 0;
                return LineHeight + digits * CharWidth + FoldingWidth + (lineModificatorsVisible ? 4 : 0) + 4;
            }
        }

        public int VisibleRows => Math.Max(1, (int)(Viewport.Height / LineHeight));

        internal List<int> VisibleLines => visibleLines ?? (visibleLines = owner.Outlining.GetVisibleLines(owner.Lines.Count));

        private ScrollViewer Scroller => Parent as ScrollViewer ?? VisualParent as ScrollViewer ?? FindScroller();

        private Rect Viewport
        {
            get
            {
                var scroller = Scroller;
                if (scroller == null)
                    return new Rect(0, 0, ActualWidth, ActualHeight);
                return new Rect(scroller.HorizontalOffset, scroller.VerticalOffset, scroller.ViewportWidth, scroller.ViewportHeight);
            }
        }

        /// <summary>Forgets what was measured for the text (after the text or its folding changed).</summary>
        public void Refresh()
        {
            visibleLines = null;
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>Whether a point of the view is on the gutter (which stays at the left while the text scrolls).</summary>
        public bool IsInGutter(System.Windows.Point point) => gutterVisible && point.X - Viewport.Left < TextLeft - 2;

        /// <summary>Whether a point of the view is on the gutter's outlining buttons.</summary>
        public bool IsInFolding(System.Windows.Point point) => IsInGutter(point) && point.X - Viewport.Left >= TextLeft - 2 - FoldingWidth;

        public int PrevVisibleLine(int line)
        {
            int row = VisibleLines.IndexOf(line);
            return row > 0 ? VisibleLines[row - 1] : line;
        }

        public int NextVisibleLine(int line)
        {
            int row = VisibleLines.IndexOf(line);
            return row >= 0 && row + 1 < VisibleLines.Count ? VisibleLines[row + 1] : line;
        }

        /// <summary>The display column of a character index (tabs expanded).</summary>
        public int DisplayColumn(string line, int index)
        {
            int tab = Math.Max(1, owner.Lines.TabSize);
            int col = 0;
            for (int i = 0; i < index && i < line.Length; i++)
                col = line[i] == '\t' ? (col / tab + 1) * tab : col + 1;
            return col + Math.Max(0, index - line.Length);
        }

        /// <summary>The character index at a display column.</summary>
        public int TextColumn(string line, int column)
        {
            int tab = Math.Max(1, owner.Lines.TabSize);
            int col = 0;
            for (int i = 0; i < line.Length; i++)
            {
                int next = line[i] == '\t' ? (col / tab + 1) * tab : col + 1;
                if (column < next)
                    return column - col <= next - column ? i : i + 1;
                col = next;
            }

            return line.Length;
        }

        public Point PointToText(System.Windows.Point point)
        {
            var lines = VisibleLines;
            int row = Math.Max(0, (int)(point.Y / LineHeight));
            int line = lines[Math.Max(0, Math.Min(row, lines.Count - 1))];
            int col = (int)Math.Round((point.X - TextLeft) / CharWidth);
            return new Point(TextColumn(owner.Lines[line], Math.Max(0, col)), line);
        }

        public System.Windows.Point TextToPoint(Point position)
        {
            position = owner.Source.ValidatePosition(position);
            int row = Math.Max(0, VisibleLines.IndexOf(position.Y));
            return new System.Windows.Point(TextLeft + DisplayColumn(owner.Lines[position.Y], position.X) * CharWidth, row * LineHeight);
        }

        public void MakeVisible(Point position, bool centerLine)
        {
            visibleLines = null;
            var scroller = Scroller;
            if (scroller == null)
                return;
            UpdateLayout();
            var p = TextToPoint(position);
            var view = Viewport;
            if (p.Y < view.Top || p.Y + LineHeight > view.Bottom)
                scroller.ScrollToVerticalOffset(centerLine ? p.Y - view.Height / 2 : (p.Y < view.Top ? p.Y : p.Y + LineHeight - view.Height));
            if (p.X < view.Left + TextLeft || p.X + CharWidth > view.Right)
                scroller.ScrollToHorizontalOffset(Math.Max(0, p.X < view.Left + TextLeft ? p.X - TextLeft : p.X + CharWidth - view.Width));
        }

        internal void LineChanged(int first, int last, int deltaY)
        {
            if (deltaY != 0)
            {
                var shifted = changedLines.Select(l => l > last ? l + deltaY : l).Where(l => l >= 0).ToList();
                changedLines.Clear();
                changedLines.UnionWith(shifted);
            }

            for (int i = first; i <= last + Math.Max(0, deltaY); i++)
                changedLines.Add(i);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int longest = 0;
            var lines = owner.Lines;
            foreach (int i in VisibleLines)
                longest = Math.Max(longest, DisplayColumn(lines[i], lines[i].Length));
            return new Size(TextLeft + (longest + 2) * CharWidth, Math.Max(1, VisibleLines.Count) * LineHeight);
        }

        protected override void OnRender(DrawingContext dc)
        {
            EnsureFont();
            var view = Viewport;
            dc.DrawRectangle(owner.Background ?? Brushes.White, null, new Rect(0, 0, Math.Max(ActualWidth, view.Right), Math.Max(ActualHeight, view.Bottom)));
            var lines = VisibleLines;
            var source = owner.Source;
            ILexScheme scheme = owner.Lexer?.Scheme;
            double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            int firstRow = Math.Max(0, (int)(view.Top / lineHeight));
            int lastRow = Math.Min(lines.Count - 1, (int)(view.Bottom / lineHeight) + 1);
            double textLeft = TextLeft;
            var selection = owner.Selection;
            var theme = owner.VisualTheme;
            var selectionBrush = theme != null ? new SolidColorBrush(theme.SelectionBackground) : SystemColors.HighlightBrush.Clone();
            selectionBrush.Opacity = owner.IsKeyboardFocusWithin ? 0.4 : 0.2;
            for (int row = firstRow; row <= lastRow; row++)
            {
                int index = lines[row];
                string line = owner.Lines[index];
                double y = row * lineHeight;
                var styleItems = source.LineStyles.GetLineStyles(index);
                var lineStyle = GetLineStyle(styleItems, out LineStyleItem styleItem);
                if (lineStyle != null && !lineStyle.ForeColor.IsEmpty)
                {
                    double x0 = styleItem.WholeLine ? textLeft : textLeft + DisplayColumn(line, styleItem.StartColumn) * charWidth;
                    double x1 = styleItem.WholeLine ? Math.Max(ActualWidth, view.Right) : textLeft + DisplayColumn(line, styleItem.EndColumn) * charWidth;
                    dc.DrawRectangle(new SolidColorBrush(lineStyle.ForeColor.ToWpfColor()), null, new Rect(x0, y, Math.Max(0, x1 - x0), lineHeight));
                }

                if (!selection.IsEmpty && index >= selection.Start.Y && index <= selection.End.Y)
                {
                    int s = index == selection.Start.Y ? selection.Start.X : 0;
                    int e = index == selection.End.Y ? selection.End.X : line.Length + 1;
                    double x0 = textLeft + DisplayColumn(line, s) * charWidth;
                    double x1 = textLeft + DisplayColumn(line, e) * charWidth;
                    dc.DrawRectangle(selectionBrush, null, new Rect(x0, y, Math.Max(0, x1 - x0), lineHeight));
                }

                DrawLine(dc, line, source.GetColorData(index), scheme, lineStyle, styleItem, textLeft, y, dpi);
                if (owner.Outlining.IsCollapsed(index))
                {
                    string text = (owner.Outlining.GetRangeAt(index) as IOutlineRange)?.Text ?? SyntaxConsts.OutlineText;
                    double x = textLeft + (DisplayColumn(line, line.Length) + 1) * charWidth;
                    var ft = Format(text, Brushes.Gray, dpi);
                    dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), new Rect(x, y, ft.Width + 2, lineHeight - 1));
                    dc.DrawText(ft, new System.Windows.Point(x + 1, y));
                }

                if ((separatorOptions & SeparatorOptions.SeparateLines) != 0 || ((separatorOptions & SeparatorOptions.SeparateContent) != 0 && owner.Outlining.GetRangeAt(index) != null))
                {
                    double sy = (separatorOptions & SeparatorOptions.SeparateLines) != 0 ? y + lineHeight - 0.5 : y + 0.5;
                    dc.DrawLine(new Pen(Brushes.LightGray, 1), new System.Windows.Point(textLeft, sy), new System.Windows.Point(Math.Max(ActualWidth, view.Right), sy));
                }
            }

            if (gutterVisible)
                DrawGutter(dc, lines, firstRow, lastRow, view, dpi);
            DrawAnnotations(dc, view);
            if (owner.IsKeyboardFocusWithin)
            {
                Point caret = owner.Position;
                int caretRow = lines.IndexOf(caret.Y);
                if (caretRow >= 0)
                {
                    var p = TextToPoint(caret);
                    double width = owner.Overwrite ? charWidth : 1.5;
                    dc.DrawRectangle(owner.Foreground ?? Brushes.Black, null, new Rect(p.X, p.Y, width, lineHeight));
                }
            }
        }

        private void DrawGutter(DrawingContext dc, List<int> lines, int firstRow, int lastRow, Rect view, double dpi)
        {
            double width = TextLeft - 2;
            var theme = owner.EffectiveVisualTheme;
            dc.DrawRectangle(new SolidColorBrush(theme.GutterBackground), null, new Rect(view.Left, view.Top, width, view.Height));
            var numberBrush = new SolidColorBrush(theme.LineNumbersForeground);
            for (int row = firstRow; row <= lastRow; row++)
            {
                int index = lines[row];
                double y = row * lineHeight;
                if (lineNumbersVisible)
                {
                    var number = Format((index + 1).ToString(CultureInfo.InvariantCulture), numberBrush, dpi);
                    double numberRight = view.Left + width - FoldingWidth - (lineModificatorsVisible ? 4 : 0) - 2;
                    dc.DrawText(number, new System.Windows.Point(numberRight - number.Width, y));
                }

                var range = owner.Outlining.GetRangeAt(index);
                if (range != null)
                {
                    double bx = view.Left + width - FoldingWidth + 1, by = y + (lineHeight - 9) / 2;
                    var pen = new Pen(Brushes.Gray, 1);
                    dc.DrawRectangle(Brushes.White, pen, new Rect(bx, by, 9, 9));
                    dc.DrawLine(pen, new System.Windows.Point(bx + 2, by + 4.5), new System.Windows.Point(bx + 7, by + 4.5));
                    if (owner.Outlining.IsCollapsed(index))
                        dc.DrawLine(pen, new System.Windows.Point(bx + 4.5, by + 2), new System.Windows.Point(bx + 4.5, by + 7));
                }

                if (lineModificatorsVisible && changedLines.Contains(index))
                    dc.DrawRectangle(Brushes.Gold, null, new Rect(view.Left + width - 4, y, 3, lineHeight));
                var styleItems = owner.Source.LineStyles.GetLineStyles(index);
                var lineStyle = GetLineStyle(styleItems, out _);
                if (lineStyle != null && !lineStyle.PenColor.IsEmpty)
                    dc.DrawEllipse(new SolidColorBrush(lineStyle.PenColor.ToWpfColor()), null, new System.Windows.Point(view.Left + lineHeight / 2, y + lineHeight / 2), lineHeight / 3, lineHeight / 3);
            }
        }

        /// <summary>Marks the lines of annotated line styles at the right edge, at the height of their place in the text.</summary>
        private void DrawAnnotations(DrawingContext dc, Rect view)
        {
            var appearances = owner.Scrolling.Annotations.LineStyleAppearances;
            int count = Math.Max(1, owner.Lines.Count);
            if (appearances.Count == 0)
                return;
            foreach (var item in owner.Source.LineStyles.Items)
            {
                if (!appearances.TryGetValue(item.Style, out var appearance))
                    continue;
                double y = view.Top + view.Height * item.Line / count;
                if (appearance.VerticalAlignment == ScrollBarAnnotationVerticalAlignment.Center)
                    y -= 1.5;
                double w = appearance.HorizontalAlignment == ScrollBarAnnotationHorizontalAlignment.Stretch ? 8 : appearance.Width;
                double x = appearance.HorizontalAlignment == ScrollBarAnnotationHorizontalAlignment.Left ? view.Right - 8
                    : appearance.HorizontalAlignment == ScrollBarAnnotationHorizontalAlignment.Center ? view.Right - 4 - w / 2 : view.Right - w;
                dc.DrawRectangle(new SolidColorBrush(appearance.Color), null, new Rect(x, y, w, 3));
            }
        }

        private void DrawLine(DrawingContext dc, string line, StringItemInfo[] data, ILexScheme scheme, EditLineStyle lineStyle, LineStyleItem styleItem, double left, double y, double dpi)
        {
            int i = 0;
            var defaultBrush = owner.Foreground ?? Brushes.Black;
            while (i < line.Length)
            {
                int start = i;
                int style = StyleAt(data, i);
                bool error = IsError(data, i);
                while (i < line.Length && StyleAt(data, i) == style && IsError(data, i) == error && line[i] != '\t')
                    i++;
                if (i == start)
                {
                    i++;
                    continue;
                }

                Brush brush = defaultBrush;
                FontWeight weight = FontWeights.Normal;
                FontStyle fontStyle = FontStyles.Normal;
                if (style > 0 && scheme != null && style - 1 < scheme.Styles.Count)
                {
                    var lex = scheme.Styles[style - 1];
                    if (!lex.ForeColor.IsEmpty)
                        brush = new SolidColorBrush(lex.ForeColor.ToWpfColor());
                    if ((lex.FontStyle & LexFontStyle.Bold) != 0)
                        weight = FontWeights.Bold;
                    if ((lex.FontStyle & LexFontStyle.Italic) != 0)
                        fontStyle = FontStyles.Italic;
                }

                if (lineStyle != null && !lineStyle.BackColor.IsEmpty && (styleItem.WholeLine || (start >= styleItem.StartColumn && start < styleItem.EndColumn)))
                    brush = new SolidColorBrush(lineStyle.BackColor.ToWpfColor());
                var ft = Format(line.Substring(start, i - start), brush, dpi);
                ft.SetFontWeight(weight);
                ft.SetFontStyle(fontStyle);
                if (error)
                    ft.SetTextDecorations(TextDecorations.Underline);
                dc.DrawText(ft, new System.Windows.Point(left + DisplayColumn(line, start) * charWidth, y));
            }
        }

        private static int StyleAt(StringItemInfo[] data, int i) => data != null && i < data.Length ? data[i].Data : 0;

        private static bool IsError(StringItemInfo[] data, int i) => data != null && i < data.Length && (data[i].TextStyle & TextStyle.SyntaxError) != 0;

        private EditLineStyle GetLineStyle(IList<LineStyleItem> items, out LineStyleItem item)
        {
            item = null;
            if (items == null)
                return null;
            foreach (var i in items)
            {
                if (i.Style >= 0 && i.Style < owner.LineStyles.Count)
                {
                    item = i;
                    return owner.LineStyles[i.Style];
                }
            }

            return null;
        }

        private FormattedText Format(string text, Brush brush, double dpi)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, owner.FontSize, brush, dpi);
        }

        private void EnsureFont()
        {
            var family = owner.FontFamily ?? new FontFamily("Consolas");
            if (typeface != null && typeface.FontFamily == family && lineHeight > 0)
                return;
            typeface = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var ft = new FormattedText("X", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, owner.FontSize, Brushes.Black, 1.0);
            charWidth = Math.Max(1, ft.WidthIncludingTrailingWhitespace);
            wideSpaceWidth = Math.Max(1, new FormattedText("W", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, owner.FontSize, Brushes.Black, 1.0).WidthIncludingTrailingWhitespace);
            lineHeight = Math.Max(1, Math.Ceiling(ft.Height));
        }

        private ScrollViewer FindScroller()
        {
            DependencyObject p = this;
            while ((p = VisualTreeHelper.GetParent(p)) != null)
            {
                if (p is ScrollViewer scroller)
                    return scroller;
            }

            return null;
        }
    }

    /// <summary>
    /// The scrolling area of a <see cref="TextEditor"/>'s template that holds its view; scrolling redraws the rows in view.
    /// </summary>
    public class TextEditorContentArea : ScrollViewer
    {
        public TextEditorContentArea()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Focusable = false;
            ScrollChanged += (s, e) => (Content as UIElement)?.InvalidateVisual();
        }
    }
}
