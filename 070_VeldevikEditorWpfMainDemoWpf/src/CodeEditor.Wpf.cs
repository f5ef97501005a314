/*
 * Adds an extension method that turns a System.Drawing bitmap into a WPF image by copying it
 * through a temporary GDI bitmap handle.
 */
using System;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf.MainDemo_Wpf
{
    public static class BitmapExtensions
    {
        public static ImageSource ToImageSource(this System.Drawing.Bitmap bitmap)
        {
            var hBitmap = bitmap.GetHbitmap(); // obtain the Windows handle to a bitmap

            try
            {
                // Passing no palette and an empty rectangle copies the whole bitmap, and the size
                // options keep its original width and height.
                return
                    System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(
                            bitmap.Width, bitmap.Height));
            }
            finally
            {
                // Placed in finally so the handle is released both after a successful copy and
                // when creating the bitmap source throws.
                Veldevik.Common.OSUtils.DeleteObject(hBitmap);
            }
        }
    }
}
