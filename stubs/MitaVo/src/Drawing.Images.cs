// Stand-in for the maker's MitaVo UI toolkit (Veldevik.Drawing images and drawing surface).
// Images keep their size only (PNG headers are read for it); nothing is ever drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Veldevik.Drawing
{
    public abstract class Image : IDisposable
    {
        protected Image(SizeI size)
        {
            Size = size;
        }

        public SizeI Size { get; }
        public int Width => Size.Width;
        public int Height => Size.Height;
        public bool IsDisposed { get; private set; }

        /// <summary>Reads a PNG stream; only its size is kept.</summary>
        public static Image FromStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            var header = new byte[24];
            int read = 0;
            while (read < header.Length)
            {
                int n = stream.Read(header, read, header.Length - read);
                if (n <= 0)
                    break;
                read += n;
            }

            if (read < 24 || header[0] != 0x89 || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G')
                throw new ArgumentException("The stream does not hold a PNG image.", nameof(stream));

            int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            return new Bitmap(new SizeI(width, height));
        }

        public static Image FromAssembly(Assembly assembly, string resourceName)
        {
            using var stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException($"Resource {resourceName} not found in {assembly.GetName().Name}.");
            return FromStream(stream);
        }

        public Bitmap GetSubBitmap(RectI rect) => new Bitmap(rect.Size);

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class Bitmap : Image
    {
        public Bitmap(SizeI size) : base(size)
        {
        }

        public Bitmap(int width, int height) : base(new SizeI(width, height))
        {
        }

        public Bitmap(Image original, SizeI size) : base(size)
        {
        }
    }

    /// <summary>Images of one picture in several sizes.</summary>
    public class ImageSet
    {
        private readonly List<Image> images = new();

        public ImageSet(Image image)
        {
            images.Add(image);
        }

        public IReadOnlyList<Image> Images => images;
        public SizeI DefaultSize => images.Count > 0 ? images[0].Size : default;
        public Image AsImage(SizeI size) => images.FirstOrDefault(x => x.Size == size) ?? new Bitmap(size);
    }

    /// <summary>
    /// An SVG picture given by URL (<c>embres:Full.Resource.Name.svg</c>) or by text. The text is read
    /// when an image is made from it, so a missing resource fails there.
    /// </summary>
    public class SvgImage
    {
        private const string EmbresPrefix = "embres:";
        private readonly Dictionary<(KnownSvgColor, bool), Color?> colorOverrides = new();
        private string text;

        public SvgImage(string url)
        {
            Url = url;
        }

        public SvgImage(string url, string svgText)
        {
            Url = url;
            text = svgText;
        }

        public string Url { get; }

        public string Text => text ??= LoadText(Url);

        public void SetColorOverride(KnownSvgColor knownColor, LightDarkColor color)
        {
            colorOverrides[(knownColor, false)] = color?.Light;
            colorOverrides[(knownColor, true)] = color?.Dark;
        }

        public void SetColorOverride(KnownSvgColor knownColor, bool isDark, Color? color)
        {
            colorOverrides[(knownColor, isDark)] = color;
        }

        public Color? GetColorOverride(KnownSvgColor knownColor, bool isDark)
            => colorOverrides.TryGetValue((knownColor, isDark), out var c) ? c : null;

        public Image AsImage(SizeI size)
        {
            _ = Text;
            return new Bitmap(size);
        }

        public ImageSet AsNormal(int size, bool isDark) => new ImageSet(AsImage(size));

        public ImageSet AsDisabled(int size, bool isDark) => new ImageSet(AsImage(size));

        public override string ToString() => Url ?? "svg";

        private static string LoadText(string url)
        {
            if (url == null)
                throw new InvalidOperationException("The SVG image has neither URL nor text.");
            if (!url.StartsWith(EmbresPrefix, StringComparison.Ordinal))
                return File.ReadAllText(url);

            string name = url.Substring(EmbresPrefix.Length);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                using var stream = assembly.GetManifestResourceStream(name);
                if (stream != null)
                    return new StreamReader(stream).ReadToEnd();
            }

            throw new FileNotFoundException("Embedded SVG resource not found: " + name);
        }
    }

    /// <summary>A one-colour SVG picture whose colour follows the theme or its override.</summary>
    public class MonoSvgImage : SvgImage
    {
        public MonoSvgImage(string url) : base(url)
        {
        }

        /// <summary>From a URL or from the SVG text itself, as <paramref name="kind"/> says.</summary>
        public MonoSvgImage(string data, SvgImageDataKind kind, bool useThemeColors)
            : base(kind == SvgImageDataKind.Url ? data : null, kind == SvgImageDataKind.Text ? data : null)
        {
            UseThemeColors = useThemeColors;
        }

        /// <summary>Whether the picture takes the theme's colour (unless a colour override is set).</summary>
        public bool UseThemeColors { get; } = true;
    }

    /// <summary>What the string given for an SVG image holds.</summary>
    public enum SvgImageDataKind
    {
        Url,
        Text,
    }

    public class ImageList : IDisposable
    {
        public ImageList()
        {
        }

        public List<Image> Images { get; } = new();

        public SizeI ImageSize { get; set; } = 16;

        public static SizeI GetSuggestedSize(double scaleFactor) => (int)Math.Round(16 * Math.Max(1, scaleFactor));

        public void AddSvg(SvgImage image, bool isDark = false) => Images.Add(image.AsImage(ImageSize));

        public void Add(Image image) => Images.Add(image);

        public void Dispose()
        {
            foreach (var image in Images)
                image.Dispose();
            Images.Clear();
        }
    }

    /// <summary>
    /// The drawing surface. Text is measured (a fixed advance per character of the font); the
    /// drawing calls draw nothing.
    /// </summary>
    public class Graphics : IDisposable
    {
        private readonly Stack<TransformMatrix> transforms = new();

        public TransformMatrix Transform => transforms.Count > 0 ? transforms.Peek() : null;

        public SizeD GetTextExtent(string text, Font font)
        {
            double px = font?.SizeInPixels ?? 13;
            var size = new SizeD((text?.Length ?? 0) * px * 0.6, px * 1.2);
            if (SizeD.CoerceCoordFunc != null)
                size = new SizeD(SizeD.CoerceCoordFunc(size.Width), SizeD.CoerceCoordFunc(size.Height));
            return size;
        }

        public void PushTransform(TransformMatrix matrix) => transforms.Push(matrix);
        public void Pop() { if (transforms.Count > 0) transforms.Pop(); }
        public void DrawRectangle(Pen pen, RectD rect) { }
        public void FillRectangle(Brush brush, RectD rect) { }
        public void DrawLine(Pen pen, PointD a, PointD b) { }
        public void DrawImage(Image image, PointD origin) { }
        public void DrawImage(Image image, RectD rect) { }
        public void DrawImageUnscaled(Image image, PointD origin) { }
        public void SetPixel(double x, double y, Color color) { }
        public void Polygon(Pen pen, Brush brush, PointD[] points, FillMode fillMode) { }
        public void DrawRoundedRectangle(Pen pen, RectD rect, double cornerRadius) { }
        public void FillRoundedRectangle(Brush brush, RectD rect, double cornerRadius) { }
        public void DrawWave(RectD rect, Color color) { }
        public void DrawText(string text, PointD location, Font font, Color foreColor, Color backColor) { }
        public void Dispose() { }
    }
}
