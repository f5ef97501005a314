#if NETFRAMEWORK
using System;
using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// An image in two resolutions: the normal one for 96 dpi and the high-dpi one (twice the size)
    /// taken when the display is scaled; the result is sized for the display.
    /// </summary>
    public class DisplayScaledImage : IDisposable
    {
        private readonly Func<Image> getImageFunc;
        private readonly Func<Image> getImageHighDpiFunc;
        private Image image;

        public DisplayScaledImage(Func<Image> getImageFunc, Func<Image> getImageHighDpiFunc)
        {
            this.getImageFunc = getImageFunc;
            this.getImageHighDpiFunc = getImageHighDpiFunc;
        }

        public Image Image
        {
            get
            {
                if (image == null)
                {
                    if (!DisplayScaling.NeedsScaling)
                    {
                        image = getImageFunc();
                    }
                    else
                    {
                        var source = getImageHighDpiFunc();
                        image = new Bitmap(source, DisplayScaling.AutoScale(new Size(source.Width / 2, source.Height / 2)));
                    }
                }

                return image;
            }
        }

        public void Dispose()
        {
            Utilities.Dispose(ref image);
        }
    }
}
#endif
