/*
 * Draws an editor's lines: each character in the colour and font style of its lexer style, with
 * the line styles, the selection and tabs expanded to the tab size. Columns are those of a fixed
 * pitch font (FontWidth x FontHeight a character).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Editor
{
    /// <summary>
    /// Draws an editor's lines.
    /// </summary>
    public class Painter
    {
        private readonly SyntaxEdit owner;
        private readonly Dictionary<FontStyle, Font> fonts = new Dictionary<FontStyle, Font>();
        private Font font;
        private int fontWidth = 8;
        private int fontHeight = 16;

        public Painter(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        /// <summary>Width of a character.</summary>
        public int FontWidth => fontWidth;

        /// <summary>Height of a line.</summary>
        public int FontHeight => fontHeight;

        internal void SetFont(Font value)
        {
            foreach (var f in fonts.Values)
            {
                if (f != font)
                    f.Dispose();
            }

            fonts.Clear();
            font = value;
            fonts[value.Style] = value;
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
            {
                var size = g.MeasureString(new string('W', 20), value, PointF.Empty, StringFormat.GenericTypographic);
                fontWidth = Math.Max(1, (int)Math.Round(size.Width / 20));
                fontHeight = Math.Max(1, (int)Math.Ceiling(value.GetHeight(g)) + 1);
            }
        }

        /// <summary>The display column of text column <paramref name="x"/> (tabs expanded).</summary>
        public int DisplayColumn(string line, int x)
        {
            int tab = Math.Max(1, owner.Lines.TabSize);
            int col = 0;
            for (int i = 0; i < Math.Min(x, line.Length); i++)
                col = line[i] == '\t' ? (col / tab + 1) * tab : col + 1;
            return col + Math.Max(0, x - line.Length);
        }

        /// <summary>The text column shown at display column <paramref name="displayColumn"/>.</summary>
        public int TextColumn(string line, int displayColumn)
        {
            int tab = Math.Max(1, owner.Lines.TabSize);
            int col = 0;
            for (int i = 0; i < line.Length; i++)
            {
                int next = line[i] == '\t' ? (col / tab + 1) * tab : col + 1;
                if (displayColumn < next)
                    return displayColumn - col > (next - col) / 2 ? i + 1 : i;
                col = next;
            }

            return line.Length;
        }

        /// <summary>
        /// The line style painting a line: the whole-line style of lowest index that the editor knows.
        /// </summary>
        internal EditLineStyle GetLineStyle(IList<LineStyleItem> items, out LineStyleItem item)
        {
            item = null;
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

        /// <summary>
        /// Draws line <paramref name="index"/> with its first display column at <paramref name="x"/>.
        /// </summary>
        internal void PaintLine(Graphics g, int index, int x, int y, int width, bool withSelection)
        {
            string line = owner.Lines[index];
            StringItemInfo[] data = owner.Source.GetColorData(index);
            ILexScheme scheme = owner.Lexer?.Scheme;
            var lineStyles = owner.Source.LineStyles.GetLineStyles(index);
            EditLineStyle lineStyle = GetLineStyle(lineStyles, out LineStyleItem styleItem);
            bool wholeLine = styleItem != null && styleItem.WholeLine;
            var rowRect = new Rectangle(x, y, Math.Max(width, 0) + Math.Abs(x) + 4096, fontHeight);
            if (lineStyle != null && wholeLine && !lineStyle.ForeColor.IsEmpty)
            {
                using (var brush = new SolidBrush(lineStyle.ForeColor))
                    g.FillRectangle(brush, rowRect);
            }

            int col = 0;
            int i = 0;
            while (i < line.Length)
            {
                int start = i;
                GetCharColors(line, data, scheme, lineStyle, styleItem, withSelection, index, i, out Color fore, out Color back, out FontStyle style);
                i++;
                while (i < line.Length && line[i] != '\t' && line[start] != '\t')
                {
                    GetCharColors(line, data, scheme, lineStyle, styleItem, withSelection, index, i, out Color nextFore, out Color nextBack, out FontStyle nextStyle);
                    if (nextFore != fore || nextBack != back || nextStyle != style)
                        break;
                    i++;
                }

                int startCol = col;
                col = DisplayColumn(line, i);
                int px = x + startCol * fontWidth;
                int pw = (col - startCol) * fontWidth;
                if (!back.IsEmpty)
                {
                    using (var brush = new SolidBrush(back))
                        g.FillRectangle(brush, px, y, pw, fontHeight);
                }

                if (line[start] != '\t')
                {
                    using (var brush = new SolidBrush(fore))
                    {
                        var f = GetFont(style);
                        // Each character at its own column keeps the fixed pitch whatever the font measures.
                        for (int k = start; k < i; k++)
                            g.DrawString(line[k].ToString(), f, brush, x + (startCol + k - start) * fontWidth, y, StringFormat.GenericTypographic);
                    }
                }
            }

            if (withSelection && owner.Selection.IsSelected(index, line.Length) && index < owner.Selection.End.Y)
            {
                using (var brush = new SolidBrush(SystemColors.Highlight))
                    g.FillRectangle(brush, x + col * fontWidth, y, fontWidth, fontHeight);
            }

            if (lineStyle != null && wholeLine && !lineStyle.PenColor.IsEmpty)
            {
                using (var pen = new Pen(lineStyle.PenColor))
                    g.DrawRectangle(pen, x, y, Math.Max(col, 1) * fontWidth + 2, fontHeight - 1);
            }

            if (owner.Outlining.AllowOutlining && owner.Outlining.IsCollapsed(index))
            {
                string text = (owner.Outlining.GetRangeAt(index) as IOutlineRange)?.Text ?? SyntaxConsts.OutlineText;
                int px = x + (col + 1) * fontWidth;
                using (var pen = new Pen(Color.Gray))
                using (var brush = new SolidBrush(Color.Gray))
                {
                    g.DrawRectangle(pen, px, y, text.Length * fontWidth + 2, fontHeight - 1);
                    g.DrawString(text, font, brush, px + 1, y, StringFormat.GenericTypographic);
                }
            }
        }

        private void GetCharColors(string line, StringItemInfo[] data, ILexScheme scheme, EditLineStyle lineStyle, LineStyleItem styleItem, bool withSelection, int index, int i, out Color fore, out Color back, out FontStyle style)
        {
            fore = owner.ForeColor;
            back = Color.Empty;
            style = FontStyle.Regular;
            if (data != null && i < data.Length && data[i].Data > 0 && scheme != null && data[i].Data - 1 < scheme.Styles.Count)
            {
                var lex = scheme.Styles[data[i].Data - 1];
                if (!lex.ForeColor.IsEmpty)
                    fore = lex.ForeColor;
                if (!lex.BackColor.IsEmpty)
                    back = lex.BackColor;
                style = (FontStyle)lex.FontStyle;
            }

            if (data != null && i < data.Length && (data[i].TextStyle & TextStyle.SyntaxError) != 0)
                style |= FontStyle.Underline;
            if (lineStyle != null && (styleItem.WholeLine || (i >= styleItem.StartColumn && i < styleItem.EndColumn)))
            {
                if (!styleItem.WholeLine && !lineStyle.ForeColor.IsEmpty)
                    back = lineStyle.ForeColor;
                else if (styleItem.WholeLine)
                    back = Color.Empty;
                if (!lineStyle.BackColor.IsEmpty)
                    fore = lineStyle.BackColor;
            }

            if (withSelection && owner.Selection.IsSelected(index, i))
            {
                fore = SystemColors.HighlightText;
                back = SystemColors.Highlight;
            }
        }

        private Font GetFont(FontStyle style)
        {
            if (!fonts.TryGetValue(style, out var f))
            {
                f = new Font(font, style);
                fonts[style] = f;
            }

            return f;
        }
    }
}
