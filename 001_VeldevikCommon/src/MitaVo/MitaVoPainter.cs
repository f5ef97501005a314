/*
 * Implements text and shape painting for a MitaVo control on top of a MitaVo Graphics. Drawing
 * methods use the dc field, so BeginPaint must supply a context before them and EndPaint clears it
 * afterwards. Measuring uses dc when present and otherwise the owner's MeasureCanvas, so widths
 * are available outside painting too. Font, FontStyle and the three colors are shared state read
 * by the drawing calls. Font metrics are computed lazily and cached until SetFontInternal clears
 * them. Text width comes either from a fixed per-character width when UseMonoTextSize holds, or
 * from measuring the text itself.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Veldevik.Common;
using Veldevik.Drawing;
using MitaVo;

namespace Veldevik.Common.MitaVo
{
    /// <summary>
    /// Implements <see cref="IPainter"/> interface for MitaVo.
    /// </summary>
    public class MitaVoPainter : DisposableObject, IPainter
    {
        /// <summary>
        /// Drawing methods check this first and return without drawing when it is true.
        /// </summary>
        private readonly bool skipDrawing;

        private readonly Control owner;

        /// <summary>
        /// Context of the current paint pass: set by BeginPaint, cleared by EndPaint, and null
        /// between passes.
        /// </summary>
        private Graphics? dc;

        /// <summary>
        /// Font used for both drawing and measuring; it starts as DefaultFont, and the Font and
        /// FontStyle setters store it with fontStyle applied.
        /// </summary>
        private Font realFont;

        private FontStyle fontStyle;

        /// <summary>
        /// The three caches below are filled on first read from realFont and reset to null by
        /// SetFontInternal, so a font change forces fresh measurement.
        /// </summary>
        private bool? isMonoSpaced;

        private double? fontWidth;

        private double? fontHeight;

        private Color backColor = Color.Empty;

        private Color foreColor = Color.Empty;

        private Color textColor = Color.Empty;

        /// <summary>
        /// Runs once before the first use of the class. It turns the monospace assumption off for
        /// every instance and, on the WPF platform, installs Math.Ceiling as SizeD's coordinate
        /// coercion.
        /// </summary>
        static MitaVoPainter()
        {
            IsMonoSpacedOverride = false;

            if (App.PlatformKind == UIPlatformKind.WPF)
            {
                SizeD.CoerceCoordFunc = Math.Ceiling;
            }
        }

        /// <summary>
        /// The owner supplies the fallback measuring canvas and the pixel/DIP conversion; nothing
        /// can be drawn until BeginPaint is called.
        /// </summary>
        public MitaVoPainter(Control owner)
        {
            this.owner = owner;
            realFont = DefaultFont;
        }

        /// <summary>
        /// Gets or sets value indicating whether this instance and all subsequent instances
        /// should use mono spaced assumption or not.
        /// If this value is <see langword="null"/> then <see cref="Font.IsFixedWidth"/> is used instead.
        /// Default value is <see langword="false"/>.
        /// </summary>
        public static bool? IsMonoSpacedOverride { get; set; }

        public Control Owner => owner;

        public static Font DefaultFont => AbstractControl.DefaultMonoFont;

        public TransformMatrix? Transformation => DrawingContext?.Transform;

        /// <summary>
        /// Gets drawing context of this instance.
        /// </summary>
        /// <remarks>
        /// If <c>null</c> then the attempt to draw something will fail.
        /// </remarks>
        public Graphics? DrawingContext
        {
            get
            {
                // Between paint passes this yields the owner's measuring canvas, so Transformation
                // is read from that canvas at those times.
                return dc ?? owner.MeasureCanvas;
            }

            internal set
            {
                dc = value;
            }
        }

        public Font Font
        {
            get
            {
                return realFont;
            }

            set
            {
                // A null font falls back to DefaultFont; in both cases the current FontStyle is
                // reapplied, so assigning a font never drops a style chosen earlier.
                if (value == null)
                    value = DefaultFont.WithStyle(fontStyle);
                else
                    value = value.WithStyle(fontStyle);
                SetFontInternal(value);
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="FontStyle"/> for <see cref="Font"/>.
        /// </summary>
        /// <remarks>
        /// When setting <see cref="FontStyle"/> the <see cref="Font"/>
        /// will be changed accordingly.
        /// </remarks>
        public FontStyle FontStyle
        {
            get
            {
                return fontStyle;
            }

            set
            {
                // An unchanged style returns early, which keeps the cached metrics. Otherwise the
                // style is stored first and the font is rebuilt from realFont with the new style.
                if (fontStyle == value)
                    return;
                fontStyle = value;
                SetFontInternal(realFont.WithStyle(value));
            }
        }

        /// <summary>
        /// Used by the FillRectangle overloads that take no color, by FillRoundRectangle, by
        /// DrawRectangle's border, and as the background of opaque text.
        /// </summary>
        public Color BackColor
        {
            get
            {
                return backColor;
            }

            set
            {
                backColor = value;
            }
        }

        /// <summary>
        /// Color for DrawLine without a color, DrawHorzLine, DrawVertLine and DrawRoundRectangle.
        /// </summary>
        public Color ForeColor
        {
            get
            {
                return foreColor;
            }

            set
            {
                foreColor = value;
            }
        }

        /// <summary>
        /// Passed to dc.DrawText by InternalTextOut as the glyph color; fills never read it.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return textColor;
            }

            set
            {
                textColor = value;
            }
        }

        /// <summary>
        /// Only the TextOut(text, len, rect) overload reads this; the other overloads take opacity
        /// as an argument.
        /// </summary>
        public bool Opaque { get; set; }

        /// <summary>
        /// Gets or sets value indicating whether displayed text is monospaced or not.
        /// </summary>
        public bool IsMonoSpaced
        {
            get
            {
                // The first read after a font change asks realFont.IsFixedWidth. An explicit set
                // is kept until the next SetFontInternal clears it.
                isMonoSpaced ??= realFont.IsFixedWidth;
                return isMonoSpaced.Value;
            }

            set
            {
                isMonoSpaced = value;
            }
        }

        /// <summary>
        /// Gets whether mono-spaced text size computation should be used.
        /// </summary>
        public bool UseMonoTextSize
        {
            get
            {
                // A non-null static override wins for every instance. With its default of false,
                // proportional measuring is used even for a fixed-width font.
                if (IsMonoSpacedOverride is not null)
                    return IsMonoSpacedOverride.Value;
                return IsMonoSpaced;
            }
        }

        public double FontWidth
        {
            get
            {
                // The width of one "x" stands for every character in monospace measuring, for
                // example in StringWidth and its fitting overload.
                fontWidth ??= MeasureTextInternal("x").Width;
                return fontWidth.Value;
            }
        }

        public double FontHeight
        {
            get
            {
                // Measured on "Wg" so the height covers a capital letter and a descender; it stays
                // cached until the font changes.
                fontHeight ??= MeasureTextInternal("Wg").Height;
                return fontHeight.Value;
            }
        }

        /// <summary>
        /// Adds the caller-set LineSpace gap to the cached font height.
        /// </summary>
        public double LineHeight => FontHeight + LineSpace;

        public double LineSpace { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void EndPaint()
        {
            // After this, measuring falls back to the owner's canvas, while drawing calls need a
            // new BeginPaint.
            dc = null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BeginPaint(Graphics drawingContext)
        {
            dc = drawingContext;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double CharWidth(char ch)
        {
            return this.CharWidth(ch, 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double CharWidth(char ch, int count)
        {
            // Zero or negative counts return 0 without measuring; a single character skips
            // building a repeated string.
            if (count <= 0)
                return 0;
            if (count == 1)
                return StringWidth(ch.ToString());
            return StringWidth(new string(ch, count));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double CharWidth(char ch, double width, out int count, bool exact)
        {
            // Returns the width of the copies of ch that fit into width, with their number in
            // count. Exact mode truncates; otherwise one more copy is counted when at least half
            // of it fits. Example with a char width of 10: width 25 gives 25 - 30 = -5, which is
            // not greater than -5, so count stays 2 and the result is 20. Width 26 gives -4, so
            // count becomes 3 and the result is 30.
            double charWidth = CharWidth(ch, 1);
            count = (int)(width / charWidth);

            if (!exact)
            {
                width -= charWidth * (count + 1);
                if (width > -charWidth / 2)
                    count++;
            }

            return count * charWidth;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual void DrawDotLine(
            double x1,
            double y1,
            double x2,
            double y2,
            Color color1,
            Color color2,
            int size = 1)
        {
            if (skipDrawing)
                return;

            // The size converted to device pixels decides between drawing each color run as one
            // line and setting single pixels.
            int realSize = owner.PixelFromDip(size);

            // In the pixel path an empty color2 leaves the gaps unpainted, so only the color1 dots
            // appear.
            bool empty2 = color2 == Color.Empty;

            if (x1 == x2)
            {
                if (realSize > 1)
                {
                    int lastp = 0;
                    Color lastcolor = Color.Empty;
                    Color color;
                    for (int i = 0; i < y2 - y1; i++)
                    {
                        // The phase comes from the absolute coordinate, so separately drawn
                        // segments line up. Example with size 2 and y1 0: offsets 0 and 1 get
                        // color1, 2 and 3 get color2, and 4 and 5 get color1 again.
                        if ((i + y1) % (size * 2) < size)
                            color = color1;
                        else
                            color = color2;
                        // A run ends when the color changes; its start (lastp) and color
                        // (lastcolor) produce one solid 1-wide DrawLine.
                        if (i == 0 || color != lastcolor)
                        {
                            if (lastcolor != Color.Empty)
                                DrawLine(x1, lastp + y1, x1, i + y1, lastcolor, 1, DashStyle.Solid);
                            lastp = i;
                            lastcolor = color;
                        }
                    }

                    // Flushes the final run, which the loop leaves open because no later color
                    // change closes it.
                    if (lastcolor != Color.Empty && lastp + y1 < y2)
                        DrawLine(x1, lastp + y1, x1, y2, lastcolor, 1, DashStyle.Solid);
                }
                else
                {
                    for (int i = 0; i < y2 - y1; i++)
                    {
                        if ((i + y1) % (size * 2) < size)
                            dc.SetPixel(x1, i + y1, color1);
                        else if (!empty2)
                            dc.SetPixel(x1, i + y1, color2);
                    }
                }
            }
            else if (y1 == y2)
            {
                if (realSize > 1)
                {
                    int lastp = 0;
                    Color lastcolor = Color.Empty;
                    Color color;

                    for (int i = 0; i < x2 - x1; i++)
                    {
                        // This horizontal branch takes its phase from the absolute x
                        // position.
                        if ((i + x1) % (size * 2) < size)
                            color = color1;
                        else
                            color = color2;
                        if (i == 0 || color != lastcolor)
                        {
                            if (lastcolor != Color.Empty)
                                DrawLine(lastp + x1, y1, i + x1, y1, lastcolor, 1, DashStyle.Solid);
                            lastp = i;
                            lastcolor = color;
                        }
                    }

                    // Same flush as in the vertical branch, for the run still open at x2.
                    if (lastcolor != Color.Empty && lastp + x1 < x2)
                        DrawLine(lastp + x1, y1, x2, y1, lastcolor, 1, DashStyle.Solid);
                }
                else
                {
                    for (int i = 0; i < x2 - x1; i++)
                    {
                        if ((i + x1) % (size * 2) < size)
                            dc.SetPixel(i + x1, y1, color1);
                        else if (!empty2)
                            dc.SetPixel(i + x1, y1, color2);
                    }
                }
            }
        }

        public double PixelToDip(int value)
        {
            // Converts through the owner, whose display scaling decides the result.
            return owner.PixelToDip(value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawFocusRect(double x, double y, double width, double height, Color color)
        {
            DrawFocusRect(new RectD(x, y, width, height), color);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawFocusRect(RectD rect, Color color)
        {
            if (skipDrawing)
                return;
            // Draws the focus rectangle as a dashed pen of width 1 in the given color.
            dc.DrawRectangle(color.GetAsPen(1, DashStyle.Dash), rect);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawFrameRect(RectD rect, Color color, int width)
        {
            if (skipDrawing)
                return;
            dc.DrawRectangle(color.GetAsPen(width), rect);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawImage(AlphaImageList images, int index, RectD rect)
        {
            DrawImage(images.Images[index], rect);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawImage(Image image, RectD rect)
        {
            // Only rect.Location is passed, so rect's size plays no part in this call.
            dc.DrawImage(image, rect.Location);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawLine(double x1, double y1, double x2, double y2)
        {
            DrawLine(x1, y1, x2, y2, ForeColor, 1, DashStyle.Solid);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawLine(double x1, double y1, double x2, double y2, Color color, int width, DashStyle penStyle)
        {
            if (skipDrawing)
                return;
            dc.DrawLine(color.GetAsPen(width, penStyle), new PointD(x1, y1), new PointD(x2, y2));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawPolygon(PointD[] points, Color color)
        {
            if (skipDrawing)
                return;
            // Outline and fill use the same color; alternate fill mode decides the inside of
            // self-crossing outlines by the even-odd rule.
            dc.Polygon(color.AsPen, color.AsBrush, points, FillMode.Alternate);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawHorzLine(PointD point, double length, double width)
        {
            // Both line helpers draw with ForeColor's brush rather than a pen, with width as the
            // line thickness.
            UI.DrawingUtils.DrawHorzLine(dc, ForeColor.AsBrush, point, length, width);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawVertLine(PointD point, double length, double width)
        {
            UI.DrawingUtils.DrawVertLine(dc, ForeColor.AsBrush, point, length, width);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRectangle(RectD rect)
        {
            if (skipDrawing)
                return;
            // Draws a border 1 unit wide using BackColor, not ForeColor.
            UI.DrawingUtils.DrawBorderWithBrush(dc, BackColor.AsBrush, rect, 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRectangle(double x, double y, double width, double height)
        {
            if (skipDrawing)
                return;
            DrawRectangle(new RectD(x, y, width, height));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRoundRectangle(double left, double top, double right, double bottom, double width, double height)
        {
            if (skipDrawing)
                return;
            // The corner radius is half the smaller corner size; for example, width 8 and height 6
            // give a radius of 3.
            double r = Math.Min(width, height) / 2d;
            RectD bounds = RectD.FromLTRB(left, top, right, bottom);
            dc.DrawRoundedRectangle(ForeColor.AsPen, bounds, r);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRoundRectangle(
            double left,
            double top,
            double right,
            double bottom,
            double width,
            double height)
        {
            if (skipDrawing)
                return;
            RectD bounds = RectD.FromLTRB(left, top, right, bottom);
            double r = Math.Min(width, height) / 2d;
            dc.FillRoundedRectangle(BackColor.AsBrush, bounds, r);
        }

        public virtual void DrawRoundedRectangle(
            Graphics gfx,
            Color color,
            RectD bounds,
            double cornerRadius)
        {
            // These two helpers draw on the given gfx instead of dc, so they work outside a paint
            // pass and do not check skipDrawing.
            gfx.DrawRoundedRectangle(color.AsPen, bounds, cornerRadius);
        }

        public virtual void FillRoundedRectangle(Graphics gfx, Color color, RectD bounds, double cornerRadius)
        {
            gfx.FillRoundedRectangle(color.AsBrush, bounds, cornerRadius);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual void DrawWave(RectD rect, Color color)
        {
            if (skipDrawing)
                return;
            dc.DrawWave(rect, color);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void EndTransform()
        {
            // Pops the matrix that Transform pushed, so each Transform needs exactly one matching
            // EndTransform.
            dc.Pop();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(RectD rect)
        {
            // The fill overloads without a color use BackColor.
            FillRectangle(BackColor, rect);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(double x, double y, double width, double height)
        {
            FillRectangle(BackColor, new RectD(x, y, width, height));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(Color color, RectD rect)
        {
            if (skipDrawing)
                return;
            dc.FillRectangle(color.AsBrush, rect);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(Color color, int x, int y, int width, int height)
        {
            FillRectangle(color, new RectD(x, y, width, height));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ExcludeClipRect(double x, double y, double width, double height)
        {
            ExcludeClipRect(new RectD(x, y, width, height));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void IntersectClipRect(double x, double y, double width, double height)
        {
            IntersectClipRect(new RectD(x, y, width, height));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ExcludeClipRect(RectD rect)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void IntersectClipRect(RectD rect)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreClip(object? rgn)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object? SaveClip(RectD rect)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double StringWidth(string text)
        {
            // Example: with FontWidth 7, "abc" gives 21 without asking the canvas.
            if (UseMonoTextSize)
                return FontWidth * text.Length;

            return MeasureTextInternal(text).Width;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double StringWidth(string text, int pos, int len)
        {
            // Substring throws when pos and len run past the end of text.
            return StringWidth(text.Substring(pos, len));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double StringWidth(string text, double width, out int count, bool exact)
        {
            // The exact argument is passed on to the full overload.
            return StringWidth(text, 0, text.Length, width, out count, exact);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double StringWidth(string text, int pos, int len, double width, out int count)
        {
            return StringWidth(text, pos, len, width, out count, false);
        }

        public double StringWidth(string text, int pos, int len, double width, out int count, bool exact)
        {
            count = 0;

            // Null text returns 0 and leaves count at 0.
            if (text == null)
                return 0;

            // A len of -1 means up to the end of text.
            if (len == -1)
                len = text.Length - pos;

            // A width of int.MaxValue means unlimited: all len characters count and int.MaxValue
            // is returned without measuring.
            if (width == int.MaxValue)
            {
                count = len;
                return int.MaxValue;
            }

            if (UseMonoTextSize)
            {
                double charWidth = FontWidth;
                // A zero char width would make the division meaningless, so every character counts
                // as fitting.
                if (charWidth == 0)
                {
                    count = len;
                }
                else
                {
                    // Exact mode truncates and the other mode rounds, and the result is capped at
                    // len. Example with charWidth 7 and width 25: exact mode gives 3 characters
                    // and 21; rounding 3.57 gives 4 characters and 28.
                    if (exact)
                        count = (int)(width / charWidth);
                    else
                        count = (int)Math.Round(width / charWidth);
                    count = Math.Min(count, len);
                }

                return count * charWidth;
            }

            double unitWidth;
            int i = pos;

            while (i < pos + len)
            {
                int curLength;
                // An emoji or invisible-character sequence is measured as one unit of curLength
                // chars, so it is counted whole or not at all; any other char is a unit of one.
                if (Emoji.IsEmojiOrInvisibleCharacterToTheRight(text, i, out curLength))
                {
                    unitWidth = StringWidth(text.Substring(i, curLength));
                }
                else
                {
                    curLength = 1;
                    unitWidth = CharWidth(text[i]);
                }

                width -= unitWidth;
                // When a unit overflows, exact mode stops before it. Otherwise the unit still
                // counts if more than half of it fits: 4 units left and a unit of 6 gives -2,
                // which is greater than -3, so it is included.
                if (width < 0)
                {
                    if (exact)
                    {
                        break;
                    }
                    else if (width > -unitWidth / 2)
                    {
                        count += curLength;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }

                count += curLength;
                i += curLength;
            }

            // The returned width re-measures the counted prefix as one string from pos rather than
            // summing the per-unit widths.
            return StringWidth(text, pos, count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void TextOut(string text, int len, double x, double y)
        {
            InternalTextOut(text, len, new PointD(x, y), RectD.Empty, false, false, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void TextOut(string text, int len, RectD rect)
        {
            InternalTextOut(text, len, rect.Location, rect, true, Opaque, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void TextOut(string text, int len, RectD rect, bool clipped, bool opaque)
        {
            InternalTextOut(text, len, rect.Location, rect, clipped, opaque, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void TextOut(string text, int len, RectD rect, double x, double y, bool clipped, bool opaque)
        {
            InternalTextOut(text, len, new PointD(x, y), rect, clipped, opaque, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawText(string text, int len, RectD rect)
        {
            InternalTextOut(text, len, rect.Location, rect, true, true, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void TextOut(string text, int len, double x, double y, bool opaque)
        {
            InternalTextOut(text, len, new PointD(x, y), RectD.Empty, false, true, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void TextOut(string text, int len, RectD rect, double x, double y, bool clipped, bool opaque, double space)
        {
            InternalTextOut(text, len, new PointD(x, y), rect, clipped, opaque, space);
        }

        public void InternalTextOut(
            string text,
            int len,
            PointD location,
            RectD rect,
            bool clipped,
            bool opaque,
            double space)
        {
            if (skipDrawing)
                return;
            // A len of 0 or less draws the whole text; a positive len draws that many leading
            // characters, which must exist for Substring.
            string drawnText = len > 0 ? text.Substring(0, len) : text;

            void Paint()
            {
                // When opaque and rect is not empty, rect is filled with BackColor first. DrawText
                // then gets BackColor as its background, or Color.Empty when not opaque.
                if (opaque && !rect.IsEmpty)
                    FillRectangle(BackColor, rect);
                Color backgroundColor = opaque ? BackColor : Color.Empty;
                dc.DrawText(
                    drawnText,
                    location,
                    realFont,
                    TextColor,
                    backgroundColor);
            }

            if (clipped)
            {
                Paint();
            }
            else
            {
                Paint();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Transform(double x, double y, float scaleX, float scaleY)
        {
            // The translation is premultiplied by the scale, so x 10 with scaleX 2 gives an offset
            // of 20. Each call must be paired with EndTransform.
            dc.PushTransform(new TransformMatrix(scaleX, 0, 0, scaleY, x * scaleX, y * scaleY));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private SizeD MeasureTextInternal(string text)
        {
            bool inv = BaseObject.InvokeRequired;
            // Uses the paint context when present and otherwise the owner's canvas, so metrics can
            // be read between paint passes.
            var gfx = dc ?? owner.MeasureCanvas;
            var result = gfx.GetTextExtent(text, realFont);
            // The height is coerced through SizeD before FontHeight caches it.
            result.CoerceHeight();
            return result;
        }

        private void SetFontInternal(Font value)
        {
            // Clearing the three caches makes the next IsMonoSpaced, FontWidth or FontHeight read
            // measure the new font; this also drops any value set explicitly on IsMonoSpaced.
            realFont = value;
            isMonoSpaced = default;
            fontWidth = default;
            fontHeight = default;
        }
    }
}
