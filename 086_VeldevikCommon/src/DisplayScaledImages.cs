#if NETFRAMEWORK
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// An image list in two resolutions (see <see cref="DisplayScaledImage"/>).
    /// </summary>
    public class DisplayScaledImages : IDisposable
    {
        private readonly Func<ImageList> getImagesFunc;
        private readonly Func<ImageList> getImagesHighDpiFunc;
        private ImageList images;

        public DisplayScaledImages(Func<ImageList> getImagesFunc, Func<ImageList> getImagesHighDpiFunc)
        {
            this.getImagesFunc = getImagesFunc;
            this.getImagesHighDpiFunc = getImagesHighDpiFunc;
        }

        public ImageList Images
        {
            get
            {
                if (images == null)
                {
                    if (!DisplayScaling.NeedsScaling)
                    {
                        images = getImagesFunc();
                    }
                    else
                    {
                        var source = getImagesHighDpiFunc();
                        var size = source.ImageSize;
                        images = new ImageList
                        {
                            ColorDepth = ColorDepth.Depth32Bit,
                            ImageSize = DisplayScaling.AutoScale(new Size(size.Width / 2, size.Height / 2)),
                        };
                        foreach (Image image in source.Images)
                            images.Images.Add(image);
                    }
                }

                return images;
            }
        }

        public void Dispose()
        {
            Utilities.Dispose(ref images);
        }
    }
}
#endif
