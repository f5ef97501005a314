/*
 * Builds a WPF image source from a PNG embedded in the assembly that defines a given type,
 * choosing between a normal resource and a "_HighDpi" variant of the same name. Two local loaders
 * are handed to DisplayScaledImage, and the image it yields is copied into a GDI bitmap handle and
 * wrapped as a bitmap source.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Veldevik.Common;
using Image = System.Drawing.Image;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// Loads images as scaled images.
    /// Use name convention for names for high-dpi images.
    /// </summary>
    public static class ScaledImageLoader
    {
        public static ImageSource GetImage(
            Type type,
            string prefix,
            string name)
        {
            ImageSource ConvertImage(Image inputImage)
            {
                using (var bitmap = new System.Drawing.Bitmap(inputImage))
                {
                    var hBitmap = bitmap.GetHbitmap();
                    try
                    {
                        return Imaging.CreateBitmapSourceFromHBitmap(
                            hBitmap,
                            IntPtr.Zero,
                            Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        OSUtils.DeleteObject(hBitmap);
                    }
                }
            }

            Image LoadImage(string imageName)
            {
                // The manifest name is prefix + name + ".png", so prefix "App.Images." and name
                // "Save" give "App.Images.Save.png" and "App.Images.Save_HighDpi.png". A missing
                // resource yields null rather than throwing.
                using (Stream str = type.Assembly.GetManifestResourceStream(
                    prefix + imageName + ".png"))
                {
                    if (str == null)
                        return null;
                    var ms = new MemoryStream();
                    str.CopyTo(ms);
                    ms.Position = 0;
                    return Image.FromStream(ms);
                }
            }

            Image LoadResourceImage() => LoadImage(name);

            Image LoadHighDpiResourceImage() => LoadImage(name + "_HighDpi");

            var img = new DisplayScaledImage(LoadResourceImage, LoadHighDpiResourceImage);
            return ConvertImage(img.Image);
        }
    }
}
