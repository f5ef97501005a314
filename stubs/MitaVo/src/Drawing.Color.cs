// Stand-in for the maker's MitaVo UI toolkit (Veldevik.Drawing colours, brushes, pens, fonts).
using System;
using System.Collections.Generic;

namespace Veldevik.Drawing
{
    public readonly struct Color : IEquatable<Color>
    {
        public static readonly Color Empty = default;

        private readonly bool isSet;

        private Color(byte a, byte r, byte g, byte b)
        {
            A = a; R = r; G = g; B = b; isSet = true;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public bool IsEmpty => !isSet;

        public static Color FromArgb(int a, int r, int g, int b) => new Color((byte)a, (byte)r, (byte)g, (byte)b);
        public static Color FromRgb(int r, int g, int b) => FromArgb(255, r, g, b);
        public static Color FromArgb(int r, int g, int b) => FromArgb(255, r, g, b);
        public static Color FromArgb(int argb) => FromArgb((argb >> 24) & 0xFF, (argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF);

        public static Color Black => FromRgb(0, 0, 0);
        public static Color White => FromRgb(255, 255, 255);
        public static Color Red => FromRgb(255, 0, 0);
        public static Color Green => FromRgb(0, 128, 0);
        public static Color Blue => FromRgb(0, 0, 255);
        public static Color Gray => FromRgb(128, 128, 128);
        public static Color LightGreen => FromRgb(144, 238, 144);
        public static Color Transparent => FromArgb(0, 255, 255, 255);

        public static implicit operator Color((int R, int G, int B) rgb) => FromRgb(rgb.R, rgb.G, rgb.B);
        public static implicit operator Color(System.Drawing.Color c) => c.IsEmpty ? Empty : FromArgb(c.A, c.R, c.G, c.B);

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
        public double GetBrightness() => (Math.Max(R, Math.Max(G, B)) + Math.Min(R, Math.Min(G, B))) / 510.0;

        public Brush AsBrush => new SolidBrush(this);
        public Pen AsPen => new Pen(this);
        public Pen GetAsPen(double width) => new Pen(this, width);
        public Pen GetAsPen(double width, DashStyle dashStyle) => new Pen(this, width, dashStyle);

        private Color Blend(Color with, double amount) => FromArgb(
            A,
            (int)(R + (with.R - R) * amount),
            (int)(G + (with.G - G) * amount),
            (int)(B + (with.B - B) * amount));

        public Color Darker() => Blend(Black, 0.2);
        public Color DarkerDarker() => Blend(Black, 0.4);
        public Color Lighter() => Blend(White, 0.2);
        public Color LighterLighter() => Blend(White, 0.4);

        public bool Equals(Color other) => isSet == other.isSet && A == other.A && R == other.R && G == other.G && B == other.B;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => isSet ? ToArgb() : 0;
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => IsEmpty ? "Empty" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    /// <summary>A colour with a variant for light and one for dark backgrounds.</summary>
    public class LightDarkColor
    {
        public LightDarkColor(Color light, Color dark)
        {
            Light = light;
            Dark = dark;
        }

        public Color Light { get; }
        public Color Dark { get; }
        public Color Get(bool isDark) => isDark ? Dark : Light;
        public Color LightOrDark(bool isDark) => Get(isDark);
        public static implicit operator Color(LightDarkColor value) => value?.Light ?? Color.Empty;
    }

    public static class LightDarkColors
    {
        public static LightDarkColor Red { get; } = new(Color.FromRgb(0xE5, 0x14, 0x00), Color.FromRgb(0xF4, 0x87, 0x71));
        public static LightDarkColor Green { get; } = new(Color.FromRgb(0x38, 0x8A, 0x34), Color.FromRgb(0x89, 0xD1, 0x85));
        public static LightDarkColor Blue { get; } = new(Color.FromRgb(0x1E, 0x6F, 0xD9), Color.FromRgb(0x75, 0xBE, 0xFF));
    }

    public enum KnownSvgColor { Normal, Disabled, Default = Normal }

    public static class SystemColors
    {
        public static Color ActiveBorder => Color.FromRgb(180, 180, 180);
        public static Color ActiveCaption => Color.FromRgb(153, 180, 209);
        public static Color ActiveCaptionText => Color.Black;
        public static Color AppWorkspace => Color.FromRgb(171, 171, 171);
        public static Color ButtonFace => Color.FromRgb(240, 240, 240);
        public static Color ButtonHighlight => Color.White;
        public static Color ButtonShadow => Color.FromRgb(160, 160, 160);
        public static Color Control => Color.FromRgb(240, 240, 240);
        public static Color ControlDark => Color.FromRgb(160, 160, 160);
        public static Color ControlDarkDark => Color.FromRgb(105, 105, 105);
        public static Color ControlLight => Color.FromRgb(227, 227, 227);
        public static Color ControlLightLight => Color.White;
        public static Color ControlText => Color.Black;
        public static Color Desktop => Color.Black;
        public static Color GradientActiveCaption => Color.FromRgb(185, 209, 234);
        public static Color GradientInactiveCaption => Color.FromRgb(215, 228, 242);
        public static Color GrayText => Color.FromRgb(109, 109, 109);
        public static Color Highlight => Color.FromRgb(0, 120, 215);
        public static Color HighlightText => Color.White;
        public static Color HotTrack => Color.FromRgb(0, 102, 204);
        public static Color InactiveBorder => Color.FromRgb(244, 247, 252);
        public static Color InactiveCaption => Color.FromRgb(191, 205, 219);
        public static Color InactiveCaptionText => Color.Black;
        public static Color Info => Color.FromRgb(255, 255, 225);
        public static Color InfoText => Color.Black;
        public static Color Menu => Color.FromRgb(240, 240, 240);
        public static Color MenuBar => Color.FromRgb(240, 240, 240);
        public static Color MenuHighlight => Color.FromRgb(0, 120, 215);
        public static Color MenuText => Color.Black;
        public static Color ScrollBar => Color.FromRgb(200, 200, 200);
        public static Color Window => Color.White;
        public static Color WindowFrame => Color.FromRgb(100, 100, 100);
        public static Color WindowText => Color.Black;
    }

    public static class ControlPaint
    {
        public static bool IsDark(Color color) => color.GetBrightness() < 0.5;
    }

    public abstract class Brush : IDisposable
    {
        public void Dispose() { }
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class Pen : IDisposable
    {
        public Pen(Color color, double width = 1, DashStyle dashStyle = DashStyle.Solid)
        {
            Color = color;
            Width = width;
            DashStyle = dashStyle;
        }

        public Color Color { get; }
        public double Width { get; }
        public DashStyle DashStyle { get; }
        public void Dispose() { }
    }

    [Flags]
    public enum FontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

    public sealed class FontFamily : IEquatable<FontFamily>
    {
        public FontFamily(string name) { Name = name; }
        public string Name { get; }
        public static FontFamily GenericMonospace { get; } = new FontFamily("monospace");
        public static FontFamily GenericSansSerif { get; } = new FontFamily("sans-serif");
        public bool Equals(FontFamily other) => other is not null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is FontFamily f && Equals(f);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty);
        public override string ToString() => Name;
    }

    /// <summary>A font description; sizes are in points, measured as if at 96 dpi.</summary>
    public class Font : IDisposable
    {
        public Font(FontFamily family, double emSize, FontStyle style = FontStyle.Regular)
        {
            FontFamily = family ?? FontFamily.GenericSansSerif;
            Size = emSize;
            Style = style;
        }

        public Font(string familyName, double emSize, FontStyle style = FontStyle.Regular)
            : this(new FontFamily(familyName), emSize, style)
        {
        }

        public FontFamily FontFamily { get; }
        public string Name => FontFamily.Name;
        public double Size { get; }
        public FontStyle Style { get; }
        public bool IsBold => Style.HasFlag(FontStyle.Bold);
        public bool IsFixedWidth => FontFamily.Equals(FontFamily.GenericMonospace)
            || Name.Contains("mono", StringComparison.OrdinalIgnoreCase)
            || Name.Contains("courier", StringComparison.OrdinalIgnoreCase)
            || Name.Contains("consol", StringComparison.OrdinalIgnoreCase);
        public int SizeInPixels => (int)Math.Round(Size * 96 / 72);

        public Font WithStyle(FontStyle style) => style == Style ? this : new Font(FontFamily, Size, style);
        public Font WithSize(double size) => new Font(FontFamily, size, Style);
        public void Dispose() { }
        public override string ToString() => $"{Name}, {Size}, {Style}";
    }
}
