using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Veldevik.Editor.Wpf;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;

namespace Veldevik.Scripter.Integration.Wpf
{
    /// <summary>
    /// Data tip painter of an editor theme (<see cref="DebugCodeEdit.ApplyTheme"/> makes it the
    /// default one): on a dark theme the icons' lightness is inverted, hue and saturation kept, so
    /// that dark outlines stay visible on the dark tip; on a light theme the icons stay as they are.
    /// </summary>
    public class ThemedDataPainter : DataTipPainter
    {
        public ThemedDataPainter(IVisualTheme theme)
        {
            Theme = theme;
        }

        public IVisualTheme Theme { get; }

        protected override List<ImageSource> LoadImages()
        {
            var images = base.LoadImages();
            if (Theme == null || !Theme.IsDark())
                return images;
            return images.Select(InvertLightness).ToList();
        }

        private static ImageSource InvertLightness(ImageSource image)
        {
            if (!(image is BitmapSource bitmap))
                return image;
            var source = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            int stride = source.PixelWidth * 4;
            var pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                // HSL lightness L = (max + min) / 2 becomes 1 - L when every channel moves by
                // 255 - max - min; the spread max - min (hue, saturation) stays.
                int b = pixels[i], g = pixels[i + 1], r = pixels[i + 2];
                int shift = 255 - Math.Max(r, Math.Max(g, b)) - Math.Min(r, Math.Min(g, b));
                pixels[i] = (byte)(b + shift);
                pixels[i + 1] = (byte)(g + shift);
                pixels[i + 2] = (byte)(r + shift);
            }

            var result = BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY,
                PixelFormats.Bgra32, null, pixels, stride);
            result.Freeze();
            return result;
        }
    }
}
