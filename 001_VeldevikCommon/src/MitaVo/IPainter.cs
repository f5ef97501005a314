using Veldevik.Drawing;

namespace Veldevik.Common.MitaVo
{
    /// <summary>
    /// Measures and draws text and shapes for a control (MitaVoPainter on the MitaVo toolkit).
    /// </summary>
    public interface IPainter
    {
        Font Font { get; set; }

        FontStyle FontStyle { get; set; }

        Color BackColor { get; set; }

        Color ForeColor { get; set; }

        Color TextColor { get; set; }

        bool Opaque { get; set; }

        bool IsMonoSpaced { get; set; }

        double FontWidth { get; }

        double FontHeight { get; }

        double LineHeight { get; }

        double LineSpace { get; set; }

        void BeginPaint(Graphics drawingContext);

        void EndPaint();

        double CharWidth(char ch);

        double CharWidth(char ch, int count);

        double StringWidth(string text);

        double StringWidth(string text, int pos, int len);

        double StringWidth(string text, int pos, int len, double width, out int count, bool exact);

        void TextOut(string text, int len, double x, double y);

        void TextOut(string text, int len, RectD rect, double x, double y, bool clipped, bool opaque);

        void DrawLine(double x1, double y1, double x2, double y2, Color color, int width, DashStyle penStyle);

        void DrawRectangle(RectD rect);

        void FillRectangle(Color color, RectD rect);

        void DrawImage(Image image, RectD rect);

        void DrawFocusRect(RectD rect, Color color);

        void DrawWave(RectD rect, Color color);
    }
}
