// Stand-in for the maker's MitaVo UI toolkit (Veldevik.Drawing geometry): plain value types.
using System;

namespace Veldevik.Drawing
{
    public struct PointD : IEquatable<PointD>
    {
        public PointD(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool Equals(PointD other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is PointD p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public static bool operator ==(PointD a, PointD b) => a.Equals(b);
        public static bool operator !=(PointD a, PointD b) => !a.Equals(b);
        public override string ToString() => $"{X},{Y}";
    }

    public struct PointI : IEquatable<PointI>
    {
        public PointI(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
        public bool Equals(PointI other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is PointI p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public static bool operator ==(PointI a, PointI b) => a.Equals(b);
        public static bool operator !=(PointI a, PointI b) => !a.Equals(b);
        public static implicit operator PointD(PointI p) => new PointD(p.X, p.Y);
        public override string ToString() => $"{X},{Y}";
    }

    public struct SizeD : IEquatable<SizeD>
    {
        /// <summary>Applied by CoerceHeight and by sizes derived from measured text.</summary>
        public static Func<double, double> CoerceCoordFunc { get; set; }

        public SizeD(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsEmpty => Width == 0 && Height == 0;

        public void CoerceHeight()
        {
            if (CoerceCoordFunc != null)
                Height = CoerceCoordFunc(Height);
        }

        public SizeI ToSize() => new SizeI((int)Math.Round(Width), (int)Math.Round(Height));
        public bool Equals(SizeD other) => Width == other.Width && Height == other.Height;
        public override bool Equals(object obj) => obj is SizeD s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public static bool operator ==(SizeD a, SizeD b) => a.Equals(b);
        public static bool operator !=(SizeD a, SizeD b) => !a.Equals(b);
        public override string ToString() => $"{Width}x{Height}";
    }

    public struct SizeI : IEquatable<SizeI>
    {
        public SizeI(int width, int height) { Width = width; Height = height; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsEmpty => Width == 0 && Height == 0;
        public static SizeD Multiply(SizeI size, double factor) => new SizeD(size.Width * factor, size.Height * factor);
        public static implicit operator SizeD(SizeI s) => new SizeD(s.Width, s.Height);
        /// <summary>A square size, as image lists take it: <c>ImageSize = 16</c>.</summary>
        public static implicit operator SizeI(int side) => new SizeI(side, side);
        public bool Equals(SizeI other) => Width == other.Width && Height == other.Height;
        public override bool Equals(object obj) => obj is SizeI s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public static bool operator ==(SizeI a, SizeI b) => a.Equals(b);
        public static bool operator !=(SizeI a, SizeI b) => !a.Equals(b);
        public override string ToString() => $"{Width}x{Height}";
    }

    public struct RectD : IEquatable<RectD>
    {
        public static readonly RectD Empty = default;

        public RectD(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public RectD(PointD location, SizeD size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public PointD Location => new PointD(X, Y);
        public SizeD Size => new SizeD(Width, Height);
        public bool IsEmpty => Width <= 0 || Height <= 0;
        public static RectD FromLTRB(double left, double top, double right, double bottom) => new RectD(left, top, right - left, bottom - top);
        public bool Contains(PointD p) => p.X >= X && p.X < Right && p.Y >= Y && p.Y < Bottom;
        public bool Equals(RectD o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is RectD r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public static bool operator ==(RectD a, RectD b) => a.Equals(b);
        public static bool operator !=(RectD a, RectD b) => !a.Equals(b);
    }

    public struct RectI : IEquatable<RectI>
    {
        public RectI(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Right => X + Width;
        public int Bottom => Y + Height;
        public SizeI Size => new SizeI(Width, Height);
        public static implicit operator RectD(RectI r) => new RectD(r.X, r.Y, r.Width, r.Height);
        public bool Equals(RectI o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is RectI r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
    }

    public sealed class TransformMatrix
    {
        public TransformMatrix(double m11, double m12, double m21, double m22, double dx, double dy)
        {
            M11 = m11; M12 = m12; M21 = m21; M22 = m22; DX = dx; DY = dy;
        }

        public double M11 { get; }
        public double M12 { get; }
        public double M21 { get; }
        public double M22 { get; }
        public double DX { get; }
        public double DY { get; }
    }

    public enum ContentAlignment
    {
        TopLeft = 1, TopCenter = 2, TopRight = 4,
        MiddleLeft = 16, MiddleCenter = 32, MiddleRight = 64,
        BottomLeft = 256, BottomCenter = 512, BottomRight = 1024,
    }

    public enum DashStyle { Solid, Dash, Dot, DashDot, DashDotDot, Custom }

    public enum FillMode { Alternate, Winding }
}
