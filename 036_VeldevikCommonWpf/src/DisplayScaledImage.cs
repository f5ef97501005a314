/*
 * The WPF flavour of 086's DisplayScaledImage (which is built for net48 only): an image in two
 * resolutions, the high-dpi one (twice the size) taken when the display is scaled.
 */
using System;
using System.Drawing;

namespace Veldevik.Common.Wpf
{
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
                    var source = DisplayScaling.NeedsScaling ? getImageHighDpiFunc() : null;
                    if (source == null)
                        image = getImageFunc();
                    else
                        image = new Bitmap(source, new Size(DisplayScaling.AutoScale(source.Width / 2), DisplayScaling.AutoScale(source.Height / 2)));
                }

                return image;
            }
        }

        public void Dispose()
        {
            image?.Dispose();
            image = null;
        }
    }
}
