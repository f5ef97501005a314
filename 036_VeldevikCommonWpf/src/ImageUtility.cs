using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// Converts GDI images and icons to WPF image sources.
    /// </summary>
    public static class ImageUtility
    {
        public static BitmapImage LoadBitmap(Stream stream)
        {
            if (stream == null)
                return null;
            var result = new BitmapImage();
            result.BeginInit();
            result.CacheOption = BitmapCacheOption.OnLoad;
            result.StreamSource = stream;
            result.EndInit();
            result.Freeze();
            return result;
        }

        public static ImageSource FromSystemDrawingImage(System.Drawing.Image image)
        {
            if (image == null)
                return null;
            using (var bitmap = new Bitmap(image))
            {
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    var result = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    result.Freeze();
                    return result;
                }
                finally
                {
                    OSUtils.DeleteObject(hBitmap);
                }
            }
        }

        public static ImageSource FromSystemDrawingIcon(Icon icon, int width, int height)
        {
            if (icon == null)
                return null;
            var result = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(width, height));
            result.Freeze();
            return result;
        }
    }
}
